/*
 * Shows a UI element only when the bound value equals the status string given at construction. It
 * has no parameterless constructor, so it is built in code with the status to match.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Betriebswerk.Views.Instandhaltung
{
    public class StatusToVisibilityConverter : IValueConverter
    {
        string targetStatus;
        public StatusToVisibilityConverter(string status)
        {
            this.targetStatus = status;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string becomes null. It is then Visible only if the target
            // status is also null, and Collapsed in every other case.
            return (value as string == targetStatus) ? Visibility.Visible : Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: any attempt to write back throws.
            throw new NotSupportedException();
        }
    }
}
