/*
 * Creates one DBAdminModule on the first call, keeps it in the shared base field and returns it
 * cast.
 */
namespace DBAdmin;

using Shared;

public class DBAdminModule : AbstractBaseModule
{
    public static new DBAdminModule GetInstance()
    {
        if (_instance == null)
        {
            _instance = new DBAdminModule();
        }

        return (DBAdminModule)_instance;
    }
}
