/*
 * Models a train as an ordered, observable list of TrainUnit objects. It keeps each unit's
 * back-reference, position number and front and end flags in step with that list and the travel
 * direction. Any change to the collection, to Nummer or to Vorwaerts leads to UpdateAllUnits,
 * which renumbers every unit, while setting Kmh copies the speed onto each unit. Units can be
 * added or removed at either end, whole trains joined, and a tail cut off into a new train that is
 * registered with TrainManager.
 */
using Shared.Zentralen;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Shared.TrainControl
{
    public class Train : INotifyPropertyChanged
    {
        private int? _nummer;
        private bool _vorwaerts;
        private ObservableCollection<TrainUnit> _units;

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public int? Nummer
        {
            get => _nummer;
            // Notifies and renumbers on every assignment, even when the value is unchanged, unlike
            // Vorwaerts.
            set { _nummer = value; OnPropertyChanged(nameof(Nummer)); UpdateAllUnits(); }
        }

        public bool Vorwaerts
        {
            get => _vorwaerts;
            // Only a real change of direction notifies and renumbers; flipping it reverses the
            // numbering and which end carries FirstUnit.
            set { if (_vorwaerts != value) { _vorwaerts = value; OnPropertyChanged(nameof(Vorwaerts)); UpdateAllUnits(); } }
        }

        public ObservableCollection<TrainUnit> Units
        {
            get => _units;
            set
            {
                // Only the collection created in the private constructor has the renumbering
                // handler attached; a collection assigned here has none.
                _units = value;
                OnPropertyChanged(nameof(Units));
            }
        }

        /// <summary>
        /// Handed on to the trains produced by TrenneNachPosition, so a split-off train uses the
        /// same controller.
        /// </summary>
        public IZentrale Zentrale;

        private int _kmh;
        public int Kmh
        {
            get => _kmh;
            set
            {
                _kmh = value;
                OnPropertyChanged(nameof(Kmh));
                UpdateGeschwindigkeit();
            }
        }


        /// <summary>
        /// Copies the value held in _kmh to each unit that is in Units at the time of the call.
        /// </summary>
        public void UpdateGeschwindigkeit()
        {
            foreach (TrainUnit unit in Units)
            {
                unit.Kmh = _kmh;
            }
        }

        private Train()
        {
            // Units must exist before Vorwaerts is set, because the Vorwaerts setter runs (the
            // field starts as false) and calls UpdateAllUnits, which reads Units.Count.
            Units = new ObservableCollection<TrainUnit>();
            Vorwaerts = true;
            // From here on every Add, Insert or Remove on this collection renumbers all units.
            Units.CollectionChanged += (s, e) => UpdateAllUnits();
        }

        public Train(IZentrale zentrale, int? nummer = null) : this()
        {
            this.Zentrale = zentrale;
            Nummer = nummer;
        }

        private void UpdateAllUnits()
        {
            // An empty train has nothing to renumber.
            if (Units.Count == 0)
            {
                return;
            }

            // Forward, index 0 is the rear: with three units, indices 0, 1, 2 get UnitNummer 3, 2,
            // 1, index 2 is FirstUnit and index 0 is LastUnit. Backward, the same list gets 1, 2,
            // 3 with index 0 as FirstUnit and index 2 as LastUnit.
            if (Vorwaerts)
            {
                // Front: UnitNummer = total, FirstUnit = !backward
                for (int i = 0; i < Units.Count; i++)
                {
                    // Reassigning Train on each pass also covers units that entered the collection
                    // directly rather than through the Add methods.
                    Units[i].Train = this;
                    Units[i].UnitNummer = Units.Count - i;
                    Units[i].FirstUnit = (i == Units.Count - 1);
                    Units[i].LastUnit = (i == 0);
                }
            }
            else
            {
                // Rückwärts: UnitNummer von vorne, FirstUnit = backward
                for (int i = 0; i < Units.Count; i++)
                {
                    Units[i].Train = this;
                    Units[i].UnitNummer = i + 1;
                    Units[i].FirstUnit = (i == 0);
                    Units[i].LastUnit = (i == Units.Count - 1);
                }
            }
        }

        public void AddUnitAtEnd(TrainUnit unit)
        {
            // A null unit is ignored rather than added.
            if (unit == null)
            {
                return;
            }
            unit.Train = this;
            // The CollectionChanged handler renumbers all units after this add.
            Units.Add(unit);
        }

        public void AddUnitAtFront(TrainUnit unit)
        {
            if (unit == null)
            {
                return;
            }
            unit.Train = this;
            // Index 0 carries LastUnit when Vorwaerts is true and FirstUnit when it is false.
            Units.Insert(0, unit);
        }

        public void Add(TrainUnit unit, bool vorne)
        {
            if (vorne)
            {
                this.AddUnitAtFront(unit);
            }
            else
            {
                this.AddUnitAtEnd(unit);
            }
        }

        public void RemoveFirstUnit()
        {
            if (Units.Count > 0)
            {
                // The back-reference is cleared before removal, and the removal then renumbers the
                // remaining units; an empty train is left unchanged.
                Units[0].Train = null;
                Units.RemoveAt(0);
            }
        }

        public void RemoveLastUnit()
        {
            if (Units.Count > 0)
            {
                Units[Units.Count - 1].Train = null;
                Units.RemoveAt(Units.Count - 1);
            }
        }

        public void Remove(bool vorne)
        {
            if (vorne)
            {
                this.RemoveFirstUnit();
            }
            else
            {
                this.RemoveLastUnit();
            }
        }

        public void AppendTrain(Train other)
        {
            if (other == null)
            {
                return;
            }

            // Units are added one by one in the other train's order, each add renumbering this
            // train; the other train's own collection is not changed here.
            foreach (TrainUnit unit in other.Units)
            {
                unit.Train = this;
                Units.Add(unit);
            }
        }

        public void PrependTrain(Train other)
        {
            if (other == null)
            {
                return;
            }

            // Walking the other train backwards while inserting at index 0 keeps its order: for
            // units [A, B], B is inserted, then A, giving [A, B, ...].
            for (int i = other.Units.Count - 1; i >= 0; i--)
            {
                TrainUnit unit = other.Units[i];
                unit.Train = this;
                Units.Insert(0, unit);
            }
        }

        /// <summary>
        /// Splits at the unit with that UnitNummer; it and all units after it by index move to a
        /// new train that is registered with TrainManager. Returns null if no unit matches or the
        /// split would move every unit.
        /// </summary>
        public Train TrenneNachPosition(int unitNummer, int? neueZugNummer = null)
        {
            int trennIndex = -1;

            for (int i = 0; i < Units.Count; i++)
            {
                if (Units[i].UnitNummer == unitNummer)
                {
                    trennIndex = i;
                    break;
                }
            }

            // Covers both no match (-1) and a match at index 0, which would move every unit.
            if (trennIndex <= 0)
            {
                return null;
            }

            Train neuerZug = new Train(Zentrale, neueZugNummer);
            // The new train takes this train's direction so the moved units keep their
            // orientation.
            neuerZug.Vorwaerts = Vorwaerts;

            // The units are collected first, because removing them while indexing from trennIndex
            // would shift the remaining ones.
            List<TrainUnit> unitsToMove = new List<TrainUnit>();
            for (int i = trennIndex; i < Units.Count; i++)
            {
                unitsToMove.Add(Units[i]);
            }

            foreach (TrainUnit unit in unitsToMove)
            {
                // Each removal and add renumbers both trains: a forward train numbered 4, 3, 2, 1
                // split at UnitNummer 2 (index 2) moves indices 2 and 3, and both trains end up
                // numbered 2, 1.
                Units.Remove(unit);
                unit.Train = neuerZug;
                neuerZug.Units.Add(unit);
            }

            // Only the new train is registered here; this train stays registered as before.
            TrainManager.GetInstance().AddZug(neuerZug);

            return neuerZug;
        }
    }
}
