/*
 * Holds a list of synchronizable objects and, once started, runs a background thread that every
 * half second calls Synchronize on each non-null entry while Enabled is true. Each pass locks the
 * manager and iterates over a ToArray snapshot, so entries added or removed during a pass take
 * effect on the next one.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace alroVel.Synchronization
{
    public class dravivioSynchronizationManager : List<dravivioISynchronizable>, IDisposable
    {
        private bool _isEnabled = true;
        private Thread thController;

        public dravivioSynchronizationManager()
        {           
        }

        public void Dispose()
        {
            if (thController != null)
            {
                thController = null;
            }
        }

        public bool Enabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
            }
        }

        public void StartSynchronization()
        {
            // A second call does nothing while a thread is recorded, so only one loop runs.
            if (thController != null)
                return;

            thController = new Thread(() =>
                {
                    while (true)
                    {
                        lock (this)
                        {
                            if (_isEnabled)
                            {
                                foreach (dravivioISynchronizable sync in ToArray())
                                {
                                    if (sync != null)
                                        sync.Synchronize();
                                }
                            }
                        }
                        // The sleep happens outside the lock, leaving half a second in which other
                        // code can take it.
                        Thread.Sleep(500);
                    }
                });
            // A background thread, so the endless loop does not keep the process alive.
            thController.IsBackground = true;
            thController.Start();
        }
    }
}
