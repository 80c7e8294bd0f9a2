/*
 * Receives messages one string at a time during startup and shutdown.
 */
namespace Shared.Views.ApplicationLoader
{
    public interface IApplicationLogger
    {
        void LogMessage(string message);
    }
}
