/*
 * Declares a single migration step for library DTOs, keyed by source version.
 */
namespace PigmentsCore.Domains.Colors
{
    public interface ILibraryMigration
    {
        int FromVersion { get; }
        LibraryFileDto Migrate(LibraryFileDto dto);
    }
}
