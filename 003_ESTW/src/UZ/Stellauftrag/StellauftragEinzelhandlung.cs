/*
 * Wraps one single-element Bedienauftrag as a command: it runs that order with the sender's stream
 * and then releases the reservations held for it through FahrstrassenController.
 */
using System.Net.Sockets;
using ESTW.Bedienplatz.Element;
using ESTW.UZ.Bedienauftrag;
using ESTW.UZ.Controller;

namespace ESTW.UZ.Stellauftrag
{
    public class StellauftragEinzelhandlung : AbstractStellauftrag, StellauftragInterface
    {
        public readonly EinzelBedienauftragInterface Bedienauftrag;

        public StellauftragEinzelhandlung(
            NetworkStream senderStream,
            string befehl,
            string identifikation,
            EinzelBedienauftragInterface bedienauftrag
        )
            : base(senderStream, befehl, identifikation)
        {
            Bedienauftrag = bedienauftrag;
        }

        public override List<BedienauftragInterface> GetBedienauftraege()
        {
            return new List<BedienauftragInterface>() { Bedienauftrag };
        }

        /// <summary>
        /// Nothing here is awaited, so both steps finish before the returned ValueTask completes;
        /// the order also receives itself as its third argument.
        /// </summary>
        public async ValueTask Ausfuehren(UZRechner server, CancellationToken ct)
        {
            Bedienauftrag.Ausfuehren(server, SenderStream, Bedienauftrag);
            FahrstrassenController.ReleaseReservierungen(GetBedienauftraege());
        }
    }
}
