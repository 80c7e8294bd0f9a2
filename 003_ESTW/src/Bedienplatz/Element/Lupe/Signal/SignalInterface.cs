/*
 * Contract for a signal element: asynchronous name lookup, its record, selection, main and distant
 * aspects set together, and a switching lock. It also has queries for which signal parts it has or
 * can show.
 */
using System.Threading.Tasks;
using ESTW.Bedienplatz.Element.Status;
using Shared.Database;

namespace ESTW.Bedienplatz.Element.Lupe.Signal
{
    public interface SignalInterface
    {
        Task<string> GetElementName(bool useIdWhenEmpty = false);

        Record GetRecord();

        void SetAusgewaehlt(AuswahlStatus auswahlStatus, int option = 0);

        void SetSignalbild(SignalStatus hauptsignalStatus, SignalStatus vorsignalStatus);

        void SetStellenGesperrt(bool gesperrt);

        bool KannHauptsignal();

        bool HatVorsignal();
        bool KannVorsignal();
        bool KannSperrsignal();
    }
}
