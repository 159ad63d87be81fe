using System.Windows;
using System.Windows.Media;

namespace EvriNia.Routes
{
    /// <summary>
    /// The coloured pin of a rider on the map and in the partners panel, by the rider's index.
    /// </summary>
    public static class RouteImageHelper
    {
        private static readonly Color[] Colors =
        {
            System.Windows.Media.Colors.OrangeRed, System.Windows.Media.Colors.SteelBlue, System.Windows.Media.Colors.ForestGreen,
            System.Windows.Media.Colors.Goldenrod, System.Windows.Media.Colors.MediumPurple, System.Windows.Media.Colors.Teal
        };

        public static ImageSource UserImageSource(int index)
        {
            var color = Colors[((index % Colors.Length) + Colors.Length) % Colors.Length];
            var pin = new GeometryDrawing(new SolidColorBrush(color), new Pen(Brushes.White, 1), new EllipseGeometry(new Point(8, 8), 7, 7));
            var image = new DrawingImage(pin);
            image.Freeze();
            return image;
        }
    }
}
