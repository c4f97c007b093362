using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace NorvaDor
{
    // An RGBA pixel canvas measured in metres: plank backgrounds, anti-aliased
    // round-capped strokes, polygon fills and stroked lettering.
    public sealed class StrokeSurface
    {
        public readonly int Width;
        public readonly int Height;
        public readonly float PixelsPerMetre;

        public readonly byte[] Pixels;
        public StrokeSurface(int width, int height, float pixelsPerMetre)
        {
            Width = width;
            Height = height;
            PixelsPerMetre = pixelsPerMetre;
            // Four bytes per pixel (RGBA), in rows from the top. Every pixel starts fully
            // transparent black.
            Pixels = new byte[width * height * 4];
        }

        // Planks across the face: each has its own grain and tilt, with a dark joint
        // between them, and the middle of the face a touch brighter than the edges.
        public void Planks(float r, float g, float b, int plank)
        {
            for (int y = 0; y < Height; y++)
            {
                // The plank height is given in pixels. Zero or a negative value gives one plank
                // across the whole face and no joints.
                int p = plank > 0 ? y / plank : 0;
                // The first two pixel rows of each plank form the dark joint.
                bool joint = plank > 0 && y % plank < 2;
                for (int x = 0; x < Width; x++)
                {
                    // A stable grain value per plank and column rather than random
                    // noise, so the planks read as planks instead of static.
                    int gseed = (x / 6) * 374761393 + y * 668265263 + p * 40503;
                    // An integer hash of the column group (6 px wide), the row and the plank,
                    // reduced to a value in [-0.5, 0.5). The same inputs always give the same
                    // grain. Unchecked int overflow is part of the mixing.
                    float grain = (((gseed ^ (uint)gseed >> 13) * 1274126177 >> 16) & 0xff) / 255f - 0.5f;
                    float tilt = (p & 1) == 0 ? 0.04f : -0.04f;
                    float tone = 1f + 0.16f * grain + tilt;

                    float nx = (x - Width / 2f) / (Width / 2f);
                    float ny = (y - Height / 2f) / (Height / 2f);
                    // A radial falloff: 1.06 at the centre down to 0.84 at the corners, where nx²
                    // + ny² = 2.
                    tone *= 1.06f - 0.22f * (nx * nx + ny * ny) / 2f;
                    if (joint) tone *= 0.55f;

                    int i = (y * Width + x) * 4;
                    Pixels[i] = Clamp(r * tone);
                    Pixels[i + 1] = Clamp(g * tone);
                    Pixels[i + 2] = Clamp(b * tone);
                    Pixels[i + 3] = 255;
                }
            }
        }
        private static byte Clamp(float v)
        {
            // The float-to-byte cast truncates, so 254.9 stores as 254.
            return (byte)(v < 0 ? 0 : v > 255 ? 255 : v);
        }

        // Anti-aliased round-capped segment; each channel only moves towards the
        // stroke colour.
        public void Line(float x0, float y0, float x1, float y1, float width, byte[] col)
        {
            float ax = x0 * PixelsPerMetre, ay = y0 * PixelsPerMetre;
            float bx = x1 * PixelsPerMetre, by = y1 * PixelsPerMetre;
            float half = width * PixelsPerMetre / 2;
            float dx = bx - ax, dy = by - ay;
            float len2 = dx * dx + dy * dy;

            // The bounds are padded 2 px past the stroke half-width so edge pixels get their
            // coverage, then clamped to the canvas.
            int minX = Math.Max(0, (int)Math.Floor(Math.Min(ax, bx) - half - 2));
            int maxX = Math.Min(Width - 1, (int)Math.Ceiling(Math.Max(ax, bx) + half + 2));
            int minY = Math.Max(0, (int)Math.Floor(Math.Min(ay, by) - half - 2));
            int maxY = Math.Min(Height - 1, (int)Math.Ceiling(Math.Max(ay, by) + half + 2));

            for (int y = minY; y <= maxY; y++)
                for (int x = minX; x <= maxX; x++)
                {
                    // Projects the pixel centre onto the segment, clamped to its ends. This gives
                    // the round caps. A zero-length segment draws a disc.
                    float t = len2 > 0 ? ((x + 0.5f - ax) * dx + (y + 0.5f - ay) * dy) / len2 : 0;
                    t = t < 0 ? 0 : t > 1 ? 1 : t;
                    float ex = x + 0.5f - (ax + dx * t), ey = y + 0.5f - (ay + dy * t);
                    // Coverage ramps from 1 to 0 across one pixel at the stroke edge, centred on
                    // the exact half-width.
                    float cov = half + 0.5f - (float)Math.Sqrt(ex * ex + ey * ey);
                    if (cov <= 0) continue;
                    if (cov > 1) cov = 1;
                    int i = (y * Width + x) * 4;
                    for (int c = 0; c < 3; c++)
                    {
                        float mix = Pixels[i + c] + (col[c] - Pixels[i + c]) * cov;
                        // A channel only moves towards the stroke colour and never back. Overdraw
                        // within one stroke, at joints between segments, never darkens a light
                        // stroke or lightens a dark one.
                        if (col[c] >= Pixels[i + c] ? mix > Pixels[i + c] : mix < Pixels[i + c])
                            Pixels[i + c] = (byte)mix;
                    }
                }
        }

        // Scanline fill of one polygon. Scanlines run through pixel centres and each
        // one pairs its crossings up and paints the pixels between, so two polygons
        // that share an edge never both claim the same pixels.
        public void Polygon(float[] points, byte[] col)
        {
            // Points are packed as x, y pairs in metres. The polygon closes itself from the last
            // point to the first.
            int n = points.Length / 2;
            float minY = float.MaxValue, maxY = float.MinValue;
            for (int i = 0; i < n; i++)
            {
                float y = points[i * 2 + 1] * PixelsPerMetre;
                if (y < minY) minY = y;
                if (y > maxY) maxY = y;
            }

            List<float> xs = new List<float>();
            for (int y = Math.Max(0, (int)minY); y <= Math.Min(Height - 1, (int)maxY); y++)
            {
                float row = y + 0.5f;
                xs.Clear();
                for (int i = 0; i < n; i++)
                {
                    int j = (i + 1) % n;
                    float ax = points[i * 2] * PixelsPerMetre, ay = points[i * 2 + 1] * PixelsPerMetre;
                    float bx = points[j * 2] * PixelsPerMetre, by = points[j * 2 + 1] * PixelsPerMetre;
                    // Half-open test: a vertex exactly on the scanline counts for one edge only,
                    // so crossings stay paired and horizontal edges are never divided by zero.
                    if (ay <= row && by > row || by <= row && ay > row)
                        xs.Add(ax + (row - ay) / (by - ay) * (bx - ax));
                }
                xs.Sort();
                for (int k = 0; k + 1 < xs.Count; k += 2)
                {
                    // Rounding the crossings and stopping one short of the right one gives the
                    // shared-edge rule: the left polygon's fill ends exactly where the right one's
                    // begins.
                    int x0 = Math.Max(0, (int)Math.Round(xs[k]));
                    int x1 = Math.Min(Width - 1, (int)Math.Round(xs[k + 1]) - 1);
                    for (int x = x0; x <= x1; x++)
                    {
                        int i = (y * Width + x) * 4;
                        Pixels[i] = col[0];
                        Pixels[i + 1] = col[1];
                        Pixels[i + 2] = col[2];
                    }
                }
            }
        }

        // Capitals and a few punctuation marks as round-capped polylines in a unit
        // box: x across the glyph, y down it.
        private static readonly Dictionary<char, float[][]> Letters = new Dictionary<char, float[][]> {
            { 'A', new[] { new[]{0f,1f, 0.5f,0f, 1f,1f}, new[]{0.2f,0.64f, 0.8f,0.64f} } },
            { 'B', new[] { new[]{0f,0f, 0f,1f, 0.7f,1f, 1f,0.86f, 1f,0.62f, 0.7f,0.5f, 0f,0.5f}, new[]{0f,0f, 0.65f,0f, 0.92f,0.13f, 0.92f,0.37f, 0.65f,0.5f} } },
            { 'C', new[] { new[]{1f,0.16f, 0.75f,0f, 0.25f,0f, 0f,0.2f, 0f,0.8f, 0.25f,1f, 0.75f,1f, 1f,0.84f} } },
            { 'D', new[] { new[]{0f,0f, 0f,1f, 0.6f,1f, 1f,0.75f, 1f,0.25f, 0.6f,0f, 0f,0f} } },
            { 'E', new[] { new[]{1f,0f, 0f,0f, 0f,1f, 1f,1f}, new[]{0f,0.5f, 0.75f,0.5f} } },
            { 'F', new[] { new[]{1f,0f, 0f,0f, 0f,1f}, new[]{0f,0.5f, 0.75f,0.5f} } },
            { 'G', new[] { new[]{1f,0.16f, 0.75f,0f, 0.25f,0f, 0f,0.2f, 0f,0.8f, 0.25f,1f, 0.75f,1f, 1f,0.84f, 1f,0.55f, 0.55f,0.55f} } },
            { 'H', new[] { new[]{0f,0f, 0f,1f}, new[]{1f,0f, 1f,1f}, new[]{0f,0.5f, 1f,0.5f} } },
            { 'I', new[] { new[]{0.5f,0f, 0.5f,1f} } },
            { 'J', new[] { new[]{0.9f,0f, 0.9f,0.8f, 0.65f,1f, 0.3f,1f, 0.05f,0.8f} } },
            { 'K', new[] { new[]{0f,0f, 0f,1f}, new[]{1f,0f, 0f,0.58f}, new[]{0.32f,0.4f, 1f,1f} } },
            { 'L', new[] { new[]{0f,0f, 0f,1f, 1f,1f} } },
            { 'M', new[] { new[]{0f,1f, 0f,0f, 0.5f,0.62f, 1f,0f, 1f,1f} } },
            { 'N', new[] { new[]{0f,1f, 0f,0f, 1f,1f, 1f,0f} } },
            { 'O', new[] { new[]{0.5f,0f, 0.15f,0.12f, 0f,0.5f, 0.15f,0.88f, 0.5f,1f, 0.85f,0.88f, 1f,0.5f, 0.85f,0.12f, 0.5f,0f} } },
            { 'P', new[] { new[]{0f,1f, 0f,0f, 0.7f,0f, 1f,0.15f, 1f,0.4f, 0.7f,0.55f, 0f,0.55f} } },
            { 'Q', new[] { new[]{0.5f,0f, 0.15f,0.12f, 0f,0.5f, 0.15f,0.88f, 0.5f,1f, 0.85f,0.88f, 1f,0.5f, 0.85f,0.12f, 0.5f,0f}, new[]{0.6f,0.7f, 1f,1.05f} } },
            { 'R', new[] { new[]{0f,1f, 0f,0f, 0.7f,0f, 1f,0.15f, 1f,0.4f, 0.7f,0.55f, 0f,0.55f}, new[]{0.5f,0.55f, 1f,1f} } },
            { 'S', new[] { new[]{1f,0.12f, 0.75f,0f, 0.25f,0f, 0f,0.14f, 0f,0.36f, 0.25f,0.5f, 0.75f,0.5f, 1f,0.64f, 1f,0.86f, 0.75f,1f, 0.25f,1f, 0f,0.88f} } },
            { 'T', new[] { new[]{0f,0f, 1f,0f}, new[]{0.5f,0f, 0.5f,1f} } },
            { 'U', new[] { new[]{0f,0f, 0f,0.8f, 0.25f,1f, 0.75f,1f, 1f,0.8f, 1f,0f} } },
            { 'V', new[] { new[]{0f,0f, 0.5f,1f, 1f,0f} } },
            { 'W', new[] { new[]{0f,0f, 0.25f,1f, 0.5f,0.4f, 0.75f,1f, 1f,0f} } },
            { 'X', new[] { new[]{0f,0f, 1f,1f}, new[]{1f,0f, 0f,1f} } },
            { 'Y', new[] { new[]{0f,0f, 0.5f,0.5f, 1f,0f}, new[]{0.5f,0.5f, 0.5f,1f} } },
            { 'Z', new[] { new[]{0f,0f, 1f,0f, 0f,1f, 1f,1f} } },
            { ',', new[] { new[]{0.6f,0.88f, 0.3f,1.16f} } },
            { '.', new[] { new[]{0.5f,0.94f, 0.5f,1f} } },
            { '\'', new[] { new[]{0.5f,0f, 0.4f,0.22f} } },
            { '-', new[] { new[]{0.15f,0.5f, 0.85f,0.5f} } },
            { '_', new[] { new[]{0f,1f, 1f,1f} } },
        };

        // Horizontal step per glyph: spaces and narrow glyphs take less room.
        private static float Advance(char ch, float height)
        {
            // A space advances 0.42 of the height, a narrow glyph 0.5, and everything else 0.8.
            if (ch == ' ')
                return height * 0.42f;
            return Narrow(ch) ? height * 0.5f : height * 0.8f;
        }

        // Inked width of a glyph, centred inside its advance.
        private static float CharWidth(char ch, float height)
        {
            return Narrow(ch) ? height * 0.28f : height * 0.58f;
        }
        private static bool Narrow(char ch)
        {
            // '1' counts as narrow even though digit strokes come from elsewhere, so its spacing
            // matches 'I'.
            return ch == ',' || ch == '.' || ch == '\'' || ch == 'I' || ch == '1';
        }

        // Advance-box width of the text, for centring.
        public static float TextWidth(string text, float height)
        {
            float width = 0;
            foreach (char ch in text)
                width += Advance(ch, height);
            return width;
        }

        // Whether a character can be drawn: a space, a digit, or a glyph in the
        // letter table.
        public static bool CanWrite(char ch)
        {
            return ch == ' ' || ch >= '0' && ch <= '9' || Letters.ContainsKey(ch);
        }

        // Round-capped multi-stroke text. align -1 left edge, 0 centre, 1 right edge
        // (of the whole string). A character with no strokes is drawn as a dot at
        // its middle.
        public void Text(string text, float x, float y, float height, float stroke, byte[] col, int align)
        {
            // The whole string is aligned once. Each glyph is then centred within its own advance.
            float left = align < 0 ? x : align > 0 ? x - TextWidth(text, height) : x - TextWidth(text, height) / 2;
            foreach (char ch in text)
            {
                float cw = CharWidth(ch, height);
                float gx = left + (Advance(ch, height) - cw) / 2;
                float gy = y - height / 2;
                if (ch != ' ')
                {
                    var strokes = Strokes(ch);

                    // A writable character without strokes becomes a dot 1.3 times the stroke
                    // width at mid-height.
                    if (strokes == null)
                        Line(gx + cw / 2, y, gx + cw / 2, y, stroke * 1.3f, col);
                    else
                        foreach (var seg in strokes)
                            for (int i = 0; i + 3 < seg.Length; i += 2)
                                Line(gx + seg[i] * cw, gy + seg[i + 1] * height,
                                     gx + seg[i + 2] * cw, gy + seg[i + 3] * height, stroke, col);
                }
                left += Advance(ch, height);
            }
        }

        // Text with a light halo, then a dark underlay, then the fill, so the
        // lettering stays readable on grained planks. `stroke` is the fill's weight.
        public void TextOutlined(string text, float x, float y, float height, float stroke, byte[] fill, int align)
        {
            // The edge is never thinner than 2.2 px, so thin strokes still get a visible outline.
            // The light halo is drawn widest, and the dark underlay sits inside it.
            float edge = System.Math.Max(stroke * 0.45f, 2.2f / PixelsPerMetre);
            Text(text, x, y, height, stroke + 4 * edge, OutlineLight, align);
            Text(text, x, y, height, stroke + 2.4f * edge, OutlineDark, align);
            Text(text, x, y, height, stroke, fill, align);
        }

        // Text over a dark edge of the given width.
        public void TextLined(string text, float x, float y, float height, float stroke, byte[] fill, int align, float edge)
        {
            Text(text, x, y, height, stroke + 2 * edge, OutlineDark, align);
            Text(text, x, y, height, stroke, fill, align);
        }

        // A segment over a dark edge of the given width.
        public void LineLined(float x0, float y0, float x1, float y1, float width, byte[] col, float edge)
        {
            Line(x0, y0, x1, y1, width + 2 * edge, OutlineDark);
            Line(x0, y0, x1, y1, width, col);
        }

        private static readonly byte[] OutlineLight = { 240, 234, 220 };
        private static readonly byte[] OutlineDark = { 12, 10, 10 };

        // Text centred on (cx,cy) and turned by the given angle. Glyphs with no
        // strokes are skipped.
        public void TextTurned(string text, float cx, float cy, float height, float stroke, byte[] col, float angle)
        {
            float a = (float)System.Math.Cos(angle), t = -(float)System.Math.Sin(angle);
            // The glyph's x axis maps to (ux, uy) and its y axis to (vx, vy). At angle 0 the text
            // runs down the canvas and its glyphs' y axis points towards −x, a quarter turn from
            // Text.
            float ux = -t, uy = a, vx = -a, vy = -t;
            float hx = -TextWidth(text, height) / 2;
            foreach (char ch in text)
            {
                float cw = CharWidth(ch, height), hy = -height / 2;
                float hxL = hx + (Advance(ch, height) - cw) / 2;
                // Unlike Text, glyphs without strokes are skipped here instead of being drawn as
                // dots.
                var strokes = ch == ' ' ? Array.Empty<float[]>() : Strokes(ch);
                if (strokes != null)
                    foreach (var seg in strokes)
                        for (int i = 0; i + 3 < seg.Length; i += 2)
                        {
                            float sx0 = hxL + seg[i] * cw, sy0 = hy + seg[i + 1] * height;
                            float sx1 = hxL + seg[i + 2] * cw, sy1 = hy + seg[i + 3] * height;
                            Line(cx + ux * sx0 + vx * sy0, cy + uy * sx0 + vy * sy0,
                                 cx + ux * sx1 + vx * sy1, cy + uy * sx1 + vy * sy1, stroke, col);
                        }
                hx += Advance(ch, height);
            }
        }

        public void TextTurnedLined(string text, float cx, float cy, float height, float stroke, byte[] fill, float angle, float edge)
        {
            TextTurned(text, cx, cy, height, stroke + 2 * edge, OutlineDark, angle);
            TextTurned(text, cx, cy, height, stroke, fill, angle);
        }

        // Turned text with a light halo, then a dark underlay, then the fill.
        public void TextTurnedOutlined(string text, float cx, float cy, float height, float stroke, byte[] fill, float angle)
        {
            float edge = System.Math.Max(stroke * 0.45f, 2.2f / PixelsPerMetre);
            TextTurned(text, cx, cy, height, stroke + 4 * edge, OutlineLight, angle);
            TextTurned(text, cx, cy, height, stroke + 2.4f * edge, OutlineDark, angle);
            TextTurned(text, cx, cy, height, stroke, fill, angle);
        }

        // Digit strokes are owned by CardPainter.
        private static float[][] Strokes(char ch)
        {
            // Digits come from CardPainter, letters and punctuation from the table above. Anything
            // else returns null.
            return ch >= '0' && ch <= '9' ? CardPainter.DigitStrokes(ch - '0') :
                Letters.TryGetValue(ch, out var strokes) ? strokes : null;
        }
    }
}
