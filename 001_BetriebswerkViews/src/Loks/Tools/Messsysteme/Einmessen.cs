/*
 * Times a calibration run over the measuring track. Outside a run it only stops the loco once it
 * stands on both the outer acceleration track and the end track for its direction. During a run it
 * slows the loco near the end and starts a clock when the measuring track becomes occupied. With
 * five sensors it then stores in MessfahrtResult the milliseconds until the far acceleration track
 * becomes occupied. It also stops the loco and completes MessfahrtCompleted.
 */
using Shared;
using Shared.Form;
using Shared.TrainControl.RollingStock;
using Shared.Zentralen;

namespace Betriebswerk.Views.Loks.Tools.Messsysteme;

public class Einmessen : Base
{
    public Einmessen(IMessview view, IZentrale? zentraleFahren, IZentrale? zentraleRueckmelden, SensorStatusControl? sensorControl, IPoweredRailVehicle? vehicle) : base(view, zentraleFahren, zentraleRueckmelden, sensorControl, vehicle)
    {
    }

    protected override async Task HandleCallback(string sensor, bool belegt)
    {
        if (MessfahrtCompleted == null && MessfahrtResult == null)
        {
            // wenn am stop gleis von vorw´rst  gefahren wird
            // wenn am start gleis von rück gefahren wird
            if (AufBeschleunigungsGleis2 && AufStopGleis && _view.GetVorwaerts() || AufBeschleunigungsGleis1 && AufStartGleis && !_view.GetVorwaerts())
            {
                Logger.LogInfo(this, $"Lok {_vehicle.GetAdresse()} anhalten");
                await _zentraleFahren.SetTrainSpeed(_vehicle.GetAdresse(), 0);
            }
            return;
        }

        // Reacts only to an occupancy event while a result is pending. With three sensors the end
        // tracks trigger the slowdown; with five, the far acceleration track does.
        if (MessfahrtResult?.Task.IsCompleted == false && (
            (SensorsCount == 3 && AufStartGleis) ||
            (SensorsCount == 3 && AufStopGleis) ||
            (SensorsCount == 5 && AufBeschleunigungsGleis1 && !_view.GetVorwaerts()) ||
            (SensorsCount == 5 && AufBeschleunigungsGleis2 && _view.GetVorwaerts())) && belegt)
        {
            //wenn am stop gleis von vorw´rst  gefahren wird
            //wenn am start gleis von rück gefahren wird
            Logger.LogInfo(this, $"Lok {_vehicle.GetAdresse()} Fahrstufe reduzieren ({AufStartGleis} {AufStopGleis} {MessfahrtResult == null} {MessfahrtResult?.Task.IsCompleted}) ");
            await _zentraleFahren.SetTrainSpeed(_vehicle.GetAdresse(), SlowDownSpeed);
        }

        // This method sets MessfahrtResult only here and only with five sensors; the pending check
        // keeps SetResult from meeting an already completed task.
        if ((SensorsCount == 5 && _view.GetVorwaerts() && sensor == Beschleunigungsgleis2Sensor && belegt && MessfahrtResult?.Task.IsCompleted == false) ||
            (SensorsCount == 5 && !_view.GetVorwaerts() && sensor == Beschleunigungsgleis1Sensor && belegt && MessfahrtResult?.Task.IsCompleted == false))
        {
            if (belegt && _messungStart != null)
            {
                Logger.LogInfo(this, "Setze Messergebnis");
                // For example, a clock started at 10.000 s with the far track occupied at 12.350 s
                // gives 2350.
                TimeSpan timeSpan = DateTime.Now - (DateTime)_messungStart;
                MessfahrtResult?.SetResult((int)timeSpan.TotalMilliseconds);
                // Cleared so that a second occupancy report cannot set a result again.
                _messungStart = null;
            }
        }

        Logger.LogInfo(this, $"{_view.GetFahrstufe()} < 15  check {SensorsCount} == 5 && {_view.GetVorwaerts()} && {_view.GetFahrstufe()} < 15 && {AufBeschleunigungsGleis2} && {AufMessGleis}");
        if ((SensorsCount == 5 && AufStartGleis && AufBeschleunigungsGleis1 && !_view.GetVorwaerts() && sensor == StartgleisSensor && belegt != false) ||
            (SensorsCount == 5 && AufStopGleis && AufBeschleunigungsGleis2 && _view.GetVorwaerts() && sensor == StopgleisSensor && belegt != false) ||
            (SensorsCount == 5 && _view.GetVorwaerts() && _view.GetFahrstufe() < 15 && AufBeschleunigungsGleis2 && !AufMessGleis) ||
            (SensorsCount == 5 && !_view.GetVorwaerts() && _view.GetFahrstufe() < 15 && AufBeschleunigungsGleis1 && !AufMessGleis))
        {
            Logger.LogInfo(this, $"Lok {_vehicle.GetAdresse()} anhalten ({SensorsCount} Sensors)");
            await _zentraleFahren.SetTrainSpeed(_vehicle.GetAdresse(), 0);
            if (MessfahrtCompleted != null && MessfahrtCompleted.Task.IsCompleted == false)
            {
                Logger.LogInfo(this, "Messfahrt abschliessen");
                MessfahrtCompleted.TrySetResult(true);
            }
        }

        if (sensor == MessgleisSensor && MessfahrtResult != null && MessfahrtResult.Task.IsCompleted == false)
        {
            // Only the first occupancy starts the clock; repeated reports while it runs keep the
            // original start time.
            if (belegt && _messungStart == null)
            {
                Logger.LogInfo(this, "Set _messungStart = now");
                _messungStart = DateTime.Now;
            }
        }
    }
}
