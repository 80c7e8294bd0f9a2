// Stand-in for Control.Themes.Window of the theme library (not published): the markup extension
// {Themes:Window 'Default'} gives the window style of that name.
using System.Windows;
using System.Windows.Markup;

namespace Control.Themes
{
    [MarkupExtensionReturnType(typeof(Style))]
    public class Window : MarkupExtension
    {
        private static readonly Dictionary<string, Style> Styles = new();

        public Window(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Name != "Default")
            {
                throw new ArgumentException($"Unbekannter Fensterstil '{Name}'.");
            }
            if (!Styles.TryGetValue(Name, out Style style))
            {
                style = new Style(typeof(System.Windows.Window));
                style.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, Color.Background));
                style.Setters.Add(new Setter(System.Windows.Controls.Control.ForegroundProperty, Color.Foreground));
                style.Seal();
                Styles[Name] = style;
            }
            return style;
        }
    }
}
