/*
 * Keeps every color library in memory as a concurrent map from library name to a map from color
 * name to color, filled from the LibraryFileManager at construction and again on refresh. One
 * active library name selects where the color methods read and write, and each change to that
 * library writes the whole library back through SaveLibrary. Creating and copying a library save
 * its file at once, and deleting one removes its file and, if it was active, moves to another
 * library.
 */
using System.Collections.Concurrent;

namespace PigmentsCore.Domains.Colors
{
    public class ColorLibraryMemoryStore
    {
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, ColorData>> _libraries;
        private readonly LibraryFileManager _fileManager;
        /// <summary>
        /// If this name has no entry, GetActiveLibrary adds an empty one on first use, so color
        /// lookups never fail on a missing library.
        /// </summary>
        private string _activeLibraryName;

        public string ActiveLibraryName => _activeLibraryName;
        public int ColorCount => GetActiveLibrary().Count;

        public ColorLibraryMemoryStore(LibraryFileManager fileManager, string initialActiveLibrary)
        {
            _fileManager = fileManager;
            _libraries = new ConcurrentDictionary<string, ConcurrentDictionary<string, ColorData>>();
            _activeLibraryName = initialActiveLibrary;

            LoadAllLibrariesIntoMemory();
        }
        /// <summary>
        /// Reload all libraries from disk and replace in-memory contents.
        /// </summary>
        public void RefreshLibsFromFile()
        {
            LoadAllLibrariesIntoMemory();
        }
        /// <summary>
        /// Loads all libraries from file manager into memory.
        /// </summary>
        private void LoadAllLibrariesIntoMemory()
        {
            // Files that fail to load are already skipped by the file manager. Names found on disk
            // overwrite their in-memory entries, while libraries held only in memory are kept.
            var allLibraries = _fileManager.LoadAllLibraries();
            foreach (var library in allLibraries)
            {
                var concurrentDict = new ConcurrentDictionary<string, ColorData>();
                foreach (var color in library.Value.Colors)
                {
                    concurrentDict[color.Key] = color.Value;
                }
                _libraries[library.Key] = concurrentDict;
            }

            // Ensure active library exists
            if (!_libraries.ContainsKey(_activeLibraryName))
            {
                // The active library gets an empty in-memory entry when no file supplied it; it
                // reaches disk only on its first save.
                CreateLibraryInMemory(_activeLibraryName);
            }
        }

        /// <summary>
        /// Returns a copy, so later changes to the store do not show up in the caller's dictionary.
        /// </summary>
        public IReadOnlyDictionary<string, ColorData> GetAllColors() => new Dictionary<string, ColorData>(GetActiveLibrary());
        public bool TryGetColor(string colorName, out ColorData color) => GetActiveLibrary().TryGetValue(colorName, out color);
        /// <summary>
        /// Checks existence first because GetLibrary would otherwise add an empty library for an
        /// unknown name.
        /// </summary>
        public List<ColorData> GetAllColorFromLib(string libraryName) =>
            LibraryExists(libraryName) ? GetLibrary(libraryName).Values.ToList() : new List<ColorData>();
        public bool HasColor(string colorName) => GetActiveLibrary().ContainsKey(colorName);

        public void SaveColor(string colorName, ColorData color)
        {
            if (string.IsNullOrWhiteSpace(colorName))
                throw new ArgumentException("Color name cannot be null or whitespace.", nameof(colorName));

            var activeLibrary = GetActiveLibrary();
            activeLibrary[colorName] = color; // overwrite allowed
            // Each save rewrites the whole active library file, not just this color.
            PersistActiveLibrary();
        }

        public bool DeleteColor(string colorName)
        {
            var activeLibrary = GetActiveLibrary();
            // The file is rewritten only when something was actually removed.
            if (activeLibrary.TryRemove(colorName, out _))
            {
                PersistActiveLibrary();
                return true;
            }
            return false;
        }

        public bool RenameColor(string oldName, string newName)
        {
            if (string.IsNullOrWhiteSpace(newName))
                throw new ArgumentException("New color name cannot be null or whitespace.", nameof(newName));

            var activeLibrary = GetActiveLibrary();
            // The color is taken out first; if the new name is taken, it goes back under the old
            // name and false is returned. Renaming to the same name succeeds, since the removal
            // frees the key, and the same instance is re-keyed with its Name updated.
            if (!activeLibrary.TryRemove(oldName, out var color))
                return false; // old name doesn't exist

            if (activeLibrary.ContainsKey(newName))
            {
                activeLibrary[oldName] = color; // keep the original color
                return false; // new name already exists
            }

            color.Name = newName;
            activeLibrary[newName] = color;
            PersistActiveLibrary();
            return true;
        }

        // Library Management
        public IReadOnlyCollection<string> ListLibraries() => _libraries.Keys.ToList();

        public bool LibraryExists(string libraryName) => _libraries.ContainsKey(libraryName);

