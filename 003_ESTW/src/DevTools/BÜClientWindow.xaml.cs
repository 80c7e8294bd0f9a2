using ESTW.Bedienplatz;
using ESTW.Tool;
using System;
using System.Windows;
using System.Windows.Media;
using static System.Net.Mime.MediaTypeNames;

namespace ESTW.DevTools
{
    /// <summary>
    /// Interaktionslogik für BÜClientWindow.xaml
    /// </summary>
    public partial class BÜClientWindow : Window
    {
        /// <summary>
        /// Created in the constructor and shared by the load, close, receive and button handlers.
        /// </summary>
        private Client Client;
        private int ClientNo;


        public BÜClientWindow(int clientNo = 1)
        {
            this.ClientNo = clientNo;

            InitializeComponent();

            this.Loaded += OnLoaded;
            this.Closed += OnUnload;

            Title = $"BÜ Client {ClientNo}";
            Client = new Client();

            // Log uses the blocking Invoke, so the logging thread waits until the text has been
            // prepended. Incoming messages use InvokeAsync and do not wait.
            Client.Log += (msg) =>
            {
                Dispatcher.Invoke(() =>
                {
                    LoggerBox.Text = msg + Environment.NewLine + LoggerBox.Text;
                });
            };


            Client.MessageIn += (string message) =>
            {
                Dispatcher.InvokeAsync(() =>
                {
                    HandleMessage(message);
                }, System.Windows.Threading.DispatcherPriority.Normal);
            };


            // This offset by client number is replaced by the fixed position set in OnLoaded; for
            // example, a width of 300 and client 2 would give Left 600.
            base.Left = base.Width * clientNo;
            base.Top = 800;


        }

        private async void OnUnload(object? sender, EventArgs e)
        {
             await Client.DisconnectAsync();
        }

        private async void OnLoaded(object? sender, EventArgs e)
        {
            this.InvalidateVisual();
            this.UpdateLayout();

            base.Left = 1024;
            base.Top = 0;

            try
            {
                // The hello is sent only after ConnectAsync has completed. A failed connect is
                // only written to the debug log, and the button handlers still call SendAsync
                // afterwards.
                await Client.ConnectAsync("127.0.0.1", 5000);
                _ = Client.SendAsync("BÜHELO#53#true");
            } catch (Exception ex)
            {
                Tool.Debug.WriteLine("Fehler beim Verbinden: " + ex.Message);
            }

        }
        private void HandleMessage(string message)
        {

            var user_data = message.Split("#");
            LoggerBox.Text = message + Environment.NewLine + LoggerBox.Text;
            if (user_data.Length < 1) return;

            // Only the first field is inspected: "UE#53" turns the switch-on button yellow,
            // "UDE#53" turns it yellow-green, and other commands are only logged.
            switch (user_data[0])
            {
                case "UE":
                    BtnBüEinschalten.Background = new SolidColorBrush(Colors.Yellow);
                    break;

                case "UDE":
                    BtnBüEinschalten.Background = new SolidColorBrush(Colors.YellowGreen);
                    break;
            }

        }

        private void BüEinschaltenClick(object sender, RoutedEventArgs e)
        {

            BtnBüEinschalten.Background = new SolidColorBrush(Colors.Red);
            BtnBüGesichert.Background = new SolidColorBrush(Colors.Yellow);



            // Not awaited, so the buttons are recolored whether or not the send succeeds.
            _ = Client.SendAsync("BÜEINGESCHALTET#53#true");


        }



        private void BüGesichertClick(object sender, RoutedEventArgs e)
        {
            BtnBüGesichert.Background = new SolidColorBrush(Colors.Green);

            _ = Client.SendAsync("BÜGESICHERT#53");
        }


        private void BüAusschaltenClick(object sender, RoutedEventArgs e)
        {
            BtnBüEinschalten.Background = new SolidColorBrush(Colors.LightGray);
            BtnBüGesichert.Background = new SolidColorBrush(Colors.LightGray);

            // Switching off reuses the switch-on command with false as its last field and resets
            // both buttons to light gray.
            _ = Client.SendAsync("BÜEINGESCHALTET#53#false");
        }
    }
}
