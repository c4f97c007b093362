using System;

namespace NorvaDor
{
    /// <summary>
    /// Paints the interior mural with strokes into a pixel buffer.
    /// The scene, left to right: a tree, snow-capped mountains under a rayed sun, two ravens,
    /// a sea with two longships, and a hall on the right.
    /// Coordinates are metres on a 5.02 x 0.58 m mural at 400 px/m: x left-to-right, y top-to-bottom.
    /// </summary>
    public static partial class MuralPainter
    {
        // Stroke colours: warm red, blue and ochre on naturals, with one ink.
        static readonly byte[] Rust = { 150, 46, 34 };
        static readonly byte[] Navy = { 46, 72, 128 };
        static readonly byte[] Ochre = { 222, 168, 62 };
        static readonly byte[] Green = { 46, 78, 48 };
        static readonly byte[] Dark = { 10, 11, 18 };
        static readonly byte[] Water = { 84, 126, 168 };
        static readonly byte[] Snow = { 226, 222, 208 };
        static readonly byte[] Stone = { 70, 80, 102 };
        static readonly byte[] Timber = { 150, 104, 60 };
        static readonly byte[] Linen = { 20, 25, 42 };
        static readonly byte[] Bird = { 190, 184, 170 };
        static readonly byte[] Rope = { 128, 108, 82 };   // halyards
        static readonly byte[] Band = { 104, 30, 26 };    // border band, one tone down from Rust
        static readonly byte[] Leaf = { 70, 118, 66 };    // tree crown

        /// <summary>Mural size in metres (x = width, y = height).</summary>
        public const float MuralW = 5.02f;
        public const float MuralH = 0.58f;
        public const int PixelsPerMetre = 400;
        /// <summary>
        /// 2008 = 5.02 m x 400 px/m and 232 = 0.58 m x 400 px/m; keep both in step with MuralW,
        /// MuralH and PixelsPerMetre.
        /// </summary>
        public const int Width = 2008;   // divisible by 4
        public const int Height = 232;   // divisible by 4

        /// <summary>Paints the mural into an RGBA8 pixel buffer (top row first, as textures expect).</summary>
        public static byte[] Paint()
        {
            var s = new StrokeSurface(Width, Height, PixelsPerMetre);

            // The base fill must come first, because Weave lightens what is already there and
            // every later layer paints over both.
            s.Planks(Linen[0], Linen[1], Linen[2], 0);
            Weave(s);

            // Layers are painted back to front, so call order is depth: stars before mountains,
            // sea before ships, and borders last so the bands cover anything reaching the top or
            // bottom edge.
            Sky(s);
            Shore(s);
            Mountains(s);
            Tree(s, 0.46f);
            Sun(s, 1.71f, 0.15f);
            Raven(s, 3.44f, 0.115f, 1f);
            Raven(s, 3.62f, 0.165f, 0.8f);

            Sea(s);
            Ship(s, 2.5f, 0.455f, 1f);
            Ship(s, 3.74f, 0.47f, 0.52f);
            Hall(s, 4.47f);
            Borders(s);
            return s.Pixels;
        }

        /// <summary>The linen's weave: a faint lighter diagonal grid behind everything.</summary>
        static void Weave(StrokeSurface s)
        {
            for (int py = 0; py < s.Height; py++)
            for (int px = 0; px < s.Width; px++)
            {
                // A C# remainder keeps the sign of px - py, but a multiple of 4 still gives 0, so
                // the diagonals continue where py > px.
                if ((px + py) % 4 == 0 || (px - py) % 4 == 0)
                {
                    int i = (py * s.Width + px) * 4;
                    // Only RGB is lightened and alpha keeps the base fill's value. Math.Min stops
                    // a bright channel wrapping past 255.
                    for (int c = 0; c < 3; c++)
                        s.Pixels[i + c] = (byte)Math.Min(255, s.Pixels[i + c] + 5);
                }
            }
        }

        static void Sky(StrokeSurface s)
        {
            // The fixed seed puts the stars in the same places on every paint. Each star takes two
            // draws, so changing the count moves every later star.
            var rng = new Random(9);
            for (int c = 0; c < 46; c++)
            {
                float x = 0.08f + (float)rng.NextDouble() * (MuralW - 0.16f);
                float y = 0.075f + (float)rng.NextDouble() * 0.14f;
                // A zero-length line is used as a dot. Every fifth star (c = 0, 5, ... 45, ten in
                // all) is larger. y stays within 0.075..0.215, below the top border band.
                s.Line(x, y, x, y, c % 5 == 0 ? 0.011f : 0.007f, Ochre);
            }
        }

