using Newtonsoft.Json;
using PigmentsCore.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PigmentsCore.Domains.Colors
{
    /// <summary>
    /// Thread-safe singleton for managing named color presets stored in multiple JSON files
    /// within the 'Libraries' folder of ApplicationDataPath.
    /// </summary>
    public sealed class ColorStore
    {
        /// <summary>
        /// The instance is built on first access, and Lazy runs the factory once even if several
        /// threads touch Instance together. That first access reads user settings and writes to
        /// disk.
        /// </summary>
        private static readonly Lazy<ColorStore> _instance = new(() => CreateInstance());
        
        private readonly ColorLibraryMemoryStore _memoryStore;
        private readonly LibraryFileManager _fileManager;

        private ColorStore(ColorLibraryMemoryStore memoryStore, LibraryFileManager fileManager)
        {
            _memoryStore = memoryStore;
            _fileManager = fileManager;
        }

        private static ColorStore CreateInstance()
        {

            // This name is both the library that gets seeded when missing and the library the
            // memory store starts active on.
            string defaultLibraryName = UserSettings.Instance.DefaultColorLib;

            LibraryPaths paths = new LibraryPaths(PigmentPaths.GetOrCreateApplicationDataPath());

            FileLibrarySerializer serializer = new FileLibrarySerializer();

            // No migrations are registered, so version 1 is treated as current for every colour
            // library file.
            MigrationManager migrationManager = new MigrationManager(migrations: Array.Empty<ILibraryMigration>(), targetVersion: 1);

            LibraryFileManager fileManager = new LibraryFileManager(serializer, migrationManager, paths);

            // A missing default library file is seeded with the SoftPastels set before the memory
            // store loads. That way the store always finds at least that file on disk.
            if (!fileManager.LibraryExists(defaultLibraryName))
            {
                LibraryFileDto defaultLibrary = new LibraryFileDto
                {
                    Version = 1,
                    Name = defaultLibraryName,
                    Colors = ColorStandardLibs.SoftPastels
                };

                fileManager.SaveLibrary(defaultLibraryName, defaultLibrary);
            }

            // The memory store is built only after the seeding step, so its initial load already
            // sees the default library.
            ColorLibraryMemoryStore memoryStore = new ColorLibraryMemoryStore(fileManager, defaultLibraryName);

            return new ColorStore(memoryStore, fileManager);
        }

        public static ColorStore Instance => _instance.Value;

        public string ActiveLibraryName => _memoryStore.ActiveLibraryName;

        public int ColorCount => _memoryStore.ColorCount;

        public IReadOnlyDictionary<string, ColorData> GetAllColors() => _memoryStore.GetAllColors();

        public bool TryGetColor(string colorName, out ColorData color) => _memoryStore.TryGetColor(colorName, out color);

        public bool HasColor(string colorName) => _memoryStore.HasColor(colorName);

        public void SaveColor(string colorName, ColorData color) => _memoryStore.SaveColor(colorName, color);

        public bool DeleteColor(string colorName) => _memoryStore.DeleteColor(colorName);

        public bool RenameColor(string oldName, string newName) => _memoryStore.RenameColor(oldName, newName);

        /// <summary>
        /// Loads all libraries from file into memory.
        /// </summary>
        public void RefreshAllLibsFromFile()
        {
            _memoryStore.RefreshLibsFromFile();
        }

        /// <summary>
        /// Gets all colors from a specific library as a List.
        /// </summary>
        /// <param name="libName">The name of the library.</param>
        /// <returns>List of ColorData in the specified library.</returns>
        public List<ColorData> GetAllColorFromLib(string libName)
        {
            return _memoryStore.GetAllColorFromLib(libName);
        }

        /// <summary>
        /// Gets all loaded library names from memory.
        /// Note: Other libraries may still exist on disk but are not shown unless loaded.
        /// </summary>
        /// <returns>A read-only collection of library names currently in memory.</returns>
        public IReadOnlyCollection<string> ListLibraries() => _memoryStore.ListLibraries();

        public bool LibraryExists(string libraryName) => _memoryStore.LibraryExists(libraryName);

        public void LoadLibrary(string libraryName) => _memoryStore.LoadLibrary(libraryName);

        public void CreateLibrary(string libraryName) => _memoryStore.CreateLibrary(libraryName);

        public bool DeleteLibrary(string libraryName) => _memoryStore.DeleteLibrary(libraryName);

        public void CopyLibrary(string sourceLibraryName, string destinationLibraryName) => _memoryStore.CopyLibrary(sourceLibraryName, destinationLibraryName);

        public bool TryGetColorFromLibrary(string libraryName, string colorName, out ColorData color) => _memoryStore.TryGetColorFromLibrary(libraryName, colorName, out color);

        /// <summary>
        /// Gets all libraries and their contents as a dictionary.
        /// </summary>
        public Dictionary<string, Dictionary<string, ColorData>> GetAllLibraries() => _memoryStore.GetAllLibraries();

        /// <summary>
        /// Exports provided or all libraries to a JSON file for transfer to another computer.
        /// </summary>
        public void ExportLibraries(string filePath, IEnumerable<string>? libraryNames = null)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("File path cannot be null or whitespace.", nameof(filePath));

            // When no names are given, only libraries currently in memory are exported. Files on
            // disk that were never loaded are left out.
            var librariesToExport = libraryNames?.ToList() ?? ListLibraries().ToList();

            var exportData = new LibraryExportDto
            {
                Version = 1,
                ExportDate = DateTime.UtcNow,
                Libraries = new Dictionary<string, LibraryFileDto>()
            };

            var allMemoryLibraries = _memoryStore.GetAllLibraries();

            foreach (string libraryName in librariesToExport)
            {
                // Requested names that are not in memory are skipped without error. Only an export
                // that ends up with nothing throws.
                if (allMemoryLibraries.ContainsKey(libraryName))
                {
                    var libraryDto = new LibraryFileDto
                    {
                        Version = 1,
                        Name = libraryName,
                        Colors = allMemoryLibraries[libraryName]
                    };
                    exportData.Libraries[libraryName] = libraryDto;
                }
            }

            // Check if we have any libraries to export
            if (exportData.Libraries.Count == 0)
            {
                throw new InvalidOperationException("No valid libraries found to export.");
            }

            var json = JsonConvert.SerializeObject(exportData, Formatting.Indented);
            // WriteAllText overwrites any existing file at this path.
            File.WriteAllText(filePath, json);
        }

        /// <summary>
        /// Imports libraries from a JSON file and returns detailed result.
        /// </summary>
        /// <param name="filePath">The JSON file to import from.</param>
        /// <param name="overwriteExisting">If true, overwrites existing libraries with the same name.</param>
        /// <returns>ImportResult with details about what was imported.</returns>
        public ImportResult ImportLibrariesDetailed(string filePath, bool overwriteExisting = false)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("File path cannot be null or whitespace.", nameof(filePath));

            if (!File.Exists(filePath))
                throw new FileNotFoundException($"Import file '{filePath}' does not exist.");

            var result = new ImportResult();

            try
            {
                string json = File.ReadAllText(filePath);
                var importData = JsonConvert.DeserializeObject<LibraryExportDto>(json)
                    ?? throw new JsonException("Invalid export file format.");

                // TotalLibraries counts every entry in the file, including ones that are later
                // skipped or fail.
                result.TotalLibraries = importData.Libraries.Count;
                result.ExportDate = importData.ExportDate;

                foreach (var libraryEntry in importData.Libraries)
                {
                    string libraryName = libraryEntry.Key;
                    LibraryFileDto libraryDto = libraryEntry.Value;

                    // Check if library already exists
                    if (LibraryExists(libraryName) && !overwriteExisting)
                    {
                        result.SkippedLibraries.Add(libraryName);
                        continue;
                    }

                    try
                    {
                        // The name becomes a file name, so anything with separators, invalid
                        // characters or "." / ".." is rejected before it can reach the path.
                        if (!IsValidLibraryFileName(libraryName))
                            throw new ArgumentException($"Library name '{libraryName}' is not a valid file name.", nameof(filePath));

                        // Save the library directly using file manager
                        _fileManager.SaveLibrary(libraryName, libraryDto);

                        // Update the memory cache
                        var concurrentDict = new ConcurrentDictionary<string, ColorData>();
                        // When the imported dictionary has duplicate-equivalent keys, the last one
                        // wins.
                        foreach (var kvp in libraryDto.Colors)
                        {
                            concurrentDict[kvp.Key] = kvp.Value;
                        }
                        // The memory store's private "_libraries" field is written directly
                        // through reflection. Renaming that field or changing its type makes this
                        // lookup return null, and the next line then throws. That is recorded as a
                        // failure for every library.
                        var field = typeof(ColorLibraryMemoryStore).GetField("_libraries",
                            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        
                        var libraries = (ConcurrentDictionary<string, ConcurrentDictionary<string, ColorData>>?)field?.GetValue(_memoryStore);

                        // The disk write happens before this cache update. If this step throws,
                        // the file is already saved while memory still holds the old contents.
                        libraries![libraryName] = concurrentDict;

                        result.ImportedLibraries.Add(libraryName);
                    }
                    catch (Exception ex)
                    {
                        result.FailedLibraries.Add(libraryName, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // A read or parse failure for the whole file is reported under this fixed key,
                // alongside any per-library failures.
                result.FailedLibraries.Add("FILE_READ_ERROR", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Path.GetInvalidFileNameChars differs by platform, so a name accepted on one OS may be
        /// rejected on another. The explicit separator checks cover both separators everywhere.
        /// </summary>
        private static bool IsValidLibraryFileName(string libraryName) =>
            libraryName != null
            && libraryName != "."
            && libraryName != ".."
            && libraryName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
            && libraryName.IndexOf(Path.DirectorySeparatorChar) < 0
            && libraryName.IndexOf(Path.AltDirectorySeparatorChar) < 0;

        /// <summary>
        /// Gets information about an import file without actually importing it.
        /// </summary>
        /// <param name="filePath">The JSON file to analyze.</param>
        /// <returns>Information about the import file contents.</returns>
        public ExportFileInfo GetExportFileInfo(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("File path cannot be null or whitespace.", nameof(filePath));

            if (!File.Exists(filePath))
                throw new FileNotFoundException($"Export file '{filePath}' does not exist.");

            string json = File.ReadAllText(filePath);
            var exportData = JsonConvert.DeserializeObject<LibraryExportDto>(json)
                ?? throw new JsonException("Invalid export file format.");

            return new ExportFileInfo
            {
                Version = exportData.Version,
                ExportDate = exportData.ExportDate,
                LibraryCount = exportData.Libraries.Count,
                LibraryNames = exportData.Libraries.Keys.ToList(),
                TotalColors = exportData.Libraries.Values.Sum(lib => lib.Colors.Count),
                ConflictingLibraries = exportData.Libraries.Keys.Where(LibraryExists).ToList()
            };
        }

        /// <summary>
        /// Moves the legacy single preset file into the 'Libraries' folder as its own library.
        /// </summary>
        public static void MigratePreV1()
        {
            string appDataPath = PigmentPaths.GetOrCreateApplicationDataPath();
            string legacyFile = Path.Combine(appDataPath, "ColorPresets.json");

            // A missing legacy file means there is nothing to migrate, or the migration already
            // ran.
            if (!File.Exists(legacyFile))
                return;

            try
            {
                string legacyJson = File.ReadAllText(legacyFile);
                // A legacy file holding JSON null becomes an empty library rather than an error.
                var colors = JsonConvert.DeserializeObject<Dictionary<string, ColorData>>(legacyJson)
                    ?? new Dictionary<string, ColorData>();

                string librariesDir = Path.Combine(appDataPath, "Libraries");
                Directory.CreateDirectory(librariesDir);

                var libraryDto = new LibraryFileDto
                {
                    Version = 1,
                    Name = "ColorPresets",
                    Colors = colors
                };

                // The target keeps the legacy file name, so the library appears as "ColorPresets".
                // An existing library of that name is overwritten.
                string targetFile = Path.Combine(librariesDir, "ColorPresets.json");
                string json = JsonConvert.SerializeObject(libraryDto, Formatting.Indented);
                File.WriteAllText(targetFile, json);
                // The legacy file is deleted only after the new file is written. A failure before
                // this point leaves it in place, so the migration runs again next time.
                File.Delete(legacyFile);
            }
            catch (Exception)
            {
            }
        }

        #region Inner Classes
        /// <summary>
        /// Data Transfer Object for library export/import.
        /// </summary>
        public class LibraryExportDto
        {
            [JsonProperty("version")]
            public int Version { get; set; }

            [JsonProperty("exportDate")]
            public DateTime ExportDate { get; set; }

            [JsonProperty("libraries")]
            public Dictionary<string, LibraryFileDto> Libraries { get; set; } = new();
        }

        /// <summary>
        /// Result of an import operation.
        /// </summary>
        public class ImportResult
        {
            /// <summary>
            /// Total number of libraries in the export file.
            /// </summary>
            public int TotalLibraries { get; set; }

            /// <summary>
            /// List of libraries that were successfully imported.
            /// </summary>
            public List<string> ImportedLibraries { get; set; } = new();

            /// <summary>
            /// List of libraries that were skipped (already exist).
            /// </summary>
            public List<string> SkippedLibraries { get; set; } = new();

            /// <summary>
            /// Libraries that failed to import with error messages.
            /// </summary>
            public Dictionary<string, string> FailedLibraries { get; set; } = new();

            /// <summary>
            /// Date when the export was created.
            /// </summary>
            public DateTime ExportDate { get; set; }

            /// <summary>
            /// Whether the import was completely successful (no failures).
            /// </summary>
            public bool IsSuccess => FailedLibraries.Count == 0;

            /// <summary>
            /// Number of successfully imported libraries.
            /// </summary>
            public int SuccessfulImports => ImportedLibraries.Count;
        }

        /// <summary>
        /// Information about an export file before importing.
        /// </summary>
        public class ExportFileInfo
        {
            public int Version { get; set; }
            public DateTime ExportDate { get; set; }
            public int LibraryCount { get; set; }
            public List<string> LibraryNames { get; set; } = new();
            public int TotalColors { get; set; }

            /// <summary>
            /// Libraries in the export file that conflict with existing libraries.
            /// </summary>
            public List<string> ConflictingLibraries { get; set; } = new();

            /// <summary>
            /// Whether there are any naming conflicts.
            /// </summary>
            public bool HasConflicts => ConflictingLibraries.Count > 0;
        }
        #endregion
    }
}
