/*
 * Adds data for powered vehicles on top of the base rolling-stock interface. Einmessen and
 * Durchrutschen entries are looked up as strings by fahrstufe, direction, and either a repetition
 * number or a value name. Durchrutschen reference values are set and read per nummer and
 * direction. It also provides the last Probefahrt, the Eingefahren value and the speed step count.
 */
namespace Shared.TrainControl.RollingStock
{
    public interface IPoweredRailVehicle : IRollingStockBase
    {
        string GetEingefahren();

        string GetLastEinmessen();
        string GetEinmessenKeyWiederholung(int fahrstufe, bool vorwaerts, int wiederholung);
        string GetEinmessenKeyValue(int fahrstufe, bool vorwaerts, string name);

        string GetLastDurchrutschen();
        string GetDurchrutschenKeyWiederholung(int fahrstufe, bool vorwaerts, int wiederholung);
        string GetDurchrutschenKeyValue(int fahrstufe, bool vorwaerts, string name);
        void SetReferenzwertDurchrutschen(int nummer, int fahrstufe, bool vorwaerts, int value);
        int GetReferenzwertDurchrutschen(int nummer, bool vorwaerts);
        int GetReferenzwertDurchrutschenFahrstufe(int nummer, bool vorwaerts);

        string GetLastProbefahrt();
        int GetSpeedSteps();
    }
}
