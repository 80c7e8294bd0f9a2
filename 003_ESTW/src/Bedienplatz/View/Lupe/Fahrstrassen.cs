/*
 * Fahrweg lupe whose input area is a Fahrstrasse panel, given this lupe and the inherited
 * SelectStatus, placed on the input canvas.
 */
using ESTW.Bedienplatz.View.Eingabebereich.Instandhaltung;
using Shared.Database;

namespace ESTW.Bedienplatz.View.Lupe;
public class Fahrstrassen : AbstractFahrwegLupe {
    public Fahrstrassen(Bildschirm bildschirm, Record record) : base(bildschirm, record) {
        Eingabebereich = new ESTW.Bedienplatz.View.Eingabebereich.Instandhaltung.Fahrstrasse(this,SelectStatus);
        EingabeCanvas.Children.Add(Eingabebereich.GetCanvas());
    }
}
