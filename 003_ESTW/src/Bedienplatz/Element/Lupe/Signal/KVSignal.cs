/*
 * Standalone Ks distant signal with a hidden label. It shows ksv_ks1 when the distant state is
 * FahrtErwarten and ksv_ks2 otherwise, which is also its starting picture.
 */
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Tool;
using Shared.Database;
using System.Windows.Controls;

namespace ESTW.Bedienplatz.Element.Lupe.Signal
{
    public class KVSignal : AbstractVorsignal
    {
        protected override bool LabelZeigen { get { return false; } }

        public KVSignal(Record record) : base(record) { }

        public KVSignal(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
        {
            this.LoadImage("ksv_ks2.png");
        }

        public override void Redraw()
        {
            base.Redraw();

            if (this.VorsignalStatus == SignalStatus.FahrtErwarten) this.Signal.Source = ImageLoader.LoadImage("ksv_ks1.png");
            else this.Signal.Source = ImageLoader.LoadImage("ksv_ks2.png");
        }

        /// <summary>
        /// KannSperrsignal and KannHauptsignal are not overridden and stay false, so the context
        /// menu offers neither R nor D-Weg.
        /// </summary>
        public override bool KannVorsignal() => true;
    }
}
