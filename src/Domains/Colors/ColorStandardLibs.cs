/*
 * Two fixed starter palettes with the same seven names and RGB values, differing only in alpha;
 * Color.FromArgb takes alpha first.
 */
using System.Drawing;

namespace PigmentsCore.Domains.Colors
{
    public static class ColorStandardLibs
    {
        /// <summary>
        /// Alpha 150 makes these semi-transparent. LibraryFileManager uses this table as the colors
        /// of a library it creates when no file exists, placing this same dictionary instance into
        /// the DTO.
        /// </summary>
        public static readonly Dictionary<string, ColorData> SoftPastels = new()
        {
            {"Black", new ColorData("Black", Color.FromArgb(150, 150, 150, 150))},
            {"Blue",  new ColorData("Blue", Color.FromArgb(150, 100, 100, 255))},
            {"Purple",new ColorData("Purple", Color.FromArgb(150, 180, 100, 255))},
            {"Red",   new ColorData("Red", Color.FromArgb(150, 255, 100, 100))},
            {"Orange",new ColorData("Orange", Color.FromArgb(150, 255, 180, 100))},
            {"Yellow",new ColorData("Yellow", Color.FromArgb(150, 255, 255, 100))},
            {"Green", new ColorData("Green", Color.FromArgb(150, 100, 255, 100))}
        };
        /// <summary>
        /// Same entries as SoftPastels at full opacity, alpha 255.
        /// </summary>
        public static readonly Dictionary<string, ColorData> ColorFull = new()
        {
            {"Black", new ColorData("Black", Color.FromArgb(255, 150, 150, 150))},
            {"Blue",  new ColorData("Blue", Color.FromArgb(255, 100, 100, 255))},
            {"Purple",new ColorData("Purple", Color.FromArgb(255, 180, 100, 255))},
            {"Red",   new ColorData("Red", Color.FromArgb(255, 255, 100, 100))},
            {"Orange",new ColorData("Orange", Color.FromArgb(255, 255, 180, 100))},
            {"Yellow",new ColorData("Yellow", Color.FromArgb(255, 255, 255, 100))},
            {"Green", new ColorData("Green", Color.FromArgb(255, 100, 255, 100))}
        };
    }
}
