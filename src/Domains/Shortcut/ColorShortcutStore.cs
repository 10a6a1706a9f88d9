using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;

namespace PigmentsCore.Domains.Shortcut
{
    /// <summary>
    /// Represents a single shortcut-to-color assignment.
    /// </summary>
    [JsonObject]
    public class ColorShortcut : IEquatable<ColorShortcut>
    {
        /// <summary>
        /// The UI color for this shortcut.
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
            // The color name is taken from ColorName, not from the color, so the serialized name
            // always follows ColorName.
            get => ColorData.FromDrawingColor(Color, ColorName);
            // Only R, G, B and A come across on deserialization; the name in colorData is dropped,
            // and colorName is read into ColorName separately.
            set => Color = value.ToDrawingColor();
        }

        /// <summary>
        /// The human-readable name of the color.
        /// Used for lookups and UI display.
        /// </summary>
        [JsonProperty("colorName")]
        public string ColorName { get; set; } = string.Empty;

        /// <summary>
        /// The library that this color belongs to.
        /// </summary>
        [JsonProperty("library")]
        public string Library { get; set; } = string.Empty;

        /// <summary>
        /// The shortcut string that triggers this color (e.g., "c1").
        /// </summary>
        [JsonProperty("shortcut")]
        public string Shortcut { get; set; } = string.Empty;

        /// <summary>
        /// Default constructor required for JSON deserialization.
        /// </summary>
        public ColorShortcut() { }

        /// <summary>
        /// Private constructor used internally to create an initialized instance.
        /// </summary>
        private ColorShortcut(string shortcut, string library, string colorName, System.Drawing.Color color)
        {
            Shortcut = shortcut;
            Library = library;
            ColorName = colorName;
            Color = color;
        }

        /// <summary>
        /// Returns a formatted string for display purposes (UI dropdowns, lists, etc.).
        /// </summary>
        public string GetDisplayText() => $"{Shortcut}: {ColorName} ({Library})";

        /// <summary>
        /// Equality compares shortcut, library and color name only; two assignments that differ
        /// only in RGBA count as equal. GetHashCode is not overridden here, so hashed collections
        /// do not follow this equality.
        /// </summary>
        public bool Equals(ColorShortcut? other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Shortcut == other.Shortcut && Library == other.Library && ColorName == other.ColorName;
        }

        /// <summary>
        /// Returns a human-readable string representation of this shortcut.
        /// Used in UI lists and dropdowns.
        /// </summary>
        public override string ToString() => GetDisplayText();
    }


    /// <summary>
    /// Manages persistence and retrieval of color shortcuts independent of Rhino's document/user text.
    /// Uses a JSON file.
    /// </summary>
    public sealed class ColorShortcutStore
    {
        /// <summary>
        /// The dictionary is keyed by the shortcut string, so each shortcut maps to at most one
        /// color.
        /// </summary>
        private readonly ConcurrentDictionary<string, ColorShortcut> _shortcuts;
        private readonly string _settingsPath;

        /// <summary>
        /// Private constructor ensures singleton pattern with lazy initialization.
        /// </summary>
        private ColorShortcutStore()
        {
            _shortcuts = new ConcurrentDictionary<string, ColorShortcut>();

            // Use a generic app data folder for settings
            _settingsPath = Path.Combine(PigmentPaths.GetOrCreateApplicationDataPath(), "shortcuts.json");

            LoadShortcuts();
        }


        private void LoadShortcuts()
        {
            // A missing file leaves the store empty and nothing is written to disk.
            if (!File.Exists(_settingsPath))
                return;

            try
            {
                List<ColorShortcut>? data = JsonConvert.DeserializeObject<List<ColorShortcut>>(File.ReadAllText(_settingsPath));
                data ??= new List<ColorShortcut>();

                // Entries are cleared only after deserialization succeeds, so a read or parse
                // error keeps whatever was loaded before.
                _shortcuts.Clear();
                // When the same shortcut appears more than once in the file, the last entry wins.
                foreach (ColorShortcut sc in data)
                {
                    // Use the shortcut string as the key
                    _shortcuts[sc.Shortcut] = sc;
                }
            }
            catch (Exception)
            {
            }
        }




        // Singleton instance only
        private static readonly Lazy<ColorShortcutStore> _instance = new Lazy<ColorShortcutStore>(() => new ColorShortcutStore());
    }
}
