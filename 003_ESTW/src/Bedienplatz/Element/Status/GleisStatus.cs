/*
 * Track states: free, occupied, shunting route, unlocked and locked train route, unknown.
 */
namespace ESTW.Bedienplatz.Element.Status
{
    public enum GleisStatus
    {
        Frei = 1,
        Belegt = 2,
        Rangierstrasse = 31,
        FahrstrasseUnverschlossen = 4,
        FahrstrasseVerschlossen = 5,

        Unbekannt = 99,
    }
}
