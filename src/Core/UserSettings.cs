/*
 * Loads, migrates and persists the user's default library choices, transparency flags and shortcut
 * toggle as a single JSON file, exposed through one lazily created instance. The first access to
 * Instance runs the constructor, which ensures the config folder exists and then calls
 * LoadSettings. If no config file exists, the application data folder is backed up and the color,
 * rule and shortcut stores migrate before the defaults are written. Every public setter updates
 * its property and then rewrites the whole file through SaveSettings and SaveDto, which serialize
 * under a write lock.
 */
using Newtonsoft.Json;
using PigmentsCore.Domains.Colors;
using System;
using System.IO;
using System.Threading;

namespace PigmentsCore.Core
{
    /// <summary>
    /// Represents the user settings, such as library paths and visual preferences.
    /// It is a singleton implementation
    /// </summary>
    public sealed class UserSettings
    {
        /// <summary>
        /// The factory runs only on the first read of Instance, so the file load and any migration
        /// happen then rather than at type load.
        /// </summary>
        private static readonly Lazy<UserSettings> _instance = new(() => new UserSettings());

        /// <summary>
        /// Computed once when the type is initialized, so the path is fixed for the whole process.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine(PigmentPaths.GetOrCreateApplicationDataPath(), "Config", "UserSettings.json");

        public static UserSettings Instance => _instance.Value;

        /// <summary>
        /// Stamped into every saved file; files that report a lower version are raised to this
        /// value and rewritten.
        /// </summary>
        private const int CurrentVersion = 1;

        // Default color libraries
        public string DefaultColorLib { get; private set; } = "DefaultColorLib";
        /// <summary>
        /// Group, panel and swatch defaults start as the same color library; gradients use a
        /// separate name.
        /// </summary>
        public string DefaultGroupLib { get; private set; } = "DefaultColorLib";
        public string DefaultPanelLib { get; private set; } = "DefaultColorLib";
        public string DefaultSwatchesLib { get; private set; } = "DefaultColorLib";
        public string DefaultGradientLib { get; private set; } = "DefaultGradientLib";

        public bool ZeroTransparencyForSwatches { get; private set; } = false;
        public bool ZeroTransparencyForPanels { get; private set; } = false;

        /// <summary>
        /// Held only while the file is being written in SaveDto.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new();

        public bool ShortcutsEnabled { get; private set; } = true;


        /// <summary>
        /// Maps the on-disk JSON keys to the settings. The swatch property is saved under
        /// "defaultSwatchLib", singular.
        /// </summary>
        private class UserSettingsDto
        {
            [JsonProperty("version")]
            public int Version { get; set; }
            [JsonProperty("defaultColorLib")]
            public string DefaultColorLib { get; set; } = string.Empty;
            [JsonProperty("defaultGroupLib")]
            public string DefaultGroupLib { get; set; } = string.Empty;
            [JsonProperty("defaultPanelLib")]
            public string DefaultPanelLib { get; set; } = string.Empty;
            [JsonProperty("defaultSwatchLib")]
            public string DefaultSwatchLib { get; set; } = string.Empty;
            [JsonProperty("defaultGradientLib")]
            public string DefaultGradientLib { get; set; } = string.Empty;
            [JsonProperty("zeroTransparencyForSwatches")]
            public bool ZeroTransparencyForSwatches { get; set; } = false;
            [JsonProperty("zeroTransparencyForPanels")]
            public bool ZeroTransparencyForPanels { get; set; } = false;
            [JsonProperty("shortcutsEnabled")]
            public bool ShortcutsEnabled { get; set; } = false;
        }

