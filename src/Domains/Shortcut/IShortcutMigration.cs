/*
 * Declares a single shortcut-file migration step, keyed by its source version.
 */
namespace PigmentsCore.Domains.Shortcut
{
    internal interface IShortcutMigration
    {
        int FromVersion { get; }
        ShortcutFileDto Migrate(ShortcutFileDto dto);
    }
}
