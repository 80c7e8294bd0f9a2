/*
 * Keeps one process-wide ESTWClient connection and turns each received text line into an update on
 * a screen. Once the connection is up it sends "BPHELO#0" and then "LOADSTATE#0". A received
 * message can hold several newline-separated lines. Each non-blank line is queued to the
 * dispatcher and parsed there, where its first space-separated word picks the screen setter that
 * gets the remaining fields. A line that fails to parse is written to debug output and does not
 * stop the lines after it.
 */
using static System.Net.Mime.MediaTypeNames;
using ESTW.Bedienplatz.Element.Status;
using System.Data;
using System.Linq.Expressions;
using System.Windows.Interop;
using System.Windows.Threading;

namespace ESTW.Tool
{
    /// <summary>
    /// One connection per process. Messages are parsed on the UI thread and shown on the screen
    /// passed in last (the Debug window makes a new one each time the test panel is opened).
    /// </summary>
    public class BelegtMeldenClient
    {
        /// <summary>
        /// Replaced on every GetInstance call, so lines parsed after that go to the screen passed
        /// most recently.
        /// </summary>
        private ESTW.Bedienplatz.Bildschirm _bildschirm;
        private ESTWClient _client;
        /// <summary>
        /// Taken from the first screen only; later screens passed to GetInstance are still updated
        /// through this dispatcher.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private static BelegtMeldenClient _instance = null;

        private BelegtMeldenClient(ESTW.Bedienplatz.Bildschirm bildschirm)
        {
            _bildschirm = bildschirm;
            _dispatcher = bildschirm.Dispatcher;
            // Started without being awaited, so the constructor returns before the connection
            // exists; both startup messages go out once WhenConnected completes.
            InitClient();
        }

        public static BelegtMeldenClient GetInstance(ESTW.Bedienplatz.Bildschirm bildschirm)
        {
            if (_instance == null)
            {
                _instance = new BelegtMeldenClient(bildschirm);
            }
            _instance._bildschirm = bildschirm;
            return _instance;
        }

        private async Task InitClient()
        {
            _client = new(HandleMessage);
            await _client.WhenConnected;
            await _client.SendMessage("BPHELO#0");
            await _client.SendMessage("LOADSTATE#0");
        }

        private void HandleMessage(string message)
        {
            // Lines are split on '\n' only, and blank pieces such as the one after a trailing
            // newline are skipped below.
            string[] lines = message.Split('\n');
            foreach (string line in lines)
            {
                string tmpMessage = line;
                if (!string.IsNullOrWhiteSpace(tmpMessage))
                {
                    // BeginInvoke queues the work without waiting, so HandleMessage returns at
                    // once while the screen updates run later on the dispatcher thread.
                    _dispatcher.BeginInvoke(new Action(() => {
                        try
                        {
                            ParseMessage(tmpMessage);
                        } catch (Exception e)
                        {
                            Debug.WriteLine(e.Message + " " + e.StackTrace, "BelegtMeldenClient.HandleMessage");
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Gives 0 for a field that is missing or blank. For "STATUS G1 2", index 3 is missing and
        /// gives 0. A non-numeric field makes int.Parse throw, and the catch in HandleMessage logs
        /// that.
        /// </summary>
        private int parseInt(string[] teile, int index)
        {
            string original = (teile.ElementAtOrDefault(index) ?? "").Trim();

            if (original == "") return 0;

            return int.Parse(original);
        }

        private void ParseMessage(string message)
        {
            string[] teile = message.Split(' ');

            // Unknown keywords are ignored. Every case reads teile[1] directly, so a line holding
            // only the keyword throws and is logged.
            switch (teile[0])
            {
                case "ZN":
                    Debug.WriteLine("[HandleMessage2] Zugnummer " + teile[1] + " " + (teile.ElementAtOrDefault(2)));
                    _bildschirm.SetZugnummer(teile[1], teile.ElementAtOrDefault(2) ?? "");
                    break;

                case "STATUS":
                    _bildschirm.SetStatusGleis(teile[1], (GleisStatus)parseInt(teile, 2), parseInt(teile, 3));
                    break;

                case "BÜSTATUS":
                    _bildschirm.SetBüStatus(teile[1], (BÜStatus)parseInt(teile, 2));
                    break;

                case "SIGBILD":
                    _bildschirm.SetSignalBild(teile[1], (SignalStatus)parseInt(teile, 2), (SignalStatus)parseInt(teile, 3));
                    break;
                case "WFS":
                    // Flank protection is on only when the third field is exactly "1"; a missing
                    // field or any other value turns it off.
                    _bildschirm.SetFlankenschutz(teile[1], (teile.ElementAtOrDefault(2) ?? "") == "1");
                    break;
            }
        }

        public async Task SendMessage(string message)
        {
            await _client.SendMessage(message);
        }
    }

}
