/*
 * Runs a single background consumer that checks and reserves queued Stellauftrag items one at a
 * time, in the order they were added. For each item, the element of every Bedienauftrag must be
 * executable given its field element state. If any element fails, a rejection goes to the sender.
 * Otherwise each element's state is reserved and saved, the item is passed to the server's
 * StellauftragProcessor, and "VQ " plus the command is sent back. A one-second pause comes before
 * each check and another after the hand-off. Stop ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using ESTW.Bedienplatz.Element.Lupe.Gleis;
using ESTW.Bedienplatz.Element.Status;
using ESTW.UZ.Bedienauftrag;
using ESTW.UZ.Stellauftrag;
using Shared.Database;

namespace ESTW.UZ;

public class EingabeWarteschlange<T>
{
    private readonly UZRechner _server;
    
    /// <summary>
    /// BlockingCollection lets any thread call Enqueue while the single consumer blocks until an
    /// item arrives.
    /// </summary>
    private readonly BlockingCollection<StellauftragInterface> _queue = new();
    private readonly CancellationTokenSource _cts = new();
    protected int AuftragId = 0;

    public EingabeWarteschlange(UZRechner server)
    {
        _server = server;
        // LongRunning requests a dedicated thread because the loop blocks for as long as the queue
        // exists.
        Task.Factory.StartNew(ProcessQueue, TaskCreationOptions.LongRunning);
    }

    public void Enqueue(StellauftragInterface item) => _queue.Add(item);

    private async Task ProcessQueue()
    {
        try
        {
            // Blocks waiting for items and throws OperationCanceledException once _cts is
            // cancelled, which ends the loop through the catch below.
            foreach (var stellauftrag in _queue.GetConsumingEnumerable(_cts.Token))
            {
                Thread.Sleep(1000);

                // Counts executable orders until the first failure. Example: three orders where
                // the second fails gives 1, which is not 3, so the item is rejected.
                var ausfuehrbar = 0;

                foreach (var bedienauftrag in stellauftrag.GetBedienauftraege())
                {
                    Tool.Debug.WriteLine("Prüfe Verfügbarkeit von " + bedienauftrag.GetElement().GetElementName(false));
                    
                    if (!bedienauftrag.IstAusfuehrbar(FeldElementeManager.GetInstance().GetFeldelementZustand(await bedienauftrag.GetElement().GetElementName(false))))
                    {
                        Tool.Debug.WriteLine("Nicht verfügbar: " + bedienauftrag.GetElement().GetElementName(false));
                        break;
                    }
                    
                    ausfuehrbar++;
                }

                if (ausfuehrbar != stellauftrag.GetBedienauftraege().Count)
                {
                    _server.SendAbgewiesenMessage(stellauftrag.GetSenderStream(), stellauftrag.GetBefehl());
                    continue;
                }

                // Reservations are written only after every check passed, so a rejected item
                // leaves no partial reservations.
                foreach (var bedienauftrag in stellauftrag.GetBedienauftraege())
                {
                    var zustand = FeldElementeManager.GetInstance().GetFeldelementZustand(await bedienauftrag.GetElement().GetElementName(false));
                    Tool.Debug.WriteLine("Bearbeite Auftrag " + zustand.Id + ": " + zustand.GetTextValue("ReserviertAuftrag", "") + " - " + bedienauftrag.GetElement().GetElementName(false));

                    // A WeicheStellen stores its Umstellen value. When it is for flank protection
                    // it sets Flankenschutz instead of claiming ReserviertAuftrag with this item's
                    // identification.
                    if (bedienauftrag is WeicheStellen)
                    {
                        Tool.Debug.WriteLine("bedienauftrag is WeicheStellen");
                        zustand.SetValue("ReserviertUmstellen", (bedienauftrag as WeicheStellen)!.Umstellen);

                        if ((bedienauftrag as WeicheStellen)!.Flankenschutz)
                        {
                            Tool.Debug.WriteLine("ReserviertFlankenschutz");
                            zustand.SetValue("Flankenschutz", true);
                        }
                        else
                        {
                            Tool.Debug.WriteLine("bedienauftrag ReserviertFahrstrasse");
                            zustand.SetValue("ReserviertAuftrag", stellauftrag.GetIdentifikation());
                        }
                    }
                    else
                    {
                        Tool.Debug.WriteLine("bedienauftrag ReserviertFahrstrasse");
                        zustand.SetValue("ReserviertAuftrag", stellauftrag.GetIdentifikation());
                    }
                    
                    // Each state is saved right after it changes, before the item moves on to the
                    // processor.
                    Database.SaveRecord(zustand);
                }

                _server.StellauftragProcessor.Enqueue(stellauftrag);
                Thread.Sleep(1000);

                _server.SendMessage(stellauftrag.GetSenderStream(), "VQ " + stellauftrag.GetBefehl());
            }
        }
        catch (OperationCanceledException)
        {
            // normal beim Stop
        }
    }

    public void Stop()
    {
        // Cancelling wakes the blocked consumer; CompleteAdding makes any later Enqueue throw
        // InvalidOperationException.
        _cts.Cancel();
        _queue.CompleteAdding();
    }
}
