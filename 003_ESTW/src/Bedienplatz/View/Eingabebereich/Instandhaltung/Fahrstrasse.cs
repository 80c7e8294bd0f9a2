/*
 * Sets up the route-input base for "Fahrstrasse" records. Only main signals can be selected as the
 * start. A clicked signal is added as a route element if it can be a distant signal, has one, or
 * is a SperrSignal. Once the base accepts a target signal, the selected signal is also added, with
 * true as the flag. Clicks on anything other than a signal go to the base unchanged.
 */
using ESTW.Bedienplatz.Element;
using ESTW.Bedienplatz.Element.Lupe.Signal;
using ESTW.Bedienplatz.View.Lupe;
using Shared.Database;
using System.Windows;

namespace ESTW.Bedienplatz.View.Eingabebereich.Instandhaltung {
    public class Fahrstrasse : AbstractFahrstrasseEingabebereich {
        public Fahrstrasse(AbstractFahrwegLupe lupe, Element.Status.AuswahlStatus selectStatus) : base(lupe, selectStatus) {
        }

        protected override string GetBaseType() {
            return "Fahrstrasse";
        }

        protected override string GetElementType() {
            return "FahrstrasseElement";
        }

        protected override string GetName() {
            return "Fahrstrassen";
        }

        protected override string GetBaseRecordName(Record record) {
            // The label is start and target element joined by a dot, e.g. "10F2.10F4"; the start
            // is the selected signal's name (IsBaseRecord).
            return record.GetTextValue("StartElement", "") + "." + record.GetTextValue("ZielElement", "");
        }

        /// <summary>
        /// A rejected signal only raises a message; the base is not called.
        /// </summary>
        public override void SelectSignal(SignalInterface selectedSignal) {
            if(selectedSignal.KannHauptsignal()) {
                base.SelectSignal(selectedSignal);
            } else {
                MessageBox.Show("Für Fahrstrassen stehen nur Hauptsignale zur Verfügung!");
            }
        }

        /// <summary>
        /// Signals are dealt with entirely here and never reach the base. A signal without a name
        /// raises a message and adds nothing. Because the method is async void, callers do not wait
        /// for the add.
        /// </summary>
        public async override void HandleSelectCallback(HandleSelectEventArg arg) {
            if(arg.Element is SignalInterface) {
                var signalTmp = (SignalInterface)arg.Element;
                if(await signalTmp.GetElementName() == "") {
                    MessageBox.Show("Gleis hat keinen Bereich und/oder Namen!");
                    return;
                }
                if(signalTmp.KannVorsignal() || signalTmp.HatVorsignal() || signalTmp is SperrSignal) {
                    AddElementForBase(arg.Element, false);
                } else {
                    MessageBox.Show("Ungültiger Signaltyp zum hinzufügen zu einer Fahrstrasse!");
                }
                return;
            }
            base.HandleSelectCallback(arg);
        }

        /// <summary>
        /// Adds the signal only when the base call marked the event as handled, using
        /// SelectedSignal as it stands after that call.
        /// </summary>
        protected override void HandleSelectZielsignalCallback(HandleSelectEventArg arg) {
            base.HandleSelectZielsignalCallback(arg);
            if(arg.Handeled) {
                AddElementForBase((AbstractElement)SelectedSignal, true);
            }
        }


    }
}
