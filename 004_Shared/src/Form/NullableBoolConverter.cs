using System;
using System.Globalization;
using System.Windows.Data;

namespace Shared.Form
{
    /// <summary>
    /// Makes a null record value show as unchecked and writes only true or false back (as text to a
    /// string indexer such as record[key] or Settings[key]).
    /// </summary>
    public class NullableBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Konvertiert null-Wert in false für die CheckBox; Records and settings hold "True"/"False".
            if (value is string text)
                return bool.TryParse(text, out bool isChecked) && isChecked;
            return value ?? false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Konvertiert den CheckBox-Wert zurück in false, falls null; a string indexer gets text.
            bool isChecked = value is bool ? (bool)value : false;
            return targetType == typeof(string) ? isChecked.ToString() : isChecked;
        }
    }
}
