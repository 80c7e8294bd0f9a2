/*
 * Base for track measuring setups built from up to five occupancy sensors along a test track:
 * start, first acceleration, measuring, second acceleration and stop. InitMesssystem reads the
 * sensor numbers from settings and registers one listener per configured sensor on the feedback
 * station. When an occupancy query is configured, it also sends that query and waits until every
 * configured sensor has reported once. Each sensor event updates the matching Auf… flag and the
 * status display. It then goes to the initial query, to a running initialisation drive, or
 * otherwise to the subclass's HandleCallback. BringeLokZuStart and BringeLokZuStop read those
 * flags, which are only kept current once InitMesssystem has registered the listeners.
 */
using Shared;
using Shared.Form;
using Shared.Settings;
using Shared.TrainControl.RollingStock;
using Shared.Zentralen;

namespace Betriebswerk.Views.Loks.Tools.Messsysteme;

public abstract class Base
{
    protected IPoweredRailVehicle? _vehicle;
    protected IZentrale? _zentraleFahren;
    protected IZentrale? _zentraleRueckmelden;
    protected SensorStatusControl? _sensorControl;
    /// <summary>
    /// Sensor names that have reported during the initial query; using them as keys makes repeated
    /// reports count once.
    /// </summary>
    protected readonly Dictionary<string, bool> _initialisedSensors = new();
    protected IMessview _view;
    /// <summary>
    /// Speed step used for initialisation drives and, in subclasses, for slowing down before a
    /// stop.
    /// </summary>
    protected int SlowDownSpeed = 10;
    public TaskCompletionSource<int>? MessfahrtResult;
    public TaskCompletionSource<bool>? MessfahrtCompleted;
    public string StartgleisSensor;
    public string Beschleunigungsgleis1Sensor;
    public string MessgleisSensor;
    public string Beschleunigungsgleis2Sensor;
    public string StopgleisSensor;
    public bool AufStartGleis;
    public bool AufBeschleunigungsGleis1;
    public bool AufMessGleis;
    public bool AufBeschleunigungsGleis2;
    public bool AufStopGleis;
    /// <summary>
    /// Pending only while the initial occupancy query runs; InitialisiereRueckmelden creates it
    /// just before the query is sent.
    /// </summary>
    private TaskCompletionSource<bool>? _initBelegtmelderTaskCompletionSource;
    /// <summary>
    /// Number of configured sensors; subclasses use it to tell three-sensor and five-sensor tracks
    /// apart.
    /// </summary>
    public int SensorsCount;
    /// <summary>
    /// Static, so it is shared by every instance: while it is pending, sensor events of any
    /// instance go to the arrival check instead of HandleCallback.
    /// </summary>
    public static TaskCompletionSource<bool>? TaskInitialisierung = null;
    protected DateTime? _messungStart;
    /// <summary>
    /// Direction of the current initialisation drive, true towards the stop track; it picks which
    /// arrival condition the listener checks.
    /// </summary>
    private bool _initalisierungVorwaerts;

    /// <summary>
    /// Receives every sensor event that arrives outside the initial query and outside
    /// initialisation drives.
    /// </summary>
    protected abstract Task HandleCallback(string sensor, bool belegt);

