/*
 * Holds the measured values of one speed step in one direction and keeps highest, lowest, spread
 * and truncated average up to date as values arrive. SetMesswert stores one repetition and
 * recomputes all four, raising a change notification for each so bound UI controls refresh. Reset
 * empties only the value list.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.PortableExecutable;
using System.Windows.Media.Media3D;

namespace Betriebswerk.Views.Loks.Tools
{
    public class DurchrutschwegRowViewModel : INotifyPropertyChanged, InterfaceMessungViewsModel
    {
        private int _fahrstufe;
        private bool _vorwärts;

        /// <summary>
        /// -1 means no value yet; for example values 5 then 3 give Hoechster 5, Niedrigster 3,
        /// Differenz 2.
        /// </summary>
        private int _differenz = -1, _niedrigster = -1, _hoechster = -1, _durchschnitt;

        public ObservableCollection<int> Werte { get; } = [];

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void SetMesswert(int index, int value)
        {
            // Pads with zeros up to index so a repetition can be written out of order; e.g. index
            // 2 on an empty list adds three entries. Repetitions count from 1, Werte[0] is unused.
            while (Werte.Count <= index)
                Werte.Add(0);

            if (Werte[index] != value)
            {
                Werte[index] = value;
                // The property name carries the index, e.g. "Werte[2]", so a binding to that one
                // element is notified.
                OnPropertyChanged($"Werte[{index}]");
            }

            if (value > _hoechster)
            {
                _hoechster = value;
                OnPropertyChanged(nameof(Hoechster));
            }

            // The -1 check lets the first value replace the sentinel, since no real value is below
            // -1 otherwise.
            if (value < _niedrigster || _niedrigster == -1)
            {
                _niedrigster = value;
                OnPropertyChanged(nameof(Niedrigster));
            }
            // Recomputed and announced on every call, even when neither extreme changed.
            _differenz = _hoechster - _niedrigster;
            OnPropertyChanged(nameof(Differenz));

            // Integer average over the repetitions 1..index, truncated; e.g. values 7 and 8 give 7.
            _durchschnitt = 0;
            foreach (var t in Werte.Skip(1))
                _durchschnitt += t;
            // SetMesswert needs an index of at least 1: with only Werte[0] the divisor is zero.
            // Zeros padded in for skipped repetitions are included in the sum and count.
            _durchschnitt /= Werte.Count - 1;
            OnPropertyChanged(nameof(Durchschnitt));
        }

        public void Reset()
        {
            Werte.Clear();
        }

        public int GetFahrstufe()
        {
            return Fahrstufe;
        }

        public int Fahrstufe
        {
            get => _fahrstufe;
            set
            {
                _fahrstufe = value;
                OnPropertyChanged(nameof(Fahrstufe));
            }
        }
        public bool Vorwärts { 
            get => _vorwärts; 
            set
            {
                _vorwärts = value;
                OnPropertyChanged(nameof(Vorwärts));
            }
        }

        public int Differenz
        {
            get => _differenz;
        }

        public int Niedrigster
        {
            get => _niedrigster;
        }

        public int Hoechster
        {
            get => _hoechster;
        }

        public int Durchschnitt 
        {
            get => _durchschnitt;
        }
    }
}
