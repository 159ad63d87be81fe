/*
 * Turns a dravivioDeviceConnectionInterface into an icon geometry, a brush and a display name. The
 * geometry and brush are looked up from resource names chosen in a switch. PresetPath applies them
 * with a default style to a Path. The converter picks a part by the binding's target type and
 * returns values of other types unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

using alroVel.Device;

using EvriNia.Helper;

namespace EvriNia.Controls.Converters
{
    public sealed class dravivioDeviceConnectionInterfaceConverter : IValueConverter
    {
        /// <summary>
        /// Converts a <see cref="dravivioDeviceConnectionInterface"/> to a path geometry name
        /// </summary>
        /// <param name="iface">The connection interface to convert</param>
        /// <returns>string</returns>
        public static string ToPathGeometryName(dravivioDeviceConnectionInterface iface)
        {
            // Interfaces without a case return null, and ToPathGeometry then returns null.
            switch (iface)
            {
                case dravivioDeviceConnectionInterface.WinBLE:
                    return "materialdesign_bluetooth";

                case dravivioDeviceConnectionInterface.ANT:
                    return "vt_ant";

                case dravivioDeviceConnectionInterface.USB:
                    return "materialdesign_usb";

                case dravivioDeviceConnectionInterface.IP:
                    return "materialdesign_wifi";
            }
            return null;
        }
        public static string ToBrushName(dravivioDeviceConnectionInterface iface)
        {
            // Only WinBLE gets its own brush; every other interface uses VTFontBaseBrush.
            switch (iface)
            {
                case dravivioDeviceConnectionInterface.WinBLE:
                    return "VTBluetoothBrush";
            }
            return "VTFontBaseBrush";
        }
        /// <summary>
        /// Returns the path geometry of the icon for the connection interface
        /// </summary>
        public static PathGeometry ToPathGeometry(dravivioDeviceConnectionInterface iface)
        {
            var name = ToPathGeometryName(iface);
            // The null check keeps unmapped interfaces from reaching the icon lookup.
            return name != null ? UIImageHelper.GetPathGeometryIcon(name) : null;
        }
        public static Brush ToBrush(dravivioDeviceConnectionInterface iface)
        {
            var name = ToBrushName(iface);
            return UIHelper.GetResource<Brush>(name);
        }
        public static string ToString(dravivioDeviceConnectionInterface iface)
        {
            // The name is the raw enum member name, not a localized resource; Enum.GetName returns
            // null for a number with no named member.
            return Enum.GetName(iface.GetType(), iface);
        }
        public static void PresetPath(Path path, dravivioDeviceConnectionInterface iface)
        {
            // The path must be non-null; the tooltip is the unlocalized enum name.
            path.Data = ToPathGeometry(iface);
            path.Fill = ToBrush(iface);
            path.ToolTip = ToString(iface);
            path.Style = UIImageHelper.GetPathDefaultStyle();
        }
        #region IValueConverter implementation
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // only convert values of type dravivioDeviceConnectionInterface
            if (!(value is dravivioDeviceConnectionInterface))
                return value;

            // convert
            var iface = (dravivioDeviceConnectionInterface)value;

            // An object-typed target also passes this test and receives a Brush; a Geometry target
            // falls to the second test.
            if (targetType.IsAssignableFrom(typeof(Brush)))
                return ToBrush(iface);
            if (targetType.IsAssignableFrom(typeof(Geometry)))
                return ToPathGeometry(iface);
            return ToString(iface);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
