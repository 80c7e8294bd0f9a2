using System;
using System.Globalization;
using System.Windows.Data;

namespace Shared.Form
{
    /// <summary>
    /// Makes a null record value show as unchecked and writes only true or false back.
    /// </summary>
    public class NullableBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Konvertiert null-Wert in false für die CheckBox
            return value ?? false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Konvertiert den CheckBox-Wert zurück in false, falls null
            return value is bool ? (bool)value : false;
        }
    }
}
