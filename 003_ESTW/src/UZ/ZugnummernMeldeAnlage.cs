/*
 * Keeps the train numbers shown on tracks as a two-way map and sends each change as a text message
 * to a ReceiverCollection. Setting, replacing, deleting and moving a number all go through
 * ZugnummerSetzen and _remove, which keep _zugnummern and _gleise as mirror images. Route helpers
 * find the track with a train number display inside a route from FahrstrassenManager and carry a
 * number from one route on to the next.
 */
using ESTW.Tool;
using Shared.Database;

namespace ESTW.UZ
{
    public class ZugnummernMeldeAnlage
    {
        private static ZugnummernMeldeAnlage _instance;
        /// <summary>
        /// Maps a train number to its track, and _gleise holds the reverse pairs, so a track
        /// carries at most one number and a number stands on at most one track.
        /// </summary>
        private Dictionary<string, string> _zugnummern = new Dictionary<string, string>();
        private Dictionary<string, string> _gleise = new Dictionary<string, string>();

        private ZugnummernMeldeAnlage()
        {

        }

        public static ZugnummernMeldeAnlage GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ZugnummernMeldeAnlage();
            }

            return _instance;
        }

        /// <summary>
        /// Refuses tracks unknown to the field element manager and tracks that already carry a
        /// number. A number already standing elsewhere is removed from its old track first.
        /// </summary>
        public bool ZugnummerSetzen(ReceiverCollection collection, string zugnummer, string gleis)
        {
            if (
                FeldElementeManager.GetInstance().GetGleis(gleis) == null
                || _gleise.ContainsKey(gleis)
            )
                return false;

            // The old track is cleared with ZN and the track name alone; moving 123 from G1 to G2
            // sends ZN G1 and then ZN G2 123.
            if (_zugnummern.ContainsKey(zugnummer))
                collection.Send("ZN " + _remove(zugnummer));
            _zugnummern[zugnummer] = gleis;
            _gleise[gleis] = zugnummer;
            collection.Send("ZN " + gleis + " " + zugnummer);
            return true;
        }

        /// <summary>
        /// Removes both directions of a pair and returns the freed track; callers check first that
        /// the number exists, because the indexer throws otherwise.
        /// </summary>
        private string _remove(string zugnummer)
        {
            string gleis = _zugnummern[zugnummer];
            _gleise.Remove(gleis);
            _zugnummern.Remove(zugnummer);
            return gleis;
        }

        public bool ZugnummerErsetzen(
            ReceiverCollection collection,
            string zugnummerAlt,
            string zugnummerNeu
        )
        {
            if (!_zugnummern.ContainsKey(zugnummerAlt))
                return false;
            // The old number is removed first, which frees its track so that ZugnummerSetzen
            // accepts it; no clearing message goes out for the old number, only the one for the
            // new number. If ZugnummerSetzen refuses, the old number is gone anyway.
            return ZugnummerSetzen(collection, zugnummerNeu, _remove(zugnummerAlt));
        }

        public bool ZugnummerLoeschen(ReceiverCollection collection, string zugnummer)
        {
            if (!_zugnummern.ContainsKey(zugnummer))
                return false;

            collection.Send("ZN " + _remove(zugnummer));
            return true;
        }

        /// <summary>
        /// Moves a number to another track. If the target track is refused, the number stays on
        /// its track; ZugnummerSetzen removes it from there only once the target takes it.
        /// </summary>
        public bool ZugnummerWeiterreichen(
            ReceiverCollection collection,
            string zugnummer,
            string gleis
        )
        {
            if (!_zugnummern.ContainsKey(zugnummer))
                return false;
            return ZugnummerSetzen(collection, zugnummer, gleis);
        }

        /// <summary>
        /// Returns the first element, in the route's record order, whose field element has
        /// ZugnummerMeldeAnlage set; unknown elements count as having no display, and an unknown
        /// route gives null.
        /// </summary>
        public string? GetGleisMitZugnummerMeldeAnlage(string startSignal, string zielSignal)
        {
            List<Record>? rec = FahrstrassenManager.GetInstance().GetStrasse(startSignal, zielSignal);
            if (rec != null)
            {
                foreach (Record r in rec)
                {
                    if (
                        FeldElementeManager
                            .GetInstance()
                            .GetFeldelement(r.GetTextValue("Element", ""))
                            ?.Record.GetBoolValue("ZugnummerMeldeAnlage", false)
                        ?? false
                    )
                        return r.GetTextValue("Element", "");
                }
            }

            return null;
        }

        public string? GetZugnummerInFahrstrasse(string startSignal, string zielSignal)
        {
            string? gl = GetGleisMitZugnummerMeldeAnlage(startSignal, zielSignal);
            if (gl != null)
            {
                if (!_gleise.ContainsKey(gl))
                    return null;
                return _gleise[gl];
            }

            return null;
        }

        public void ZugnummerWeiterreichenFahrstrasse(
            ReceiverCollection collection,
            string startSignal,
            string zwischenSignal,
            string zielSignal
        )
        {
            // The number is deleted from the first route before the next track is looked up, so if
            // the second route has no display track or its track is taken, the number is shown
            // nowhere.
            string? zugnummer = GetZugnummerInFahrstrasse(startSignal, zwischenSignal);
            if (zugnummer != null)
            {
                ZugnummerLoeschen(collection, zugnummer);
                string? newGleis = GetGleisMitZugnummerMeldeAnlage(zwischenSignal, zielSignal);
                if (newGleis != null)
                {
                    Debug.WriteLine(
                        "Zugnummer " + zugnummer + " weiterschalten nach Gleis " + newGleis
                    );
                    ZugnummerSetzen(collection, zugnummer, newGleis);
                }
            }
        }
    }
}
