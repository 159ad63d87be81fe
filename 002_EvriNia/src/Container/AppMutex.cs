using System;
using System.Linq;
using System.Threading;

namespace EvriNia.Container
{
    public class AppMutex : IDisposable
    {
        public const int ERROR_SINGLE_INSTANCE_APP = 1152;

        string name;
        Mutex mutex = null;
        bool mutexCreated = false;

        public AppMutex(string name)
        {
            this.name = name;
        }

        public bool MutexCreated
        {
            get
            {
                return mutexCreated;
            }
        }

        /// <summary>
        /// Returns false when a mutex of this name already exists, such as one held by another
        /// running copy.
        /// </summary>
        public bool ChechAndCreate()
        {
            // Get our mutex
            mutex = new Mutex(true, name, out mutexCreated);

            if (mutexCreated)
            {
                // We have the mutex. meaning we are the first instance.
                // keep the GC from getting the Mutex, so it won't let another instance of our app run..
                GC.KeepAlive(mutex);
            }

            return mutexCreated;
        }

        public void Dispose()
        {
            // Release only when this instance created, and so owns, the mutex; ReleaseMutex throws
            // otherwise and must run on the creating thread.
            if (mutex != null && mutexCreated)
            {
                mutex.ReleaseMutex();
                mutex.Dispose();
            }
        }
    }
}
