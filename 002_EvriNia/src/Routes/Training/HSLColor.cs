/*
 * Converts a colour given as hue, saturation and luminosity, each on a 0..100 scale, into a WPF
 * RGB Color using the usual HSL formula.
 */
using System;
using System.Windows.Media;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// A colour by hue, saturation and luminosity, each on a 0..100 scale (hue wraps around).
    /// </summary>
    public class HSLColor
    {
        public HSLColor(double hue, double saturation, double luminosity)
        {
            Hue = hue;
            Saturation = saturation;
            Luminosity = luminosity;
        }

        public double Hue { get; set; }

        public double Saturation { get; set; }

        public double Luminosity { get; set; }

        public Color ToColor()
        {
            // Hue wraps into 0..1: -25 gives 0.75 and 130 gives 0.3.
            double h = ((Hue % 100) + 100) % 100 / 100.0;
            double s = Clamp(Saturation / 100.0);
            double l = Clamp(Luminosity / 100.0);
            double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
            double p = 2 * l - q;
            // Hue 0, saturation 100 and luminosity 50 give q 1 and p 0, so the result is red 255,
            // green 0, blue 0.
            return Color.FromRgb(Channel(p, q, h + 1.0 / 3), Channel(p, q, h), Channel(p, q, h - 1.0 / 3));
        }

        private static double Clamp(double v) => Math.Max(0, Math.Min(1, v));

        private static byte Channel(double p, double q, double t)
        {
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            double v = t < 1.0 / 6 ? p + (q - p) * 6 * t
                : t < 0.5 ? q
                : t < 2.0 / 3 ? p + (q - p) * (2.0 / 3 - t) * 6
                : p;
            // p and q stay within 0..1, so the rounded value fits in a byte.
            return (byte)Math.Round(v * 255);
        }
    }
}
