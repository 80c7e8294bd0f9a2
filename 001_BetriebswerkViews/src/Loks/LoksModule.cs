/*
 * Declares the setting keys for the locomotive module and builds the form that edits them. The
 * public string fields hold the key names that LokBase and the measuring windows pass to
 * SettingsStore, so a key renamed here changes where the values are stored and read.
 * AddSettingsForm appends one input per key to the panel it is given: three station dropdowns
 * filled from the Zentrale table sorted by name, text fields for sensor names and track lengths,
 * dropdowns of CommandExecutor.Options for the switching command types, and a checkbox for
 * development mode. Both module name and title are "Loks".
 */
using Betriebswerk.Views.Einstellungen;
using Shared;
using Shared.Database;
using Shared.Settings;
using System.Windows.Controls;

namespace Betriebswerk.Views.Loks
{
    public class LoksModule : AbstractModule, IModuleSettings<LoksModule>
    {
        /// <summary>
        /// Read as a bool by the LokBase constructor, with false as the default.
        /// </summary>
        public string Settings_EinmessenDevelopmentModus = "EinmessenDevelopmentModus";

        /// <summary>
        /// Names of the station settings for programming, driving and feedback;
        /// LokBase.InitZentrale closes the window with a message when any of them is empty.
        /// </summary>
        public string Settings_EinmessenProgrammiertool = "EinmessenProgrammiertool";
        public string Settings_EinmessenZentrale = "EinmessenZentrale";
        public string Settings_EinmessenRueckmeldezentrale = "EinmessenRueckmeldezentrale";


        /// <summary>
        /// Sensor names for the five sections of the measuring track, from the start track through
        /// two acceleration tracks and the measuring track to the stop track.
        /// </summary>
        public string Settings_EinmessenStartgleisSensor = "EinmessenStartgleisSensor";
        public string Settings_EinmessenBeschleunigungsgleis1Sensor = "EinmessenBeschleunigungsgleis1Sensor";
        public string Settings_EinmessenMessgleisSensor = "EinmessenMessgleisSensor";
        public string Settings_EinmessenBeschleunigungsgleis2Sensor = "EinmessenBeschleunigungsgleis2Sensor";
        public string Settings_EinmessenStopgleisSensor = "EinmessenStopgleisSensor";
        /// <summary>
        /// Length keys for those sections, entered in millimetres; DurchrutschwegErfassen reads the
        /// acceleration track lengths as ints with 0 as the default.
        /// </summary>
        public string Settings_EinmessenStartgleisLaenge = "EinmessenStartgleisLaenge";
        public string Settings_EinmessenBeschleunigungsgleis1Laenge = "EinmessenBeschleunigungsgleis1Laenge";
        public string Settings_EinmessenMessgleisLaenge = "EinmessenMessgleisLaenge";
        public string Settings_EinmessenBeschleunigungsgleis2Laenge = "EinmessenBeschleunigungsgleis2Laenge";
        public string Settings_EinmessenStopgleisLaenge = "EinmessenStopgleisLaenge";

        /// <summary>
        /// Track switching uses two commands. Each has a type, plus one parameter for activation
        /// and one for deactivation; LokBase sends the same type with whichever parameter matches
        /// the direction of the switch.
        /// </summary>
        public string Settings_ProgrammiergleisAktivierenTyp1 = "ProgrammiergleisAktivierenTyp1";
        public string Settings_ProgrammiergleisAktivierenParameter1 = "ProgrammiergleisAktivierenParameter1";
        public string Settings_ProgrammiergleisDeaktivierenParameter1 = "ProgrammiergleisDeaktivierenParameter1";
        public string Settings_ProgrammiergleisAktivierenTyp2 = "ProgrammiergleisAktivierenTyp2";
        public string Settings_ProgrammiergleisAktivierenParameter2 = "ProgrammiergleisAktivierenParameter2";
        public string Settings_ProgrammiergleisDeaktivierenParameter2 = "ProgrammiergleisDeaktivierenParameter2";
        /// <summary>
        /// Type and parameter for a command that queries occupancy reports, edited through the form
        /// like the switching commands.
        /// </summary>
        public string Settings_BelegtmeldungenabfragenTyp = "BelegtmeldungenabfragenTyp";
        public string Settings_BelegtmeldungenabfragenParameter = "BelegtmeldungenabfragenParameter";

        public static LoksModule GetInstance()
        {
            if (_instance != null)
            {
                _instance = new LoksModule();
            }
            return new LoksModule();
        }

        public override string GetModuleName()
        {
            return "Loks";
        }

        public override string GetModuleTitle()
        {
            return "Loks";
        }

