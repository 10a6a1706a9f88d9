/*
 * Stores named color gradients in libraries, with one indented JSON file per library in a
 * GradientLibraries folder under the application-data path. A write-through in-memory cache sits
 * in front of those files. GradientStore builds the chain once, lazily, in this order: paths,
 * serializer, file manager, then the memory store. The memory store's constructor loads every
 * readable file and makes sure an active library exists. Reads are answered from the cache, while
 * every gradient edit changes the active library in memory and then rewrites that library's whole
 * file. Library listings and lookups reflect memory, so files added on disk appear only after
 * RefreshLibsFromFile.
 */
using Newtonsoft.Json;
using PigmentsCore.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PigmentsCore.Domains.Colors
{
    #region DTO & Serialization
    /// <summary>
    /// Shape of one library file: a version number, the library name, and the gradients keyed by
    /// gradient name.
    /// </summary>
    public class GradientLibraryFileDto
    {
        /// <summary>
        /// These lower-case JSON keys are the on-disk format; changing them stops existing files
        /// from being read back.
        /// </summary>
        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("gradients")]
        public Dictionary<string, ColorGradient> Gradients { get; set; } = new();
    }

    /// <summary>
    /// Reads or writes a whole library file in one call; there are no partial updates.
    /// </summary>
    public class FileGradientLibrarySerializer : IGradientLibrarySerializer
    {
        public GradientLibraryFileDto Load(string path)
        {
            // Read and parse errors are not caught here; LoadAllGradientLibraries catches them per
            // file.
            string json = File.ReadAllText(path);
            var dto = JsonConvert.DeserializeObject<GradientLibraryFileDto>(json);
            // DeserializeObject returns null for input such as an empty file or a bare null
            // literal, and that is turned into an error instead of an empty library.
            if (dto is null)
                throw new JsonException("Invalid gradient library file format.");
            return dto;
        }

        public void Save(string path, GradientLibraryFileDto dto)
        {
            string json = JsonConvert.SerializeObject(dto, Formatting.Indented);
            // WriteAllText replaces any existing content of the file.
            File.WriteAllText(path, json);
        }
    }
    #endregion

    #region Paths
    /// <summary>
    /// Maps a library name to its file; the name is the file name without the .json extension.
    /// </summary>
    public class GradientLibraryPaths
    {
        public string BaseDir { get; }

        public string GradientLibraryDir => Path.Combine(BaseDir, "GradientLibraries");

        public GradientLibraryPaths(string baseDir)
        {
            BaseDir = baseDir;
            // Creating the folder here lets later enumeration run without checking for it;
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(GradientLibraryDir);
        }

        /// <summary>
        /// For example, the name Sunset gives BaseDir/GradientLibraries/Sunset.json.
        /// </summary>
        public string GradientLibraryFile(string name) =>
            Path.Combine(GradientLibraryDir, $"{name}.json");

        /// <summary>
        /// Only top-level *.json files are enumerated, and names come from the file names, not from
        /// the name stored inside each file.
        /// </summary>
        public IEnumerable<string> AllGradientLibraryNames() =>
            Directory.EnumerateFiles(GradientLibraryDir, "*.json")
                     .Select(Path.GetFileNameWithoutExtension)
                     .Where(name => !string.IsNullOrEmpty(name))!;
    }
    #endregion

    #region File Manager
    /// <summary>
    /// Disk side of the gradient libraries: each method works on one file located through
    /// GradientLibraryPaths, and no state is kept between calls.
    /// </summary>
    public class GradientLibraryFileManager
    {
        /// <summary>
        /// This version is stamped on every file this class writes.
        /// </summary>
        private const int CurrentVersion = 1;
        private readonly IGradientLibrarySerializer _serializer;
        private readonly GradientLibraryPaths _paths;

        public GradientLibraryFileManager(IGradientLibrarySerializer serializer, GradientLibraryPaths paths)
        {
            _serializer = serializer;
            _paths = paths;
        }

        /// <summary>
        /// Files that fail to read or parse are skipped without notice, so the result can hold
        /// fewer libraries than there are JSON files.
        /// </summary>
        public Dictionary<string, GradientLibraryFileDto> LoadAllGradientLibraries()
        {
            var libraries = new Dictionary<string, GradientLibraryFileDto>();

            foreach (var libraryName in _paths.AllGradientLibraryNames())
            {
                try
                {
                    libraries[libraryName] = LoadGradientLibrary(libraryName);
                }
                catch (Exception)
                {
                }
            }

            return libraries;
        }

        public GradientLibraryFileDto LoadGradientLibrary(string libraryName)
        {
            var path = _paths.GradientLibraryFile(libraryName);

            // Checked first, so a missing file raises FileNotFoundException naming the library
            // rather than the full path.
            if (!File.Exists(path))
                throw new FileNotFoundException($"Gradient library file '{libraryName}' does not exist.");

            var dto = _serializer.Load(path);
            // An older version is simply relabelled and written back. The content is not
            // transformed, so loading has a disk-write side effect. A file from a newer version
            // is left as it is.
            if (dto.Version < CurrentVersion)
            {
                dto.Version = CurrentVersion;
                SaveGradientLibrary(libraryName, dto);
            }

            return dto;
        }

        public void SaveGradientLibrary(string libraryName, GradientLibraryFileDto dto)
        {
            var path = _paths.GradientLibraryFile(libraryName);
            // Name and Version are overwritten on the DTO passed in, so the caller's object
            // changes too, and the stored name always matches the file name.
            dto.Name = libraryName;
            dto.Version = CurrentVersion;

            _serializer.Save(path, dto);
        }

        /// <summary>
        /// Returns false when there is no file and true after deleting it.
        /// </summary>
        public bool DeleteGradientLibrary(string libraryName)
        {
            var path = _paths.GradientLibraryFile(libraryName);
            if (!File.Exists(path))
                return false;

            File.Delete(path);
            return true;
        }

        public bool GradientLibraryExists(string libraryName)
        {
            var path = _paths.GradientLibraryFile(libraryName);
            return File.Exists(path);
        }

        public IReadOnlyCollection<string> GetGradientLibraryNames()
        {
            return _paths.AllGradientLibraryNames().ToList();
        }

        /// <summary>
        /// Builds a library seeded with a copy of the GradientLibrary.Gradients dictionary and
        /// returns it, whether or not it was written to disk.
        /// </summary>
        public GradientLibraryFileDto CreateDefaultGradientLibrary(string libraryName)
        {
            var defaultLibraryDto = new GradientLibraryFileDto
            {
                Version = CurrentVersion,
                Name = libraryName,
                Gradients = new Dictionary<string, ColorGradient>(GradientLibrary.Gradients)
            };

            // A file that exists but could not be loaded is kept, not overwritten with the
            // built-in gradients.
            if (!GradientLibraryExists(libraryName))
                SaveGradientLibrary(libraryName, defaultLibraryDto);
            // Even when an existing file was kept, the returned DTO holds the built-in gradients,
            // so the memory store caches those and not the file's contents.
            return defaultLibraryDto;
        }
    }
    #endregion

    #region Memory Store
    /// <summary>
    /// In-memory cache of every gradient library, plus the name of the active one. Gradient-level
    /// methods act on the active library and persist it at once.
    /// </summary>
    public class GradientLibraryMemoryStore
    {
        /// <summary>
        /// The outer key is the library name and the inner key is the gradient name. Both levels
        /// are concurrent dictionaries, so single reads and writes need no lock.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, ColorGradient>> _gradientLibraries;
        private readonly GradientLibraryFileManager _fileManager;
        /// <summary>
        /// Plain string, switched by LoadGradientLibrary and DeleteGradientLibrary, and read by
        /// every gradient-level method.
        /// </summary>
        private string _activeGradientLibraryName;

        public GradientLibraryMemoryStore(GradientLibraryFileManager fileManager, string initialActiveLibrary)
        {
            _fileManager = fileManager;
            _gradientLibraries = new ConcurrentDictionary<string, ConcurrentDictionary<string, ColorGradient>>();
            _activeGradientLibraryName = initialActiveLibrary;

            // Loading in the constructor means the store has its libraries and an active name as
            // soon as it is built.
            InitializeLibraries();
        }

        public string ActiveGradientLibraryName => _activeGradientLibraryName;
        public int GradientCount => GetActiveGradientLibrary().Count;

        /// <summary>
        /// Worked case: the folder holds A.json and B.json and the initial name is
        /// DefaultGradientLib. No default is created, and the active name becomes whichever key the
        /// dictionary enumerates first, which need not be A.
        /// </summary>
        private void InitializeLibraries()
        {
            LoadAllGradientLibrariesIntoMemory();

            // An empty folder, or one whose files all fail to load, gets the default library
            // created both on disk and in memory under the initial name.
            if (_gradientLibraries.Count == 0)
            {
                CreateDefaultLibrary(_activeGradientLibraryName);
            }

            if (!_gradientLibraries.ContainsKey(_activeGradientLibraryName))
            {
                // Enumeration order of a ConcurrentDictionary is not defined, so which library
                // becomes active here is not predictable.
                var firstAvailable = _gradientLibraries.Keys.FirstOrDefault();
                if (firstAvailable != null)
                {
                    _activeGradientLibraryName = firstAvailable;
                }
                else
                {
                    CreateDefaultLibrary(_activeGradientLibraryName);
                }
            }
        }

        private void CreateDefaultLibrary(string libraryName)
        {
            var defaultLibraryDto = _fileManager.CreateDefaultGradientLibrary(libraryName);
            // The cache is filled from the returned DTO, not by reloading the file.
            _gradientLibraries[libraryName] = new ConcurrentDictionary<string, ColorGradient>(defaultLibraryDto.Gradients);
        }

        /// <summary>
        /// Each gradient is reduced to its color list, so gradient names survive as keys but
        /// nothing else in a gradient reaches the result.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<ColorData>>> GetAllLibraries()
        {
            var result = new Dictionary<string, Dictionary<string, List<ColorData>>>();

            foreach (var libraryEntry in _gradientLibraries)
            {
                var libraryColors = new Dictionary<string, List<ColorData>>();
                foreach (var gradientEntry in libraryEntry.Value)
                {
                    libraryColors[gradientEntry.Key] = gradientEntry.Value.Colors.ToList();
                }
                result[libraryEntry.Key] = libraryColors;
            }

            return result;
        }

        /// <summary>
        /// Refreshes the memory store from disk files, reloading all libraries.
        /// </summary>
        public void RefreshLibsFromFile()
        {
            // Libraries are overwritten or added but never removed, so a library whose file was
            // deleted on disk stays in memory.
            LoadAllGradientLibrariesIntoMemory();
        }

        private void LoadAllGradientLibrariesIntoMemory()
        {
            var allLibraries = _fileManager.LoadAllGradientLibraries();

            foreach (var library in allLibraries)
            {
                // Each library gets a fresh inner dictionary, so edits made in memory before the
                // refresh are replaced by the file's contents.
                var concurrent = new ConcurrentDictionary<string, ColorGradient>();
                foreach (var gradientEntry in library.Value.Gradients)
                {
                    concurrent[gradientEntry.Key] = gradientEntry.Value;
                }

                _gradientLibraries[library.Key] = concurrent;
            }
        }

        private ConcurrentDictionary<string, ColorGradient> GetActiveGradientLibrary()
        {
            // Because of GetOrAdd, reading the active library when its entry is missing adds an
            // empty entry under that name, in memory only.
            return _gradientLibraries.GetOrAdd(_activeGradientLibraryName, _ => new ConcurrentDictionary<string, ColorGradient>());
        }

        private ConcurrentDictionary<string, ColorGradient> GetGradientLibrary(string libraryName)
        {
            // Same add-on-miss behaviour; the callers in this class check GradientLibraryExists
            // first, so they never add an unknown name through it.
            return _gradientLibraries.GetOrAdd(libraryName, _ => new ConcurrentDictionary<string, ColorGradient>());
        }

        /// <summary>
        /// Same check as GradientLibraryExists; both look only at memory.
        /// </summary>
        public bool LibraryExists(string libraryName)
        {
            return _gradientLibraries.ContainsKey(libraryName);
        }

        public List<ColorGradient> GetAllGradientFromLibrary(string libraryName)
        {
            // An unknown library yields an empty list rather than an exception.
            if (!GradientLibraryExists(libraryName))
                return new List<ColorGradient>();

            return GetGradientLibrary(libraryName).Values.ToList();
        }

        /// <summary>
        /// Returns a snapshot copy, so later edits do not show up in it and it can be enumerated
        /// while other threads write.
        /// </summary>
        public IReadOnlyDictionary<string, ColorGradient> GetAllGradients() =>
            new Dictionary<string, ColorGradient>(GetActiveGradientLibrary());

        public bool TryGetGradient(string gradientName, out ColorGradient gradient) =>
            GetActiveGradientLibrary().TryGetValue(gradientName, out gradient!);

        public bool HasGradient(string gradientName) =>
            GetActiveGradientLibrary().ContainsKey(gradientName);

        public void SaveGradient(string gradientName, ColorGradient gradient)
        {
            if (string.IsNullOrWhiteSpace(gradientName))
                throw new ArgumentException("Gradient name cannot be null or whitespace.", nameof(gradientName));

            // The gradient's Name is set to its key so the two never disagree; the object passed
            // in is changed and stored, not copied.
            gradient.Name = gradientName;
            GetActiveGradientLibrary()[gradientName] = gradient;
            // Each save rewrites the whole active library file.
            PersistActiveGradientLibrary();
        }

        public bool DeleteGradient(string gradientName)
        {
            // Only a successful removal triggers a file write.
            if (GetActiveGradientLibrary().TryRemove(gradientName, out _))
            {
                PersistActiveGradientLibrary();
                return true;
            }
            return false;
        }

        public bool RenameGradient(string oldName, string newName)
        {
            if (string.IsNullOrWhiteSpace(newName))
                throw new ArgumentException("New gradient name cannot be null or whitespace.", nameof(newName));

            var library = GetActiveGradientLibrary();
            // The old entry is removed before the new name is checked, so on a name clash it is
            // put back under its old name and nothing is saved.
            if (!library.TryRemove(oldName, out var gradient))
                return false;

            // Renaming a gradient to its own name passes this check, because the entry was already
            // removed, so it is re-added, the file is rewritten and true is returned.
            if (library.ContainsKey(newName))
            {
                library[oldName] = gradient;
                return false;
            }

            // Keeps Name in step with the new key, as SaveGradient does.
            gradient.Name = newName;
            library[newName] = gradient;
            PersistActiveGradientLibrary();
            return true;
        }

        /// <summary>
        /// Snapshot of the library names in memory at the time of the call.
        /// </summary>
        public IReadOnlyCollection<string> ListGradientLibraries() => _gradientLibraries.Keys.ToList();

        public bool GradientLibraryExists(string libraryName) => _gradientLibraries.ContainsKey(libraryName);

        public void LoadGradientLibrary(string libraryName)
        {
            if (!GradientLibraryExists(libraryName))
                throw new KeyNotFoundException($"Gradient library '{libraryName}' does not exist in memory.");

            // Only switches which library later gradient calls use; nothing is reloaded or
            // written.
            _activeGradientLibraryName = libraryName;
        }

        public void CreateGradientLibrary(string libraryName)
        {
            if (string.IsNullOrWhiteSpace(libraryName))
                throw new ArgumentException("Library name cannot be null or whitespace.", nameof(libraryName));

            if (GradientLibraryExists(libraryName))
                throw new InvalidOperationException($"Gradient library '{libraryName}' already exists.");

            // Memory is updated first, then an empty file is written through the file manager.
            _gradientLibraries[libraryName] = new ConcurrentDictionary<string, ColorGradient>();
            var dto = CreateGradientLibraryDto(libraryName, new Dictionary<string, ColorGradient>());
            _fileManager.SaveGradientLibrary(libraryName, dto);
        }

        public bool DeleteGradientLibrary(string libraryName)
        {
            // A library that exists only on disk and not in memory returns false, and its file is
            // left in place.
            if (_gradientLibraries.TryRemove(libraryName, out _))
            {
                // The result of the file deletion is ignored, so a missing file still counts as a
                // successful delete.
                _fileManager.DeleteGradientLibrary(libraryName);

                if (_activeGradientLibraryName == libraryName)
                {
                    // When the active library is deleted, an arbitrary remaining library becomes
                    // active; if none is left, DefaultGradientLib is recreated from the built-in
                    // gradients.
                    var firstAvailable = _gradientLibraries.Keys.FirstOrDefault();
                    if (firstAvailable != null)
                    {
                        _activeGradientLibraryName = firstAvailable;
                    }
                    else
                    {
                        CreateDefaultLibrary("DefaultGradientLib");
                        _activeGradientLibraryName = "DefaultGradientLib";
                    }
                }

                return true;
            }

            return false;
        }

        public bool TryGetGradientFromLibrary(string libraryName, string gradientName, out ColorGradient gradient)
        {
            // Assigned first because the out parameter must be set even when the library check
            // short-circuits the lookup.
            gradient = null!;
            return GradientLibraryExists(libraryName) && GetGradientLibrary(libraryName).TryGetValue(gradientName, out gradient!);
        }

        /// <summary>
        /// Copies the entries into a plain dictionary, so the file holds the gradients present at
        /// the moment of copying.
        /// </summary>
        private GradientLibraryFileDto CreateGradientLibraryDto(string name, IDictionary<string, ColorGradient> gradients) =>
            new()
            {
                Version = 1,
                Name = name,
                Gradients = new Dictionary<string, ColorGradient>(gradients)
            };

        private void PersistActiveGradientLibrary()
        {
            // The file is named after the active library, and each call rewrites the whole file,
            // so the call that finishes last decides its contents.
            var dto = CreateGradientLibraryDto(_activeGradientLibraryName, GetActiveGradientLibrary());
            _fileManager.SaveGradientLibrary(_activeGradientLibraryName, dto);
        }
    }
    #endregion

    #region Singleton Store
    /// <summary>
    /// Process-wide entry point: a lazily created single instance that forwards its calls to the
    /// memory store.
    /// </summary>
    public sealed class GradientStore
    {
        /// <summary>
        /// Lazy with its default mode builds the instance only once, even under concurrent first
        /// access. Folder setup and file loading happen at that first access.
        /// </summary>
        private static readonly Lazy<GradientStore> _instance = new(() => CreateInstance());
        private readonly GradientLibraryMemoryStore _memoryStore;
        private readonly GradientLibraryFileManager _fileManager;

        public static GradientStore Instance => _instance.Value;

        public string ActiveGradientLibraryName => _memoryStore.ActiveGradientLibraryName;

        public int GradientCount => _memoryStore.GradientCount;

        private GradientStore(GradientLibraryMemoryStore memoryStore, GradientLibraryFileManager fileManager)
        {
            _memoryStore = memoryStore;
            _fileManager = fileManager;
        }

        public List<ColorGradient> GetAllGradientFromLibrary(string libraryName)
        {
            return _memoryStore.GetAllGradientFromLibrary(libraryName);
        }

        /// <summary>
        /// Loads all libraries from file into memory.
        /// </summary>
        public void RefreshAllLibsFromFile()
        {
            _memoryStore.RefreshLibsFromFile();
        }

        /// <summary>
        /// Gets all libraries and their contents as a dictionary.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<ColorData>>> GetAllLibraries()
        {
            return _memoryStore.GetAllLibraries();
        }

        private static GradientStore CreateInstance()
        {
            // This fixed name matches the fallback name DeleteGradientLibrary uses when it
            // recreates a library.
            string defaultLibraryName = "DefaultGradientLib";

            // Constructing the paths creates the GradientLibraries folder, so the folder exists
            // before the memory store enumerates it.
            var paths = new GradientLibraryPaths(PigmentPaths.GetOrCreateApplicationDataPath());
            var serializer = new FileGradientLibrarySerializer();
            var fileManager = new GradientLibraryFileManager(serializer, paths);
            var memoryStore = new GradientLibraryMemoryStore(fileManager, defaultLibraryName);

            return new GradientStore(memoryStore, fileManager);
        }

        #region Gradient Operations - Delegated to Memory Store
        public IReadOnlyDictionary<string, ColorGradient> GetAllGradients() => _memoryStore.GetAllGradients();

        public bool TryGetGradient(string gradientName, out ColorGradient gradient) =>
            _memoryStore.TryGetGradient(gradientName, out gradient);

        public bool HasGradient(string gradientName) => _memoryStore.HasGradient(gradientName);

        public bool LibraryExists(string libraryName) => _memoryStore.LibraryExists(libraryName);

        public void SaveGradient(string gradientName, ColorGradient gradient) =>
            _memoryStore.SaveGradient(gradientName, gradient);

        public bool DeleteGradient(string gradientName) => _memoryStore.DeleteGradient(gradientName);

        public bool RenameGradient(string oldName, string newName) =>
            _memoryStore.RenameGradient(oldName, newName);
        #endregion

        #region Library Operations - Delegated to Memory Store
        public IReadOnlyCollection<string> ListGradientLibraries() => _memoryStore.ListGradientLibraries();

        public bool GradientLibraryExists(string libraryName) => _memoryStore.GradientLibraryExists(libraryName);

        public void LoadGradientLibrary(string libraryName) => _memoryStore.LoadGradientLibrary(libraryName);

        public void CreateGradientLibrary(string libraryName) => _memoryStore.CreateGradientLibrary(libraryName);

        public bool DeleteGradientLibrary(string libraryName) => _memoryStore.DeleteGradientLibrary(libraryName);

        public bool TryGetGradientFromLibrary(string libraryName, string gradientName, out ColorGradient gradient) =>
            _memoryStore.TryGetGradientFromLibrary(libraryName, gradientName, out gradient);
        #endregion
    }
    #endregion
}
