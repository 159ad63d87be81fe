/*
 * Reads an int atomically by comparing it with 0 and swapping in 0, which leaves any value
 * unchanged.
 */
using System.Threading;

namespace alroVel.Threading
{
    public static class InterlockedHelper
    {
        public static int Read(ref int location)
        {
            return Interlocked.CompareExchange(ref location, 0, 0);
        }
    }
}
