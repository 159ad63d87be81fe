/*
 * Wraps a timer callback so overlapping calls are dropped. While another thread is still inside
 * the callback, TryEnter fails and this call returns without running it.
 */
using System.Threading;

namespace alroVel.Threading
{
    public class TimerCallbackMonitor
    {
        private TimerCallback _callback;

        public TimerCallbackMonitor(TimerCallback callback)
        {
            _callback = callback;
        }

        public void Invoke(object state)
        {
            if (!Monitor.TryEnter(this))
                return;

            try
            {
                _callback.Invoke(state);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }
}
