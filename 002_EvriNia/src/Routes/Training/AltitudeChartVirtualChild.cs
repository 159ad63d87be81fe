using System.Windows;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// An element of the altitude chart at a distance, whose visual exists only while that
    /// distance is in view.
    /// </summary>
    public abstract class AltitudeChartVirtualChild
    {
        protected AltitudeChartVirtualChild(double distance)
        {
            Distance = distance;
        }

        public double Distance { get; private set; }

        public UIElement Visual { get; protected set; }

        public abstract UIElement CreateVisual();

        public void DisposeVisual()
        {
            Visual = null;
        }
    }
}
