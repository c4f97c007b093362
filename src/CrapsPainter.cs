/*
 * Renders two RGBA textures in software. The felt goes through a private Canvas that draws into a
 * 2x2 supersampled RGB buffer addressed in table metres, then averages it down. The dice sheet is
 * shaded pixel by pixel straight into its output. PaintFelt fills the canvas first and then draws
 * strips, number boxes, hardway dice, the field and a frame in that order, so later shapes
 * overwrite earlier ones. Letters and digits come from Strokes as polylines in a unit box, which
 * Text scales and, for the far side, turns half a turn.
 */
using System;
using System.Collections.Generic;

namespace NorvaDor
{
    /// <summary>
    /// Paints the craps layout and dice into RGBA byte images in software.
    ///
    /// Coordinates over the canvas are in table metres, laid out flat, with
    /// text for the far side turned so it reads from either side of the rail.
    /// </summary>
    public static class CrapsPainter
    {
        /// <summary>
        /// At 400 pixels per metre, the 3 m by 1.2 m felt that PaintFelt lays out maps exactly onto
        /// FeltW by FeltH, 1200 by 480.
        /// </summary>
        public const int PixelsPerMetre = 400;
        public const int FeltW = 1200;
        public const int FeltH = 480;
        public const int DieCell = 64;
        /// <summary>
        /// The dice sheet is 192 by 128 pixels, six 64-pixel cells in a 3 by 2 grid.
        /// </summary>
        public const int DiceW = DieCell * 3;
        public const int DiceH = DieCell * 2;

        // Teal felt with gold trim, bone and red for the numbers and dice.
        static readonly byte[] Felt = { 14, 70, 74 };
        static readonly byte[] FeltDark = { 9, 50, 54 };
        static readonly byte[] Gold = { 214, 160, 62 };
        static readonly byte[] GoldLight = { 250, 222, 130 };
        static readonly byte[] Bone = { 236, 224, 190 };
        static readonly byte[] Red = { 196, 44, 38 };