        public void LoadLibrary(string libraryName)
        {
            if (!LibraryExists(libraryName))
                throw new KeyNotFoundException($"Library '{libraryName}' does not exist in memory.");

            // Only switches the active name; nothing is read from disk.
            _activeLibraryName = libraryName;
        }

        public void CreateLibrary(string libraryName)
        {
            if (string.IsNullOrWhiteSpace(libraryName))
                throw new ArgumentException("Library name cannot be null or whitespace.", nameof(libraryName));

            if (LibraryExists(libraryName))
                throw new InvalidOperationException($"Library '{libraryName}' already exists.");

            CreateLibraryInMemory(libraryName);
            
            // Save to file immediately
            var libraryDto = CreateLibraryDto(libraryName, new Dictionary<string, ColorData>());
            _fileManager.SaveLibrary(libraryName, libraryDto);
        }

        public bool DeleteLibrary(string libraryName)
        {
            // A name not in memory returns false without touching disk, even if a file exists for
            // it.
            var removed = _libraries.TryRemove(libraryName, out _);
            if (removed)
            {
                // Delete from file system
                _fileManager.DeleteLibrary(libraryName);

                if (_activeLibraryName == libraryName)
                {
                    // The replacement is whichever remaining key the dictionary yields first, or
                    // "Default" when none remain, in which case CreateLibrary also writes an empty
                    // Default file.
                    _activeLibraryName = _libraries.Keys.FirstOrDefault() ?? "Default";

                    if (!_libraries.ContainsKey(_activeLibraryName))
                    {
                        CreateLibrary(_activeLibraryName);
                    }
                }
            }
            return removed;
        }

        public void CopyLibrary(string sourceLibraryName, string destinationLibraryName)
        {
            if (!LibraryExists(sourceLibraryName))
                throw new KeyNotFoundException($"Source library '{sourceLibraryName}' does not exist.");

            if (LibraryExists(destinationLibraryName))
                throw new InvalidOperationException($"Destination library '{destinationLibraryName}' already exists.");

            var sourceDictionary = GetLibrary(sourceLibraryName);
            // Each color is cloned, so changes in one library do not reach the other.
            var copiedDictionary = new ConcurrentDictionary<string, ColorData>(
                sourceDictionary.ToDictionary(kvp => kvp.Key, kvp => (ColorData)kvp.Value.Clone()));

            _libraries[destinationLibraryName] = copiedDictionary;
            
            // Save to file immediately
            var libraryDto = CreateLibraryDto(destinationLibraryName, copiedDictionary);
            _fileManager.SaveLibrary(destinationLibraryName, libraryDto);
        }

        public bool TryGetColorFromLibrary(string libraryName, string colorName, out ColorData color)
        {
            // The null default covers a missing library, where TryGetValue is never called.
            color = null!;
            return LibraryExists(libraryName) && GetLibrary(libraryName).TryGetValue(colorName, out color!);
        }

        /// <summary>
        /// Each library is copied into a plain dictionary so callers cannot change the store's
        /// maps, though the color objects themselves are shared.
        /// </summary>
        public Dictionary<string, Dictionary<string, ColorData>> GetAllLibraries()
        {
            var result = new Dictionary<string, Dictionary<string, ColorData>>();
            foreach (var kvp in _libraries)
            {
                result[kvp.Key] = new Dictionary<string, ColorData>(kvp.Value);
            }
            return result;
        }

        // Helper methods
        private LibraryFileDto CreateLibraryDto(string name, IDictionary<string, ColorData> colors)
        {
            // SaveLibrary also sets Version and Name before writing; the colors are copied into a
            // plain dictionary for serialization.
            return new LibraryFileDto
            {
                Version = 1,
                Name = name,
                Colors = new Dictionary<string, ColorData>(colors)
            };
        }

        private void PersistActiveLibrary()
        {
            var libraryDto = CreateLibraryDto(_activeLibraryName, GetActiveLibrary());
            _fileManager.SaveLibrary(_activeLibraryName, libraryDto);
        }

        private ConcurrentDictionary<string, ColorData> GetActiveLibrary()
        {
            // With GetOrAdd, a missing active library is recreated empty in memory instead of
            // throwing.
            return _libraries.GetOrAdd(_activeLibraryName, _ => new ConcurrentDictionary<string, ColorData>());
        }

        private ConcurrentDictionary<string, ColorData> GetLibrary(string libraryName)
        {
            // Unlike the public lookups, this adds an empty library for unknown names, so callers
            // check LibraryExists first.
            return _libraries.GetOrAdd(libraryName, _ => new ConcurrentDictionary<string, ColorData>());
        }

        private void CreateLibraryInMemory(string libraryName)
        {
            // Replaces any existing entry with an empty map and writes nothing to disk.
            _libraries[libraryName] = new ConcurrentDictionary<string, ColorData>();
        }
    }
}
