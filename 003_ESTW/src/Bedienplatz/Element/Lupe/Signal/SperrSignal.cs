/*
 * Shunting signal that starts with sperr_hp0 and shows sperr_sh1 only when the main state is Sh1.
 * It always counts as a shunting signal, and the KannHauptsignal checkbox decides whether it may
 * also act as a main signal. Its element name puts an L between the area number and the name.
 */
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Tool;
using ESTW.UZ;
using Shared.Database;
using System.Windows.Controls;

namespace ESTW.Bedienplatz.Element.Lupe.Signal
{
    public class SperrSignal : AbstractSignal, SignalInterface
    {
        public SperrSignal(Record record) : base(record) { }

        public SperrSignal(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
        {
            this.LoadImage("sperr_hp0.png");
        }

        public override void Redraw()
        {
            base.Redraw();

            this.Signal.Source = ImageLoader.LoadImage(this.HauptsignalStatus == SignalStatus.Sh1 ? "sperr_sh1.png" : "sperr_hp0.png");
        }

        public override StackPanel ShowEditForm(Record record)
        {
            var p = base.ShowEditForm(record)!;

            // Setting this flag makes KannHauptsignal true, which adds the D-Weg submenu to the
            // operator context menu.
            FormFieldBuilder.AddCheckBox(p, record, "KannHauptsignal", "Kann als Hauptsignal agieren", this.EditFormChanged);

            return p;
        }

        public override StackPanel GetFahrwegForm(Record record, Action<object, Record>? callback = null)
        {
            var p = base.GetFahrwegForm(record, callback);

            this.AddSelectElementBox(p, record, "EinstiegsElement", "Einsteigs-Element");
            this.AddSelectElementBox(p, record, "AuflöseElement", "Auflöse Element");

            return p;
        }

        /// <summary>
        /// The base context menu skips the R entry for this type even though the value here is
        /// true.
        /// </summary>
        public override bool KannSperrsignal() => true;
        public override bool KannHauptsignal() => Record.GetBoolValue("KannHauptsignal", false);

        /// <summary>
        /// Follows the same rules as the base version, but an L is inserted between them, so Nummer
        /// "12" and Name "3" give "12L3". An area record that is not found leaves "L3".
        /// </summary>
        public override async Task<string> GetElementName(bool useIdWhenEmpty = false)
        {
            if (this.Record.GetTextValue("Bereich", "") != "" && this.Record.GetTextValue("Name", "") != "")
            {
                Record? rec = await Database.LoadRecord("Bereich", this.Record.GetTextValue("Bereich", ""));

                return rec?.GetTextValue("Nummer", "") + "L" + this.Record.GetTextValue("Name", "");
            }
            if (useIdWhenEmpty)
                return this.Record.Typ + "#" + this.Record.Id;
            return "";
        }
    }
}
