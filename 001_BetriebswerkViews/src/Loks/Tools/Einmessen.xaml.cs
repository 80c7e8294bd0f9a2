/*
 * Calibrates a locomotive's speed steps on top of MessenBase by supplying the measurement system,
 * row creation, record key names, button states and a single measurement run. On load it stops and
 * opens the programming dialog when the decoder CV set was written in an older version than the
 * decoder's current one. When no curve has been written, it opens the preparation dialog and
 * closes instead. Otherwise it initializes the central units, the measurement system and the value
 * rows, in that order. Messung sets direction and speed, waits for the measurement system's
 * result, stores it in the record and the row, then waits for the run to finish. The remaining
 * buttons start, restart, pause, emergency-stop and cancel the measurement.
 */
using Betriebswerk.Views.Loks.Tools.Messsysteme;
using Shared;
using Shared.Database;
using Shared.Form;
using Shared.Settings;
using Shared.TrainControl;
using Shared.TrainControl.RollingStock;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static Control.Themes.Color;

namespace Betriebswerk.Views.Loks.Tools
{
    public partial class Einmessen : MessenBase
    {
        private Einmessen(Window owner) : base(owner)
        {
            InitializeComponent();

            SlowDownSpeed = 10;

            Loaded += OnLoadedLocal;
        }

        public static async Task ShowDialog(Window owner, string? lok = null)
        {
            var instance = new Einmessen(owner);
            await instance.InitLok(lok);
            instance.Title = $"Einmessen Lok {instance.vehicle.GetAdresse()}";
            instance.ShowDialog();
        }

        protected override async Task InitMesssystem()
        {
            // Needs both central units, so InitZentralen must have run before this.
            Messsystem = new Messsysteme.Einmessen(this, _zentraleFahren, _zentraleRueckmelden, SensorControl, vehicle);

            await Messsystem.InitMesssystem();

            await ActivateFahren();
        }

        private async void OnLoadedLocal(object sender, EventArgs e)
        {
            if (vehicle.GetCvSetWriteVersion() < vehicle.GetDecoder().GetCvSetVersion())
            {
                _ = MessageBox.Show(this, "Decoder CV-Set nicht aktuell!");

                Programmieren.ShowDialog(Owner, vehicle.GetRecord().Id);

                Close();
                return;
            }

            // An empty curve value means the locomotive has not been prepared for calibration.
            if (vehicle.GetKurveGeschrieben() == "")
            {
                EinmessenVorbereiten.ShowDialog(Owner, vehicle.GetRecord().Id);
                Close();
                return;
            }

            // Order matters: InitMesssystem uses the central units, and the rows are built last.
            await InitZentralen();
            await InitMesssystem();
            InitMesswerte();
        }

        protected override void SetButtonsState(bool state, bool messungAktiv = false)
        {
            // Cancel is enabled only while a measurement is running; first-time calibration only
            // while no LastEinmessen value is recorded; recalibration only once rows exist.
            btnAbbrechen.IsEnabled = (!state && messungAktiv);
            btnDecoderEinmessen.IsEnabled = state && (vehicle.GetLastEinmessen() == "");
            btnFahrstufeErneuteinmessen.IsEnabled = state;
            btnDecoderNeuEinmessen.IsEnabled = state && (Messungen.Count > 0);
        }

        protected override InterfaceMessungViewsModel InitialisiereMesswerteRow(int fahrstufe, bool vorwaerts)
        {
            return LokMesswerte.InitialisiereRowEinmessen(vehicle, fahrstufe, vorwaerts);
        }

        protected override InterfaceMessungViewsModel CreateMessung(int fahrstufe, bool vorwaerts)
        {
            Logger.LogInfo(this, "Lege leere Messung an", "CreateMessung");

            MessungRowViewModel mRow = new();

            mRow.Fahrstufe = fahrstufe;
            mRow.Vorwärts = vorwaerts;
            // The track length comes from settings, with 0 passed as the fallback value. It is
            // also stored under the step's "Laenge" key so the record keeps the length its values
            // were measured on.
            mRow.Gleislaenge = SettingsStore.GetIntValue(LoksModule.GetInstance().Settings_EinmessenMessgleisLaenge, 0);

            vehicle.GetRecord()?.SetValue(GetFieldKey(fahrstufe, vorwaerts, "Laenge"), mRow.Gleislaenge);
            Messungen.Add(mRow);

            return mRow;
        }

