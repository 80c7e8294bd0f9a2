/*
 * Shared base for standalone distant signals. It adds only a "Vorsignal für Startsignal" checkbox
 * to the base route form, and the checkbox uses the given callback or, when none is passed,
 * EditFormChanged.
 */
using ESTW.Tool;
using Shared.Database;
using System.Windows.Controls;

namespace ESTW.Bedienplatz.Element.Lupe.Signal
{
    public abstract class AbstractVorsignal : AbstractSignal, SignalInterface
    {
        public AbstractVorsignal(Record record) : base(record) { }

        public AbstractVorsignal(View.Lupe.AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb) { }

        public override StackPanel GetFahrwegForm(Record record, Action<object, Record>? callback = null)
        {
            var p = base.GetFahrwegForm(record, callback);

            FormFieldBuilder.AddCheckBox(p, record, "VorsignalFuerStartsignal", "Vorsignal für Startsignal", callback ?? this.EditFormChanged);

            return p;
        }
    }
}
