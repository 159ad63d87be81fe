/*
 * Turns a dravivioAttribute into the parts of an icon: a path geometry, a brush and tooltip text.
 * Each part comes from a resource name chosen in a switch, and the text is localized. PresetPath
 * applies all three and a default style to a Path at once. The converter picks one part by the
 * binding's target type, and values of any other type pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

using alroVel;

using EvriNia.Helper;

namespace EvriNia.Controls.Converters
{
    public sealed class dravivioAttributeConverter : IValueConverter
    {
        /// <summary>
        /// Converts a <see cref="dravivioAttribute"/> to a path icon resource name
        /// </summary>
        public static string ToPathGeometryName(dravivioAttribute attr)
        {
            // Attributes not listed return null, so ToPathGeometry returns null and a Path gets no
            // geometry.
            switch (attr)
            {
                case dravivioAttribute.HeartRate:
                    return "materialdesign_heart";

                case dravivioAttribute.Speed:
                    return "vt_speed";

                case dravivioAttribute.Power:
                    return "vt_power";

                case dravivioAttribute.Cadence:
                    return "vt_cadence";

            }
            return null;
        }
        public static string ToBrushName(dravivioAttribute attr)
        {
            switch (attr)
            {
                case dravivioAttribute.Power:
                    return "VTPowerBrush";

                case dravivioAttribute.Speed:
                    return "VTSpeedBrush";

                case dravivioAttribute.HeartRate:
                    return "VTHeartBrush";

                case dravivioAttribute.Cadence:
                    return "VTCadenceBrush";
            }
            // Unlisted attributes get this base font brush, so ToBrushName never returns null.
            return "VTFontBaseBrush";
        }
        public static string ToString(dravivioAttribute attr)
        {
            var name = Enum.GetName(attr.GetType(), attr);
            // The resource key is "dravivioAttribute" plus the member name, for example
            // "dravivioAttributeHeartRate". If the key is missing, the plain enum name is shown.
            return Resources.ResourceManager.GetString($"dravivioAttribute{name}") ?? name;
        }
        /// <summary>
        /// Returns the path geometry of the icon for the attribute
        /// </summary>
        public static PathGeometry ToPathGeometry(dravivioAttribute attr)
        {
            var name = ToPathGeometryName(attr);
            // A null name skips the icon lookup, leaving unmapped attributes without geometry.
            return name != null ? UIImageHelper.GetPathGeometryIcon(name) : null;
        }
        public static Brush ToBrush(dravivioAttribute attr)
        {
            var name = ToBrushName(attr);
            return UIHelper.GetResource<Brush>(name);
        }
        public static void PresetPath(Path path, dravivioAttribute attr)
        {
            // The path must not be null; each property is set independently from the helpers
            // above.
            path.Data = ToPathGeometry(attr);
            path.Fill = ToBrush(attr);
            path.ToolTip = ToString(attr);
            path.Style = UIImageHelper.GetPathDefaultStyle();
        }
        #region IValueConverter implementation
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // only convert values of type dravivioAttribute
            if (!(value is dravivioAttribute))
                return value;

            // convert
            var attr = (dravivioAttribute)value;

            // Because object is assignable from Brush, a target typed object also takes this
            // branch; only targets that accept neither Brush nor Geometry, such as string, reach
            // ToString.
            if (targetType.IsAssignableFrom(typeof(Brush)))
                return ToBrush(attr);
            // E.g. a Path.Data binding has target Geometry, fails the Brush test and gets the
            // geometry here.
            if (targetType.IsAssignableFrom(typeof(Geometry)))
                return ToPathGeometry(attr);
            return ToString(attr);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
