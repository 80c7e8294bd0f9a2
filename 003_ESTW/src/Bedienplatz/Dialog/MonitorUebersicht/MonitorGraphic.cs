/*
 * A small control that draws one logical monitor on an internal canvas as a black rectangle with a
 * yellow text label, outlined blue when Selected and yellow otherwise. Each property setter stores
 * its value and calls Redraw, which copies all four stored values onto the rectangle and the
 * label. Releasing the left mouse button raises the bubbling Click routed event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ESTW.Bedienplatz.Dialog.MonitorUebersicht
{
    public class MonitorGraphic : UserControl
    {
        /// <summary>
        /// A registered routed event, so Click handlers are attached with AddHandler and the event
        /// bubbles up to parent elements.
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
        EventManager.RegisterRoutedEvent(nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MonitorGraphic));

        TextBlock Label;
        Rectangle Monitor;
        double _width, _height;
        bool _selected;
        string _text = "";
        
        // Die zusammengesetzte Komponente
        private Canvas container;

        public MonitorGraphic()
        {
            // Container erstellen
            container = new Canvas();
            Content = container;
            Label = new TextBlock();
            Label.Foreground = Brushes.Yellow;
            Label.FontSize = 12;
            Label.FontFamily = App.FontFamily;
            container.Children.Add(Label);
            RenderOptions.SetEdgeMode(Label, EdgeMode.Aliased);
            // Z-index 60 above the rectangle's 50 keeps the label drawn over the rectangle.
            Panel.SetZIndex(Label, 60);
            Monitor = new Rectangle()
            {
                StrokeThickness = 1,
                Fill = Brushes.Black
            };
            container.Children.Add(Monitor);
            RenderOptions.SetEdgeMode(Monitor, EdgeMode.Aliased);
            Panel.SetZIndex(Monitor, 50);
            MouseLeftButtonUp += (_, e) => 
            {
                RaiseEvent(new RoutedEventArgs(ClickEvent, this));
                // Leaving Handled false lets the mouse-up event keep travelling to parent
                // elements.
                e.Handled = false;
            };
        }

        private void Redraw()
        {
            Monitor.Width = _width;
            Monitor.Height = _height;
            Monitor.Stroke = _selected ? Brushes.Blue : Brushes.Yellow;
            Label.Text = _text;

        }

        /// <summary>
        /// This Width and the Height below size the inner rectangle. The setter does not change the
        /// control's inherited layout Width.
        /// </summary>
        public double Width
        {
            get => _width;
            set
            {
                _width = value;
                Redraw();
            }
        }
        public double Height
        {
            get => _height;
            set
            {
                _height = value;
                Redraw();
            }
        }
        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                Redraw();
            }
        }
        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                Redraw();
            }
        }
        
        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }
    }
}
