/*
 * Base window for the locomotive tools: it loads the vehicle, connects to the configured command
 * stations and switches the programming track on or off. A subclass first calls InitLok and then
 * InitZentralen; the feedback and driving stations end up in protected fields that the switching
 * methods and subclasses use. If a station key is empty or the station cannot be obtained, the
 * user sees a message, the module settings dialog opens and this window closes. The programming
 * station is fetched lazily and cached by GetZentraleProgrammieren.
 */
using Betriebswerk.Views.Einstellungen;
using Shared;
using Shared.Settings;
using Shared.TrainControl.RollingStock;
using Shared.Zentralen;
using System.Threading.Tasks;
using System.Windows;

namespace Betriebswerk.Views.Loks;

public abstract class LokBase : FormWindow
{
    /// <summary>
    /// Set by InitLok; every member that uses it needs InitLok to have completed first.
    /// </summary>
    protected IPoweredRailVehicle vehicle;
    /// <summary>
    /// Travel direction of the current run, set by subclasses before each run and read back through
    /// GetVorwaerts.
    /// </summary>
    protected bool _vorwaerts;
    protected readonly bool DevMode;

    /// <summary>
    /// Stays null until InitZentralen succeeds; subclasses use it with the null-forgiving operator.
    /// </summary>
    protected IZentrale? _zentraleRueckmelden = null;
    protected IZentrale? _zentraleFahren = null;
    private IZentrale? _zentraleProgrammieren = null;
    /// <summary>
    /// Speed step the loco drops to after a fast phase; subclasses may replace the default of 11
    /// before the window is shown.
    /// </summary>
    protected int SlowDownSpeed;
    /// <summary>
    /// Pause in milliseconds before and after each track-switching command, so the station handles
    /// one command before the next is sent.
    /// </summary>
    private const int _switchDelay = 1000;

    private readonly Dictionary<string, bool> _initialisedSensors = [];

    protected LokBase(Window owner) : base(owner)
    {
        // Development mode comes from the module's bool setting and is false when the key has no
        // value.
        DevMode = SettingsStore.GetBoolValue(LoksModule.GetInstance().Settings_EinmessenDevelopmentModus, false);
        SlowDownSpeed = 11;
    }

    protected async Task InitLok(string? lok)
    {
        // Any vehicle that is not an IPoweredRailVehicle, including a failed lookup, ends in an
        // exception, so the vehicle field is never left holding a non-powered vehicle.
        if (await RollingstockHelper.GetVehicle(lok) is IPoweredRailVehicle vehicle)
        {
            this.vehicle = vehicle;
        }
        else
        {
            throw new Exception($"Vehicle {lok} is not a PoweredRailVehicle");
        }
    }

    protected void CloseOpenEinstellungen(string message)
    {
        // The message box is modal, so the settings dialog opens only after the user dismisses it.
        MessageBox.Show(this, message);
        Main.GetInstance(Owner, "LoksModule").ShowDialog();
        Close();
    }
    protected async Task<IZentrale?> InitZentrale(string key, string name)
    {
        // A key without a value means no station is configured; the window closes instead of
        // going on, and null tells the caller to stop.
        if (SettingsStore.GetStringValue(key, "") == "")
        {
            CloseOpenEinstellungen($"Keine Zentrale {name} registriert!");
            return null;
        }

        IZentrale? zentrale = await ZentralenManager.GetZentrale(key);
        if (zentrale == null)
        {
            CloseOpenEinstellungen($"Zentrale {name} nicht bereit!");
            return null;
        }

        return zentrale;
    }

    /// <summary>
    /// Feedback station first, then driving station; the first failure returns false and skips the
    /// later one. Both fields are reassigned on every call.
    /// </summary>
    protected async Task<bool> InitZentralen()
    {
        _zentraleRueckmelden = await InitZentrale(LoksModule.GetInstance().Settings_EinmessenRueckmeldezentrale, "Rückmeldezentrale");
        if (_zentraleRueckmelden == null) return false;


        _zentraleFahren = await InitZentrale(LoksModule.GetInstance().Settings_EinmessenZentrale, "Fahrzentrale");
        if (_zentraleFahren == null) return false;

        return true;
    }

    public async Task ActivateProgrammieren()
    {
        Logger.LogInfo(this, "ActivateProgrammieren", "ActivateProgrammieren");
        await Task.Delay(_switchDelay);
        // Two configured commands are sent through the driving station, each a type with its
        // activation parameter, with 1000 ms pauses around them, so a switch takes at least 3 s.
        await CommandExecutor.Execute(_zentraleFahren!,
            SettingsStore.GetStringValue(LoksModule.GetInstance().Settings_ProgrammiergleisAktivierenTyp1, ""),
            SettingsStore.GetStringValue(LoksModule.GetInstance().Settings_ProgrammiergleisAktivierenParameter1, ""));
        await Task.Delay(_switchDelay);
        await CommandExecutor.Execute(_zentraleFahren!,
            SettingsStore.GetStringValue(LoksModule.GetInstance().Settings_ProgrammiergleisAktivierenTyp2, ""),
            SettingsStore.GetStringValue(LoksModule.GetInstance().Settings_ProgrammiergleisAktivierenParameter2, ""));
        await Task.Delay(_switchDelay);
    }

    public async Task ActivateFahren()
    {
        Logger.LogInfo(this, "ActivateFahren", "ActivateFahren");
        await Task.Delay(_switchDelay);
        // Uses the same two command types as ActivateProgrammieren, now paired with the
        // deactivation parameters.
        await CommandExecutor.Execute(_zentraleFahren!,
            SettingsStore.GetStringValue(LoksModule.GetInstance().Settings_ProgrammiergleisAktivierenTyp1, ""),
            SettingsStore.GetStringValue(LoksModule.GetInstance().Settings_ProgrammiergleisDeaktivierenParameter1, ""));
        await Task.Delay(_switchDelay);
        await CommandExecutor.Execute(_zentraleFahren!,
            SettingsStore.GetStringValue(LoksModule.GetInstance().Settings_ProgrammiergleisAktivierenTyp2, ""),
            SettingsStore.GetStringValue(LoksModule.GetInstance().Settings_ProgrammiergleisDeaktivierenParameter2, ""));
        await Task.Delay(_switchDelay);
    }

    public bool GetVorwaerts()
    {
        return _vorwaerts;
    }

    protected async Task<IZentrale> GetZentraleProgrammieren()
    {
        // Once cached, later calls skip the station setup entirely.
        if (_zentraleProgrammieren != null) return _zentraleProgrammieren;

        // Runs the full InitZentralen again, which replaces both station fields before the
        // programming station is looked up.
        if (!await InitZentralen())
            throw new Exception("Zentralen konnten nicht initialisiert werden!");


        _zentraleProgrammieren = await InitZentrale(LoksModule.GetInstance().Settings_EinmessenProgrammiertool, "Programmierwerkzeug");
        return _zentraleProgrammieren!;
    }
}
