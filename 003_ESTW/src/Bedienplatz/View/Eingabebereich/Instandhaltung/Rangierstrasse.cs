/*
 * Sets up the route-input base for "Rangierstrasse" records. Both selecting the start signal and
 * adding a clicked signal as an element require KannSperrsignal. Unnamed signals are refused with
 * a message. Entries are labelled as start and target joined by a hyphen. Clicks on anything other
 * than a signal are handed to the base.
 */
using ESTW.Bedienplatz.Element.Lupe.Signal;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Tool;
using Shared.Database;
using System.Windows;

namespace ESTW.Bedienplatz.View.Eingabebereich.Instandhaltung {
    public class Rangierstrasse : AbstractFahrstrasseEingabebereich {
        public Rangierstrasse(AbstractFahrwegLupe lupe, Element.Status.AuswahlStatus selectStatus) : base(lupe, selectStatus) {
        }

        protected override string GetBaseType() {
            return "Rangierstrasse";
        }

        protected override string GetElementType() {
            return "RangierstrasseElement";
        }

        protected override string GetName() {
            return "Rangierstrassen";
        }

        /// <summary>
        /// For example, start 10F2 and target 10F4 give "10F2-10F4"; a missing field becomes an
        /// empty string.
        /// </summary>
        protected override string GetBaseRecordName(Record record) {
            return record.GetTextValue("StartElement", "") + "-" + record.GetTextValue("ZielElement", "");
        }

        public override void SelectSignal(SignalInterface selectedSignal) {
            if(selectedSignal.KannSperrsignal()) {
                base.SelectSignal(selectedSignal);
            } else {
                MessageBox.Show("Für Rangierstrassen stehen nur Signale mit Gleissperrsignal zur Verfügung!");
            }
        }

        /// <summary>
        /// Signals never reach the base. An empty name or a signal without Sperrsignal capability
        /// raises a message and nothing is added.
        /// </summary>
        public async override void HandleSelectCallback(HandleSelectEventArg arg) {
            if(arg.Element is SignalInterface) {
                var signalTmp = (SignalInterface)arg.Element;
                if(await signalTmp.GetElementName() == "") {
                    MessageBox.Show("Gleis hat keinen Bereich und/oder Namen!");
                    return;
                }
                if(signalTmp.KannSperrsignal()) {
                    Debug.WriteLine("HandleSelectCallback (2)");
                    AddElementForBase(arg.Element, false);
                } else {
                    MessageBox.Show("Ungültiger Signaltyp zum hinzufügen zu einer Rangierstrasse!");
                }
                return;
            }
            base.HandleSelectCallback(arg);
        }
    }
}
