/*
 * Persists shortcut assignments as JSON: Load parses the whole file into a ShortcutFileDto, and
 * Save creates or overwrites the file with indented JSON.
 */
using Newtonsoft.Json;
using System.IO;

namespace PigmentsCore.Domains.Shortcut
{
    /// <summary>
    /// File-based serializer for shortcut assignments.
    /// </summary>
    internal class FileShortcutSerializer : IShortcutSerializer
    {
        public ShortcutFileDto Load(string path)
        {
            string json = File.ReadAllText(path);
            // JSON null yields no DTO, so it is rejected with a JsonException rather than
            // returned.
            return JsonConvert.DeserializeObject<ShortcutFileDto>(json)
                   ?? throw new JsonException("Invalid shortcut file format.");
        }

        public void Save(string path, ShortcutFileDto dto)
        {
            string json = JsonConvert.SerializeObject(dto, Formatting.Indented);
            File.WriteAllText(path, json);
        }
    }
}
