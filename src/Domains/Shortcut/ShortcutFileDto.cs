using Newtonsoft.Json;
using System.Collections.Generic;

namespace PigmentsCore.Domains.Shortcut
{
    /// <summary>
    /// Data transfer object for persisted shortcut assignments.
    /// </summary>
    public class ShortcutFileDto
    {
        /// <summary>
        /// Version decides which migration steps run; a file without this property reads as version
        /// 0.
        /// </summary>
        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("shortcuts")]
        public List<ColorShortcut> Shortcuts { get; set; } = new();
    }
}
