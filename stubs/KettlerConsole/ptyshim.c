/* Test aid for the Kettler stand-in (not part of the program): an LD_PRELOAD shim for the test run.
   1. Mono's SerialPort sets the modem lines (TIOCMGET/TIOCMBIS/...) on open, which a pseudo-terminal
      refuses with ENOTTY; only then are those four requests answered from a kept value, so the
      stand-in's pty opens as a serial port. Every other ioctl, and every one that succeeds, is real.
   2. Opening the machine's own serial ports (/dev/ttyS*: here the VM's console) fails with EACCES,
      so the program's port probes during a test touch only the stand-in's pty.
   Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl   (.ci/run does it) */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <string.h>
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
int open(const char *path, int flags, ...) {
  static int (*real)(const char *, int, ...);
  mode_t mode = 0;
  if (flags & (O_CREAT | O_TMPFILE)) { va_list ap; va_start(ap, flags); mode = va_arg(ap, mode_t); va_end(ap); }
  if (!real) real = (int (*)(const char *, int, ...))dlsym(RTLD_NEXT, "open");
  if (strncmp(path, "/dev/ttyS", 9) == 0) { errno = EACCES; return -1; }
  return real(path, flags, mode);
}
