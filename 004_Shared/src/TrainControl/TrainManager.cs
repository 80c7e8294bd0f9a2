/*
 * Keeps a single lazily created list of trains; adding a train already listed or removing one not
 * listed changes nothing and raises no event.
 */
namespace Shared.TrainControl
{
    /// <summary>
    /// The registry of the trains under control; ZuegeChanged fires on every add and remove.
    /// </summary>
    public class TrainManager
    {
        private static TrainManager _instance;
        private readonly List<Train> _zuege = new();

        public event EventHandler ZuegeChanged;

        public static TrainManager GetInstance() => _instance ??= new TrainManager();

        public void AddZug(Train zug)
        {
            if (!_zuege.Contains(zug))
            {
                _zuege.Add(zug);
                ZuegeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RemoveZug(Train zug)
        {
            if (_zuege.Remove(zug))
            {
                ZuegeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns a snapshot copy, so callers can iterate while trains are added or removed.
        /// </summary>
        public IEnumerable<Train> GetZuege() => _zuege.ToList();
    }
}
