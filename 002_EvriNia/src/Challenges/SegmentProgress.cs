/*
 * Draws the cell in two layers: the whole rectangle in InactiveBrush, then a rectangle from the
 * left edge in ActiveBrush whose width is ActualWidth times Progress clamped to 0..1.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace EvriNia.Challenges
{
    /// <summary>
    /// One cell of a challenge progress bar, filled from the left by Progress (0 to 1).
    /// </summary>
    public class SegmentProgress : FrameworkElement
    {
        public CornerRadius Radius { get; set; }
        public float Progress { get; set; }
        public Brush ActiveBrush { get; set; }
        public Brush InactiveBrush { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            var all = new Rect(0, 0, ActualWidth, ActualHeight);
            dc.DrawRoundedRectangle(InactiveBrush, null, all, Radius.TopLeft, Radius.TopLeft);
            // The clamp keeps the fill inside the cell: at width 200, Progress 0.25 fills 50,
            // Progress 1.5 fills 200 and -0.2 fills 0.
            var done = new Rect(0, 0, ActualWidth * Math.Max(0, Math.Min(1, Progress)), ActualHeight);
            dc.DrawRoundedRectangle(ActiveBrush, null, done, Radius.TopLeft, Radius.TopLeft);
        }
    }
}
