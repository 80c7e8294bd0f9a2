/*
 * Singleton holding the Monitor records of all connected screens, plus one Bildschirm window for
 * each record not marked First, keyed by record Id. The records load asynchronously during
 * construction, and callers wait on MonitoreGeladen before using them. The usual order is to place
 * windows, then create the Bildschirme, then fill their views and show pictures on them. State
 * messages reach every Bildschirm through BroadcastToViews.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using ESTW.Tool;
using Shared.Database;

namespace ESTW.Bedienplatz
{
    public class MonitorManager
    {
        private static MonitorManager _instance;
        /// <summary>
        /// Filled by InitMonitore in Screen.AllScreens order, so records of screens that are not
        /// connected are never loaded.
        /// </summary>
        private List<Record> Monitore = new();
        /// <summary>
        /// Bildschirm windows keyed by Monitor record Id; the First monitor never gets an entry.
        /// </summary>
        private Dictionary<string, Bildschirm> bildschirme = new();
        private readonly TaskCompletionSource<bool> _monitoreGeladen = new();

        private MonitorManager() {
            InitMonitore();
        }


        public static MonitorManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new MonitorManager();
            }
            return _instance;
        }

        /// <summary>
        /// Drops the first four characters of the device name, so \\.\DISPLAY1 becomes DISPLAY1,
        /// the parent key used to load Monitor records.
        /// </summary>
        public static string getParentName(Screen screen)
        {
            return screen.DeviceName.Substring(4);
        }

        public List<Record> GetMonitore()
        {
            return Monitore;
        }

        /// <summary>
        /// Completes once InitMonitore has loaded the Monitor records.
        /// </summary>
        public Task MonitoreGeladen => _monitoreGeladen.Task;

        /// <summary>
        /// async void: the constructor cannot wait for it, so callers that read Monitore right after
        /// GetInstance wait for MonitoreGeladen first.
        /// </summary>
        public async void InitMonitore()
        {
            // Screens are queried one after another, each load awaited before the next starts.
            foreach (var screen in Screen.AllScreens)
            {
                foreach (var monitor in (await Database.LoadRecordsForParent("Monitor", getParentName(screen))).Values)
                {
                    Monitore.Add(monitor);
                }
            }
            _monitoreGeladen.TrySetResult(true);
        }


        /// <summary>
        /// Uses the first record with First set; if there is none, the window is neither placed nor
        /// shown here.
        /// </summary>
        public void PlaceOnFirstMonitor(Window window)
        {
            foreach (var record in Monitore)
            {
                if (record.GetBoolValue("First", false))
                {
                    PlaceOnMonitor(window, record);
                    return;
                }
            }
        }

        /// <summary>
        /// Compares the record's Display text with the full device name, ignoring case, not with
        /// the shortened parent name.
        /// </summary>
        private Screen? FromRecord(Record record)
        {
            return Screen.AllScreens.FirstOrDefault(
                s => s.DeviceName.Equals(record.GetTextValue("Display", ""), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Sets Left to the screen's left edge plus PositionX and Top to the screen's top edge,
        /// sizes the window from Width and Height (0 when missing), then shows it. Example: a
        /// screen with Left 1920 and PositionX 300 gives Left 2220. An unknown Display is logged
        /// and the window stays hidden.
        /// </summary>
        public void PlaceOnMonitor(Window window, Record record)
        {
            Debug.WriteLine("Place " + window.GetType().Name + " on " + record.GetTextValue("Name", ""), "MonitorManager");
            var monitor = FromRecord(record);
            if (monitor == null)
            {
                Debug.WriteLine("Display " + record.GetTextValue("Display", "")  + " nicht gefunden!", "MonitorManager");
                return;
            }

            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = monitor.Bounds .Left + record.GetNumberValue("PositionX", 0);
            window.Top = monitor.Bounds .Top;
            window.Width = record.GetNumberValue("Width", 0);
            window.Height = record.GetNumberValue("Height", 0);

            window.Show();
        }

        /// <summary>
        /// Creates and places one Bildschirm per non-First record and attaches the callback to its
        /// ViewChanged event.
        /// </summary>
        public void ErstelleBildschirme(EventHandler? onViewChangeCallback = null)
        {
            // already created
            if (bildschirme.Count > 0)
            {
                return;
            }

            foreach (var record in Monitore)
            {
                if (record.GetBoolValue("First", false))
                {
                    continue;
                }
                Debug.WriteLine("Create " + record.GetTextValue("Name", ""), "MonitorManager.ErstelleBildschirme");
                bildschirme[record.Id] = new Bildschirm(record);

                if (onViewChangeCallback != null)
                {
                    bildschirme[record.Id].ViewChanged += onViewChangeCallback;
                }

                PlaceOnMonitor(bildschirme[record.Id], record);
            }
        }

        /// <summary>
        /// Only reaches Bildschirme that already exist, so it has no effect before
        /// ErstelleBildschirme.
        /// </summary>
        public void InitViews(string lupenTyp)
        {
            foreach (var bildschirm in bildschirme.Values)
            {
                bildschirm.CreateViews(lupenTyp);
            }
        }

        /// <summary>
        /// Looks the monitor up by record Id; a First or unknown monitor is only logged.
        /// </summary>
        public void ShowOnBildSchirm(Record monitor, Record bild)
        {
            if (!bildschirme.ContainsKey(monitor.Id))
            {
                Debug.WriteLine("Monitor " + monitor.Id + " not found!", "MonitorManager.ShowOnBildSchirm");
                return;
            }
            Debug.WriteLine("Monitor " + monitor.Id + " Id " + bild.Id, "MonitorManager.ShowOnBildSchirm");
            bildschirme[monitor.Id].ShowOnBildSchirm(bild);
        }

        /// <summary>
        /// Calls action once per Bildschirm, with each one passed as its ILocalMessageHandler; with
        /// no Bildschirme nothing happens.
        /// </summary>
        public void BroadcastToViews(Action<ILocalMessageHandler> action)
        {
            foreach (var bildschirm in bildschirme.Values)
            {
                action(bildschirm);
            }
        }
    }
}
