/* Test aid for the Kettler stand-in (not part of the program): an LD_PRELOAD shim that lets Mono's
   SerialPort open a pseudo-terminal. Mono sets the modem lines (TIOCMGET/TIOCMBIS/...) on open,
   which a pty refuses with ENOTTY; only then are those four requests answered from a kept value.
   Every other ioctl, and every one that succeeds, is the real one.
   Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl   (.ci/run does it) */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
static int lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
int ioctl(int fd, unsigned long req, ...) {
  static int (*real)(int, unsigned long, ...);
  va_list ap; va_start(ap, req); void *arg = va_arg(ap, void *); va_end(ap);
  if (!real) real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
  int r = real(fd, req, arg);
  if (r == -1 && (errno == ENOTTY || errno == EINVAL)) {
    int *v = arg;
    switch (req) {
      case TIOCMGET: *v = lines; return 0;
      case TIOCMSET: lines = *v; return 0;
      case TIOCMBIS: lines |= *v; return 0;
      case TIOCMBIC: lines &= ~*v; return 0;
    }
  }
  return r;
}