        /// <summary>The shore: a grass hem at both ends, with the sea between them.</summary>
        static void Shore(StrokeSurface s)
        {
            // The lower edge at 0.535 meets the bottom band (MuralH - 0.045). The inner bottom
            // corners at 1.62 and 3.96 match where the lowest sea band starts and ends.
            s.Polygon(new[] { 0, 0.505f, 1.45f, 0.505f, 1.62f, 0.535f, 0, 0.535f }, Green);
            s.Polygon(new[] { MuralW, 0.505f, 4.08f, 0.505f, 3.96f, 0.535f, MuralW, 0.535f }, Green);
        }

        static void Mountains(StrokeSurface s)
        {
            // three peaks - filled stone triangles capped by snow, outlined in ink
            var peaks = new[] { new[] { 1.02f, 0.21f, 0.24f }, new[] { 1.50f, 0.25f, 0.20f }, new[] { 1.26f, 0.13f, 0.27f } };
            // Later peaks cover earlier ones, so the tallest (apex 0.13) is listed last and stands
            // in front. All bases sit on the shore line at 0.505.
            foreach (var p in peaks)
            {
                float cx = p[0], apex = p[1], hw = p[2];
                s.Polygon(new[] { cx - hw, 0.505f, cx, apex, cx + hw, 0.505f }, Stone);
                float snowBase = apex + (0.505f - apex) * 0.36f;
                // At 36% of the way down, the flank lies 0.36 x hw from the centre, so the snow's
                // corners sit on the flanks. Example: apex 0.21 and hw 0.24 give snowBase ≈ 0.316
                // and sw ≈ 0.086.
                float sw = hw * 0.36f;
                // snow cap with a jagged lower edge
                s.Polygon(new[] { cx - sw, snowBase, cx, apex, cx + sw, snowBase,
                                  cx + sw * 0.45f, snowBase - 0.022f, cx, snowBase + 0.012f, cx - sw * 0.5f, snowBase - 0.02f }, Snow);
                // Outlines follow the fills so the ink stays on top.
                s.Line(cx - hw, 0.505f, cx, apex, 0.006f, Dark);
                s.Line(cx, apex, cx + hw, 0.505f, 0.006f, Dark);
            }
        }

        /// <summary>
        /// The tree, centred at x metres: a tapering trunk with three roots, boughs fanned over
        /// the upper arc, and green and ochre leaves along them.
        /// </summary>
        static void Tree(StrokeSurface s, float x)
        {
            s.Polygon(new[] { x - 0.05f, 0.51f, x - 0.026f, 0.30f, x + 0.026f, 0.30f, x + 0.05f, 0.51f }, Timber);
            foreach (float d in new[] { -1f, 0f, 1f })
                s.Line(x + d * 0.03f, 0.495f, x + d * 0.13f, 0.527f, 0.012f, Timber);
            // The fixed seed keeps the leaf jitter the same on every paint. Each leaf takes two
            // draws, x then y.
            var rng = new Random(4);
            const int boughs = 11;
            for (int b = 0; b < boughs; b++)
            {
                // Angles run in even steps from 0.08π (b = 0) to 0.92π (b = 10). y grows downward,
                // so subtracting sin raises the tips, the highest reaching 0.30 - 0.185 = 0.115.
                double a = Math.PI * (0.08 + 0.84 * b / (boughs - 1));   // fanned over the upper arc
                float tipX = x + (float)Math.Cos(a) * 0.25f;
                float tipY = 0.30f - (float)Math.Sin(a) * 0.185f;
                s.Line(x, 0.31f, tipX, tipY, 0.010f, Timber);
                const int leaves = 7;
                for (int l = 0; l < leaves; l++)
                {
                    // Leaves cover the outer 55% of each bough (t from 0.45 to 1), jittered up to
                    // ±0.025 m in x and ±0.02 m in y.
                    float t = 0.45f + 0.55f * l / (leaves - 1);
                    float lx = x + (tipX - x) * t + ((float)rng.NextDouble() - 0.5f) * 0.05f;
                    float ly = 0.31f + (tipY - 0.31f) * t + ((float)rng.NextDouble() - 0.5f) * 0.04f;
                    s.Line(lx, ly, lx, ly, 0.030f, (b + l) % 3 == 0 ? Ochre : Leaf);
                }
            }
            // Trunk outlines go last so they lie over the boughs and leaves that cross the trunk.
            s.Line(x - 0.026f, 0.30f, x - 0.05f, 0.51f, 0.005f, Dark);
            s.Line(x + 0.026f, 0.30f, x + 0.05f, 0.51f, 0.005f, Dark);
        }

