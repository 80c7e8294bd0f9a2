/*
 * Describes one release in the update manifest's JSON array. The snake_case keys map to these
 * properties, and Size and Md5 feed the package verification.
 */
using System.Text.Json.Serialization;

namespace Updater
{
    public class ManifestEntry
    {
        [JsonPropertyName("version")]
        public string? Version { get; set; }

        [JsonPropertyName("build_date")]
        public string? BuildDate { get; set; }

        [JsonPropertyName("url")]
        public string? Url { get; set; }

        [JsonPropertyName("size")]
        public long Size { get; set; }

        [JsonPropertyName("md5")]
        public string? Md5 { get; set; }
    }
}
