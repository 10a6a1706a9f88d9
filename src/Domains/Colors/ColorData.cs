using Eto.Drawing;
using Newtonsoft.Json;

namespace PigmentsCore.Domains.Colors
{
    /// <summary>
    /// Represents the serializable color data used by the Pigments system, including name and RGBA components.
    /// </summary>
    [JsonObject]
    public class ColorData
    {
        /// <summary>Gets or sets the alpha (A) component of the color (0–255).</summary>
        [JsonProperty]
        public int A { get; set; } = 255;

        /// <summary>Initializes a new, empty instance of the <see cref="ColorData"/> class.</summary>
        public ColorData() { }

        /// <summary>Initializes a new instance of the <see cref="ColorData"/> class from a <see cref="System.Drawing.Color"/> and a name.</summary>
        /// <param name="name">The name of the color.</param>
        /// <param name="color">The System.Drawing.Color value to copy from.</param>
        public ColorData(string name, System.Drawing.Color color)
        {
            // Components are copied as 0–255 bytes, so the values always stay within range.
            Name = name;
            R = color.R;
            G = color.G;
            B = color.B;
            A = color.A;
        }

        /// <summary>Gets or sets the name of the color. This is the human-friendly label for the color.</summary>
        [JsonProperty]
        public string Name { get; set; }

        /// <summary>Gets or sets the red (R) component of the color (0–255).</summary>
        [JsonProperty]
        public int R { get; set; }

        /// <summary>Gets or sets the green (G) component of the color (0–255).</summary>
        [JsonProperty]
        public int G { get; set; }

        /// <summary>Gets or sets the blue (B) component of the color (0–255).</summary>
        [JsonProperty]
        public int B { get; set; }


        /// <summary>
        /// Converts this <see cref="ColorData"/> to a <see cref="System.Drawing.Color"/> instance (with alpha).
        /// </summary>
        /// <returns>A System.Drawing.Color instance with the same RGBA values.</returns>
        public System.Drawing.Color ToDrawingColor() => System.Drawing.Color.FromArgb(A, R, G, B);

        /// <summary>
        /// Returns a string representation of this color in the format "R,G,B (A)".
        /// </summary>
        /// <returns>A string like "255,0,128 (200)" for R=255, G=0, B=128, A=200.</returns>
        public override string ToString() => $"{R},{G},{B} ({A})";

        /// <summary>
        /// Converts this <see cref="ColorData"/> to an <see cref="Eto.Drawing.Color"/> (UI color type, includes alpha).
        /// </summary>
        /// <returns>The <see cref="Eto.Drawing.Color"/> representation.</returns>
        public Eto.Drawing.Color ToEtoColor()
            => Eto.Drawing.Color.FromArgb(R, G, B, A);

        /// <summary>
        /// Creates a <see cref="ColorData"/> instance from an <see cref="Eto.Drawing.Color"/> using the specified name.
        /// </summary>
        /// <param name="color">The Eto.Drawing.Color instance.</param>
        /// <param name="name">The name to assign to the color data.</param>
        /// <returns>A ColorData instance with values scaled from 0–1f to 0–255.</returns>
        public static ColorData FromEtoColor(Eto.Drawing.Color color, string name)
        {
            // Eto components are floats from 0 to 1; for example, 0.5 × 255 = 127.5, which
            // truncates to 127. Values outside 0–1 wrap around when cast to byte.
            return new ColorData
            {
                Name = name,
                R = (byte)(color.R * 255),
                G = (byte)(color.G * 255),
                B = (byte)(color.B * 255),
                A = (byte)(color.A * 255)
            };
        }

        /// <summary>
        /// Unlike the Eto version, the components are copied directly with no scaling.
        /// </summary>
        public static ColorData FromDrawingColor(System.Drawing.Color color, string name)
        {
            return new ColorData
            {
                Name = name,
                R = color.R,
                G = color.G,
                B = color.B,
                A = color.A
            };
        }

        /// <summary>
        /// All fields are value types or an immutable string, so this copy is fully independent of
        /// the original.
        /// </summary>
        public object Clone()
        {
            return new ColorData
            {
                Name = Name,
                R = R,
                G = G,
                B = B,
                A = A
            };
        }
    }
}
