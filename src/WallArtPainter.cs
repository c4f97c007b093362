using System;
using System.Collections.Generic;

namespace NorvaDor
{
    /// <summary>
    /// Paints the wall decor's pictures into top-down RGBA8 pixel buffers: the shield's plate,
    /// the royal flush picture and the runestone's face, and gives the runestone's outline.
    /// </summary>
    public static class WallArtPainter
    {
        static readonly byte[] Red = { 150, 28, 34 };
        static readonly byte[] Blue = { 36, 70, 150 };
        static readonly byte[] Gold = { 236, 186, 78 };
        static readonly byte[] Dark = { 34, 28, 24 };
        static readonly byte[] Felt = { 22, 84, 48 };
        static readonly byte[] Stone = { 118, 124, 132 };

        /// <summary>The shield's plate, 1024 by 1024: a quartered red and blue field under a gold
        /// cross, in a dark rim, transparent outside the circle.</summary>
        public static byte[] PaintShield()
        {
            const int size = 1024;
            var pixels = new byte[size * size * 4];
            float c = size / 2f;
            for (int py = 0; py < size; py++)
                for (int px = 0; px < size; px++)
                {
                    float dx = px + 0.5f - c, dy = py + 0.5f - c;
                    float r = (float)Math.Sqrt(dx * dx + dy * dy);
                    if (r > c) continue;
                    byte[] colour = r > c - 28f ? Dark
                        : Math.Abs(dx) < 36f || Math.Abs(dy) < 36f ? Gold
                        : (dx < 0) == (dy < 0) ? Red : Blue;
                    Put(pixels, size, px, py, colour, 255);
                }
            return pixels;
        }

        /// <summary>The royal flush picture, 600 by 372: ten to ace of hearts fanned over the felt.</summary>
        public static byte[] PaintRoyalFlush()
        {
            const int width = 600, height = 372;
            var pixels = new byte[width * height * 4];
            for (int py = 0; py < height; py++)
                for (int px = 0; px < width; px++)
                    Put(pixels, width, px, py, Felt, 255);
            // Ranks 9 to 12 then 0: ten, jack, queen, king, ace, each 113 px right of the last.
            int[] ranks = { 9, 10, 11, 12, 0 };
            int top = (height - CardPainter.CellH) / 2;
            for (int k = 0; k < ranks.Length; k++)
            {
                byte[] card = CardPainter.PaintCard(13 + ranks[k]);
                int left = 10 + k * 113;
                for (int y = 0; y < CardPainter.CellH; y++)
                    for (int x = 0; x < CardPainter.CellW; x++)
                    {
                        int from = (y * CardPainter.CellW + x) * 4;
                        if (card[from + 3] > 0)
                            Buffer.BlockCopy(card, from, pixels, ((top + y) * width + left + x) * 4, 4);
                    }
            }
            return pixels;
        }

        /// <summary>The runestone's face, 360 by 540: speckled grey stone with a carved rune.</summary>
        public static byte[] PaintRunestone()
        {
            const int width = 360, height = 540;
            var pixels = new byte[width * height * 4];
            float[][] rune =
            {
                new[] { 180f, 60f, 180f, 250f },
                new[] { 180f, 60f, 120f, 120f },
                new[] { 180f, 60f, 240f, 120f },
                new[] { 180f, 150f, 130f, 200f },
            };
            var random = new Random(7);
            for (int py = 0; py < height; py++)
                for (int px = 0; px < width; px++)
                {
                    float shade = 0.88f + 0.24f * (float)random.NextDouble();
                    bool carved = false;
                    foreach (float[] s in rune) carved |= Near(s, px, py, 9f);
                    byte[] colour = carved ? Dark : Stone;
                    Put(pixels, width, px, py, colour, 255, carved ? 1f : shade);
                }
            return pixels;
        }

        /// <summary>The runestone's outline, 0.9 wide and 1.35 tall from y = 0, its top a half
        /// circle drawn in <paramref name="steps"/> steps; anticlockwise, as x,y pairs.</summary>
        public static IEnumerable<float[]> StoneOutline(int steps)
        {
            const float half = 0.45f, shoulder = 1.35f - half;
            yield return new[] { -half, 0f };
            yield return new[] { half, 0f };
            for (int i = 0; i <= steps; i++)
            {
                double angle = Math.PI * i / steps;
                yield return new[] { half * (float)Math.Cos(angle), shoulder + half * (float)Math.Sin(angle) };
            }
        }

        static void Put(byte[] pixels, int width, int px, int py, byte[] colour, byte alpha, float shade = 1f)
        {
            int i = (py * width + px) * 4;
            for (int k = 0; k < 3; k++) pixels[i + k] = (byte)Math.Min(255f, colour[k] * shade);
            pixels[i + 3] = alpha;
        }

        static bool Near(float[] s, float x, float y, float radius)
        {
            float dx = s[2] - s[0], dy = s[3] - s[1];
            float t = Math.Max(0f, Math.Min(1f, ((x - s[0]) * dx + (y - s[1]) * dy) / (dx * dx + dy * dy)));
            float ex = x - s[0] - t * dx, ey = y - s[1] - t * dy;
            return ex * ex + ey * ey <= radius * radius;
        }
    }
}
