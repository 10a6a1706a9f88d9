/*
 * Builds a fixed set of named preset gradients from lists of hex color codes, spacing the stops
 * evenly across 0..1, once when the static class is first used.
 */
namespace PigmentsCore.Domains.Colors
{
    public static class GradientLibrary
    {
        private static ColorGradient MakeGradient(string name, string[] hexStops, bool linear)
        {
            var g = new ColorGradient { Name = name, LinearInterpolation = linear };
            // Stop i sits at i/(n-1), so the ends land exactly on 0 and 1; five colors give 0,
            // 0.25, 0.5, 0.75 and 1. Since the positions rise, each AddStop appends to the end.
            int n = Math.Max(2, hexStops.Length);
            for (int i = 0; i < n; i++)
            {
                double t = (n == 1) ? 0 : (double)i / (n - 1);
                g.AddStop(FromHex(hexStops[i]), t);
            }
            return g;
        }

        private static ColorData FromHex(string hex)
        {
            // Accepts an optional leading '#' and surrounding spaces, and expands three-digit
            // shorthand by doubling each digit, so "fa0" becomes "ffaa00".
            hex = hex.Trim().TrimStart('#');
            if (hex.Length == 3)
                hex = new string(new[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
            // Each pair of digits is parsed in base 16, e.g. "1A" gives 26; alpha is always 255.
            byte r = Convert.ToByte(hex[..2], 16);
            byte g = Convert.ToByte(hex[2..4], 16);
            byte b = Convert.ToByte(hex[4..6], 16);
            return new ColorData { R = r, G = g, B = b, A = 255 };
        }

        /// <summary>
        /// Every preset here is built with LinearInterpolation set to true and is keyed by the same
        /// name it is given.
        /// </summary>
        public static readonly Dictionary<string, ColorGradient> Gradients = new()
{
            // ---- Perceptually uniform (rough stops approximating Matplotlib) ----
            {"Viridis", MakeGradient("Viridis", new[] {
                "#440154", "#482878", "#3E4989", "#31688E", "#26828E",
                "#1F9E89", "#35B779", "#6DCD59", "#B4DE2C", "#FDE725"}, true)},
            {"Plasma", MakeGradient("Plasma", new[] {
                "#0D0887", "#5C01A6", "#9C179E", "#CC4778", "#ED7953", "#FB9F3A", "#F0F921"}, true)},
            {"Inferno", MakeGradient("Inferno", new[] {
                "#000004", "#1B0C41", "#4A0C6B", "#781C6D", "#A52C60",
                "#CF4446", "#ED6925", "#FB9A06", "#F7D13D", "#FCFFA4"}, true)},
            {"Magma", MakeGradient("Magma", new[] {
                "#000004", "#1C1044", "#4F127B", "#812581", "#B5367A",
                "#E55964", "#FB8761", "#FEC36B", "#FBFDBF"}, true)},
            {"Cividis", MakeGradient("Cividis", new[] {
                "#00224E", "#003B6F", "#225A78", "#4A6D6E", "#6E7E61", "#938F55", "#B8A049", "#D6B23F", "#EDD446", "#FDE545"}, true)},

            // ---- Sequential & diverging (Matplotlib-like) ----
            {"Greys", MakeGradient("Greys", new[] {
                "#000000", "#222222", "#555555", "#888888", "#BBBBBB", "#DDDDDD", "#FFFFFF"}, true)},
            {"Blues", MakeGradient("Blues", new[] {
                "#F7FBFF", "#DEEBF7", "#C6DBEF", "#9ECAE1", "#6BAED6", "#3182BD", "#08519C", "#08306B"}, true)},
            {"CoolWarm", MakeGradient("CoolWarm", new[] {
                "#3B4CC0", "#8FA9E7", "#DADADA", "#F6A385", "#B40426"}, true)},
            {"RdBu", MakeGradient("RdBu", new[] {
                "#B2182B", "#D6604D", "#F4A582", "#FFFFFF", "#92C5DE", "#4393C3", "#2166AC"}, true)},
            {"BrBG", MakeGradient("BrBG", new[] {
                "#8C510A", "#BF812D", "#DFC27D", "#F5F5F5", "#80CDC1", "#35978F", "#01665E"}, true)},

            // ---- Practical extras ----
            {"Heat", MakeGradient("Heat", new[] {
                "#000000", "#330000", "#8B0000", "#FF4500", "#FFFF00", "#FFFFFF"}, true)},
            {"Terrain", MakeGradient("Terrain", new[] {
                "#00441B", "#238B45", "#A1D99B", "#D9E4A6", "#DCAE6B", "#8C510A", "#FFFFFF"}, true)},
        };
    }
}