    public Base(IMessview view, IZentrale? zentraleFahren, IZentrale? zentraleRueckmelden, SensorStatusControl? sensorControl, IPoweredRailVehicle? vehicle)
    {
        _view = view;
        _zentraleFahren = zentraleFahren;
        _zentraleRueckmelden = zentraleRueckmelden;
        _sensorControl = sensorControl;
        _vehicle = vehicle;
    }
    private void SetSensorStatus(string name, bool belegt)
    {
        Logger.LogInfo(this, $"Status {name} - {belegt}");
        _sensorControl?.SetSensorStatus(name, belegt);
    }
    public async Task<bool> InitMesssystem()
    {
        // Without a configured occupancy query there is nothing to wait for: the sensors report
        // as they change.
        if (!await InitRueckmelder()) return true;
        Logger.LogInfo(this, "Warte auf Belegtmelderabfrage");
        // Waits until HandleInitBelegtmelder has seen every configured sensor; there is no
        // timeout.
        await _initBelegtmelderTaskCompletionSource.Task;
        return true;
    }
    /// <summary>
    /// Returns the sensor name stored under the setting key, or an empty string when the setting is
    /// empty or "0". Only configured sensors are counted and get a listener.
    /// </summary>
    private string RegisterSensor(string key)
    {
        string sensor = SettingsStore.GetStringValue(key, "");
        Logger.LogInfo(this, key + " (" + sensor + ")");
        if (string.IsNullOrEmpty(sensor) || sensor == "0") return "";

        SensorsCount++;
        SensorenManager.AddListener(_zentraleRueckmelden, sensor, async (zentrale, sensor, belegt) =>
        {
            Logger.LogInfo(this, $"zentrale {zentrale.GetId()} - sensor {sensor} - belegt {belegt}");
            // The flag is updated before any other handling, so both the arrival check and
            // HandleCallback see the new state.
            if (sensor == StartgleisSensor)
            {
                AufStartGleis = belegt;
                SetSensorStatus("StartgleisSensor", belegt);
            }
            else if (sensor == Beschleunigungsgleis1Sensor)
            {
                AufBeschleunigungsGleis1 = belegt;
                SetSensorStatus("Beschleunigungsgleis1Sensor", belegt);
            }
            else if (sensor == MessgleisSensor)
            {
                AufMessGleis = belegt;
                SetSensorStatus("MessgleisSensor", belegt);
            }
            else if (sensor == Beschleunigungsgleis2Sensor)
            {
                AufBeschleunigungsGleis2 = belegt;
                SetSensorStatus("Beschleunigungsgleis2Sensor", belegt);
            }
            else if (sensor == StopgleisSensor)
            {
                AufStopGleis = belegt;
                SetSensorStatus("StopgleisSensor", belegt);
            }
            if (_initBelegtmelderTaskCompletionSource != null && !_initBelegtmelderTaskCompletionSource.Task.IsCompleted)
            {
                //warte bis der Hadler HandleInitBelegtmelder alle Sensoren initialisiert hat,
                //da das Abfragen der Belegtmelder unsauber gemacht wurde.

                Logger.LogInfo(this, "Sensors not initialised - Initialized Sensor " + sensor);

                HandleInitBelegtmelder(sensor, belegt);
                return;
            }
            Logger.LogInfo(this, $"AufStartGleis {AufStartGleis} - AufBeschleunigungsGleis1 {AufBeschleunigungsGleis1} - AufMessGleis {AufMessGleis} - AufBeschleunigungsGleis2 {AufBeschleunigungsGleis2} - AufStopGleis {AufStopGleis}");
            // Events that arrive during an initialisation drive never reach HandleCallback.
            if (TaskInitialisierung?.Task.IsCompleted == false)
            {
                Logger.LogInfo(this, "Prüfe ob Initialiserungsfahrt abgeschlossen ist");
                //wenn die lok am start oder stoppgleis angekommen ist oder
                //bei mehreren Sensoren sich am Stopgleis wieder aufhält
                if ((AufStartGleis && AufMessGleis == false && AufStopGleis == false && _initalisierungVorwaerts == false) || (AufStartGleis == false && AufMessGleis == false && AufStopGleis && _initalisierungVorwaerts))
                {
                    Logger.LogInfo(this, "Initialiserungsfahrt abgeschlossen, Setze Geschwindigkeit auf 0");
                    await _zentraleFahren.SetTrainSpeed(_vehicle.GetAdresse(), 0);
                    //er fängt sonst zum ruckeln an
                    await Task.Delay(500);
                    TaskInitialisierung?.TrySetResult(true);
                }
                return;
            }
            Logger.LogInfo(this, "await handle Callback");
            await HandleCallback(sensor, belegt);
        });
        return sensor;
    }
    private async Task<bool> InitRueckmelder()
    {
        Logger.LogInfo(this, "InitRueckmelder");

        StartgleisSensor = RegisterSensor(LoksModule.GetInstance().Settings_EinmessenStartgleisSensor); ;
        Beschleunigungsgleis1Sensor = RegisterSensor(LoksModule.GetInstance().Settings_EinmessenBeschleunigungsgleis1Sensor);
        MessgleisSensor = RegisterSensor(LoksModule.GetInstance().Settings_EinmessenMessgleisSensor);
        Beschleunigungsgleis2Sensor = RegisterSensor(LoksModule.GetInstance().Settings_EinmessenBeschleunigungsgleis2Sensor);
        StopgleisSensor = RegisterSensor(LoksModule.GetInstance().Settings_EinmessenStopgleisSensor);

        Logger.LogInfo(this, $"_sensorsCount: {SensorsCount}");
        return await InitialisiereRueckmelden();
    }
    private async Task<bool> InitialisiereRueckmelden()
    {
        // With no query type configured this returns false, and InitMesssystem then skips waiting.
        if (SettingsStore.GetStringValue(LoksModule.GetInstance().Settings_BelegtmeldungenabfragenTyp, "") == "") return false;

        Logger.LogInfo(this, "Belegtmeldungen abfragen");
        // Created before the command is sent, so replies that arrive while Execute runs already
        // find a pending task and are counted.
        _initBelegtmelderTaskCompletionSource = new TaskCompletionSource<bool>();
        await Shared.CommandExecutor.Execute(_zentraleRueckmelden, SettingsStore.GetStringValue(LoksModule.GetInstance().Settings_BelegtmeldungenabfragenTyp, ""), SettingsStore.GetStringValue(LoksModule.GetInstance().Settings_BelegtmeldungenabfragenParameter, ""));
        return true;
    }
    protected void HandleInitBelegtmelder(string sensor, bool status)
    {
        if (sensor == StartgleisSensor)
            _initialisedSensors[StartgleisSensor] = true;
        else if (sensor == Beschleunigungsgleis1Sensor)
            _initialisedSensors[Beschleunigungsgleis1Sensor] = true;
        else if (sensor == MessgleisSensor)
            _initialisedSensors[MessgleisSensor] = true;
        else if (sensor == Beschleunigungsgleis2Sensor)
            _initialisedSensors[Beschleunigungsgleis2Sensor] = true;
        else if (sensor == StopgleisSensor) _initialisedSensors[StopgleisSensor] = true;

        Logger.LogInfo(this, $"{_initialisedSensors.Count} Belegtmelder of {SensorsCount} are now initialised");

        // Completes once every configured sensor has reported. For example, with three sensors,
        // reports A, B, A, C give counts 1, 2, 2, 3 and finish on C.
        if (SensorsCount == _initialisedSensors.Count)
            if (_initBelegtmelderTaskCompletionSource?.Task.IsCompleted == false)
            {
                Logger.LogInfo(this, "_initBelegtmelderTaskCompletionSource Task completed");
                _initBelegtmelderTaskCompletionSource?.TrySetResult(true);
            }
    }
    public async Task BringeLokZuStart()
    {
        Logger.LogInfo(this, $"{AufStartGleis} {AufBeschleunigungsGleis1} {AufMessGleis} {AufBeschleunigungsGleis2} {AufStopGleis}");
        // A loco already on the start track with the measuring track free needs no drive.
        if (AufStartGleis == true && AufMessGleis == false)
        {
            //wenn die lok am start gleis angekommen ist
            Logger.LogInfo(this, "Lok ist bereits auf dem Startgleis");
            return;
        }

        // The direction flag and a fresh task are set before the loco moves, so the listener
        // checks the right arrival condition for this drive.
        _initalisierungVorwaerts = false;
        TaskInitialisierung = new TaskCompletionSource<bool>();

        Logger.LogInfo(this, $"Starte Initialiserungsfahrt zum Startgleis fuer Lok {_vehicle.GetAdresse()} false");
        // Direction false drives towards the start track; the slow speed is applied only after the
        // direction is set.
        await _zentraleFahren.SetTrainDirection(_vehicle.GetAdresse(), false);

        await _zentraleFahren.SetTrainSpeed(_vehicle.GetAdresse(), SlowDownSpeed);

        // Completes when the listener sees the loco arrive and has stopped it.
        await TaskInitialisierung.Task;
    }
    public async Task BringeLokZuStop()
    {
        Logger.LogInfo(this, $"{AufStartGleis} {AufBeschleunigungsGleis1} {AufMessGleis} {AufBeschleunigungsGleis2} {AufStopGleis}");
        if (AufStopGleis == true && AufMessGleis == false)
        {
            //wenn die lok am stop gleis angekommen ist
            Logger.LogInfo(this, "Lok ist bereits auf dem Stopgleis");
            return;
        }

        // Mirrors BringeLokZuStart; true heads towards the stop track.
        _initalisierungVorwaerts = true;
        TaskInitialisierung = new TaskCompletionSource<bool>();

        Logger.LogInfo(this, $"Starte Initialiserungsfahrt zum Stopgleis fuer Lok {_vehicle.GetAdresse()} ");
        await _zentraleFahren.SetTrainDirection(_vehicle.GetAdresse(), true);

        await _zentraleFahren.SetTrainSpeed(_vehicle.GetAdresse(), SlowDownSpeed);

        await TaskInitialisierung.Task;
    }
}
