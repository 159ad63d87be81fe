/*
 * Produces a numbering prefix such as "3. " from an item's position in a list. The multi-binding
 * supplies the item as the first value and the list as the second.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Data;

namespace EvriNia.Routes
{
    public class ItemToIndexConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A second value that is not an IList gives UnsetValue; fewer than two values throws.
            var itemsSource = values[1] as IList;
            if (itemsSource == null)
                return DependencyProperty.UnsetValue;
            // IndexOf is zero-based, so the third item gives 2 + 1 = "3. "; an item not in the
            // list gives -1 + 1 = "0. ".
            int index = itemsSource.IndexOf(values[0]) + 1;
            return string.Format("{0}. ", index);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
