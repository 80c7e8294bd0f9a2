/*
 * Fahrweg lupe whose Rangierstrasse panel gets this lupe and selectStatus. The field initializer
 * sets selectStatus to Rangierstrasse before the constructor body runs.
 */
using ESTW.Bedienplatz.View.Eingabebereich.Instandhaltung;
using Shared.Database;
using ESTW.Bedienplatz.Element.Status;
namespace ESTW.Bedienplatz.View.Lupe;
public class Rangierstrassen : AbstractFahrwegLupe{
    protected AuswahlStatus selectStatus = AuswahlStatus.Rangierstrasse;
    public Rangierstrassen(Bildschirm bildschirm, Record record) : base(bildschirm, record) {
        Eingabebereich = new Rangierstrasse(this, selectStatus);
        EingabeCanvas.Children.Add(Eingabebereich.GetCanvas());
    }
}
