/*
 * Declares a contract for loading and saving gradient library files by path.
 */
namespace PigmentsCore.Domains.Colors
{
    public interface IGradientLibrarySerializer
    {
        GradientLibraryFileDto Load(string path);
        void Save(string path, GradientLibraryFileDto dto);
    }
}
