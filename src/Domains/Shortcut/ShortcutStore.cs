using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;

namespace PigmentsCore.Domains.Shortcut
{
    #region Migration Infrastructure
    /// <summary>
    /// Manages the application of all registered shortcut migrations.
    /// </summary>
    internal class ShortcutMigrationManager
    {
        private readonly Dictionary<int, IShortcutMigration> _steps;
        private readonly int _targetVersion;

        /// <summary>
        /// Creates the shortcut migration manager for applying migrations to shortcut assignment data.
        /// </summary>
        /// <param name="migrations">The collection of registered shortcut migrations.</param>
        /// <param name="targetVersion">The target version to migrate to.</param>
        public ShortcutMigrationManager(IEnumerable<IShortcutMigration> migrations, int targetVersion)
        {
            _targetVersion = targetVersion;
            // Only one step can be registered per FromVersion; a duplicate FromVersion makes
            // ToDictionary throw.
            _steps = migrations.ToDictionary(m => m.FromVersion);
        }

        /// <summary>
        /// Migrates a shortcut assignment data object to the target version.
        /// </summary>
        /// <param name="dto">The shortcut data object to migrate.</param>
        /// <returns>The migrated shortcut data object.</returns>
        public ShortcutFileDto Migrate(ShortcutFileDto dto)
        {
            // Each step is expected to return a DTO with a higher Version. A step that leaves
            // Version unchanged makes this loop run forever.
            while (dto.Version < _targetVersion)
            {
                // Migration stops early when no step starts at the current version, and the DTO is
                // returned below the target version.
                if (!_steps.TryGetValue(dto.Version, out IShortcutMigration? step))
                    break;
                dto = step.Migrate(dto);
            }
            return dto;
        }
    }
    #endregion

    /// <summary>
    /// Constructs file paths for shortcut assignment storage in the local app data folder.
    /// </summary>
    internal class ShortcutPaths
    {
        /// <summary>
        /// The full path to the shortcut assignments file.
        /// </summary>
        public string File { get; }

        /// <summary>
        /// Constructs paths for shortcut assignment storage.
        /// </summary>
        /// <param name="baseDir">The base app data folder (expected to exist).</param>
        public ShortcutPaths(string baseDir)
        {
            // The Config folder is created before the path is returned, so a later save does not
            // fail for a missing directory.
            Directory.CreateDirectory(Path.Combine(baseDir, "Config"));
            File = Path.Combine(baseDir, "Config", "ShortcutAssignments.json");
        }
    }

    /// <summary>
    /// Singleton store for managing global shortcut-to-color assignments, including migration.
    /// </summary>
    public sealed class ShortcutStore
    {
        /// <summary>
        /// Current shortcut file format version.
        /// </summary>
        private const int _currentVersion = 1;
        /// <summary>
        /// No migration steps are registered, so a file below version 1 is loaded without changes
        /// and then rewritten as version 1.
        /// </summary>
        private readonly IShortcutSerializer _serializer;
        private readonly ShortcutMigrationManager _migrator;
        private readonly string _filePath;
        // Singleton instance, thread-safe
        private static readonly Lazy<ShortcutStore> _instance = new(() =>
            new ShortcutStore(
                new FileShortcutSerializer(),
                new ShortcutMigrationManager(Enumerable.Empty<IShortcutMigration>(), _currentVersion),
                new ShortcutPaths(PigmentPaths.GetOrCreateApplicationDataPath()).File));

        /// <summary>
        /// Gets the singleton instance of the shortcut store.
        /// </summary>
        public static ShortcutStore Instance => _instance.Value;

        /// <summary>
        /// Reader/writer lock for thread safety.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new();

        /// <summary>
        /// The in-memory dictionary of shortcut assignments.
        /// </summary>
        private ConcurrentDictionary<string, ColorShortcut> _assignments;

