/*
 * Contract for a control desk: operator, location and its short form, and its Lupe and BerÜ
 * screens.
 */
using System.Collections.Generic;

namespace ESTW.Bedienplatz
{
    public interface IBedienplatz
    {
        string GetBetreiber();
        string GetStandort();
        string GetStandortKürzel();

        List<Bildschirm> GetLupenBildschirme();
        List<Bildschirm> GetBerÜBildschirme();
    }
}
