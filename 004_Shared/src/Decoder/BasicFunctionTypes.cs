/*
 * Holds the shared function-type keys that decoder classes use in their default function lists,
 * and reads the labelled function catalogue from the "Funktion" table. GetMappings turns each
 * loaded record's Name, Beschreibung and Hinweis text into a FunctionMapping, and GetAsDictionary
 * builds on it to map each name to its label.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Database;

namespace Shared.Decoder
{
    public class BasicFunctionTypes
    {
        /// <summary>
        /// Each constant's value equals its field name, so the stored or compared key is the same
        /// string as the identifier; decoder classes use these as keys in DefaultFunctionsList.
        /// </summary>
        public static readonly string Fahrtlicht = "Fahrtlicht";
        public static readonly string LichtWeissVorne = "LichtWeissVorne";
        public static readonly string LichtWeissHinten = "LichtWeissHinten";
        public static readonly string LichtRotVorne = "LichtRotVorne";
        public static readonly string LichtRotHinten = "LichtRotHinten";
        public static readonly string Fernlicht = "Fernlicht";
        public static readonly string FernlichtVorne = "FernlichtVorne";
        public static readonly string FernlichtHinten = "FernlichtHinten";
        public static readonly string LichtHintenAus = "LichtHintenAus";
        public static readonly string LichtVorneAus = "LichtVorneAus";
        public static readonly string Rangierlicht = "Rangierlicht";
        public static readonly string SoundAn = "SoundAn";
        public static readonly string SoundUnterdruecken = "SoundUnterdruecken";
        public static readonly string FuehrerstandLicht = "FuehrerstandLicht";
        public static readonly string FuehrerstandLichtVorwaerts = "FuehrerstandLichtVorwaerts";
        public static readonly string FuehrerstandLichtRueckwaerts = "FuehrerstandLichtRueckwaerts";
        public static readonly string Innenbeleuchtung = "Innenbeleuchtung";
        public static readonly string Zugzielanzeiger = "Zugzielanzeiger";
        public static readonly string RauchAn = "RauchAn";
        public static readonly string Hupe1 = "Hupe1";
        public static readonly string Hupe2 = "Hupe2";
        public static readonly string TuergeraueschFuehrerstand = "TuergeraueschFuehrerstand";
        public static readonly string TuergeraueschFahrgaeste = "TuergeraueschFahrgaeste";
        public static readonly string ZugfuehrerFenster = "ZugfuehrerFenster";
        public static readonly string Panograph1 = "Panograph1";
        public static readonly string Panograph2 = "Panograph2";
        public static readonly string ELokModus = "ELokModus";
        public static readonly string DieselLokModus = "DieselLokModus";
        public static readonly string Fahrpultbeleuchtung = "Fahrpultbeleuchtung";

        public static async Task<List<FunctionMapping>> GetMappings()
        {
            List<FunctionMapping> ret = new List<FunctionMapping>();

            // Requests the "Funktion" records sorted ascending on the Name column as text.
            var functions = await Database.Database.LoadRecords("Funktion", null, "Name", Database.Database.ASC, Database.Database.Text);

            foreach(Record function in functions.Values)
            {
                // Absent text values default to "", and FunctionMapping then turns an empty
                // Beschreibung into the Name as label, e.g. Name "Hupe1" with no description gives
                // Label "Hupe1" and Hint "".
                ret.Add(new FunctionMapping(function.GetTextValue("Name", ""), function.GetTextValue("Beschreibung", ""), function.GetTextValue("Hinweis", "")));
            }


            return ret;
        }

        /// <summary>
        /// Runs a fresh GetMappings query on every call, so each call reaches the database again.
        /// </summary>
        public static async Task<Dictionary<string, string>> GetAsDictionary()
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();

            foreach (var map in await GetMappings())
            {
                // Indexer assignment instead of Add, so two records with the same Name don't
                // throw; the one met later wins.
                ret[map.Name] = map.Label;
            }

            return ret;
        }
    }
}
