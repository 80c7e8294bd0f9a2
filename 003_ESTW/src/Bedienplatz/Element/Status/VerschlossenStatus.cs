namespace ESTW.Bedienplatz.Element.Status
{
    /// <summary>
    /// Verschlossen has the value of GleisStatus.FahrstrasseVerschlossen, as both are compared with
    /// the same FahrtrasseZustand.
    /// </summary>
    public enum VerschlossenStatus
    {
        Verschlossen = 5
    }
}
