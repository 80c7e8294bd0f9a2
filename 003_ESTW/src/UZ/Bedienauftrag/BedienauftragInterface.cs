/*
 * Contract for an operating order: checks whether it can run against a given state record, and
 * returns its element and route record.
 */
using ESTW.Bedienplatz.Element;
using Shared.Database;

namespace ESTW.UZ.Bedienauftrag
{
    public interface BedienauftragInterface
    {
        bool IstAusfuehrbar(Shared.Database.Record aktuellerZustand);

        AbstractElement GetElement();

        Record GetFahrstrassenElement();
    }
}
