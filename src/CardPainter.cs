/*
 * Paints every card of a 52-card deck, plus a shared back design, as RGBA texels and packs them
 * into one atlas. PaintAtlas asks PaintCard for each atlas cell; PaintCard draws a face or the
 * back onto a fresh Canvas in card units (0–128 by 0–180), and the Canvas rasterises at three
 * times that resolution before Shrink averages it down to one 128×180 cell. Faces are assembled
 * from Pip, Glyph and Court calls, which all rest on Line, Circle and Poly and through them on a
 * single Paint loop. The Canvas Flip flag and clip rectangle are shared state that later draw
 * calls read, so callers set and reset them around the calls they should affect.
 */
using System;
using System.Collections.Generic;

namespace NorvaDor
{
    /// <summary>
    /// Paints the table's playing cards: cream faces with corner indices and
    /// flat-filled pips, court marks for the picture cards, and a red back
    /// with a gilt lattice.
    /// </summary>
    public static class CardPainter
    {
        /// <summary>
        /// One card's cell in texels; the Canvas works in these same units, scaled up by SS.
        /// </summary>
        public const int CellW = 128;
        public const int CellH = 180;
        public const int Cols = 8;
        public const int Rows = 7;
        /// <summary>
        /// Cell index where the back is drawn, one past the last face index (4 suits × 13 ranks =
        /// 52).
        /// </summary>
        public const int Back = 52;
        /// <summary>
        /// 8 × 7 = 56 cells, so cells 52 through 55 each hold a copy of the back.
        /// </summary>
        public const int Width = CellW * Cols;    // 1024
        public const int Height = CellH * Rows;   // 1260

        /// <summary>
        /// Each card unit is 3×3 canvas samples; Canvas sizes and Shrink hard-code the same 3.
        /// </summary>
        private const int SS = 3;                 // supersampling factor

        /// <summary>
        /// RGB triples; Canvas only ever reads indices 0–2 of these arrays.
        /// </summary>
        private static readonly byte[] Cream = { 240, 230, 204 };
        private static readonly byte[] Edge = { 150, 120, 70 };
        private static readonly byte[] Red = { 186, 32, 28 };
        private static readonly byte[] Black = { 26, 24, 28 };
        private static readonly byte[] Gold = { 206, 154, 54 };
        private static readonly byte[] GoldDark = { 138, 96, 30 };
        private static readonly byte[] Steel = { 112, 118, 130 };
        private static readonly byte[] Wood = { 96, 62, 34 };
        private static readonly byte[] BackRed = { 110, 28, 24 };
        private static readonly byte[] BackDark = { 70, 16, 18 };
        private static readonly byte[] BackLine = { 150, 58, 40 };

        /// <summary>
        /// The whole deck, one 1024×1260 RGBA atlas: cell = card index
        /// (suit * 13 + rank), cells 52 and up the back.
        /// </summary>
        public static byte[] PaintAtlas()
        {
            var atlas = new byte[Width * Height * 4];
            // Loops over all 56 cells rather than 52 so the four spare cells are filled with the
            // back instead of staying transparent zero bytes.
            for (int card = 0; card < 56; card++)
            {
                byte[] c = PaintCard(card >= Back ? Back : card);
                // For example card 9 lands at ox = (9 % 8) × 128 = 128 and oy = (9 / 8) × 180 =
                // 180, the second cell of the second row.
                int ox = (card % Cols) * CellW, oy = (card / Cols) * CellH;
                // Each row of the cell is 128 × 4 = 512 contiguous bytes in the cell buffer, but
                // rows sit Width × 4 bytes apart in the atlas, so rows are copied one at a time.
                for (int y = 0; y < CellH; y++)
                    Buffer.BlockCopy(c, y * CellW * 4,
                        atlas, ((oy + y) * Width + ox) * 4, CellW * 4);
            }
            return atlas;
        }

        public static byte[] PaintCard(int card)
        {
            var c = new Canvas();
            // Any index outside 0–51 draws the back. Otherwise rank is the index mod 13 and suit
            // the index divided by 13: card 27 gives rank 1 and suit 2, a two of diamonds.
            if (card < 0 || card >= Back) PaintBack(c);
            else PaintFace(c, card % 13, card / 13);
            return c.Shrink();
        }

