/*
 * Defines operating commands on field elements. Each command decides from an element's current
 * state record whether it may run. Route commands carry the element and its route configuration
 * record, and are checked through IstAusfuehrbar. Single commands carry only the element.
 * SignalSperren and SignalEntsperren also carry out their change by writing the "Gesperrt" flag
 * through FeldElementeManager. Every command here except WeicheSperren and WeicheStellen refuses
 * to run while "ReserviertAuftrag" holds a value in the state record.
 */
using ESTW.Bedienplatz.Element;
using ESTW.Tool;
using Shared.Database;
using System.Net.Sockets;

namespace ESTW.UZ.Bedienauftrag
{
    public abstract class AbstractBedienauftrag
    {
        public AbstractElement Element;
        /// <summary>
        /// The route's configuration record for this element, which holds keys such as
        /// SignalZugehoerigkeit, AuflöseElement and VorsignalFuerStartsignal; it is not the
        /// element's live state.
        /// </summary>
        public Record FahrstrassenElement;

        /// <summary>
        /// Receives the element's current state record, not the route configuration in
        /// FahrstrassenElement.
        /// </summary>
        public abstract bool IstAusfuehrbar(Record aktuellerZustand);

        public AbstractBedienauftrag(Record fahrstrassenElement, AbstractElement element = null)
        {
            FahrstrassenElement = fahrstrassenElement;
            Element = element;
        }

        public AbstractElement GetElement()
        {
            return Element;
        }

        public Record GetFahrstrassenElement()
        {
            return FahrstrassenElement;
        }
    }

    public abstract class AbstractEinzelBedienauftrag
    {
        public AbstractElement Element;

        public AbstractEinzelBedienauftrag(AbstractElement element = null)
        {
            Element = element;
        }

        /// <summary>
        /// Single commands belong to no route, so this always returns null.
        /// </summary>
        public Record GetFahrstrassenElement()
        {
            return null;
        }
    }

    public class BüBelegen : AbstractBedienauftrag, FahrstrassenBedienauftragInterface
    {
        public BüBelegen(Record fahrstrassenElement, AbstractElement element) : base(fahrstrassenElement, element)
        {
        }

        public override bool IstAusfuehrbar(Record aktuellerZustand)
        {
            // Runnable when the element is not reserved and one of three holds: the track state
            // equals Frei, the state key is missing (the default 99 comes back), or the element
            // belongs to the same signal as this route's element. For example, a record without
            // FahrtrasseZustand and without ReserviertAuftrag passes through the 99 check.
            return aktuellerZustand.GetTextValue("ReserviertAuftrag", "") == "" && (aktuellerZustand.GetNumberValue("FahrtrasseZustand", 0) == (int)Bedienplatz.Element.Status.GleisStatus.Frei || aktuellerZustand.GetNumberValue("FahrtrasseZustand", 99) == 99 || FahrstrassenElement.GetTextValue("SignalZugehoerigkeit", "") == aktuellerZustand.GetTextValue("SignalZugehoerigkeit", ""));
        }
    }

    public class GleisBelegen : AbstractBedienauftrag, FahrstrassenBedienauftragInterface
    {
        public GleisBelegen( Record fahrstrassenElement, AbstractElement element) : base(fahrstrassenElement, element)
        {
        }

        public override bool IstAusfuehrbar(Record aktuellerZustand)
        {
            // Same rule as BüBelegen: not reserved, and either free, without a track state, or
            // belonging to the same signal as this route's element.
            return aktuellerZustand.GetTextValue("ReserviertAuftrag", "") == "" && (aktuellerZustand.GetNumberValue("FahrtrasseZustand", 0) == (int)Bedienplatz.Element.Status.GleisStatus.Frei || aktuellerZustand.GetNumberValue("FahrtrasseZustand", 99) == 99 || FahrstrassenElement.GetTextValue("SignalZugehoerigkeit", "") == aktuellerZustand.GetTextValue("SignalZugehoerigkeit", ""));
        }
    }

    public class SignalEntsperren : AbstractEinzelBedienauftrag, EinzelBedienauftragInterface
    {
        /// <summary>
        /// The message argument is accepted but not stored.
        /// </summary>
        public SignalEntsperren(AbstractElement element = null, string message = "") : base(element)
        {
        }

        public bool IstAusfuehrbar(Record aktuellerZustand)
        {
            Debug.WriteLine("Fahrstrasse: " + aktuellerZustand.GetTextValue("Fahrstrasse", "") + " " + aktuellerZustand.GetBoolValue("Gesperrt", false), "SignalEntsperren" );
            // Unlocking needs the signal to be locked now; a record without "Gesperrt" counts as
            // unlocked and is refused.
            return aktuellerZustand.GetTextValue("ReserviertAuftrag", "") == "" && aktuellerZustand.GetBoolValue("Gesperrt", false) == true;
        }

