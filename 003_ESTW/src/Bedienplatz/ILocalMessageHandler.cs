/*
 * Server message handler that can also set an element's selection state.
 */
using ESTW.Bedienplatz.Element.Status;

namespace ESTW.Bedienplatz
{
    public interface ILocalMessageHandler : IServerMessageHandler
    {
        bool SetAusgewaehlt(string element, AuswahlStatus typ, int option);
    }
}
