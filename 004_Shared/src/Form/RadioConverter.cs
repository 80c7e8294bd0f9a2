/*
 * Maps a bound value to a bool such as a radio button's IsChecked: true when value and
 * ConverterParameter match as text, ignoring case; null on either side gives false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Shared.Form
{
    public class RadioConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;

            string? currentValue = value.ToString();
            string? paramValue = parameter.ToString();

            return string.Equals(currentValue, paramValue, StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a button becoming checked writes its parameter back; unchecking returns
            // Binding.DoNothing, so the source keeps the newly checked button's value.
            if (value is bool booleanValue && booleanValue && parameter != null)
                return parameter.ToString()!;

            return Binding.DoNothing;
        }
    }
}
