/*
 * Abstract base for switches; it only forwards both constructors to AbstractGleis and adds no
 * behaviour of its own.
 */
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View.Lupe;
using Shared.Database;
using System.Windows.Controls;

namespace ESTW.Bedienplatz.Element.Lupe.Gleis {
	public abstract class AbstractWeiche : AbstractGleis {
		public AbstractWeiche(Record record) : base(record) {
		}

		public AbstractWeiche(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb) {
		}
	}
}