        /// <summary>
        /// Returns FeltW * FeltH * 4 bytes, row by row from the top. Positive z lands in the upper
        /// half of the image, which is why side &gt; 0 draws turned text.
        /// </summary>
        public static byte[] PaintFelt()
        {
            float halfW = 1.5f, halfD = 0.6f;
            var c = new Canvas(FeltW, FeltH, halfW, halfD);
            // Fill writes every pixel, so it has to run before any other drawing.
            c.Fill(Felt, 0.10f);

            float x0 = -halfW, x1 = halfW;
            float border = 0.06f;
            float x2 = -halfW + border;

            // Pass-line strips inside the border, each carrying the pass line
            // and the don't pass line.
            foreach (float side in new[] { -1f, 1f })
            {
                bool flip = side > 0;
                c.Rect(x2, side * 0.44f, x1 - border, side * 0.56f, FeltDark);
                c.Line(x2, side * 0.44f, x1 - border, side * 0.44f, 0.008f, Gold);
                c.Line(x2, side * 0.33f, x1 - border, side * 0.33f, 0.006f, Gold);
                // passZ is ±0.5, the middle of the dark band from 0.44 to 0.56. dontZ is ±0.375,
                // between the gold lines at 0.33 and 0.44.
                float passZ = side * 1f / 2f;
                float dontZ = side * 0.75f / 2f;   // don't pass runs between the pass line and the come line
                float seg = 0.55f;
                foreach (float mid in new[] { -seg, seg })
                {
                    c.Text("PASS LINE", mid, passZ, 0.07f, 0.011f, GoldLight, flip);
                    // The horizontal offsets change sign when flipped, so after the half turn the
                    // reader on the far side still sees the label and its 12 in the same order.
                    c.Text("DONT PASS", mid - 0.10f * (flip ? -1 : 1), dontZ, 0.05f, 0.008f, Bone, flip);
                    c.Text("12", mid + 0.36f * (flip ? -1 : 1), dontZ, 0.05f, 0.008f, Red, flip);
                }
            }

            // Numbers
            float half = 0.27f;
            float pitch = 0.24f;
            for (int i = 0; i < CrapsLayout.Numbers.Length; i++)
            {
                // Box i spans a to a + 0.24; i = 0 gives -1.16 to -0.92, and neighbouring boxes
                // share an edge.
                float a = -1.16f + pitch * i;
                float b = a + pitch;
                c.Frame(a, -half, b, half, 0.008f, Gold);
                int n = CrapsLayout.Numbers[i];
                byte[] numberCol = (n == 6 || n == 8) ? GoldLight : Bone;
                c.Text(n.ToString(), (a + b) / 2f, -0.15f, 0.115f, 0.017f, numberCol, false);
                // Each number is drawn twice: upright below the centre line and turned above it.
                c.Text(n.ToString(), (a + b) / 2f, 0.15f, 0.115f, 0.017f, numberCol, true);
            }

            c.Ring(1.36f, 0f, 0.055f, 0.006f, Gold);

            // Hardway boxes, with the pair showing on the dice.
            float hardOuter = -1.46f, hardInner = -1.20f, hardHalf = 0.0675f;
            foreach (var b in CrapsEngine.Hardways)
            {
                float hz = CrapsLayout.HardZ(b);
                c.Frame(hardOuter, hz - hardHalf, hardInner, hz + hardHalf, 0.006f, Gold);
                // Half the hardway number is the face both dice show; a hard 8 gives two fours.
                int pair = CrapsEngine.HardNumber(b) / 2;
                float midX = (hardOuter + hardInner) / 2f;
                Die(c, midX - 0.055f, hz, 0.090f, pair);
                Die(c, midX + 0.055f, hz, 0.090f, pair);
            }

            // The field strip, with the 2 and 12 ringed in red.
            float fx0 = 0.36f, fx1 = 1.24f;
            c.Frame(fx0, -half, fx1, half, 0.008f, Gold);
            float fcx = (fx0 + fx1) / 2f;
            string[] fieldNumbers = { "2", "3", "4", "9", "10", "11", "12" };
            foreach (float side in new[] { -1f, 1f })
            {
                bool flip = side > 0;
                c.Text("FIELD", fcx, side * 0.09f, 0.050f, 0.009f, GoldLight, flip);
                for (int i = 0; i < fieldNumbers.Length; i++)
                {
                    // Seven labels are spread evenly with 0.085 m margins: x = 0.445 + i * 0.1183,
                    // so i = 0 sits at 0.445 and i = 6 at 1.155.
                    float x = fx0 + 0.085f + i * (fx1 - fx0 - 0.17f) / (fieldNumbers.Length - 1);
                    // Mirroring sends the "2" to 1.155, so with the half-turned text the row still
                    // runs 2 to 12 for the far reader.
                    if (flip) x = fx0 + fx1 - x;   // far end reads from its own side
                    bool extra = fieldNumbers[i] == "2" || fieldNumbers[i] == "12";
                    c.Text(fieldNumbers[i], x, side * 0.2f, 0.052f, 0.009f,
                        extra ? Red : Bone, flip);
                    if (extra) c.Ring(x, side * 0.2f, 0.05f, 0.005f, Red);
                }
            }

            // A thin gold frame inside the rail.
            c.Frame(x0 + 0.03f, -halfD + 0.03f,
                    x1 - 0.03f, halfD - 0.03f, 0.010f, Gold);

            return c.ToRgba();
        }

        /// <summary>
        /// One die face, bone with red pips, for the hardway boxes.
        /// </summary>
        static void Die(Canvas c, float x, float z, float size, int face)
        {
            // Draws a bone square, then each pip as a zero-length Line, which Line renders as a
            // round dot 0.17 * size across, set ±0.27 * size from the centre.
            float h = size / 2f;
            c.Rect(x - h, z - h, x + h, z + h, Bone);
            float[][] pips =
            {
                new float[2],
                new[] { -1f, -1f,  1f,  1f },
                new[] { -1f, -1f,  0f,  0f,  1f,  1f },
                new[] { -1f, -1f,  1f, -1f, -1f,  1f,  1f,  1f },
                new[] { -1f, -1f,  1f, -1f,  0f,  0f, -1f,  1f,  1f,  1f }
            };
            // The table has five rows, so face is clamped into 1..5 before indexing; any other
            // value draws the nearest listed face.
            int f = Math.Max(1, Math.Min(5, face));
            float[] p = pips[f - 1];
            // Each row holds x,y pairs in -1..1; the first row's two zeros are the single centre
            // pip.
            for (int i = 0; i + 1 < p.Length; i += 2)
                c.Line(x + p[i] * size * 0.27f, z + p[i + 1] * size * 0.27f,
                       x + p[i] * size * 0.27f, z + p[i + 1] * size * 0.27f,
                       size * 0.17f, Red);
        }

