// Stand-in for Control.Themes.Color of the theme library (not published): the colours the window style uses.
using System.Windows.Media;

namespace Control.Themes
{
    public static class Color
    {
        public static readonly Brush Background = Freeze(new SolidColorBrush(Colors.WhiteSmoke));
        public static readonly Brush Foreground = Freeze(new SolidColorBrush(Colors.Black));

        private static Brush Freeze(Brush brush)
        {
            brush.Freeze();
            return brush;
        }
    }
}
