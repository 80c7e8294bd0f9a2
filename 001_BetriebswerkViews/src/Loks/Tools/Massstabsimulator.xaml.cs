/*
 * Drives a measured vehicle at a chosen real-world speed. TrainHelper turns the slider value in
 * km/h into a speed step for the current direction and layout scale, and that step is sent to the
 * driving command station. ShowDialog loads the vehicle before showing the window. On load the
 * window checks that the vehicle has been measured, connects, sets forward and enables the
 * controls. Halt runs when the window closes and before each direction change.
 */
using Shared.Settings;
using Shared.TrainControl;
using System.Windows;

namespace Betriebswerk.Views.Loks.Tools
{
    /// <summary>
    /// Drives the vehicle at a real-world speed in km/h: the speed step whose measured model speed
    /// comes nearest to it at the layout scale (TrainHelper over the Einmessen tables).
    /// </summary>
    public partial class Massstabsimulator : LokBase
    {
        /// <summary>
        /// Scale denominator read from the ini file on load; it is 87 by default, shown as 1:87.
        /// </summary>
        private int _massstab;

        private Massstabsimulator(Window owner) : base(owner)
        {
            InitializeComponent();
            Loaded += OnLoadedLocal;
            Closing += async (sender, e) => await Halt();
        }

        public static async void ShowDialog(Window owner, string lok)
        {
            var instance = new Massstabsimulator(owner);
            await instance.InitLok(lok);
            instance.Title = $"Maßstabsimulator Lok {instance.vehicle.GetAdresse()}";
            instance.ShowDialog();
        }

        private async void OnLoadedLocal(object sender, EventArgs e)
        {
            // The speeds come from the measured tables, so the vehicle must be measured first.
            if (vehicle.GetLastEinmessen() == "")
            {
                MessageBox.Show(this, "Lok wurde noch nicht eingemessen!");
                Einmessen.ShowDialog(Owner, vehicle.GetRecord().Id);
                Close();
                return;
            }
            // Returns before the controls are enabled at the end of this handler.
            if (!await InitZentralen()) return;
            await ActivateFahren();
            _vorwaerts = true;
            await _zentraleFahren!.SetTrainDirection(vehicle.GetAdresse(), _vorwaerts);

            _massstab = IniParser.GetInt("LaengenMassstab", 87, "General");
            lblMassstab.Content = $"Maßstab: 1:{_massstab}";
            int maximum = vehicle.GetMaximumSpeed();
            if (maximum <= 0)
            {
                // A vehicle without a positive stored top speed takes the largest value of the
                // forward-direction table from TrainHelper, or 0 when that table is empty.
                maximum = TrainHelper.GetKmhToFahrstufe(vehicle, _massstab)[true].Values.DefaultIfEmpty(0).Max();
            }
            sliderKmh.Maximum = maximum;
            sliderKmh.IsEnabled = btnVorwaerts.IsEnabled = btnRueckwaerts.IsEnabled = btnHalt.IsEnabled = true;
        }

        private async Task Fahren(int kmh)
        {
            // 0 km/h sends step 0 without a table lookup; for example, 40 km/h sends the step
            // whose measured speed at the current scale and direction comes nearest to 40 km/h.
            int fahrstufe = kmh > 0 ? TrainHelper.GetNaechsteFahrstufeByKmh(vehicle, kmh, _vorwaerts, _massstab) : 0;
            lblFahrstufe.Content = $"{kmh} km/h: Fahrstufe {fahrstufe}, im Modell {TrainHelper.ModellGeschwindigkeitCmProSekunde(_massstab, kmh, 1)} cm/s";
            await _zentraleFahren!.SetTrainSpeed(vehicle.GetAdresse(), fahrstufe);
        }

        private async Task Halt()
        {
            sliderKmh.Value = 0;
            if (_zentraleFahren != null)
            {
                await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), 0);
            }
        }

        private async void SliderKmh_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Before the command station is set, moving the slider sends nothing.
            if (_zentraleFahren == null) return;
            await Fahren((int)e.NewValue);
        }

        /// <summary>
        /// The vehicle stops before the direction changes.
        /// </summary>
        private async void BtnRichtung_Click(object sender, RoutedEventArgs e)
        {
            await Halt();
            // Each direction button's Tag must hold text that bool.Parse accepts, such as "True"
            // or "False".
            _vorwaerts = bool.Parse((string)((FrameworkElement)sender).Tag);
            await _zentraleFahren!.SetTrainDirection(vehicle.GetAdresse(), _vorwaerts);
        }

        private async void BtnHalt_Click(object sender, RoutedEventArgs e)
        {
            await Halt();
        }
    }
}
