namespace ESTW.Bedienplatz.Element.Status
{
    public enum SignalStatus
    {
        /// <summary>
        /// Die jeweilige Signalkomponente wird nicht umgestellt.
        /// </summary>
        Ignore = 0,

        /// <summary>
        /// Values 1 and 2 are shown now; 11 and 12 are the expected aspects.
        /// </summary>
        Fahrt = 1,
        Halt = 2,

        FahrtErwarten = 11,
        HaltErwarten = 12,

        /// <summary>
        /// 21 stands apart from the Fahrt and Halt groups.
        /// </summary>
        Sh1 = 21
    }
}
