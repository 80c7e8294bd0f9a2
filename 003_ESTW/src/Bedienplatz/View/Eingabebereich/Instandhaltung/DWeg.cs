/*
 * Sets up the shared select-input base for "DWeg" records that belong to the selected signal. A
 * record belongs to the signal when its SignalController equals the signal's element name. New
 * records come from a name prompt and are saved under the lupe's record. Editing offers Name and
 * Aufloesezeit, and each change reloads the list and rebuilds the editor.
 */
using ESTW.Bedienplatz.Element.Lupe.Signal;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Bedienplatz.View.Modal;
using ESTW.Tool;
using Shared.Database;
using System.Windows;
using System.Windows.Controls;

namespace ESTW.Bedienplatz.View.Eingabebereich.Instandhaltung {
    public class DWeg : AbstractSelectEingabebereich {
        public DWeg(AbstractFahrwegLupe lupe) : base(lupe, Element.Status.AuswahlStatus.Rangierstrasse) {
        }

        protected override string GetBaseType() {
            return "DWeg";
        }

        protected override string GetElementType() {
            return "DWegElement";
        }

        protected override string GetName() {
            return "D-Wege";
        }

        /// <summary>
        /// Reads the signal's name again on every check; a record with no SignalController compares
        /// as an empty string.
        /// </summary>
        protected override async Task<bool> IsBaseRecord(Record record) {
            var signalController = record.GetTextValue("SignalController", "");
            var signalName = await SelectedSignal.GetElementName();

            return signalController == signalName;
        }

        protected override string GetBaseRecordName(Record record) {
            return record.GetTextValue("Name", "");
        }

        protected override void AddBase(object sender, RoutedEventArgs e) {
            // Suggests "D" plus one more than the current item count, for example "D3" when two
            // are listed.
            Prompt.ShowDialog(Lupe.Bildschirm, "Name des D-Weges", "D-Weg anlegen", $"D{BaseListBox.Items.Count + 1}", AddNewDweg);
        }

        /// <summary>
        /// Storing the signal name in SignalController is what lets IsBaseRecord match the new
        /// record. After saving, the list is reloaded with the new record's Id.
        /// </summary>
        private async void AddNewDweg(string value) {
            Record dWeg = new Record("DWeg");
            dWeg.ParentId = Lupe.Record.Id;
            dWeg.SetValue("SignalController", await SelectedSignal.GetElementName());
            dWeg.SetValue("Name", value);
            Shared.Database.Database.SaveRecord(dWeg);
            LoadBaseRecords(dWeg.Id);
        }
        protected override StackPanel GetElementEdit() {
            var p = base.GetElementEdit();
            p.AddTextBox(selectedBase, "Name", "Name", EditDWegCallback);
            p.AddTextBox(selectedBase, "Aufloesezeit", "Auflösezeit", EditDWegCallback);
            return p;
        }
        /// <summary>
        /// Reloads the list so a renamed entry shows its new label, then rebuilds the editor for
        /// selectedBase.
        /// </summary>
        private void EditDWegCallback(object o, Record r) {
            LoadBaseRecords(selectedBase.Id);
            _EditElement();
        }
    }
}
