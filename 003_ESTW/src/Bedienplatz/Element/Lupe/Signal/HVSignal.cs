/*
 * Hv main signal that starts with the hv_hp0 picture. Its edit form stores the HatSperrsignal and
 * HatVorsignal flags. These flags feed KannSperrsignal and HatVorsignal, and HatVorsignal also
 * decides which proceed picture Redraw shows. The route form adds a speed-reduction checkbox and
 * two element selectors.
 */
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Tool;
using ESTW.UZ;
using Shared.Database;
using System.Windows.Controls;

namespace ESTW.Bedienplatz.Element.Lupe.Signal
{
    public class HVSignal : AbstractSignal, SignalInterface
    {
        public HVSignal(Record record) : base(record) { }

        public HVSignal(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
        {
            this.LoadImage("hv_hp0.png");
        }

        public override StackPanel ShowEditForm(Record record)
        {
            var p = base.ShowEditForm(record)!;

            FormFieldBuilder.AddCheckBox(p, record, "HatSperrsignal", "Hat Sperrsignal", this.EditFormChanged);
            FormFieldBuilder.AddCheckBox(p, record, "HatVorsignal", "Hat Vorsignal", this.EditFormChanged);

            return p;
        }

        public override StackPanel GetFahrwegForm(Record record, Action<object, Record>? callback = null)
        {
            var p = base.GetFahrwegForm(record, callback);

            // The callback is passed on unchanged, and there is no EditFormChanged fallback here.
            FormFieldBuilder.AddCheckBox(p, record, "Geschwindigkeitsreduzierung", "Geschwindigkeitsreduzierung signalisieren", callback);

            this.AddSelectElementBox(p, record, "EinstiegsElement", "Einsteigs-Element");
            this.AddSelectElementBox(p, record, "AuflöseElement", "Auflöse Element");

            return p;
        }

        /// <summary>
        /// Proceed shows hv_hp1 without a distant part. With a distant part it shows hv_hp1_vr1
        /// when FahrtErwarten and hv_hp1_vr0 for any other distant state. Sh1 shows hv_hp0_sh1, and
        /// every other main state shows hv_hp0. Only Source changes; size and rotation stay as
        /// LoadImage set them.
        /// </summary>
        public override void Redraw()
        {
            base.Redraw();

            if (this.HauptsignalStatus == SignalStatus.Fahrt)
            {
                if (Record.GetBoolValue("HatVorsignal", false))
                    this.Signal.Source = ImageLoader.LoadImage(this.VorsignalStatus == SignalStatus.FahrtErwarten ? "hv_hp1_vr1.png" : "hv_hp1_vr0.png");
                else
                    this.Signal.Source = ImageLoader.LoadImage("hv_hp1.png");
            }
            else if (this.HauptsignalStatus == SignalStatus.Sh1)
                this.Signal.Source = ImageLoader.LoadImage("hv_hp0_sh1.png");
            else
                this.Signal.Source = ImageLoader.LoadImage("hv_hp0.png");
        }

        public override bool KannHauptsignal() => true;
        public override bool HatVorsignal() => Record.GetBoolValue("HatVorsignal", false);
        public override bool KannSperrsignal() => Record.GetBoolValue("HatSperrsignal", false);
    }
}
