/*
 * Declares a contract for loading and saving color library files by path.
 */
namespace PigmentsCore.Domains.Colors
{
    public interface ILibrarySerializer
    {
        LibraryFileDto Load(string path);
        void Save(string path, LibraryFileDto dto);

    }
}
