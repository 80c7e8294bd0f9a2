/*
 * Modal image viewer that opens at the image's pixel size, limited to the primary screen, and
 * zooms with the mouse wheel around the cursor. Every zoom change goes through SetZoom, which
 * clamps the factor and applies it to ZoomTransform. The wheel handler also moves the scroll
 * offsets so the point under the cursor stays in place. Escape or a double click closes the
 * window, the 0 key resets to 100 % and scrolls to the top left, and dragging with the left button
 * moves the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Shared;
using Shared.Database;
using Shared.Views;


namespace Betriebswerk.Views.Zoom
{
    public partial class Main : BaseWindow
    {
        private const double ZoomStep = 0.10;   // + / - pro Scroll
        private const double MinZoom = 0.10;   // 10 %
        private const double MaxZoom = 20.00;   // 2000 %


        /// <summary>
        /// Current scale factor, kept between MinZoom and MaxZoom by SetZoom; 1.0 is 100 %.
        /// </summary>
        double _zoom = 1.0;



        private Main(Window owner , ImageSource src) : base(owner)
        {
            this.InitializeComponent();
            Img.Source = src;

            _zoom = 1d;
            SetZoom(_zoom);

            // The window takes the bitmap's pixel size, or 800 by 600 for other image sources, but
            // is never larger than the primary screen, and it is centred on that screen. For
            // example, a 3000 by 2000 image on a 1920 by 1080 screen gives a 1920 by 1080 window
            // at left 0, top 0.
            double screenW = SystemParameters.PrimaryScreenWidth;
            double screenH = SystemParameters.PrimaryScreenHeight;
            double baseW = 800;
            double baseH = 600;

            if (src is BitmapSource bmp)
            {
                baseW = bmp.PixelWidth;
                baseH = bmp.PixelHeight;
            }
            this.Width = Math.Min(baseW , screenW);
            this.Height = Math.Min(baseH , screenH);

            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Left = (screenW - this.Width) / 2;
            this.Top = (screenH - this.Height) / 2;

            this.WindowStyle = WindowStyle.SingleBorderWindow;
            this.WindowState = WindowState.Normal;
        }


        public static void ShowDialog(Window owner , ImageSource image)
        {
            new Main(owner , image).ShowDialog();
        }


        /*-------------------------- Zoom-Setter --------------------------*/
        private void SetZoom(double z)
        {
            // Clamps to the range, so SetZoom(25) gives 20 and SetZoom(0.05) gives 0.1.
            _zoom = Math.Max(MinZoom , Math.Min(MaxZoom , z));
            ZoomTransform.ScaleX = _zoom;
            ZoomTransform.ScaleY = _zoom;

        }


        /*-------------------------- Mausrad-Zoom --------------------------*/
        // Punkt unter Maus: vor–Zoom(viewport-Koord.) → nach–Zoom bleibt unter Cursor
        private void Scroller_PreviewMouseWheel(object sender , MouseWheelEventArgs e)
        {
            Point mouse = e.GetPosition(Img);
            double beforeH = Scroller.HorizontalOffset;
            double beforeV = Scroller.VerticalOffset;

            // Turns the cursor position over the image into its offset in the scaled content,
            // using the current scale.
            double beforeImgX = mouse.X * ZoomTransform.ScaleX;
            double beforeImgY = mouse.Y * ZoomTransform.ScaleY;

            // Each wheel notch changes the zoom by 10 % of its current value, whatever the size of
            // Delta, so 1.0 becomes 1.1 when scrolling up or 0.9 when scrolling down.
            double newZoom = _zoom + _zoom * ZoomStep * Math.Sign(e.Delta);
            // Past either limit the event is left unhandled, so the scroll viewer scrolls the
            // normal way instead.
            if (newZoom < MinZoom || newZoom > MaxZoom)
                return;

            double f = newZoom / _zoom;

            SetZoom(newZoom);
            e.Handled = true;

            // Keeps the cursor's distance from the viewport edge. For example, a point 400 px into
            // the content with offset 100 sits 300 px from the left; at f = 1.1 the point moves to
            // 440, and the new offset 440 - 300 = 140 keeps it under the cursor.
            Scroller.ScrollToHorizontalOffset(beforeImgX * f - (beforeImgX - beforeH));
            Scroller.ScrollToVerticalOffset(beforeImgY * f - (beforeImgY - beforeV));

        }

        /*-------------------------- restliche Events --------------------------*/
        private void Window_KeyDown(object sender , KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();

            // Both the main-row and keypad 0 reset to 100 % and scroll back to the top-left
            // corner.
            if (e.Key == Key.D0 || e.Key == Key.NumPad0)
            {
                SetZoom(1);
                Scroller.ScrollToHome();
            }
        }



        private void Window_MouseLeftButtonDown(object sender , MouseButtonEventArgs e)
        {
            // The second click of a double click closes the window. DragMove is not called then,
            // because the window is already closing.
            if (e.ClickCount == 2)
            {
                this.Close();
                return;
            }
            DragMove();
        }
    }
}
