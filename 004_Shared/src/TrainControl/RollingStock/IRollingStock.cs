/*
 * Requires each rolling-stock type to provide a static Create that builds it from a lok record and
 * a baureihe record.
 */
using Shared.Database;
using Shared.Decoder;
using Shared.TrainControl.RollingStock;
using Shared.Zentralen;

namespace Shared.TrainControl.RollingStock
{
    public interface IRollingStock<T> : IRollingStockBase where T: IRollingStock<T>
    {
        static abstract T Create(Record lok, Record baureihe);
    }

}
