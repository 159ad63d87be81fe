using System.Threading;
using alroVel.Threading;
using Xunit;

namespace alroVel.Tests
{
    public class ThreadingTests
    {
        [Fact]
        public void OneTickTimerFiresOnceWithoutPeriodAndRepeatsWithOne()
        {
            int once = 0;
            using (var timer = new OneTickTimer(_ => Interlocked.Increment(ref once)))
            {
                timer.Start();
                Thread.Sleep(200);
            }
            Assert.Equal(1, once);

            int ticks = 0;
            using (var timer = new OneTickTimer(_ => Interlocked.Increment(ref ticks), 10))
            {
                timer.Start();
                Thread.Sleep(300);
                timer.Stop();
            }
            Assert.True(ticks > 3, "ticks: " + ticks);
        }
    }
}
