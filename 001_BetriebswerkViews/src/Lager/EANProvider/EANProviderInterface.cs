/*
 * Declares an asynchronous lookup from an EAN string to a product name, which may be null.
 */
using System.Threading.Tasks;

namespace Betriebswerk.Views.Lager.EANProvider
{
    public interface EANProviderInterface
    {
        Task<string?> GetProductName(string ean);
    }
}