        private static void PaintFace(Canvas c, int rank, int suit)
        {
            // Suits: 0 spades, 1 hearts, 2 diamonds, 3 clubs. Red = 1 and 2.
            byte[] mark = suit == 1 || suit == 2 ? Red : Black;
            c.Fill(Cream);
            // Half-unit coordinates place the 1.4-wide border along the cell's pixel centres, a
            // few units in from the edge.
            c.Frame(3.5f, 3.5f, 124.5f, 176.5f, 1.4f, Edge);
            // The second corner index is the first turned half a turn.
            for (int slot = 0; slot < 2; slot++)
            {
                // On the second pass every coordinate is mirrored through the card centre, so the
                // same calls draw the index upside down in the opposite corner.
                c.Flip = slot == 1;
                // Rank 9 is the ten, whose glyph holds two characters, so its box is widened from
                // 26 to 36 units.
                float sz = rank == 9 ? 36 : 26;   // a ten is two columns wide
                c.Glyph(rank, 9, 10, sz, 42, 5.2f, mark);
                c.Pip(suit, 22, 70, 23, mark);
            }
            // Must be cleared before the centre artwork, or the pips and court marks would be
            // drawn turned too.
            c.Flip = false;
            // Ranks 10–12 get a court mark with a small pip below it; every other rank gets one
            // large central pip, larger for the ace (rank 0).
            if (rank >= 10) { c.Court(rank, 64, 80, 54); c.Pip(suit, 64, 128, 24, mark); }
            else c.Pip(suit, 64, 90, rank == 0 ? 72 : 54, mark);
        }

        private static void PaintBack(Canvas c)
        {
            c.Fill(BackRed);
            // Confines the lattice to the inside of the inner frame drawn below.
            c.Clip(12, 12, 116, 168);
            // Each line spans 180 units sideways over the card's 180-unit height, so starting x
            // values run far enough left and right for the diagonals to cover the whole 128-wide
            // card at a 16-unit spacing.
            for (float x = -180; x < 308; x += 16)
            {
                c.Line(x, 0, x + 180, 180, 1.6f, BackLine);
                c.Line(x, 180, x + 180, 0, 1.6f, BackLine);
            }
            // Restores the full card as the clip area; without it the frames and centre medallion
            // would be cut at the lattice bounds.
            c.NoClip();
            c.Frame(5, 5, 123, 175, 2.4f, Gold);
            c.Frame(11, 11, 117, 169, 1.2f, GoldDark);
            float cx = 64, cy = 90;
            // A gold disc with a slightly smaller dark disc on top leaves a 3-unit gold ring.
            c.Circle(cx, cy, 27, Gold);
            c.Circle(cx, cy, 24, BackDark);
            c.Polyline(new[]
            {
                cx - 7, cy + 15, cx - 7, cy - 15, cx + 8, cy - 7,
                cx - 7, cy + 1, cx + 9, cy + 15,
            }, 3.4f, Gold);
        }

        // ------- Rank glyphs: polylines in a unit square ----------

        internal static float[][] DigitStrokes(int digit) { return digit == 0 ? new[] { Oval(0.5f, 0.5f, 0.44f, 0.5f) } : digit == 1 ? new[] { new[] { 0.22f, 0.22f, 0.55f, 0, 0.55f, 1 } } : Glyphs[digit - 1]; }
        /// <summary>
        /// Returns 21 points around an ellipse starting at the top (angle 0 gives x = cx, y = cy −
        /// ry); point 20 repeats point 0, so a polyline through them closes the loop.
        /// </summary>
        private static float[] Oval(float cx, float cy, float rx, float ry)
        {
            var p = new List<float>();
            for (int i = 0; i <= 20; i++)
            {
                double a = 2 * Math.PI * i / 20;
                p.Add(cx + rx * (float)Math.Sin(a));
                p.Add(cy - ry * (float)Math.Cos(a));
            }
            return p.ToArray();
        }

