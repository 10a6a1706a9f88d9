/*
 * Holds a gradient as two parallel lists, stop positions in 0..1 and their colors, paired by
 * index. Stops are added, changed and removed by index, and every position passes through Clamp01.
 * GetInterpolatedColor samples one position, and FillEtoMultiStopGradient paints the gradient
 * across a rectangle with Eto brushes; both sort the stops themselves rather than relying on list
 * order.
 */
using Eto.Drawing;
using Newtonsoft.Json;

namespace PigmentsCore.Domains.Colors
{
    [JsonObject]
    public class ColorGradient
    {
        /// <summary>
        /// Set by GetSortedStopsWithAutoEnds when the last fill added a padding stop at 0 or at 1,
        /// and reset at the start of each fill.
        /// </summary>
        private bool HasAutoStart { get; set; } = false;
        private bool HasAutoEnd { get; set; } = false;

        [JsonProperty]
        public List<double> GradientParams { get; private set; } = new();
        [JsonProperty]
        public List<ColorData> Colors { get; private set; } = new();
        public ColorGradient() { }
        [JsonProperty]
        public string Name { get; set; }
        [JsonProperty]
        public bool LinearInterpolation { get; set; } = false;
        /// <summary>
        /// Inserts before the first larger position, so a stop equal to an existing one lands after
        /// it; with [0, 0.5, 1], adding 0.5 gives index 2, and adding 1.2 clamps to 1 and, finding
        /// nothing larger, appends.
        /// </summary>
        public void AddStop(ColorData color, double param)
        {
            param = Clamp01(param);
            //Find insert index to keep the list sorted
            int index = GradientParams.FindIndex(p => p > param);
            if (index < 0)
            {
                index = GradientParams.Count;
            }
            GradientParams.Insert(index, param);
            Colors.Insert(index, color);
        }
        /// <summary>
        /// Out-of-range indexes are ignored, and the stop keeps its index even if its new position
        /// passes a neighbour's.
        /// </summary>
        public void UpdateStop(int index, ColorData color, double param)
        {
            if (index < 0 || index >= Colors.Count || index >= GradientParams.Count)
            {
                return;
            }
            Colors[index] = color;
            GradientParams[index] = Clamp01(param);
        }
        /// <summary>
        /// Mirrors each stop's parameter (p becomes 1 - p) while the colors stay where they are, so
        /// the parameter list is left in descending order.
        /// </summary>
        public void ReverseGradient()
        {
            for (int i = 0; i < GradientParams.Count; i++)
            {
                GradientParams[i] = 1.0 - GradientParams[i];
            }
        }
        public ColorData GetInterpolatedColor(double param)
        {
            // An empty gradient yields opaque black.
            if (Colors.Count == 0 || GradientParams.Count == 0)
            {
                return new ColorData { R = 0, G = 0, B = 0, A = 255 };
            }

            param = Clamp01(param);

            //Sort stops by parameter
            var stops = GradientParams.Select((p, i) => new { Param = p, Color = Colors[i] })
                                   .OrderBy(s => s.Param)
                                   .ToList();

            //Clamp to ends
            if (param <= stops[0].Param)
            {
                return stops[0].Color;
            }

            if (param >= stops[^1].Param)
            {
                return stops[^1].Color;
            }

            //Find segment and interpolate
            for (int i = 0; i < stops.Count - 1; i++)
            {
                var start = stops[i];
                var end = stops[i + 1];

                if (param >= start.Param && param <= end.Param)
                {
                    // t is the fraction of the way through the segment, and each channel is
                    // blended and then truncated by the byte cast: halfway between R 0 and R 255
                    // gives 127.5, stored as 127.
                    double t = (param - start.Param) / (end.Param - start.Param);
                    return new ColorData
                    {
                        R = (byte)(start.Color.R + t * (end.Color.R - start.Color.R)),
                        G = (byte)(start.Color.G + t * (end.Color.G - start.Color.G)),
                        B = (byte)(start.Color.B + t * (end.Color.B - start.Color.B)),
                        A = (byte)(start.Color.A + t * (end.Color.A - start.Color.A)),
                    };
                }
            }

            // Reached only when no comparison holds, as for a NaN position, which Clamp01 passes
            // through unchanged.
            return stops[0].Color;
        }

        /// <summary>
        /// Keeps at least two stops and ignores out-of-range indexes; both lists drop the same
        /// index so they stay paired.
        /// </summary>
        public void RemoveStopAt(int index)
        {
            if (Colors.Count <= 2 || GradientParams.Count <= 2)
            {
                return;
            }

            if (index < 0 || index >= Colors.Count || index >= GradientParams.Count)
            {
                return;
            }
            Colors.RemoveAt(index);
            GradientParams.RemoveAt(index);
        }
        public void FillEtoMultiStopGradient(Graphics g, RectangleF rect)
        {
            HasAutoStart = false;
            HasAutoEnd = false;

            // Nothing is drawn with fewer than two stops or mismatched list lengths.
            if (Colors.Count < 2 || GradientParams.Count != Colors.Count)
            {
                return;
            }


            var (sortedParams, sortedColors) = GetSortedStopsWithAutoEnds();
            // Each adjacent pair of padded stops gets its own sub-rectangle and horizontal
            // two-color brush; red at 0.25 and blue at 0.75 pad to 0, 0.25, 0.75, 1, giving solid
            // red, then red to blue, then solid blue.
            for (int i = 0; i < sortedColors.Count - 1; i++)
            {
                float x0 = (float)sortedParams[i];
                float x1 = (float)sortedParams[i + 1];
                float left = rect.Left + rect.Width * x0;
                float right = rect.Left + rect.Width * x1;
                var sub = new RectangleF(left, rect.Top, right - left, rect.Height);
                using var brush = new LinearGradientBrush(sortedColors[i].ToEtoColor(), sortedColors[i + 1].ToEtoColor(),
                                                          new PointF(left, rect.Top), new PointF(right, rect.Top));
                g.FillRectangle(brush, sub);
            }
        }

        /// <summary>
        /// Repeats the first color at 0 and the last at 1 when the outer stops fall short, so the
        /// segments span the whole width.
        /// </summary>
        private (List<double> sortedParams, List<ColorData> sortedColors) GetSortedStopsWithAutoEnds()
        {
            var stops = GradientParams.Select((p, i) => new { Param = p, Color = Colors[i] })
                                       .OrderBy(s => s.Param)
                                       .ToList();

            var sortedParams = stops.Select(s => s.Param).ToList();
            var sortedColors = stops.Select(s => s.Color).ToList();

            if (sortedParams.Count > 0 && sortedParams[0] > 0.0)
            {
                sortedParams.Insert(0, 0.0);
                sortedColors.Insert(0, sortedColors[0]);
                HasAutoStart = true;
            }

            if (sortedParams.Count > 0 && sortedParams[^1] < 1.0)
            {
                sortedParams.Add(1.0);
                sortedColors.Add(sortedColors[^1]);
                HasAutoEnd = true;
            }

            return (sortedParams, sortedColors);
        }

        /// <summary>
        /// NaN is neither below 0 nor above 1, so it comes back unchanged.
        /// </summary>
        static double Clamp01(double value)
        {
            if (value < 0.0) return 0.0;
            if (value > 1.0) return 1.0;
            return value;
        }
    }
}
