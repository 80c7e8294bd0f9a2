/*
 * A window that, once loaded, moves itself, shows the shared server's log messages, and starts
 * that server.
 */
using System.Windows;

namespace ESTW.UZ
{
    public partial class UZRechnerWindow : Window
    {
        private UZRechner _server;

        public UZRechnerWindow()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Setzt dein Fenster links unten
            this.Left = 0;
            this.Top = 800;
            this.InvalidateVisual();
            this.UpdateLayout();

            _server = UZRechner.GetInstance();

            // Logging an TextBox weiterleiten
            _server.Log += msg =>
            {
                // The log event may come from a non-UI thread, so the update runs on the
                // dispatcher; new messages go first.
                Dispatcher.Invoke(() =>
                {
                    LoggerBox.Text = msg + Environment.NewLine + LoggerBox.Text;
                });
            };

            // Started after subscribing so early messages reach the box.
            _server.Start();
        }
    }
}