        /// <summary>
        /// Maps each coordinate c to 1 − c, which is a half turn about the centre of the unit
        /// square.
        /// </summary>
        private static float[] Turned(float[] p)
        {
            var r = new float[p.Length];
            for (int i = 0; i < p.Length; i++) r[i] = 1 - p[i];
            return r;
        }

        // One glyph per rank, ace to king. The curl below is the six;
        // turned half a turn it is the nine.
        private static readonly float[][][] Glyphs = BuildGlyphs();
        /// <summary>
        /// Builds the per-rank strokes indexed by rank, 0 being the ace; each glyph is a list of
        /// polylines given as flat x,y pairs in a unit box with y pointing down.
        /// </summary>
        private static float[][][] BuildGlyphs()
        {
            // Used unchanged for rank 5 and through Turned for rank 8, so those two glyphs are one
            // shape in two orientations.
            var seven = new float[] { 0.86f, 0.06f, 0.52f, 0, 0.22f, 0.14f, 0.05f, 0.48f, 0.07f, 0.8f, 0.28f, 0.97f, 0.58f, 1, 0.86f, 0.88f, 0.95f, 0.68f, 0.83f, 0.5f, 0.56f, 0.43f, 0.26f, 0.5f, 0.07f, 0.66f };
            return new[]
            {
                new[] { new float[]{0,1, 0.5f,0, 1,1}, new float[]{.2f,.64f, .8f,.64f} },
                new[] { new float[]{.05f,.24f, .2f,.05f, .5f,0, .8f,.05f, .95f,.25f, .85f,.46f, .05f,1, 1,1} },
                new[] { new float[]{.05f,.1f, .4f,0, .8f,.05f, .92f,.25f, .8f,.44f, .45f,.5f}, new float[]{.45f,.5f, .82f,.56f, .97f,.75f, .82f,.95f, .4f,1, .03f,.9f} },
                new[] { new float[]{.75f,1, .75f,0, 0,.7f, 1,.7f} },
                new[] { new float[]{.9f,0, .15f,0, .08f,.45f, .5f,.38f, .85f,.48f, .97f,.7f, .85f,.92f, .5f,1, .05f,.9f} },
                new[] { seven },
                new[] { new float[]{0,0, 1,0, .4f,1} },
                new[] { Oval(.5f,.24f,.4f,.24f), Oval(.5f,.74f,.47f,.26f) },
                new[] { Turned(seven) },
                new[] { new float[]{0,.2f, .16f,0, .16f,1}, Oval(.68f,.5f,.3f,.5f) },
                new[] { new float[]{.4f,0, 1,0}, new float[]{.75f,0, .75f,.74f, .6f,.95f, .38f,1, .15f,.92f, .05f,.72f} },
                new[] { Oval(.5f,.48f,.47f,.48f), new float[]{.58f,.72f, 1,1.04f} },
                new[] { new float[]{.05f,0, .05f,1}, new float[]{.95f,0, .05f,.6f}, new float[]{.36f,.4f, 1,1} },
            };
        }

        /// <summary>
        /// The canvas a card draws on: 3× supersampled RGB, shrunk to the
        /// cell by plain averaging. Each paint call walks only its own
        /// bounding box, inside the clip rectangle.
        /// </summary>
        private sealed class Canvas
        {
            /// <summary>
            /// The canvas is the card cell at SS times the resolution, 384×540 samples of RGB.
            /// </summary>
            private const int W = 128 * 3;
            private const int H = 180 * 3;
            private readonly byte[] px = new byte[W * H * 3];
            private float clipX0, clipY0;
            // Draws mirrored on both axes (a half turn).
            public bool Flip;

            /// <summary>
            /// Bounds are in card units and are checked in Paint against both the box and each
            /// sample centre.
            /// </summary>
            public void Clip(float x0, float y0, float x1, float y1) { clipX0 = x0; clipY0 = y0; clipX1 = x1; clipY1 = y1; }
            /// <summary>
            /// Resets to the whole card, matching the initial field values.
            /// </summary>
            public void NoClip() { clipX0 = 0; clipY0 = 0; clipX1 = 128; clipY1 = 180; }
            /// <summary>
            /// Default bounds mean a new Canvas starts unclipped.
            /// </summary>
            float clipX1 = 128, clipY1 = 180;

