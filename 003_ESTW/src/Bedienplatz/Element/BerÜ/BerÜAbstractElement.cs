/*
 * Base for BerÜ elements. The constructor passes canvas, record and both click callbacks unchanged
 * to AbstractElement, and Redraw is overridden to draw nothing.
 */
using ESTW.Bedienplatz.Element.Lupe;
using Shared.Database;
using Color = System.Windows.Media.Color;
using System.Windows.Controls;

namespace ESTW.Bedienplatz.Element.BerÜ;

public abstract class BerÜAbstractElement : AbstractElement
{
    public BerÜAbstractElement(Canvas canvas,
        Record record, ElementLeftClickCallback lcb,
        ElementRightClickCallback rcb = null!)
        : base(canvas, record, lcb, rcb)
    {
        
    }

    public override void Redraw()
    {
    }

}
