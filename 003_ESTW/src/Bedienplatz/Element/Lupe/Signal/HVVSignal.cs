/*
 * Standalone Hv distant signal with a hidden label. It shows vs_vr1 when the distant state is
 * FahrtErwarten and vs_vr0 in every other state, and the main state is ignored.
 */
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Tool;
using Shared.Database;
using System.Windows.Controls;

namespace ESTW.Bedienplatz.Element.Lupe.Signal
{
    public class HVVSignal : AbstractVorsignal
    {
        protected override bool LabelZeigen { get { return false; } }

        public HVVSignal(Record record) : base(record) { }

        public HVVSignal(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
        {
            this.LoadImage("vs_vr0.png");
        }

        public override void Redraw()
        {
            base.Redraw();

            if (this.VorsignalStatus == SignalStatus.FahrtErwarten) this.Signal.Source = ImageLoader.LoadImage("vs_vr1.png");
            else this.Signal.Source = ImageLoader.LoadImage("vs_vr0.png");
        }

        /// <summary>
        /// KannHauptsignal stays false, so the context menu never offers a D-Weg submenu for this
        /// signal.
        /// </summary>
        public override bool KannVorsignal() => true;
        public override bool KannSperrsignal() => Record.GetBoolValue("HatSperrsignal", false);
    }
}
