using Shared;
using Shared.Database;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Betriebswerk.Views.Loks.Tools
{
    /// <summary>
    /// The measuring loop of Einmessen and DurchrutschwegErfassen: every measuring step in both
    /// directions with GetWiederholungen() repetitions each (numbered from 1). Each run starts from
    /// the end of the track it leaves (forward from the start track, backward from the stop
    /// track); the vehicle record is saved after each step and direction and, once all are
    /// measured, stamped with GetCompletedKey(). The derived window names the parts messungenGrid,
    /// lastMeasurement and infoLine.
    /// </summary>
    public abstract class MessenBase : LokMessen
    {
        protected ObservableCollection<InterfaceMessungViewsModel> Messungen = [];
        /// <summary>
        /// Set while paused; the loop waits for it before the next run and then clears it.
        /// </summary>
        protected TaskCompletionSource<bool>? MessungPausieren;
        private TaskCompletionSource<bool>? _abbruch;
        private readonly Dictionary<InterfaceMessungViewsModel, bool> _richtung = [];
        private int _fahrstufe;

        protected MessenBase(Window owner) : base(owner)
        {
        }

        public static int GetWiederholungen()
        {
            return 5;
        }

        protected virtual void SetButtonsState(bool state, bool messungAktiv = false)
        {
        }

        protected abstract InterfaceMessungViewsModel InitialisiereMesswerteRow(int fahrstufe, bool vorwaerts);
        protected abstract InterfaceMessungViewsModel CreateMessung(int fahrstufe, bool vorwaerts);
        protected abstract Task<bool> Messung(int fahrstufe, bool vorwaerts, InterfaceMessungViewsModel messung, int wiederholung);
        protected abstract string GetFieldKey(int fahrstufe, bool vorwaerts, string name);
        protected abstract string GetFieldKeyWiederholung(int fahrstufe, bool vorwaerts, int wiederholung);
        protected abstract string GetCompletedKey();

        /// <summary>
        /// The step of the run in progress, which the measuring system reads.
        /// </summary>
        public override int GetFahrstufe()
        {
            return _fahrstufe;
        }

        protected virtual List<int> GetMessStufen()
        {
            return vehicle.GetFahrstufenMessen();
        }

        private DataGrid MessungenGrid => (DataGrid)FindName("messungenGrid");

        private void SetLabel(string name, string text)
        {
            ((Label)FindName(name)).Content = text;
        }

        /// <summary>
        /// Shows the steps already measured completely; the others are measured by DecoderEinmessen.
        /// </summary>
        protected void InitMesswerte()
        {
            Messungen.Clear();
            _richtung.Clear();
            foreach (int fahrstufe in GetMessStufen())
            {
                foreach (bool vorwaerts in new[] { true, false })
                {
                    InterfaceMessungViewsModel row = InitialisiereMesswerteRow(fahrstufe, vorwaerts);
                    if (row != null)
                    {
                        Messungen.Add(row);
                        _richtung[row] = vorwaerts;
                    }
                }
            }
            MessungenGrid.ItemsSource = Messungen;
            SetButtonsState(true);
        }

        private bool IstGemessen(int fahrstufe, bool vorwaerts)
        {
            return Messungen.Any(m => m.GetFahrstufe() == fahrstufe && _richtung.TryGetValue(m, out bool v) && v == vorwaerts);
        }

        /// <summary>
        /// Measures every step and direction not yet shown and stamps the completed key when all
        /// are done.
        /// </summary>
        protected async Task DecoderEinmessen()
        {
            List<(int, bool)> offen = [];
            foreach (int fahrstufe in GetMessStufen())
            {
                foreach (bool vorwaerts in new[] { true, false })
                {
                    if (!IstGemessen(fahrstufe, vorwaerts))
                    {
                        offen.Add((fahrstufe, vorwaerts));
                    }
                }
            }
            if (await Messen(offen))
            {
                vehicle.GetRecord().SetValue(GetCompletedKey(), DateTime.Now.ToString());
                await Database.SaveRecord(vehicle.GetRecord());
            }
            SetButtonsState(true);
        }

        /// <summary>
        /// Drops all stored runs and the completed stamp, then measures everything again.
        /// </summary>
        protected async Task MessungenZuruecksetzen()
        {
            if (MessageBox.Show(this, "Sollen alle Messungen verworfen und neu gemessen werden?", "Bestätigung",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            foreach (int fahrstufe in GetMessStufen())
            {
                foreach (bool vorwaerts in new[] { true, false })
                {
                    for (int wiederholung = 1; wiederholung <= GetWiederholungen(); wiederholung++)
                    {
                        vehicle.GetRecord().RemoveValue(GetFieldKeyWiederholung(fahrstufe, vorwaerts, wiederholung));
                    }
                }
            }
            vehicle.GetRecord().RemoveValue(GetCompletedKey());
            await Database.SaveRecord(vehicle.GetRecord());
            Messungen.Clear();
            _richtung.Clear();
            await DecoderEinmessen();
        }

        /// <summary>
        /// Measures the rows selected in the grid again.
        /// </summary>
        protected async Task ErneutEinmessen()
        {
            List<InterfaceMessungViewsModel> auswahl = MessungenGrid.SelectedItems.OfType<InterfaceMessungViewsModel>().ToList();
            if (auswahl.Count == 0)
            {
                MessageBox.Show(this, "Bitte die Fahrstufen in der Tabelle auswählen, die erneut gemessen werden sollen.");
                return;
            }
            List<(int, bool)> offen = [];
            foreach (InterfaceMessungViewsModel row in auswahl)
            {
                offen.Add((row.GetFahrstufe(), _richtung[row]));
                Messungen.Remove(row);
                _richtung.Remove(row);
            }
            await Messen(offen);
            SetButtonsState(true);
        }

        /// <summary>
        /// Stops the vehicle and ends the running measurement after its current run; the runs
        /// measured so far stay stored.
        /// </summary>
        protected async Task MessungAbbrechen()
        {
            _abbruch?.TrySetResult(true);
            MessungPausieren?.TrySetResult(true);
            Messsystem.MessfahrtResult?.TrySetCanceled();
            Messsystem.MessfahrtCompleted?.TrySetCanceled();
            Messsysteme.Base.TaskInitialisierung?.TrySetCanceled();
            await _zentraleFahren!.SetTrainSpeed(vehicle.GetAdresse(), 0);
        }

        /// <summary>
        /// Runs the repetitions of each step and direction in turn; false when cancelled or a run
        /// failed.
        /// </summary>
        private async Task<bool> Messen(List<(int, bool)> offen)
        {
            _abbruch = new TaskCompletionSource<bool>();
            SetButtonsState(false, true);
            // A step and direction left unfinished is taken off the grid, so it is measured again.
            InterfaceMessungViewsModel? aktuell = null;
            try
            {
                foreach ((int fahrstufe, bool vorwaerts) in offen)
                {
                    InterfaceMessungViewsModel messung = CreateMessung(fahrstufe, vorwaerts);
                    _richtung[messung] = vorwaerts;
                    aktuell = messung;
                    for (int wiederholung = 1; wiederholung <= GetWiederholungen(); wiederholung++)
                    {
                        if (MessungPausieren != null)
                        {
                            SetLabel("infoLine", "Messung pausiert");
                            await MessungPausieren.Task;
                            MessungPausieren = null;
                        }
                        if (_abbruch.Task.IsCompleted)
                        {
                            return false;
                        }
                        SetLabel("infoLine", $"Fahrstufe {fahrstufe} {(vorwaerts ? "vorwärts" : "rückwärts")}, Wiederholung {wiederholung} von {GetWiederholungen()}");
                        _vorwaerts = vorwaerts;
                        Task start = vorwaerts ? Messsystem.BringeLokZuStart() : Messsystem.BringeLokZuStop();
                        Task<bool> lauf = Run(start, fahrstufe, vorwaerts, messung, wiederholung);
                        if (await Task.WhenAny(lauf, _abbruch.Task) != lauf || !await lauf)
                        {
                            return false;
                        }
                        SetLabel("lastMeasurement", $"Fahrstufe {fahrstufe} {(vorwaerts ? "vorwärts" : "rückwärts")} #{wiederholung}: "
                            + vehicle.GetRecord().GetNumberValue(GetFieldKeyWiederholung(fahrstufe, vorwaerts, wiederholung), -1));
                    }
                    await Database.SaveRecord(vehicle.GetRecord());
                    aktuell = null;
                }
                SetLabel("infoLine", "");
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            finally
            {
                Messsystem.MessfahrtResult = null;
                Messsystem.MessfahrtCompleted = null;
                if (aktuell != null)
                {
                    Messungen.Remove(aktuell);
                    _richtung.Remove(aktuell);
                }
                if (_abbruch.Task.IsCompleted)
                {
                    SetLabel("infoLine", "Messung abgebrochen");
                }
            }
        }

        private async Task<bool> Run(Task start, int fahrstufe, bool vorwaerts, InterfaceMessungViewsModel messung, int wiederholung)
        {
            await start;
            _vorwaerts = vorwaerts;
            _fahrstufe = fahrstufe;
            bool ok = await Messung(fahrstufe, vorwaerts, messung, wiederholung);
            // No run is pending between two runs, so the measuring system only stops the vehicle.
            Messsystem.MessfahrtResult = null;
            Messsystem.MessfahrtCompleted = null;
            return ok;
        }
    }
}