        /// <summary>
        /// All six die faces in one image, three across and two down.
        /// </summary>
        public static byte[] PaintDice()
        {
            // Unlike PaintFelt, this writes finished RGBA directly with no supersampling, and it
            // uses its own six-row pip table.
            byte[] img = new byte[DiceW * DiceH * 4];
            float[][] pips = new float[][]
            {
                new float[2],
                new[] { -1f, -1f,  1f,  1f },
                new[] { -1f, -1f,  0f,  0f,  1f,  1f },
                new[] { -1f, -1f,  1f, -1f, -1f,  1f,  1f,  1f },
                new[] { -1f, -1f,  1f, -1f,  0f,  0f, -1f,  1f,  1f,  1f },
                new[] { -1f, -1f,  1f, -1f, -1f,  0f,  1f,  0f, -1f,  1f,  1f,  1f }
            };
            for (int f = 0; f < 6; f++)
            {
                int ox = (f % 3) * DieCell;
                int oy = (f / 3) * DieCell;
                for (int j = 0; j < DieCell; j++)
                    for (int i = 0; i < DieCell; i++)
                    {
                        // u and v are the pixel centre mapped to -1..1 across the cell.
                        float u = (i + 0.5f) / DieCell * 2f - 1f;
                        float v = (j + 0.5f) / DieCell * 2f - 1f;
                        // Pixels in the outer 5% band on any side are darkened to 80% of bone,
                        // giving each face a border.
                        float edge = Math.Max(Math.Abs(u), Math.Abs(v)) > 0.9f ? 0.8f : 1f;
                        float r = Bone[0] * edge, g = Bone[1] * edge, b = Bone[2] * edge;
                        var p = pips[f];
                        for (int k = 0; k + 1 < p.Length; k += 2)
                        {
                            // Pips sit at ±0.52 in cell units with radius 0.21, measured by
                            // distance from the pixel centre.
                            float du = u - p[k] * 0.52f, dv = v - p[k + 1] * 0.52f;
                            float d = (float)Math.Sqrt(du * du + dv * dv);
                            if (d < 0.21f)
                            {
                                // The ink weight rises from 0 at the pip rim to 1 at 1/32 inward,
                                // one pixel's width in u, which gives a soft edge about a pixel
                                // wide.
                                float m = Math.Min(1f, (0.21f - d) * (DieCell / 2f));
                                // The single pip of the one is red; the rest dark.
                                byte[] ink = f == 0 ? Red : FeltDark;
                                // The blend goes toward a dimmed ink colour rather than the ink
                                // itself; red is scaled by 0.6 and green and blue by 0.5.
                                r = r * (1 - m) + ink[0] * 0.6f * m;
                                g = g * (1 - m) + ink[1] * 0.5f * m;
                                b = b * (1 - m) + ink[2] * 0.5f * m;
                            }
                        }
                        // Cell f sits at column f % 3 and row f / 3; face index 4, for example,
                        // starts at pixel (64, 64).
                        int o = ((oy + j) * DiceW + ox + i) * 4;
                        img[o] = (byte)r; img[o + 1] = (byte)g; img[o + 2] = (byte)b; img[o + 3] = 255;
                    }
            }
            return img;
        }

        // Digits come from CardPainter; capitals from the table below.
        static float[][] Strokes(char c)
        {
            // Characters that are neither digits nor in Letters get no strokes, so Text leaves a
            // blank gap and still advances by a full character width.
            if (c >= '0' && c <= '9') return CardPainter.DigitStrokes(c - '0');
            return Letters.TryGetValue(c, out var s) ? s : new float[0][];
        }

