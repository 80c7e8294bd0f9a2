/*
 * Debounces occupancy reports from track sensors, keyed by central unit id and sensor name, and
 * passes each settled state change to registered callbacks through EventHelper.InvokeOnUIThread.
 * Four nested dictionaries share one lock: listeners, pending timers, settled state and last raw
 * report. Each public call first creates any missing entries. The first report for a sensor is
 * accepted at once. A later change settles only after the raw state has held for BelegtDelay or
 * FreiDelay, and each new differing report cancels the pending timer.
 */
namespace Shared.Zentralen
{
    public class SensorenManager
    {
        /// <summary>
        /// Outer key is the central unit's GetId(), inner key the sensor name; the same nesting is
        /// used by the three dictionaries below.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<Action<IZentrale, string, bool>>>> listener = new();
        private static Dictionary<string, Dictionary<string, CancellationTokenSource?>> pendingChanges = new();
        private static Dictionary<string, Dictionary<string, bool?>> sensorStatus = new();
        /// <summary>
        /// Last raw report, used to drop repeated identical reports and, when a timer fires, to
        /// check the report has not changed since.
        /// </summary>
        private static Dictionary<string, Dictionary<string, bool?>> lastRawStatus = new(); 
        private static readonly object lockObject = new();


        /// <summary>
        /// Delays in milliseconds: occupied reports settle after 150 ms, free ones after 2000 ms,
        /// so short gaps in an occupancy do not show as free.
        /// </summary>
        public const int BelegtDelay = 150;
        public const int FreiDelay = 2000;

        private static void InitListener(IZentrale zentrale, string sensor)
        {
            lock (lockObject)
            {
                if (!listener.ContainsKey(zentrale.GetId()))
                {
                    listener[zentrale.GetId()] = new();
                }
                if (!listener[zentrale.GetId()].ContainsKey(sensor))
                {
                    listener[zentrale.GetId()][sensor] = new();
                }
            }
        }

        private static void InitPendingChange(IZentrale zentrale, string sensor)
        {
            lock (lockObject)
            {
                if (!pendingChanges.ContainsKey(zentrale.GetId()))
                {
                    pendingChanges[zentrale.GetId()] = new();
                }
                if (!pendingChanges[zentrale.GetId()].ContainsKey(sensor))
                {
                    pendingChanges[zentrale.GetId()][sensor] = null;
                }
            }
        }

        private static void InitSensorStatus(IZentrale zentrale, string sensor)
        {
            lock (lockObject)
            {
                if (!sensorStatus.ContainsKey(zentrale.GetId()))
                {
                    sensorStatus[zentrale.GetId()] = new();
                }
                if (!sensorStatus[zentrale.GetId()].ContainsKey(sensor))
                {
                    sensorStatus[zentrale.GetId()][sensor] = null;
                }
            }
        }

        private static void InitLastRawStatus(IZentrale zentrale, string sensor)
        {
            lock (lockObject)
            {
                if (!lastRawStatus.ContainsKey(zentrale.GetId()))
                {
                    lastRawStatus[zentrale.GetId()] = new();
                }
                if (!lastRawStatus[zentrale.GetId()].ContainsKey(sensor))
                {
                    lastRawStatus[zentrale.GetId()][sensor] = null;
                }
            }
        }

        /// <summary>
        /// Null means no report has been accepted yet; the entries must already exist or the
        /// indexer throws.
        /// </summary>
        private static bool IsFirstSensorMessage(string zentraleId, string sensor)
        {
            return sensorStatus[zentraleId][sensor] == null;
        }



        public static void AddListener(IZentrale zentrale, string sensor, Action<IZentrale, string, bool> callback)
        {
            InitListener(zentrale, sensor);
            lock (lockObject)
            {
                listener[zentrale.GetId()][sensor].Add(callback);
            }
        }

