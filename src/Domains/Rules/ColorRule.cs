using Newtonsoft.Json;
using PigmentsCore.Domains.Colors;

namespace PigmentsCore.Domains.Rules
{
    /// <summary>
    /// Represents a rule that assigns a library color to groups whose name starts with a given prefix.
    /// </summary>
    [JsonObject]
    public class ColorRule
    {
        /// <summary>
        /// Default constructor required for JSON deserialization.
        /// </summary>
        public ColorRule() { }

        /// <summary>
        /// Creates an initialized rule.
        /// </summary>
        /// <param name="prefix">The group name prefix.</param>
        /// <param name="colorName">The color name to assign.</param>
        /// <param name="library">The library of the color.</param>
        /// <param name="fallbackColor">The color used when the library color is not available.</param>
        /// <param name="isEnabled">Whether the rule is enabled.</param>
        public ColorRule(string prefix, string colorName, string library, System.Drawing.Color fallbackColor, bool isEnabled = true)
        {
            // Prefix, ColorName and Library stay null when the parameterless constructor is used
            // and JSON does not supply them.
            Prefix = prefix;
            ColorName = colorName;
            Library = library;
            IsEnabled = isEnabled;
            Color = fallbackColor;
        }

        /// <summary>
        /// Looks up the rule's color in its library.
        /// </summary>
        /// <returns>The <see cref="ColorData"/> if found; otherwise, null.</returns>
        public ColorData? GetColorData()
        {
            // This uses the library's current color, not the stored Color, so edits to the library
            // show up here. It returns null when the library or the name is missing.
            if (ColorStore.Instance.TryGetColorFromLibrary(Library, ColorName, out ColorData? color))
                return color;
            return null;
        }

        /// <summary>
        /// The group name prefix this rule matches.
        /// </summary>
        [JsonProperty("prefix")]
        public string Prefix { get; set; }

        /// <summary>
        /// The name of the assigned color.
        /// </summary>
        [JsonProperty("colorName")]
        public string ColorName { get; set; }

        /// <summary>
        /// The library that the color belongs to.
        /// </summary>
        [JsonProperty("library")]
        public string Library { get; set; }

        /// <summary>
        /// Whether the rule is enabled.
        /// </summary>
        [JsonProperty("isEnabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// The stored color for this rule.
        /// Not serialized directly; see <see cref="ColorData"/>.
        /// </summary>
        [JsonIgnore]
        public System.Drawing.Color Color { get; set; }

        /// <summary>
        /// Serializable color information, including name and components (R, G, B, A).
        /// </summary>
        [JsonProperty("colorData", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public ColorData ColorData
        {
            // The serialized name is always ColorName, not any name the color may carry.
            get => ColorData.FromDrawingColor(Color, ColorName);
            // Deserializing colorData sets only Color; the name inside it is ignored.
            set => Color = value.ToDrawingColor();
        }

        /// <summary>
        /// Creates a copy of this rule.
        /// </summary>
        public ColorRule Clone() => new ColorRule(Prefix, ColorName, Library, Color, IsEnabled);
    }
}
