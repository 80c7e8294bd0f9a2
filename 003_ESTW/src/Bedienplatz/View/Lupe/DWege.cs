/*
 * Fahrweg lupe whose input area is a DWeg panel, built with this lupe and added to the input
 * canvas.
 */
using ESTW.Bedienplatz.View.Eingabebereich.Instandhaltung;
using Shared.Database;

namespace ESTW.Bedienplatz.View.Lupe;
public class DWege : AbstractFahrwegLupe{
    
    public DWege(Bildschirm bildschirm, Record record) : base(bildschirm, record) {
        Eingabebereich = new DWeg(this);
        EingabeCanvas.Children.Add(Eingabebereich.GetCanvas());
    }

}
