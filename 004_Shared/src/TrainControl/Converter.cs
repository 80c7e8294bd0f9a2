/*
 * WPF value converters for train control bindings. One turns a direction flag into button text,
 * the others turn a lamp flag into a brush, and each can convert back.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Shared.TrainControl.Converter
{
    /// <summary>
    /// Direction flag to the button text.
    /// </summary>
    public class Fahrtrichtung : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? "Vorwärts" : "Rückwärts";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => (value as string) == "Vorwärts";
    }

    /// <summary>
    /// Lamp state to its fill: lit in the lamp's colour, else transparent.
    /// </summary>
    public abstract class BoolToBrush : IValueConverter
    {
        /// <summary>
        /// Each subclass fixes the brush a lit lamp shows.
        /// </summary>
        protected abstract Brush An { get; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? An : Brushes.Transparent;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value == An;
    }

    public class BoolToBrushWhite : BoolToBrush
    {
        protected override Brush An => Brushes.White;
    }

    public class BoolToBrushRed : BoolToBrush
    {
        protected override Brush An => Brushes.Red;
    }
}
