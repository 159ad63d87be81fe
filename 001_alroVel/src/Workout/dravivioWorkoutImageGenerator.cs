/*
 * Draws a workout's intensity profile into a bitmap. Each segment becomes a bar whose width is its
 * share of the total duration and whose height is its value against the chart's scale. One
 * vertical gradient fills all bars, so the colour at any height marks an intensity band. The
 * workout overload copies segments into a small struct array and calls the array overload with
 * profile alpha 180. The array overload first converts values by type: type 0 into percent of FTP,
 * type 1 into value times weight over FTP times 100, and types 2 and 3 unchanged.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace alroVel.Workout
{
    public static class dravivioWorkoutImageGenerator
    {
        /// <summary>
        /// Inside this class the name refers to this struct rather than the workout segment class.
        /// That is why the first overload reads workout.Segments items but fills an array of this
        /// struct.
        /// </summary>
        public struct dravivioWorkoutSegment
        {
            public float duration;
            public float value;
        }

        public static Bitmap GetImageForWorkout(dravivioWorkout workout, float userWeight, int userFTP, Size size, bool transparent = false)
        {
            var segments = new dravivioWorkoutSegment[workout.Segments.Count];
            for (var i = 0; i < workout.Segments.Count; ++i)
            {
                var dravivioSegment = workout.Segments[i];
                var newSegment = new dravivioWorkoutSegment()
                {
                    value = dravivioSegment.Value,
                    duration = dravivioSegment.Duration
                };
                segments[i] = newSegment;
            }

            return GetImageForWorkout(segments, (int)workout.Type, userWeight, userFTP, size, transparent, 180);
        }

        public static Bitmap GetImageForWorkout(dravivioWorkoutSegment[] segments, int typeID, float userWeight, int userFTP, Size size, bool transparent = false, byte profileTransparent = 255)
        {
            if (size.Width == 0 || size.Height == 0)
            {
                throw new InvalidOperationException("invalid size params");
            }

            var bmp = new Bitmap(size.Width, size.Height);
            var g = Graphics.FromImage(bmp);

            // Any type id other than 0 to 3 leaves this null, and the Sum below then throws
            // ArgumentNullException. An empty segment array makes Max throw
            // InvalidOperationException.
            dravivioWorkoutSegment[] fixedSegments = null;
            if (typeID == 0) //power
            {
                fixedSegments = new dravivioWorkoutSegment[segments.Length];
                for (int i = 0; i < segments.Length; ++i)
                {
                    // Expresses power as percent of FTP. Example: 250 at FTP 200 gives 125.
                    fixedSegments[i] = new dravivioWorkoutSegment()
                    {
                        value = segments[i].value / userFTP * 100,
                        duration = segments[i].duration
                    };
                }
            }
            else if (typeID == 1) //resistance
            {
                fixedSegments = new dravivioWorkoutSegment[segments.Length];
                for (int i = 0; i < segments.Length; ++i)
                {
                    fixedSegments[i] = new dravivioWorkoutSegment()
                    {
                        value = (float)segments[i].value * userWeight / (float)userFTP * 100.0f,
                        duration = segments[i].duration
                    };
                }
            }
            else if (typeID == 2 ||
                     typeID == 3)
            {
                fixedSegments = segments;
            }

            var totalDuration = (float)fixedSegments.Sum(o => o.duration);
            var maxValue = fixedSegments.Max(o => o.value);
            var grad = new LinearGradientBrush(new PointF(0, 0), new Point(0, size.Height), Color.White, Color.White);

            if (transparent)
            {
                g.Clear(Color.Transparent);
            }
            else
            {
                g.Clear(Color.White);
            }

            var bend = new ColorBlend();
            float heightValue = 0;

            if (typeID != 3)
            {
                // The scale is at least 150 (12 for type 3), which keeps every blend position
                // between 0 and 1 and in ascending order. Example with maxValue 120: heightValue
                // is 150 and the positions are 0, 0, 0.33, 0.53, 0.78 and 1. From the top down,
                // black covers everything above 150, red sits at 100, orange at 70, yellow at 33
                // and green at the bottom.
                heightValue = Math.Max(maxValue, 150);
                bend.Positions = new[] { 0.0f, 1f - 150f / heightValue, 1f - 100f / heightValue, 1f - 70f / heightValue, 1f - 33f / heightValue, 1f };
            }
            else
            {
                heightValue = Math.Max(maxValue, 12);
                bend.Positions = new[] { 0.0f, 1f - 12f / heightValue, 1f - 8f / heightValue, 1f - 5.5f / heightValue, 1f - 2.6f / heightValue, 1 };
            }

            bend.Colors = new[] { Color.FromArgb(profileTransparent, Color.Black), Color.FromArgb(profileTransparent, Color.Black),
                                Color.FromArgb(profileTransparent, Color.Red),Color.FromArgb(profileTransparent, Color.Orange), Color.FromArgb(profileTransparent, Color.Yellow), Color.FromArgb(profileTransparent,Color.Green) };
            grad.InterpolationColors = bend;

            float currentXPosition = 0f;

            for (var i = 0; i < fixedSegments.Length; ++i)
            {
                var seg = fixedSegments[i];
                var segmentHeightPoint = seg.value / heightValue * size.Height;
                // Bars stand on the bottom edge. Example: a 300x100 image with type 2 segments (60
                // s, 200) and (120 s, 100) has total 180 and scale 200. The first bar gets x 0,
                // width 100 and height 100; the second gets x 100, width 200 and height 50,
                // starting at y 50.
                var res = new RectangleF(size.Width / totalDuration * currentXPosition, size.Height - segmentHeightPoint,
                    seg.duration * (size.Width / totalDuration), segmentHeightPoint);

                g.FillRectangle(grad, res);

                currentXPosition += seg.duration;
            }

            g.Dispose();

            return bmp;
        }
    }
}