        /// <summary>
        /// async void, so the caller cannot wait for it; the state is written only after the
        /// element name lookup completes. Only server and Element are used.
        /// </summary>
        public async void Ausfuehren(UZRechner server, NetworkStream senderStream, BedienauftragInterface bedienauftrag)
        {
            FeldElementeManager.GetInstance().UpdateFeldelementZustand(server.GetReceiverCollection(), await Element.GetElementName(false), "Gesperrt", false);
        }

        public AbstractElement GetElement()
        {
            return Element;
        }
    }

    public class SignalSperren : AbstractEinzelBedienauftrag, EinzelBedienauftragInterface
    {
        public SignalSperren(AbstractElement element = null, string message = "") : base(element)
        {
        }

        public bool IstAusfuehrbar(Record aktuellerZustand)
        {
            Debug.WriteLine("Fahrstrasse: " + aktuellerZustand.GetTextValue("Fahrstrasse", "") + " " + aktuellerZustand.GetBoolValue("Gesperrt", false), "SignalSperren");
            // Using != true means a missing "Gesperrt" key counts as unlocked, so locking is
            // allowed.
            return aktuellerZustand.GetTextValue("ReserviertAuftrag", "") == "" && aktuellerZustand.GetBoolValue("Gesperrt", false) != true;
        }

        public async void Ausfuehren(UZRechner server, NetworkStream senderStream, BedienauftragInterface bedienauftrag)
        {
            FeldElementeManager.GetInstance().UpdateFeldelementZustand(server.GetReceiverCollection(), await Element.GetElementName(false), "Gesperrt", true);
        }

        public AbstractElement GetElement()
        {
            return Element;
        }
    }

    public class Signalstellen : AbstractBedienauftrag, FahrstrassenBedienauftragInterface
    {
        public Signalstellen(Record fahrstrassenElement, AbstractElement element) : base(fahrstrassenElement, element)
        {
        }

        public override bool IstAusfuehrbar(Record aktuellerZustand)
        {
            // The signal must show Halt or no aspect yet: a missing aspect reads as 0 (Ignore).
            return aktuellerZustand.GetTextValue("ReserviertAuftrag", "") == "" && (aktuellerZustand.GetNumberValue("HauptSignalbild", 0) == (int)Bedienplatz.Element.Status.SignalStatus.Halt || aktuellerZustand.GetNumberValue("HauptSignalbild", 0) == (int)Bedienplatz.Element.Status.SignalStatus.Ignore);
        }
    }

    public class WeicheSperren : AbstractBedienauftrag
    {
        public WeicheSperren(Record fahrstrassenElement, AbstractElement element) : base(fahrstrassenElement, element)
        {
        }

        public override bool IstAusfuehrbar(Record aktuellerZustand)
        {
            // Runnable unless the switch is already locked against moving; the reservation is not
            // checked.
            if (aktuellerZustand.GetBoolValue("UmstellenGesperrt", false))
            {
                return false;
            }
            return true;
        }
    }

    public class WeicheStellen : AbstractBedienauftrag, FahrstrassenBedienauftragInterface
    {
        public bool Umstellen;
        public bool Flankenschutz;

        public WeicheStellen(Record fahrstrassenElement, AbstractElement element, bool umstellen, bool flankenschutz) : base(fahrstrassenElement, element)
        {
            Umstellen = umstellen;
            Flankenschutz = flankenschutz;
        }

        public override bool IstAusfuehrbar(Record aktuellerZustand)
        {
            // True only when the switch has to move, that is when its current "Umgestellt" differs
            // from the requested position. A switch already in the requested position skips all
            // further checks and is runnable.
            bool ausfuehrbar = aktuellerZustand.GetBoolValue("Umgestellt", false) != Umstellen;
            Debug.WriteLine("ReserviertUmstellen: " + aktuellerZustand.GetTextValue("ReserviertUmstellen", "") + " ReserviertFlankenschutz: " + aktuellerZustand.GetTextValue("ReserviertFlankenschutz", "") + " ReserviertFahrstrasse: " + aktuellerZustand.GetTextValue("ReserviertAuftrag", "") + " ");
            if (ausfuehrbar)
            {
                // The default -1 detects a missing track state, which allows the move. Example:
                // Umgestellt false and Umstellen true, with a FahrtrasseZustand that is neither
                // Unbekannt nor Frei, gives false. The same applies if UmstellenGesperrt or
                // Flankenschutz is set.
                if (aktuellerZustand.GetBoolValue("UmstellenGesperrt", false) || aktuellerZustand.GetBoolValue("Flankenschutz", false) || (aktuellerZustand.GetNumberValue("FahrtrasseZustand", -1) != -1 && aktuellerZustand.GetNumberValue("FahrtrasseZustand", 0) != (int)Bedienplatz.Element.Status.GleisStatus.Unbekannt && aktuellerZustand.GetNumberValue("FahrtrasseZustand", 0) != (int)Bedienplatz.Element.Status.GleisStatus.Frei))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