        /// <summary>
        /// The folder must exist before LoadSettings, because every branch there may write
        /// ConfigPath.
        /// </summary>
        private UserSettings()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
            LoadSettings();
        }
        /// <summary>
        /// Copies the top-level files of the application data folder into Backup/&lt;timestamp&gt;,
        /// then deletes ColorDefaults.json from the root. Subfolders are not copied.
        /// </summary>
        private static void BackupPigmentsRoot()
        {


            string appDir = PigmentPaths.GetOrCreateApplicationDataPath();

            string[] files = Directory.GetFiles(appDir, "*", SearchOption.TopDirectoryOnly);

            // An empty folder, or one holding only .DS_Store, has nothing worth backing up, so no
            // backup folder is created.
            if (files.Length == 0 || (files.Length == 1 && Path.GetFileName(files[0]) == ".DS_Store"))
            {
                return;
            }

            // The folder is named to the second. A second backup within the same second reuses the
            // folder, and overwrite: true replaces the earlier copies.
            string backupDir = Path.Combine(
                appDir,
                "Backup",
                DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture)
            );

            Directory.CreateDirectory(backupDir);

            foreach (string file in files)
            {
                string destinationPath = Path.Combine(backupDir, Path.GetFileName(file));
                File.Copy(file, destinationPath, overwrite: true);
            }