        /// <summary>The sun: a rayed ochre ring around a red disc.</summary>
        static void Sun(StrokeSurface s, float x, float y)
        {
            const int rays = 12;
            // Rays start at radius 0.07, and the discs drawn afterwards cover any overlap at their
            // inner ends.
            for (int i = 0; i < rays; i++)
            {
                double a = Math.PI * 2.0 * i / rays;
                var dx = (float)Math.Cos(a);
                var dy = (float)Math.Sin(a);
                float len = i % 2 == 0 ? 0.105f : 0.090f;   // alternating ray lengths
                s.Line(x + dx * 0.07f, y + dy * 0.07f, x + dx * len, y + dy * len, 0.009f, Ochre);
            }
            // Dots go largest first, so each smaller one leaves a ring of the colour beneath it.
            s.Line(x, y, x, y, 0.118f, Dark);
            s.Line(x, y, x, y, 0.106f, Ochre);
            s.Line(x, y, x, y, 0.050f, Rust);
        }

        /// <summary>Raven - a pale body flanked by swept wings, with an ochre beak. k scales it; the second raven flies smaller and lower.</summary>
        static void Raven(StrokeSurface s, float x, float y, float k)
        {
            // Every offset and the beak width are multiplied by k, so k = 0.8 gives a raven 80%
            // the size.
            s.Polygon(new[] { x - 0.060f * k, y + 0.004f * k, x + 0.045f * k, y - 0.010f * k,
                              x + 0.060f * k, y + 0.004f * k, x + 0.040f * k, y + 0.016f * k, x - 0.050f * k, y + 0.014f * k }, Bird);
            s.Polygon(new[] { x - 0.010f * k, y, x - 0.060f * k, y - 0.070f * k, x + 0.030f * k, y - 0.004f * k }, Bird);
            s.Polygon(new[] { x - 0.020f * k, y + 0.008f * k, x - 0.085f * k, y + 0.045f * k, x + 0.020f * k, y + 0.010f * k }, Bird);
            s.Line(x + 0.058f * k, y + 0.003f * k, x + 0.080f * k, y + 0.008f * k, 0.006f * k, Ochre);
        }

        /// <summary>Sea: three wavy crest bands between the two shores.</summary>
        static void Sea(StrokeSurface s)
        {
            float[] waterY = { 0.478f, 0.497f, 0.516f };
            for (int band = 0; band < waterY.Length; band++)
            {
                // The lowest band runs 1.62..3.96, matching the shore's inner corners.
                float startX = 1.52f + band * 0.05f;   // each lower band starts further right
                float bx = 4.06f - band * 0.05f;       // and ends further left
                for (float x = startX; x < bx; x += 0.020f)
                {
                    // A segment's end uses the same formula as the next segment's start, so the
                    // crest is continuous. sin(48x) repeats every 2π/48 ≈ 0.131 m, and the 0.07
                    // shift per band keeps the crests from lining up.
                    float ya = waterY[band] + 0.007f * (float)Math.Sin((x + band * 0.07f) * 48);
                    float yb = waterY[band] + 0.007f * (float)Math.Sin((x + 0.020f + band * 0.07f) * 48);
                    s.Line(x, ya, x + 0.020f, yb, 0.007f, band == 1 ? Navy : Water);
                }
            }
        }

