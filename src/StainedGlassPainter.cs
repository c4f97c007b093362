using System;

namespace NorvaDor
{
    /// <summary>
    /// Paints the blocks' face glass: a diamond lattice of translucent coloured panes in dark
    /// leading, with a gold rune and a dark border. Pre-rendered into an RGBA8 pixel buffer.
    /// </summary>
    public static class StainedGlassPainter
    {
        public const int Width = 128;
        public const int Height = 256;

        const float Lead = 3.2f;
        /// <summary>Dark border at the very rim of the texture, in pixels.</summary>
        const float Border = 6f;
        /// <summary>Diagonal spacing of the lattice, in pixels.</summary>
        const float Diamond = 42f;
        const float Stroke = 7f;
        /// <summary>Alpha of the coloured panes; leading, border and rune are opaque.</summary>
        const byte GlassAlpha = 150;

        /// <summary>The pane colours: gold, red, blue and green.</summary>
        static readonly byte[][] Panes = { new byte[] { 222, 150, 52 }, new byte[] { 150, 28, 34 }, new byte[] { 36, 70, 150 }, new byte[] { 40, 112, 66 } };
        static readonly byte[] LeadColour = { 34, 28, 24 };
        static readonly byte[] Gold = { 236, 186, 78 };

        public static byte[] Paint()
        {
            // Rows run from py = 0. Every pixel is written, so the array's zeroed start never
            // shows.
            var pixels = new byte[Width * Height * 4];
            float cx = Width / 2f, top = 56.32f, bottom = 204.8f;
            // A vertical stroke at cx - 12 from bottom to top, with two strokes rising to the
            // right from it. Within 3.5 px is gold and within 5.5 px is lead, which gives a 2 px
            // outline.
            float[][] rune =
            {
                new[] { cx - 12, bottom, cx - 12, top },
                new[] { cx - 12, top + 46, cx + 22, top + 6 },
                new[] { cx - 12, top + 92, cx + 22, top + 52 },
            };
            for (int py = 0; py < Height; py++)
                for (int px = 0; px < Width; px++)
                {
                    int i = (py * Width + px) * 4;
                    byte[] colour;
                    byte a;
                    // Distance to the nearest texture edge. The border takes priority over the
                    // rune and the lattice.
                    if (Math.Min(Math.Min(px, Width - 1 - px), Math.Min(py, Height - 1 - py)) < Border)
                    {
                        colour = LeadColour; a = 255;
                    }
                    else if (NearRune(rune, px, py, 5.5f))
                    {
                        // the rune: gold strokes outlined in lead
                        colour = NearRune(rune, px, py, 3.5f) ? Gold : LeadColour; a = 255;
                    }
                    else
                    {
                        float u = (px + py) / Diamond;
                        // Adding Height keeps v positive, since px - py is never below -255.
                        float v = (px - py + Height) / Diamond;
                        float du = Math.Abs(u - (float)Math.Round(u)) * Diamond;   // px from the nearest lead line
                        float dv = Math.Abs(v - (float)Math.Round(v)) * Diamond;
                        // Lead covers pixels where px + py or px - py + Height is within 1.6 of a
                        // multiple of 42, a band 3.2 px wide measured along x.
                        if (du < 1.6f || dv < 1.6f)
                        {
                            colour = LeadColour; a = 255;
                        }
                        else
                        {
                            // Crossing one lead line changes floor(u) or floor(v) by one, so panes
                            // that share an edge never share a colour. The double modulo keeps the
                            // index in 0..3 even for a negative sum.
                            int col = (int)Math.Floor(u) + (int)Math.Floor(v);
                            colour = Panes[((col % Panes.Length) + Panes.Length) % Panes.Length];
                            float edge = Math.Min(du, dv) / (Diamond / 2f);
                            // edge runs from 0 at the leading to 1 at a pane's centre, so bevel
                            // runs from 0.85 to 1.10. Clamp stops any channel above 231
                            // overflowing.
                            float bevel = 0.85f + 0.25f * edge;
                            pixels[i + 0] = Clamp(colour[0] * bevel);
                            pixels[i + 1] = Clamp(colour[1] * bevel);
                            pixels[i + 2] = Clamp(colour[2] * bevel);
                            pixels[i + 3] = GlassAlpha;
                            // The pane pixel is already complete, so the shared opaque write below
                            // is skipped.
                            continue;
                        }
                    }
                    pixels[i + 0] = colour[0]; pixels[i + 1] = colour[1]; pixels[i + 2] = colour[2]; pixels[i + 3] = a;
                }
            return pixels;
        }

        static byte Clamp(float v) => v < 0 ? (byte)0 : v > 255 ? (byte)255 : (byte)v;

        /// <summary>Distance from (x,y) to the nearest of the rune's segments is at most <paramref name="radius"/> px.</summary>
        static bool NearRune(float[][] segments, float x, float y, float radius)
        {
            foreach (var s in segments)
            {
                float ax = s[0], ay = s[1], bx = s[2], by = s[3];
                float dx = bx - ax, dy = by - ay;
                // t is the closest point's position along the segment, clamped to its ends. A
                // zero-length segment makes t NaN, and it never matches. Comparing squares avoids
                // a square root.
                float t = Math.Max(0f, Math.Min(1f, ((x - ax) * dx + (y - ay) * dy) / (dx * dx + dy * dy)));
                float ex = ax + t * dx - x, ey = ay + t * dy - y;
                if (ex * ex + ey * ey <= radius * radius) return true;
            }
            return false;
        }
    }
}
