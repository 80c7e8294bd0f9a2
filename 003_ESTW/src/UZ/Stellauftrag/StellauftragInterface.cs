/*
 * Contract for a switching order: its operating orders, asynchronous execution on a server with
 * cancellation, identification, command and the sender's network stream.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ESTW.UZ.Stellauftrag
{
    public interface StellauftragInterface
    {
        List<Bedienauftrag.BedienauftragInterface> GetBedienauftraege();

        ValueTask Ausfuehren(UZRechner server, CancellationToken ct);

        string GetIdentifikation();
        string GetBefehl();
        NetworkStream GetSenderStream();
    }
}