        /// <summary>
        /// A longship at x metres, its hull resting on the water line: mast, striped square sail
        /// on a yard, halyards, ribs, hull, oars, a small banner and a row of shields along the rail.
        /// k scales it: 1 near, smaller further off.
        /// </summary>
        internal static void Ship(StrokeSurface s, float x, float water, float k)
        {
            // Offsets are local to the ship and scaled by k. A negative dy lies above the water
            // line.
            Func<float, float> wx = dx => x + dx * k;
            Func<float, float> wy = dy => water + dy * k;
            s.Line(wx(0), wy(-0.04f), wx(0), wy(-0.375f), 0.012f * k, Timber);   // the mast
            const float yardY = -0.345f, bulwark = -0.12f;
            for (int p = 0; p < 7; p++)   // the striped square sail, hanging from the yard
            {
                // Seven panels span -0.30..0.30 at the yard. Even p is Rust, which gives four red
                // stripes and three pale ones.
                float a = -0.30f + 0.6f * p / 7f, b = -0.30f + 0.6f * (p + 1) / 7f;
                // At the foot each panel spreads by 1.12 and sags up to 0.012 at the centre,
                // falling to 0 at |b| = 0.3, so the sail bellies.
                s.Polygon(new[] { wx(a), wy(yardY), wx(b), wy(yardY), wx(b * 1.12f), wy(bulwark + 0.012f * (1f - Math.Abs(b) / 0.3f)),
                                  wx(a * 1.12f), wy(bulwark + 0.012f * (1f - Math.Abs(a) / 0.3f)) }, p % 2 == 0 ? Rust : Snow);
            }
            // The yard comes after the sail so it covers the panels' top edge.
            s.Line(wx(-0.33f), wy(yardY), wx(0.33f), wy(yardY), 0.011f * k, Timber);   // the yard across the mast
            s.Line(wx(-0.336f), wy(bulwark), wx(-0.30f), wy(yardY), 0.005f * k, Dark);
            s.Line(wx(0.336f), wy(bulwark), wx(0.30f), wy(yardY), 0.005f * k, Dark);
            s.Line(wx(0), wy(-0.375f), wx(0.52f), wy(-0.07f), 0.004f * k, Rope);   // halyards, masthead to rail
            s.Line(wx(0), wy(-0.375f), wx(-0.52f), wy(-0.07f), 0.004f * k, Rope);
            // Ribs go before the hull polygon, which hides their upper ends so only the parts
            // below the hull show.
            for (int r = 0; r < 9; r++)   // ribs below the hull
            {
                float ribX = -0.40f + r * 0.10f;
                s.Line(wx(ribX), wy(-0.02f), wx(ribX - 0.055f), wy(0.06f), 0.006f * k, Timber);
            }
            s.Polygon(new[] { wx(-0.56f), wy(-0.075f), wx(0.56f), wy(-0.075f), wx(0.50f), wy(-0.02f), wx(0.30f), wy(0.012f), wx(-0.30f), wy(0.012f), wx(-0.50f), wy(-0.02f) }, Timber);
            s.Line(wx(-0.56f), wy(-0.075f), wx(0.56f), wy(-0.075f), 0.008f * k, Dark);
            s.Line(wx(-0.52f), wy(-0.040f), wx(0.52f), wy(-0.040f), 0.004f * k, Dark);   // a strake line along the hull

            // the oars: tapering segments from the rail outwards on both sides
            float[] port = { -0.54f, -0.07f, -0.63f, -0.13f, -0.665f, -0.21f, -0.64f, -0.27f, -0.595f, -0.275f };
            float[] starboard = { 0.54f, -0.07f, 0.63f, -0.13f, 0.675f, -0.21f, 0.67f, -0.285f, 0.635f, -0.325f };
            // Each oar lists x,y points, and i + 3 < Length gives one segment per adjacent pair:
            // four for ten values, with widths scaled 1, 0.84, 0.68 and 0.52.
            foreach (var oar in new[] { port, starboard })
                for (int i = 0; i + 3 < oar.Length; i += 2)
                    s.Line(wx(oar[i]), wy(oar[i + 1]), wx(oar[i + 2]), wy(oar[i + 3]), 0.022f * k * (1f - 0.08f * i), Timber);

            // the banner: an ochre flag with a dark dot
            s.Polygon(new[] { wx(0.615f), wy(-0.345f), wx(0.700f), wy(-0.340f), wx(0.745f), wy(-0.305f), wx(0.690f), wy(-0.300f), wx(0.650f), wy(-0.290f) }, Ochre);
            s.Line(wx(0.668f), wy(-0.326f), wx(0.668f), wy(-0.326f), 0.010f * k, Dark);
            s.Line(wx(0.630f), wy(-0.350f), wx(0.600f), wy(-0.385f), 0.007f * k, Ochre); // the banner's staff

            // the shields along the rail: alternating red and blue, dark rims and ochre bosses
            for (int t = 0; t < 10; t++)
            {
                // Ten shields at 0.10 spacing from -0.45 to 0.45 are drawn after the hull so they
                // overlap the rail. Rim, face and boss go largest first to nest as rings.
                float nodeX = -0.45f + t * 0.10f;
                s.Line(wx(nodeX), wy(-0.062f), wx(nodeX), wy(-0.062f), 0.078f * k, Dark);                  // rim
                s.Line(wx(nodeX), wy(-0.062f), wx(nodeX), wy(-0.062f), 0.066f * k, t % 2 == 0 ? Rust : Navy); // face
                s.Line(wx(nodeX), wy(-0.062f), wx(nodeX), wy(-0.062f), 0.022f * k, Ochre);                   // boss
            }
        }

