/*
 * Persists rule data as JSON: Load parses the whole file into a RuleFileDto, and Save replaces the
 * file with indented JSON.
 */
using Newtonsoft.Json;
using System.IO;

namespace PigmentsCore.Domains.Rules
{
    /// <summary>
    /// File-based serializer for color auto rules.
    /// </summary>
    internal class FileRuleSerializer : IRuleSerializer
    {
        public RuleFileDto Load(string path)
        {
            string json = File.ReadAllText(path);
            // A file holding only JSON null deserializes to null, which is reported as a
            // JsonException.
            return JsonConvert.DeserializeObject<RuleFileDto>(json)
                   ?? throw new JsonException("Invalid rule file format.");
        }

        public void Save(string path, RuleFileDto dto)
        {
            string json = JsonConvert.SerializeObject(dto, Formatting.Indented);
            File.WriteAllText(path, json);
        }
    }
}
