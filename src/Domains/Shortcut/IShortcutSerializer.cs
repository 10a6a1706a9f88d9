/*
 * Declares an internal contract for loading and saving shortcut files by path.
 */
namespace PigmentsCore.Domains.Shortcut
{
    internal interface IShortcutSerializer
    {
        ShortcutFileDto Load(string path);
        void Save(string path, ShortcutFileDto dto);
    }
}
