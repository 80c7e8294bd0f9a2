/*
 * A Beschriftung that sets white 12-point text on a red background and then hands the remaining
 * drawing to the base class's Redraw.
 */
using ESTW.Bedienplatz.Element.Lupe.Misc;
using ESTW.Bedienplatz.View.Lupe;
using Shared.Database;
using System.Windows.Controls;
using System.Windows.Media;

namespace ESTW.Bedienplatz.Element.Lupe.Misc {
	public class ÜbergangLabel : Beschriftung {
		public ÜbergangLabel(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb) {
			
		}

		public override void Redraw() {
			textBlock.Foreground = Brushes.White;
			textBlock.FontSize = 12;
			textBlock.Background = Brushes.Red;
			base.Redraw();
		}
	}
}
