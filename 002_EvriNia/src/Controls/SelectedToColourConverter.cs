/*
 * Picks a brush from application resources from a bool selection state. The converter parameter
 * chooses the palette: none, "icon", "name" or anything else. The class is marked obsolete in
 * favour of SelectionButton, and ConvertBack is not implemented.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace EvriNia.Controls
{
    [System.Obsolete("see SelectionButton")]
    public class SelectedToColourConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Without a parameter: false gives VTWhiteBrush, true gives VTBlueBrush.
            if (parameter == null)
            {
                // The value is unboxed to bool, so a null or non-bool value throws here.
                if ((bool)value == false)
                   return Application.Current.FindResource("VTWhiteBrush") as Brush;
                return Application.Current.FindResource("VTBlueBrush") as Brush;
            }
            // string.Equals is ordinal and case-sensitive, so "Icon" does not match and falls
            // through to the last palette.
            if (parameter.ToString().Equals("icon"))
            {
                if ((bool)value == false)
                    return Application.Current.FindResource("VTBlackBrush") as Brush;
                return Application.Current.FindResource("VTWhiteBrush") as Brush;
            }
            if (parameter.ToString().Equals("name"))
            {
                if ((bool)value == false)
                    return Application.Current.FindResource("VTBlueBrush") as Brush;

                return Application.Current.FindResource("VTWhiteBrush") as Brush;
            }
            // Any other parameter: false gives VTInactiveTabBrush, true gives
            // WindowBackgroundBrush.
            if ((bool)value == false)
                return Application.Current.FindResource("VTInactiveTabBrush") as Brush;
            return Application.Current.FindResource("WindowBackgroundBrush") as Brush;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
