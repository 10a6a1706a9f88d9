/*
 * Sets up shared state for all tests once, before any of them runs. A module initializer points
 * the app data folder at a new temporary folder and writes legacy files there in the pre-V1 flat
 * layout. It then touches UserSettings.Instance, so that start-up and the upgrade run once over
 * those files, and starts the Eto platform for the picker and preview tests. Test parallelisation
 * is turned off because every test shares these singletons and files. ActiveLibrary and AssertRgb
 * are the helpers the tests use most.
 */
using System.Runtime.CompilerServices;
using EtoStandIn;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PigmentsCore.Tests
{
    /// <summary>
    /// Points the app data folder at a new temp folder holding a pre-V1 install, then starts the
    /// library as a user's first start would, so the first-run upgrade runs once for all tests.
    /// </summary>
    internal static class TestSetup
    {
        public static string Root { get; private set; } = string.Empty;
        public static string AppDir { get; private set; } = string.Empty;

        /// <summary>
        /// ModuleInitializer makes this run once, when the test assembly loads and before any test.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            // A new GUID, which the "N" format writes without hyphens, gives each run an empty
            // folder.
            Root = Path.Combine(Path.GetTempPath(), "pigments-tests-" + Guid.NewGuid().ToString("N"));
            // On Linux, .NET reads the application data folder from XDG_CONFIG_HOME, which puts
            // AppDir under Root.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
            AppDir = Path.Combine(Root, "Grasshopper", "PigMents");
            Directory.CreateDirectory(AppDir);

            // These files sit at the AppDir root in the old flat format that the upgrade expects.
            File.WriteAllText(Path.Combine(AppDir, "ColorPresets.json"),
                "{ \"Brick\": { \"Name\": \"Brick\", \"R\": 178, \"G\": 34, \"B\": 34, \"A\": 255 }," +
                "  \"Moss\": { \"Name\": \"Moss\", \"R\": 90, \"G\": 120, \"B\": 40, \"A\": 255 } }");
            File.WriteAllText(Path.Combine(AppDir, "AutoColorRules.json"),
                "[ { \"prefix\": \"Legacy\", \"colorName\": \"Brick\", \"isEnabled\": true }," +
                "  { \"prefix\": \"Ghost\", \"colorName\": \"Missing\", \"isEnabled\": true } ]");
            File.WriteAllText(Path.Combine(AppDir, "ShortcutAssignments.json"), "{ \"c9\": \"Moss\" }");
            File.WriteAllText(Path.Combine(AppDir, "ColorDefaults.json"), "{ }");

            // This must come after the legacy files are written, because touching Instance starts
            // the library and its upgrade.
            _ = UserSettings.Instance;
            Eto.Platform.Initialize(new StandInPlatform());
        }

        /// <summary>
        /// FromArgb with three values gives an alpha of 255.
        /// </summary>
        public static ColorData Color(string name, int r, int g, int b) =>
            new ColorData(name, System.Drawing.Color.FromArgb(r, g, b));

        /// <summary>Creates a colour library holding the given colours and makes it active.</summary>
        public static void ActiveLibrary(string name, params ColorData[] colors)
        {
            // CreateLibrary throws when the name is taken, so each name can be passed here only
            // once per run.
            ColorStore.Instance.CreateLibrary(name);
            ColorStore.Instance.LoadLibrary(name);
            foreach (ColorData color in colors)
            {
                // SaveColor writes to the active library, so the LoadLibrary call above must come
                // first.
                ColorStore.Instance.SaveColor(color.Name, color);
            }
        }

        public static void AssertRgb(int r, int g, int b, ColorData? color)
        {
            Assert.NotNull(color);
            // Only R, G and B are compared; the name and alpha are ignored.
            Assert.Equal((r, g, b), (color!.R, color.G, color.B));
        }
    }
}
