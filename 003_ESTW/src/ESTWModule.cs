/*
 * A lazily created singleton kept in the inherited _instance; the three fields hold setting key
 * names.
 */
using Shared;
using Shared.Database;

namespace ESTW;

public class ESTWModule : AbstractBaseModule
{
    public static new ESTWModule GetInstance()
    {
        _instance ??= new ESTWModule();

        return (ESTWModule) _instance;
    }

    public string Settings_Kurzbezeichnung = "Kurzbezeichnung";
    public string Settings_Langebezeichnung = "Langebezeichnung";
    public string Settings_Betreiber = "Betreiber";
}
