/*
 * A single WPF window serves as a hand control panel for the IZentrale command station given to
 * GetInstance. The constructor subscribes to the station's power, connection, direction, speed and
 * function events and registers listeners for sensors 1 to 8 through SensorenManager. Those events
 * repaint buttons and sensor fields, while button clicks call back into the station using the
 * address kept in _lokAdresse. A CV editor keeps one ConfigurationVariable in step with the CV and
 * value text boxes and eight bit checkboxes. Closing the window removes the station subscriptions
 * and clears the singleton, so the next GetInstance builds a fresh window.
 */
using Shared.Zentralen.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Shared.Zentralen.Uhlenbrock
{
    public partial class Control : BaseWindow
    {
        /// <summary>
        /// The station every handler talks to; it is set once in the constructor.
        /// </summary>
        private IZentrale _zentrale = null;
        /// <summary>
        /// Holds the one open window, and is cleared in OnClosedLocal so a closed window is not
        /// handed out again.
        /// </summary>
        private static Control _instance = null;
        /// <summary>
        /// Direction, speed, function and POM commands use this address; it is set to 3 on load and
        /// replaced by whatever Lok parses to on each key release.
        /// </summary>
        private int _lokAdresse = 0;

        /// <summary>
        /// Shared working copy for the CV editor: a read replaces it, and the text boxes and bit
        /// checkboxes edit it in place.
        /// </summary>
        private ConfigurationVariable _CVValue = new ConfigurationVariable(0, 0);

        /// <summary>
        /// Private, so windows are only created through GetInstance.
        /// </summary>
        private Control(IZentrale zentrale) : base(null)
        {
            InitializeComponent();

            _zentrale = zentrale;

            // Each subscription here has a matching removal in OnClosedLocal; a handler added here
            // without one would leave the station still calling into the closed window.
            _zentrale.PowerStateChange += new EventHandler<PowerStateChangeArgs>(UpdatePowerStatus);
            _zentrale.ConnectionStateChange += new EventHandler<ConnectionStateChangeArgs>(UpdateConnectionStatus);
            _zentrale.TrainDirectionChange += new EventHandler<TrainDirectionChangeArgs>(UpdateTrainDirection);
            _zentrale.TrainSpeedChange += new EventHandler<TrainSpeedChangeArgs>(UpdateTrainSpeed);
            _zentrale.TrainFunctionChange += new EventHandler<TrainFunctionChangeArgs>(UpdateTrainFunction);

            // Manual placement is needed for the Left and Top values below to take effect.
            WindowStartupLocation = WindowStartupLocation.Manual;

            var workArea = SystemParameters.WorkArea;

            // Set the window's position to the right and top of the screen
            Left = workArea.Right - this.Width;
            Top = workArea.Top + 40;

            Loaded += OnLoadedLocal;
            Closed += OnClosedLocal;

            // Keys are the strings "1" to "8", matching the eight sensor fields that
            // SetSensorStatus can paint.
            for (int i = 1; i <= 8; i++)
            {
                RegisterSensor(i.ToString());
            };

        }

        private void RegisterSensor(string key)
        {
            SensorenManager.AddListener(_zentrale,
                key,
                (zentrale, sensor, belegt) =>
                {
                    // The sensor key comes back as a string and is parsed to choose the field to
                    // paint.
                    SetSensorStatus(int.Parse(sensor), belegt);
                }
                );
        }

        /// <summary>
        /// Once a window exists it is returned as is, so the zentrale argument only matters until
        /// that window is closed.
        /// </summary>
        public static Control GetInstance(IZentrale zentrale)
        {
            if (_instance == null)
            {
                _instance = new Control(zentrale);
            }
            return _instance;
        }

        protected void OnLoadedLocal(Object sender, EventArgs e)
        {
            // The address resets to 3 each time the window loads, and the text box shows it.
            _lokAdresse = 3;
            Lok.Text = _lokAdresse.ToString();
        }

        private void OnClosedLocal(object? sender, EventArgs e)
        {
            _zentrale.PowerStateChange -= UpdatePowerStatus;
            _zentrale.ConnectionStateChange -= UpdateConnectionStatus;
            _zentrale.TrainDirectionChange -= UpdateTrainDirection;
            _zentrale.TrainSpeedChange -= UpdateTrainSpeed;
            _zentrale.TrainFunctionChange -= UpdateTrainFunction;
            // The singleton is cleared only if it still points at this window.
            if (_instance == this) _instance = null;
        }

        private void TestLokF0_Click(object sender, RoutedEventArgs e)
        {
            _zentrale.SetTrainFunction(3, 0, true);
        }

        private void TestSensorAll_click(object sender, RoutedEventArgs e)
        {
            _zentrale.SwitchTurnout(22, true);
        }

        private void TestWeicheR_Click(object sender, RoutedEventArgs e)
        {
            _zentrale.SwitchTurnout(20, false);
            _zentrale.SwitchTurnout(21, false);

        }

        private void TestWeicheG_Click(object sender, RoutedEventArgs e)
        {
            _zentrale.SwitchTurnout(20, true);
            _zentrale.SwitchTurnout(21, true);
        }

        /// <summary>
        /// Can be called from any thread: off the UI thread it calls itself again synchronously
        /// through the Dispatcher. Occupied sensors turn light coral and free ones yellow; numbers
        /// outside 1 to 8 change nothing.
        /// </summary>
        public void SetSensorStatus(int sensor, bool belegt = false)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => SetSensorStatus(sensor, belegt));
                return;
            }

            var color = belegt ? Brushes.LightCoral : Brushes.Yellow;

            switch (sensor)
            {
                case 1: Sensor1.Background = color; break;
                case 2: Sensor2.Background = color; break;
                case 3: Sensor3.Background = color; break;
                case 4: Sensor4.Background = color; break;
                case 5: Sensor5.Background = color; break;
                case 6: Sensor6.Background = color; break;
                case 7: Sensor7.Background = color; break;
                case 8: Sensor8.Background = color; break;
                default: return;
            }
        }

        /// <summary>
        /// Shows exactly one of the two buttons: a when active is false, b when active is true.
        /// Hidden keeps the button's layout space.
        /// </summary>
        private void ToggleButtons(bool active, Button a, Button b)
        {
            a.Visibility = active ? Visibility.Hidden : Visibility.Visible;
            b.Visibility = active ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Text that does not parse keeps the previous address, so typing "12x" leaves the last
        /// good value in use.
        /// </summary>
        private void Nummer_KeyUp(object sender, KeyEventArgs e)
        {
            if (int.TryParse(Lok.Text, out int result))
            {
                _lokAdresse = result;
            }
            e.Handled = true;
        }

        private void ToggleVerbindenTrennen(bool active)
        {
            this.ToggleButtons(active, BtnVerbinden, BtnTrennen);
        }

        /// <summary>
        /// A true state shows BtnTrennen and hides BtnVerbinden; false does the reverse.
        /// </summary>
        private void UpdateConnectionStatus(object sender, ConnectionStateChangeArgs args)
        {
            this.ToggleVerbindenTrennen(args.State);
        }

        private async void BtnTrennen_Click(object sender, RoutedEventArgs e)
        {
            await _zentrale.Stop();
        }

        private async void BtnVerbinden_Click(object sender, RoutedEventArgs e)
        {
            await _zentrale.Start();
        }

        private void ToggleAnAus(bool active)
        {
            ToggleButtons(active, BtnAn, BtnAus);
        }

        /// <summary>
        /// Power on shows BtnAus, power off shows BtnAn.
        /// </summary>
        private void UpdatePowerStatus(object sender, PowerStateChangeArgs args)
        {
            this.ToggleAnAus(args.State);
        }

        private void BtnAus_Click(object sender, RoutedEventArgs e)
        {
            _zentrale.PowerOff();
        }

        private void BtnEin_Click(object sender, RoutedEventArgs e)
        {
            _zentrale.PowerOn();
        }


        private void UpdateTrainDirection(object sender, TrainDirectionChangeArgs e)
        {
            // The current direction is painted yellow and the other light gray, taken from the
            // event rather than from _lokAdresse.
            btnFahrrichtungvorwärts.Background = e.Vorwaerts ? Brushes.Yellow : Brushes.LightGray;
            btnFahrrichtungRückwärts.Background = !e.Vorwaerts ? Brushes.Yellow : Brushes.LightGray;
        }
        private void btnFahrrichtungRückwärts_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo(this, nameof(btnFahrrichtungRückwärts_Click), nameof(btnFahrrichtungRückwärts_Click));
            _zentrale.SetTrainDirection(_lokAdresse, false);
        }

        private void btnFahrrichtungvorwärts_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo(this, nameof(btnFahrrichtungvorwärts_Click), nameof(btnFahrrichtungvorwärts_Click));
            _zentrale.SetTrainDirection(_lokAdresse, true);
        }

        /// <summary>
        /// Only the slider value changes here; the speed command itself goes out from
        /// Fahrstufe_Changed when the value changes.
        /// </summary>
        private void btnSpeedDown_Click(object sender, RoutedEventArgs e)
        {
            if (Fahrstufe.Value > 0) Fahrstufe.Value -= 1;
        }

        private void btnSpeedUp_Click(object sender, RoutedEventArgs e)
        {
            // The check comes before the increment, so 127 becomes 128 and 128 stays 128.
            if (Fahrstufe.Value < 128) Fahrstufe.Value += 1;
        }

        private void UpdateTrainSpeed(object sender, TrainSpeedChangeArgs e)
        {
        }

        /// <summary>
        /// The cast truncates the slider's double, so 12.7 is sent as speed step 12.
        /// </summary>
        private void Fahrstufe_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _zentrale.SetTrainSpeed(_lokAdresse, (int)Fahrstufe.Value);
        }

        private void UpdateTrainFunction(object sender, TrainFunctionChangeArgs e)
        {
            // The button is found by the name "F" plus the function number, so function 4 paints
            // F4. Yellow means on and gray means off.
            var button = (Button)FindName("F" + e.Funktion)!;
            button.Background = e.Status ? Brushes.Yellow : Brushes.Gray;
        }

        private void Function_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            // The button name without its leading "F" gives the function number ("F12" gives 12).
            // The state sent is the opposite of what the yellow background shows, so each click
            // toggles the function.
            _zentrale.SetTrainFunction(_lokAdresse, int.Parse(button.Name.Substring(1)), !(button.Background == Brushes.Yellow));
        }

        /// <summary>
        /// Both buttons are disabled while a read or write is awaited, so a second request cannot
        /// start in the meantime.
        /// </summary>
        private void ToggleCVButtons(bool active)
        {
            BtnCVLesen.IsEnabled = active;
            BtnCVSchreiben.IsEnabled = active;

        }

        private async void BtnCVLesen_Click(object sender, RoutedEventArgs e)
        {
            ToggleCVButtons(false);
            // The result replaces _CVValue entirely; the bit checkboxes are not refreshed here.
            _CVValue = await _zentrale.ReadCV(int.Parse(CV.Text));
            Value.Text = _CVValue.Value.ToString();
            ToggleCVButtons(true);
        }

        private async void BtnCVSchreiben_Click(object sender, RoutedEventArgs e)
        {
            ToggleCVButtons(false);
            // CV number and value are taken from the text boxes at click time, and the checkboxes
            // are brought in line before the write is sent.
            _CVValue.CV = int.Parse(CV.Text);
            _CVValue.Value = int.Parse(Value.Text);
            UpdateValueCheckboxes();
            await _zentrale.WriteCV(_CVValue);
            ToggleCVButtons(true);
        }

        /// <summary>
        /// Each checkbox's Tag holds its bit index. Ticking sets that bit and unticking clears it
        /// in _CVValue, then the value box shows the resulting number.
        /// </summary>
        private void UpdateCVValue_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = (CheckBox)sender;
            if ((bool)checkbox.IsChecked!)
            {
                _CVValue.SetBit(int.Parse(checkbox.Tag.ToString()!));
            }
            else
            {
                _CVValue.ClearBit(int.Parse(checkbox.Tag.ToString()!));
            }
            Value.Text = _CVValue.Value.ToString();
        }

        private void UpdateValueCheckboxes()
        {
            // Checkboxes Bit0 to Bit7 mirror the _CVValue indexer for indices 0 to 7.
            for (int i = 0; i <= 7; i++)
            {
                var checkbox = (CheckBox)FindName("Bit" + i);
                checkbox.IsChecked = _CVValue[i];
            }
        }

        private void UpdateCVValue_Input(object sender, KeyEventArgs e)
        {
            // Unlike the write button, this path accepts bad input: text that does not parse
            // counts as 0.
            _CVValue.CV = int.TryParse(CV.Text, out int cv) ? cv : 0;
            _CVValue.Value = int.TryParse(Value.Text, out int value) ? value : 0;
            UpdateValueCheckboxes();
        }

        private void BtnPOM_Click(object sender, RoutedEventArgs e)
        {
            // Passes the current _CVValue and address to POM without awaiting or reading any
            // result.
            _zentrale.POM(_lokAdresse, _CVValue);
        }
    }
}