        /// <summary>The hall: a timber wall with a lit doorway, a red gabled roof with crossed rafter ends at the peak, and a pennant above.</summary>
        static void Hall(StrokeSurface s, float x)
        {
            s.Polygon(new[] { x - 0.30f, 0.512f, x - 0.30f, 0.385f, x + 0.30f, 0.385f, x + 0.30f, 0.512f }, Timber);
            for (int p = 0; p < 7; p++)   // vertical plank seams on the wall
                s.Line(x - 0.30f + p * 0.10f, 0.390f, x - 0.30f + p * 0.10f, 0.510f, 0.004f, Dark);
            s.Polygon(new[] { x - 0.045f, 0.512f, x - 0.045f, 0.445f, x, 0.425f, x + 0.045f, 0.445f, x + 0.045f, 0.512f }, Ochre);   // lit doorway
            s.Polygon(new[] { x - 0.36f, 0.392f, x, 0.215f, x + 0.36f, 0.392f }, Rust);
            for (int k = 1; k < 4; k++)   // horizontal seams across the roof
            {
                float t = k / 4f;
                // The seam ends follow the roof slopes. At t = 0.25 a seam spans ±0.09 at y ≈
                // 0.259, which lies on both slopes.
                s.Line(x - 0.36f * t, 0.392f - 0.177f * (1f - t), x + 0.36f * t, 0.392f - 0.177f * (1f - t), 0.004f, Dark);
            }
            // Each line continues a roof edge (slope 0.177 / 0.36) 0.06 beyond the peak, so the
            // two cross above it.
            s.Line(x - 0.36f, 0.392f, x + 0.06f, 0.185f, 0.012f, Dark);   // left slope, crossing past the peak
            s.Line(x + 0.36f, 0.392f, x - 0.06f, 0.185f, 0.012f, Dark);   // right slope, crossing past the peak
            // ochre flourishes on the crossed rafter ends
            s.Line(x + 0.06f, 0.185f, x + 0.095f, 0.190f, 0.012f, Ochre);
            s.Line(x - 0.06f, 0.185f, x - 0.095f, 0.190f, 0.012f, Ochre);
            // The pennant starts at x + 0.16, y 0.29, just above the right roof slope there (≈
            // 0.294).
            float hx = x + 0.16f, hy = 0.29f;
            for (int i = 0; i < 9; i++)   // a wavering pennant rising above the roof
            {
                // At i = 0 the sine term is 0, so the first segment is a dot at the start. The
                // pennant rises 0.022 per step and thins from 0.008 to 0.004.
                float nx = x + 0.16f + 0.02f * (float)Math.Sin(i * 1.1f) + i * 0.012f;
                float ny = 0.29f - i * 0.022f;
                s.Line(hx, hy, nx, ny, 0.008f - i * 0.0005f, Bird);
                hx = nx; hy = ny;
            }
        }

        /// <summary>Red border band at top and bottom with an ochre zigzag inside it.</summary>
        static void Borders(StrokeSurface s)
        {
            foreach (float by in new[] { 0f, MuralH - 0.045f })
            {
                s.Polygon(new[] { 0, by, MuralW, by, MuralW, by + 0.045f, 0, by + 0.045f }, Band);
                // ink line along the band's inner edge
                float ink = (by == 0f) ? by + 0.045f : by;
                s.Line(0, ink, MuralW, ink, 0.006f, Dark);
                float mid = by + 0.0225f;
                // One zigzag tooth per 0.05 m, swinging ±0.011 about the band's centre so it stays
                // inside the 0.045 m height.
                for (float th = 0; th < MuralW; th += 0.05f)
                {
                    s.Line(th, mid + 0.011f, th + 0.025f, mid - 0.011f, 0.005f, Ochre);
                    s.Line(th + 0.025f, mid - 0.011f, th + 0.05f, mid + 0.011f, 0.005f, Ochre);
                }
            }
        }
    }
}
