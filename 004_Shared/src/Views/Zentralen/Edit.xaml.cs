/*
 * Edits one 'Zentrale' record, with a general part for the name and type and a type-specific part
 * built through ZentraleFactory. GetInstance closes the current editor before creating a new one,
 * so only the latest editor stays open. Changing the type saves the record and reopens the editor,
 * which then builds the specific panel for the new type. Saving stamps LastUpdate, writes the
 * record and reloads the Main list window if it is open.
 */
using Shared.Database;
using Shared.Form;
using Shared.Settings;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Shared.Views.Zentralen
{
    public partial class Control : FormWindow
    {
        /// <summary>
        /// Holds the latest editor so that GetInstance can close it before opening another.
        /// </summary>
        private static Control? _instance;
        public Record zentrale
        {
            get; private set;
        }
        public List<string> zentralenListe = [];

        private Control(Window owner, Record zentrale) : base(owner)
        {
            InitializeComponent();

            record = zentrale;

            // A missing or empty Tab value is set to 0 before the form is built.
            if (record.GetTextValue("Tab", "") == "")
            {
                record.SetValue("Tab", 0);
            }

            this.Loaded += OnLoadedLocal;
        }

        private static void Check()
        {
            if (_instance != null)
                _instance.Close();
        }

        public static Control GetInstance(Window owner, Record zentrale)
        {
            // Closes the current editor first, so calling GetInstance from inside an editor closes
            // that editor.
            Check();
            _instance = new Control(owner, zentrale);
            return _instance;
        }

        protected void OnLoadedLocal(object sender, EventArgs e)
        {
            Title = "Zentrale '" + record.GetTextValue("Name", "") + "'";

            // The type names offered in the Zentrale dropdown.
            zentralenListe = Shared.Zentralen.ZentraleFactory.GetZentralen();

            // General
            Helper.GetInstance().AddTextField(generalPanel, "Name", "Name");
            var zentraleDropdown = Helper.GetInstance().AddDropdownField(generalPanel, "Zentrale", "Zentrale", zentralenListe);

            zentraleDropdown.SelectionChanged += (a, b) =>
            {
                if (a is ComboBox comboBox)
                {
                    // Skips changes that lack an old or a new item, such as a first selection
                    // where nothing was removed.
                    if (b.RemovedItems.Count == 0 || b.AddedItems.Count == 0)
                        return;

                    string? selectedText = b.RemovedItems[0] as string;
                    string? comboBoxText = b.AddedItems[0] as string;

                    if (!Object.Equals(selectedText, comboBoxText))
                    {
                        // Sets Tab to '1' and saves; GetInstance then closes this editor and opens
                        // a new one on the same record, which builds the panel for the newly
                        // chosen type.
                        record.SetValue("Tab", "1");
                        Save();
                        GetInstance(Owner, record).Show();
                    }
                }
            };


            // Specific
            if (record.GetTextValue("Zentrale", "") != "")
            {
                // The factory chooses the implementation from the record, and that implementation
                // adds its own fields to the specific panel.
                var zentrale = Shared.Zentralen.ZentraleFactory.CreateZentrale(record);
                zentrale.BuildConfigForm(specifigPanel);
            }
        }

        private async Task Save()
        {
            // The timestamp is set before the write, so it is stored together with the other
            // changes.
            record.SetValue("LastUpdate", DateTime.Now);
            await Database.Database.SaveRecord(record);

            // The list is reloaded only while a Main window exists, so the grid shows the saved
            // values.
            if (Main.Instance != null)
                await Main.Instance?.LoadData();
        }

        private async void Speichern_Click(object sender, RoutedEventArgs e)
        {
            await Save();
        }

        private async void SpeichernScliesen_Click(object sender, RoutedEventArgs e)
        {
            await Save();
            Close();
        }
    }
}
