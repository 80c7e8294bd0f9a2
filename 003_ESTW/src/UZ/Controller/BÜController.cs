/*
 * Tracks level crossings (Bahnübergang elements) by their Name field, links each one to a network
 * stream, and turns crossing reports into field element state. Init groups the field elements from
 * FeldElementeManager by Name into _büstore and keeps one state record per Name in _büs.
 * RegisterBÜ stores a stream per crossing, and Einschalten and DauerEinschalten write text
 * commands to it. SetStatus and SetGesichert write into the state of the first element of a
 * crossing. SetGesichert also locks the unlocked route tracks of that crossing and sets the flag
 * that IstGesichert later reports to StellauftragFahrstrasse.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using ESTW.Bedienplatz.Element;
using ESTW.Bedienplatz.Element.Lupe.Misc;
using ESTW.Bedienplatz.Element.Status;
using ESTW.Tool;
using ESTW.UZ.Stellauftrag;
using Shared.Database;

namespace ESTW.UZ.Controller
{
    public class BÜController
    {
        private static BÜController _instance;
        /// <summary>
        /// Maps a Name to every Bahnübergang element carrying that Name; several elements may share
        /// one Name, and SetStatus and SetGesichert use the first one added for the crossing-wide
        /// state.
        /// </summary>
        private Dictionary<string, List<Bahnübergang>> _büstore =
            new Dictionary<string, List<Bahnübergang>>();

        /// <summary>
        /// Maps a Name to the state record of the first element found with that Name; later
        /// elements with the same Name do not replace it, and IstGesichert reads BüGesichert from
        /// here.
        /// </summary>
        private Dictionary<string, Record> _büs = new Dictionary<string, Record>();
        private Dictionary<string, string> _einschaltGleise = new Dictionary<string, string>();
        /// <summary>
        /// Maps a crossing name to the stream given to RegisterBÜ; registering the same name again
        /// replaces the earlier stream.
        /// </summary>
        private Dictionary<string, NetworkStream> _bü_connections =
            new Dictionary<string, NetworkStream>();

        private BÜController()
        {
            Init();
        }

        /// <summary>
        /// The constructor does not wait for this method, so each await on GetElementName may let
        /// GetInstance return before the loop has finished.
        /// </summary>
        private async void Init()
        {
            Debug.WriteLine("lade Bahnübergänge", "BÜController.Init");
            foreach (AbstractElement element in FeldElementeManager.GetInstance().GetFeldelemente())
            {
                if (element is Bahnübergang)
                {
                    if (!_büs.ContainsKey(element.GetRecord().GetTextValue("Name", "")))
                    {
                        _büs[element.GetRecord().GetTextValue("Name", "")] = FeldElementeManager
                            .GetInstance()
                            .GetFeldelementZustand(await element.GetElementName(false));
                    }

                    if (!_büstore.ContainsKey(element.GetRecord().GetTextValue("Name", "")))
                    {
                        _büstore[element.GetRecord().GetTextValue("Name", "")] = new List<
                            Bahnübergang
                        >();
                    }
                    _büstore[element.GetRecord().GetTextValue("Name", "")].Add((Bahnübergang)element);

                    Debug.WriteLine(
                        "Added BÜ : " + element.GetElementName(false),
                        "BÜController.Init"
                    );
                }
            }
        }

        public static BÜController GetInstance()
        {
            if (_instance == null)
            {
                _instance = new BÜController();
            }

            return _instance;
        }

        public void RegisterBÜ(NetworkStream stream, string bü)
        {
            _bü_connections[bü] = stream;
            Debug.WriteLine("bü " + bü + " network stream registered", "BÜController.RegisterBÜ");
        }

        public void Einschalten(string bü)
        {
            // Indexes the stream directly, so a crossing never passed to RegisterBÜ throws
            // KeyNotFoundException here, while DauerEinschalten returns false in that case. For
            // crossing B1 the bytes sent are the UTF-8 text UE#B1 followed by a newline, and the
            // write is not awaited.
            _bü_connections[bü]
                .WriteAsync(Encoding.UTF8.GetBytes("UE#" + bü + "\n"))
                .ConfigureAwait(false);
        }

        public bool DauerEinschalten(string bü)
        {
            if (!_bü_connections.ContainsKey(bü))
            {
                return false;
            }

            // Uses the same framing with the UDE# prefix; true only means the stream was known and
            // the write was started.
            _bü_connections[bü]
                .WriteAsync(Encoding.UTF8.GetBytes("UDE#" + bü + "\n"))
                .ConfigureAwait(false);
            return true;
        }

        public async void SetStatus(string bü, BÜStatus status)
        {
            try
            {
                Debug.WriteLine("bü " + bü + " " + status.ToString(), "BÜController.SetStatus");
                // Stores the enum's integer value under BüStatus on the first element of the
                // crossing; an unknown name makes the indexer throw, and the catch below only logs
                // it.
                FeldElementeManager
                    .GetInstance()
                    .UpdateFeldelementZustand(
                        UZRechner.GetInstance().GetReceiverCollection(),
                        await _büstore[bü].First().GetElementName(false),
                        "BüStatus",
                        (int)status
                    );
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message + e.StackTrace);
            }
        }

        public async void SetGesichert(string bü)
        {
            try
            {
                Debug.WriteLine("bü " + bü, "BÜController.SetGesichert");
                // Marks the crossing as secured on its first element before any of its tracks are
                // examined.
                FeldElementeManager
                   .GetInstance()
                    .UpdateFeldelementZustand(
                        UZRechner.GetInstance().GetReceiverCollection(),
                        await _büstore[bü].First().GetElementName(false),
                        "BüGesichert",
                        true);

                Debug.WriteLine("Received BÜGESICHERT");

                foreach (Bahnübergang bue in _büstore[bü])
                {
                    Debug.WriteLine(
                        "Prüfe Gleis: " + bue.GetElementName(false) + " (" + _büstore[bü].Count + " Gleise)",
                        "BÜController.SetStatus"
                    );
                    // Only tracks whose route state is FahrstrasseUnverschlossen are locked; if no
                    // track matches, BüGesichert in _büs stays unset and IstGesichert keeps
                    // returning false.
                    if (
                        FeldElementeManager
                            .GetInstance()
                            .GetFeldelementZustand(await bue.GetElementName(false))
                            .GetNumberValue("FahrtrasseZustand", 0)
                        == (int)GleisStatus.FahrstrasseUnverschlossen
                    )
                    {
                        Debug.WriteLine(
                            "Verschliesse Gleis: " + bue.GetElementName(false),
                            "BÜController.SetStatus"
                        );
                        FahrstrassenManager
                            .GetInstance()
                            .SetFahrstrasseZustand(bue, GleisStatus.FahrstrasseVerschlossen);
                        // All elements of the crossing share this one record, because they are
                        // keyed by the same Name.
                        _büs[bue.GetRecord().GetTextValue("Name", "")].SetValue(
                            "BüGesichert",
                            true
                        );
                        // Locking changed the track, so the route through it is checked again.
                        FahrstrassenController.RecheckFahrstrasse(await bue.GetElementName(false));
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message + e.StackTrace);
            }
        }

        public bool IstGesichert(AbstractElement element)
        {
            // Throws KeyNotFoundException for an element whose Name was not seen in Init; returns
            // false until SetGesichert has locked a track of that crossing.
            return _büs[element.GetRecord().GetTextValue("Name", "")].GetBoolValue(
                    "BüGesichert",
                    false
                );
        }

        public void CheckEinschalten(string gleis)
        {
            // Only logs whether the track is listed in _einschaltGleise; nothing is sent or
            // changed.
            if (_einschaltGleise.ContainsKey(gleis))
            {
                Debug.WriteLine(" gleis " + gleis + " ist einschaltgleis");
                return;
            }

            Debug.WriteLine(" gleis " + gleis + " ist kein einschaltgleis");
        }
    }
}
