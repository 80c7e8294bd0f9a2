using System.Windows;

namespace Shared
{
    /// <summary>
    /// Common base of the suite's windows: the owner (null allowed) centres the window over it.
    /// </summary>
    public class BaseWindow : Window
    {
        public BaseWindow(Window owner)
        {
            if (owner != null && owner != this && owner.IsLoaded)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
    }
}
