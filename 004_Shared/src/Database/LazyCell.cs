using System.Threading.Tasks;

namespace Shared.Database;

public class LazyCell : Cell
{
    private Record _lazyValue;
    private bool _initialized;

    public LazyCell()
    {
        // A new ID or target (SetValue) points to another record, so the cached one is dropped.
        PropertyChanged += (_, _) => _initialized = false;
    }

    public Record LazyValue
    {
        get
        {
            // Both found and missing results are cached, so a missing relation is not looked up
            // again.
            if (!_initialized)
            {
                // Blocks the calling thread on the async load; running it on the thread pool keeps
                // it off the caller's synchronization context.
                _lazyValue = Task.Run(async () => await Database.LoadRecord(Target, Value.ToString(), true)).GetAwaiter().GetResult();
                _initialized = true;
            }
            return _lazyValue;
        }
    }
}
