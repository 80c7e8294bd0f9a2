using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Betriebswerk.Views.Loks.Tools
{
    /// <summary>
    /// One row of the Einmessen grid and of the Einmessen tab in LokMesswerte: the timed runs of a
    /// speed step in one direction over the measuring track. Werte[i] holds repetition i (1..n),
    /// Werte[0] is unused.
    /// </summary>
    public class MessungRowViewModel : INotifyPropertyChanged, InterfaceMessungViewsModel
    {
        private int _fahrstufe;
        private bool _vorwärts;
        private int _gleislaenge;

        public ObservableCollection<int> Werte { get; } = [];

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void SetMesswert(int index, int value)
        {
            while (Werte.Count <= index)
                Werte.Add(0);
            Werte[index] = value;
            // Every shown value derives from the list, so all bindings refresh.
            OnPropertyChanged("");
        }

        public int GetFahrstufe()
        {
            return Fahrstufe;
        }

        private List<int> Gemessen => Werte.Skip(1).Where(w => w > 0).ToList();

        public int Fahrstufe
        {
            get => _fahrstufe;
            set
            {
                _fahrstufe = value;
                OnPropertyChanged(nameof(Fahrstufe));
            }
        }

        public bool Vorwärts
        {
            get => _vorwärts;
            set
            {
                _vorwärts = value;
                OnPropertyChanged(nameof(Vorwärts));
            }
        }

        /// <summary>
        /// Length of the measuring track in mm the times were taken over.
        /// </summary>
        public int Gleislaenge
        {
            get => _gleislaenge;
            set
            {
                _gleislaenge = value;
                OnPropertyChanged("");
            }
        }

        public int? Messung0 => Werte.Count > 1 ? Werte[1] : null;
        public int? Messung1 => Werte.Count > 2 ? Werte[2] : null;

        public int Niedrigster => Gemessen.Count > 0 ? Gemessen.Min() : -1;
        public int Hoechster => Gemessen.Count > 0 ? Gemessen.Max() : -1;
        public int Differenz => Gemessen.Count > 0 ? Hoechster - Niedrigster : -1;
        public int Durchschnitt => Gemessen.Count > 0 ? (int)Gemessen.Average() : 0;
        public int MesszeitMittel => Durchschnitt;

        public string Geschwindigkeit1 => Geschwindigkeit(Messung0 ?? 0);
        public string Geschwindigkeit2 => Geschwindigkeit(MesszeitMittel);

        /// <summary>
        /// Model speed over the track, e.g. 1000 mm in 2000 ms gives " (500 mm/s)".
        /// </summary>
        private string Geschwindigkeit(int zeitMs)
        {
            return zeitMs > 0 ? $" ({Gleislaenge * 1000 / zeitMs} mm/s)" : "";
        }

        /// <summary>
        /// Yellow while repetitions are missing, red when the runs differ by more than a tenth of
        /// their average, green otherwise.
        /// </summary>
        public string LED => Gemessen.Count < MessenBase.GetWiederholungen() ? "Yellow" : Differenz * 10 > Durchschnitt ? "Red" : "Green";
        public string TextColor => LED == "Red" ? "Red" : "Black";
    }
}
