/*
 * Loads shunting routes (records of type Rangierstrasse) together with their element records and
 * keeps them in the inherited _strassen under a start-target key, behind one shared instance.
 */
using ESTW.Tool;
using Shared.Database;

namespace ESTW.UZ.Stellauftrag
{
    public class RangierstrassenManager : AbstractStrassenManager
    {
        private static RangierstrassenManager _instance;

        private RangierstrassenManager()
        {
            Init("Rangierstrasse", "RangierstrasseElement", "-");
        }

        /// <summary>
        /// Each route record's child RangierstrasseElement records become the element list stored
        /// under StartElement, separator and ZielElement, for example S1-S2. The constructor does
        /// not await this method, so entries may still be arriving after GetInstance returns.
        /// </summary>
        protected override async void Init(string typ, string elementTyp, string separator)
        {
            Dictionary<string, Record> strassen = await Database.LoadRecords(typ);
            foreach (Record strasse in strassen.Values)
            {
                Dictionary<string, Record> elemente = await Database.LoadRecordsForParent(
                    elementTyp,
                    strasse.Id
                );
                List<Record> ele = new List<Record>();
                foreach (Record element in elemente.Values)
                {
                    ele.Add(element);
                }
                _strassen.Add(
                    strasse.GetTextValue("StartElement", "")
                        + separator
                        + strasse.GetTextValue("ZielElement", ""),
                    ele
                );
            }
            Debug.WriteLine("Loaded " + _strassen.Count.ToString() + " " + typ, "AbstractStrassenManager." + typ);
        }

        /// <summary>
        /// Builds the same dash-separated key that Init uses with the constructor's separator, so
        /// lookups by start and end find the loaded routes.
        /// </summary>
        protected override string GetKey(string start, string ende)
        {
            return start + "-" + ende;
        }

        public static RangierstrassenManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new RangierstrassenManager();
            }

            return _instance;
        }
    }
}
