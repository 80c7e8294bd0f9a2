/*
 * Operating order belonging to a route, with its route element record.
 */
using Shared.Database;

namespace ESTW.UZ.Bedienauftrag
{
    public interface FahrstrassenBedienauftragInterface : BedienauftragInterface
    {
        Record GetFahrstrassenElement();
    }
}
