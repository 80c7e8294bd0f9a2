/*
 * Draws a scaled map of all connected screens in a single reused window. Each screen gets a
 * clickable label that opens MonitorEdit, and a canvas coloured green or red depending on whether
 * a "Monitor" record with suffix 1 exists for it. That canvas holds one MonitorGraphic per stored
 * record under the screen's parent name. Clicking a graphic moves the "First" flag to that record.
 * After either kind of edit, the whole monitor canvas is removed and rebuilt from the database, so
 * the drawing is re-read from stored data.
 */
using ESTW.Bedienplatz.Element.BerÜ;
using Shared.Database;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WF = System.Windows.Forms;

namespace ESTW.Bedienplatz.Dialog.MonitorUebersicht
{
    /// <summary>
    /// Interaktionslogik für Main.xaml
    /// </summary>
    public partial class Main : Window
    {
        /// <summary>
        /// Shared instance handed out by GetInstance. OnUnload sets it back to null, so the next
        /// call builds a new window.
        /// </summary>
        private static Main? _instance;
        /// <summary>
        /// With 0.15, a 1920x1080 screen is drawn as 288x162 units.
        /// </summary>
        private const double ScaleFactor = 0.15;
        private Canvas monitoreCanvas;

        /// <summary>
        /// Reuses the existing window if there is one, and sets Owner and shows it again on every
        /// call.
        /// </summary>
        public static Main GetInstance(Window owner)
        {
            if (_instance == null)
            {
                _instance = new Main();
            }
            _instance.Owner = owner;
            _instance.Show();
            return _instance;
        }
        private Main()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
            // The monitor display is built only after the window content has rendered, not in the
            // constructor.
            ContentRendered += OnContentRendered;
            Unloaded += OnUnload;
        }

        private void OnContentRendered(object? sender, EventArgs e)
        {
            InitializeComponent();
            InitializeMonitorDisplay();
            InvalidateVisual();
            UpdateLayout();
            Show();
        }

