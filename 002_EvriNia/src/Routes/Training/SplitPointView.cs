using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// The 8 by 8 round marker of a split point on the altitude chart.
    /// </summary>
    public class SplitPointView : Border
    {
        public SplitPointView()
        {
            Width = 8;
            Height = 8;
            CornerRadius = new CornerRadius(4);
            Background = Brushes.White;
            BorderBrush = Brushes.Black;
            BorderThickness = new Thickness(1);
        }
    }
}