        /// <summary>
        /// Private constructor for singleton. Initializes and migrates the shortcut assignment file.
        /// </summary>
        /// <param name="serializer">The serializer for reading/writing shortcut assignments.</param>
        /// <param name="migrator">The migration manager for upgrading old assignment files.</param>
        /// <param name="filePath">The path to the shortcut assignment file.</param>
        private ShortcutStore(IShortcutSerializer serializer, ShortcutMigrationManager migrator, string filePath)
        {
            _serializer = serializer;
            _migrator = migrator;
            _filePath = filePath;

            if (File.Exists(_filePath))
            {
                // Load errors are not caught, so a corrupt file makes the singleton's first use
                // throw.
                ShortcutFileDto dto = _serializer.Load(_filePath);
                dto = _migrator.Migrate(dto);
                // A duplicate shortcut in the file makes ToDictionary throw, so loading fails
                // rather than keeping one of the entries.
                _assignments = new ConcurrentDictionary<string, ColorShortcut>(
                    dto.Shortcuts.ToDictionary(s => s.Shortcut, s => s));
                if (dto.Version < _currentVersion)
                {
                    // The save happens only when the version is older, for example a version 0 file
                    // with no registered steps. That file is rewritten as version 1 with its
                    // shortcuts unchanged; a file from a newer version is left as it is.
                    var migratedDto = new ShortcutFileDto
                    {
                        Version = _currentVersion,
                        Shortcuts = _assignments.Values.ToList()
                    };
                    SaveDto(migratedDto);
                }
            }
            else
            {
                // Because the constructor writes an empty file on first run, the file always
                // exists after this point.
                _assignments = new ConcurrentDictionary<string, ColorShortcut>();
                // Write a fresh file at the new version
                SaveDto(new ShortcutFileDto { Version = _currentVersion, Shortcuts = new List<ColorShortcut>() });
            }
        }
        /// <summary>
        /// Gets the color for the specified shortcut, using the current libraries.
        /// </summary>
        /// <param name="shortcut">The shortcut key (e.g., "c1").</param>
        /// <returns>The <see cref="ColorData"/> associated with the shortcut.</returns>
        /// <exception cref="KeyNotFoundException">If the shortcut is not assigned or its color is not found in its library.</exception>
        public ColorData GetColorByShortcut(string shortcut)
        {
            _lock.EnterReadLock();
            try
            {
                // A shortcut whose color has been removed from its library fails the same way as
                // an unassigned shortcut, with KeyNotFoundException.
                if (_assignments.TryGetValue(shortcut, out ColorShortcut? sc) && ColorStore.Instance.TryGetColorFromLibrary(sc.Library, sc.ColorName, out ColorData? color))
                    return color;
                throw new KeyNotFoundException($"Shortcut '{shortcut}' not found.");
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }
        /// <summary>
        /// Saves the provided shortcut assignment data to file.
        /// </summary>
        /// <param name="dto">The shortcut data to persist.</param>
        private void SaveDto(ShortcutFileDto dto)
        {
            _serializer.Save(_filePath, dto);
        }

        /// <summary>
        /// Re-reads the shortcut assignment file from disk and replaces the in-memory assignments.
        /// </summary>
        public void RefreshFromFile()
        {
            // This method swaps in a new dictionary under the write lock, without migrating.
            // Duplicate shortcuts in the file throw here.
            var dto = _serializer.Load(_filePath);
            _lock.EnterWriteLock();
            try
            {
                _assignments = new ConcurrentDictionary<string, ColorShortcut>(
                    dto.Shortcuts.ToDictionary(s => s.Shortcut, s => s));
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }


        /// <summary>
        /// Assigns a color from a library to a shortcut and updates the file.
        /// </summary>
        public void Set(string shortcut, ColorData color, string library)
        {
            _lock.EnterWriteLock();
            try
            {
                // ColorName comes from color.Name, so a ColorData with a null name stores null as
                // the lookup key.
                ColorShortcut colorShortcut = new ColorShortcut
                {
                    Shortcut = shortcut,
                    ColorName = color.Name,
                    Library = library,
                    ColorData = color
                };
                _assignments[shortcut] = colorShortcut;
                // The full set is written on every change while the write lock is held, so the
                // file matches memory after each Set.
                SaveDto(new ShortcutFileDto { Version = _currentVersion, Shortcuts = _assignments.Values.ToList() });
            }
            finally
            {
                _lock.ExitWriteLock();
            }

        }
        /// <summary>
        /// Tries to get the <see cref="ColorShortcut"/> for a given shortcut string.
        /// </summary>
        /// <param name="shortcut">The shortcut key (e.g., "c1").</param>
        /// <param name="colorShortcut">When this method returns, contains the <see cref="ColorShortcut"/> associated with the shortcut, if found; otherwise, null.</param>
        /// <returns>True if the shortcut was found; otherwise, false.</returns>
        public bool TryGet(string shortcut, out ColorShortcut colorShortcut)
        {
            // This read takes no lock and returns the stored instance itself, so the caller can
            // change the live assignment through it.
            return _assignments.TryGetValue(shortcut, out colorShortcut);
        }

        /// <summary>
        /// Removes a shortcut assignment and updates the file.
        /// </summary>
        /// <param name="shortcut">The shortcut key to remove.</param>
        /// <returns>True if the shortcut was removed; false if it did not exist.</returns>
        public bool Remove(string shortcut)
        {
            _lock.EnterWriteLock();
            try
            {
                // The file is rewritten only when something was actually removed.
                bool removed = _assignments.TryRemove(shortcut, out _);
                if (removed)
                {
                    SaveDto(new ShortcutFileDto { Version = _currentVersion, Shortcuts = _assignments.Values.ToList() });
                }
                return removed;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }


        /// <summary>
        /// Migrates the shortcut assignment file from the legacy pre-v1 dictionary format (shortcut -> color name)
        /// to the current version-tracked DTO format (shortcut, color name, library).
        /// </summary>
        /// <returns>True if a migration occurred; false if not needed.</returns>
        public static bool MigratePreV1()
        {
            // The legacy file sits directly in the app data folder, not in Config; this method
            // must run before the store singleton is created.
            string oldPath = Path.Combine(PigmentPaths.GetOrCreateApplicationDataPath(), "ShortcutAssignments.json");
            if (!File.Exists(oldPath))
                return false;

            // A file that looks like a DTO, starting with '{' and containing "version", is treated
            // as already migrated. A top-level object without "version" is parsed as the legacy
            // dictionary.
            string jsonText = File.ReadAllText(oldPath).Trim();
            if (jsonText.StartsWith("{") && jsonText.Contains("\"version\""))
                return false;

            // It's the legacy dictionary format (shortcut -> color name)
            Dictionary<string, string>? oldDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonText);
            if (oldDict == null)
                return false;



            // Build new DTO format:
            List<ColorShortcut> assignmentsList = new List<ColorShortcut>();

            foreach (KeyValuePair<string, string> kvp in oldDict)
            {
                // Legacy entries had no library, so every entry is given "ColorPresets". The color
                // is left at its default because only the name was stored.
                assignmentsList.Add(new ColorShortcut
                {
                    Shortcut = kvp.Key,
                    ColorName = kvp.Value,
                    Library = "ColorPresets",
                });

            }

            var dto = new ShortcutFileDto { Version = 1, Shortcuts = assignmentsList };
            // The file is rewritten in place before it is moved, so a failure after this line
            // leaves a version 1 file at the old location.
            File.WriteAllText(oldPath, JsonConvert.SerializeObject(dto, Formatting.Indented));




            // Move to the new Config subfolder
            string newConfigDir = Path.Combine(PigmentPaths.GetOrCreateApplicationDataPath(), "Config");
            Directory.CreateDirectory(newConfigDir);
            string newPath = Path.Combine(newConfigDir, "ShortcutAssignments.json");
            // File.Move throws when the Config file already exists, for example when the store
            // created it first.
            File.Move(oldPath, newPath);
            return true;
        }
        /// <summary>
        /// Gets all current shortcut assignments as a read-only dictionary.
        /// </summary>
        public IReadOnlyDictionary<string, ColorShortcut> GetAll()
        {
            _lock.EnterReadLock();
            try
            {
                // The copy keeps the same ColorShortcut instances, so changing them changes the
                // live assignments.
                return new Dictionary<string, ColorShortcut>(_assignments);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }
    }
}
