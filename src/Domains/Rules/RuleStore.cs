using Newtonsoft.Json;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;

namespace PigmentsCore.Domains.Rules
{
    #region Migration Infrastructure
    /// <summary>
    /// Manages the application of all registered migrations for color rules.
    /// </summary>
    internal class RuleMigrationManager : IRuleMigrationManager
    {
        private readonly Dictionary<int, IRuleMigration> _steps;
        private readonly int _targetVersion;

        /// <summary>
        /// Creates the rule migration manager for applying migrations to rule data.
        /// </summary>
        /// <param name="migrations">The collection of registered rule migrations.</param>
        /// <param name="targetVersion">The target version to migrate to.</param>
        public RuleMigrationManager(IEnumerable<IRuleMigration> migrations, int targetVersion)
        {
            _targetVersion = targetVersion;
            // Each FromVersion may have only one step; a duplicate throws here.
            _steps = migrations.ToDictionary(m => m.FromVersion);
        }

        /// <summary>
        /// Migrates a rule file data object to the target version.
        /// </summary>
        /// <param name="dto">The rule data object to migrate.</param>
        /// <returns>The migrated rule data object.</returns>
        public RuleFileDto Migrate(RuleFileDto dto)
        {
            // Every step has to raise Version, or this loop never ends.
            while (dto.Version < _targetVersion)
            {
                // Migration stops early when no step exists for the current version.
                if (!_steps.TryGetValue(dto.Version, out IRuleMigration? step))
                    break;
                dto = step.Migrate(dto);
            }
            return dto;
        }
    }
    #endregion

    /// <summary>
    /// Constructs file paths for color auto rule storage in the local app data folder.
    /// </summary>
    internal class RulePaths
    {
        /// <summary>
        /// The full path to the color auto rules file.
        /// </summary>
        public string File { get; }

        /// <summary>
        /// Constructs paths for color auto rule storage.
        /// </summary>
        /// <param name="baseDir">The base app data folder (expected to exist).</param>
        public RulePaths(string baseDir)
        {
            // The Config directory is created here so that later saves can write to it.
            Directory.CreateDirectory(Path.Combine(baseDir, "Config"));
            File = Path.Combine(baseDir, "Config", "AutoColorRules.json");
        }
    }

    /// <summary>
    /// Singleton store for managing global color auto rules, including migration.
    /// </summary>
    public sealed class RuleStore
    {
        /// <summary>
        /// Current color auto rule file format version.
        /// </summary>
        private const int _currentVersion = 1;

        private readonly IRuleSerializer _serializer;
        private readonly IRuleMigrationManager _migrator;
        private readonly string _filePath;
        /// <summary>
        /// This list is shared with every DTO that gets saved, and RefreshFromFile replaces it.
        /// </summary>
        private List<ColorRule> _rules;

        // Singleton instance, thread-safe
        private static readonly Lazy<RuleStore> _instance = new Lazy<RuleStore>(() =>
            new RuleStore(
                new FileRuleSerializer(),
                new RuleMigrationManager(Enumerable.Empty<IRuleMigration>(), _currentVersion), // register migrations here if any
                new RulePaths(PigmentPaths.GetOrCreateApplicationDataPath()).File));

        /// <summary>
        /// Gets the singleton instance of the rule store.
        /// </summary>
        public static RuleStore Instance => _instance.Value;

        /// <summary>
        /// Reader/writer lock for thread safety.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new();

        /// <summary>
        /// Private constructor for singleton. Initializes and migrates the color auto rule file.
        /// </summary>
        /// <param name="serializer">The serializer for reading/writing color auto rules.</param>
        /// <param name="migrator">The migration manager for upgrading old rule files.</param>
        /// <param name="filePath">The path to the color auto rule file.</param>
        private RuleStore(IRuleSerializer serializer, IRuleMigrationManager migrator, string filePath)
        {
            _serializer = serializer;
            _migrator = migrator;
            _filePath = filePath;

            if (File.Exists(_filePath))
            {
                // A corrupt file makes the first Instance access throw.
                var dto = _serializer.Load(_filePath);
                dto = _migrator.Migrate(dto);
                _rules = dto.Rules ?? new List<ColorRule>();
                if (dto.Version < _currentVersion)
                {

                    // With no steps registered, this only stamps an older file as version 1 while
                    // keeping its rules as they are. A file from a newer version is left as it is.
                    SaveDto(new RuleFileDto { Version = _currentVersion, Rules = _rules });
                }
            }
            else
            {
                _rules = new List<ColorRule>();
                // Write a fresh file at the new version
                SaveDto(new RuleFileDto { Version = _currentVersion, Rules = _rules });
            }
        }