            // The deletion comes after the copy loop, so a root ColorDefaults.json survives in the
            // backup while the original is removed.
            string colorDefaultsPath = Path.Combine(appDir, "ColorDefaults.json");
            if (File.Exists(colorDefaultsPath))
            {
                File.Delete(colorDefaultsPath);
            }
        }

        /// <summary>
        /// Fills the public properties from the file, from defaults, or from a fresh migration,
        /// then replaces blank library names with the built-in names.
        /// </summary>
        private void LoadSettings()
        {
            // Built from the property initializers, since no file has been read yet, so it holds
            // the initial values.
            var defaults = new UserSettingsDto
            {
                Version = CurrentVersion,
                DefaultColorLib = DefaultColorLib,
                DefaultGroupLib = DefaultGroupLib,
                DefaultPanelLib = DefaultPanelLib,
                DefaultSwatchLib = DefaultSwatchesLib,
                DefaultGradientLib = DefaultGradientLib,
                ZeroTransparencyForSwatches = ZeroTransparencyForSwatches,
                ZeroTransparencyForPanels = ZeroTransparencyForPanels,
                ShortcutsEnabled = ShortcutsEnabled
            };

            UserSettingsDto dto;

            // A missing config file marks a pre-V1 install. Backing up comes first so files are
            // copied before the stores migrate them.
            if (!File.Exists(ConfigPath))
            {
                // Secure Pigments Folder that is pre V1
                BackupPigmentsRoot();

                // Migrate Color Libraries
                ColorStore.MigratePreV1();
                Domains.Rules.RuleStore.MigratePreV1();
                Domains.Shortcut.ShortcutStore.MigratePreV1();

                // Written only after all three migrations return. If one throws, no file is
                // created and the next load takes this branch again.
                SaveDto(defaults);
                dto = defaults;
            }
            else
            {
                try
                {
                    dto = JsonConvert.DeserializeObject<UserSettingsDto>(File.ReadAllText(ConfigPath))
                          ?? throw new JsonException("Invalid settings file");

                    // A file with version 0, or with no version key, becomes 1 and is rewritten
                    // with its other fields unchanged. A higher version is kept as read.
                    if (dto.Version < CurrentVersion)
                    {
                        dto.Version = CurrentVersion;
                        SaveDto(dto);
                    }
                }
                catch (Exception)
                {
                    // Any read, parse or rewrite failure, including a literal "null" file,
                    // discards the stored file and replaces it with the defaults.
                    dto = defaults;
                    SaveDto(dto);
                }
            }

            // Null, empty or whitespace names fall back. For example, a stored "  " becomes
            // "DefaultColorLib".
            DefaultColorLib = string.IsNullOrWhiteSpace(dto.DefaultColorLib) ? "DefaultColorLib" : dto.DefaultColorLib;
            DefaultGroupLib = string.IsNullOrWhiteSpace(dto.DefaultGroupLib) ? "DefaultColorLib" : dto.DefaultGroupLib;
            DefaultPanelLib = string.IsNullOrWhiteSpace(dto.DefaultPanelLib) ? "DefaultColorLib" : dto.DefaultPanelLib;
            DefaultSwatchesLib = string.IsNullOrWhiteSpace(dto.DefaultSwatchLib) ? "DefaultColorLib" : dto.DefaultSwatchLib;
            DefaultGradientLib = string.IsNullOrWhiteSpace(dto.DefaultGradientLib) ? "DefaultGradientLib" : dto.DefaultGradientLib;
            ZeroTransparencyForSwatches = dto.ZeroTransparencyForSwatches;
            ZeroTransparencyForPanels = dto.ZeroTransparencyForPanels;
            ShortcutsEnabled = dto.ShortcutsEnabled;
        }

        /// <summary>
        /// Returns true with libName when the color store has it. Otherwise returns false and
        /// supplies DefaultColorLib, for example "Foo" gives false and "DefaultColorLib".
        /// </summary>
        public bool TryGetValidLibrary(string libName, out string validLib)
        {
            if (ColorStore.Instance.LibraryExists(libName))
            {
                validLib = libName;
                return true;
            }

            validLib = DefaultColorLib;
            return false;
        }

        /// <summary>
        /// Serializes the given DTO as indented JSON and replaces the whole file under the write
        /// lock.
        /// </summary>
        private void SaveDto(UserSettingsDto dto)
        {
            _lock.EnterWriteLock();
            try
            {
                var json = JsonConvert.SerializeObject(dto, Formatting.Indented);
                File.WriteAllText(ConfigPath, json);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Snapshots every current property into a new DTO, so each setter rewrites all settings,
        /// not only the one it changed.
        /// </summary>
        private void SaveSettings()
        {
            var dto = new UserSettingsDto
            {
                Version = CurrentVersion,
                DefaultColorLib = DefaultColorLib,
                DefaultGroupLib = DefaultGroupLib,
                DefaultPanelLib = DefaultPanelLib,
                DefaultGradientLib = DefaultGradientLib,
                DefaultSwatchLib = DefaultSwatchesLib,
                ZeroTransparencyForSwatches = ZeroTransparencyForSwatches,
                ZeroTransparencyForPanels = ZeroTransparencyForPanels,
                ShortcutsEnabled = ShortcutsEnabled
            };

            SaveDto(dto);
        }


        public void SetDefaultColorLib(string libName)
        {
            // An unchanged name returns before the existence check, so neither a check nor a save
            // happens.
            if (libName == DefaultColorLib) return;
            // The group, panel and swatch setters below also validate against the color store.
            if (!ColorStore.Instance.LibraryExists(libName)) throw new Exception("The library does not exist");
            DefaultColorLib = libName;
            SaveSettings();
        }

        public void SetDefaultGroupLib(string libName)
        {
            if (libName == DefaultGroupLib) return;
            if (!ColorStore.Instance.LibraryExists(libName)) throw new Exception("The library does not exist");
            DefaultGroupLib = libName;
            SaveSettings();
        }

        public void SetDefaultPanelLib(string libName)
        {
            if (libName == DefaultPanelLib) return;
            if (!ColorStore.Instance.LibraryExists(libName)) throw new Exception("The library does not exist");
            DefaultPanelLib = libName;
            SaveSettings();
        }

        public void SetDefaultSwatchLib(string libName)
        {
            if (libName == DefaultSwatchesLib) return;
            if (!ColorStore.Instance.LibraryExists(libName)) throw new Exception("The library does not exist");
            DefaultSwatchesLib = libName;
            SaveSettings();
        }

        public void SetDefaultGradientLib(string libName)
        {
            if (libName == DefaultGradientLib) return;
            // Gradient names are checked against the gradient store instead.
            if (!GradientStore.Instance.LibraryExists(libName)) throw new Exception("The library does not exist");
            DefaultGradientLib = libName;
            SaveSettings();
        }

        /// <summary>
        /// The boolean setters save on every call, even when the value is unchanged.
        /// </summary>
        public void SetZeroTransparencyForSwatches(bool enabled)
        {
            ZeroTransparencyForSwatches = enabled;
            SaveSettings();
        }

        public void SetZeroTransparencyForPanels(bool enabled)
        {
            ZeroTransparencyForPanels = enabled;
            SaveSettings();
        }

        public void SetShortcutsEnabled(bool enabled)
        {
            ShortcutsEnabled = enabled;
            SaveSettings();
        }
    }

}
