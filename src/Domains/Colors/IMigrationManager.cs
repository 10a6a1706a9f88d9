/*
 * Declares a contract that upgrades a library DTO as a whole.
 */
namespace PigmentsCore.Domains.Colors
{
    public interface IMigrationManager
    {
        LibraryFileDto Migrate(LibraryFileDto dto);
    }
}