            /// <summary>
            /// Covers every sample, ignoring both the clip rectangle and Flip.
            /// </summary>
            public void Fill(byte[] col)
            {
                for (int i = 0; i < px.Length; i += 3) { px[i] = col[0]; px[i + 1] = col[1]; px[i + 2] = col[2]; }
            }

            /// <summary>
            /// Flip mirrors on both axes through the card centre (64, 90).
            /// </summary>
            private float Tx(float x) { return Flip ? 128 - x : x; }
            private float Ty(float y) { return Flip ? 180 - y : y; }

            /// <summary>
            /// Turns a card-unit box into sample index bounds, intersected with the clip rectangle
            /// and the canvas, then tests each sample centre with the predicate. For example x0 =
            /// 3.5 starts at sample floor(3.5 × 3) = 10, whose centre is 10.5 / 3 = 3.5 units.
            /// Later calls overwrite earlier ones; there is no blending.
            /// </summary>
            private void Paint(float x0, float y0, float x1, float y1,
                Func<float, float, bool> inside, byte[] col)
            {
                // Flip can reverse the order of coordinates, so the box is normalised first.
                if (x0 > x1) { var t = x0; x0 = x1; x1 = t; }
                if (y0 > y1) { var t = y0; y0 = y1; y1 = t; }
                int lx = Math.Max(0, (int)Math.Floor(Math.Max(x0, clipX0) * SS));
                int rx = Math.Min(W - 1, (int)Math.Ceiling(Math.Min(x1, clipX1) * SS));
                int ty = Math.Max(0, (int)Math.Floor(Math.Max(y0, clipY0) * SS));
                int by = Math.Min(H - 1, (int)Math.Ceiling(Math.Min(y1, clipY1) * SS));
                for (int j = ty; j <= by; j++)
                {
                    float wy = (j + 0.5f) / SS;
                    // The index bounds are rounded outward, so sample centres are checked against
                    // the clip again.
                    if (wy < clipY0 || wy > clipY1) continue;
                    for (int i = lx; i <= rx; i++)
                    {
                        float wx = (i + 0.5f) / SS;
                        if (wx < clipX0 || wx > clipX1) continue;
                        if (!inside(wx, wy)) continue;
                        int d = (j * W + i) * 3;
                        px[d] = col[0]; px[d + 1] = col[1]; px[d + 2] = col[2];
                    }
                }
            }

            public void Circle(float cx, float cy, float r, byte[] col)
            {
                // Only the centre is mirrored; the radius is unchanged by a half turn.
                cx = Tx(cx); cy = Ty(cy);
                float rr = r * r;
                Paint(cx - r, cy - r, cx + r, cy + r,
                    (x, y) => (x - cx) * (x - cx) + (y - cy) * (y - cy) <= rr, col);
            }

            /// <summary>
            /// Draws a segment with round caps: a sample is inside when its distance to the nearest
            /// point of the segment is at most half the width.
            /// </summary>
            public void Line(float x0, float y0, float x1, float y1, float width, byte[] col)
            {
                x0 = Tx(x0); y0 = Ty(y0); x1 = Tx(x1); y1 = Ty(y1);
                float h = width / 2, hh = h * h;
                float dx = x1 - x0, dy = y1 - y0, len2 = dx * dx + dy * dy;
                Paint(Math.Min(x0, x1) - h, Math.Min(y0, y1) - h,
                      Math.Max(x0, x1) + h, Math.Max(y0, y1) + h, (x, y) =>
                {
                    // Projects the sample onto the segment; a zero-length segment gives t = 0,
                    // which draws a disc of the given width.
                    float t = len2 > 0 ? ((x - x0) * dx + (y - y0) * dy) / len2 : 0;
                    t = t < 0 ? 0 : t > 1 ? 1 : t;
                    float ex = x - (x0 + dx * t), ey = y - (y0 + dy * t);
                    return ex * ex + ey * ey <= hh;
                }, col);
            }

