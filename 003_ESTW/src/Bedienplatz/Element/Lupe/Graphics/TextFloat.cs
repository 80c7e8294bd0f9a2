namespace ESTW.Bedienplatz.Element.Lupe.Graphics
{
    /// <summary>
    /// Values start at 1, so default(TextFloat), which is 0, is none of the named members.
    /// </summary>
    public enum TextFloat
    {
        /// <summary>
        /// Text wird links ausgerichtet
        /// </summary>
        Left = 1,
        /// <summary>
        /// Text wird mittig positioniert.
        /// </summary>
        Center = 2,
        /// <summary>
        /// Text wird rechts ausgerichtet
        /// </summary>
        Right = 3
    }
}
