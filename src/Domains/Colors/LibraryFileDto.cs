/*
 * Shape of one library file in JSON: a format version, the library name and its colors keyed by
 * name, under lowercase keys.
 */
namespace PigmentsCore.Domains.Colors
{
    // === DTO for file format (versioned) ===
    public class LibraryFileDto
    {
        [Newtonsoft.Json.JsonProperty("version")]
        public int Version { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [Newtonsoft.Json.JsonProperty("colors")]
        public Dictionary<string, ColorData> Colors { get; set; } = new();
    }
}