        /// <summary>
        /// Saves the provided rule data to file.
        /// </summary>
        /// <param name="dto">The rule data to persist.</param>
        private void SaveDto(RuleFileDto dto)
        {
            _serializer.Save(_filePath, dto);
        }

        /// <summary>
        /// Re-reads the rule assignment file from disk and updates the in-memory cache.
        /// Used to ensure the store is synchronized with external changes or file content.
        /// </summary>
        /// <remarks>
        /// This method will replace the current in-memory rules list with the contents of the file on disk.
        /// It does not perform migration or validation.
        /// </remarks>
        public void RefreshFromFile()
        {
            // The list is replaced under the write lock, with no migration; a file whose rules
            // are null gives an empty list.
            var dto = _serializer.Load(_filePath);
            _lock.EnterWriteLock();
            try
            {
                _rules = dto.Rules ?? new List<ColorRule>();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }


        /// <summary>
        /// Adds or updates a color auto rule for a group prefix.
        /// </summary>
        /// <param name="prefix">The group name prefix.</param>
        /// <param name="colorName">The color name to assign.</param>
        /// <param name="library">The library of the color.</param>
        /// <param name="enabled">Whether the rule is enabled.</param>
        public void AddOrUpdate(string prefix, string colorName, string library, bool enabled)
        {
            _lock.EnterWriteLock();
            try
            {
                // A rule is identified by prefix and library together, so the same prefix can
                // exist once per library.
                var existing = _rules.Find(r => r.Prefix == prefix && r.Library == library);
                if (existing != null)
                {
                    // The name and the enabled flag are updated even when the color cannot be
                    // found; the stored fallback color is then left as it was.
                    existing.ColorName = colorName;
                    existing.IsEnabled = enabled;
                    // Safe lookup for fallback color
                    if (ColorStore.Instance.TryGetColorFromLibrary(library, colorName, out ColorData? cd) && cd != null)
                        existing.Color = cd.ToDrawingColor();
                }
                else
                {
                    // A new rule is added only when its color exists in the library. The file is
                    // still saved below when nothing was added.
                    if (ColorStore.Instance.TryGetColorFromLibrary(library, colorName, out ColorData? cd) && cd != null)
                        _rules.Add(new ColorRule(prefix, colorName, library, cd.ToDrawingColor(), enabled));
                }

                SaveDto(new RuleFileDto { Version = _currentVersion, Rules = _rules });
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Gets the color for a given group name based on the current rules.
        /// </summary>
        /// <param name="groupName">The group name.</param>
        /// <returns>The <see cref="ColorData"/> if a matching rule exists; otherwise, null.</returns>
        public ColorData? GetAutoColor(string groupName)
        {
            _lock.EnterReadLock();
            try
            {
                // Rules are checked in list order, and the first enabled rule whose prefix matches
                // case-insensitively wins; an empty prefix matches every name. When the winning
                // rule's color is missing, the result is null and later rules are not tried.
                var rule = _rules.FirstOrDefault(r => r.IsEnabled && groupName.StartsWith(r.Prefix, StringComparison.OrdinalIgnoreCase));
                return rule?.GetColorData();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Removes a rule by prefix and updates the file.
        /// </summary>
        /// <param name="prefix">The prefix to remove.</param>
        /// <returns>True if rules were removed; false if no matching rule existed.</returns>
        public bool Remove(string prefix)
        {
            _lock.EnterWriteLock();
            try
            {
                // Removal matches on prefix only, so the rule for that prefix is removed from
                // every library at once.
                bool removed = _rules.RemoveAll(r => r.Prefix == prefix) > 0;
                if (removed) SaveDto(new RuleFileDto { Version = _currentVersion, Rules = _rules });
                return removed;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Marks a rule as enabled or disabled.
        /// </summary>
        /// <param name="prefix">The rule's prefix.</param>
        /// <param name="library">The rule's library.</param>
        /// <param name="enabled">Whether the rule should be enabled.</param>
        public void SetEnabled(string prefix, string library, bool enabled)
        {
            _lock.EnterWriteLock();
            try
            {
                // Only the first rule matching both prefix and library is changed; the file is
                // saved only on a match.
                var rule = _rules.Find(r => r.Prefix == prefix && r.Library == library);
                if (rule != null)
                {
                    rule.IsEnabled = enabled;
                    SaveDto(new RuleFileDto { Version = _currentVersion, Rules = _rules });
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns a snapshot list of all color auto rules.
        /// </summary>
        /// <returns>Immutable list of all rules.</returns>
        public IReadOnlyList<ColorRule> GetAll()
        {
            _lock.EnterReadLock();
            try
            {
                // Returns clones, so callers cannot change the stored rules.
                return _rules.Select(r => r.Clone()).ToList();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Migrates the color auto rule file from the legacy array format to the current version-tracked DTO format.
        /// </summary>
        /// <remarks>
        /// It looks for the legacy "AutoColorRules.json" file in the app data folder, assigns each rule its color
        /// from the "ColorPresets" library, writes it in the new DTO format and moves it to the new "Config" subfolder:
        /// <code>{ "version": 1, "rules": [ ...rule objects... ] }</code>
        /// </remarks>
        /// <returns>True if a migration occurred; false if not needed.</returns>
        public static bool MigratePreV1()
        {
            string dataDir = PigmentPaths.GetOrCreateApplicationDataPath();
            string oldPath = Path.Combine(dataDir, "AutoColorRules.json");

            // If the file doesn't exist, nothing to do.
            if (!File.Exists(oldPath))
                return false;

            // Any top-level JSON object counts as already migrated; only an array is treated as
            // the legacy format.
            string jsonText = File.ReadAllText(oldPath).Trim();
            if (jsonText.StartsWith("{"))
                return false;

            // It's the legacy array. Build the new rule set.
            List<ColorRule>? oldRules = JsonConvert.DeserializeObject<List<ColorRule>>(jsonText);
            if (oldRules == null)
                return false;

            // For each rule, look up its color in the ColorPresets library, falling back to red.
            foreach (ColorRule rule in oldRules)
            {
                // A file manager is built for every rule, so ColorPresets is loaded once per rule.
                LibraryPaths libraryPaths = new LibraryPaths(dataDir);
                LibraryFileManager libraryFileManager = new LibraryFileManager(new FileLibrarySerializer(), new MigrationManager(Array.Empty<ILibraryMigration>(), 1), libraryPaths);

                // A missing color name falls back to red, and the library is set to ColorPresets
                // either way.
                if (libraryFileManager.LoadLibrary("ColorPresets").Colors.TryGetValue(rule.ColorName, out ColorData? oldColor))
                {
                    rule.Color = oldColor.ToDrawingColor();
                    rule.Library = "ColorPresets";
                }
                else
                {
                    rule.Color = Color.Red;
                    rule.Library = "ColorPresets";
                }
            }
            // Serialize in the new format
            RuleFileDto newDto = new RuleFileDto
            {
                Version = 1,
                Rules = oldRules
            };
            // The file is rewritten in place before the move, so a failed move leaves a version 1
            // file at the old path.
            File.WriteAllText(oldPath, JsonConvert.SerializeObject(newDto, Formatting.Indented));

            // Move to the new Config subfolder
            string configDir = Path.Combine(dataDir, "Config");
            Directory.CreateDirectory(configDir);
            string newPath = Path.Combine(configDir, "AutoColorRules.json");
            // File.Move throws when Config/AutoColorRules.json already exists, for example after
            // the store has created it.
            File.Move(oldPath, newPath);
            return true;
        }
    }
}
