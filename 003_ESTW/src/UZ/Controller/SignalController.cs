/*
 * Writes signal aspects into the field-state store. StelleSignal writes a main and/or a distant
 * aspect unless the signal is locked or has no state record. UpdateSignal can set a signal's main
 * aspect first, then derives the aspect for that signal's recorded "Vorsignal" and follows the
 * distant-signal chain recursively.
 */
using ESTW.Bedienplatz.Element.Status;
using Shared.Database;
using System.Net.Sockets;

namespace ESTW.UZ.Controller
{
    public class SignalController
    {
        public static bool StelleSignal(ReceiverCollection collection, string signalname, SignalStatus? hauptsignalstatus = null, SignalStatus? vorsignalstatus = null)
        {
            // == false means a missing record gives null and is refused like a locked signal,
            // while a missing "Gesperrt" key counts as unlocked.
            if (FeldElementeManager.GetInstance()?.GetFeldelementZustand(signalname)?.GetBoolValue("Gesperrt", false) == false)
            {
                if (hauptsignalstatus != null)
                {
                    FeldElementeManager.GetInstance().UpdateFeldelementZustand(collection, signalname, "HauptSignalbild", (int)hauptsignalstatus);
                }
                if (vorsignalstatus != null) {
                    FeldElementeManager.GetInstance().UpdateFeldelementZustand(collection, signalname, "VorSignalbild", (int)vorsignalstatus);
                }
                return true;
            }
            return false;
        }

        public static void UpdateSignal(ReceiverCollection collection, string signalname, SignalStatus? signalstatus = null)
        {
            // A signal without a state record is left unchanged, as StelleSignal does.
            if (FeldElementeManager.GetInstance().GetFeldelementZustand(signalname) == null) return;
            // Without a given status, the stored main aspect (Halt if absent) is read only to
            // derive the distant aspect, and nothing is written to this signal.
            SignalStatus? zielsignalstatus = signalstatus != null ? signalstatus : (SignalStatus?)FeldElementeManager.GetInstance().GetFeldelementZustand(signalname).GetNumberValue("HauptSignalbild", (int)SignalStatus.Halt);
            // Fahrt gives FahrtErwarten; any other aspect, Sh1 included, gives HaltErwarten.
            SignalStatus vorsignalstatus = zielsignalstatus == SignalStatus.Fahrt ? SignalStatus.FahrtErwarten : SignalStatus.HaltErwarten;
            if (signalstatus != null)
            {
                // If the signal refuses the new aspect, its distant signal is left unchanged.
                if (!StelleSignal(collection, signalname, zielsignalstatus)) return;
            }
            if (FeldElementeManager.GetInstance().GetFeldelementZustand(signalname).GetTextValue("Vorsignal", "") == "") return;
            StelleSignal(collection, FeldElementeManager.GetInstance().GetFeldelementZustand(signalname).GetTextValue("Vorsignal", ""), null, vorsignalstatus);
            // Called with no status, so the distant signal passes its own stored aspect further
            // along the chain. The chain ends at a signal that has no "Vorsignal" or no state
            // record.
            UpdateSignal(collection, FeldElementeManager.GetInstance().GetFeldelementZustand(signalname).GetTextValue("Vorsignal", ""));
        }
    }
}
