using System.Diagnostics;
using System.Windows;

namespace Shared
{
    /// <summary>
    /// Restarts the running program: starts its executable anew (as administrator when asked) and
    /// shuts this instance down, which runs the application's exit path (database shutdown).
    /// </summary>
    public static class ApplicationHelper
    {
        public static void Restart(bool asAdministrator)
        {
            Process.Start(new ProcessStartInfo(Environment.ProcessPath)
            {
                UseShellExecute = true,
                Verb = asAdministrator ? "runas" : ""
            });
            Application.Current.Shutdown();
        }
    }
}
