/*
 * Hub window for setting up one locomotive. It loads a vehicle from the typed id, shows when it
 * was last programmed, run in, calibrated, slip-measured and test-driven, and opens the matching
 * tool dialog. Tools unlock in stages: programming needs a loaded vehicle, running in also needs a
 * recorded CV write, and the remaining tools also need a running-in date. LokLaden and LokReset
 * switch the window between a locked state holding a vehicle and an empty input state. If loading
 * fails when the window opens, the edit dialog takes over and this window closes.
 */
using System.Windows;
using System.Windows.Input;
using Betriebswerk.Views.Development;
using Betriebswerk.Views.Loks.Data;
using Shared;
using Shared.TrainControl.RollingStock;

namespace Betriebswerk.Views.Loks.Tools
{

    /// <summary>
    /// Interaktionslogik für Einrichten.xaml
    /// </summary>
    public partial class Einrichten : FormWindow
    {
        /// <summary>
        /// Null until LokLaden finds a powered vehicle; the tool buttons are enabled only while it
        /// is set.
        /// </summary>
        private IPoweredRailVehicle? vehicle;
        private Einrichten(Window owner, string? lok = null) : base(owner)
        {
            this.InitializeComponent();
            // A passed id is placed in the input so that OnLoadedLocal loads it right away.
            if (lok != null)
            {
                InputLok.Text = lok;
            }
            Loaded += OnLoadedLocal;
        }
        public static void ShowDialog(Window owner, string? lok = null)
        {
            new Einrichten(owner, lok).ShowDialog();
        }
        private async void OnLoadedLocal(object? sender, EventArgs e)
        {
            try
            {
                await LokLaden();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
                // A load error passes the typed id on to LokEdit and closes this window.
                LokEdit.ShowDialog(Owner, InputLok.Text);
                this.Close();
                return;
            }
        }
        private async Task LokLaden()
        {
            if (InputLok.Text != "")
            {
                // A "Lok#" prefix is stripped, so "Lok#12" is looked up as "12".
                InputLok.Text = InputLok.Text.Replace("Lok#", "");
                var obj = await RollingstockHelper.GetVehicle(InputLok.Text);
                // A record that is not a powered vehicle does not set vehicle.
                if (obj is IPoweredRailVehicle)
                {
                    vehicle = (IPoweredRailVehicle)obj;
                }
                ShowFeedback(vehicle != null ? FormFeedback.Speichern : FormFeedback.NichtGefunden);

            }
            //Einstellungen übernehmen
            if (vehicle != null)
            {
                //Eingabefeld sperren
                InputLok.IsEnabled = false;
                btnLokLaden.IsEnabled = false;
                btnLokReset.IsEnabled = true;
                setTitle(vehicle.GetAdresse().ToString());
                lblProgrammierten.Content = "Zuletzt Programmiert: " + vehicle.GetLastCVWrite();
                lblEinfahren.Content = "Eingefahren am: " + vehicle.GetEingefahren();
                lblEinmessen.Content = "Zuletzt Eingemessen: " + vehicle.GetLastEinmessen();
                lblDurchrutschen.Content = "Zuletzt Durchrutschen gemessen: " + vehicle.GetLastDurchrutschen();
                lblProbefahrt.Content = "Zuletzt Probegefahren: " + vehicle.GetLastProbefahrt();
                // An empty timestamp means the step was never done: an empty last CV write keeps
                // running in and all later tools disabled.
                ToggleButtons(true, vehicle.GetLastCVWrite() != "", vehicle.GetEingefahren() != "");
            }
            else //oder Reset ausführen
            {
                // With an empty input or no vehicle found, the window goes back to its empty
                // state.
                LokReset();
            }
        }
        private async void InputLok_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marking the key as handled keeps Enter from reaching other handlers.
                e.Handled = true;
                await LokLaden();
            }
        }
        private void ToggleButtons(bool enabled, bool programmiert = false, bool eingefahren = false)
        {
            btnDecoderProgrammieren.IsEnabled = enabled;
            btnEinfahren.IsEnabled = enabled & programmiert;
            btnEinmessen.IsEnabled = enabled & programmiert & eingefahren;
            btnDecoderDurchrutschenMessen.IsEnabled = enabled & programmiert & eingefahren;
            btnMassstabsimulator.IsEnabled = enabled & programmiert & eingefahren;
            btnDecoderProbefahrt.IsEnabled = enabled & programmiert & eingefahren;

        }
        private async void BtnLokLaden_Click(object sender, RoutedEventArgs e)
        {
            await LokLaden();
        }
        private void setTitle(string title)
        {
            this.Title = "Einrichten Lok " + title;
        }
        private void LokReset()
        {
            setTitle("?");
            this.vehicle = null;
            InputLok.Text = "";
            InputLok.IsEnabled = true;
            btnLokLaden.IsEnabled = true;
            btnLokReset.IsEnabled = false;
            ToggleButtons(false);
            // Focus returns to the input so the next id can be typed at once.
            InputLok.Focus();
        }
        private void BtnLokReset_Click(object sender, RoutedEventArgs e)
        {
            LokReset();
        }
        private void BtnProgrammieren_Click(object sender, RoutedEventArgs e)
        {
            // Each tool receives the id of the loaded record, not the typed text.
            Programmieren.ShowDialog(this, vehicle.GetRecord().Id);
        }
        private void BtnEinfahren_Click(object sender, RoutedEventArgs e)
        {
            Einfahren.ShowDialog(this, vehicle.GetRecord().Id);
        }
        private void BtnEinmessen_Click(object sender, RoutedEventArgs e)
        {
            Einmessen.ShowDialog(this, vehicle.GetRecord().Id);
        }
        private void BtnDurchrutschenMessen_Click(object sender, RoutedEventArgs e)
        {
            DurchrutschwegErfassen.ShowDialog(this, vehicle.GetRecord().Id);
        }
        private void BtnProbefahrt_Click(object sender, RoutedEventArgs e)
        {
            Probefahrt.ShowDialog(this, vehicle.GetRecord().Id);
        }
        private void BtnMassstabsimulator_Click(object sender, RoutedEventArgs e)
        {
            Massstabsimulator.ShowDialog(this, vehicle.GetRecord().Id);
        }
    }
}
