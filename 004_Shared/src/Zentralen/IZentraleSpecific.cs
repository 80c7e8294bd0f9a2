/*
 * Requires each command station type to build itself from a settings Record through a static
 * Create.
 */
using Shared.Database;
using Shared.Database.Driver;

using Shared.Zentralen.Events;

namespace Shared.Zentralen
{
    public interface IZentraleSpecific<T> : IZentrale where T : IZentraleSpecific<T>
    {
        static abstract T Create(Record settings);
    }
}