        protected override async Task<bool> Messung(int fahrstufe, bool vorwaerts, InterfaceMessungViewsModel messung, int wiederholung)
        {
            _vorwaerts = vorwaerts;

            Logger.AddSeparator(this, "Messung");
            Logger.LogInfo(this, $"Messung {fahrstufe} Wiederholung {wiederholung} Vorwärts {_vorwaerts} - Warte auf Ergebnis", "Messung");

            // Fresh sources for each repetition, created before the train starts, so the
            // measurement system completes this run's sources rather than earlier ones.
            Messsystem.MessfahrtResult = new TaskCompletionSource<int>();
            Messsystem.MessfahrtCompleted = new TaskCompletionSource<bool>();

            await _zentraleFahren.SetTrainDirection(vehicle.GetAdresse(), vorwaerts);
            await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), fahrstufe);

            Logger.LogInfo(this, "Zug gestartet?", "Messung");

            try
            {
                // If the measurement system cancels or faults this source, the catch logs the
                // message and returns false.
                await Messsystem.MessfahrtResult.Task;

                // The task has already completed at this point, so Result does not block.
                int ergebnis = Messsystem.MessfahrtResult.Task.Result;

                vehicle.GetRecord()?.SetValue(GetFieldKeyWiederholung(fahrstufe, vorwaerts, wiederholung), ergebnis);

                messung.SetMesswert(wiederholung, ergebnis);

                Logger.LogInfo(this, $"Messung {messung.GetFahrstufe()} Wiederholung {wiederholung} Vorwärts {_vorwaerts} abgeschlossen", "Messung");

                // The next repetition starts only after the run has fully finished, not as soon as
                // the value is known.
                await Messsystem.MessfahrtCompleted.Task;

                return true;
            }
            catch (Exception e)
            {
                Logger.LogInfo(this, "Messung abgebrochen: " + e.Message, "Messung");
                return false;
            }
        }

        private void UpdateLocalButtons(bool enabled)
        {
            btnEinmessenPausieren.IsEnabled = enabled;
        }

        private async void BtnDecoderEinmessen_Click(object sender, RoutedEventArgs e)
        {
            UpdateLocalButtons(true);
            await DecoderEinmessen();
            UpdateLocalButtons(false);
        }

        private async void BtnNeuDecoderEinmessen_Click(object sender, RoutedEventArgs e)
        {
            UpdateLocalButtons(true);

            await MessungenZuruecksetzen();

            UpdateLocalButtons(false);
        }

        private async Task HandleRueckmeldung(string sensor, bool belegt)
        {
        }

        private void BtnFahrstufeErneuteinmessen_Click(object sender, RoutedEventArgs e)
        {
            UpdateLocalButtons(true);
            ErneutEinmessen();
            UpdateLocalButtons(false);
        }

        protected override string GetFieldKey(int fahrstufe, bool vorwaerts, string name)
        {
            return vehicle.GetEinmessenKeyValue(fahrstufe, vorwaerts, name);
        }

        protected override string GetFieldKeyWiederholung(int fahrstufe, bool vorwaerts, int wiederholung)
        {
            return vehicle.GetEinmessenKeyWiederholung(fahrstufe, vorwaerts, wiederholung);
        }

        protected override string GetCompletedKey()
        {
            return Locomotive.LastEinmessen;
        }

        private void BtnEinmessenPausieren_Click(object sender, RoutedEventArgs e)
        {
            // A null MessungPausieren means not paused; the button's Tag keeps the original
            // caption until the second click restores it and completes the source.
            if (MessungPausieren == null)
            {
                MessungPausieren = new TaskCompletionSource<bool>();
                btnEinmessenPausieren.Tag = btnEinmessenPausieren.Content;
                btnEinmessenPausieren.Content = "Messung fortsetzen";
            }
            else
            {
                MessungPausieren.TrySetResult(true);
                btnEinmessenPausieren.Content = btnEinmessenPausieren.Tag;
            }
        }

        private void ToggleNotstop(bool enabled)
        {
            // True means the emergency stop is active, so only the continue button is shown.
            btnNotStop.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            btnFortsetzen.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BtnNotStop_Click(object sender, RoutedEventArgs e)
        {
            // Speed 0 is sent before power is cut; neither call is awaited.
            _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), 0);
            _zentraleFahren.PowerOff();

            ToggleNotstop(true);
        }

        private void BtnFortsetzen_Click(object sender, RoutedEventArgs e)
        {
            // Restores power only; the speed stays at 0 from the emergency stop.
            _zentraleFahren.PowerOn();
            ToggleNotstop(false);
        }

        private async void BtnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            await MessungAbbrechen();
        }
    }
}
