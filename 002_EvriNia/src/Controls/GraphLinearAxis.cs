/*
 * Adds a nullable TextColor dependency property to OxyPlot's WPF LinearAxis and copies it onto the
 * internal axis model each time properties are synchronized; changes trigger AppearanceChanged.
 */
using System.Windows;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using LinearAxis = OxyPlot.Axes.LinearAxis;

namespace EvriNia.Controls
{
    public class GraphLinearAxis : OxyPlot.Wpf.LinearAxis
    {
        public static readonly DependencyProperty TextColorProperty =
            DependencyProperty.Register("TextColor", typeof(Color?), typeof(GraphLinearAxis),
                                        new PropertyMetadata(AppearanceChanged));

        public Color? TextColor
        {
            get { return (Color?)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        protected override void SynchronizeProperties()
        {
            base.SynchronizeProperties();

            var linearAxis = (LinearAxis)InternalAxis;
            // Null maps to OxyColors.Automatic, leaving the color to OxyPlot; otherwise the alpha,
            // red, green and blue bytes are copied unchanged, so #80FF0000 stays half-transparent
            // red.
            linearAxis.TextColor = TextColor == null
                                       ? OxyColors.Automatic
                                       : OxyColor.FromArgb(TextColor.Value.A, TextColor.Value.R, TextColor.Value.G,
                                                           TextColor.Value.B);
        }
    }
}
