/*
 * Window that measures, for each speed step and direction, how far a locomotive coasts after it is
 * slowed to a crawl speed, and that records reference distances from the buffer to the contact.
 * The static ShowDialog loads the vehicle and sets the crawl speed. The Loaded handler checks that
 * the loco is calibrated and its curve is written, then connects to the stations, builds the
 * Durchrutschweg measuring system, switches the track to driving and fills the grid and buttons.
 * Each run is coordinated through TaskCompletionSource objects on the measuring system: Messung
 * creates them and awaits them, while HandleMessfahrtCompleted, passed to the measuring system as
 * its callback, completes the result and completion sources. Results are written into the vehicle
 * record under keys that the vehicle supplies.
 */
using Betriebswerk.Views.Loks.Tools.Messsysteme;
using Shared;
using Shared.Database;
using Shared.Form;
using Shared.Settings;
using Shared.TrainControl.RollingStock;
using System.Windows;

namespace Betriebswerk.Views.Loks.Tools;

public partial class DurchrutschwegErfassen : MessenBase
{
    /// <summary>
    /// Start time of the crawl phase. It is non-null only between the slowdown in Messung and the
    /// next callback, so callbacks at other times only stop the loco.
    /// </summary>
    private DateTime? _messungStart;
    
    private DurchrutschwegErfassen(Window owner)
        : base(owner)
    {
        InitializeComponent();

        Loaded += OnLoadedLocal;
    }

    // Öffentlicher Startpunkt
    public static async Task ShowDialog(Window owner, string? lok = null)
    {
        var instance = new DurchrutschwegErfassen(owner);
        await instance.InitLok(lok);
        // The crawl speed becomes the second entry of the vehicle's measuring speed steps,
        // replacing the base default of 11. The list needs at least two entries, and this is set
        // before the window is shown, so Loaded and the step filter already use it.
        instance.SlowDownSpeed = instance.vehicle.GetFahrstufenMessen()[1];
        instance.Title = $"Durchrutschweg erfassen Lok {instance.vehicle.GetAdresse()}";
        instance.ShowDialog();
    }

    protected override async Task InitMesssystem()
    {
        // Both stations must be set by InitZentralen before this runs; the callback is what
        // completes the run's result.
        Messsystem = new Durchrutschweg(this, _zentraleFahren!, _zentraleRueckmelden!, SensorControl, vehicle, HandleMessfahrtCompleted);
        await Messsystem.InitMesssystem();
    }
    private async Task HandleMessfahrtCompleted()
    {
        if (_messungStart != null)
        {
            Logger.LogInfo(this, "Berechne & setze Messergebnis", "HandleMessfahrtCompleted");

            // Zeit berechnen
            TimeSpan messfahrtDauer = DateTime.Now - _messungStart.Value;

            // Zeit in Millisekunden umrechnen
            int millisekunden = (int)messfahrtDauer.TotalMilliseconds;

            // Ergebnis setzen
            Messsystem.MessfahrtResult?.TrySetResult(millisekunden);
            // Clearing the start time keeps a second callback in the same run from setting a
            // second result.
            _messungStart = null;
        }

        Logger.LogInfo(this, $"Lok {vehicle.GetAdresse()} anhalten", "HandleMessfahrtCompleted");
        await _zentraleFahren!.SetTrainSpeed(vehicle.GetAdresse(), 0);
        // Completion is signalled only when the loco stands at the end of its travel direction:
        // the stop track when running forward, the start track when running backward. Otherwise
        // Messung keeps waiting.
        if ((GetVorwaerts() && Messsystem.AufStopGleis) || (!GetVorwaerts() && Messsystem.AufStartGleis))
        {
            Messsystem.MessfahrtCompleted.TrySetResult(true);
        }
    }

    private async void OnLoadedLocal(object sender, EventArgs e)
    {
        // An empty last-calibration value means the loco was never calibrated, so the user is sent
        // to the calibration dialog and this window closes before any station is touched.
        if (vehicle.GetLastEinmessen()=="")
        {
            MessageBox.Show(this, "Lok wurde noch nicht eingemssen!");
            Einmessen.ShowDialog(Owner, vehicle.GetRecord()!.Id);
            Close();
            return;
        }

        // Without a written speed curve, the preparation dialog opens instead.
        if (vehicle.GetKurveGeschrieben()=="")
        {
            EinmessenVorbereiten.ShowDialog(Owner, vehicle.GetRecord()!.Id);
            Close();
            return;
        }

        await InitZentralen(); // Auch nötig zur korrekten Belegung des Programmiergleises
        await InitMesssystem();

        await ActivateFahren();

        InitMesswerte();
        InitButtons();
    }

    protected override void SetButtonsState(bool state, bool messungAktiv = false)
    {
        // All three measuring buttons follow the same state together.
        btnDecoderEinmessen.IsEnabled = state;
        btnFahrstufeErneuteinmessen.IsEnabled = state;
        btnDecoderNeuEinmessen.IsEnabled = state;
    }

