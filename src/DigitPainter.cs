/*
 * Renders twelve gold glyphs, ten digits then a comma and a period, side by side into one RGBA
 * sheet, and formats balances to fit a given width. Paint asks Lines for each cell's strokes,
 * scaled into the cell. It then sets each pixel's alpha from how many of its 3×3 sub-samples Inked
 * finds within half the stroke width of a segment.
 */
using System.Collections.Generic;
using System.Globalization;

namespace NorvaDor
{
    /// <summary>
    /// Gold stroked digits for a credit display, drawn anti-aliased into one twelve-cell sheet —
    /// ten digits, then a comma and a period.
    /// </summary>
    public static class DigitPainter
    {
        /// <summary>
        /// Each cell is 48 by 72 px, so the sheet is 576 by 72 px.
        /// </summary>
        public const int CellW = 48, CellH = 72, Comma = 10, Dot = 11, Cells = 12;
        public const int Width = CellW * Cells, Height = CellH;

        private const int SS = 3;
        private const float Margin = 9f, Stroke = 8.5f;

        /// <summary>RGBA: gold ink, the shapes in the alpha channel.</summary>
        public static byte[] Paint()
        {
            var rgba = new byte[Width * Height * 4];
            for (int cell = 0; cell < Cells; cell++)
            {
                var lines = Lines(cell);
                for (int py = 0; py < CellH; py++)
                for (int px = 0; px < CellW; px++)
                {
                    int inside = 0;
                    for (int sy = 0; sy < SS; sy++)
                    for (int sx = 0; sx < SS; sx++)
                        if (Inked(lines, px + ((sx + 0.5f) / SS), py + ((sy + 0.5f) / SS))) inside++;
                    int i = (py * Width + cell * CellW + px) * 4;
                    rgba[i] = 255; rgba[i + 1] = 216; rgba[i + 2] = 120;
                    // Alpha is the inked share of the nine samples: 5 of 9 gives 255*5/9 = 141.
                    rgba[i + 3] = (byte)(255 * inside / (SS * SS));
                }
            }
            return rgba;
        }

        private static List<float[]> Lines(int cell)
        {
            float[][] strokes;
            if (cell == Comma) strokes = new[] { new[] { 0.50f, 0.84f, 0.56f, 0.92f, 0.36f, 1.10f } };
            else if (cell == Dot) strokes = new[] { new[] { 0.50f, 0.92f, 0.50f, 0.94f } };
            else strokes = CardPainter.DigitStrokes(cell);

            var lines = new List<float[]>();
            // Stroke coordinates are fractions: x is scaled to 30 px and y to 48 px, both offset
            // by the 9 px margin, so the comma's 1.10 reaches y 61.8.
            float sw = CellW - Margin * 2, sh = 48f;
            foreach (float[] stroke in strokes)
                for (int i = 0; i + 3 < stroke.Length; i += 2)
                    lines.Add(new[] { Margin + stroke[i] * sw, Margin + stroke[i + 1] * sh,
                                      Margin + stroke[i + 2] * sw, Margin + stroke[i + 3] * sh });
            return lines;
        }

        private static bool Inked(List<float[]> lines, float x, float y)
        {
            foreach (float[] l in lines)
            {
                float dx = l[2] - l[0], dy = l[3] - l[1];
                float lengthSq = dx * dx + dy * dy;
                // f is the segment parameter of the nearest point, clamped to the segment's ends;
                // a zero-length segment measures the distance to its start point.
                float f = lengthSq > 0 ? ((x - l[0]) * dx + (y - l[1]) * dy) / lengthSq : 0;
                f = f < 0 ? 0 : f > 1 ? 1 : f;
                float ex = x - (l[0] + dx * f), ey = y - (l[1] + dy * f);
                if (ex * ex + ey * ey <= (Stroke / 2f) * (Stroke / 2f)) return true;
            }
            return false;
        }

        /// <summary>The thousands-separated figure for a displayed balance (negative balances show
        /// as zero); past the display's capacity it drops the separators, and failing that shows
        /// all nines.</summary>
        public static string Format(long coins, int maxChars)
        {
            if (coins < 0) coins = 0;
            string text = coins.ToString("N0", CultureInfo.InvariantCulture);
            // With 1234567: maxChars 9 gives "1,234,567", 7 gives "1234567" and 6 gives "999999".
            if (text.Length <= maxChars) return text;
            string raw = coins.ToString(CultureInfo.InvariantCulture);
            return raw.Length > maxChars ? new string('9', maxChars) : raw;
        }
    }
}
