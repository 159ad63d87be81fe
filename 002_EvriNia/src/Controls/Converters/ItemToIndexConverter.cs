/*
 * Turns an item and its list into a 1-based label such as "3. " for a XAML multi-binding;
 * values[0] is the item and values[1] the list.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EvriNia.Controls.Converters
{
    public class ItemToIndexConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var itemsSource = values[1] as IList;
            // A source that is not an IList returns UnsetValue, so the binding uses its fallback.
            if (itemsSource == null)
                return DependencyProperty.UnsetValue;
            // Index 2 gives "3. "; an item not in the list gives IndexOf -1 and so "0. ".
            int index = itemsSource.IndexOf(values[0]) + 1;
            return string.Format("{0}. ", index);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only: labels are never converted back.
            throw new NotImplementedException();
        }
    }
}
