/*
 * Runs the slip-distance measurement in two phases, chosen by which task is set. A reference run
 * applies while ReferenzfahrtCompleted exists; otherwise a measuring run applies while
 * MessfahrtResult exists. In both, the loco is stopped as it enters the acceleration track at the
 * far end for the direction set in the view. The measuring run hands the loco's arrival on the end
 * track to the callback given to the constructor.
 */
using Shared;
using Shared.Form;
using Shared.TrainControl.RollingStock;
using Shared.Zentralen;

namespace Betriebswerk.Views.Loks.Tools.Messsysteme;

public class Durchrutschweg : Base
{
    public TaskCompletionSource<bool>? ReferenzfahrtMessen;
    public TaskCompletionSource<bool>? ReferenzfahrtCompleted;
    public TaskCompletionSource<bool>? StartpunktErreicht;
    private readonly Func<Task> _messfahrtCompletedCallback;

    public Durchrutschweg(IMessview view, IZentrale? zentraleFahren, IZentrale? zentraleRueckmelden, SensorStatusControl? sensorControl, IPoweredRailVehicle? vehicle, Func<Task> messfahrtCompletedCallback) : base(view, zentraleFahren, zentraleRueckmelden, sensorControl, vehicle)
    {
        _messfahrtCompletedCallback = messfahrtCompletedCallback;
    }

    protected override async Task HandleCallback(string sensor, bool belegt)
    {
        // With neither task set, events are ignored; if both are set, the reference run takes
        // precedence.
        if (ReferenzfahrtCompleted == null && MessfahrtResult == null)
        {
            return;
        }
        if (ReferenzfahrtCompleted != null)
        {
            Logger.LogInfo(this, "Referenzfahrt");
            await HandleReferenzfahrt(sensor, belegt);
        }
        else
        {
            Logger.LogInfo(this, "Messfahrt");
            await HandleMessfahrtfahrt(sensor, belegt);
        }
    }

    private async Task HandleReferenzfahrt(string sensor, bool belegt)
    {

        // Going backwards the far acceleration track is number 1; going forwards it is number 2.
        if ((sensor == Beschleunigungsgleis1Sensor && belegt && !_view.GetVorwaerts()) ||
            (sensor == Beschleunigungsgleis2Sensor && belegt && _view.GetVorwaerts()))

        {
            if (ReferenzfahrtMessen?.Task.IsCompleted == false)
            {
                Logger.LogInfo(this, $"Lok {_vehicle.GetAdresse()} anhalten - Refrenzfahrt beenden");
                await _zentraleFahren.SetTrainSpeed(_vehicle.GetAdresse(), 0);
                ReferenzfahrtMessen.TrySetResult(true);
            }
        }
        // ReferenzfahrtMessen is read here without a null check, so it must be set whenever
        // ReferenzfahrtCompleted is.
        if (ReferenzfahrtMessen.Task.IsCompleted == true && ReferenzfahrtCompleted.Task.IsCompleted == false)
        {
            // Once the loco has stopped, the reference run counts as finished as soon as the start
            // or stop track is occupied.
            if (AufStartGleis == true || AufStopGleis == true)
            {
                await _zentraleFahren.SetTrainSpeed(_vehicle.GetAdresse(), 0);
                ReferenzfahrtCompleted.TrySetResult(true);
            }
        }
    }

    private async Task HandleMessfahrtfahrt(string sensor, bool belegt)
    {
        if ((sensor == Beschleunigungsgleis1Sensor && belegt && !_view.GetVorwaerts()) ||
            (sensor == Beschleunigungsgleis2Sensor && belegt && _view.GetVorwaerts()))
        {
            if (StartpunktErreicht != null)
            {
                Logger.LogInfo(this, $"Lok {_vehicle.GetAdresse()} anhalten");
                await _zentraleFahren.SetTrainSpeed(_vehicle.GetAdresse(), 0);
                StartpunktErreicht?.TrySetResult(true);
            }
        }
        // The end track is the stop track going forwards and the start track going backwards.
        if ((sensor == StopgleisSensor && belegt && _view.GetVorwaerts()) ||
            (sensor == StartgleisSensor && belegt && !_view.GetVorwaerts()))
        {
            if (MessfahrtResult?.Task.IsCompleted == false)
            {
                await _messfahrtCompletedCallback();
            }
        }
    }
}
