/*
 * Tests the ColorStore singleton against the temporary app data folder that TestSetup prepares,
 * covering library creation, copying, switching and deletion, colour edits, ColorData conversions,
 * and export and import. Every test shares the same store and the same Libraries folder, and the
 * active library one test picks is still active in the next. Each test therefore works on
 * libraries whose names carry its own prefix, such as J1 or J2, so the tests stay apart. Each
 * change made through the store is then checked twice: in memory, and in the JSON file it writes
 * under AppDir/Libraries.
 */
using PigmentsCore.Domains.Colors;
using static PigmentsCore.Tests.TestSetup;

namespace PigmentsCore.Tests
{
    public class ColorLibraryTests
    {
        /// <summary>
        /// The singleton keeps its active library across tests, so each test first makes its own
        /// library active with ActiveLibrary.
        /// </summary>
        private static readonly ColorStore Store = ColorStore.Instance;

        /// <summary>
        /// For example, "J1Copy" maps to AppDir/Libraries/J1Copy.json, which lets a test check that
        /// the disk follows the store.
        /// </summary>
        private static string LibraryFile(string name) => Path.Combine(AppDir, "Libraries", name + ".json");

        [Fact]
        public void J1_LibrariesAreCreatedCopiedSwitchedAndDeleted()
        {
            // The built-in DefaultColorLib must hold exactly the SoftPastels names; both sides are
            // sorted, so storage order does not matter.
            Assert.Equal(ColorStandardLibs.SoftPastels.Keys.OrderBy(k => k),
                Store.GetAllColorFromLib("DefaultColorLib").Select(c => c.Name).OrderBy(k => k));

            // This gives the source library one colour, so the copy has content that can be
            // checked.
            ActiveLibrary("J1Lib", Color("Sand", 194, 178, 128));
            Store.CopyLibrary("J1Lib", "J1Copy");
            Assert.True(File.Exists(LibraryFile("J1Copy")));
            Assert.Contains("J1Copy", Store.ListLibraries());
            Assert.True(Store.TryGetColorFromLibrary("J1Copy", "Sand", out _));

            // J1Copy is made active first, so the delete below also covers removing the active
            // library.
            Store.LoadLibrary("J1Copy");
            Assert.Equal("J1Copy", Store.ActiveLibraryName);
            // When the active library is deleted, the store moves the active library to another
            // one that still exists; the test does not pin which one.
            Assert.True(Store.DeleteLibrary("J1Copy"));
            Assert.False(Store.LibraryExists("J1Copy"));
            Assert.False(File.Exists(LibraryFile("J1Copy")));
            Assert.NotEqual("J1Copy", Store.ActiveLibraryName);
            Assert.True(Store.LibraryExists(Store.ActiveLibraryName));

            // This file is written straight into the Libraries folder and is seen only after
            // RefreshAllLibsFromFile rereads the folder.
            File.WriteAllText(LibraryFile("J1FromDisk"), "{ \"version\": 1, \"name\": \"J1FromDisk\", \"colors\": {} }");
            Store.RefreshAllLibsFromFile();
            Assert.Contains("J1FromDisk", Store.GetAllLibraries().Keys);
        }

        [Fact]
        public void J1_TakenOrBlankLibraryNamesAreRefused()
        {
            // J1Taken must exist first, so that both the second create and the copy onto that name
            // meet a taken name.
            Store.CreateLibrary("J1Taken");
            Assert.Throws<InvalidOperationException>(() => Store.CreateLibrary("J1Taken"));
            Assert.Throws<InvalidOperationException>(() => Store.CopyLibrary("DefaultColorLib", "J1Taken"));
            // A missing source library or a missing target to load throws KeyNotFoundException,
            // while a blank name throws ArgumentException.
            Assert.Throws<KeyNotFoundException>(() => Store.CopyLibrary("J1Nowhere", "J1Other"));
            Assert.Throws<KeyNotFoundException>(() => Store.LoadLibrary("J1Nowhere"));
            Assert.Throws<ArgumentException>(() => Store.CreateLibrary(" "));
            // Deleting a library that does not exist returns false instead of throwing.
            Assert.False(Store.DeleteLibrary("J1Nowhere"));
        }

