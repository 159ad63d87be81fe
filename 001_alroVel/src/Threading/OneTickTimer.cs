/*
 * One-shot timer that re-arms itself after each callback, so ticks start about Period milliseconds
 * apart, counted from the start of the previous callback. Start arms it and Stop disarms it. A
 * negative Period makes it fire only once.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace alroVel.Threading
{
    public class OneTickTimer : IDisposable
    {
        private System.Diagnostics.Stopwatch _watch = new Stopwatch();
        private TimerCallback _callback;
        private Timer _timer;
        private long _period;
        private bool _started;

        public OneTickTimer(TimerCallback callback, long period = -1)
        {
            _period = period;
            _callback = callback;
            // Created disarmed (due time -1, no period), so nothing fires until Start.
            _timer = new Timer(Invoke, this, -1, -1);
        }

        public long Period
		{
            get { return _period; }
            set { _period = value; }
        }

        public bool Started => _started;

        public void Start(long dueTime = 0)
        {
            _started = dueTime >= 0;
            Tick(dueTime);
        }

        public void Stop()
        {
            Start(-1);
        }

        public void Invoke(object state)
        {
            _watch.Restart();
            try
            {
                _callback.Invoke(state);
            }
            finally
            {
                _watch.Stop();

                if (_started && _period >= 0)
                {
                    // Subtracts the callback's own run time, clamped at zero. With Period 1000, a
                    // 300 ms callback schedules the next tick in 700 ms, and a 1200 ms callback
                    // schedules it at once.
                    Tick(Math.Max(0, _period - _watch.ElapsedMilliseconds));
                }
            }
        }

        public void Dispose()
        {
            Stop();
            _timer.Dispose();
        }

        private void Tick(long dueTime)
        {
            _timer.Change(dueTime, -1);
        }
    }
}
