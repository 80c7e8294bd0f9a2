/*
 * Level crossing states: off, on and permanently on.
 */
namespace ESTW.Bedienplatz.Element.Status
{
    public enum BÜStatus
    {
        Aus = 0,
        Ein = 1,
        DauerEin = 2
    }
}
