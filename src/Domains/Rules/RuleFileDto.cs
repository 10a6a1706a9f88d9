using Newtonsoft.Json;
using System.Collections.Generic;

namespace PigmentsCore.Domains.Rules
{
    /// <summary>
    /// Data transfer object for persisted color auto rules.
    /// </summary>
    public class RuleFileDto
    {
        /// <summary>
        /// Version is compared with the target version during migration; when it is absent it reads
        /// as 0.
        /// </summary>
        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("rules")]
        public List<ColorRule> Rules { get; set; } = new();
    }
}
