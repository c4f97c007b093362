using System;

namespace NorvaDor
{
    /// <summary>
    /// The heavy drapes that part at a doorway as someone approaches. The two drapes
    /// swing to opposite sides, opening most near the hem and least at the top.
    /// </summary>
    public static class DrapeShape
    {
        /// <summary>Gap either side, as a fraction of the doorway's half-width.</summary>
        public const float Open = 0.42f;

        /// <summary>How far up from the hem an open drape parts, in metres.</summary>
        public const float OpenLength = 1.3f;

        /// <summary>Width of the slit down the middle of a shut drape, and the least drop any point keeps.</summary>
        public const float MidSlit = 0.05f;

        /// <summary>How deep the folds are.</summary>
        public const float Pleat = 0.03f;

        /// <summary>Taken off the drop at each point, so the hem clears the floor.</summary>
        public const float HemRadius = 0.08f;

        public const float Slit = 0.04f;

        /// <summary>Columns of fold either side of the gap.</summary>
        public const int AcrossHalf = 14;

        /// <summary>Rows of fold from the top of the drapes to the bottom.</summary>
        public const int Down = 18;

        /// <summary>Drop samples across the doorway.</summary>
        public const int Samples = 11;

        /// <summary>
        /// One pleat per 0.44 m, at least 2; width 2 gives 4.55 → 5, and Math.Round sends halves to
        /// even (2.5 → 2).
        /// </summary>
        public static int Pleats(float width) { return Math.Max(2, (int)Math.Round(width / 2f / 0.22f)); }

        /// <summary>Sample s across the doorway as -1..1.</summary>
        public static float SampleAt(int s) { return s / (float)(Samples - 1) * 2f - 1f; }

        /// <summary>Height of every point along row j down the drapes, as 0..1. The rows
        /// aren't evenly spaced: they spread out towards the top and close up towards the hem.</summary>
        public static float RowT(int j) { float v = 1f - j / (float)Down; return 1f - v * v; }

        /// <summary>
        /// drops needs at least Samples entries; u is clamped to 0..1, and i caps at 9 so u = 1
        /// returns drops[10]. u = 0.55 gives halfway between drops[5] and drops[6].
        /// </summary>
        public static float DropAt(float[] drops, float u)
        {
            float f = Math.Max(0f, Math.Min(1f, u)) * (Samples - 1);
            int i = Math.Min(Samples - 2, (int)f);
            return drops[i] + (drops[i + 1] - drops[i]) * (f - i);
        }

        /// <summary>Position of the point v across (0 at the post, 1 at the gap) and t down
        /// one side's drape, and how far open the drape is there.</summary>
        public static void Point(float width, float[] drops, int side, float v, float t, out float x, out float y, out float z, out float open)
        {
            float post = side * width / 2f;
            float slit = side * MidSlit / 2f;
            // u is x across the doorway as 0..1; width 2, side +1, v = 1 gives (1 - 0.975 + 1) / 2
            // = 0.5125.
            float u = (post + (slit - post) * v + width / 2f) / width;
            float drop = Math.Max(MidSlit, DropAt(drops, u) - HemRadius);
            float depth = (1f - t) * drop;
            // Fully open at the hem, shut at 1.3 m up or 65% of the drop if that is shorter; drop
            // 2.0, 0.65 up gives 0.5.
            open = SmoothStep(1f - depth / Math.Min(OpenLength, 0.65f * drop));
            float edge = side * (MidSlit / 2f + Open * open * width / 2f);
            x = post + (edge - post) * v;
            y = -t * drop;
            // A whole number of sine cycles over v puts both the post and gap edges at z = 0; open
            // pleats deepen by up to half.
            z = Pleat * (1f + 0.5f * open) * (float)Math.Sin(v * Math.PI * 2 * Pleats(width));
        }

        static float SmoothStep(float v) { v = Math.Max(0f, Math.Min(1f, v)); return v * v * (3f - 2f * v); }
    }
}
