using Newtonsoft.Json;

namespace PigmentsCore.Domains.Colors
{
    // === Serializer for color library DTOs ===
    public class FileLibrarySerializer : ILibrarySerializer
    {
        public LibraryFileDto Load(string path)
        {
            var text = File.ReadAllText(path);
            // A file containing only the JSON literal null deserializes to null, which is reported
            // as a format error instead of being returned.
            return JsonConvert.DeserializeObject<LibraryFileDto>(text)
                   ?? throw new JsonException("Invalid library file format.");
        }

        public void Save(string path, LibraryFileDto dto)
        {
            var text = JsonConvert.SerializeObject(dto, Formatting.Indented);
            File.WriteAllText(path, text);
        }
    }

    /// <summary>
    /// Applies steps one at a time, each keyed by the version it upgrades from. ToDictionary throws
    /// if two steps share a FromVersion.
    /// </summary>
    public class MigrationManager : IMigrationManager
    {
        private readonly Dictionary<int, ILibraryMigration> _steps;
        private readonly int _targetVersion;

        public MigrationManager(IEnumerable<ILibraryMigration> migrations, int targetVersion)
        {
            _targetVersion = targetVersion;
            _steps = migrations.ToDictionary(m => m.FromVersion);
        }

        public LibraryFileDto Migrate(LibraryFileDto dto)
        {
            // The loop stops at the first gap in the chain and returns a DTO still below the
            // target version.
            while (dto.Version < _targetVersion)
            {
                if (!_steps.TryGetValue(dto.Version, out var step))
                    break; // no migration path; leave as-is
                // Each step must return a DTO with a higher Version, or this loop never
                // terminates.
                dto = step.Migrate(dto);
            }
            return dto;
        }
    }

    // === File/Directory Structure Management ===
    public class LibraryPaths
    {
        public string BaseDir { get; }
        /// <summary>
        /// The library directory is created on construction, so enumeration never hits a missing
        /// folder.
        /// </summary>
        public string LibraryDir => Path.Combine(BaseDir, "Libraries"); //only change required if new libraries get places in a different directory.

        public LibraryPaths(string baseDir)
        {
            BaseDir = baseDir;
            Directory.CreateDirectory(LibraryDir);
        }

        /// <summary>
        /// The name is used directly as the file name, so it must be valid for the file system.
        /// </summary>
        public string LibraryFile(string name) => Path.Combine(LibraryDir, $"{name}.json");

        public IEnumerable<string> AllLibraryNames() =>
            Directory.EnumerateFiles(LibraryDir, "*.json")
                     .Select(Path.GetFileNameWithoutExtension)
                     .Where(name => !string.IsNullOrEmpty(name));
    }

    // === Library File Manager (Bundles Color-Libraries into 1 directory) ===
    public class LibraryFileManager
    {
        private readonly ILibrarySerializer _serializer;
        private readonly IMigrationManager _migrator;
        private readonly LibraryPaths _paths;
        private const int CurrentVersion = 1; // bump when you change DTO shape

        public LibraryFileManager(ILibrarySerializer serializer, IMigrationManager migrator, LibraryPaths paths)
        {
            _serializer = serializer;
            _migrator = migrator;
            _paths = paths;
        }

        /// <summary>
        /// Loads all library files from storage
        /// </summary>
        /// <returns>Dictionary of library names to their DTOs</returns>
        public Dictionary<string, LibraryFileDto> LoadAllLibraries()
        {
            var libraries = new Dictionary<string, LibraryFileDto>();
            
            foreach (var libraryName in _paths.AllLibraryNames())
            {
                try
                {
                    // Listed names all have files, so this never goes through the default-creation
                    // path.
                    libraries[libraryName] = LoadLibrary(libraryName);
                }
                catch (Exception)
                {
                    // Skip corrupted library files and continue loading the others
                }
            }
            
            return libraries;
        }

        /// <summary>
        /// Loads a library from storage, migrating it to the current version if needed.
        /// </summary>
        /// <param name="libraryName">Library name (e.g., "Default").</param>
        /// <returns>Library DTO.</returns>
        public LibraryFileDto LoadLibrary(string libraryName)
        {
            var path = _paths.LibraryFile(libraryName);
            // A missing file is not an error: a starter library is written to disk and returned.
            if (!File.Exists(path))
            {
                return CreateDefaultLibrary(libraryName);
            }

            var dto = _serializer.Load(path);
            int loadedVersion = dto.Version;
            dto = _migrator.Migrate(dto);

            // persist once a migration has brought the file to the current version; a file with
            // no migration path, or from a newer version, is left as it is
            if (dto.Version == CurrentVersion && loadedVersion != CurrentVersion)
            {
                SaveLibrary(libraryName, dto);
            }

            return dto;
        }

        /// <summary>
        /// Saves a library to storage (file).
        /// </summary>
        /// <param name="libraryName">Library name.</param>
        /// <param name="dto">Library DTO to save.</param>
        public void SaveLibrary(string libraryName, LibraryFileDto dto)
        {
            var path = _paths.LibraryFile(libraryName);
            // The stored name always follows the file name, overriding whatever name the DTO
            // carried.
            dto.Name = libraryName; // Ensure consistency
            dto.Version = CurrentVersion;
            _serializer.Save(path, dto);
        }

        /// <summary>
        /// Checks if a library exists in storage.
        /// </summary>
        /// <param name="libraryName">Library name.</param>
        /// <returns>True if library exists.</returns>
        public bool LibraryExists(string libraryName)
        {
            return File.Exists(_paths.LibraryFile(libraryName));
        }
        /// <summary>
        /// Gets all available library names.
        /// </summary>
        /// <returns>List of library names.</returns>
        public IReadOnlyCollection<string> GetLibraryNames()
        {
            return _paths.AllLibraryNames().ToList();
        }

        /// <summary>
        /// Creates a default library if none exists.
        /// </summary>
        /// <param name="libraryName">Library name.</param>
        /// <returns>Default library DTO.</returns>
        private LibraryFileDto CreateDefaultLibrary(string libraryName)
        {
            var dto = new LibraryFileDto
            {
                Version = CurrentVersion,
                Name = libraryName,
                Colors = ColorStandardLibs.SoftPastels //Hardcoded Starter colors
            };
            SaveLibrary(libraryName, dto);
            return dto;
        }

        /// <summary>
        /// Deletes a library from storage.
        /// </summary>
        /// <param name="libraryName">Library name to delete.</param>
        /// <returns>True if deleted successfully.</returns>
        public bool DeleteLibrary(string libraryName)
        {
            var path = _paths.LibraryFile(libraryName);
            if (File.Exists(path))
            {
                File.Delete(path);
                return true;
            }
            return false;
        }
    }
}