        /// <summary>
        /// An unknown sensor reads as free (false), and its entries in all four dictionaries are
        /// created.
        /// </summary>
        public static bool GetSensorStatus(IZentrale zentrale, string sensor)
        {
            InitListener(zentrale, sensor);
            InitPendingChange(zentrale, sensor);
            InitSensorStatus(zentrale, sensor);
            InitLastRawStatus(zentrale, sensor);

            string zentraleId = zentrale.GetId();

            lock (lockObject)
            {
                return sensorStatus[zentraleId][sensor] ?? false;
            }
        }

        public static void SensorMeldung(IZentrale zentrale, string sensor, bool belegt)
        {
            InitListener(zentrale, sensor);
            InitPendingChange(zentrale, sensor);
            InitSensorStatus(zentrale, sensor);
            InitLastRawStatus(zentrale, sensor);

            string zentraleId = zentrale.GetId();

            lock (lockObject)
            {
                // A repeat of the last raw value returns at once and leaves any running timer
                // untouched; e.g. true then true ignores the second.
                if (lastRawStatus[zentraleId][sensor] != null && lastRawStatus[zentraleId][sensor] == belegt)
                    return;

                lastRawStatus[zentraleId][sensor] = belegt;

                // A differing report cancels the previous timer, so only the latest change can
                // settle.
                if (pendingChanges[zentraleId][sensor] != null)
                {
                    pendingChanges[zentraleId][sensor].Cancel();
                    pendingChanges[zentraleId][sensor] = null;
                }

                // The first report skips the delay, so startup state is known at once.
                if (IsFirstSensorMessage(zentraleId, sensor))
                {
                    Logger.LogInfo(typeof(SensorenManager),
                                   $"Sensor {sensor}: {(belegt ? "BELEGT" : "FREI")} (init)",
                                   nameof(SensorMeldung));

                    sensorStatus[zentraleId][sensor] = belegt;
                    // Callbacks run on a copy, so listeners added meanwhile do not change the list
                    // being walked.
                    var callbacks = new List<Action<IZentrale, string, bool>>(listener[zentraleId][sensor]);
                    foreach (var callback in callbacks)
                    {
                        EventHelper.InvokeOnUIThread(() =>
                        {
                            callback.Invoke(zentrale, sensor, belegt);
                        });
                    }
                    return;
                }

                var cts = new CancellationTokenSource();
                pendingChanges[zentraleId][sensor] = cts;

                int delay = belegt ? BelegtDelay : FreiDelay;

                _ = Task.Run(async () =>
                {
                    try
                    {
                        await Task.Delay(delay, cts.Token);

                        bool stillPending;
                        bool? currentStatus;
                        List<Action<IZentrale, string, bool>> callbacks;

                        lock (lockObject)
                        {
                            // Rechecked under the lock after the delay, in case a newer report
                            // arrived after the wait ended but before the cancel took effect.
                            stillPending = lastRawStatus[zentraleId][sensor] == belegt;
                            currentStatus = sensorStatus[zentraleId][sensor];
                        }

                        if (!stillPending)
                            return;

                        // No callback when the settled state already matches; e.g. settled
                        // occupied, then free, then occupied within 2000 ms: the second occupied
                        // report settles to the same state, so nothing fires.
                        if (currentStatus != null && currentStatus == belegt)
                            return;

                        Logger.LogInfo(typeof(SensorenManager), $"Sensor {sensor}: {(belegt ? "BELEGT" : "FREI")}", nameof(SensorMeldung));

                        // Status update, listener copy and clearing the pending timer happen under
                        // one lock so SensorMeldung sees them together.
                        lock (lockObject)
                        {
                            sensorStatus[zentraleId][sensor] = belegt;
                            callbacks = new List<Action<IZentrale, string, bool>>(listener[zentraleId][sensor]);
                            pendingChanges[zentraleId][sensor] = null;
                        }

                        // Callbacks are handed on outside the lock here.
                        foreach (var callback in callbacks)
                        {
                            EventHelper.InvokeOnUIThread(() =>
                            {
                                callback.Invoke(zentrale, sensor, belegt);
                            });
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        // Timer wurde abgebrochen
                    }
                });
            }
        }
    }
}
