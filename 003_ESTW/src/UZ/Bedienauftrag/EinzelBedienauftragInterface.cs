/*
 * Operating order that runs on its own against a server, the sender's network stream and an order.
 */
using System.Net.Sockets;

namespace ESTW.UZ.Bedienauftrag
{
    public interface EinzelBedienauftragInterface : BedienauftragInterface
    {
        void Ausfuehren(UZRechner server, NetworkStream senderStream, BedienauftragInterface bedienauftrag);
    }
}
