using System;

namespace EvriNia.Training.PedalData
{
    public static class ArrayHelper
    {
        /// <summary>The item at the index taken round the array (negative and past the end wrap).</summary>
        public static T GetCircular<T>(T[] array, int index)
        {
            int n = array.Length;
            return array[((index % n) + n) % n];
        }
    }

    public static class MathHelper
    {
        public static double DegToRad(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        /// <summary>The value at x on the line through (x0, y0) and (x1, y1).</summary>
        public static double LinearInterpolate(double x0, double y0, double x1, double y1, double x)
        {
            return x1 == x0 ? y0 : y0 + (y1 - y0) * (x - x0) / (x1 - x0);
        }
    }
}
