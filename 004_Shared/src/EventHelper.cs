using System.Runtime.CompilerServices;
using System.Windows;

namespace Shared
{
    public static class EventHelper
    {
        /// <summary>
        /// Queues the action on the WPF dispatcher of the running application, or runs it at once
        /// when called on that thread, when there is no application or WPF is not loaded at all.
        /// </summary>
        public static void InvokeOnUIThread(Action action)
        {
            if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework"))
            {
                InvokeOnDispatcher(action);
            }
            else
            {
                action();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InvokeOnDispatcher(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }
    }
}
