/*
 * Base for commands, holding the stream the request arrived on, the command text and an
 * identification, all set once in the constructor; the getters return the same values as the
 * public readonly fields.
 */
using System.Net.Sockets;
using ESTW.Bedienplatz.Element;
using ESTW.UZ.Bedienauftrag;
using Shared.Database;

namespace ESTW.UZ.Stellauftrag
{
    public abstract class AbstractStellauftrag
    {
        public readonly NetworkStream SenderStream;
        public readonly string Identifikation;
        public readonly string Befehl;

        public AbstractStellauftrag(NetworkStream senderStream, string befehl, string identifikation)
        {
            this.SenderStream = senderStream;
            this.Identifikation = identifikation;
            this.Befehl = befehl;
        }

        public string GetIdentifikation()
        {
            return Identifikation;
        }

        public string GetBefehl()
        {
            return Befehl;
        }

        public NetworkStream GetSenderStream()
        {
            return SenderStream;
        }

        /// <summary>
        /// Supplies the Bedienaufträge the command carries; StellauftragEinzelhandlung passes this
        /// list to FahrstrassenController to release reservations.
        /// </summary>
        public abstract List<BedienauftragInterface> GetBedienauftraege();
    }
}
