/*
 * Tests the UserSettings singleton. Its setters accept only libraries that exist and save each
 * change to AppDir/Config/UserSettings.json. An unreadable settings file falls back to defaults
 * and is written again. The last test checks the first-run upgrade that TestSetup triggered, which
 * turned the legacy flat files into a ColorPresets library, rules and shortcuts.
 */
using Newtonsoft.Json.Linq;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;
using PigmentsCore.Domains.Rules;
using PigmentsCore.Domains.Shortcut;
using static PigmentsCore.Tests.TestSetup;

namespace PigmentsCore.Tests
{
    public class SettingsTests
    {
        private static readonly UserSettings Settings = UserSettings.Instance;

        private static string SettingsFile => Path.Combine(AppDir, "Config", "UserSettings.json");

        [Fact]
        public void J9_SettingsAreSetAndSaved()
        {
            // The setters check that a library exists, so both libraries must be created first.
            ColorStore.Instance.CreateLibrary("J9Lib");
            GradientStore.Instance.CreateGradientLibrary("J9Gradients");

            Settings.SetDefaultColorLib("J9Lib");
            Settings.SetDefaultGroupLib("J9Lib");
            Settings.SetDefaultPanelLib("J9Lib");
            Settings.SetDefaultSwatchLib("J9Lib");
            Settings.SetDefaultGradientLib("J9Gradients");
            Settings.SetZeroTransparencyForSwatches(true);
            Settings.SetZeroTransparencyForPanels(true);
            Settings.SetShortcutsEnabled(false);

            Assert.Equal(("J9Lib", "J9Lib", "J9Lib", "J9Lib", "J9Gradients"), (Settings.DefaultColorLib,
                Settings.DefaultGroupLib, Settings.DefaultPanelLib, Settings.DefaultSwatchesLib, Settings.DefaultGradientLib));
            Assert.True(Settings.ZeroTransparencyForSwatches && Settings.ZeroTransparencyForPanels);
            Assert.False(Settings.ShortcutsEnabled);
            // The saved file uses camelCase keys such as defaultSwatchLib and shortcutsEnabled.
            JObject file = JObject.Parse(File.ReadAllText(SettingsFile));
            Assert.Equal("J9Lib", (string?)file["defaultSwatchLib"]);
            Assert.Equal("J9Gradients", (string?)file["defaultGradientLib"]);
            Assert.False((bool)file["shortcutsEnabled"]!);

            Assert.True(Settings.TryGetValidLibrary("J9Lib", out string valid));
            Assert.Equal("J9Lib", valid);
            // On failure the out value holds a fallback, which is J9Lib here.
            Assert.False(Settings.TryGetValidLibrary("J9Nowhere", out valid));
            Assert.Equal("J9Lib", valid);
        }

        [Fact]
        public void J9_MissingLibrariesAreRefused()
        {
            string before = Settings.DefaultColorLib;
            // xUnit's Assert.Throws<Exception> needs exactly the type Exception, not a subclass.
            Assert.Throws<Exception>(() => Settings.SetDefaultColorLib("J9Nowhere"));
            Assert.Throws<Exception>(() => Settings.SetDefaultGroupLib("J9Nowhere"));
            Assert.Throws<Exception>(() => Settings.SetDefaultPanelLib("J9Nowhere"));
            Assert.Throws<Exception>(() => Settings.SetDefaultSwatchLib("J9Nowhere"));
            // DefaultColorLib is a colour library, not a gradient library, so it is refused.
            Assert.Throws<Exception>(() => Settings.SetDefaultGradientLib("DefaultColorLib"));
            // The failed setters left the earlier value in place.
            Assert.Equal(before, Settings.DefaultColorLib);
        }

        [Fact]
        public void J9_UnreadableSettingsFileGivesTheDefaults()
        {
            File.WriteAllText(SettingsFile, "{ not json");

            // The singleton already exists, so the non-public constructor is called directly to
            // load the corrupt file again.
            var loaded = (UserSettings)Activator.CreateInstance(typeof(UserSettings), nonPublic: true)!;

            Assert.Equal(("DefaultColorLib", "DefaultGradientLib"), (loaded.DefaultColorLib, loaded.DefaultGradientLib));
            Assert.True(loaded.ShortcutsEnabled);
            Assert.False(loaded.ZeroTransparencyForPanels);
            // The load writes the file again with the defaults, under version 1.
            Assert.Equal(1, (int)JObject.Parse(File.ReadAllText(SettingsFile))["version"]!);
        }

        [Fact]
        public void J10_FirstStartUpgradesThePreV1Install()
        {
            // The upgrade moved all four legacy files into a single Backup subfolder and left no
            // files at the root of AppDir.
            string backup = Assert.Single(Directory.GetDirectories(Path.Combine(AppDir, "Backup")));
            Assert.Equal(new[] { "AutoColorRules.json", "ColorDefaults.json", "ColorPresets.json", "ShortcutAssignments.json" },
                Directory.GetFiles(backup).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Empty(Directory.GetFiles(AppDir));

            Assert.True(File.Exists(Path.Combine(AppDir, "Libraries", "ColorPresets.json")));
            // The legacy ColorPresets.json became a library named ColorPresets with the same
            // colours.
            Assert.True(ColorStore.Instance.TryGetColorFromLibrary("ColorPresets", "Brick", out ColorData brick));
            AssertRgb(178, 34, 34, brick);

            Assert.True(File.Exists(Path.Combine(AppDir, "Config", "AutoColorRules.json")));
            AssertRgb(178, 34, 34, RuleStore.Instance.GetAutoColor("LegacyWall"));
            // The Ghost rule names the colour Missing, which the presets lack, yet it is kept with
            // library ColorPresets and the colour red.
            ColorRule ghost = RuleStore.Instance.GetAll().Single(r => r.Prefix == "Ghost");
            Assert.Equal(("ColorPresets", System.Drawing.Color.Red.ToArgb()), (ghost.Library, ghost.Color.ToArgb()));

            Assert.True(File.Exists(Path.Combine(AppDir, "Config", "ShortcutAssignments.json")));
            // The legacy shortcut c9, which named Moss, now points into ColorPresets.
            Assert.Equal("ColorPresets", ShortcutStore.Instance.GetAll()["c9"].Library);
            AssertRgb(90, 120, 40, ShortcutStore.Instance.GetColorByShortcut("c9"));
        }
    }
}
