/*
 * Components run at startup through Initialize, which receives the logger for messages.
 */
using System.Threading.Tasks;

namespace Shared.Views.ApplicationLoader
{
    public interface IOnStartupInitializationComponent
    {
        Task Initialize(IApplicationLogger loader);
    }
}
