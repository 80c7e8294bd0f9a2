/*
 * Prepares a locomotive's decoder for calibration in three steps: writing an initial line from 1
 * up to the decoder's maximum speed, finding the lowest speed step at which the loco runs, and
 * writing the final curve starting at that step. On load the command stations and the measurement
 * system are set up before any button is enabled. Measuring and writing the final curve only
 * unlock once the vehicle records a written initial curve. During the search, the Fahrstufe and
 * Vorwaerts fields are changed by the step, reverse and accept buttons, and every change re-runs
 * MinimaleStufeTesten. All CV writes go through ProgrammiereKennlinie, whose empty result marks a
 * failure and leaves the vehicle's timestamps unchanged.
 */
using Betriebswerk.Views.Loks.Tools.Messsysteme;
using Shared;
using Shared.Database;
using Shared.Zentralen;
using System.Windows;

namespace Betriebswerk.Views.Loks.Tools
{

    /// <summary>
    /// Interaktionslogik für EinmessenVorbereiten.xaml
    /// </summary>
    public partial class EinmessenVorbereiten : LokMessen
    {
        /// <summary>
        /// Created in InitMesssystem during Loaded; moves the loco to its start or stop position
        /// before each test run.
        /// </summary>
        private Messsysteme.Einmessen _messsystem;
        /// <summary>
        /// Speed step under test, kept between 1 and the decoder's step count by the step buttons;
        /// reset to 1 when a search starts and returned by GetFahrstufe.
        /// </summary>
        private int Fahrstufe;
        /// <summary>
        /// Direction of the test run, flipped by the reverse button; true places the loco at the
        /// start position first, false at the stop position.
        /// </summary>
        private bool Vorwaerts = true;
        private EinmessenVorbereiten(Window owner) : base(owner)
        {
            this.InitializeComponent();
            Loaded += OnLoadedLocal;
        }
        /// <summary>
        /// InitLok has to finish before the title is built, because the title reads the loaded
        /// vehicle's record id.
        /// </summary>
        public static async Task ShowDialog(Window owner, string? lok = null)
        {
            EinmessenVorbereiten window = new EinmessenVorbereiten(owner);
            await window.InitLok(lok);
            window.Title = "Probefahrt Lok " + window.vehicle.GetRecord()?.Id;
            window.ShowDialog();
        }
        private void UpdateLabels()
        {
            lblDecoderVorbereitet.Content = "Decoder vorbereitet: " + vehicle.GetInitialeKurveGeschrieben();
            lblMinimalerMotorwertErmittelt.Content = $"Minimaler Motorwert: {vehicle.GetMinimalerMotorwert()}";
            lblKurveSchreiben.Content = "Kurve geschrieben: " + vehicle.GetKurveGeschrieben();
        }
        protected void SetButtonsState(bool state, bool messungAktiv = false)
        {
            btnDecoderVorbereiten.IsEnabled = state;
            // Both depend on a prepared decoder, so they stay disabled while the initial-curve
            // timestamp is empty.
            btnMinimalerMotorwertErmitteln.IsEnabled = state && vehicle.GetInitialeKurveGeschrieben() != "";
            btnKurveSchreiben.IsEnabled = state && vehicle.GetInitialeKurveGeschrieben() != "";
            UpdateLabels();

        }
        private async void OnLoadedLocal(object? sender, EventArgs e)
        {
            // Buttons stay disabled until the stations and measurement system are ready; if setup
            // throws, the message is shown and they remain disabled.
            SetButtonsState(false);

            try
            {
                await InitZentralen();
                await InitMesssystem();
                Logger.LogInfo(this, "InitMesssystem erfolgreich!", "OnLoadedLocal");
                UpdateLabels();
                SetButtonsState(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
                return;
            }


        }
        protected override async Task InitMesssystem()
        {
            // Shares the window's driving and feedback stations, sensor control and vehicle;
            // OnLoadedLocal calls InitZentralen before this.
            _messsystem = new Messsysteme.Einmessen(this, _zentraleFahren, _zentraleRueckmelden, SensorControl, vehicle);
            await _messsystem.InitMesssystem();
        }
        public override int GetFahrstufe()
        {
            return Fahrstufe;
        }
        private async Task MessungBeenden()
        {
            // Ends a search by setting speed 0 on the driving station, re-enabling the main
            // buttons and hiding the search controls.
            await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), 0);
            SetButtonsState(true);
            ///Buttons Ein/Aus Schalten
            btnStufeVerringern.Visibility = Visibility.Collapsed;
            btnStufeErhoehen.Visibility = Visibility.Collapsed;
            btnReverserTesten.Visibility = Visibility.Collapsed;
            btnFahrstufeUebernehmen.Visibility = Visibility.Collapsed;
            btnMinimalerMotorwertStufeAbbrechen.Visibility = Visibility.Collapsed;
        }
        private async void BtnMinimalerMotorwertStufeAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            await MessungBeenden();
        }
        private async Task MinimaleStufeTesten()
        {
            // Shows the step under test, e.g. "Derzeitige Stufe 3 Vorwärts", until UpdateLabels
            // overwrites it.
            lblMinimalerMotorwertErmittelt.Content = $"Derzeitige Stufe {Fahrstufe} {(Vorwaerts ? "Vorwärts" : "Rückwärts")}";
            // The loco is positioned first (start for forward, stop for reverse), then direction
            // and speed are set so it runs at the tested step.
            if (Vorwaerts)
            {
                await _messsystem.BringeLokZuStart();
            }
            else
            {
                await _messsystem.BringeLokZuStop();
            }
            await _zentraleFahren.SetTrainDirection(vehicle.GetAdresse(), Vorwaerts);
            await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), Fahrstufe);
            Logger.LogInfo(this, $"Teste Fahrrstufe {Fahrstufe}", "MinimaleStufeTesten");
        }
        private async void BtnStufeVerringern_Click(object sender, RoutedEventArgs e)
        {
            // The step never drops below 1; at 1 a click simply repeats the test at step 1.
            if (Fahrstufe > 1)
            {
                Fahrstufe--;
            }
            await MinimaleStufeTesten();
        }
        private async void BtnStufeErhoehen_Click(object sender, RoutedEventArgs e)
        {
            // Upper bound is the decoder's step count: with 28 steps, a click at 28 repeats step
            // 28.
            if (Fahrstufe < vehicle.GetDecoder().GetFahrstufen())
            {
                Fahrstufe++;
            }
            await MinimaleStufeTesten();
        }
        private async void BtnReverserTesten_Click(object sender, RoutedEventArgs e)
        {
            Vorwaerts = !Vorwaerts;
            await MinimaleStufeTesten();
        }

        private async void BtnFahrstufeUebernehmen_Click(object sender, RoutedEventArgs e)
        {
            // The tested step becomes the minimal motor value that BtnKurveSchreiben_Click later
            // uses as the start of the curve.
            vehicle.SetMinimalerMotorwert(Fahrstufe);
            SaveVehicle();
            MessungBeenden();

        }

        private async void BtnMinimalerMotorwertErmitteln_Click(object sender, RoutedEventArgs e)
        {
            SetButtonsState(false);
            //Buttons Ein/Aus Schalten
            btnStufeVerringern.Visibility = Visibility.Visible;
            btnStufeErhoehen.Visibility = Visibility.Visible;
            btnReverserTesten.Visibility = Visibility.Visible;
            btnFahrstufeUebernehmen.Visibility = Visibility.Visible;
            btnMinimalerMotorwertStufeAbbrechen.Visibility = Visibility.Visible;

            // Every search starts at step 1 moving forward, whatever the previous search left
            // behind.
            Fahrstufe = 1;
            Vorwaerts = true;
            await ActivateFahren();
            // Function 0 is switched on before the first test run.
            await _zentraleFahren.SetTrainFunction(vehicle.GetAdresse(), 0, true);
            await MinimaleStufeTesten();
        }
        private async void SaveVehicle()
        {
            // The record is saved first, so the labels then show the stored values.
            await Database.SaveRecord(vehicle.GetRecord());
            UpdateLabels();
        }

        /// <summary>
        /// Maps a step linearly from minStep..maxStep onto cvMin..cvMax; with the defaults step 1
        /// gives 1, step 128 gives 255, and step 64 gives 1 + 63/127 × 254 = 127. Steps outside the
        /// range throw.
        /// </summary>
        private int MapSpeedStepToCv(int step, int minStep = 1, int maxStep = 128, byte cvMin = 1, byte cvMax = 255)
        {
            if (step < minStep || step > maxStep)
                throw new ArgumentOutOfRangeException(nameof(step), "Fahrstufe außerhalb des gültigen Bereichs.");

            double percent = (double)(step - minStep) / (maxStep - minStep);
            int cvValue = (int)Math.Round(cvMin + percent * (cvMax - cvMin));

            // Clamp für Sicherheit
            if (cvValue < cvMin) cvValue = cvMin;
            if (cvValue > cvMax) cvValue = cvMax;

            return cvValue;
        }
        /// <summary>
        /// Builds 28 CVs numbered 67 to 94 with values spread evenly from start to end; for start 1
        /// and end 255, entry i is round(1 + i × 254/27), so CV 67 is 1, CV 80 (i = 13) is
        /// round(123.3) = 123 and CV 94 is 255.
        /// </summary>
        private async Task<List<ConfigurationVariable>> ProgrammiereKennlinieKurve(int start, int end)
        {
            if (start < 1 || start > 255) throw new ArgumentOutOfRangeException(nameof(start), "Start muss zwischen 1 und 255 liegen.");
            if (end < 1 || end > 255) throw new ArgumentOutOfRangeException(nameof(end), "Ende muss zwischen 1 und 255 liegen.");
            // The end must be above the start; equal values throw as well.
            if (end <= start) throw new ArgumentException("Ende muss größer als Start sein.");

            List<ConfigurationVariable> ret = new List<ConfigurationVariable>();

            for (int i = 0; i < 28; i++)
            {
                double percent = i / 27.0;
                int ist = (int)Math.Round(start + percent * (end - start));

                // Keeps every value inside the 1..255 range.
                if (ist < 1) ist = 1;
                if (ist > 255) ist = 255;

                ret.Add(new ConfigurationVariable(67 + i, ist));
            }
            return ret;
        }
        private async Task<List<ConfigurationVariable>> ProgrammieremittelwertLinie(int start, int end)
        {
            // Writes start to CV 2, end to CV 5 and 0 to CV 6.
            return new List<ConfigurationVariable> {
                new ConfigurationVariable(2, start),
                new ConfigurationVariable(6, 0),
                new ConfigurationVariable(5, end)
            };
        }
        private async Task<List<ConfigurationVariable>> ProgrammiereKennlinie(int start, int end)
        {
            List<ConfigurationVariable> ret = await ProgrammieremittelwertLinie(start, end);
            // If the decoder uses a speed curve, the 28 curve points are appended after the three
            // line CVs. The curve always starts at 1, whatever start was passed.
            if (vehicle.GetDecoder().UseSpeedCurve())
            {
                foreach (var cv in await ProgrammiereKennlinieKurve(1, end))
                {
                    ret.Add(cv);
                }
            }
            try
            {
                // The programming station is fetched and activated before writing; the CVs are
                // then written one at a time in list order.
                IZentrale zentrale = await GetZentraleProgrammieren();
                await ActivateProgrammieren();
                foreach (var cv in ret)
                {
                    Logger.LogInfo(this, $"Programmiere CV {cv.CV} auf {cv.Value} ", "ProgrammiereKennlinie");
                    await zentrale.WriteCV(cv);
                }
                MessageBox.Show(this, $"Kurve aus {ret.Count} Punkten geschrieben!");
            }
            catch (Exception e)
            {
                // Any failure, even after some CVs were written, returns an empty list, which both
                // callers treat as a failed write.
                MessageBox.Show(this, e.Message);
                return new List<ConfigurationVariable>();
            }

            return ret;
        }
        private async void BtnDecoderVorbereiten_Click(object sender, RoutedEventArgs e)
        {
            SetButtonsState(false);
            // Preparation writes a line from 1 to the decoder's maximum speed. On success it
            // stamps the initial curve and clears the final-curve timestamp, so the final curve
            // must be written again.
            if ((await ProgrammiereKennlinie(1, vehicle.GetDecoder().GetGeschwindkeitMax())).Count == 0)
            {
                SetButtonsState(true);
                return;
            }
            vehicle.SetInitialeKurveGeschrieben(DateTime.Now.ToString());
            vehicle.SetKurveGeschrieben("");
            SaveVehicle();
            SetButtonsState(true);
        }

        private async void BtnKurveSchreiben_Click(object sender, RoutedEventArgs e)
        {
            SetButtonsState(false);
            // The final curve starts at the measured minimal motor value instead of 1.
            if ((await ProgrammiereKennlinie(vehicle.GetMinimalerMotorwert(), vehicle.GetDecoder().GetGeschwindkeitMax())).Count == 0)
            {
                SetButtonsState(true);
                return;
            }
            vehicle.SetKurveGeschrieben(DateTime.Now.ToString());
            SaveVehicle();
            SetButtonsState(true);
        }
    }
}
