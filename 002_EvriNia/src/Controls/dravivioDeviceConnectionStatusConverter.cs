/*
 * Colours and labels a device connection status. Connected is green, ConnectionError red, and any
 * other status black. The label is a localized resource keyed by the status name, falling back to
 * the name itself. PresetTextBlock sets both on a TextBlock, and the converter returns the brush
 * for Brush-compatible targets and the text otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using alroVel.Device;

namespace EvriNia.Controls
{
    public sealed class dravivioDeviceConnectionStatusConverter : IValueConverter
    {
        private static Brush ToBrush(dravivioDeviceConnectionStatus connectionStatus)
        {
            string rscName = null;
            switch (connectionStatus)
            {
                case dravivioDeviceConnectionStatus.Connected:
                    rscName = "VTGreenBrush";
                    break;

                case dravivioDeviceConnectionStatus.ConnectionError:
                    rscName = "VTRedBrush";
                    break;
            }
            // TryFindResource returns null for a missing key, so a missing VTGreenBrush also ends
            // in Brushes.Black; the result is never null.
            return (rscName != null ? Application.Current.TryFindResource(rscName) as Brush : null) ?? Brushes.Black;
        }
        private static string ToString(dravivioDeviceConnectionStatus connectionStatus)
        {
            var name = Enum.GetName(connectionStatus.GetType(), connectionStatus);
            // The key has an underscore after the prefix, for example
            // "dravivioDeviceConnectionStatus_Connected", unlike the attribute keys.
            return Resources.ResourceManager.GetString($"dravivioDeviceConnectionStatus_{name}") ?? name;
        }
        public static void PresetTextBlock(TextBlock tb, dravivioDeviceConnectionStatus connectionStatus)
        {
            tb.Text = ToString(connectionStatus);
            tb.Foreground = ToBrush(connectionStatus);
        }
        #region IValueConverter implementation
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A direct cast: a null or non-status value throws here instead of passing through as
            // in the other enum converters.
            var connectionStatus = (dravivioDeviceConnectionStatus)value;

            // Object-typed targets pass this test as well and receive the brush.
            if (targetType.IsAssignableFrom(typeof(Brush)))
                return ToBrush(connectionStatus);
            return ToString(connectionStatus);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
