/*
 * Builds a single row of buttons that send text commands through BelegtMeldenClient. Some buttons
 * send a fixed command. Others simulate a train moving along the ordered track list in _gleise:
 * each click sends BELEGT for the train's current stretch and FREI for the stretch behind it. Each
 * of the three trains keeps its own position counter, which moves forward one step per click.
 */
using ESTW.Bedienplatz.View.Eingabebereich.Bedienplatz;
using ESTW.Tool;
using ESTW.UZ.Controller;
using System.Windows.Controls;

namespace ESTW.Bedienplatz.View.Eingabebereich.Instandhaltung {
    public class BelegtMelden {
        private readonly Canvas _canvas;
        private readonly BelegtMeldenClient _client;
        private readonly Bildschirm _bildschirm;
        private int _positionZug1 = 0;
        private int _x = 5;
        private int _y = 5;
        /// <summary>
        /// Ordered track route; a train's position is an index into this array, so index 13 is
        /// "10G201" and index 20 is "10G211".
        /// </summary>
        private string[] _gleise = ["10GTOSTG", "10G100", "10G101", "10G102", "10G103", "10W1", "10G104", "10G105", "10G106", "10G107", "10G108", "10G200", "10W3", "10G201", "10G202", "10G203", "11G204", "11G205", "11G206", "10W4", "10G211", "10G212", "10G213", "11G214", "11G215", "11G216"];
        private int _positionZug2 = 13;
        private int _positionZug3 = 20;

        public BelegtMelden(BelegtMeldenClient client, Bildschirm bildschirm) {
            _client = client;
            _bildschirm = bildschirm;

            _canvas = new Canvas();

            // AddButton moves _x right by 80 after each button, so the order of these calls is the
            // left-to-right button order. _y never changes.
            _x = 5;
            _y = 5;
            AddButton("ZN EIN", "ZN 12345,10G100 ZNE");
            AddButton("ZN ZNU", "ZN 12345,23456 ZNU");
            AddButton("ZN ZNL", "ZN 23456 ZNL");
            AddButton("ZUG 1 WS", Zug1WeiterSchalten);
            AddButton("ZUG 2 WS", Zug2WeiterSchalten);
            AddButton("ZUG 3 WS", Zug3WeiterSchalten);
            AddButton("BÜ Test 1", () => {
                _client.SendMessage("RESET#0\n");
                _client.SendMessage("LOADSTATE#0\n");
                _client.SendMessage($"10N7.10N9\n");
                _client.SendMessage($"10N9.10N11\n");

                // Puts train 2 at index 10 ("10G108"). Because the position equals the start
                // position passed in, a ZNE command is sent first.
                _positionZug2 = 10;
                ZugWeiterSchalten(10, _positionZug2, "56789", "10G108");

                Debug.Reset();
            });
            AddButton("BÜ EIN", () => {
                BÜController.GetInstance().Einschalten("53");
            });
            AddButton("BÜ DE", () => {
                _client.SendMessage("UDE,53\n");
            });
            AddButton("Close", () => {
                _bildschirm.Close();
            });
        }

        public Canvas GetCanvas() {
            return _canvas;
        }

        /// <summary>
        /// Sends the message text unchanged, without adding a newline.
        /// </summary>
        private void AddButton(string label, string message) {
            AddButton(label, () => {
                _client.SendMessage(message);
            });
        }

        private void AddButton(string label, Action callback) {

            var b = new NoHoverButton {
                Content = label
            };
            b.Width = 80;
            b.Click += (object sender, System.Windows.RoutedEventArgs e) => {
                callback?.Invoke();
            };

            _canvas.Children.Add(b);
            Canvas.SetLeft(b, _x);
            Canvas.SetTop(b, _y);

            _x += 80;
        }

        /// <summary>
        /// Sends text of the form "KEY#track\n". An index past the end is skipped, and callers make
        /// sure the index is not negative.
        /// </summary>
        private void SendZugMessage(string key, int i) {
            if (i < _gleise.Length) {
                _client.SendMessage(key + "#" + _gleise[i] + "\n");
            }
        }

        /// <summary>
        /// For position p, marks indices p-1 and p as occupied and frees p-3 and p-2. Example p =
        /// 5: BELEGT for 10G103 and 10W1, FREI for 10G101 and 10G102. The ZNE entry is sent first,
        /// and only when p equals startposition.
        /// </summary>
        private void ZugWeiterSchalten(int startposition, int position, string zugnummer, string startgleis) {
            if (position == startposition) {
                _client.SendMessage("ZN " + zugnummer + "," + startgleis + " ZNE");
            }
            for (var i = position - 1; i < position + 1; i++) {
                if (i >= 0 && i < _gleise.Length) {
                    SendZugMessage("BELEGT", i);
                }
            }
            for (var i = position - 3; i <= position - 2; i++) {
                if (i >= 0 && i < _gleise.Length) {
                    SendZugMessage("FREI", i);
                }
            }
        }
        /// <summary>
        /// The post-increment passes the current position and then advances it, so the first click
        /// uses 0 and the next uses 1.
        /// </summary>
        private void Zug1WeiterSchalten() {
            ZugWeiterSchalten(0, _positionZug1++, "12345", "10G100");
        }

        private void Zug2WeiterSchalten() {
            ZugWeiterSchalten(13, _positionZug2++, "56789", "10G201");
        }

        private void Zug3WeiterSchalten() {
            ZugWeiterSchalten(20, _positionZug3++, "45678", "10G211");
        }


    }
}
