using System.Windows.Media;
using alroVel.User;

namespace EvriNia.Controls
{
    /// <summary>
    /// A training zone as the views show it: its name and colour; no zone gives no colour.
    /// </summary>
    public class ZoneInfo
    {
        public ZoneInfo(dravivioUserZone zone)
        {
            Zone = zone;
            // Frozen: the zones are made on the device and timer threads, and a bound brush must be usable on the UI thread.
            Brush = zone == null ? Brushes.Transparent : (Brush)new SolidColorBrush(zone.Color).GetAsFrozen();
        }

        public dravivioUserZone Zone { get; private set; }

        public int ID => Zone == null ? 0 : Zone.Id;

        public Brush Brush { get; private set; }

        public string Name => Zone?.ToString();
    }
}
