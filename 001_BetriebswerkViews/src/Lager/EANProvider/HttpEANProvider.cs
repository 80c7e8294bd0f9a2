using Shared.Settings;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Betriebswerk.Views.Lager.EANProvider
{
    /// <summary>
    /// Looks an EAN up at a web service whose address is a Lager setting ("{ean}" in it is replaced
    /// by the EAN, else the EAN is appended). The service answers JSON, an object or a list whose
    /// first entry has the product's "name"; "Not found" (404), an "error" entry or no name means
    /// unknown. Without an address the provider knows no product.
    /// </summary>
    public abstract class HttpEANProvider : EANProviderInterface
    {
        private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(20) };

        protected abstract string GetSettingsKey();

        public async Task<string?> GetProductName(string ean)
        {
            string address = SettingsStore.GetStringValue(GetSettingsKey(), "");
            if (address == "")
                return null;
            string url = address.Contains("{ean}") ? address.Replace("{ean}", Uri.EscapeDataString(ean)) : address + Uri.EscapeDataString(ean);

            using var response = await Client.GetAsync(url);
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;
            response.EnsureSuccessStatusCode();

            using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            var entry = json.RootElement;
            if (entry.ValueKind == JsonValueKind.Array)
            {
                if (entry.GetArrayLength() == 0)
                    return null;
                entry = entry[0];
            }
            if (entry.ValueKind != JsonValueKind.Object || entry.TryGetProperty("error", out _)
                || !entry.TryGetProperty("name", out var name) || name.ValueKind != JsonValueKind.String)
                return null;
            return string.IsNullOrWhiteSpace(name.GetString()) ? null : name.GetString().Trim();
        }
    }

    /// <summary>
    /// The model railway shop Seyfried.
    /// </summary>
    public class Seyfried : HttpEANProvider
    {
        protected override string GetSettingsKey() => LagerModule.Settings_EANSeyfried;
    }

    /// <summary>
    /// The electronics shop Elriwa.
    /// </summary>
    public class ElriwaEANProvider : HttpEANProvider
    {
        protected override string GetSettingsKey() => LagerModule.Settings_EANElriwa;
    }

    /// <summary>
    /// The EAN database EAN-Search (its token goes into the address).
    /// </summary>
    public class EANSearchProvider : HttpEANProvider
    {
        protected override string GetSettingsKey() => LagerModule.Settings_EANSearch;
    }
}