        /// <summary>
        /// Checks that a copy does not share ColorData objects with its source: a rename in the
        /// copy must not reach the source.
        /// </summary>
        [Fact]
        public void J1_RenamingInACopyLeavesTheSourceAlone()
        {
            ActiveLibrary("J1Studio", Color("Grass", 60, 160, 60));
            Store.CopyLibrary("J1Studio", "J1StudioCopy");
            // RenameColor works on the active library, so loading the copy confines the rename to
            // it.
            Store.LoadLibrary("J1StudioCopy");

            Assert.True(Store.RenameColor("Grass", "Lawn"));

            // The source keeps both its key and the stored ColorData.Name as "Grass".
            Assert.True(Store.TryGetColorFromLibrary("J1Studio", "Grass", out ColorData grass));
            Assert.Equal("Grass", grass.Name);
        }

        [Fact]
        public void J2_ColorsAreSavedLookedUpRenamedAndDeleted()
        {
            ActiveLibrary("J2Lib", Color("Brick", 178, 34, 34));
            // Brick comes from ActiveLibrary and Slate from this call, which gives the ColorCount
            // of 2 below.
            Store.SaveColor("Slate", Color("Slate", 112, 128, 144));

            Assert.True(Store.HasColor("Slate"));
            Assert.Equal(2, Store.ColorCount);
            Assert.True(Store.TryGetColor("Brick", out ColorData brick));
            AssertRgb(178, 34, 34, brick);
            // SaveColor writes the library file at once, so the new key is already on disk.
            Assert.Contains("\"Slate\"", File.ReadAllText(Path.Combine(AppDir, "Libraries", "J2Lib.json")));

            // A rename changes both the dictionary key and the stored ColorData.Name, as the
            // lookup through GetAllColorFromLib shows.
            Assert.True(Store.RenameColor("Slate", "Stone"));
            Assert.Equal(new[] { "Brick", "Stone" }, Store.GetAllColors().Keys.OrderBy(k => k));
            Assert.Equal("Stone", Store.GetAllColorFromLib("J2Lib").Single(c => c.Name == "Stone").Name);

            Assert.True(Store.DeleteColor("Stone"));
            // The second delete finds nothing and returns false.
            Assert.False(Store.DeleteColor("Stone"));
            Assert.False(Store.HasColor("Stone"));

            // Once the active library has moved away, J2Lib is still readable by name, and an
            // unknown library gives false rather than an exception.
            Store.LoadLibrary("DefaultColorLib");
            Assert.True(Store.TryGetColorFromLibrary("J2Lib", "Brick", out ColorData fromLib));
            AssertRgb(178, 34, 34, fromLib);
            Assert.False(Store.TryGetColorFromLibrary("J2Nowhere", "Brick", out _));
        }

        [Fact]
        public void J2_TakenMissingAndBlankColorNames()
        {
            ActiveLibrary("J2Rules", Color("Red", 255, 0, 0), Color("Blue", 0, 0, 255));

            // A rename onto a taken name returns false, and both colours keep their values, as the
            // checks below confirm.
            Assert.False(Store.RenameColor("Red", "Blue"));
            Assert.True(Store.TryGetColor("Red", out ColorData red));
            AssertRgb(255, 0, 0, red);
            Assert.True(Store.TryGetColor("Blue", out ColorData blue));
            AssertRgb(0, 0, 255, blue);
            Assert.False(Store.RenameColor("Green", "Lime"));

            // Blank names throw ArgumentException; the unchanged count of 2 shows that neither
            // failed call added anything.
            Assert.Throws<ArgumentException>(() => Store.SaveColor(" ", Color("x", 1, 2, 3)));
            Assert.Throws<ArgumentException>(() => Store.RenameColor("Red", ""));
            Assert.Equal(2, Store.ColorCount);
        }

