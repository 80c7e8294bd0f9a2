/*
 * Contract for handling server messages. Each setter addresses an element by name and applies one
 * kind of state, such as track status, train number, track lock, switch position, flank
 * protection, switching lock, signal aspect, signal lock or level crossing state, and returns a
 * bool. The handler also exposes its record and main canvas.
 */
using System.Windows.Controls;

using ESTW.Bedienplatz.Element.Status;
using Shared.Database;

namespace ESTW.Bedienplatz
{
    public interface IServerMessageHandler
    {
        Record GetRecord();
        Canvas GetMainCanvas();

        bool SetStatusGleis(string element, GleisStatus status, int option = 0);
        bool SetZugnummer(string element, string zugnummer);
        bool SetGleisGesperrt(string element, string text);
        bool SetUmgestellt(string element, bool umgestellt);
        bool SetFlankenschutz(string element, bool flankenschutz);
        bool SetUmstellenGesperrt(string element, bool gesperrt);
        bool SetSignalBild(string element, SignalStatus hauptsignalStatus, SignalStatus vorsignalStatus);
        bool SetSignalGesperrt(string element, bool gesperrt);
        bool SetBüStatus(string element, BÜStatus status);

    }
}
