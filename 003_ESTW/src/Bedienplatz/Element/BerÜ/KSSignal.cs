/*
 * A BerÜ element with no behaviour of its own. It passes its arguments straight to the base
 * constructor, inherits the empty Redraw and overrides Remove to do nothing.
 */
using ESTW.Bedienplatz.Element.Lupe;
using Shared.Database;
using Color = System.Windows.Media.Color;
using System.Windows.Controls;


namespace ESTW.Bedienplatz.Element.BerÜ;

public class KSSignal : BerÜAbstractElement
{
    

    // Konstruktor
    public KSSignal(Canvas canvas, Record record, ElementLeftClickCallback lcb, ElementRightClickCallback rcb = null!) : base(canvas, record, lcb, rcb)
    {
        
    }


    public override void Remove()
    {
        
    }
}
