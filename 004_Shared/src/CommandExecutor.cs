using Shared.Zentralen;

namespace Shared
{
    /// <summary>
    /// Runs a command configured in the settings (type and parameter) on a command station, e.g. to
    /// switch the track between programming and driving or to have the sensors resent.
    /// </summary>
    public static class CommandExecutor
    {
        public const string Keine = "";
        /// <summary>
        /// Parameter "&lt;turnout number&gt; G" (closed) or "&lt;turnout number&gt; R" (thrown).
        /// </summary>
        public const string Weiche = "Weiche";
        /// <summary>
        /// Parameter: program or script path with optional arguments (ScriptRunner).
        /// </summary>
        public const string Skript = "Skript";

        public static List<string> Options => new List<string> { Keine, Weiche, Skript };

        public static async Task Execute(IZentrale zentrale, string typ, string parameter)
        {
            switch (typ)
            {
                case Keine:
                    return;
                case Weiche:
                    string[] teile = parameter.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    bool closed = teile.Length < 2 || teile[1].ToUpperInvariant() != "R";
                    zentrale.SwitchTurnout(int.Parse(teile[0]), closed);
                    return;
                case Skript:
                    await ScriptRunner.RunScriptAsync(parameter);
                    return;
                default:
                    throw new ArgumentException($"Unbekannter Befehlstyp '{typ}'.", nameof(typ));
            }
        }
    }
}
