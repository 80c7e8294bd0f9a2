/*
 * Shows the instance picker before the database loads; a false or missing dialog result is
 * returned as false.
 */
using Shared;
using DBAdmin.Views;

namespace DBAdmin;

public partial class App : BaseApplication
{
    protected override bool OnBeforeDatabaseLoad()
    {
        var window = new InstanceSelectWindow();
        return window.ShowDialog().GetValueOrDefault();
    }
}
