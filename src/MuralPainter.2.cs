/*
 * Paints the whole mural into a StrokeSurface and returns its pixel bytes. Paint lays a ground
 * colour and a woven texture first, then draws each scene element in turn, and finishes with the
 * borders; a later call paints over an earlier one wherever they overlap. Every shape is given in
 * metres, with x running right and y running down from the top edge. Stars and leaves come from
 * Random generators with fixed seeds, so each run gives the same image.
 */
using System;

namespace NorvaDor;

/// <summary>
/// Paints the mural as one long band on a woven ground: a starry sky, the shore and three mountains, a tree, the sun, two ravens,
/// the fjord, two ships and a hall, between two patterned borders.
/// </summary>
public static partial class MuralPainter
{
    /// <summary>Mural size, in metres.</summary>
    public const float MuralW = 5.02f;
    public const float MuralH = 0.58f;
    public const int PixelsPerMetre = 400;
    /// <summary>
    /// The pixel size equals the mural size times PixelsPerMetre: 5.02 × 400 = 2008 and 0.58 × 400
    /// = 232.
    /// </summary>
    public const int Width = 2008;
    public const int Height = 232;

    /// <summary>
    /// Colours are red, green, blue byte triples. Linen is the ground that Weave brightens.
    /// </summary>
    static readonly byte[] Linen = { 20, 25, 42 };
    static readonly byte[] Dark = { 10, 11, 18 };
    static readonly byte[] Rust = { 150, 46, 34 };
    static readonly byte[] Navy = { 46, 72, 128 };
    static readonly byte[] Ochre = { 222, 168, 62 };
    static readonly byte[] Green = { 46, 78, 48 };
    static readonly byte[] Leaf = { 70, 118, 66 };
    static readonly byte[] Water = { 84, 126, 168 };
    static readonly byte[] Snow = { 226, 222, 208 };
    static readonly byte[] Stone = { 70, 80, 102 };
    static readonly byte[] Timber = { 150, 104, 60 };
    static readonly byte[] Bird = { 190, 184, 170 };
    static readonly byte[] Rope = { 128, 108, 82 };
    static readonly byte[] Band = { 104, 30, 26 };

