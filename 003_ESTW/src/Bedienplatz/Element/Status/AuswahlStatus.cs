/*
 * Selection state of an element: none, shunting route or train route.
 */
namespace ESTW.Bedienplatz.Element.Status
{
    public enum AuswahlStatus
    {
        Nicht = 0,
        Rangierstrasse = 1,
        Fahrstrasse = 2,
    }
}
