using System;

namespace ESTW.Bedienplatz.Element.Lupe.Gleis
{
    /// <summary>
    /// One track end in the coordinate list of a Lupe: the track it belongs to and the neighbour
    /// slot of that end, read and written through the given delegates.
    /// </summary>
    public class GleisEntry
    {
        private readonly Action<GleisInterface> _set;
        private readonly Func<GleisInterface> _get;

        public GleisInterface Gleis { get; }

        public GleisEntry(GleisInterface gleis, Action<GleisInterface> set, Func<GleisInterface> get)
        {
            Gleis = gleis;
            _set = set;
            _get = get;
        }

        public GleisInterface Get()
        {
            return _get();
        }

        public void Set(GleisInterface nachbar)
        {
            _set(nachbar);
        }
    }
}
