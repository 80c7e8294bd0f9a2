/*
 * Provides a test-run window for one locomotive: it drives the loco to the start track, starts it
 * at a speed step picked for a requested km/h, waits for a track sensor, and then lets a
 * TrainController brake it so it stops a set distance past that sensor. The measuring system
 * passes sensor reports to HandleRueckmeldung, which resolves the TaskCompletionSource that
 * ProbefahrtDurchfuehren awaits, so that source must be replaced before the loco starts moving.
 * Other buttons run a timed fixed-distance drive, return the loco to the start, toggle an
 * emergency stop and keep a running distance estimate built from per-step speed tables.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Betriebswerk.Views.Loks.Tools;
using Shared;
using Shared.TrainControl;
using Shared.Zentralen.Events;
using Window = System.Windows.Window;

namespace Betriebswerk.Views.Development
{
    public partial class Probefahrt : LokMessen
    {
        private LokMesswerte messwerteFenster;
        private bool _currentVorwaerts = true;
        /// <summary>
        /// Keyed first by direction (true = forward), then by speed step, giving the speed in mm
        /// per second. It stays null until InitValues runs, and TrainSpeedChange and Testfahrt
        /// check for that.
        /// </summary>
        private Dictionary<bool, Dictionary<int, int>>? _mmProSekunde = null;
        /// <summary>
        /// Same keys as _mmProSekunde, holding the slide distance for each speed step.
        /// </summary>
        private Dictionary<bool, Dictionary<int, int>>? _durchrutschWege = null;
        private int _currentFahrstufe = 0;
        /// <summary>
        /// Time of the last speed change; null until the first one, so the first change adds no
        /// distance.
        /// </summary>
        private DateTime? _start = null;
        /// <summary>
        /// Running total in mm shown in the Strecke label; btnReset_Click clears it.
        /// </summary>
        private int _zurueckgelegteStrecke = 0;
        private Probefahrt(Window owner) : base(owner)
        {
            InitializeComponent();
            Loaded += OnLoadedLocal;
        }

        /// <summary>
        /// Being async void, this returns to the caller at the first await, before the dialog
        /// opens; InitLok must finish before the title can read the record id.
        /// </summary>
        public static async void ShowDialog(Window owner, string? lok = null)
        {

            var window = new Probefahrt(owner);
            await window.InitLok(lok);

            window.Title = "Probefahrt Lok " + window.vehicle.GetRecord()?.Id;
            window.ShowDialog();
        }

        /// <summary>
        /// Resolved by HandleRueckmeldung: true when sensor 3 reports first, false when sensor 4 or
        /// 5 does. TrySetResult keeps only the first outcome for each instance.
        /// </summary>
        private TaskCompletionSource<bool> _bremstrecke_erreicht = new();
        protected async void OnLoadedLocal(object sender, EventArgs e)
        {
            Top = 50;
            messwerteFenster = LokMesswerte.Show(this, vehicle.GetRecord().Id);
            // Places the measurement window 10 px below this one, which is why Top is set first.
            messwerteFenster.Top = Top+Height+10;
            Activate();
            // The command stations are set up before the measuring system, which is built from
            // them.
            await InitZentralen();
            await InitMesssystem();

        }

        protected override async Task InitMesssystem()
        {
            // Passing HandleRueckmeldung sends every sensor report from the measuring system to
            // this window.
            Messsystem = new Loks.Tools.Messsysteme.Callback(this, _zentraleFahren, _zentraleRueckmelden, null, vehicle, HandleRueckmeldung);
            await Messsystem.InitMesssystem();
        }
        private void TrainDirectionChange(object? sender, TrainDirectionChangeArgs e)
        {
            
        }

        /// <summary>
        /// Adds the distance driven at the old step since the previous change, then stores the new
        /// step and direction. Example: 120 mm/s for 2500 ms gives 120 * 2500 / 1000 = 300 mm. When
        /// the direction flips, that segment is dropped instead of added. Until the speed tables
        /// are loaded it does nothing.
        /// </summary>
        private void TrainSpeedChange(object? sender, TrainSpeedChangeArgs e)
        {
            if(_mmProSekunde==null)return;
            Logger.LogInfo(this, "[Probefahrt.TrainSpeedChange]", "TrainSpeedChange");
            var gefahrenButNotCompleted = 0;
            if (_start.HasValue)
            {
                gefahrenButNotCompleted = _mmProSekunde[_currentVorwaerts][_currentFahrstufe] * (int)(DateTime.Now-_start.Value).TotalMilliseconds / 1000;
                
            }
            _start = DateTime.Now;
            if (_currentVorwaerts == e.Vorwaerts)
            {
                UpdateZurueckgelegteStecke(gefahrenButNotCompleted);    
            }
            
            _currentFahrstufe = e.Fahrstufe;
            _currentVorwaerts= e.Vorwaerts;
        }
        private void InitValues()
        {
            _mmProSekunde = TrainHelper.GetFahrstufeToMmProSekunde(vehicle);
            _durchrutschWege = TrainHelper.GetFahrstufeDurchrutschWeg(vehicle);
        }
        private void InitSlider()
        {
            // Pixel width of each sensor section's bar; the sum 173+575+345+575+115 = 1783 sets
            // the slider's width and maximum, and 1823 for the window with 40 px extra.
            var widths2Margin = new List<(Rectangle, int)>
            {
                (StatusStartgleisSensor, 173),
                (StatusBeschleunigungsgleis1Sensor, 575),
                (StatusMessgleisSensor, 345),
                (StatusBeschleunigungsgleis2Sensor, 575),
                (StatusStopgleisSensor, 115)
            };

            var totalWidth = 0;
            foreach (var (e, width) in widths2Margin)
            {
                e.Width = width;
                e.Height = 10;
                e.Fill = Brushes.Gray;
                // A 3 px gap follows every bar except the last.
                e.Margin = e==StatusStopgleisSensor ? new Thickness(0,0,0,0) : new Thickness(0,0,3,0);
                totalWidth += width;
            }
            PositionSlider.Minimum = 0;
            PositionSlider.Width = totalWidth;
            PositionSlider.Maximum = totalWidth;
            
            PositionSlider.TickFrequency = 10;
            PositionSlider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.BottomRight;

            // Ticks every 10 units with snapping, and the slider is disabled for user input.
            PositionSlider.IsSnapToTickEnabled = true;
            PositionSlider.IsEnabled = false;
            
            Width = totalWidth+40;
        }

        /// <summary>
        /// Moves the front of the loco: the upper thumb when forward, the lower thumb when
        /// backward, by move slider units.
        /// </summary>
        private void MoveLokSptize(int move)
        {
            SetLokSpitze(_vorwaerts? PositionSlider.HigherValue + move : PositionSlider.LowerValue - move);
        }

        /// <summary>
        /// Clamps to the slider: forward positions are capped at Width, backward ones at 0, and
        /// only the thumb for the current direction changes.
        /// </summary>
        private void SetLokSpitze(double position)
        {
            if (_vorwaerts)
            {
                if (position > PositionSlider.Width)
                {
                    position = PositionSlider.Width;
                }
                PositionSlider.HigherValue = position;
                return;
            }
            if (position < 0)
            {
                position = 0;
            }
            PositionSlider.LowerValue = position;
        }

        private void ToggleFields(bool enable)
        {
            InputFahrstufe.IsEnabled = enable;
            InputStrecke.IsEnabled = enable;
            btnProbefahrtStarten.IsEnabled = enable;
        }

        /// <summary>
        /// Reports that arrive while the shared initialisation task is still running are dropped,
        /// so they cannot resolve _bremstrecke_erreicht.
        /// </summary>
        private async Task HandleRueckmeldung(string sensor, bool belegt)
        {
            if (Loks.Tools.Messsysteme.Base.TaskInitialisierung != null)
            {
                if (Loks.Tools.Messsysteme.Base.TaskInitialisierung?.Task.IsCompleted == false)
                {
                    Logger.LogInfo(this, "Rueckmeldung bevor Task initialisiert wurde - ignoriere",
                        "HandleRueckmeldung");
                    return;
                }
            }
            // Sensor 3 belegt → Erster Meilenstein 3 erreicht 
            if (sensor == "3" && belegt)
            {
                Logger.LogInfo(this, "Sensor 3 belegt - ca. 500mm gefahren", "HandleRueckmeldung");

                // Task als erfolgreich abschließen
                _bremstrecke_erreicht.TrySetResult(true);
            }
            else if (sensor == "4" && belegt)
            {
                Logger.LogInfo(this, "Sensor 4 belegt - ca. 840mm gefahren", "HandleRueckmeldung");
                // A later sensor before sensor 3 means sensor 3 was missed.
                _bremstrecke_erreicht.TrySetResult(false);
            }
            else if (sensor == "5" && belegt)
            {
                Logger.LogInfo(this, "Sensor 5 belegt - ca. 1400mm gefahren", "HandleRueckmeldung");
                _bremstrecke_erreicht.TrySetResult(false);
            }
        }

        /// <summary>
        /// Runs one braking test: kmh picks the starting speed step, and distanz_mm is how far past
        /// sensor 3 the loco should stop. If sensor 3 is missed it stops the loco and returns at
        /// once. Otherwise it runs until the controller reports Stopped or 200 ticks pass, then
        /// saves LastProbefahrt and shows the result.
        /// </summary>
        private async Task ProbefahrtDurchfuehren(int kmh, int distanz_mm)
        {
            Logger.LogInfo(this, "BringeLokZuStart", "ProbefahrtDurchfuehren");
            await Messsystem.BringeLokZuStart();

            var to_mmPerSecond = TrainHelper.GetFahrstufeToMmProSekunde(vehicle);
            var fs_to_durchrutsch = TrainHelper.GetFahrstufeDurchrutschWeg(vehicle);
            var fs_to_kmh = TrainHelper.GetKmhToFahrstufe(vehicle);

            // Built from this vehicle's speed, slide-distance and km/h tables, so the braking plan
            // depends on those values.
            var controller = new TrainController(to_mmPerSecond, fs_to_durchrutsch, fs_to_kmh, 20);

            // Starte Fahrt
            await _zentraleFahren.SetTrainDirection(vehicle.GetAdresse(), true);

            // Zurücksetzen des Task
            _bremstrecke_erreicht = new TaskCompletionSource<bool>();

            Logger.LogInfo(this, $"Starte Fahrt mit {kmh} km/h, stoppe nach Sensor + {distanz_mm}mm",
                "ProbefahrtDurchfuehren");
            // The reset above must come before this call starts the loco, or a report from this
            // run could land on the previous source.
            await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), controller.FindSpeedStepForKmh(kmh, true));

            // Warte auf Sensor 3 (nach ca. 500mm)
            Logger.LogInfo(this, "Warte auf Sensor 3 (ca. 500mm)...", "ProbefahrtDurchfuehren");
            // If sensor 3 is missed, sensor 4 or 5 ends the wait and the loco is stopped.
            if (!await _bremstrecke_erreicht.Task)
            {
                Logger.LogInfo(this, "Sensor 3 nicht gemeldet - Lok wird angehalten", "ProbefahrtDurchfuehren");
                await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), 0);
                return;
            }

            // Sensor 3 wurde erreicht → Berechne Bremsstrecke
            Logger.LogInfo(this, "Sensor 3 erreicht! Starte Bremsvorgang...", "ProbefahrtDurchfuehren");
            // From here the controller plans the braking; the loop below only feeds it elapsed
            // time and sends the step it chooses.
            controller.StopAfterDistance(kmh, distanz_mm, true);

            // Integrationsschleife bis Stopped
            bool sensorPassedThisTick = true; // Das letzte Mal war Sensor unter Lok
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            long lastTickMs = 0;
            int tickCount = 0;

            Logger.LogInfo(this, "Tick | Position | FS | Zustand | DistToTarget", "ProbefahrtDurchfuehren");

            // The 200-tick cap limits the loop to roughly 20 s of 100 ms delays plus command time
            // if the controller never reaches Stopped.
            while (controller.GetState() != TrainControlState.Stopped && tickCount < 200)
            {
                long now = stopwatch.ElapsedMilliseconds;
                double deltaTimeSec = (now - lastTickMs) / 1000.0;
                lastTickMs = now;

                // The first tick measures about 0 ms, so anything under 10 ms is replaced by 0.1
                // s, the nominal tick length.
                if (deltaTimeSec < 0.01) deltaTimeSec = 0.1;

                controller.Update(deltaTimeSec, sensorPassedThisTick);
                sensorPassedThisTick = false; // Reset nach Rising Edge
                int speedStep = controller.GetCurrentSpeedStep();

                await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), speedStep);

                Logger.LogInfo(this, $"{tickCount,4} | {controller.GetCurrentPositionMm(),8:F1} | {speedStep,2} | {controller.GetState(),-14} | {controller.GetDistanceToTargetMm():F1}", "ProbefahrtDurchfuehren");

                await Task.Delay(100);
                tickCount++;
            }

            // Stop
            await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), 0);

            

            Logger.LogInfo(this, "=== Fahrt beendet ===", "ProbefahrtDurchfuehren");
            Logger.LogInfo(this, $"Endposition (berechnet): {controller.GetCurrentPositionMm():F1} mm",
                "ProbefahrtDurchfuehren");
            Logger.LogInfo(this, $"Zielposition war: {distanz_mm} mm", "ProbefahrtDurchfuehren");
            // Stamps the record with the finish time and saves it, after the loco has been
            // stopped.
            vehicle.GetRecord().SetValue(Shared.TrainControl.RollingStock.Locomotive.LastProbefahrt, DateTime.Now.ToString());
            await Shared.Database.Database.SaveRecord(vehicle.GetRecord());

            MessageBox.Show(this,
                $"Fahrt beendet!\n\nBerechnete Position: {controller.GetCurrentPositionMm():F1} mm\nZiel: {distanz_mm} mm",
                "Probefahrt", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Sends the direction first, then the speed step, to the vehicle's address.
        /// </summary>
        private async Task SendSpeedStepToCommandStation(int speedStep, bool forward)
        {
            await _zentraleFahren.SetTrainDirection(vehicle.GetAdresse(), forward);
            await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), speedStep);
        }

        /// <summary>
        /// Fixed test: 60 km/h, stopping 250 mm past sensor 3.
        /// </summary>
        private async void btnProbefahrtStarten_Click(object sender, RoutedEventArgs e)
        {
            int kmh = 60;
            int distanz_mm = 250;
            await ProbefahrtDurchfuehren(kmh, distanz_mm);
        }
        /// <summary>
        /// Drives the loco to the start track, then sets it to forward, which also re-applies the
        /// forward marker on the slider.
        /// </summary>
        private async Task LokSynchronisieren()
        {
            Logger.LogInfo(this, "BringeLokZuStart", "LokSynchronisieren");
            await Messsystem.BringeLokZuStart();

            Logger.LogInfo(this, "Set Fahrtrichtung", "LokSynchronisieren");
            await SetFahrtrichtung(true);
        }

        private async void btnLokPositionSynchronisieren_Click(object sender, RoutedEventArgs e)
        {
            await LokSynchronisieren();
        }

        /// <summary>
        /// The field is set before sending so that SetLokSpitze picks the matching thumb;
        /// re-applying the current value runs it through the clamp.
        /// </summary>
        private async Task SetFahrtrichtung(bool vorwaerts)
        {
            _vorwaerts = vorwaerts;
            await _zentraleFahren.SetTrainDirection(vehicle.GetAdresse(), _vorwaerts);
            SetLokSpitze(_vorwaerts ? PositionSlider.HigherValue : PositionSlider.LowerValue);
        }

        /// <summary>
        /// Tag holds the speed step at index 0 and the distance in mm at index 1, comma-separated.
        /// </summary>
        private async void btnFahreStrecke5_Click(object sender, RoutedEventArgs e)
        {
            string[] eingaben = ((Button)sender).Tag.ToString().Split(",");
            await Testfahrt(double.Parse(eingaben[1]), int.Parse(eingaben[0]));
        }

        /// <summary>
        /// Timed drive with no sensor feedback: time = distance / speed from the table for the
        /// current direction, then wait and stop. Example: 500 mm at 125 mm/s gives 4 s, so 4000
        /// ms. No direction is sent; the loco keeps its current one.
        /// </summary>
        private async Task Testfahrt(double streckeInMillimeter, int fahrstufe)
        {
            Logger.LogInfo(this, $"=== btnFahreStrecke5_Click ===", "Testfahrt");
            // Loads the speed tables on first use.
            if (_mmProSekunde == null) InitValues();
            // 1. Berechne Dauer
            var sekunden = streckeInMillimeter / _mmProSekunde[_vorwaerts][fahrstufe];
            int milliSekunden = (int)(sekunden * 1000);
            Logger.LogInfo(this, $"Ich fahre {_mmProSekunde[_vorwaerts][fahrstufe]} mm pro Sekunde {(_vorwaerts?"Vowärts":"Rückwärts")}, d.h. ich müsste {milliSekunden} MilliSekunden ({sekunden} Sekunden) für {streckeInMillimeter}mm in Stufe {fahrstufe} fahren","Testfahrt");
            
            // 3. Setze Geschwindigkeit
            await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), fahrstufe);
            await Task.Delay(milliSekunden);
            // 5. Stoppe Lok
            await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), 0);
        }

        /// <summary>
        /// enabled means the emergency stop is active: the stop button hides and the resume button
        /// shows.
        /// </summary>
        private void ToggleNotstop(bool enabled)
        {
            btnNotStop.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            btnFortsetzen.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Speed 0 is sent before power is cut, then the resume button replaces this one.
        /// </summary>
        private void BtnNotStop_Click(object sender, RoutedEventArgs e)
        {
            _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), 0);
            _zentraleFahren.PowerOff();
            ToggleNotstop(true);
        }
        
        private void BtnFortsetzen_Click(object sender, RoutedEventArgs e)
        {
            _zentraleFahren.PowerOn();
            ToggleNotstop(false);
        }

        /// <summary>
        /// The label shows both the last segment and the running total.
        /// </summary>
        private void UpdateZurueckgelegteStecke(int gefahreneStrecke)
        {
            _zurueckgelegteStrecke += gefahreneStrecke;
            Strecke.Content = $"aktuell: {gefahreneStrecke} mm | gesamt {_zurueckgelegteStrecke} mm";
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            _zurueckgelegteStrecke = 0;
            // Called with 0 only to refresh the label after clearing.
            UpdateZurueckgelegteStecke(0);
        }

        /// <summary>
        /// Tag holds km/h and distance in mm, comma-separated, for ProbefahrtDurchfuehren.
        /// </summary>
        private async void btnProbefahrtForSufe(object sender, RoutedEventArgs e)
        {
            string[] eingaben = ((Button)sender).Tag.ToString().Split(",");
            await ProbefahrtDurchfuehren(int.Parse(eingaben[0]), int.Parse(eingaben[1]));
        }
    }
}
