/*
 * Common access to a rolling-stock item. Read-only values are its database record, class and class
 * record, address, GetLOA and maximum speed, its decoder, and the speed steps to measure. Read and
 * write pairs cover the decoder value, CV set read and write versions, last CV read and write
 * markers, minimal and maximal motor values, and the Kurve and Initiale Kurve written markers,
 * which are strings.
 */
using Shared.Database;
using System.Collections.Generic;
using System.Text;

namespace Shared.TrainControl.RollingStock
{
    public interface IRollingStockBase
    {
        int GetLOA();
        int GetMaximumSpeed();
        Shared.Database.Record GetRecord();
        int GetAdresse();
        string GetClass();
        Shared.Database.Record GetClassRecord();
        Shared.Decoder.DecoderInterface GetDecoder();
        string GetDecoderValue();
        void SetDecoderValue(string decoder);
        int GetCvSetWriteVersion();
        void SetCvSetWriteVersion( int version);
        int GetCvSetReadVersion();
        void SetCvSetReadVersion(int version);

        string GetLastCVRead();
        void SetLastCVRead(string lastRead);

        string GetLastCVWrite();
        void SetLastCVWrite(string lastWrite);

        int GetMinimalerMotorwert();
        void SetMinimalerMotorwert(int value);
        int GetMaximalerMotorwert();
        void SetMaximalerMotorwert(int value);
        string GetKurveGeschrieben();
        void SetKurveGeschrieben(string value);

        string GetInitialeKurveGeschrieben();
        void SetInitialeKurveGeschrieben(string value);

        List<int> GetFahrstufenMessen();

    }
}
