/*
 * Tests the RuleStore and ShortcutStore singletons. A rule gives a colour from a named library to
 * groups whose names start with its prefix. A shortcut ties a key to a colour in a library. Both
 * stores save to their JSON files under AppDir/Config and reload from them. Both stores also
 * depend on ColorStore, so colours must be saved there first.
 */
using PigmentsCore.Domains.Colors;
using PigmentsCore.Domains.Rules;
using PigmentsCore.Domains.Shortcut;
using static PigmentsCore.Tests.TestSetup;

namespace PigmentsCore.Tests
{
    public class RuleAndShortcutTests
    {
        private static readonly RuleStore Rules = RuleStore.Instance;
        private static readonly ShortcutStore Shortcuts = ShortcutStore.Instance;

        [Fact]
        public void J7_RulesGiveGroupsTheirColor()
        {
            ActiveLibrary("J7Lib", Color("Brick", 178, 34, 34), Color("Slate", 112, 128, 144));

            Rules.AddOrUpdate("J7Wall", "Brick", "J7Lib", true);
            // The match ignores case and needs only a prefix: "j7wall_north" starts with "J7Wall".
            AssertRgb(178, 34, 34, Rules.GetAutoColor("j7wall_north"));
            // The same prefix and library replace the rule's colour instead of adding a second
            // rule.
            Rules.AddOrUpdate("J7Wall", "Slate", "J7Lib", true);
            AssertRgb(112, 128, 144, Rules.GetAutoColor("J7Wall_North"));
            Assert.Contains("\"J7Wall\"", File.ReadAllText(Path.Combine(AppDir, "Config", "AutoColorRules.json")));

            Rules.SetEnabled("J7Wall", "J7Lib", false);
            Assert.Null(Rules.GetAutoColor("J7Wall_North"));
            Rules.SetEnabled("J7Wall", "J7Lib", true);

            // After a reload, the colour name, library, enabled flag and resolved Color all come
            // back from the file.
            Rules.RefreshFromFile();
            ColorRule rule = Rules.GetAll().Single(r => r.Prefix == "J7Wall");
            Assert.Equal(("Slate", "J7Lib", true), (rule.ColorName, rule.Library, rule.IsEnabled));
            Assert.Equal(System.Drawing.Color.FromArgb(112, 128, 144).ToArgb(), rule.Color.ToArgb());

            Assert.True(Rules.Remove("J7Wall"));
            Assert.False(Rules.Remove("J7Wall"));
            Assert.DoesNotContain(Rules.GetAll(), r => r.Prefix == "J7Wall");
        }

        [Fact]
        public void J7_FirstEnabledMatchingRuleWins()
        {
            ActiveLibrary("J7Order", Color("Red", 255, 0, 0), Color("Blue", 0, 0, 255), Color("Grey", 90, 90, 90));
            Rules.AddOrUpdate("K7Roof", "Grey", "J7Order", true);
            Rules.SetEnabled("K7Roof", "J7Order", false);
            Rules.AddOrUpdate("k7r", "Red", "J7Order", true);
            Rules.AddOrUpdate("K7", "Blue", "J7Order", true);
            // This rule names a colour the library lacks, so it is not added, as the next line
            // checks.
            Rules.AddOrUpdate("K7Floor", "NoSuchColor", "J7Order", true);

            Assert.DoesNotContain(Rules.GetAll(), r => r.Prefix == "K7Floor");
            // K7Roof is the closest match but disabled; of the enabled rules, k7r comes first in
            // the order they were added and wins over K7, giving red.
            AssertRgb(255, 0, 0, Rules.GetAutoColor("K7ROOF1"));
            Rules.SetEnabled("k7r", "J7Order", false);
            // With k7r disabled, K7 is the next enabled match, giving blue.
            AssertRgb(0, 0, 255, Rules.GetAutoColor("k7roof1"));
            Assert.Null(Rules.GetAutoColor("X7Roof"));
        }

        [Fact]
        public void J7_NewDisabledRuleGivesNoColor()
        {
            ActiveLibrary("J7Disabled", Color("Slate", 112, 128, 144));

            // A rule added as disabled stays disabled and gives no colour.
            Rules.AddOrUpdate("J7Slope", "Slate", "J7Disabled", false);

            Assert.Null(Rules.GetAutoColor("J7Slope1"));
            Assert.False(Rules.GetAll().Single(r => r.Prefix == "J7Slope").IsEnabled);
        }

        [Fact]
        public void J8_ShortcutsGiveTheCurrentLibraryColor()
        {
            ActiveLibrary("J8Lib", Color("Moss", 90, 120, 40));
            Assert.True(ColorStore.Instance.TryGetColor("Moss", out ColorData moss));

            Shortcuts.Set("j8a", moss, "J8Lib");
            AssertRgb(90, 120, 40, Shortcuts.GetColorByShortcut("j8a"));
            Assert.Contains("\"j8a\"", File.ReadAllText(Path.Combine(AppDir, "Config", "ShortcutAssignments.json")));

            // GetColorByShortcut looks the colour up by name each time, so saving Moss again
            // changes its result.
            ColorStore.Instance.SaveColor("Moss", Color("Moss", 1, 2, 3));
            AssertRgb(1, 2, 3, Shortcuts.GetColorByShortcut("j8a"));

            // After the reload, the shortcut's own Color still holds the 90,120,40 it was set
            // with, unlike the lookup above.
            Shortcuts.RefreshFromFile();
            Assert.True(Shortcuts.TryGet("j8a", out ColorShortcut shortcut));
            Assert.Equal(("Moss", "J8Lib"), (shortcut.ColorName, shortcut.Library));
            Assert.Equal(System.Drawing.Color.FromArgb(90, 120, 40).ToArgb(), shortcut.Color.ToArgb());
            Assert.Contains("j8a", Shortcuts.GetAll().Keys);

            Assert.True(Shortcuts.Remove("j8a"));
            Assert.False(Shortcuts.Remove("j8a"));
            Assert.False(Shortcuts.TryGet("j8a", out _));
        }

        [Fact]
        public void J8_UnknownShortcutOrMissingColorThrows()
        {
            ActiveLibrary("J8Gone", Color("Fog", 200, 200, 200));
            Shortcuts.Set("j8b", Color("Fog", 200, 200, 200), "J8Gone");
            // The shortcut's colour is deleted after it is assigned, so the lookup below throws,
            // just as it does for an unknown key.
            ColorStore.Instance.DeleteColor("Fog");

            Assert.Throws<KeyNotFoundException>(() => Shortcuts.GetColorByShortcut("j8b"));
            Assert.Throws<KeyNotFoundException>(() => Shortcuts.GetColorByShortcut("j8-unknown"));
        }
    }
}