    protected override InterfaceMessungViewsModel InitialisiereMesswerteRow(int fahrstufe, bool vorwaerts)
    {
        return LokMesswerte.InitialisiereRowDurchrutschen(vehicle, fahrstufe, vorwaerts);
    }

    protected override InterfaceMessungViewsModel CreateMessung(int fahrstufe, bool vorwaerts)
    {
        Logger.LogInfo(this, $"Lege leere Messung an", "CreateMessung");
        // The new empty row is added to Messungen so it shows in the grid before any value exists.
        var row = new DurchrutschwegRowViewModel()
        {
            Fahrstufe = fahrstufe,
            Vorwärts = vorwaerts,
        };

        Messungen.Add(row);
        return row;
    }

    protected override async Task<bool> Messung(int fahrstufe, bool vorwaerts, InterfaceMessungViewsModel messung, int wiederholung)
    {
        _vorwaerts = vorwaerts;

        Logger.AddSeparator(this, "Messung");
        Logger.LogInfo(this, $"Messung {fahrstufe} Wiederholung {wiederholung} Vorwärts {_vorwaerts}- Warte auf Ergebnis", "Messung");

        // Fresh completion sources for each repetition, so a source completed by the previous run
        // cannot release this one early.
        Messsystem.MessfahrtResult = new TaskCompletionSource<int>();
        Messsystem.MessfahrtCompleted = new TaskCompletionSource<bool>();

        ((Durchrutschweg)Messsystem).StartpunktErreicht = new TaskCompletionSource<bool>();

        await _zentraleFahren!.SetTrainDirection(vehicle.GetAdresse(), _vorwaerts);
        await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), fahrstufe);

        Logger.LogInfo(this, $"Zug gestartet?", "Messung");
        // Blocks until the measuring system reports the start point at full speed step; there is
        // no timeout.
        await ((Durchrutschweg)Messsystem).StartpunktErreicht!.Task;

        ((Durchrutschweg)Messsystem).StartpunktErreicht = null;
        Logger.LogInfo(this, $"Startpunkt erreicht - Lok {vehicle.GetAdresse()} Pause", "Messung");
        // Eine kleine Pause vor Fortsetzung
        await Task.Delay(4000);
        

        Logger.LogInfo(this, $"Lok {vehicle.GetAdresse()} fahrt in {SlowDownSpeed} fortsetzen", "Messung");
        await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), SlowDownSpeed);
        // Timing starts right after the slowdown command; the result is the time from here to the
        // callback.
        _messungStart = DateTime.Now;

        await Messsystem.MessfahrtResult.Task;
        // The task has already completed at this point, so reading Result does not block.
        int result = Messsystem.MessfahrtResult.Task.Result;

        // The stored length depends on direction: forward runs use acceleration track 2 and
        // backward runs use acceleration track 1, with 0 when the setting is missing.
        vehicle.GetRecord()!.SetValue(GetFieldKey(fahrstufe, vorwaerts, "Laenge"), SettingsStore.GetIntValue((_vorwaerts == true ? LoksModule.GetInstance().Settings_EinmessenBeschleunigungsgleis2Laenge : LoksModule.GetInstance().Settings_EinmessenBeschleunigungsgleis1Laenge), 0));
        vehicle.GetRecord()!.SetValue(GetFieldKey(fahrstufe, vorwaerts, "Speed"), SlowDownSpeed);
        vehicle.GetRecord()!.SetValue(GetFieldKeyWiederholung(fahrstufe, vorwaerts, wiederholung), result);
        messung.SetMesswert(wiederholung, result);
        Logger.LogInfo(this, $"Messung {messung.GetFahrstufe()} Wiederholung {wiederholung} Vorwärts {_vorwaerts} abgeschlossen", "Messung");

        // Returns only after the loco has stopped on the end track for its direction, so the next
        // repetition starts from a known place.
        await Messsystem.MessfahrtCompleted!.Task;

        return true;
    }

    private async void BtnDecoderEinmessen_Click(object sender, RoutedEventArgs e)
    {
        await DecoderEinmessen();
    }
    
    private async void BtnNeuDecoderEinmessen_Click(object sender, RoutedEventArgs e)
            {
        await MessungenZuruecksetzen();
    }

    private void BtnFahrstufeErneuteinmessen_Click(object sender, RoutedEventArgs e)
    {
        ErneutEinmessen();
    }

    protected override string GetFieldKey(int fahrstufe, bool vorwaerts, string name)
    {
        // Key names for record fields come from the vehicle, so this window and the vehicle read
        // and write the same fields.
        return vehicle.GetDurchrutschenKeyValue(fahrstufe, vorwaerts, name);
    }
    protected override string GetFieldKeyWiederholung(int fahrstufe, bool vorwaerts, int wiederholung)
    {
        return vehicle.GetDurchrutschenKeyWiederholung(fahrstufe, vorwaerts, wiederholung);
    }

    /// <summary>
    /// The measuring buttons unlock only when reference value #2 is at least 0 in both directions;
    /// the reference button is always enabled again.
    /// </summary>
    private void InitButtons()
    {
        btnReferenzwertErfassen.IsEnabled = true;
        SetButtonsState(vehicle.GetReferenzwertDurchrutschen(2, true) >=0 
                     && vehicle.GetReferenzwertDurchrutschen(2, false) >=0);
    }

    protected override List<int> GetMessStufen()
    {
        // Filterung der Messstufen > SlowDownSpeed und < 100
        var filteredList = new List<int>();
        // Example: crawl speed 11 and steps [5, 11, 20, 60, 100] give [20, 60]. Both bounds are
        // strict, so the crawl speed and 100 are left out.
        foreach (int stufe in vehicle.GetFahrstufenMessen())
        {
            if (stufe > SlowDownSpeed && stufe < 100)
            {
                filteredList.Add(stufe);
            }
        }
        return filteredList;
    }

    private async Task<bool> ReferenzfahrtForStufe(int nummer, int stufe, bool vorwaerts)
    {
        _vorwaerts = vorwaerts;
        // Two seconds of pause before the loco starts again in the new direction.
        await Task.Delay(2000);
        Logger.LogInfo(this, $"vorwaerts: {_vorwaerts}", "ReferenzfahrtForStufe");
        
        ((Durchrutschweg)Messsystem).ReferenzfahrtMessen = new TaskCompletionSource<bool>();
        ((Durchrutschweg)Messsystem).ReferenzfahrtCompleted = new TaskCompletionSource<bool>();

        await _zentraleFahren.SetTrainDirection(vehicle.GetAdresse(), _vorwaerts);
        await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), stufe);

        // Waits for the measuring system to signal that the loco has reached the measuring point
        // of the reference run.
        await ((Durchrutschweg)Messsystem).ReferenzfahrtMessen!.Task;

        string current = vehicle.GetReferenzwertDurchrutschen(nummer, vorwaerts).ToString();
        // The dialog is pre-filled with the stored value, or left empty when that value is -1.
        // Cancelling returns null, which aborts the reference run.
        double? result = Shared.Form.Prompts.Number.ShowDialog(this,
            "Wert erfassen",
            "Wie weit ist der Puffer (in Fahrtrichtung)\nvom Kontakt entfernt (in mm)?", current != "-1" ? current : "");
        if (result == null)
        {
            return false; // Abbruch der Messung
        }
        // The entry is truncated to an int, so 123.7 mm is stored as 123.
        vehicle.SetReferenzwertDurchrutschen(nummer, stufe, vorwaerts, (int)result!.Value);

        // After the value is entered, the loco moves on at crawl speed until the measuring system
        // reports the run as complete.
        await _zentraleFahren.SetTrainSpeed(vehicle.GetAdresse(), SlowDownSpeed);
        await ((Durchrutschweg)Messsystem).ReferenzfahrtCompleted!.Task;
        ((Durchrutschweg)Messsystem).ReferenzfahrtCompleted = null;
        return true;
    }

    private async Task<bool> Referenzfahrt(int nummer, int stufe)
    {
        // Each reference run starts from the start track.
        await Messsystem.BringeLokZuStart();

        // The backward run happens only if the forward run was not cancelled; either cancellation
        // leads to the error box and false.
        if (await ReferenzfahrtForStufe(nummer, stufe, true))
        {
            if (await ReferenzfahrtForStufe(nummer, stufe, false))
            {
                return true;
            }
        }
        MessageBox.Show(this, $"Referenzfahrt(#{nummer}) {stufe} vorwärts wurde abgebrochen!", "Fehler",
            MessageBoxButton.OK, MessageBoxImage.Error);
        return false;
    }

    private async Task ReferenzwertErfassen()
    {
        btnReferenzwertErfassen.IsEnabled = false;
        // Function 0 is switched on before the reference runs.
        _zentraleFahren!.SetTrainFunction(vehicle.GetAdresse(), 0, true);

        // Reference #1 uses speed step 1. Reference #2 uses the crawl speed and runs only if #1
        // finished in both directions.
        if (await Referenzfahrt(1, 1))
        {
            await Referenzfahrt(2, SlowDownSpeed); 
        }

        // Wegbewegen vom Sensor
        await Messsystem.BringeLokZuStart();

        // The record is saved whether or not the runs completed, so values entered before a
        // cancellation are kept.
        await Database.SaveRecord(vehicle.GetRecord()!);
        InitButtons();
    }

    private async void ReferenzwertErfassen_Click(object sender, RoutedEventArgs e)
    {
        MessageBoxResult result = MessageBox.Show(this, "Soll der Referenzwert erfasst werden?", "Bestätigung",
            MessageBoxButton.YesNo, MessageBoxImage.Question);

        if (result == MessageBoxResult.Yes)
        {
            await ReferenzwertErfassen();
        }
    }

    protected override string GetCompletedKey()
    {
        // Key for the vehicle field that records when the overrun measurement was last completed.
        return Locomotive.LastDurchrutschen;
    }
}