        /// <summary>
        /// Each letter is a list of polylines given as x,y pairs in a unit box, with y running
        /// downward from the top.
        /// </summary>
        static readonly Dictionary<char, float[][]> Letters = new Dictionary<char, float[][]>
        {
            {'P', new[]{ new float[]{0,1, 0,0, .7f,0, 1,.15f, 1,.4f, .7f,.55f, 0,.55f } } },
            {'A', new[]{ new float[]{0,1, .5f,0, 1,1 }, new float[]{.2f,.64f, .8f,.64f } } },
            {'S', new[]{ new float[]{1,.12f, .75f,0, .25f,0, 0,.14f, 0,.36f, .25f,.5f, .75f,.5f, 1,.64f, 1,.86f, .75f,1, .25f,1, 0,.88f } } },
            {'L', new[]{ new float[]{0,0, 0,1, 1,1 } } },
            {'I', new[]{ new float[]{.5f,0, .5f,1 } } },
            {'N', new[]{ new float[]{0,1, 0,0, 1,1, 1,0 } } },
            {'E', new[]{ new float[]{1,0, 0,0, 0,1, 1,1 }, new float[]{0,.5f, .75f,.5f } } },
            {'D', new[]{ new float[]{0,0, 0,1, .6f,1, 1,.75f, 1,.25f, .6f,0, 0,0 } } },
            {'O', new[]{ new float[]{.5f,0, .15f,.12f, 0,.5f, .15f,.88f, .5f,1, .85f,.88f, 1,.5f, .85f,.12f, .5f,0 } } },
            {'T', new[]{ new float[]{0,0, 1,0 }, new float[]{.5f,0, .5f,1 } } },
            {'F', new[]{ new float[]{1,0, 0,0, 0,1 }, new float[]{0,.5f, .75f,.5f } } }
        };

        /// <summary>Supersampled RGB drawing surface addressed in table metres.</summary>
        sealed class Canvas
        {
            /// <summary>
            /// Every drawing call works at twice the output resolution; ToRgba averages each 2x2
            /// block back down.
            /// </summary>
            const int SS = 2;   // 2x2 supersample
            readonly int w, h;
            readonly float halfW, halfD;
            readonly byte[] px;

            public Canvas(int width, int height, float halfW, float halfD)
            {
                w = width * SS; h = height * SS;
                this.halfW = halfW; this.halfD = halfD;
                px = new byte[w * h * 3];
            }

            /// <summary>
            /// Px maps -halfW to 0 and +halfW to w, which is 2400 for the felt. Py flips z, so
            /// +halfD becomes row 0.
            /// </summary>
            float Px(float x) => (x + halfW) * PixelsPerMetre * SS;
            float Py(float z) => (halfD - z) * PixelsPerMetre * SS;

            public void Fill(byte[] col, float mottle)
            {
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        // An integer hash of the pixel position gives fixed per-pixel noise,
                        // identical on every call, with no random state.
                        uint n = (uint)(x * 374761393 + y * 668265263);
                        n = (n ^ (n >> 13)) * 1274126177u;
                        // With mottle 0.10, the noise factor spans 0.95 to 1.05.
                        float m = 1f + mottle * (((n >> 16) & 255) / 255f - 0.5f);
                        float vx = (x - w / 2f) / (w / 2f), vy = (y - h / 2f) / (h / 2f);
                        // The vignette factor is 1.08 at the centre and falls to 0.92 in the
                        // corners, where vx² + vy² = 2.
                        m *= 1.08f - 0.16f * (vx * vx + vy * vy) / 2f;   // lit centre, dark rail
                        int i = (y * w + x) * 3;
                        px[i] = Clamp(col[0] * m); px[i + 1] = Clamp(col[1] * m); px[i + 2] = Clamp(col[2] * m);
                    }
            }

            static byte Clamp(float v) => (byte)(v < 0 ? 0 : v > 255 ? 255 : v);

            private void Set(int x, int y, byte[] col)
            {
                // Out-of-range pixels are dropped, so shapes may run past the canvas edge.
                if (x < 0 || y < 0 || x >= w || y >= h) return;
                int i = (y * w + x) * 3;
                px[i] = col[0]; px[i + 1] = col[1]; px[i + 2] = col[2];
            }

            public void Rect(float x0, float z0, float x1, float z1, byte[] col)
            {
                // Corners may come in either order; the rectangle includes both end rows and
                // columns.
                int l = (int)Math.Min(Px(x0), Px(x1)), r = (int)Math.Max(Px(x0), Px(x1));
                int top = (int)Math.Min(Py(z0), Py(z1)), bot = (int)Math.Max(Py(z0), Py(z1));
                for (int y = top; y <= bot; y++)
                    for (int x = l; x <= r; x++)
                        Set(x, y, col);
            }