    public static byte[] Paint()
    {
        var s = new StrokeSurface(Width, Height, PixelsPerMetre);
        s.Planks(Linen[0], Linen[1], Linen[2], 0);
        Weave(s);

        // The call order sets the layering. The sea is drawn after the shore and mountains, the
        // ships after the sea, and the borders last, so each covers the edges of whatever lies
        // under it.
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

    /// <summary>
    /// Brightens a diagonal lattice of pixels over the ground. It must run after Planks has filled
    /// the pixels.
    /// </summary>
    static void Weave(StrokeSurface s)
    {
        for (int y = 0; y < s.Height; y++)
        {
            for (int x = 0; x < s.Width; x++)
            {
                // A pixel is kept when x+y or x−y is a multiple of 4, which gives two crossing
                // sets of diagonals. For example, (3,1) is kept because 3+1 = 4. In C#, % can
                // return a negative remainder, but a negative multiple of 4 still gives 0.
                if (((x + y) % 4 != 0) && ((x - y) % 4 != 0)) continue;
                int idx = (y * s.Width + x) * 4;
                // Each pixel takes 4 bytes. Only the first three are raised, by 5 each and capped
                // at 255, so Linen becomes 25,30,47 and the fourth byte is left alone.
                for (int c = 0; c < 3; c++) s.Pixels[idx + c] = (byte)Math.Min(255, s.Pixels[idx + c] + 5);
            }
        }
    }

    static void Sky(StrokeSurface s)
    {
        // The seed is fixed, so the 46 stars land in the same places every run.
        var rng = new System.Random(9);
        for (int i = 0; i < 46; i++)
        {
            float x = 0.08f + (float)rng.NextDouble() * 4.86f;
            // Stars fall within x 0.08–4.94 m and y 0.075–0.215 m.
            float y = 0.075f + (float)rng.NextDouble() * 0.14f;
            // A line whose two ends are the same point draws a dot as wide as the stroke. Every
            // fifth star (i = 0, 5, …, 45), ten in all, is drawn larger.
            s.Line(x, y, x, y, i % 5 == 0 ? 0.011f : 0.007f, Ochre);
        }
    }

    static void Shore(StrokeSurface s)
    {
        // Each shore strip runs from y 0.505 to 0.535 with a slanted inner end. The left strip
        // ends at 1.45 m on top and 1.62 m below; the right strip mirrors this from the far edge.
        s.Polygon(new[] { 0f, 0.505f, 1.45f, 0.505f, 1.62f, 0.535f, 0f, 0.535f }, Green);
        s.Polygon(new[] { MuralW, 0.505f, 4.08f, 0.505f, 3.96f, 0.535f, MuralW, 0.535f }, Green);
    }

    /// <summary>Three snow-capped peaks.</summary>
    static void Mountains(StrokeSurface s)
    {
        // Each entry holds the centre x, the peak y and the half base width. The third peak is
        // drawn last, so it covers the other two where they overlap.
        foreach (float[] peak in new[] { new[] { 1.02f, 0.21f, 0.24f }, new[] { 1.5f, 0.25f, 0.2f }, new[] { 1.26f, 0.13f, 0.27f } })
        {
            float cx = peak[0], top = peak[1], halfw = peak[2];
            s.Polygon(new[] { cx - halfw, 0.505f, cx, top, cx + halfw, 0.505f }, Stone);
            float cap = 0.36f;
            // The snow cap reaches 36% of the way from the peak to the base at 0.505. For the
            // first peak that gives 0.21 + 0.295 × 0.36 ≈ 0.316, with a half width of 0.24 × 0.36
            // ≈ 0.086.
            float snowLine = top + (0.505f - top) * cap;
            float snowHalf = halfw * cap;
            // After the cap's triangle, the last three points climb back above and dip below the
            // snow line, which gives the cap a jagged lower edge.
            s.Polygon(new[]
            {
                cx - snowHalf, snowLine, cx, top, cx + snowHalf, snowLine,
                cx + snowHalf * 0.45f, snowLine - 0.022f,
                cx, snowLine + 0.012f,
                cx - snowHalf * 0.5f, snowLine - 0.020f,
            }, Snow);
            // The outlines come after the snow, so they stay visible over the cap.
            s.Line(cx - halfw, 0.505f, cx, top, 0.006f, Dark);
            s.Line(cx, top, cx + halfw, 0.505f, 0.006f, Dark);
        }
    }

    /// <summary>A tree: trunk, roots and a fan of branches with leaves.</summary>
    static void Tree(StrokeSurface s, float x)
    {
        s.Polygon(new[] { x - 0.05f, 0.51f, x - 0.026f, 0.30f, x + 0.026f, 0.30f, x + 0.05f, 0.51f }, Timber);
        // Draws three roots, fanning left, straight down and right from the trunk foot.
        foreach (float dy in new[] { -1f, 0f, 1f }) s.Line(x + dy * 0.03f, 0.495f, x + dy * 0.13f, 0.527f, 0.012f, Timber);

        var rng = new System.Random(4);
        int branches = 11;
        for (int i = 0; i < branches; i++)
        {
            // The angle sweeps evenly from 0.08π to 0.92π over the 11 branches, which keeps the
            // fan off the horizontal.
            double ang = Math.PI * (0.08 + 0.84 * i / (branches - 1d));
            const float len = 0.25f;
            float ex = x + (float)Math.Cos(ang) * len;
            // Subtracting the sine makes the branch go up. The vertical reach is 0.25 × 0.74 =
            // 0.185 m against 0.25 m sideways, which flattens the crown.
            float ey = 0.30f - (float)Math.Sin(ang) * (len * 0.74f);
            s.Line(x, 0.31f, ex, ey, 0.010f, Timber);

            int leaves = 7;
            for (int k = 0; k < leaves; k++)
            {
                // The leaves run from 45% of the branch to its tip. Each is jittered up to ±0.025
                // m across and ±0.02 m down.
                float along = 0.45f + 0.55f * k / (leaves - 1f);
                float px = x + (ex - x) * along + ((float)rng.NextDouble() - 0.5f) * 0.05f;
                float py = 0.31f + (ey - 0.31f) * along + ((float)rng.NextDouble() - 0.5f) * 0.04f;
                // A leaf is ochre where (i+k) is a multiple of 3, so the ochre leaves fall on a
                // diagonal across branches.
                s.Line(px, py, px, py, 0.030f, (i + k) % 3 == 0 ? Ochre : Leaf);
            }
        }
        // The trunk edges are outlined last, over any leaves that fell on them.
        s.Line(x - 0.026f, 0.30f, x - 0.05f, 0.51f, 0.005f, Dark);
        s.Line(x + 0.026f, 0.30f, x + 0.05f, 0.51f, 0.005f, Dark);
    }

    static void Sun(StrokeSurface s, float x, float y)
    {
        for (int i = 0; i < 12; i++)
        {
            double a = Math.PI * 2 * i / 12;
            float dx = (float)Math.Cos(a), dy = (float)Math.Sin(a);
            // The rays start at radius 0.07, and even rays reach further (0.105) than odd ones
            // (0.09), so long and short rays alternate.
            s.Line(x + dx * 0.07f, y + dy * 0.07f, x + dx * (i % 2 == 0 ? 0.105f : 0.09f), y + dy * (i % 2 == 0 ? 0.105f : 0.09f), 0.009f, Ochre);
        }
        // Three dots of shrinking width are stacked: the narrower ochre one over the dark one
        // leaves a dark rim, and a rust centre goes on top.
        s.Line(x, y, x, y, 0.118f, Dark);
        s.Line(x, y, x, y, 0.106f, Ochre);
        s.Line(x, y, x, y, 0.050f, Rust);
    }

    static void Raven(StrokeSurface s, float x, float y, float k)
    {
        // Every offset is multiplied by k, so the raven scales about (x,y). The body is drawn
        // first, then the upper and lower wings, then the beak at the front, positive-x end.
        s.Polygon(new[]
        {
            x - 0.060f * k, y + 0.004f * k,
            x + 0.045f * k, y - 0.010f * k,
            x + 0.060f * k, y + 0.004f * k,
            x + 0.040f * k, y + 0.016f * k,
            x - 0.050f * k, y + 0.014f * k,
        }, Bird);
        s.Polygon(new[]
        {
            x - 0.010f * k, y,
            x - 0.060f * k, y - 0.070f * k,
            x + 0.030f * k, y - 0.004f * k,
        }, Bird);
        s.Polygon(new[]
        {
            x - 0.020f * k, y + 0.008f * k,
            x - 0.085f * k, y + 0.045f * k,
            x + 0.020f * k, y + 0.010f * k,
        }, Bird);
        s.Line(x + 0.058f * k, y + 0.003f * k, x + 0.080f * k, y + 0.008f * k, 0.006f * k, Ochre);
    }

    /// <summary>The fjord: three wavy bands of water.</summary>
    static void Sea(StrokeSurface s)
    {
        var bands = new[] { 0.478f, 0.497f, 0.516f };
        for (int b = 0; b < bands.Length; b++)
        {
            // Each lower band starts and ends 0.05 m further in, so band 0 spans 1.52–4.06 m and
            // band 2 spans 1.62–3.96 m.
            float start = 1.52f + b * 0.05f, end = 4.06f - b * 0.05f;
            for (float x = start; x < end; x += 0.020f)
            {
                // Both ends of a segment use the same sine, so consecutive segments meet. A
                // frequency of 48 rad/m gives a wavelength of about 0.131 m, and each band is
                // shifted by 0.07 m in phase.
                float y1 = bands[b] + 0.007f * (float)Math.Sin((x + b * 0.07f) * 48);
                float y2 = bands[b] + 0.007f * (float)Math.Sin((x + 0.020f + b * 0.07f) * 48);
                s.Line(x, y1, x + 0.020f, y2, 0.007f, b == 1 ? Navy : Water);
            }
        }
    }

    /// <summary>
    /// Hull length runs left to right, 'water' is the waterline, 'k' a scale so the second ship is a distant one.
    /// </summary>
    internal static void Ship(StrokeSurface s, float x, float water, float k)
    {
        // X and Y turn offsets from the ship's centre and waterline into mural metres, scaled by
        // k.
        System.Func<float, float> X = dx => x + dx * k;
        System.Func<float, float> Y = dy => water + dy * k; // metres below the waterline; negative is above it

        // the mast and its striped sail
        s.Line(X(0f), Y(-0.040f), X(0f), Y(-0.375f), 0.012f * k, Timber);
        float priorY = -0.345f, boom = -0.12f;
        for (int p = 0; p < 7; p++)
        {
            // The 7 stripes split −0.3…0.3 at the top and widen by 1.12 at the boom. The bottom
            // edge sags by up to 0.012 at the middle: Y(−0.108) at x=0 against Y(−0.12) at
            // |x|=0.3. Stripes 0, 2, 4 and 6 are rust.
            float x0 = -0.3f + 0.6f * p / 7f, x1 = -0.3f + 0.6f * (p + 1) / 7f;
            s.Polygon(
                new[] { X(x0), Y(priorY), X(x1), Y(priorY), X(x1 * 1.12f), Y(boom + 0.012f * (1 - Math.Abs(x1) / 0.3f)), X(x0 * 1.12f), Y(boom + 0.012f * (1 - Math.Abs(x0) / 0.3f)) },
                p % 2 == 0 ? Rust : Snow);
        }
        s.Line(X(-0.33f), Y(priorY), X(0.33f), Y(priorY), 0.011f * k, Timber);
        s.Line(X(-0.336f), Y(boom), X(-0.30f), Y(priorY), 0.005f * k, Dark);
        s.Line(X(0.336f), Y(boom), X(0.30f), Y(priorY), 0.005f * k, Dark);
        s.Line(X(0f), Y(-0.375f), X(0.52f), Y(-0.070f), 0.004f * k, Rope);
        s.Line(X(0f), Y(-0.375f), X(-0.52f), Y(-0.070f), 0.004f * k, Rope);
        // The nine oars sit at −0.4…0.4 and slant down and to the left to 0.06 below the
        // waterline. The hull is drawn after them, which covers their upper ends.
        for (int lr = 0; lr < 9; lr++)
        {
            float yard = -0.4f + lr * 0.1f;
            s.Line(X(yard), Y(-0.020f), X(yard - 0.055f), Y(0.060f), 0.006f * k, Timber);
        }

        // hull, narrowing towards the stem and stern
        s.Polygon(new[]
        {
            X(-0.56f), Y(-0.075f), X(0.56f), Y(-0.075f), X(0.50f), Y(-0.020f), X(0.30f), Y(0.012f), X(-0.30f), Y(0.012f), X(-0.50f), Y(-0.020f),
        }, Timber);
        s.Line(X(-0.56f), Y(-0.075f), X(0.56f), Y(-0.075f), 0.008f * k, Dark);
        s.Line(X(-0.52f), Y(-0.040f), X(0.52f), Y(-0.040f), 0.004f * k, Dark);

        // the curled stern and stem posts, and the dragon head on the stem
        float[] li = { -0.54f, -0.07f, -0.63f, -0.13f, -0.665f, -0.21f, -0.64f, -0.27f, -0.595f, -0.275f };
        float[] lo = { +0.54f, -0.07f, +0.63f, -0.13f, +0.675f, -0.21f, +0.670f, -0.285f, +0.635f, -0.325f };
        // Each post is a chain of points, and t steps by 2 through its 5 points to draw 4
        // segments. The stroke tapers from 0.022k at t=0 to 0.022k × 0.52 at t=6.
        foreach (var wing in new[] { li, lo })
            for (int t = 0; t + 3 < wing.Length; t += 2)
                s.Line(X(wing[t]), Y(wing[t + 1]), X(wing[t + 2]), Y(wing[t + 3]), 0.022f * k * (1 - 0.08f * t), Timber);
        s.Polygon(new[]
        {
            X(0.615f), Y(-0.345f), X(0.700f), Y(-0.340f), X(0.745f), Y(-0.305f), X(0.690f), Y(-0.300f), X(0.650f), Y(-0.290f),
        }, Ochre);
        s.Line(X(0.668f), Y(-0.326f), X(0.668f), Y(-0.326f), 0.010f * k, Dark);
        s.Line(X(0.630f), Y(-0.350f), X(0.600f), Y(-0.385f), 0.007f * k, Ochre);

        // shields on the gunwale
        for (int p = 0; p < 10; p++)
        {
            float sx = -0.45f + p * 0.1f;
            // Each shield is three stacked dots: a dark rim, a rust or navy face alternating along
            // the ten shields, and an ochre boss.
            s.Line(X(sx), Y(-0.062f), X(sx), Y(-0.062f), 0.078f * k, Dark);
            s.Line(X(sx), Y(-0.062f), X(sx), Y(-0.062f), 0.066f * k, p % 2 == 0 ? Rust : Navy);
            s.Line(X(sx), Y(-0.062f), X(sx), Y(-0.062f), 0.022f * k, Ochre);
        }
    }

    static void Hall(StrokeSurface s, float x)
    {
        s.Polygon(new[] { x - 0.30f, 0.512f, x - 0.30f, 0.385f, x + 0.30f, 0.385f, x + 0.30f, 0.512f }, Timber);
        // Seven dark lines at 0.10 m spacing mark the planks, including the two wall edges.
        for (int p = 0; p < 7; p++) s.Line(x - 0.30f + p * 0.10f, 0.390f, x - 0.30f + p * 0.10f, 0.510f, 0.004f, Dark);
        s.Polygon(new[] { x - 0.045f, 0.512f, x - 0.045f, 0.445f, x, 0.425f, x + 0.045f, 0.445f, x + 0.045f, 0.512f }, Ochre);

        s.Polygon(new[] { x - 0.36f, 0.392f, x, 0.215f, x + 0.36f, 0.392f }, Rust);
        // With t = r/4, each course line runs from one roof edge to the other at height 0.392 −
        // 0.177(1−t). For r=1 this is y ≈ 0.259 with a half width of 0.09, which lies exactly on
        // the roof slopes.
        for (int r = 1; r < 4; r++)
        {
            float t = r / 4f;
            s.Line(x - 0.36f * t, 0.392f - 0.177f * (1 - t), x + 0.36f * t, 0.392f - 0.177f * (1 - t), 0.004f, Dark);
        }
        // The gable boards cross above the apex at 0.215 and run up to 0.185, where short ochre
        // tips are added.
        s.Line(x - 0.36f, 0.392f, x + 0.06f, 0.185f, 0.012f, Dark);
        s.Line(x + 0.36f, 0.392f, x - 0.06f, 0.185f, 0.012f, Dark);
        s.Line(x + 0.06f, 0.185f, x + 0.095f, 0.190f, 0.012f, Ochre);
        s.Line(x - 0.06f, 0.185f, x - 0.095f, 0.190f, 0.012f, Ochre);

        float sx = x + 0.16f, sy = 0.29f;
        for (int p = 0; p < 9; p++)
        {
            // The trail rises 0.022 per step, drifts 0.012 right and wiggles by up to 0.02, while
            // its stroke thins from 0.008 to 0.004. At p=0 the new point equals the start point,
            // so the first segment is only a dot.
            float nx = x + 0.16f + 0.02f * (float)Math.Sin(p * 1.1f) + p * 0.012f, ny = 0.29f - p * 0.022f;
            s.Line(sx, sy, nx, ny, 0.008f - p * 0.0005f, Bird);
            sx = nx;
            sy = ny;
        }
    }

    static void Borders(StrokeSurface s)
    {
        // The top band covers y 0–0.045 and the bottom band 0.535–0.58. The bottom band's top edge
        // meets the shore strips' lower edge.
        foreach (float y in new[] { 0f, MuralH - 0.045f })
        {
            s.Polygon(new[] { 0f, y, MuralW, y, MuralW, y + 0.045f, 0f, y + 0.045f }, Band);
            // The dark line goes on the inner edge of each band: its bottom edge for the top band
            // and its top edge for the bottom band.
            float shore = y == 0f ? y + 0.045f : y;
            s.Line(0f, shore, MuralW, shore, 0.006f, Dark);
            float my = y + 0.0225f;
            // Each 0.05 m step draws one up-and-down zigzag of ±0.011 m around the band's middle.
            for (float x = 0; x < MuralW; x += 0.05f)
            {
                s.Line(x, my + 0.011f, x + 0.025f, my - 0.011f, 0.005f, Ochre);
                s.Line(x + 0.025f, my - 0.011f, x + 0.05f, my + 0.011f, 0.005f, Ochre);
            }
        }
    }
}
