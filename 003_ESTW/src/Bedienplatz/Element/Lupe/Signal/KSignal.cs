/*
 * Ks combination signal that starts with ks_hp0. Its edit form stores HatSperrsignal and
 * KannVorsignal, which feed KannSperrsignal and KannVorsignal. The route form adds a
 * speed-reduction checkbox and two element selectors.
 */
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Tool;
using ESTW.UZ;
using Shared.Database;
using System.Windows.Controls;

namespace ESTW.Bedienplatz.Element.Lupe.Signal
{
    public class KSignal : AbstractSignal, SignalInterface
    {
        public KSignal(Record record) : base(record) { }

        public KSignal(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
        {
            this.LoadImage("ks_hp0.png");
        }

        public override StackPanel ShowEditForm(Record record)
        {
            var p = base.ShowEditForm(record)!;

            FormFieldBuilder.AddCheckBox(p, this.Record, "HatSperrsignal", "Hat Sperrsignal", this.EditFormChanged);
            FormFieldBuilder.AddCheckBox(p, record, "KannVorsignal", "Kann Vorsignal", this.EditFormChanged);

            return p;
        }

        /// <summary>
        /// Fahrt with FahrtErwarten gives ks_ks1. Fahrt with HaltErwarten or Halt gives ks_ks2. Sh1
        /// gives ks_hp0_sh1. Everything else, including Fahrt with any other distant state, gives
        /// ks_hp0_sh0 when HatSperrsignal is set and ks_hp0 otherwise.
        /// </summary>
        public override void Redraw()
        {
            base.Redraw();

            if (this.HauptsignalStatus == SignalStatus.Fahrt && this.VorsignalStatus == SignalStatus.FahrtErwarten) this.Signal.Source = ImageLoader.LoadImage("ks_ks1.png");
            else if (this.HauptsignalStatus == SignalStatus.Fahrt && (this.VorsignalStatus == SignalStatus.HaltErwarten || this.VorsignalStatus == SignalStatus.Halt)) this.Signal.Source = ImageLoader.LoadImage("ks_ks2.png");
            else if (this.HauptsignalStatus == SignalStatus.Sh1) this.Signal.Source = ImageLoader.LoadImage("ks_hp0_sh1.png");
            else this.Signal.Source = ImageLoader.LoadImage(Record.GetBoolValue("HatSperrsignal", false) ? "ks_hp0_sh0.png" : "ks_hp0.png");
        }

        public override StackPanel GetFahrwegForm(Record record, Action<object, Record>? callback = null)
        {
            var p = base.GetFahrwegForm(record, callback);

            // The callback is passed on as given and may be null.
            FormFieldBuilder.AddCheckBox(p, record, "Geschwindigkeitsreduzierung", "Geschwindigkeitsreduzierung signalisieren", callback);

            this.AddSelectElementBox(p, record, "EinstiegsElement", "Einsteigs-Element");
            this.AddSelectElementBox(p, record, "AuflöseElement", "Auflöse Element");

            return p;
        }

        public override bool KannHauptsignal() => true;
        public override bool KannVorsignal() => Record.GetBoolValue("KannVorsignal", false);
        public override bool KannSperrsignal() => Record.GetBoolValue("HatSperrsignal", false);
    }
}
