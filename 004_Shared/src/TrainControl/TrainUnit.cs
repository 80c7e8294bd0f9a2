using Shared.TrainControl.RollingStock;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Shared.TrainControl
{
    /// <summary>
    /// One locomotive of a train. Vorwaerts is its own heading within the train; it drives forward
    /// when that heading matches the train's direction. A speed in km/h becomes a speed step from
    /// the vehicle's calibration (record Lok with the address as Id) and goes to the train's
    /// command station. The lamps show white at the front end of the first unit and red at the
    /// rear end of the last one; forward trains travel to the right.
    /// </summary>
    public class TrainUnit : INotifyPropertyChanged
    {
        private Train _train;
        private int _unitNummer;
        private bool _firstUnit;
        private bool _lastUnit;
        private int _kmh;
        private int _fahrstufe;
        private bool _headlampLeft, _headlampRight, _frontlightLeft, _frontlightRight, _backlightLeft, _backlightRight;
        private IPoweredRailVehicle _vehicle;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Settable because TrainControl binds it (and TrainNummer) two-way.
        /// </summary>
        public int Adresse { get; set; }
        public bool Vorwaerts { get; }

        public TrainUnit(int adresse, bool vorwaerts = true)
        {
            Adresse = adresse;
            Vorwaerts = vorwaerts;
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public Train Train
        {
            get => _train;
            set { Set(ref _train, value); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TrainNummer))); UpdateLichter(); }
        }

        public int? TrainNummer { get => _train?.Nummer; set { if (_train != null) _train.Nummer = value; } }
        public int UnitNummer { get => _unitNummer; set => Set(ref _unitNummer, value); }
        public bool FirstUnit { get => _firstUnit; set { Set(ref _firstUnit, value); UpdateLichter(); } }
        public bool LastUnit { get => _lastUnit; set { Set(ref _lastUnit, value); UpdateLichter(); } }
        public int Fahrstufe { get => _fahrstufe; set => Set(ref _fahrstufe, value); }

        public bool Headlamp_Left { get => _headlampLeft; set => Set(ref _headlampLeft, value); }
        public bool Headlamp_Right { get => _headlampRight; set => Set(ref _headlampRight, value); }
        public bool Frontlight_Left { get => _frontlightLeft; set => Set(ref _frontlightLeft, value); }
        public bool Frontlight_Right { get => _frontlightRight; set => Set(ref _frontlightRight, value); }
        public bool Backlight_Left { get => _backlightLeft; set => Set(ref _backlightLeft, value); }
        public bool Backlight_Right { get => _backlightRight; set => Set(ref _backlightRight, value); }

        /// <summary>
        /// Direction of this locomotive on the track.
        /// </summary>
        private bool FaehrtVorwaerts => (_train?.Vorwaerts ?? true) == Vorwaerts;

        public int Kmh
        {
            get => _kmh;
            set { Set(ref _kmh, value); _ = SendeGeschwindigkeit(); }
        }

        private void UpdateLichter()
        {
            bool rechtsVorne = _train?.Vorwaerts ?? true;
            Headlamp_Right = Frontlight_Right = _firstUnit && rechtsVorne;
            Headlamp_Left = Frontlight_Left = _firstUnit && !rechtsVorne;
            Backlight_Left = _lastUnit && rechtsVorne;
            Backlight_Right = _lastUnit && !rechtsVorne;
        }

        /// <summary>
        /// Calibrated vehicles get the step nearest to the speed; others the speed as step, at most 126.
        /// </summary>
        private async Task SendeGeschwindigkeit()
        {
            int kmh = _kmh;
            bool vorwaerts = FaehrtVorwaerts;
            _vehicle ??= await RollingstockHelper.GetVehicle(Adresse.ToString()) as IPoweredRailVehicle;
            if (kmh == 0)
                Fahrstufe = 0;
            else if (_vehicle != null && _vehicle.GetLastEinmessen() != "")
                Fahrstufe = TrainHelper.GetNaechsteFahrstufeByKmh(_vehicle, kmh, vorwaerts);
            else
                Fahrstufe = Math.Min(kmh, 126);

            if (_train?.Zentrale != null)
            {
                await _train.Zentrale.SetTrainDirection(Adresse, vorwaerts);
                await _train.Zentrale.SetTrainSpeed(Adresse, Fahrstufe);
            }
        }
    }
}
