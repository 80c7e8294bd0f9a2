/*
 * Declares two contracts: a measuring view that reports speed step and direction and switches
 * between driving and programming mode asynchronously, and a model that receives measured values
 * by index.
 */
using System.Threading.Tasks;

namespace Betriebswerk.Views.Loks.Tools
{
    public interface IMessview
    {
        int GetFahrstufe();
        bool GetVorwaerts();
        Task ActivateFahren();
        Task ActivateProgrammieren();
    }

    public interface InterfaceMessungViewsModel
    {

        void SetMesswert(int index, int value);
        int GetFahrstufe();
    }
}