        /// <summary>
        /// Because the method is async void, it returns to the caller at the first await, and the
        /// fields appear on the panel only as each database load completes. The awaits run one
        /// after another, so the panel order matches the call order. An exception thrown here
        /// cannot be caught by the caller.
        /// </summary>
        public async void AddSettingsForm(ISettingsManager manager, StackPanel stackPanel)
        {
            // Each of the three station dropdowns runs its own query on the Zentrale table, sorted
            // ascending by Name as text, and shows entries by their Name column.
            FormHelper.GetInstance().AddDropdownFieldFromDatabase(stackPanel, "EinmessenProgrammiertool",
            Settings_EinmessenProgrammiertool, await Database.LoadRecords("Zentrale", null, "Name", Database.ASC, Database.Text), "Name");
            FormHelper.GetInstance().AddDropdownFieldFromDatabase(stackPanel, "EinmessenZentrale",
            Settings_EinmessenZentrale, await Database.LoadRecords("Zentrale", null, "Name", Database.ASC, Database.Text), "Name");
            FormHelper.GetInstance().AddDropdownFieldFromDatabase(stackPanel, "EinmessenRueckmeldezentrale",
            Settings_EinmessenRueckmeldezentrale, await Database.LoadRecords("Zentrale", null, "Name", Database.ASC, Database.Text), "Name");

            // The last argument is false for every text field in this form.
            FormHelper.GetInstance().AddTextField(stackPanel, "Startgleis Sensor:",
            Settings_EinmessenStartgleisSensor, false);

            FormHelper.GetInstance().AddTextField(stackPanel, "Beschleunigungsgleis 1 Sensor:",
            Settings_EinmessenBeschleunigungsgleis1Sensor, false);

            FormHelper.GetInstance().AddTextField(stackPanel, "Messgleis Sensor:",
            Settings_EinmessenMessgleisSensor, false);

            FormHelper.GetInstance().AddTextField(stackPanel, "Beschleunigungsgleis 2 Sensor:",
            Settings_EinmessenBeschleunigungsgleis2Sensor, false);

            FormHelper.GetInstance().AddTextField(stackPanel, "Bremsgleis Sensor:",
            Settings_EinmessenStopgleisSensor, false);

            // The measuring track length is asked for before the two acceleration track lengths,
            // all in millimetres.
            FormHelper.GetInstance().AddTextField(stackPanel, "Laenge Messgleis (mm):",
            Settings_EinmessenMessgleisLaenge, false);

            FormHelper.GetInstance().AddTextField(stackPanel, "Laenge Beschleunigungsgleis 1 (mm):",
            Settings_EinmessenBeschleunigungsgleis1Laenge, false);

            FormHelper.GetInstance().AddTextField(stackPanel, "Laenge Beschleunigungsgleis 2 (mm):",
            Settings_EinmessenBeschleunigungsgleis2Laenge, false);

            // The command type dropdowns offer CommandExecutor.Options, the same set the executor
            // accepts when LokBase sends the switching commands.
            FormHelper.GetInstance().AddDropdownField(stackPanel, "ProgrammiergleisAktivierenTyp 1",
            Settings_ProgrammiergleisAktivierenTyp1, CommandExecutor.Options);

            FormHelper.GetInstance().AddTextField(stackPanel, 
            "ProgrammiergleisAktivierenParameter1:",
            Settings_ProgrammiergleisAktivierenParameter1, false);

            // The deactivation parameter sits next to its activation parameter because both are
            // used with the type chosen above.
            FormHelper.GetInstance().AddTextField(stackPanel,
            "ProgrammiergleisDeaktivierenParameter1:",
            Settings_ProgrammiergleisDeaktivierenParameter1, false);

            FormHelper.GetInstance().AddDropdownField(stackPanel, "ProgrammiergleisAktivierenTyp 2",
            Settings_ProgrammiergleisAktivierenTyp2, CommandExecutor.Options);

            FormHelper.GetInstance().AddTextField(stackPanel,
            "ProgrammiergleisAktivierenParameter2:",
            Settings_ProgrammiergleisAktivierenParameter2, false);

            FormHelper.GetInstance().AddTextField(stackPanel,
            "ProgrammiergleisDeaktivierenParameter2:",
            Settings_ProgrammiergleisDeaktivierenParameter2, false);

            // The occupancy query is configured the same way as the switching commands: a type
            // from CommandExecutor.Options plus a free-text parameter.
            FormHelper.GetInstance().AddDropdownField(stackPanel, "BelegtmeldungenabfragenTyp",
            Settings_BelegtmeldungenabfragenTyp, CommandExecutor.Options);

            FormHelper.GetInstance().AddTextField(stackPanel,
            "BelegtmeldungenabfragenParameter:",
            Settings_BelegtmeldungenabfragenParameter, false);

            // The checkbox stores the development-mode flag that the LokBase constructor reads.
            FormHelper.GetInstance().AddCheckBoxField(stackPanel, "EinmessenDevelopmentModus",
            Settings_EinmessenDevelopmentModus);
        }
    }
}
