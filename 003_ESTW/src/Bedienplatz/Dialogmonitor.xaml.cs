/*
 * Main control window of the Bedienplatz. It is a single instance placed on the Monitor record
 * marked First, and it builds per-monitor menus from the Monitor, Bereich and Lupe records. It
 * then has MonitorManager create one Bildschirm window per other monitor and aufrüstet the
 * station. Aufruesten prepares views and melder values and connects a Client to a local server.
 * Each received command line goes through HandleMessage, which either broadcasts a state change to
 * every Bildschirm or writes into shared state such as MelderValues or EingabebereichValues. Menu
 * check marks follow the Bildschirme through their ViewChanged events, so monitor records must be
 * loaded before placement and menus must exist before the screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ESTW.Bedienplatz.Dialog.Bereiche;
using ESTW.Bedienplatz.Dialog.BerÜs;
using ESTW.Bedienplatz.Dialog.Lupen;
using ESTW.Bedienplatz.Dialog.MonitorUebersicht;
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Bedienplatz.View;
using ESTW.Bedienplatz.View.Eingabebereich;
using ESTW.Tool;
using Serilog;
using Shared.Database;

namespace ESTW.Bedienplatz
{
    /// <summary>
    /// Interaction logic for Dialogmonitor.xaml
    /// </summary>
    public partial class Dialogmonitor : Window
    {
        /// <summary>
        /// Created by InitClient during Aufruesten; until then GetClient returns the null-forgiven
        /// default.
        /// </summary>
        private Client Client = null!;
        /// <summary>
        /// Set as the last step of Aufruesten and read by OnClosing to refuse closing.
        /// </summary>
        private bool _aufgeruestet = false;
        /// <summary>
        /// Cleared by OnClosing when the window closes before Aufruesten, so GetInstance then
        /// builds a new window.
        /// </summary>
        private static Dialogmonitor _instance;
        /// <summary>
        /// One submenu per monitor, each tagged with its Monitor record and holding checkable items
        /// tagged with Bereich records; UpdateMonitorMenuSelection walks these tags.
        /// </summary>
        private List<MenuItem> MenüBerÜs;
        /// <summary>
        /// Same shape as MenüBerÜs, with the inner items tagged with Lupe records.
        /// </summary>
        private List<MenuItem> MenüLupen;

        /// <summary>
        /// Private, so instances come only from GetInstance; Closing is wired here so OnClosing
        /// also covers a window closed before it finished loading.
        /// </summary>
        private Dialogmonitor()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Closing += OnClosing;
        }

        private async void OnLoaded(object sender, EventArgs e)
        {
            // InitMonitore runs as async void from the MonitorManager constructor, so the Monitor
            // list can still be incomplete until this task completes.
            await MonitorManager.GetInstance().MonitoreGeladen;
            // Places and shows this window only if a record has First set and its Display matches
            // a connected screen.
            MonitorManager.GetInstance().PlaceOnFirstMonitor(this);

            // Deferred at Render priority so the window is placed and laid out before menus and
            // screens are built.
            Dispatcher.InvokeAsync(async () =>
            {
                InvalidateVisual();
                UpdateLayout();

                // UpdateMonitorSelection reads MenüBerÜs and MenüLupen, so they are built before
                // the screens that raise ViewChanged.
                await InitMonitorMenüs();

                // ErstelleBildschirme returns at once when Bildschirme already exist, so
                // UpdateMonitorSelection is attached to ViewChanged only on its first run.
                MonitorManager.GetInstance().ErstelleBildschirme(UpdateMonitorSelection);
                // Without Monitor records there is nothing to show the Lupen on: the station stays
                // abgerüstet, so the Monitorübersicht can create them (read at the next start).
                if (MonitorManager.GetInstance().GetMonitore().Count > 0)
                {
                    await Aufruesten();
                }
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        private async void OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // Once Aufruesten has set _aufgeruestet, every close request is cancelled. A closed
            // window cannot be shown again, so the next GetInstance makes a new one.
            if (_aufgeruestet)
            {
                e.Cancel = true;
            }
            else
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Lazily creates the window on the first call but does not show it; OnLoaded runs once a
        /// caller shows it.
        /// </summary>
        public static Dialogmonitor GetInstance()
        {
           if (_instance == null)
            {
                _instance = new Dialogmonitor();
            }
            return _instance;
        }

        /// <summary>
        /// Keyed by group name; only the "Allgemein" entry is created (in Aufruesten), and MELDER
        /// messages write into it.
        /// </summary>
        public Dictionary<string, ESTW.Bedienplatz.View.Eingabebereich.SammelmelderValues> MelderValues = new(); 

        /// <summary>
        /// Both builders clear their base item first, so calling this again replaces the four
        /// monitor menus instead of appending to them.
        /// </summary>
        public async Task InitMonitorMenüs()
        {
            var monitore = MonitorManager.GetInstance().GetMonitore();

            var bereiche = (await Shared.Database.Database.LoadRecords("Bereich")).Values.ToList();
            var lupen = (await Shared.Database.Database.LoadRecords("Lupe")).Values.ToList();
            
            // The returned submenu lists are kept so UpdateMonitorSelection can find entries by
            // their monitor and record tags.
            MenüBerÜs = BuildMonitorSubMenü(miBereichsuebersicht, monitore, bereiche, OpenBerÜ);
            MenüLupen = BuildMonitorSubMenü(miLupe, monitore, lupen, OpenLupe);

            BuildMonitorMenü(miTestbild, monitore, false, OpenTestbild);
            BuildMonitorMenü(miKommunikationsanzeige, monitore, true, Openkommunikationsanzeige);
        }
        /// <summary>
        /// Adds one item per monitor under baseItem; clicking an item passes that monitor's record
        /// to callback.
        /// </summary>
        private List<MenuItem> BuildMonitorMenü(
            MenuItem baseItem,
            List<Record> monitore,
            bool isCheckable,
            Action<Record> callback)
        {
            baseItem.Items.Clear();
            baseItem.IsEnabled = true;

            baseItem.ItemContainerStyle = (Style)Application.Current.TryFindResource("MenuItemStyle.ParentWithCheckBindings");

            List<MenuItem> items = [];
            foreach (var monitor in monitore)
            {
                var submenu = new MenuItem
                {
                    Header = monitor.GetTextValue("Name", ""),
                    FontFamily = App.FontFamily,
                    IsEnabled = true,
                    IsCheckable = isCheckable
                };

                submenu.Click += (sender, args) => callback(monitor);

                baseItem.Items.Add(submenu);
            }

            return items;
        }
        /// <summary>
        /// Builds a two-level menu with one submenu per monitor, each holding one checkable item
        /// per entry record; a click hands the clicked MenuItem, the monitor and the entry to
        /// callback.
        /// </summary>
        private List<MenuItem> BuildMonitorSubMenü(
            MenuItem baseItem,
            List<Record> monitore,
            List<Record> eintraege,
            Action<object, Record, Record> callback)
        {
            baseItem.Items.Clear();
            baseItem.IsEnabled = true;

            List<MenuItem> items = [];
            foreach (var monitor in monitore)
            {
                // The First monitor carries this dialog and gets no Bildschirm, so its submenu is
                // disabled.
                var submenu = new MenuItem
                {
                    Tag = monitor,
                    Header = monitor.GetTextValue("Name", ""),
                    FontFamily = App.FontFamily,
                    IsEnabled = !monitor.GetBoolValue("First", false)
                };

                submenu.ItemContainerStyle = (Style)Application.Current.TryFindResource("MenuItemStyle.ParentWithCheckBindings");

                foreach (var eintrag in eintraege)
                {
                    // Entries without a Name are labelled with their Id.
                    var submenuItem = new MenuItem
                    {
                        Tag = eintrag,
                        Header = eintrag.GetTextValue("Name", eintrag.Id),
                        FontFamily = App.FontFamily,
                        IsCheckable = true,
                    };

                    // A checkable item toggles its own IsChecked on click;
                    // UpdateMonitorMenuSelection resets the marks whenever a ViewChanged event
                    // arrives.
                    submenuItem.Click += (sender, args) => callback(sender, monitor, eintrag);

                    submenu.Items.Add(submenuItem);
                }
                items.Add(submenu);

                baseItem.Items.Add(submenu);
            }

            return items;
        }

        private void OpenTestbild(Record monitor)
        {
            Debug.WriteLine("OpenTestbild", "Dialogmonitor.OpenTestbild");
        }

        private void Openkommunikationsanzeige(Record monitor)
        {
            Debug.WriteLine("Openkommunikationsanzeige", "Dialogmonitor.Openkommunikationsanzeige");
        }

        /// <summary>
        /// Finds the submenu whose tagged monitor has the same Id, checks the entry whose Id equals
        /// view.Id and unchecks all others, leaving other monitors untouched. Example: monitor M2
        /// switching to Lupe2 checks Lupe2 under M2 only. If no entry matches, every entry of that
        /// monitor ends up unchecked.
        /// </summary>
        private void UpdateMonitorMenuSelection(Record monitor, Record view, List<MenuItem> menü)
        {
            foreach (var monitorItem in menü)
            {
                var currentMonitor = (Record)monitorItem.Tag;
                if (currentMonitor.Id != monitor.Id)
                {
                    continue;
                }

                foreach (MenuItem lupeItem in monitorItem.Items)
                {
                    var lupe = (Record)lupeItem.Tag;
                    lupeItem.IsChecked = lupe.Id == view.Id;
                }
                return;
            }
        }

        /// <summary>
        /// Raised by each Bildschirm's ViewChanged, and the cast expects ViewChangedEventArgs. Both
        /// menus are updated because the view may be a Bereich or a Lupe.
        /// </summary>
        private void UpdateMonitorSelection(object sender, EventArgs e)
        {
            var args = (ViewChangedEventArgs)e;
            
            UpdateMonitorMenuSelection(args.Monitor, args.View, MenüBerÜs);
            UpdateMonitorMenuSelection(args.Monitor, args.View, MenüLupen);
        }

        private void OpenBerÜ(object sender, Record monitor, Record bild)
        {
            Debug.WriteLine("OpenBerÜ", "Dialogmonitor.OpenBerÜ");
        }

        private void OpenLupe(object sender, Record monitor, Record bild)
        {
            Debug.WriteLine("OpenLupe", "Dialogmonitor.OpenLupe");
            // MonitorManager logs and ignores a monitor that has no Bildschirm.
            MonitorManager.GetInstance().ShowOnBildSchirm(monitor, bild);
        }
        /// <summary>
        /// Steps run in order: views are created, the client is connected, Lupe1 is shown, and the
        /// initial LOADSTATE#0 input is processed.
        /// </summary>
        private async Task Aufruesten()
        {
            Debug.WriteLine("Starte Aufrüstung des Arbeitsplatzes", "Dialogmonitor");
            // Stays disabled while aufgerüstet; Abruesten enables it again.
            miMonitorUebersicht.IsEnabled = false;

            // Created before InitClient connects, so MELDER messages arriving afterwards find the
            // Allgemein entry.
            MelderValues["Allgemein"] = new ESTW.Bedienplatz.View.Eingabebereich.SammelmelderValues();
            
            // Each Bildschirm creates its views from this type's full name, before the first
            // ShowOnBildSchirm below.
            MonitorManager.GetInstance().InitViews(typeof(ESTW.Bedienplatz.View.Lupe.BedienplatzLokal).FullName);
            miInstandhaltung.Visibility = Visibility.Visible;
            
            await InitClient();
           
            // Shows Lupe1 on the first monitor in the list. If that record is the First monitor,
            // ShowOnBildSchirm finds no Bildschirm and only logs.
            MonitorManager.GetInstance().ShowOnBildSchirm(MonitorManager.GetInstance().GetMonitore()[0], (await Database.LoadRecord("Lupe", "Lupe1")));
            
            // Runs after InitClient, so the LOADSTATE#0 input line is processed with the client
            // already set up.
            EingabebereichValues.GetInstance().AppendEingabeZeile("LOADSTATE#0", true);
            EingabebereichValues.GetInstance().Verarbeiten();
            // From here on, OnClosing cancels every close request.
            _aufgeruestet = true;
        }


        public Client GetClient()
        {
            return Client;
        }
        /// <summary>
        /// Creates a new Client, hooks its log and message events to the UI thread, then connects
        /// and sends the greeting.
        /// </summary>
        private async Task InitClient()
        {
            Client = new Client();

            // Remote-Log in Dialogmonitor-Konsole pipen
            Client.Log += (msg) =>
            {
                // Invoke blocks the client's calling thread until the line has been written on the
                // UI thread.
                Dispatcher.Invoke(() => Debug.WriteLine("[Client] " + msg));
            };

            // Eingehende Nachrichten empfangen
            Client.MessageIn += (message) =>
            {
                // Commands are handled on the UI thread because HandleMessage updates windows and
                // views; InvokeAsync returns without waiting.
                Dispatcher.InvokeAsync(() =>
                {
                    // One message can carry several newline-separated commands, and empty pieces,
                    // such as after a trailing newline, are skipped. Example: "ZN G1 4711\nWU W2
                    // 1\n" yields two commands.
                    var commands = message.Split('\n');
                    foreach (var update in commands)
                    {
                        if (update == "")
                        {
                            continue;
                        }
                        HandleMessage(update);
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            };


            // Client verbinden
            try
            {
                Debug.WriteLine("Starte verbindung zum Server: ", "Dialogmonitor");
                // A failed connect or send is only logged, and Aufruesten continues without a
                // connection.
                await Client.ConnectAsync("127.0.0.1", 5000);
                await Client.SendAsync("BPHELO#001");
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Fehler beim Verbinden: " + ex.Message, "Dialogmonitor");
            }
        }
        /// <summary>
        /// Only re-enables the Monitorübersicht menu; _aufgeruestet stays set.
        /// </summary>
        public void Abruesten()
        {
            miMonitorUebersicht.IsEnabled = true;
        }
        /// <summary>
        /// Reads part index as an integer, trimming surrounding spaces first. A missing or blank
        /// part gives 0, and any other text goes through int.Parse, which throws FormatException
        /// when it is not a number. Example: ["STATUS","G1","3"] with index 3 gives 0.
        /// </summary>
        private int parseInt(string[] teile, int index)
        {
            string wert = (teile.ElementAtOrDefault(index) ?? "").Trim();

            if (wert == "") return 0;

            return int.Parse(wert);
        }


        /// <summary>
        /// A command is space-separated words: command name, element name, then values. Example:
        /// "SIGBILD S1 2 0" calls SetSignalBild("S1", (SignalStatus)2, (SignalStatus)0) on every
        /// Bildschirm. Unlisted command names are only logged.
        /// </summary>
        private void HandleMessage(string message)
        {
            // Split on single spaces, so a double space creates an empty part, which parseInt
            // reads as 0.
            var teile = message.Split(' ');
            Debug.WriteLine($"[HandleMessage] Message: {message} Teile: {teile.Length}");

            switch (teile[0])
            {
                case "STATUS":
                    MonitorManager.GetInstance().BroadcastToViews(handler => handler.SetStatusGleis(teile[1], (GleisStatus)parseInt(teile, 2), parseInt(teile, 3)));
                    break;
                case "MELDER":
                    // The second part names a property of SammelmelderValues, which is set to true
                    // only when the third part is exactly "1" and to false otherwise. Unknown or
                    // read-only property names are ignored.
                    PropertyInfo? field = MelderValues["Allgemein"].GetType().GetProperty(teile.ElementAtOrDefault(1)!);
                    if (field != null && field.CanWrite)
                    {
                        field.SetValue(MelderValues["Allgemein"], teile.ElementAtOrDefault(2) == "1");
                    }
                    break;
                case "BÜSTATUS":
                    MonitorManager.GetInstance().BroadcastToViews(handler => handler.SetBüStatus(teile[1], (BÜStatus)parseInt(teile, 2)));
                    break;
                case "GESPERRT":
                    // A missing third part is passed on as an empty string.
                    MonitorManager.GetInstance().BroadcastToViews(handler => handler.SetGleisGesperrt(teile[1], (teile.ElementAtOrDefault(2) ?? "")));
                    break;
                case "ZN":
                    MonitorManager.GetInstance().BroadcastToViews(handler => handler.SetZugnummer(teile[1], (teile.ElementAtOrDefault(2) ?? "")));
                    break;
                case "WU":
                    // Only the exact value "1" means true; any other or missing value means false.
                    MonitorManager.GetInstance().BroadcastToViews(handler => handler.SetUmgestellt(teile[1], (teile.ElementAtOrDefault(2) ?? "") == "1"));
                    break;
                case "SS":
                    MonitorManager.GetInstance().BroadcastToViews(handler => handler.SetSignalGesperrt(teile[1], (teile.ElementAtOrDefault(2) ?? "") == "1"));
                    break;
                case "VQ":
                    // Drops the command and its following space and keeps the rest of the line,
                    // inner spaces included, as the Verarbeitungsquittung.
                    EingabebereichValues.GetInstance().VerarbeitungsQuittung = message.Substring(3);
                    break;
                case "WFS":
                    MonitorManager.GetInstance().BroadcastToViews(handler => handler.SetFlankenschutz(teile[1], (teile.ElementAtOrDefault(2) ?? "") == "1"));
                    break;
                case "WUS":
                    MonitorManager.GetInstance().BroadcastToViews(handler => handler.SetUmstellenGesperrt(teile[1], (teile.ElementAtOrDefault(2) ?? "") == "1"));
                    break;
                case "SIGBILD":
                    MonitorManager.GetInstance().BroadcastToViews(handler => handler.SetSignalBild(teile[1], (SignalStatus)parseInt(teile, 2), (SignalStatus)parseInt(teile, 3)));
                    break;
                default:
                    Debug.WriteLine($"[HandleMessage] Kommando {teile[0]} konnte nicht verstanden werden!");
                    break;
            }
        }

        /// <summary>
        /// Ends the whole application through Shutdown; closing this window directly is cancelled
        /// by OnClosing after Aufruesten.
        /// </summary>
        private void Menü1_Click_Beenden(object sender, RoutedEventArgs e)
        {
            App.Current.Shutdown();
        }
        private void Menü1_Click_MonitorUebersicht(object sender, RoutedEventArgs e)
        {
            ESTW.Bedienplatz.Dialog.MonitorUebersicht.Main.GetInstance(this);
        }
        private void Menü1_Click_Einstellungen(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Einstellungen must be transfered from Betriebswerk!");
        }

        private void Menü1_Click_Lupen(object sender, RoutedEventArgs e)
        {
            ESTW.Bedienplatz.Dialog.Lupen.Main.GetInstance(this).Show();
        }
        private void Menü1_Click_BerÜs(object sender, RoutedEventArgs e)
        {
            ESTW.Bedienplatz.Dialog.BerÜs.Main.GetInstance(this).Show();
        }

        private void Menü1_Click_Bereiche(object sender, RoutedEventArgs e)
        {
            ESTW.Bedienplatz.Dialog.Bereiche.Main.GetInstance(this).Show();
        }
    }
}