            public void Polyline(float[] p, float width, byte[] col)
            {
                // Treats the array as consecutive x,y points and draws one segment per
                // neighbouring pair, so fewer than two points draw nothing.
                for (int i = 0; i + 3 < p.Length; i += 2)
                    Line(p[i], p[i + 1], p[i + 2], p[i + 3], width, col);
            }

            public void Frame(float x0, float y0, float x1, float y1, float width, byte[] col)
            {
                // Five points with the first repeated close the rectangle.
                Polyline(new[] { x0, y0, x1, y0, x1, y1, x0, y1, x0, y0 }, width, col);
            }

            // Filled polygon: even-odd crossing test. Works for the convex
            // pips and the concave crown alike.
            public void Poly(float[] p, byte[] col)
            {
                // Mirrors each vertex once here, then rasterises inside the mirrored bounding box.
                int n = p.Length / 2;
                float[] xs = new float[n], ys = new float[n];
                float bx0 = float.MaxValue, by0 = float.MaxValue;
                float bx1 = float.MinValue, by1 = float.MinValue;
                for (int i = 0; i < n; i++)
                {
                    xs[i] = Tx(p[i * 2]); ys[i] = Ty(p[i * 2 + 1]);
                    bx0 = Math.Min(bx0, xs[i]); bx1 = Math.Max(bx1, xs[i]);
                    by0 = Math.Min(by0, ys[i]); by1 = Math.Max(by1, ys[i]);
                }
                Paint(bx0, by0, bx1, by1, (x, y) =>
                {
                    bool inside = false;
                    // Counts edges crossed by a ray from the sample towards +x; the division only
                    // runs when the edge straddles y, so its two ends never share a y.
                    for (int i = 0, j = n - 1; i < n; j = i++)
                        if ((ys[i] > y) != (ys[j] > y) &&
                            x < (xs[j] - xs[i]) * (y - ys[i]) / (ys[j] - ys[i]) + xs[i])
                            inside = !inside;
                    return inside;
                }, col);
            }

            /// <summary>
            /// Scales unit offsets by size around the centre without mirroring; Poly applies Flip
            /// to the result.
            /// </summary>
            private float[] Place(float[] unit, float cx, float cy, float size)
            {
                var p = new float[unit.Length];
                for (int i = 0; i < unit.Length; i += 2)
                {
                    p[i] = cx + unit[i] * size; p[i + 1] = cy + unit[i + 1] * size;
                }
                return p;
            }

            // ------- Four pips, built of circles and polygons -------

            public void Pip(int suit, float cx, float cy, float size, byte[] col)
            {
                // Suit 0 and any value other than 1–3 fall through to the spade. Each pip is sized
                // so it fills about one size unit around (cx, cy).
                switch (suit)
                {
                    case 1:   // heart: two lobes on a V
                        Circle(cx - 0.22f * size, cy - 0.18f * size, 0.25f * size, col);
                        Circle(cx + 0.22f * size, cy - 0.18f * size, 0.25f * size, col);
                        Poly(Place(new float[] { -0.455f, -0.08f, 0.455f, -0.08f, 0, 0.5f }, cx, cy, size), col);
                        break;
                    case 2:   // diamond
                        Poly(Place(new float[] { 0, -0.5f, 0.37f, 0, 0, 0.5f, -0.37f, 0 }, cx, cy, size), col);
                        break;
                    case 3:   // club: trefoil on a stalk
                        Circle(cx, cy - 0.25f * size, 0.22f * size, col);
                        Circle(cx - 0.25f * size, cy + 0.08f * size, 0.22f * size, col);
                        Circle(cx + 0.25f * size, cy + 0.08f * size, 0.22f * size, col);
                        Circle(cx, cy, 0.13f * size, col);
                        Poly(Place(new float[] { 0, 0, -0.16f, 0.5f, 0.16f, 0.5f }, cx, cy, size), col);
                        break;
                    default:  // spade: inverted heart + stalk
                        Circle(cx - 0.21f * size, cy + 0.08f * size, 0.235f * size, col);
                        Circle(cx + 0.21f * size, cy + 0.08f * size, 0.235f * size, col);
                        Poly(Place(new float[] { -0.43f, 0, 0.43f, 0, 0, -0.5f }, cx, cy, size), col);
                        Poly(Place(new float[] { 0, 0.05f, -0.16f, 0.5f, 0.16f, 0.5f }, cx, cy, size), col);
                        break;
                }
            }

