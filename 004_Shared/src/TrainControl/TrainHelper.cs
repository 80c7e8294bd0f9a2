/*
 * Converts between real km/h, model speeds at a scale and decoder speed steps, using calibration
 * runs stored in a powered vehicle's record. Measured run times per step and direction become mm/s
 * (median of five runs), then km/h, and slip distances come from braking runs; each table is
 * linearly interpolated over steps 1 up to a highest step. Lookup methods pick the step nearest a
 * km/h value, and the acceleration and braking planners build on them to sum time and distance per
 * step. Where no scale is passed, the LaengenMassstab setting of the General section is read,
 * defaulting to 87.
 */
using Shared.TrainControl.RollingStock;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.TrainControl
{
    
    public static class TrainHelper
    {
        /// <summary>
        /// Divides mm by 10 to get cm, divides by cm/s to get seconds, and rounds to whole
        /// milliseconds. Example: 1000 mm at 20 cm/s is 100 cm / 20 = 5 s, so 5000.
        /// </summary>
        public static int BerechneDauerMs(int streckeMm, double geschwindigkeitCmProS)
        {
            //Geschwindigkeit in cm/s
            //Länge in mm
            double sekunden = (streckeMm / 10.0) / geschwindigkeitCmProS;
            
            return (int)Math.Round(sekunden * 1000);
        }

        public static double ModellGeschwindigkeitCmProSekunde(double massstab, double kmh, int percission = 3)
        {
            // Real km/h becomes real mm/s here; dividing by 10 gives cm/s and by massstab the
            // model speed. Example at 100 km/h and scale 87: 27777.8 mm/s, 2777.78 cm/s, then
            // 31.928 cm/s after rounding to three decimals.
            double mms = (kmh *1_000_000)/3600;

            double cmProSekunde = (mms/10)/massstab;
            return Math.Round(cmProSekunde, percission);
        }

        /// <summary>
        /// Returns a model speed in cm/s for a top speed in km/h at the configured scale, not a
        /// distance.
        /// </summary>
        public static double GetStreckeProSekunde(int hoechstgeschwindigkeit)
        {
            return ModellGeschwindigkeitCmProSekunde(Shared.Settings.IniParser.GetInt("LaengenMassstab", 87, "General"), hoechstgeschwindigkeit);
        }        

        public static int BerechneRealeGeschwindigkeitKmh(int streckeMm, int dauerMs, double massstab)
        {
            double streckeM = streckeMm / 1000.0;  //mm nach m
            double dauerS = dauerMs / 1000.0;     // ms nach sekunden
            // The model's m/s is scaled up by massstab and multiplied by 3.6 for km/h; the cast
            // truncates. Example: 575 mm in 2000 ms at 87 gives 0.2875 m/s, 25.01 m/s real, 90.04
            // km/h, so 90.
            double kmh = (streckeM / dauerS) * massstab * 3.6; // km/h
            return (int)kmh;
        }
        /// <summary>
        /// Returns a duration in ms, not a speed: the time the model needs for laenge mm at
        /// hoechstgeschwindigkeit km/h. Example: 100 km/h, 1000 mm and scale 87 give 31.928 cm/s
        /// and 3132 ms.
        /// </summary>
        public static int BerechneModellGeschwindigkeit(int hoechstgeschwindigkeit, int laenge, int? massstab = null)
        {
            double geschwindigkeit = ModellGeschwindigkeitCmProSekunde(massstab ?? Shared.Settings.IniParser.GetInt("LaengenMassstab", 87, "General"), hoechstgeschwindigkeit);
            return BerechneDauerMs(laenge, geschwindigkeit);
        }
        /// <summary>
        /// Returns the measured value when the step has one, otherwise interpolates between
        /// neighbours. The list must be non-empty, every entry must be a key of gemesseneWerte, and
        /// it must be sorted ascending for unterIndex (last entry below) and oberIndex (first entry
        /// above) to be the nearest neighbours. Below the first or above the last measured step the
        /// edge value is held, not extrapolated.
        /// </summary>
        private static int InterpoliereWert(int fahrstufe, List<int> gemesseneFahrstufen, Dictionary<int, int> gemesseneWerte)
        {
            if (gemesseneWerte.ContainsKey(fahrstufe))
                return gemesseneWerte[fahrstufe];

            int unterIndex = -1;
            int oberIndex = -1;

            for (int i = 0; i < gemesseneFahrstufen.Count; i++)
            {
                if (gemesseneFahrstufen[i] < fahrstufe) unterIndex = i;
                if (gemesseneFahrstufen[i] > fahrstufe && oberIndex == -1) oberIndex = i;
            }

            if (unterIndex == -1) return gemesseneWerte[gemesseneFahrstufen[0]];
            if (oberIndex == -1) return gemesseneWerte[gemesseneFahrstufen[gemesseneFahrstufen.Count - 1]];

            int wertUnter = gemesseneWerte[gemesseneFahrstufen[unterIndex]];
            int wertOber = gemesseneWerte[gemesseneFahrstufen[oberIndex]];
            int fahrstufeUnter = gemesseneFahrstufen[unterIndex];
            int fahrstufeOber = gemesseneFahrstufen[oberIndex];

            // Lineare Interpolation
            double faktor = (double)(fahrstufe - fahrstufeUnter) / (fahrstufeOber - fahrstufeUnter);
            // Example: measured steps 10→100 and 20→200; step 14 gives faktor 0.4 and returns 140.
            // The two neighbours lie on opposite sides of the step, so the divisor is never zero.
            return (int)Math.Round(wertUnter + (wertOber - wertUnter) * faktor);
        }

        /// <summary>
        /// Builds a dense table for steps 1 to maxFahrstufe; a maxFahrstufe below 1 yields an empty
        /// dictionary.
        /// </summary>
        private static Dictionary<int, int> InterpoliereFahrstufenWerte(
            List<int> gemesseneFahrstufen,
            Dictionary<int, int> gemesseneWerte,
            int maxFahrstufe)
        {
            var result = new Dictionary<int, int>();

            // Für jede mögliche Fahrstufe von 1 bis maxFahrstufe
            for (int fahrstufe = 1; fahrstufe <= maxFahrstufe; fahrstufe++)
            {
                result[fahrstufe] = InterpoliereWert(fahrstufe, gemesseneFahrstufen, gemesseneWerte);
            }

            return result;
        }

        /// <summary>
        /// Despite the name, the result maps direction to step to km/h, not km/h to step.
        /// </summary>
        public static Dictionary<bool, Dictionary<int, int>> GetKmhToFahrstufe(
            IPoweredRailVehicle vehicle,
            double? massstabTmp = null)
        {
            Dictionary<bool, Dictionary<int, int>> result = new Dictionary<bool, Dictionary<int, int>>
            {
                [true] = new Dictionary<int, int>(),
                [false] = new Dictionary<int, int>()
            };
            var fahrstufeMmProSekunde = GetFahrstufeToMmProSekunde(vehicle);
            if (fahrstufeMmProSekunde.Count == 0)
                return result;

            double massstab = massstabTmp ?? Shared.Settings.IniParser.GetInt("LaengenMassstab", 87, "General");
            var gemesseneFahrstufen = vehicle.GetFahrstufenMessen().ToList();
            // Only the measured steps are converted below, read from the already interpolated mm/s
            // table, and are then interpolated again in km/h.
            int maxFahrstufe = gemesseneFahrstufen.Max();

            // Temporäres Dictionary für gemessene Werte
            var gemesseneWerte = new Dictionary<bool, Dictionary<int, int>>
            {
                [true] = new Dictionary<int, int>(),
                [false] = new Dictionary<int, int>()
            };

            // Erste Konvertierung: mm/s -> km/h (nur für gemessene Fahrstufen)
            foreach (int fahrstufe in gemesseneFahrstufen)
            {
                foreach (bool direction in new[] { true, false })
                {
                    double mmProSekunde = fahrstufeMmProSekunde[direction][fahrstufe];
                    // Model mm/s times massstab/1000 gives real m/s, and times 3.6 gives km/h.
                    // Example: 250 mm/s at scale 87 is 21.75 m/s, 78.3 km/h, stored as 78.
                    double kmh = mmProSekunde * ( massstab / 1000 ) * 3.6;
                    gemesseneWerte[direction][fahrstufe] = (int)Math.Round(kmh);
                }
            }

            // Interpolation für alle Fahrstufen
            var interpolierteWerte = new Dictionary<bool, Dictionary<int, int>>
            {
                [true] = InterpoliereFahrstufenWerte(gemesseneFahrstufen, gemesseneWerte[true], maxFahrstufe),
                [false] = InterpoliereFahrstufenWerte(gemesseneFahrstufen, gemesseneWerte[false], maxFahrstufe)
            };

            // Übernehme alle Fahrstufen in das result
            for (int fahrstufe = 1; fahrstufe <= maxFahrstufe; fahrstufe++)
            {
                result[true][fahrstufe] = interpolierteWerte[true][fahrstufe];
                result[false][fahrstufe] = interpolierteWerte[false][fahrstufe];
            }

            return result;
        }

        /// <summary>
        /// Sorts the caller's list in place. With an even count the two middle values are averaged
        /// by integer division, so [1,2,3,4] gives 2.
        /// </summary>
        private static int GetMedian(List<int> values)
        {
            if (values == null || values.Count == 0)
                throw new ArgumentException("Liste ist leer");

            // Liste sortieren
            values.Sort();

            int middleIndex = values.Count / 2;

            // Bei ungerader Anzahl von Elementen: einfach das mittlere zurückgeben
            if (values.Count % 2 != 0)
            {
                return values[middleIndex];
            }

            // Bei gerader Anzahl: Durchschnitt der zwei mittleren Werte
            return (values[middleIndex - 1] + values[middleIndex]) / 2;
        }      

        /// <summary>
        /// For each measured step and both directions (true is forward), reads the calibration
        /// distance and five repeated run times from the vehicle's record, takes the median time
        /// and turns it into mm/s, then interpolates over steps 1 to the highest measured step. Max
        /// throws on an empty measured list.
        /// </summary>
        public static Dictionary<bool, Dictionary<int, int>> GetFahrstufeToMmProSekunde(IPoweredRailVehicle vehicle)
        {
            Dictionary<bool, Dictionary<int, int>> result = new Dictionary<bool, Dictionary<int, int>>();

            result[true] = new Dictionary<int, int>();
            result[false] = new Dictionary<int, int>();

            var gemesseneFahrstufen = vehicle.GetFahrstufenMessen().ToList();
            int maxFahrstufe = gemesseneFahrstufen.Max();

            // These log lines are written on every call, including each indirect call from the
            // km/h, lookup and planning methods.
            Logger.LogInfo("TrainHelper.GetFahrstufeToMmProSekunde", "=== DEBUG: Berechnung mm/s ===", nameof(GetFahrstufeToMmProSekunde));
            Logger.LogInfo("TrainHelper.GetFahrstufeToMmProSekunde", $"Gemessene Fahrstufen: {string.Join(", ", gemesseneFahrstufen)}", nameof(GetFahrstufeToMmProSekunde));
            Logger.LogInfo("TrainHelper.GetFahrstufeToMmProSekunde", $"Max Fahrstufe: {maxFahrstufe}", nameof(GetFahrstufeToMmProSekunde));
            // Temporäres Dictionary für gemessene Werte
            var gemesseneGeschwindigkeiten = new Dictionary<bool, Dictionary<int, int>>
            {
                [true] = new Dictionary<int, int>(),
                [false] = new Dictionary<int, int>()
            };

            // Gemessene Geschwindigkeiten berechnen
            foreach (int fahrstufe in gemesseneFahrstufen)
            {
                foreach (bool direction in new[] { true, false })
                {
                    // A missing distance or run time reads as 0.
                    int streckeMm = vehicle.GetRecord().GetNumberValue(vehicle.GetEinmessenKeyValue(fahrstufe, direction, "Laenge"), 0);

                    // Sammle alle 5 Wiederholungszeiten
                    var zeiten = new List<int>();
                    for (int i = 1; i <= 5; i++)
                    {
                        int zeitMs = vehicle.GetRecord().GetNumberValue(vehicle.GetEinmessenKeyWiederholung(fahrstufe, direction, i), 0);
                        zeiten.Add(zeitMs);
                    }

                    // Berechne Median aus den gesammelten Werten
                    int medianZeitMs = GetMedian(zeiten);

                    // Example: 575 mm with times 2310, 2290, 2300, 2305, 2295 gives median 2300,
                    // zeitProMM 4.0 and 250 mm/s. With distance 0 and a positive time, zeitProMM
                    // is infinity and the speed becomes 0; a median of 0 also yields 0.
                    double zeitProMM = (double)medianZeitMs / streckeMm;
                    double mmProSekunde = medianZeitMs > 0 ? 1000.0 / zeitProMM : 0;

                    if (direction) // Nur für vorwärts debuggen
                    {
                        Logger.LogInfo("TrainHelper.GetFahrstufeToMmProSekunde", $"FS {fahrstufe}: Laenge={streckeMm}mm, Zeiten=[{string.Join(",", zeiten)}]ms, " +
                            $"Median={medianZeitMs}ms, zeitProMM={zeitProMM:F2}ms/mm => {(int)mmProSekunde} mm/s", nameof(GetFahrstufeToMmProSekunde));
                    }

                    // The cast truncates the fraction.
                    gemesseneGeschwindigkeiten[direction][fahrstufe] = (int)mmProSekunde;
                }
            }

            // Interpolation für alle Fahrstufen
            var interpolierteGeschwindigkeiten = new Dictionary<bool, Dictionary<int, int>>
            {
                [true] = InterpoliereFahrstufenWerte(gemesseneFahrstufen, gemesseneGeschwindigkeiten[true], maxFahrstufe),
                [false] = InterpoliereFahrstufenWerte(gemesseneFahrstufen, gemesseneGeschwindigkeiten[false], maxFahrstufe)
            };

            // Übernehme alle Fahrstufen in das result
            for (int fahrstufe = 1; fahrstufe <= maxFahrstufe; fahrstufe++)
            {
                result[true][fahrstufe] = interpolierteGeschwindigkeiten[true][fahrstufe];
                result[false][fahrstufe] = interpolierteGeschwindigkeiten[false][fahrstufe];
            }

            return result;
        }
        /// <summary>
        /// Builds the distance the vehicle slips per step and direction. Two reference steps, both
        /// looked up with forward true, get the vehicle's reference values; higher measured steps
        /// get their measured braking distance minus what the vehicle would cover at the second
        /// reference step's speed during the median braking time. The collected keys are sorted
        /// before interpolation, and steps below the lowest one take its value.
        /// </summary>
        public static Dictionary<bool, Dictionary<int, int>> GetFahrstufeDurchrutschWeg(IPoweredRailVehicle vehicle)
        {
            Dictionary<bool, Dictionary<int, int>> result = new Dictionary<bool, Dictionary<int, int>>();

            result[true] = new Dictionary<int, int>();
            result[false] = new Dictionary<int, int>();

            var gemesseneFahrstufen = vehicle.GetFahrstufenMessen().ToList();
            int maxFahrstufe = gemesseneFahrstufen.Max();

            // Temporäres Dictionary für gemessene Werte
            var rohdurchrutschWege = new Dictionary<bool, Dictionary<int, int>>
            {
                [true] = new Dictionary<int, int>(),
                [false] = new Dictionary<int, int>()
            };
            // The interpolated mm/s table supplies the speed of the second reference step in each
            // direction.
            Dictionary<bool, Dictionary<int, int>> geschwindigkeiten = GetFahrstufeToMmProSekunde(vehicle);
            int idxSlow1 = vehicle.GetReferenzwertDurchrutschenFahrstufe(1, true);
            int idxSlow2 = vehicle.GetReferenzwertDurchrutschenFahrstufe(2, true);
            
            foreach (bool direction in new[] { true, false })
            {
                rohdurchrutschWege[direction][idxSlow1] = vehicle.GetReferenzwertDurchrutschen(1, direction);
                rohdurchrutschWege[direction][idxSlow2] = vehicle.GetReferenzwertDurchrutschen(2, direction);
            }            

            foreach (var keyWert in gemesseneFahrstufen)
            {
                // Steps up to the second reference step keep the reference values set above or are
                // filled by interpolation.
                if (keyWert <= idxSlow2)
                    continue;

                // Steps whose fifth backward repetition is missing are skipped. maxFahrstufe ends
                // as the last step in list order that passed, so the result stops there; if none
                // passes, it stays the highest measured step.
                if (vehicle.GetRecord().GetNumberValue(vehicle.GetDurchrutschenKeyWiederholung(keyWert, false, 5), -1) == -1)
                    continue;

                maxFahrstufe = keyWert;

                foreach (bool direction in new[] { true, false })
                {
                    if (keyWert <= idxSlow2)
                        continue;

                    // Sammle alle 5 Wiederholungszeiten
                    var zeiten = new List<int>();
                    for (int i = 1; i <= 5; i++)
                    {
                        int zeitMs = vehicle.GetRecord().GetNumberValue(vehicle.GetDurchrutschenKeyWiederholung(keyWert, direction, i), 0);
                        zeiten.Add(zeitMs);
                    }

                    int geschwindigkeitAlsSlow2 = geschwindigkeiten[direction][idxSlow2];
                    // A missing distance falls back to 575 mm.
                    int strecke = vehicle.GetRecord().GetNumberValue(vehicle.GetDurchrutschenKeyValue(keyWert, direction, "Laenge"), 575);                    

                    // Distance the vehicle would cover at the slow reference speed during the
                    // braking time. Example: median 1500 ms at 100 mm/s is 150 mm, so a 575 mm run
                    // leaves 425 mm of slip.
                    int slowStrecke = (GetMedian(zeiten) * geschwindigkeitAlsSlow2) / 1000;

                    rohdurchrutschWege[direction][keyWert] = strecke - slowStrecke;
                }
            }

            foreach (var direction in new[] { true, false })
            {
                foreach (var durchrutschFahrstufe in rohdurchrutschWege[direction].Keys)
                {
                    // Each line logs the current direction's value next to the backward value of
                    // the same step, so the backward values appear in both passes.
                    Logger.LogInfo(typeof(TrainHelper), $"FS {durchrutschFahrstufe} Vorwaerts {direction} : {rohdurchrutschWege[direction][durchrutschFahrstufe]} Rueckwaerts: {rohdurchrutschWege[false][durchrutschFahrstufe]}", nameof(GetFahrstufeDurchrutschWeg));
                }
                    
            }

            // Interpolation für alle Fahrstufen
            var interpolierteDurchrutschWege = new Dictionary<bool, Dictionary<int, int>>
            {
                [true] = InterpoliereFahrstufenWerte(rohdurchrutschWege[true].Keys.OrderBy(k => k).ToList(), rohdurchrutschWege[true], maxFahrstufe),
                [false] = InterpoliereFahrstufenWerte(rohdurchrutschWege[false].Keys.OrderBy(k => k).ToList(), rohdurchrutschWege[false], maxFahrstufe)
            };

            // Übernehme alle Fahrstufen in das result
            for (int fahrstufe = 1; fahrstufe <= maxFahrstufe; fahrstufe++)
            {
                result[true][fahrstufe] = interpolierteDurchrutschWege[true][fahrstufe];
                result[false][fahrstufe] = interpolierteDurchrutschWege[false][fahrstufe];
            }

            return result;
        }

        /// <summary>
        /// For km/h values 0, stepSize, 2·stepSize up to the vehicle's maximum speed, records the
        /// step whose interpolated km/h is closest; on a tie the step enumerated first wins, and
        /// with an empty table the step is 0. Example: stepSize 5 and maximum 122 give keys 0 to
        /// 120.
        /// </summary>
        public static Dictionary<bool, Dictionary<int, int>> GetFahrstufeByKmh(IPoweredRailVehicle vehicle, double? massstab = null,int stepSize = 5)
        {
            double massstabWert = massstab ?? Shared.Settings.IniParser.GetInt("LaengenMassstab", 87, "General");
            Dictionary<bool, Dictionary<int, int>> result = new Dictionary<bool, Dictionary<int, int>>
            {
                [true] = new Dictionary<int, int>(),
                [false] = new Dictionary<int, int>()
            };
            Dictionary<bool, Dictionary<int, int>> geschwindigkeiten = GetKmhToFahrstufe(vehicle, massstabWert);
            for(int kmh = 0; kmh <= vehicle.GetMaximumSpeed(); kmh += stepSize )
            {
                foreach( bool vorwaerts in new[] { true, false })
                {
                    int besteFahrstufe = 0;
                    int geringsteDifferenz = int.MaxValue;
                    foreach( var eintrag in geschwindigkeiten[vorwaerts])
                    {
                        int fahrstufe = eintrag.Key;
                        int kmhWert = eintrag.Value;

                        int differenz = Math.Abs(kmhWert - kmh);

                        if(differenz < geringsteDifferenz)
                        {
                            geringsteDifferenz = differenz;
                            besteFahrstufe = fahrstufe;
                        }
                    }
                    result[vorwaerts][kmh] = besteFahrstufe;
                }
            }
            return result;
        }

        /// <summary>
        /// Same nearest-match rule as GetFahrstufeByKmh for a single target. Each call rebuilds the
        /// whole km/h table, rereading the record and repeating the debug log lines.
        /// </summary>
        public static int GetNaechsteFahrstufeByKmh(IPoweredRailVehicle vehicle, int zielKmh, bool vorwaerts, double? massstab = null)
        {
            double massstabWert = massstab ?? Shared.Settings.IniParser.GetInt("LaengenMassstab", 87, "General");
            var geschwindigkeiten = GetKmhToFahrstufe(vehicle, massstabWert);
            
            // Suche die Fahrstufe mit der kleinsten Differenz zur Zielgeschwindigkeit
            int besteFahrstufe = 0;
            int geringsteDifferenz = int.MaxValue;
            
            foreach (var eintrag in geschwindigkeiten[vorwaerts])
            {
                int fahrstufe = eintrag.Key;
                int kmhWert = eintrag.Value;
                
                int differenz = Math.Abs(kmhWert - zielKmh);
                
                if (differenz < geringsteDifferenz)
                {
                    geringsteDifferenz = differenz;
                    besteFahrstufe = fahrstufe;
                }
            }
            
            return besteFahrstufe;
        }
        
        /// <summary>
        /// Walks km/h from startKmh to zielKmh in 5 km/h steps when they differ by more than 20,
        /// else in 1 km/h steps, and clamps the last step to the target. Each step adds
        /// beschleunigungIntervalMs to the nearest speed step's duration and adds that step's mm/s
        /// over the interval to the distance. Equal start and target return an empty result.
        /// </summary>
        public static BeschleunigungsErgebnis BerechneBeschleunigung(
            IPoweredRailVehicle vehicle, 
            int startKmh, 
            int zielKmh, 
            bool vorwaerts, 
            int beschleunigungIntervalMs = 500, // Z.B. alle 500ms Fahrstufe neu berechnen
            double? massstab = null)
        {
            double massstabWert = massstab ?? Shared.Settings.IniParser.GetInt("LaengenMassstab", 87, "General");
            BeschleunigungsErgebnis ergebnis = new BeschleunigungsErgebnis();
            var geschwindigkeiten = GetKmhToFahrstufe(vehicle, massstabWert);
            var fahrstufeToMmProSek = GetFahrstufeToMmProSekunde(vehicle);
            
            int aktuelleKmh = startKmh;
            
            // Schrittweise beschleunigen mit angemessener Intervallgröße
            int direction = zielKmh > startKmh ? 1 : -1;
            // Wir verringern die Anzahl der Schritte, indem wir größere Intervalle nutzen
            int geschwindigkeitsIncrement = Math.Abs(zielKmh - startKmh) > 20 ? 5 : 1; // Größere Schritte bei großen Differenzen
            
            // Example: 0 to 30 km/h uses steps of 5, six iterations at 5, 10 … 30, so 3000 ms in
            // total at 500 ms intervals; 0 to 12 uses steps of 1, twelve iterations.
            while ((direction > 0 && aktuelleKmh < zielKmh) || 
                  (direction < 0 && aktuelleKmh > zielKmh))
            {
                // Erhöhe/verringere die Geschwindigkeit in Schritten von geschwindigkeitsIncrement
                int naechsteKmh = aktuelleKmh + (direction * geschwindigkeitsIncrement);
                
                // Sicherstellen, dass wir die Zielgeschwindigkeit nicht überschießen
                if ((direction > 0 && naechsteKmh > zielKmh) || 
                    (direction < 0 && naechsteKmh < zielKmh))
                {
                    naechsteKmh = zielKmh;
                }
                
                // Welche Fahrstufe ist für diese Geschwindigkeit optimal?
                int fahrstufe = GetNaechsteFahrstufeByKmh(vehicle, naechsteKmh, vorwaerts, massstabWert);
                
                // Berechne die zurückgelegte Strecke in diesem Intervall
                if (!ergebnis.FahrstufenDauer.ContainsKey(fahrstufe))
                    ergebnis.FahrstufenDauer[fahrstufe] = 0;
                
                // Je nach Intervallgröße mehr Zeit pro Fahrstufe
                ergebnis.FahrstufenDauer[fahrstufe] += beschleunigungIntervalMs;
                
                // Berechne die verbrauchte Strecke in diesem Intervall (AUCH für große Fahrstufen wie 126)
                int geschwindigkeitMmProS = fahrstufeToMmProSek[vorwaerts][fahrstufe];
                // Integer math truncates; for example, 250 mm/s over 500 ms adds 125 mm.
                int streckeImIntervall = (geschwindigkeitMmProS * beschleunigungIntervalMs) / 1000;
                ergebnis.GesamtStreckeMm += streckeImIntervall;
                
                // Neue aktuelleKmh für nächste Iteration
                aktuelleKmh = naechsteKmh;
            }
            
            return ergebnis;
        }
        
        /// <summary>
        /// Plans braking so the total distance approaches zielStreckeMm. The slip distance of the
        /// step nearest startKmh is reserved first; the rest is driven down through the steps
        /// passed while slowing to 0 km/h, one interval each, and step 0 is set to 100 ms at the
        /// end.
        /// </summary>
        public static BeschleunigungsErgebnis BerechneBremsweg(
            IPoweredRailVehicle vehicle,
            int startKmh,
            int zielStreckeMm, // Gewünschter Bremsweg in mm
            bool vorwaerts,
            int bremsIntervalMs = 500,
            double? massstab = null)
        {
            double massstabWert = massstab ?? Shared.Settings.IniParser.GetInt("LaengenMassstab", 87, "General");
            BeschleunigungsErgebnis ergebnis = new BeschleunigungsErgebnis();
            var geschwindigkeiten = GetKmhToFahrstufe(vehicle, massstabWert);
            var fahrstufeToMmProSek = GetFahrstufeToMmProSekunde(vehicle);
            var durchrutschWege = GetFahrstufeDurchrutschWeg(vehicle);
            
            int aktuelleKmh = startKmh;
            int verbleibendeStreckeMm;
            
            // Sicherstellen, dass die Zielstrecke mindestens den Durchrutschweg bei Fahrstufe 0 abdeckt
            int fahrstufe0 = GetNaechsteFahrstufeByKmh(vehicle, startKmh, vorwaerts, massstabWert);
            int minStreckeMm = durchrutschWege.ContainsKey(vorwaerts) && 
                              durchrutschWege[vorwaerts].ContainsKey(fahrstufe0) 
                              ? durchrutschWege[vorwaerts][fahrstufe0] : 0;
            
            int mindestBremsstreckeMm = zielStreckeMm - minStreckeMm;
            verbleibendeStreckeMm = mindestBremsstreckeMm;
            
            // Abschätzung, wie viele Schritte gebraucht werden
            // Erste Fahrstufe 0, dann die gebremsten Fahrstufen
            
            // Zuerst Fahrstufe 0 für den notwendigen Bremsweg ohne Fahrstrom
            if (mindestBremsstreckeMm <= 0)
            {
                // Wenn bereits durch Durchrutschen der Zielweg erreicht wird, 
                // benutzen wir nur Fahrstufe 0 ohne Zeit
                ergebnis.FahrstufenDauer[0] = 0;
                // The reported distance is the target itself, not the slip distance.
                ergebnis.GesamtStreckeMm = zielStreckeMm;
                return ergebnis;
            }
            
            // Prüfe die Geschwindigkeitsstufen und berechne die notwendige Bremszeit
            // Erstelle eine Liste der durchlaufenen Fahrstufen vom Start bis Stop
            var durchfahreneKeys = new List<int>();
            int currentKmh = startKmh;
            // Gives about ten decrements from start to 0. Example: 80 km/h gives delta 8 and
            // speeds 72, 64 … 0; only the first occurrence of each step is kept, in that order. A
            // startKmh of 0 or less leaves the list empty.
            int geschwindigkeitsDelta = Math.Max(1, startKmh / 10); // Adaptive Geschwindigkeitsänderung
            
            // Alle Fahrstufen zwischen Start und Stop erfassen
            while (currentKmh > 0)
            {
                currentKmh = Math.Max(0, currentKmh - geschwindigkeitsDelta);
                int fs = GetNaechsteFahrstufeByKmh(vehicle, currentKmh, vorwaerts, massstabWert);
                if (!durchfahreneKeys.Contains(fs))
                {
                    durchfahreneKeys.Add(fs);
                }
            }
            
            // Für den Bremsvorgang verwenden wir die Intervallgröße
            int zeitProFahrstufe = mindestBremsstreckeMm > 0 && durchfahreneKeys.Count > 0
                ? bremsIntervalMs // Feste Intervalllänge wie bei Beschleunigung
                : bremsIntervalMs;
            
            // Berechne die Bremszeit für jede Fahrstufe
            foreach (var fs in durchfahreneKeys)
            {
                // Once the distance is used up, the remaining steps get no entry.
                if (verbleibendeStreckeMm <= 0)
                    break;
                
                int geschwindigkeitMmProS = fahrstufeToMmProSek[vorwaerts][fs];
                // A step with 0 mm/s covers nothing and uses a full interval, so the exact-time
                // branch below runs only with a positive speed and cannot divide by zero.
                int streckeImIntervall = (geschwindigkeitMmProS * zeitProFahrstufe) / 1000;
                
                // Wenn das nächste Intervall über die erforderliche Strecke hinausgeht
                if (streckeImIntervall > verbleibendeStreckeMm)
                {
                    // Berechne die genaue Zeit für den Rest
                    int genaueZeitMs = (verbleibendeStreckeMm * 1000) / geschwindigkeitMmProS;
                    
                    // Example: 300 mm/s over 500 ms would be 150 mm; with 90 mm left this gives
                    // 90·1000/300 = 300 ms.
                    ergebnis.FahrstufenDauer[fs] = genaueZeitMs;
                    verbleibendeStreckeMm = 0;
                }
                else
                {
                    // Ganzes Intervall verwenden
                    ergebnis.FahrstufenDauer[fs] = zeitProFahrstufe;
                    verbleibendeStreckeMm -= streckeImIntervall;
                }
            }
            
            // Sicherstellen, dass wir mit Fahrstufe 0 enden (Durchrutschen)
            // Wir benutzen einen angemessenen Wert für den Durchrutschvorgang
            ergebnis.FahrstufenDauer[0] = 100;
            
            // Gesamtstrecke berechnen
            ergebnis.GesamtStreckeMm = mindestBremsstreckeMm - verbleibendeStreckeMm + minStreckeMm;
            
            // Total is the distance actually covered plus the reserved slip. Example: target 1000
            // mm, slip 400, steps at 400, 300 and 200 mm/s with 500 ms intervals cover 200, 150
            // and 100 mm, leaving 150, so the total is 600 − 150 + 400 = 850. The final step 0
            // entry overwrites any duration planned for step 0 above.
            return ergebnis;
        }
    }
}