        /// <summary>
        /// Detaching both handlers and clearing _instance makes the next GetInstance construct a
        /// fresh window.
        /// </summary>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            ContentRendered -= OnContentRendered;
            Unloaded -= OnUnload;
            _instance = null;
        }

        /// <summary>
        /// Builds a new outer canvas on each call. Callers that rebuild remove the previous
        /// monitoreCanvas first, otherwise the two canvases would stack.
        /// </summary>
        private void InitializeMonitorDisplay()
        {
            var screens = WF.Screen.AllScreens;

            // Berechne die gesamte Bounding Box aller Screens
            var virtualScreenBounds = GetAllScreensBounds(screens);

            // Skalierungsfaktor und Offset für virtuelle Position
            double offsetX = -virtualScreenBounds.Left * ScaleFactor;
            // Negating the bounding box's top-left corner moves screens left of or above the
            // primary one into positive canvas coordinates. With the leftmost screen at X = -1920,
            // offsetX = 288, so that screen starts at 0.
            double offsetY = -virtualScreenBounds.Top * ScaleFactor;

            // Kept in a field so the click and EditClosed handlers can remove exactly this canvas
            // before rebuilding.
            monitoreCanvas = new Canvas()
            {
                Background = Brushes.DarkGray,
                Margin = new Thickness(20),
                Width = 970,
                Height = 400
            };
            MainCanvas.Children.Add(monitoreCanvas);
            Canvas.SetTop(monitoreCanvas, 30);

            // The index drives the "Monitor n" label text (index + 1) and is passed on to
            // MonitorEdit.
            for (int i = 0; i < screens.Length; i++)
            {
                // Erstelle ein Monitor-Rechteck für jeden Screen
                CreateMonitorRepresentation(monitoreCanvas, screens[i], i, offsetX, offsetY);
            }
        }

        /// <summary>
        /// Union of all screen bounds. Screens at (0,0,1920,1080) and (1920,0,1280,1024) give
        /// (0,0,3200,1080). With no screens the result is an empty rectangle at 0,0, so both
        /// offsets are zero.
        /// </summary>
        private System.Drawing.Rectangle GetAllScreensBounds(WF.Screen[] screens)
        {
            if (screens.Length == 0)
                return new System.Drawing.Rectangle();

            int minX = screens.Min(s => s.Bounds.Left);
            int minY = screens.Min(s => s.Bounds.Top);
            int maxX = screens.Max(s => s.Bounds.Right);
            int maxY = screens.Max(s => s.Bounds.Bottom);

            return new System.Drawing.Rectangle(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// async void, so the caller's loop does not wait for it. The label appears at once, and
        /// the coloured canvas and graphics follow after the database awaits finish.
        /// </summary>
        private async void CreateMonitorRepresentation(Canvas canvas, WF.Screen screen, int index, double offsetX, double offsetY)
        {
            
            double x = screen.Bounds.X * ScaleFactor + offsetX;
            double y = screen.Bounds.Y * ScaleFactor + offsetY;
            double width = screen.Bounds.Width * ScaleFactor;
            double height = screen.Bounds.Height * ScaleFactor;

            TextBlock label = new TextBlock()
            {
                Text = $"Monitor {index + 1} bearbeiten",
                Foreground = Brushes.White,
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Width = width,
                Height = 20,
            };
            // Opens the editor for this screen. When the editor closes, the overview is rebuilt so
            // it shows what was saved.
            label.MouseLeftButtonDown += (s, e) =>
            {
                MonitorEdit dialog = MonitorEdit.GetInstance(this ,screen, index);
                dialog.EditClosed += (sender, args) => 
                {
                    MainCanvas.Children.Remove(monitoreCanvas);
                    InitializeMonitorDisplay();
                };
                dialog.Show();
                // Switching Topmost on and off again brings the dialog in front without leaving it
                // pinned above other windows.
                dialog.Topmost = true;
                dialog.Focus();
                dialog.Topmost = false;
            };
            canvas.Children.Add(label);
            Canvas.SetLeft(label, x);    
            Canvas.SetTop(label, y);

            // Green when a record named with suffix 1 (see MonitorEdit.CreateRecordName) exists
            // for this screen, red otherwise.
            Canvas monitorCanvas = new Canvas()
            {
                Width = width,
                Height = height,
                Background = (await Database.RecordExists("Monitor", MonitorEdit.CreateRecordName(screen, 1)) ? Brushes.Green : Brushes.Red),
                ClipToBounds = true
            };

            canvas.Children.Add(monitorCanvas);
            Canvas.SetLeft(monitorCanvas, x);
            // Sits directly below the label, which is 20 units high.
            Canvas.SetTop(monitorCanvas, y + 20);

            // Each stored record becomes a graphic. Its Width, Height and PositionX are scaled
            // like the screen, and its top stays at the canvas default.
            foreach (var record in (await Database.LoadRecordsForParent("Monitor",MonitorManager.getParentName(screen))).Values)
            {
                double w = record.GetNumberValue("Width") * ScaleFactor;
                double h = record.GetNumberValue("Height") * ScaleFactor;
                Tool.Debug.WriteLine($"CreateMonitorRepresentation: {w}x{h} ({record.GetBoolValue("First", false)})",
                    "MonitorUebersicht");
                MonitorGraphic mon = new MonitorGraphic(){
                    Height = h,
                    Width = w,
                    Text = record.GetTextValue("Name","Neu"),
                    Selected = record.GetBoolValue("First",false)
                };
                // Reloads all sibling records, clears First on each, and then sets it on this
                // record. Because this record is saved last, it ends up as the flagged one before
                // the display is rebuilt.
                mon.Click += async (s,e) => 
                {
                    foreach (var rec in (await Database.LoadRecordsForParent("Monitor", MonitorManager.getParentName(screen))).Values)
                    {
                        rec.SetValue("First", false);
                        Database.SaveRecord(rec);
                    }
                    record.SetValue("First", true);
                    Database.SaveRecord(record);
                    MainCanvas.Children.Remove(monitoreCanvas);
                    InitializeMonitorDisplay();
                };
                monitorCanvas.Children.Add(mon);
                Canvas.SetLeft(mon,record.GetNumberValue("PositionX") * ScaleFactor);
            }
        }


        private void Schliesen_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
