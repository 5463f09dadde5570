/*
 * WPF binding converter that shows an element only for a boxed true; null, false and any non-bool
 * value collapse it.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace VellaTra.Helpers
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;

            if (value is bool)
            {
                bool val = (bool)value;
                return val ? Visibility.Visible : Visibility.Collapsed;
            } else
            { 
                return Visibility.Collapsed; 
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back is unsupported, so this converter only fits one-way bindings; a
            // two-way binding throws here when the target changes.
            throw new NotSupportedException();
        }
    }
}