            public void Line(float x0, float z0, float x1, float z1, float width, byte[] col)
            {
                float ax = Px(x0), ay = Py(z0), bx = Px(x1), by = Py(z1);
                // The radius is in supersampled pixels; a 0.008 m line gives 3.2.
                float rad = width * PixelsPerMetre * SS / 2f;
                float rr = rad * rad;
                float dx = bx - ax, dy = by - ay, len2 = dx * dx + dy * dy;
                // The scan box is padded by the radius plus one pixel so no covered pixel is
                // skipped.
                int l = (int)(Math.Min(ax, bx) - rad - 1), r = (int)(Math.Max(ax, bx) + rad + 1);
                int t = (int)(Math.Min(ay, by) - rad - 1), b = (int)(Math.Max(ay, by) + rad + 1);
                for (int y = t; y <= b; y++)
                    for (int x = l; x <= r; x++)
                    {
                        // u projects the pixel centre onto the segment and is clamped to 0..1,
                        // giving capsule shapes with round ends. For a zero-length segment u stays
                        // 0, which draws a disc around the start point.
                        float u = len2 > 0 ? ((x + 0.5f - ax) * dx + (y + 0.5f - ay) * dy) / len2 : 0;
                        u = u < 0 ? 0 : u > 1 ? 1 : u;
                        float cx = ax + dx * u, cy = ay + dy * u;
                        float ex = x + 0.5f - cx, ey = y + 0.5f - cy;
                        if (ex * ex + ey * ey <= rr) Set(x, y, col);
                    }
            }

            public void Frame(float x0, float z0, float x1, float z1, float width, byte[] col)
            {
                Line(x0, z0, x1, z0, width, col); Line(x1, z0, x1, z1, width, col);
                Line(x1, z1, x0, z1, width, col); Line(x0, z1, x0, z0, width, col);
            }

            public void Ring(float cx, float cz, float radius, float width, byte[] col)
            {
                // Forty straight chords of 9 degrees each approximate the circle.
                const int seg = 40;
                for (int i = 0; i < seg; i++)
                {
                    double a = Math.PI * 2 * i / seg, b = Math.PI * 2 * (i + 1) / seg;
                    Line(cx + radius * (float)Math.Cos(a), cz + radius * (float)Math.Sin(a),
                         cx + radius * (float)Math.Cos(b), cz + radius * (float)Math.Sin(b), width, col);
                }
            }

            /// <summary>Word drawn left to right on the table; turned text is
            /// rotated half a turn about its centre so it reads from the far side.</summary>
            public void Text(string text, float cx, float cz, float height, float stroke, byte[] col, bool turned)
            {
                // Glyph width, letter gap and space width are fixed fractions of the text height.
                float ch = height * 0.58f, gap = height * 0.24f, sp = height * 0.45f;
                float width = 0;
                // For "12" at height 0.115, each glyph plus gap is 0.0943, so the width is 2 *
                // 0.0943 - 0.0276 = 0.161 and drawing starts 0.0805 left of the centre.
                foreach (char c in text) width += c == ' ' ? sp : ch + gap;
                width -= gap;
                float x = -width / 2;
                foreach (char c in text)
                {
                    if (c == ' ') { x += sp; continue; }
                    var parts = Strokes(c);
                    foreach (var p in parts)
                        for (int i = 0; i + 3 < p.Length; i += 2)
                        {
                            // Unit y = 0 maps to the top edge, +height/2, and y = 1 maps to the
                            // bottom.
                            float x0 = x + p[i] * ch, z0 = height / 2f - p[i + 1] * height;
                            float x1 = x + p[i + 2] * ch, z1 = height / 2f - p[i + 3] * height;
                            // Negating both offsets rotates each stroke half a turn about (cx,
                            // cz).
                            if (turned) { x0 = -x0; z0 = -z0; x1 = -x1; z1 = -z1; }
                            Line(cx + x0, cz + z0, cx + x1, cz + z1, stroke, col);
                        }
                    x += ch + gap;
                }
            }

            /// <summary>Average-downsample to the final texture size.</summary>
            public byte[] ToRgba()
            {
                // The output is the original requested size. The divide by 4 below is the SS * SS
                // sample count per output pixel.
                int ow = w / SS, oh = h / SS;
                byte[] img = new byte[ow * oh * 4];
                for (int y = 0; y < oh; y++)
                    for (int x = 0; x < ow; x++)
                    {
                        int r = 0, g = 0, b = 0;
                        for (int j = 0; j < SS; j++)
                            for (int i = 0; i < SS; i++)
                            {
                                int s = ((y * SS + j) * w + x * SS + i) * 3;
                                r += px[s]; g += px[s + 1]; b += px[s + 2];
                            }
                        int o = (y * ow + x) * 4;
                        img[o] = (byte)(r / 4); img[o + 1] = (byte)(g / 4); img[o + 2] = (byte)(b / 4); img[o + 3] = 255;
                    }
                return img;
            }
        }
    }
}
