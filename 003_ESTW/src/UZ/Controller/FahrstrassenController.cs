/*
 * Sets routes from route requests. A request first tries to bring its signals to proceed. If that
 * is not yet possible, the request waits in a static pending list, and RecheckFahrstrasse retries
 * the waiting requests that contain a changed element. Setting a route needs every occupying
 * element to be locked. The code then records distant-signal and release links, sets shunt signals
 * to Sh1, and links the first track to the entry element. It stores the start and overlap target
 * on the target signal, sets the start signal and the distant signals, and clears the
 * reservations. DwegAuflösen frees an overlap once all of its elements are locked. All state is
 * shared through the FeldElementeManager and FahrstrassenManager instances.
 */
using ESTW.Bedienplatz.Element.Lupe.Gleis;
using ESTW.Bedienplatz.Element.Lupe.Signal;
using ESTW.Bedienplatz.Element.Status;
using ESTW.Tool;
using ESTW.UZ.Bedienauftrag;
using ESTW.UZ.Stellauftrag;
using Shared.Database;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ESTW.UZ.Controller
{
    public class FahrstrassenController
    {
        /// <summary>
        /// Shared by every call without any locking; these async void methods can interleave at
        /// each await.
        /// </summary>
        private static List<StellauftragFahrstrasse> stellauftraege = new List<StellauftragFahrstrasse>();

        /// <summary>
        /// async void: control returns to the caller at the first await, and the request is added
        /// to the list only after the check has failed.
        /// </summary>
        public static async void PruefeStellauftrag(StellauftragFahrstrasse auftrag)
        {
            if (!await BringeSignaleAufFahrt(auftrag))
            {
                stellauftraege.Add(auftrag);
            }
        }

        /// <summary>
        /// Retries every pending route that contains the changed element. After removing one it
        /// restarts from the top. It walks a copy of the list, because other calls may change the
        /// shared list while this one is waiting.
        /// </summary>
        public static async void RecheckFahrstrasse(string element)
        {
            Debug.WriteLine("RecheckFahrstrasse: " + element, "FahrstrassenController.RecheckFahrstrasse");

            foreach (StellauftragFahrstrasse auftrag in new List<StellauftragFahrstrasse>(stellauftraege))
            {
                Debug.WriteLine("Prüfe Auftrag " + auftrag.StartSignal + " " + auftrag.ZielSignal, "FahrstrassenController.RecheckFahrstrasse");
                if (await auftrag.ContainsElement(element))
                {
                    Debug.WriteLine("Auftrag für Element " + element + " gefunden", "FahrstrassenController.RecheckFahrstrasse");
                    if (await BringeSignaleAufFahrt(auftrag))
                    {
                        Debug.WriteLine("Auftrag für Element " + element + " löschen", "FahrstrassenController.RecheckFahrstrasse");
                        stellauftraege.Remove(auftrag);
                        // Not awaited; it starts a fresh pass over a new copy of the list, and
                        // this pass stops here.
                        RecheckFahrstrasse(element);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and changes nothing when an occupying element is not yet locked. Otherwise
        /// it sets the route and returns true.
        /// </summary>
        private static async Task<bool> BringeSignaleAufFahrt(StellauftragFahrstrasse stellauftrag)
        {
            int elemente = 0;
            int verschlossen = 0;

            foreach (FahrstrassenBedienauftragInterface bedienauftrag in stellauftrag.GetBedienauftraege())
            {
                // Only level crossing, track and non-flank switch commands count toward locking;
                // flank protection switches and signals are not counted.
                if (bedienauftrag is BüBelegen || bedienauftrag is GleisBelegen || (bedienauftrag is WeicheStellen && !((WeicheStellen)bedienauftrag).Flankenschutz))
                {
                    elemente++;
                    Debug.WriteLine("Belegen von " + bedienauftrag.GetElement().GetElementName(false));

                    // A missing state record gives null here, which is not Verschlossen, so that
                    // element stays unlocked.
                    if (FeldElementeManager.GetInstance().GetFeldelementZustand(await bedienauftrag.GetElement().GetElementName(false))?.GetNumberValue("FahrtrasseZustand", 0) == (int)Bedienplatz.Element.Status.VerschlossenStatus.Verschlossen)
                    {
                        verschlossen++;
                        continue;
                    }
                }
            }

            // Example: three counted elements with two locked gives 3 != 2, so the route stays
            // pending until a later recheck.
            if (elemente != verschlossen)
            {
                Debug.WriteLine($"Elemente ({elemente}) != verschlossen ({verschlossen})", "FahrtrassenController.BringeSignaleAufFahrt");
                return false;
            }

            int signale = 0;
            int signaleGestellt = 0;
            foreach (FahrstrassenBedienauftragInterface bedienauftrag in stellauftrag.GetBedienauftraege())
            {
                if (bedienauftrag is Signalstellen)
                {
                    // Tells the named release element which signal it dissolves. The value is set
                    // on the in-memory record only and is not saved here.
                    if (bedienauftrag.GetFahrstrassenElement().GetTextValue("AuflöseElement", "") != "")
                    {
                        Record? auflöseSignal = FeldElementeManager.GetInstance().GetFeldelementZustand(bedienauftrag.GetFahrstrassenElement().GetTextValue("AuflöseElement", ""));
                        if (auflöseSignal != null)
                        {
                            auflöseSignal.SetValue("SignalAuflösen", await bedienauftrag.GetElement().GetElementName(false));
                        }
                    }

                    // The target signal is skipped in this loop.
                    if (await bedienauftrag.GetElement().GetElementName(false) == stellauftrag.ZielSignal)
                    {
                        Debug.WriteLine(bedienauftrag.GetElement().GetElementName(false) + " != " + stellauftrag.ZielSignal, "StellauftragFahrstrasse");
                        continue;
                    }
                    else
                    {
                        SignalInterface signal = (SignalInterface)bedienauftrag.GetElement();
                        // Signals that can be or have a distant signal are not set here. Instead
                        // they are recorded as the "Vorsignal" of the start or the target signal,
                        // so that UpdateSignal drives them later.
                        if (signal.KannVorsignal() || signal.HatVorsignal())
                        {
                            if (bedienauftrag.GetFahrstrassenElement().GetBoolValue("VorsignalFuerStartsignal", false))
                            {
                                Debug.WriteLine(bedienauftrag.GetElement().GetElementName(false) + " ist VorsignalFuerStartsignal für " + stellauftrag.StartSignal, "StellauftragFahrstrasse");
                                FeldElementeManager.GetInstance().GetFeldelementZustand(stellauftrag.StartSignal).SetValue("Vorsignal", await bedienauftrag.GetElement().GetElementName(false));
                            }
                            else
                            {
                                Debug.WriteLine(bedienauftrag.GetElement().GetElementName(false) + " ist VorsignalFuer für " + stellauftrag.ZielSignal, "StellauftragFahrstrasse");
                                FeldElementeManager.GetInstance().GetFeldelementZustand(stellauftrag.ZielSignal).SetValue("Vorsignal", await bedienauftrag.GetElement().GetElementName(false));
                            }
                        }
                        else if (signal.KannSperrsignal())
                        {
                            // Each shunt-capable signal is counted and set to Sh1. StelleSignal
                            // returns false for a signal that is locked or has no state record, so
                            // that signal is not counted as set.
                            signale++;
                            if (SignalController.StelleSignal(UZRechner.GetInstance().GetReceiverCollection(), await signal.GetElementName(false), SignalStatus.Sh1))
                            {
                                signaleGestellt++;
                            }
                        }
                    }
                }
            }

            // The first track is the first track command or non-flank switch command, in list
            // order.
            GleisInterface firstGleis = GetFirstGleis(stellauftrag.Bedienauftraege);
            if (firstGleis != null)
            {
                Debug.WriteLine("firstGleis is not null: " + firstGleis.GetElementName(false) + " ElementDavor ist " + FeldElementeManager.GetInstance().GetFeldelementZustand(await firstGleis.GetElementName(false))?.GetTextValue("ElementDavor", ""));
                // Only when the first track has no predecessor yet: it is linked both ways to the
                // EinstiegsElement from the start signal's route record.
                if (FeldElementeManager.GetInstance().GetFeldelementZustand(await firstGleis.GetElementName(false))?.GetTextValue("ElementDavor", "") == "")
                {
                    FahrstrassenBedienauftragInterface startSignal = await GetElementBedienauftrag(stellauftrag.StartSignal, stellauftrag);
                    string einstiegElemet = startSignal != null ? startSignal.GetFahrstrassenElement()?.GetTextValue("EinstiegsElement", "") : null;
                    Debug.WriteLine("Setze ElementDavor, weil nicht vorhanden für " + firstGleis.GetElementName(false) + " EinstiegsElement " + einstiegElemet);
                    FeldElementeManager.GetInstance().GetFeldelementZustand(einstiegElemet)?.SetValue("ElementDanach", await firstGleis.GetElementName(false));
                    FeldElementeManager.GetInstance().GetFeldelementZustand(await firstGleis.GetElementName(false))?.SetValue("ElementDavor", einstiegElemet);
                }
            }

            // The target signal keeps the start signal and the overlap target; DwegAuflösen later
            // reads DwegZielSignal from here.
            FeldElementeManager.GetInstance().SetFeldelementZustand(stellauftrag.ZielSignal, "StartSignal", stellauftrag.StartSignal);
            FeldElementeManager.GetInstance().SetFeldelementZustand(stellauftrag.ZielSignal, "DwegZielSignal", stellauftrag.DwegZielSignal);

            // signale and signaleGestellt are equal when no shunt signal was involved (0 == 0), or
            // when every shunt signal accepted Sh1.
            if (signale == signaleGestellt)
            {
                SignalController.StelleSignal(UZRechner.GetInstance().GetReceiverCollection(), stellauftrag.StartSignal, SignalStatus.Fahrt);
            }
            SignalController.UpdateSignal(UZRechner.GetInstance().GetReceiverCollection(), stellauftrag.ZielSignal);
            SignalController.UpdateSignal(UZRechner.GetInstance().GetReceiverCollection(), stellauftrag.StartSignal, SignalStatus.Fahrt);

            // async void and not awaited, so this method returns true before the reservations are
            // removed.
            ReleaseReservierungen(stellauftrag.Bedienauftraege);
            return true;
        }

        /// <summary>
        /// Returns the first command whose element name matches, or null when none does.
        /// </summary>
        private static async Task<FahrstrassenBedienauftragInterface> GetElementBedienauftrag(string element, StellauftragFahrstrasse stellauftrag)
        {
            foreach (FahrstrassenBedienauftragInterface bedienauftrag in stellauftrag.GetBedienauftraege())
            {
                if (await bedienauftrag.GetElement().GetElementName(false) == element)
                    return bedienauftrag;
            }
            return null;
        }

        private static GleisInterface GetFirstGleis(List<BedienauftragInterface> bedienauftraege)
        {
            // The foreach casts each item to FahrstrassenBedienauftragInterface, and the result is
            // cast to GleisInterface.
            foreach (FahrstrassenBedienauftragInterface bedienauftrag in bedienauftraege)
            {
                if (bedienauftrag is GleisBelegen || (bedienauftrag is WeicheStellen && !((WeicheStellen)bedienauftrag).Flankenschutz))
                {
                    return (GleisInterface)bedienauftrag.GetElement();
                }
            }
            return null;
        }

        /// <summary>
        /// Removes "ReserviertAuftrag" from each element's state and saves it to the database.
        /// Elements without a state record are skipped.
        /// </summary>
        public static async void ReleaseReservierungen(List<BedienauftragInterface> bedienauftraege)
        {
            foreach (BedienauftragInterface bedienauftrag in bedienauftraege)
            {
                Record? entry = FeldElementeManager.GetInstance().GetFeldelementZustand(await bedienauftrag.GetElement().GetElementName(false));
                if (entry != null)
                {
                    entry.RemoveValue("ReserviertAuftrag");
                    Database.SaveRecord(entry);
                }
            }
        }

        /// <summary>
        /// Frees the overlap that is named by the target signal's DwegZielSignal. All of its
        /// elements are set Frei, but only when every one of them is locked.
        /// </summary>
        public static void DwegAuflösen(Record zielSignal)
        {
            List<Record> alleElemente = FahrstrassenManager.GetInstance().GetDWegElemente(zielSignal?.GetTextValue("DwegZielSignal", ""));
            int verschlosseneElemente = 0;
            foreach (Record element in alleElemente)
            {
                if (FeldElementeManager.GetInstance().GetFeldelementZustand(element?.GetTextValue("Element", ""))?.GetNumberValue("FahrtrasseZustand", 0) == (int)Bedienplatz.Element.Status.VerschlossenStatus.Verschlossen)
                {
                    verschlosseneElemente++;
                }
            }
            Debug.WriteLine("verschlosseneElemente: " + verschlosseneElemente + " == " + alleElemente.Count);

            // Example: four overlap elements with four locked sets all four Frei, while three
            // locked changes nothing. An empty list gives 0 == 0, and the loop then has nothing to
            // do.
            if (verschlosseneElemente == alleElemente.Count)
            {
                foreach (Record element in alleElemente)
                {
                    Debug.WriteLine("DWeg element " + element.GetTextValue("Element", ""));
                    FahrstrassenManager.GetInstance().SetFahrstrasseZustand(element.GetTextValue("Element", ""), GleisStatus.Frei);
                }
            }
        }
    }
}
