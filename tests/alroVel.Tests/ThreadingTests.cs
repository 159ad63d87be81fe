/*
 * Checks OneTickTimer: without a period its callback runs once after Start, and with a period of
 * 10 it keeps firing.
 */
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
                Assert.True(SpinWait.SpinUntil(() => once > 0, 5000));
                // The extra pause gives any second tick time to appear before disposal, so the
                // count of 1 shows there was none.
                Thread.Sleep(100);
            }
            Assert.Equal(1, once);

            int ticks = 0;
            using (var timer = new OneTickTimer(_ => Interlocked.Increment(ref ticks), 10))
            {
                timer.Start();
                Assert.True(SpinWait.SpinUntil(() => ticks > 3, 5000), "ticks: " + ticks);
            }
        }
    }
}
