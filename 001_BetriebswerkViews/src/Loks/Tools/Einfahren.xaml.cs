/*
 * Runs in a locomotive by driving it 30 minutes forward and then 30 minutes backward through every
 * fourth speed step, showing direction, step and remaining time. When the run finishes, the
 * current time is written to the record's Locomotive.Eingefahren field and saved. The start
 * handler creates a TaskCompletionSource and a CancellationTokenSource, launches StarteEinfahren
 * without awaiting it and awaits the completion source. The cancel button cancels the completion
 * source and the token. Abbrechen returns the dialog to its idle state on load and after every
 * run.
 */
using Shared.Database;
using Shared.TrainControl;
using Shared.TrainControl.RollingStock;
using System.Windows;
using System.Windows.Controls;

namespace Betriebswerk.Views.Loks.Tools
{
    public partial class Einfahren : LokBase
    {
        /// <summary>
        /// Shared by three methods: the start handler awaits it, StarteEinfahren sets it to true,
        /// and the cancel button sets it cancelled.
        /// </summary>
        private TaskCompletionSource<bool> EinfahrenAbgeschlossen;
        /// <summary>
        /// Null while no run is active; Abbrechen cancels, disposes and clears it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private Einfahren(Window owner) : base(owner)
        {
            InitializeComponent();
            Loaded += OnLoadedLocal;
        }

        /// <summary>
        /// InitLok must finish before the title reads the vehicle record.
        /// </summary>
        public static async Task ShowDialog(Window owner, string lok)
        {
            var instance = new Einfahren(owner);
            await instance.InitLok(lok);
            instance.Title = "Einfahren Lok " + instance.vehicle?.GetRecord().Id;
            instance.ShowDialog();
        }

        private async void OnLoadedLocal(object sender, EventArgs e)
        {
            // Must run before Abbrechen, which sends speed 0 through _zentraleFahren.
            await InitZentralen();

            await Abbrechen();
        }

        private async void BtnEinfahrenStarten_Click(object sender, RoutedEventArgs e)
        {
            btnEinfahrenStarten.IsEnabled = false;
            await ActivateFahren();
            btnEinfahrenAbbrechen.IsEnabled = true;

            // **Task vorbereiten, der abgeschlossen wird, wenn das Einfahren fertig ist**
            EinfahrenAbgeschlossen = new TaskCompletionSource<bool>();

            // **CancellationTokenSource erstellen**
            _cancellationTokenSource = new CancellationTokenSource();

            // **Einfahren-Prozess starten (nicht blockierend)**
            _ = StarteEinfahren(_cancellationTokenSource.Token);

            try
            {
                // **Warten, bis der Einfahren-Prozess abgeschlossen ist oder abgebrochen wurde**
                if (await EinfahrenAbgeschlossen.Task)
                {
                    vehicle.GetRecord().SetValue(Locomotive.Eingefahren, DateTime.Now);
                    await Database.SaveRecord(vehicle.GetRecord());
                }
            }
            catch (TaskCanceledException)
            {
                Console.WriteLine("[Einfahren] Task wurde abgebrochen");
            }

            // Runs after both completion and cancel; after a cancel click Abbrechen runs twice,
            // and the second call finds the token source already null.
            await Abbrechen();
        }

        private async Task Abbrechen()
        {
            // **Abbruch signalisieren**
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            // Clearing the field lets later calls skip cancel and dispose through the null checks.
            _cancellationTokenSource = null;

            await _zentraleFahren?.SetTrainSpeed(vehicle.GetAdresse(), 0);

            lblRichtung.Content = "-";
            lblFahrstufe.Content = "-";
            lblVerbleibend.Content = "-";

            btnEinfahrenStarten.IsEnabled = true;
            btnEinfahrenAbbrechen.IsEnabled = false;
        }

        private async void BtnEinfahrenAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            // Sets cancelled before Abbrechen so the awaiting start handler leaves through its
            // catch and skips saving the date; once the run has finished, it only stops the loco.
            EinfahrenAbgeschlossen?.TrySetCanceled();
            await Abbrechen();
        }

        /// <summary>
        /// On cancel, ThrowIfCancellationRequested or Task.Delay throws; the caller discards this
        /// task, so SetResult is simply never reached.
        /// </summary>
        private async Task StarteEinfahren(CancellationToken cancellationToken)
        {
            // 30 Minuten vorwärts, 30 Minuten rückwärts
            int richtungTimeSecs = 30 * 60;
            // 3600 seconds over both directions, used only for the remaining-time display.
            int gesamtZeit = richtungTimeSecs * 2;

            int fahrstufen = vehicle.GetDecoder().GetFahrstufen();
            // The time of a direction is shared by the visited steps (every fourth); e.g. 28
            // steps visit 7, 257 s each.
            int anzahlFahrstufen = ((vehicle.GetDecoder().GetFahrstufen() - 4) / 4) + 1;
            // Integer division drops the remainder: 1800 / 7 = 257, so one direction lasts 1799
            // seconds.
            int timePerFahrstufe = richtungTimeSecs / anzahlFahrstufen;
            int vergangenGesamt = 0;

            Console.WriteLine($"[StarteEinfahren] timePerFahrstufe={timePerFahrstufe}, anzahlFahrstufen={anzahlFahrstufen}, gesamtZeit={gesamtZeit}");

            foreach (bool vorwaerts in new[] { true, false })
            {
                lblRichtung.Content = vorwaerts ? "Vorwärts" : "Rückwärts";

                await _zentraleFahren.SetTrainDirection(vehicle.GetAdresse(), vorwaerts);

                // Steps 4, 8, 12, …; with a step count that is not a multiple of 4, e.g. 14, the
                // highest step is 12.
                for (int fahrstufe = 4; fahrstufe <= vehicle.GetDecoder().GetFahrstufen(); fahrstufe += 4)
                {
                    await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), fahrstufe);
                    lblFahrstufe.Content = fahrstufe.ToString();

                    for (int i = 0; i < timePerFahrstufe; i++)
                    {
                        // **Prüfen, ob die Aufgabe abgebrochen wurde**
                        cancellationToken.ThrowIfCancellationRequested();

                        // **Verbleibende Zeit berechnen**
                        int verbleibend = gesamtZeit - vergangenGesamt;

                        // **Update im UI-Thread sicher ausführen**
                        await Dispatcher.InvokeAsync(() =>
                        {
                            // Minutes and seconds, e.g. 3599 shows "59:59".
                            lblVerbleibend.Content = $"{verbleibend / 60:D2}:{verbleibend % 60:D2}";
                        });

                        await Task.Delay(1000, cancellationToken);

                        // Counted after the delay, so the display shows the time left at the start
                        // of each second.
                        vergangenGesamt++;
                    }
                }
            }

            // **Einfahren erfolgreich abgeschlossen**
            EinfahrenAbgeschlossen?.SetResult(true);
        }
    }
}
