/*
 * Runs queued orders in the background on a fixed pool of worker tasks that all read from one
 * shared channel and execute each order against the same server object. Callers add orders with
 * Enqueue, which returns false instead of waiting, or EnqueueAsync, which waits for room when the
 * channel is bounded. StopAsync closes the channel so workers drain what is left and exit,
 * optionally cancelling them once a grace period runs out. DisposeAsync cancels at once and waits
 * for the workers to end.
 */
using ESTW.UZ.Stellauftrag;
using System.Threading.Channels;

namespace ESTW.UZ
{
    public sealed class StellauftragProcessor : IAsyncDisposable
    {
        public int DegreeOfParallelism { get; }

        private readonly Channel<StellauftragInterface> _channel;
        private readonly Task[] _workers;
        private readonly CancellationTokenSource _cts = new();
        private readonly UZRechner _server;

        public StellauftragProcessor(UZRechner server, int degreeOfParallelism = 4, bool bounded = false, int capacity = 10_000)
        {
            _server = server;
            // Zero or negative values are rejected because the pool would have no worker to read
            // the channel.
            if (degreeOfParallelism <= 0) throw new ArgumentOutOfRangeException(nameof(degreeOfParallelism));
            DegreeOfParallelism = degreeOfParallelism;

            // In bounded mode with Wait, once capacity orders are queued, EnqueueAsync waits and
            // Enqueue returns false; both modes allow many readers because every worker reads.
            _channel = bounded
                ? Channel.CreateBounded<StellauftragInterface>(new BoundedChannelOptions(capacity)
                {
                    SingleReader = false,
                    SingleWriter = false,
                    FullMode = BoundedChannelFullMode.Wait
                })
                : Channel.CreateUnbounded<StellauftragInterface>(new UnboundedChannelOptions
                {
                    SingleReader = false,
                    SingleWriter = false
                });

            _workers = new Task[degreeOfParallelism];
            for (int i = 0; i < degreeOfParallelism; i++)
            {
                // All workers share the one token from _cts, so a single Cancel stops the whole
                // pool.
                _workers[i] = Task.Run(() => WorkerLoopAsync(_cts.Token), _cts.Token);
            }
        }

        /// <summary>Sofort enqueuen (kein Await).</summary>
        public bool Enqueue(StellauftragInterface auftrag) => _channel.Writer.TryWrite(auftrag);

        /// <summary>Enqueue mit Backpressure-Semantik (Task vorhanden).</summary>
        public ValueTask EnqueueAsync(StellauftragInterface auftrag, CancellationToken ct = default)
            => _channel.Writer.WriteAsync(auftrag, ct);

        private async Task WorkerLoopAsync(CancellationToken ct)
        {
            try
            {
                // WaitToReadAsync returns false only once the writer is completed and the channel
                // is empty, which lets workers finish queued orders after StopAsync before
                // leaving.
                while (await _channel.Reader.WaitToReadAsync(ct).ConfigureAwait(false))
                {
                    // Takes every order already available before waiting again.
                    while (_channel.Reader.TryRead(out StellauftragInterface? auftrag))
                    {
                        try
                        {
                            await auftrag.Ausfuehren(_server, ct).ConfigureAwait(false);
                        }
                        catch (OperationCanceledException) when (ct.IsCancellationRequested)
                        {
                            // abbrechen
                        }
                        catch (Exception ex)
                        {
                            // Any other failure is logged and the loop goes on with the next
                            // order, so one failing order does not end the worker.
                            Console.Error.WriteLine($"StellauftragFahrstrasse-Fehler: {ex}");
                        }
                    }
                }
            }
            catch (OperationCanceledException) { /* shutdown */ }
        }

        /// <summary>Graceful: keine neuen Jobs, dann warten bis alles fertig ist.</summary>
        public async Task StopAsync(TimeSpan? gracePeriod = null)
        {
            _channel.Writer.TryComplete();

            if (gracePeriod is { } gp)
            {
                using var gpCts = new CancellationTokenSource(gp);
                // If the grace period ends first, cancelling the shared token makes workers stop
                // instead of draining the rest.
                try { await Task.WhenAll(_workers).WaitAsync(gpCts.Token); }
                catch (OperationCanceledException) { _cts.Cancel(); }
            }
            else
            {
                await Task.WhenAll(_workers);
            }
        }

        public async ValueTask DisposeAsync()
        {
            // Cancelling before completing the writer means queued orders are not run.
            _cts.Cancel();
            _channel.Writer.TryComplete();
            try { await Task.WhenAll(_workers).ConfigureAwait(false); } catch { /* ignorieren */ }
            // Disposed only after the workers have ended, since they still use its token.
            _cts.Dispose();
        }
    }
}
