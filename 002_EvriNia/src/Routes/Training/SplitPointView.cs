using System.Windows.Media;
using System.Windows.Shapes;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// The 8 by 8 marker of a split point on the altitude chart.
    /// </summary>
    public class SplitPointView : Ellipse
    {
        public SplitPointView()
        {
            Width = 8;
            Height = 8;
            Fill = Brushes.White;
            Stroke = Brushes.Black;
            StrokeThickness = 1;
        }
    }
}
