/*
 * Measuring setup that hands every regular sensor event to a function passed in by the caller.
 */
using Shared;
using Shared.Form;
using Shared.TrainControl.RollingStock;
using Shared.Zentralen;

namespace Betriebswerk.Views.Loks.Tools.Messsysteme;

public class Callback : Base
{

    public TaskCompletionSource<bool>? ReferenzfahrtCompleted;
    public TaskCompletionSource<bool>? StartpunktErreicht;
    private readonly Func<string, bool, Task>? _callback;

    public Callback(IMessview view, IZentrale? zentraleFahren, IZentrale? zentraleRueckmelden, SensorStatusControl? sensorControl, IPoweredRailVehicle? vehicle, Func<string, bool, Task>? callback = null) : base(view, zentraleFahren, zentraleRueckmelden, sensorControl, vehicle)
    {
        _callback = callback;
    }

    /// <summary>
    /// Without a callback, regular sensor events are ignored.
    /// </summary>
    protected override async Task HandleCallback(string sensor, bool belegt)
    {
        if (_callback != null)
        {
            await _callback.Invoke(sensor, belegt);
        }
    }
}