        [Fact]
        public void J2_ColorDataConversions()
        {
            // An alpha of 51 is not opaque, so the round trips below also check that alpha
            // survives.
            ColorData color = new ColorData { Name = "Half", R = 255, G = 128, B = 0, A = 51 };

            // Both round trips, through Eto and through System.Drawing, keep all four channels.
            ColorData fromEto = ColorData.FromEtoColor(color.ToEtoColor(), "Half");
            Assert.Equal((255, 128, 0, 51), (fromEto.R, fromEto.G, fromEto.B, fromEto.A));
            ColorData fromDrawing = ColorData.FromDrawingColor(color.ToDrawingColor(), "Half");
            Assert.Equal((255, 128, 0, 51), (fromDrawing.R, fromDrawing.G, fromDrawing.B, fromDrawing.A));
            // ToString gives the format "R,G,B (A)".
            Assert.Equal("255,128,0 (51)", color.ToString());
        }

        [Fact]
        public void J3_LibrariesAreExportedInspectedAndImported()
        {
            ActiveLibrary("J3A", Color("Brick", 178, 34, 34), Color("Moss", 90, 120, 40));
            ActiveLibrary("J3B", Color("Sky", 135, 206, 235));
            string file = Path.Combine(Root, "j3-export.json");
            // J3Nowhere does not exist and is left out of the export, as the LibraryNames check
            // below shows.
            Store.ExportLibraries(file, new[] { "J3A", "J3B", "J3Nowhere" });

            ColorStore.ExportFileInfo info = Store.GetExportFileInfo(file);
            Assert.Equal(new[] { "J3A", "J3B" }, info.LibraryNames);
            // TotalColors adds up the colours of every library: 2 in J3A plus 1 in J3B gives 3.
            Assert.Equal(3, info.TotalColors);
            // Both exported libraries still exist in the store, so both count as conflicts.
            Assert.Equal(new[] { "J3A", "J3B" }, info.ConflictingLibraries);

            Store.DeleteLibrary("J3A");
            // By default an existing library is skipped: only the deleted J3A comes back, and a
            // skip still counts as success.
            ColorStore.ImportResult result = Store.ImportLibrariesDetailed(file);
            Assert.Equal(new[] { "J3A" }, result.ImportedLibraries);
            Assert.Equal(new[] { "J3B" }, result.SkippedLibraries);
            Assert.True(result.IsSuccess);
            Assert.True(File.Exists(Path.Combine(AppDir, "Libraries", "J3A.json")));
            Assert.True(Store.TryGetColorFromLibrary("J3A", "Moss", out ColorData moss));
            AssertRgb(90, 120, 40, moss);

            // With overwriteExisting, J3B is imported as well.
            result = Store.ImportLibrariesDetailed(file, overwriteExisting: true);
            Assert.Equal(new[] { "J3A", "J3B" }, result.ImportedLibraries);
        }

        [Fact]
        public void J3_ExportAndImportErrors()
        {
            Assert.Throws<InvalidOperationException>(() =>
                Store.ExportLibraries(Path.Combine(Root, "j3-none.json"), new[] { "J3Nowhere" }));
            // A missing file throws, instead of being reported in the result.
            Assert.Throws<FileNotFoundException>(() => Store.ImportLibrariesDetailed(Path.Combine(Root, "j3-missing.json")));

            string badName = Path.Combine(Root, "j3-bad-name.json");
            // A library name containing "/" fails on its own, under its name in FailedLibraries,
            // and is not added to the store.
            File.WriteAllText(badName, "{ \"version\": 1, \"libraries\": { \"J3/Bad\": { \"version\": 1, \"colors\": {} } } }");
            ColorStore.ImportResult result = Store.ImportLibrariesDetailed(badName);
            Assert.Contains("J3/Bad", result.FailedLibraries.Keys);
            Assert.False(Store.LibraryExists("J3/Bad"));

            string unreadable = Path.Combine(Root, "j3-unreadable.json");
            File.WriteAllText(unreadable, "this is not json");
            // A file that cannot be parsed gives the single failure key FILE_READ_ERROR instead of
            // an exception, and IsSuccess is false.
            result = Store.ImportLibrariesDetailed(unreadable);
            Assert.Equal(new[] { "FILE_READ_ERROR" }, result.FailedLibraries.Keys);
            Assert.False(result.IsSuccess);
        }
    }
}
