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
            Brush = zone == null ? Brushes.Transparent : new SolidColorBrush(zone.Color);
        }

        public dravivioUserZone Zone { get; private set; }

        public int ID => Zone == null ? 0 : Zone.Id;

        public Brush Brush { get; private set; }

        public string Name => Zone?.ToString();
    }
}
