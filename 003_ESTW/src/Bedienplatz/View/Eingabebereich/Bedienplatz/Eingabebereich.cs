/*
 * Builds the operator input panel as a WPF canvas: action buttons, labelled read-outs, texts taken
 * from settings, and a five-colour strip that blinks. The read-outs are bound to the shared
 * EingabebereichValues singleton, and every command goes through that same object. Typed keys
 * reach the panel through the view's Bildschirm and are appended to its input line. Enter, the
 * Verarbeiten button and the development buttons all call its Verarbeiten. The canvas must exist
 * before any helper runs, because each helper adds its element to it. The last step of
 * construction registers the colour strip with the Blinker.
 */
using ESTW.Bedienplatz.View.Eingabebereich;
using ESTW.Tool;
using Serilog;
using Shared;
using Shared.Settings;
using ESTW.UZ;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ESTW.Bedienplatz.View.Eingabebereich.Bedienplatz {
    public class Eingabebereich {
        private Canvas canvas;
        private Sammelmelder sammelmelderAllgemein;
        private TextBlock labelEingabe;
        private NoHoverButton buttonKF1;
        private NoHoverButton buttonKF2;
        private NoHoverButton buttonQuittieren;
        private NoHoverButton buttonRücknehmen;
        private NoHoverButton buttonVerarbeiten;
        private NoHoverButton buttonAbbrechen;
        private TextBlock textBlockBetreiberName;
        private TextBlock textBlockStandortKuerzel;
        private TextBlock textBlockStandortLang;
        private TextBlock feldEinagbe;
        private TextBlock labelZW;
        private TextBlock feldZW;
        private TextBlock labelVQ;
        private TextBlock feldVQ;
        private TextBlock labelST;
        private TextBlock feldST;
        private TextBlock textBlockViewName;
        private NoHoverButton buttonTest1;
        private NoHoverButton buttonTest2;
        private NoHoverButton buttonTest3;
        private NoHoverButton buttonTest4;
        private NoHoverButton buttonTest5;
        private NoHoverButton buttonTest6;
        private NoHoverButton buttonTest7;
        private NoHoverButton buttonTest8;
        /// <summary>
        /// Supplies the Bildschirm that raises key events and the Record whose "Kuerzel" is shown
        /// at the bottom right.
        /// </summary>
        private AbstractElementbereich view;
        private Rectangle statusGreen;
        private Rectangle statusWhite;
        private Rectangle statusRed;
        private Rectangle statusYellow;
        private Rectangle statusBlue;
        /// <summary>
        /// Flipped on every Blinker tick; when true the status rectangles are 40 high, otherwise
        /// 20.
        /// </summary>
        private bool High;

        /// <summary>
        /// Creates a bold white-on-black block and places it at an absolute canvas position, so it
        /// only works once the constructor has assigned canvas.
        /// </summary>
        private TextBlock GetNewTextBlock(int x, int y, string text = "") {
            var t = new TextBlock {
                Text = text,
                Foreground = Brushes.White,
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                FontFamily = App.FontFamily,
                Background = Brushes.Black
            };

            canvas.Children.Add(t);
            Canvas.SetLeft(t, x);
            Canvas.SetTop(t, y);

            return t;
        }

        public Eingabebereich(AbstractElementbereich view) {
            this.view = view;
            // PreviewKeyDown tunnels before the bubbling KeyDown, so setting Handled here keeps
            // accepted keys away from the controls below.
            this.view.Bildschirm.PreviewKeyDown += new KeyEventHandler(HandleTastendruck);
            canvas = new Canvas();

            // Layout grid: labels go at x 200 and values at x 250, and rows start at y 122 in
            // steps of 18, which puts ZW at 122, EIN at 140, and VQ and ST at 158.
            int xOff = 200;
            int xValue = 250;
            int yValue = 122;
            int yOff = 18;

            sammelmelderAllgemein = new Sammelmelder(SettingsStore.GetStringValue(ESTWModule.GetInstance().Settings_Kurzbezeichnung, ""), Dialogmonitor.GetInstance().MelderValues["Allgemein"]);
            canvas.Children.Add(sammelmelderAllgemein);
            Canvas.SetLeft(sammelmelderAllgemein, 175);
            Canvas.SetTop(sammelmelderAllgemein, 45);


            // First row

            buttonVerarbeiten = new NoHoverButton {
                Content = "Verarbeiten"
            };
            buttonVerarbeiten.Click += VerarbeitenClicked;
            canvas.Children.Add(buttonVerarbeiten);
            Canvas.SetLeft(buttonVerarbeiten, 5);
            Canvas.SetTop(buttonVerarbeiten, 0);

            buttonKF1 = new NoHoverButton {
                Disabled = true,
                Content = "KF1"
            };
            buttonKF1.Click += KF1;
            canvas.Children.Add(buttonKF1);
            Canvas.SetLeft(buttonKF1, 165);
            Canvas.SetTop(buttonKF1, 0);

            // Second row
            buttonKF2 = new NoHoverButton {
                Disabled = true,
                Content = "KF2"
            };
            buttonKF2.Click += KF2;
            canvas.Children.Add(buttonKF2);
            Canvas.SetLeft(buttonKF2, 5);
            Canvas.SetTop(buttonKF2, 35);

            buttonQuittieren = new NoHoverButton {
                Disabled = true,
                Content = "Quittieren"
            };
            canvas.Children.Add(buttonQuittieren);
            Canvas.SetLeft(buttonQuittieren, 325);
            Canvas.SetTop(buttonQuittieren, 0);

            // Right-hand anchor for the first row; Rücknehmen sits 160 to its left, at x 704.
            var xAbbrechen = 864;

            buttonRücknehmen = new NoHoverButton {
                Disabled = true,
                Content = "Rücknehmen"
            };
            canvas.Children.Add(buttonRücknehmen);
            Canvas.SetLeft(buttonRücknehmen, xAbbrechen - 130 - 30);
            Canvas.SetTop(buttonRücknehmen, 0);
            buttonAbbrechen = new NoHoverButton {
                Content = "Abbrechen"
            };
            buttonAbbrechen.Click += Abbrechen;
            canvas.Children.Add(buttonAbbrechen);
            Canvas.SetLeft(buttonAbbrechen, xAbbrechen);
            Canvas.SetTop(buttonAbbrechen, 0);

            labelZW = GetNewTextBlock(xOff, yValue, "ZW:");
            feldZW = GetNewTextBlock(xValue, yValue, "ZW?");
            // Each value field displays the EingabebereichValues property named in GetBinding,
            // while the labels keep their fixed text.
            feldZW.SetBinding(TextBlock.TextProperty, EingabebereichValues.GetInstance().GetBinding("Zählwerk"));
            yValue += yOff;
            labelEingabe = GetNewTextBlock(xOff, yValue, "EIN:");
            feldEinagbe = GetNewTextBlock(xValue, yValue, "EIN?");
            feldEinagbe.SetBinding(TextBlock.TextProperty, EingabebereichValues.GetInstance().GetBinding("Eingabezeile"));

            yValue += yOff;
            labelVQ = GetNewTextBlock(xOff, yValue, "VQ:");
            feldVQ = GetNewTextBlock(xValue, yValue, "VQ?");
            feldVQ.SetBinding(TextBlock.TextProperty, EingabebereichValues.GetInstance().GetBinding("VerarbeitungsQuittung"));
            // ST shares the VQ row but is pushed right, with its label at x 750 and its value at x
            // 780.
            labelST = GetNewTextBlock(xOff + 550, yValue, "ST:");
            feldST = GetNewTextBlock(xOff + 580, yValue, "ST?");
            feldST.SetBinding(TextBlock.TextProperty, EingabebereichValues.GetInstance().GetBinding("Störbereich"));

            // Bottom row at y 175: operator name at x 5, long location name at x 450 and the
            // view's Kuerzel at x 780. Missing settings fall back to an empty string.
            textBlockBetreiberName = GetNewTextBlock(
                5,
                175,
                SettingsStore.GetStringValue(ESTWModule.GetInstance().Settings_Betreiber, "")
            );

            textBlockStandortLang = GetNewTextBlock(
                xOff + 250,
                175,
                SettingsStore.GetStringValue(ESTWModule.GetInstance().Settings_Langebezeichnung, "")
            );

            textBlockViewName = GetNewTextBlock(
                xOff + 580,
                175,
                this.view.Record.GetTextValue("Kuerzel", "")
            );

            

            textBlockStandortKuerzel = GetNewTextBlock(
                90,
                145,
                SettingsStore.GetStringValue(ESTWModule.GetInstance().Settings_Kurzbezeichnung, "")
            );

            initDevButtons();

            // Registers SichereAnzeigeCallback with the Blinker, so the strip starts blinking once
            // construction is done.
            CreateSichereAnzeige();
        }

        /// <summary>
        /// Places a 10 by 20 rectangle at x = count * 10 and y 130. Counts 1 to 5 give x 10 to 50,
        /// a gapless strip. The top stays fixed, so a height change makes the bar grow downward.
        /// </summary>
        private Rectangle CreateFarbStatus(SolidColorBrush color, int count) {
            var rect = new Rectangle {
                Fill = color,
                Width = 10,
                Height = 20
            };
            canvas.Children.Add(rect);
            Canvas.SetLeft(rect, count * 10);
            Canvas.SetTop(rect, 130);
            return rect;
        }

        /// <summary>
        /// Runs on each Blinker tick and resizes all five rectangles together, switching between 20
        /// and 40.
        /// </summary>
        private void SichereAnzeigeCallback() {
            High = !High;
            statusGreen.Height = High ? 40 : 20;
            statusWhite.Height = High ? 40 : 20;
            statusRed.Height = High ? 40 : 20;
            statusYellow.Height = High ? 40 : 20;
            statusBlue.Height = High ? 40 : 20;
        }

        /// <summary>
        /// Draws a fine grid. Eight horizontal lines run at y 100, 103 … 121 from x 10 to 60.
        /// Eighteen vertical lines run at x 10, 13 … 61 from y 99 to 121. Aliased edge mode keeps
        /// the one-pixel lines sharp instead of anti-aliased.
        /// </summary>
        private void SichereAnzeigeGrid() {
            for(int i = 0 ; i <= 7 ; i++) {
                var l = new Line {
                    X1 = 10,
                    Y1 = 100 + i * 3,
                    X2 = 60,
                    Y2 = 100 + i * 3,
                    Stroke = Brushes.White,
                    StrokeThickness = 1
                };
                RenderOptions.SetEdgeMode(l, EdgeMode.Aliased);
                canvas.Children.Add(l);
            }

            for(int i = 0 ; i <= 17 ; i++) {
                var l = new Line {
                    X1 = 10 + i * 3,
                    Y1 = 99,
                    X2 = 10 + i * 3,
                    Y2 = 121,
                    Stroke = Brushes.White,
                    StrokeThickness = 1
                };
                RenderOptions.SetEdgeMode(l, EdgeMode.Aliased);
                canvas.Children.Add(l);
            }
        }

        /// <summary>
        /// The grid is added to the canvas before the rectangles, so the rectangles come later in
        /// the child order.
        /// </summary>
        private void CreateSichereAnzeige() {
            SichereAnzeigeGrid();

            statusGreen = CreateFarbStatus(Brushes.Green, 1);
            statusWhite = CreateFarbStatus(Brushes.White, 2);
            statusRed = CreateFarbStatus(Brushes.Red, 3);
            statusYellow = CreateFarbStatus(Brushes.Yellow, 4);
            statusBlue = CreateFarbStatus(Brushes.Blue, 5);

            Blinker.GetInstance().RegisterCallback(SichereAnzeigeCallback);
        }


        public Canvas GetCanvas() {
            return canvas;
        }

        /// <summary>
        /// The one processing path shared by the button, the Enter key and the development buttons.
        /// </summary>
        private void Verarbeiten() {
            EingabebereichValues.GetInstance().Verarbeiten();
        }

        private void VerarbeitenClicked(object sender, RoutedEventArgs e) {
            Verarbeiten();
        }

        private void Abbrechen(object sender, RoutedEventArgs e) {
            EingabebereichValues.GetInstance().Abbrechen();
        }

        private void KF1(object sender, RoutedEventArgs e) {

        }

        private void KF2(object sender, RoutedEventArgs e) {

        }

        /// <summary>
        /// Enter processes the current input line. Any other key is turned into a character and
        /// appended only if it passes the filter. Example: Key.A becomes "A" and Key.D5 becomes
        /// "5". NumPad5 maps to '\0' and is ignored. Modifier keys are not looked at, so Shift+D5
        /// still gives '5'.
        /// </summary>
        private void HandleTastendruck(object sender, KeyEventArgs e) {
            if(e.Key == Key.Enter) {
                Verarbeiten();
                e.Handled = true;
            } else {
                var k = e.Key.ToString();

                var keyChar = '\0';
                // Keys whose enum name is one character long, such as Key.A giving "A", are used
                // directly, which makes letters arrive as capitals.
                if(k.Length == 1) {
                    keyChar = k[0];
                } else {
                    keyChar = KeyToChar(e.Key);
                }
                // Keys mapped to '\0' fail this test and stay unhandled, so they continue to other
                // handlers.
                if(char.IsLetterOrDigit(keyChar) || keyChar == '.' || keyChar == ',' || keyChar == '-') {
                    EingabebereichValues.GetInstance().AppendEingabeZeile(keyChar.ToString());
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Covers the top-row digit keys and the period, comma and minus keys; every other key
        /// yields '\0'.
        /// </summary>
        private char KeyToChar(Key key) {
            switch(key) {
                case Key.D0: return '0';
                case Key.D1: return '1';
                case Key.D2: return '2';
                case Key.D3: return '3';
                case Key.D4: return '4';
                case Key.D5: return '5';
                case Key.D6: return '6';
                case Key.D7: return '7';
                case Key.D8: return '8';
                case Key.D9: return '9';
                case Key.OemPeriod: return '.';
                case Key.OemComma: return ',';
                case Key.OemMinus: return '-';
            }
            return '\0';
        }

        /// <summary>
        /// Adds three 80-wide buttons in a row at y 80, at x 160, 240 and 320.
        /// </summary>
        private void initDevButtons() {
            buttonTest1 = new NoHoverButton {
                Content = "Save"
            };
            buttonTest1.Width = 80;
            // Save first persists the field element states, then processes whatever the input line
            // holds at that moment.
            buttonTest1.Click += (object sender, RoutedEventArgs e) => {
                FeldElementeManager.GetInstance().PersistZustaende();
                Verarbeiten();
            };
            canvas.Children.Add(buttonTest1);
            Canvas.SetLeft(buttonTest1, 160);
            Canvas.SetTop(buttonTest1, 80);

            buttonTest2 = new NoHoverButton {
                Content = "Reset"
            };
            buttonTest2.Width = 80;
            buttonTest2.Click += (object sender, RoutedEventArgs e) => {

                // Reset sends RESET#0 and then LOADSTATE#0, processing each one before the next is
                // appended, so the reload follows the reset.
                EingabebereichValues.GetInstance().AppendEingabeZeile($"RESET#0", true);
                Verarbeiten();
                EingabebereichValues.GetInstance().AppendEingabeZeile($"LOADSTATE#0", true);
                Verarbeiten();
            };
            canvas.Children.Add(buttonTest2);
            Canvas.SetLeft(buttonTest2, 160 + 80);
            Canvas.SetTop(buttonTest2, 80);

            buttonTest3 = new NoHoverButton {
                Content = "Laden"
            };
            buttonTest3.Width = 80;
            buttonTest3.Click += (object sender, RoutedEventArgs e) => {
                EingabebereichValues.GetInstance().AppendEingabeZeile($"LOADSTATE#0", true);
                Verarbeiten();
            };
            canvas.Children.Add(buttonTest3);
            Canvas.SetLeft(buttonTest3, 160 + 160);
            Canvas.SetTop(buttonTest3, 80);
        }


        /// <summary>
        /// Each of these handlers puts a fixed command into the input line and processes it
        /// straight away.
        /// </summary>
        private void TestZugnummerUmnummern(object sender, RoutedEventArgs e) {
            EingabebereichValues.GetInstance().AppendEingabeZeile($"ZN 12345,23456 ZNU", true);
            Verarbeiten();
        }

        private void TestZugnummerLoeschen(object sender, RoutedEventArgs e) {
            EingabebereichValues.GetInstance().AppendEingabeZeile($"ZN 23456 ZNL", true);
            Verarbeiten();
        }

        private void TestFahrstrasse1(object sender, RoutedEventArgs e) {
            EingabebereichValues.GetInstance().AppendEingabeZeile($"10F2.10F4", true);
            Verarbeiten();
        }
        private void TestFahrstrasse2(object sender, RoutedEventArgs e) {
            EingabebereichValues.GetInstance().AppendEingabeZeile($"10F4.10C123", true);
            Verarbeiten();
        }
    }
}