            // ------- Rank glyphs and court marks -------

            public void Glyph(int rank, float x, float y, float w, float h,
                float width, byte[] col)
            {
                // Stretches the rank's unit-square strokes into a w × h box at (x, y) and strokes
                // them; mirroring happens inside Line.
                foreach (var part in CardPainter.Glyphs[rank])
                {
                    var p = new float[part.Length];
                    for (int i = 0; i < part.Length; i += 2)
                    {
                        p[i] = x + part[i] * w;
                        p[i + 1] = y + part[i + 1] * h;
                    }
                    Polyline(p, width, col);
                }
            }

            /// <summary>
            /// Ranks other than 10 and 12 draw the queen's crown, which has a lower apex and points
            /// than the king's.
            /// </summary>
            public void Court(int rank, float cx, float cy, float size)
            {
                if (rank == 10)   // jack: a pole arm
                {
                    Line(cx - 0.2f * size, cy + 0.48f * size,
                         cx + 0.14f * size, cy - 0.46f * size,
                         0.09f * size, Wood);
                    Poly(Place(new float[] { 0.06f, -0.4f, 0.44f, -0.5f, 0.5f, -0.02f, 0.22f, -0.1f, 0.13f, -0.2f }, cx, cy, size), Steel);
                    Line(cx + 0.44f * size, cy - 0.5f * size,
                         cx + 0.5f * size, cy - 0.02f * size,
                         0.035f * size, Black);
                    return;
                }
                // Queen and king: a crown on a dark band, three jewels on its
                // points. The king's crown is taller and its jewels red.
                bool king = rank == 12;
                float apex = king ? -0.36f : -0.14f;
                float baseY = king ? 0.04f : 0.12f;
                float apexY = king ? -0.26f : -0.06f;
                Poly(Place(new float[] { -0.45f, 0.3f, -0.45f, apexY,
                    -0.22f, baseY, 0, apex, 0.22f, baseY,
                    0.45f, apexY, 0.45f, 0.3f }, cx, cy, size), Gold);
                Poly(Place(
                    new float[] { -0.47f, 0.3f, 0.47f, 0.3f, 0.47f, 0.44f, -0.47f, 0.44f },
                    cx, cy, size), GoldDark);
                var jewel = king ? Red : Cream;
                float r = (king ? 0.065f : 0.085f) * size;
                foreach (var g in new[] { new float[] { -0.45f, apexY },
                    new float[] { 0, apex }, new float[] { 0.45f, apexY } })
                {
                    // Each jewel sits a little above its crown point, over a dark disc 0.02 size
                    // wider that outlines it.
                    Circle(cx + g[0] * size, cy + g[1] * size - r * 0.4f, r + 0.02f * size, GoldDark);
                    Circle(cx + g[0] * size, cy + g[1] * size - r * 0.4f, r, jewel);
                }
            }

            // Averages each 3×3 block down to one opaque RGBA texel.
            public byte[] Shrink()
            {
                // Output is RGBA with alpha always 255.
                var cell = new byte[CellW * CellH * 4];
                for (int y = 0; y < CellH; y++)
                    for (int x = 0; x < CellW; x++)
                    {
                        int r = 0, g = 0, b = 0;
                        for (int dy = 0; dy < 3; dy++)
                            for (int dx = 0; dx < 3; dx++)
                            {
                                // Texel (x, y) averages samples in rows 3y to 3y+2 and columns 3x
                                // to 3x+2 of the canvas, using the canvas width W as the row
                                // stride.
                                int s = ((y * 3 + dy) * W + x * 3 + dx) * 3;
                                r += px[s]; g += px[s + 1]; b += px[s + 2];
                            }
                        int o = (y * CellW + x) * 4;
                        cell[o] = (byte)(r / 9); cell[o + 1] = (byte)(g / 9);
                        cell[o + 2] = (byte)(b / 9); cell[o + 3] = 255;
                    }
                return cell;
            }
        }
    }
}
