/*
 * Lets a ReaderWriterLockSlim be used in using blocks. EnterReadLock and EnterWriteLock take the
 * lock and return a disposable whose Dispose releases that same kind of lock.
 */
using System;
using System.Threading;

namespace alroVel.Threading
{
    public class ReaderWriterLockSlimWrapper
    {
        private DisposeAction exitReadLock;
        private DisposeAction exitWriteLock;
        public class DisposeAction : IDisposable
        {
            private Action action;

            internal DisposeAction(Action action)
            {
                this.action = action;
            }

            public void Dispose()
            {
                action();
            }
        }

        public ReaderWriterLockSlimWrapper(ReaderWriterLockSlim lock_)
        {
            if (lock_ == null)
                throw new ArgumentNullException(nameof(lock_));
            Lock = lock_;

            // The exit actions are built once here and bound to the lock given to the constructor;
            // every Enter call returns the same instance.
            exitReadLock = new DisposeAction(Lock.ExitReadLock);
            exitWriteLock = new DisposeAction(Lock.ExitWriteLock);
        }

        public ReaderWriterLockSlim Lock { get; set; }

        public DisposeAction EnterReadLock()
        {
            Lock.EnterReadLock();
            return exitReadLock;
        }

        public DisposeAction EnterWriteLock()
        {
            Lock.EnterWriteLock();
            return exitWriteLock;
        }
    }
}
