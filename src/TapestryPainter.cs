using System;

namespace NorvaDor
{
    // The tapestry sign's cloth. It shows a night sky with northern lights and a moon over
    // mountains and the sea. A serpent coils through the water next to a ship, and a wolf stands on
    // a cliff. A woven border frames the whole cloth. Paint returns the pixels, four bytes each.
    public static class TapestryPainter
    {
        // Metres, painted at PixelsPerMetre.
        public const float W = 5.4f, H = 2.4f;
        /// <summary>
        /// At this density the cloth is 1620 by 720 pixels.
        /// </summary>
        public const int PixelsPerMetre = 300;
        public const int Width = (int)(W * PixelsPerMetre), Height = (int)(H * PixelsPerMetre);
        const float Edge = 0.11f;

        static readonly byte[] Night = { 18, 23, 40 }, Deep = { 20, 34, 62 };
        static readonly byte[] Rust = { 150, 46, 34 };
        // The border's ground colour.
        static readonly byte[] Band = { 104, 30, 26 };
        static readonly byte[] Ochre = { 222, 168, 62 };
        static readonly byte[] Dark = { 10, 11, 18 };
        static readonly byte[] Water = { 84, 126, 168 }, Navy = { 46, 72, 128 };
        static readonly byte[] Snow = { 226, 222, 208 }, Stone = { 62, 72, 94 };
        const float SeaY = 1.90f;
        static readonly byte[] Cliff = { 44, 50, 68 };
        static readonly byte[] Fur = { 158, 164, 178 }, FurDark = { 104, 110, 126 };
        static readonly byte[] Scale = { 36, 122, 98 }, ScaleDark = { 22, 82, 70 };
        // The northern lights.
        static readonly byte[] Light = { 96, 200, 160 }, LightDim = { 34, 86, 84 };
        static readonly byte[] Moon = { 232, 226, 200 }, MoonShade = { 196, 188, 160 };

        public static byte[] Paint()
        {
            StrokeSurface s = new StrokeSurface(Width, Height, PixelsPerMetre);
            // Each step paints over the ones before it. Sky effects come first and the border
            // comes last, so the frame sits above every picture element.
            s.Planks(Night[0], Night[1], Night[2], 0);
            Weave(s);
            Stars(s);
            NorthernLights(s);
            MoonDisc(s, 1.02f, 0.66f, 0.27f);
            Mountains(s);
            Sea(s);
            Serpent(s);
            // The ship is drawn after the serpent so that it overlaps the coils, and before the
            // wolf and border.
            MuralPainter.Ship(s, 1.72f, 1.93f, 0.56f);
            CliffAndWolf(s);
            Borders(s);
            return s.Pixels;
        }

        // A diagonal weave over the background: every fourth diagonal in either direction is a
        // little brighter.
        static void Weave(StrokeSurface s)
        {
            // This runs before anything else is painted, so the brighter diagonals stay visible
            // only where the plain background still shows.
            for (int y = 0; y < s.Height; y++)
                for (int x = 0; x < s.Width; x++)
                    if ((x + y) % 4 == 0 || (x - y) % 4 == 0)
                    {
                        int o = (y * s.Width + x) * 4;
                        // Math.Min caps each channel at 255, so a bright base cannot wrap round to
                        // dark.
                        for (int c = 0; c < 3; c++) s.Pixels[o + c] = (byte)Math.Min(255, s.Pixels[o + c] + 5);
                    }
        }

        // Ninety stars from a fixed seed, so the sky is the same each time.
        static void Stars(StrokeSurface s)
        {
            // A fixed seed of 21 gives the same star positions on every paint.
            Random rng = new Random(21);
            for (int i = 0; i < 90; i++)
            {
                // Stars stay 0.16 in from the sides. Vertically they fall between 0.16 and 1.21,
                // so they stay above the sea at 1.90.
                float x = 0.16f + (float)rng.NextDouble() * (W - 0.32f), y = 0.16f + (float)rng.NextDouble() * 1.05f;
                // Every sixth star is larger, and every ninth is Snow rather than Ochre.
                s.Line(x, y, x, y, i % 6 == 0 ? 0.016f : 0.01f, i % 9 == 0 ? Snow : Ochre);
            }
        }

        // Three wavy ribbons of light across the sky. Every other step hangs a dim curtain
        // below the ribbon.
        static void NorthernLights(StrokeSurface s)
        {
            for (int c = 0; c < 3; c++)
            {
                float y0 = 0.34f + c * 0.17f, h0 = 1.55f + c * 0.25f;
                // The loop variable y is the horizontal position here. For ribbon 0 it runs from
                // 1.55 to 5.14 in 0.03 steps. Each later ribbon starts 0.25 further right and ends
                // 0.3 sooner.
                for (float x = 5.14f - c * 0.3f, y = h0; y < x; y += 0.03f)
                {
                    float mid = y0 + 0.06f * (float)Math.Sin(y * 3.1f + c * 1.3f) + 0.025f * (float)Math.Sin(y * 9.7f + c);
                    float len = 0.16f + 0.08f * (float)Math.Sin(y * 6.3f + c * 2.1f);
                    // The step index, offset by the ribbon number, picks every other step for a
                    // curtain. Neighbouring ribbons therefore alternate.
                    if (((int)(y / 0.03f) + c) % 2 == 0) s.Line(y, mid, y, mid + len, 0.008f, LightDim);
                    // This is the ribbon's height at the next step, so consecutive segments join
                    // end to end.
                    float mid2 = y0 + 0.06f * (float)Math.Sin((y + 0.03f) * 3.1f + c * 1.3f) + 0.025f * (float)Math.Sin((y + 0.03f) * 9.7f + c);
                    s.Line(y, mid, y + 0.03f, mid2, 0.014f, Light);
                }
            }
        }

        // The moon, with a shaded rim and three craters.
        static void MoonDisc(StrokeSurface s, float x, float y, float r)
        {
            // The shade disc is 0.03 wider than the moon, which leaves a 0.015 rim round the
            // bright face.
            s.Line(x, y, x, y, 2f * r + 0.03f, MoonShade);
            s.Line(x, y, x, y, 2f * r, Moon);
            s.Line(x - 0.09f, y - 0.07f, x - 0.09f, y - 0.07f, 0.10f, MoonShade);
            s.Line(x + 0.08f, y + 0.05f, x + 0.08f, y + 0.05f, 0.13f, MoonShade);
            s.Line(x - 0.02f, y + 0.13f, x - 0.02f, y + 0.13f, 0.06f, MoonShade);
        }

        // Three peaks standing on the sea line. Each has a snow cap and dark outlines on both sides.
        static void Mountains(StrokeSurface s)
        {
            // The peaks are painted in this order, so the third (4.2) overlaps the two drawn
            // before it.
            foreach (float[] m in new[] { new[] { 3.55f, 1.18f, 0.62f }, new[] { 4.85f, 1.10f, 0.70f }, new[] { 4.2f, 0.92f, 0.78f } })
            {
                float cx = m[0], py = m[1], e = m[2];
                s.Polygon(new[] { cx - e, SeaY, cx, py, cx + e, SeaY }, Stone);
                // The snow covers the top third of every peak, with a jagged lower edge.
                const float snow = 0.34f;
                // y grows downward. For the first peak, lo = 1.18 + 0.72 * 0.34 ≈ 1.425, and the
                // snow half-width is 0.62 * 0.34 ≈ 0.211.
                float lo = py + (SeaY - py) * snow;
                float se = e * snow;
                s.Polygon(new[] { cx - se, lo, cx, py, cx + se, lo,
                    cx + se * 0.45f, lo - 0.06f, cx,     lo + 0.035f,
                    cx - se * 0.5f, lo - 0.055f },
                    Snow);
                // The outlines are drawn after the snow so they stay visible over the cap.
                s.Line(cx - e, SeaY, cx, py, 0.012f, Dark); s.Line(cx, py, cx + e, SeaY, 0.012f, Dark);
            }
        }

        static void Sea(StrokeSurface s)
        {
            // The sea runs from the sea line to the bottom edge and covers the mountain bases.
            s.Polygon(new[] { 0f, SeaY, W, SeaY, W, H, 0f, H }, Deep);
            // Four rows of ripples in two alternating tones.
            float[] ripples = { 1.92f, 2.01f, 2.10f, 2.19f };
            for (int i = 0; i < ripples.Length; i++)
                for (float x = 0.9f; x < 5.29f; x += 0.03f)
                {
                    // Each row's wave is shifted by i*Edge so the four rows do not crest in step.
                    float y0 = ripples[i] + 0.018f * (float)Math.Sin((x + i * Edge) * 21f);
                    float y1 = ripples[i] + 0.018f * (float)Math.Sin((x + 0.03f + i * Edge) * 21f);
                    s.Line(x, y0, x + 0.03f, y1, 0.014f, i % 2 == 0 ? Water : Navy);
                }
        }

        static void Serpent(StrokeSurface s)
        {
            // Three coils arching out of the sea, each with a row of ochre spots.
            foreach (float[] coil in new[] { new[] { 3.02f, 0.44f, 0.17f }, new[] { 3.92f, 0.35f, 0.14f }, new[] { 4.62f, 0.25f, Edge } })
            {
                float cx = coil[0], rad = coil[1], thick = coil[2];
                for (int ring = 0; ring < 2; ring++)
                    for (int i = 0; i < 26; i++)
                    {
                        // Angles from π to 2π give negative sines. With y growing downward, each
                        // coil is a half ring arching above the sea line.
                        double t = Math.PI + Math.PI * i / 26, u = Math.PI + Math.PI * (i + 1) / 26;
                        float x0 = cx + rad * (float)Math.Cos(t), y0 = SeaY + rad * (float)Math.Sin(t);
                        float x1 = cx + rad * (float)Math.Cos(u), y1 = SeaY + rad * (float)Math.Sin(u);
                        // The dark ring is drawn first and 0.03 wider, leaving a 0.015 outline on
                        // each side of the light ring.
                        s.Line(x0, y0, x1, y1, ring == 0 ? thick + 0.03f : thick, ring == 0 ? ScaleDark : Scale);
                    }
                // k runs from 1 to 7, so no spot lands where the coil meets the water.
                for (int k = 1; k < 8; k++)
                {
                    double a = Math.PI + Math.PI * k / 8;
                    float x0 = cx + (rad + thick * 0.18f) * (float)Math.Cos(a), y0 = SeaY + (rad + thick * 0.18f) * (float)Math.Sin(a);
                    s.Line(x0, y0, x0, y0, thick * 0.34f, Ochre);
                }
            }
            // The tail, tapering up out of the water.
            s.Line(5.00f, SeaY, 5.06f, 1.74f, 0.07f, Scale);
            s.Line(5.06f, 1.74f, 5.15f, 1.66f, 0.045f, Scale);
            // The neck, rising and tapering towards the head, with ochre spots.
            float[] neck = { 2.42f, SeaY, 2.44f, 1.58f, 2.38f, 1.30f, 2.26f, 1.10f, 2.12f, 1.02f };
            for (int ring = 0; ring < 2; ring++)
                for (int i = 0; i + 3 < neck.Length; i += 2)
                    s.Line(neck[i], neck[i + 1], neck[i + 2], neck[i + 3], (ring == 0 ? 0.20f : 0.17f) - i * 0.006f,
                        ring == 0 ? ScaleDark : Scale);
            // Starting at 2 skips the base point, so no spot sits on the sea line.
            for (int i = 2; i + 1 < neck.Length; i += 2)
                s.Line(neck[i] + 0.05f, neck[i + 1] - 0.02f, neck[i] + 0.05f, neck[i + 1] - 0.02f, 0.05f, Ochre);

            // Head: upper and lower jaw, a forked tongue, the eye, a horn and teeth.
            float hx = 2.1f, hy = 1.02f;
            // y grows downward, so this jaw, with its points above hy, is the upper one.
            s.Polygon(new[] { hx + 0.1f, hy - Edge, hx - 0.14f, hy - 0.12f, hx - 0.40f, hy - 0.03f,
                hx - 0.16f, hy + 0.0f, hx + 0.06f, hy + 0.05f }, Scale);
            s.Polygon(new[] { hx + 0.08f, hy + 0.04f, hx - 0.14f, hy + 0.05f, hx - 0.34f, hy + 0.17f,
                hx - 0.10f, hy + 0.16f, hx + 0.08f, hy + 0.12f }, ScaleDark);
            s.Line(hx - 0.14f, hy + 0.03f, hx - 0.33f, hy + 0.07f, 0.016f, Rust);
            s.Line(hx - 0.33f, hy + 0.07f, hx - 0.39f, hy + 0.04f, 0.012f, Rust);
            s.Line(hx - 0.33f, hy + 0.07f, hx - 0.39f, hy + 0.11f, 0.012f, Rust);
            s.Line(hx - 0.06f, hy - 0.06f, hx - 0.06f, hy - 0.06f, 0.045f, Ochre);
            // The pupil sits 0.005 left of the iris centre.
            s.Line(hx - 0.065f, hy - 0.06f, hx - 0.065f, hy - 0.06f, 0.018f, Dark);
            s.Line(hx + 0.06f, hy - 0.12f, hx + 0.20f, hy - 0.24f, 0.022f, Ochre);
            foreach (float bx in new[] { -0.30f, -0.24f, -0.18f }) s.Line(hx + bx, hy - 0.005f, hx + bx + 0.01f, hy + 0.035f, 0.012f, Snow);
        }

        static void CliffAndWolf(StrokeSurface s)
        {
            // The cliff on the left, with snow along its top edge.
            s.Polygon(new[] { 0f, H, 0f, 1.50f, 0.42f, 1.46f, 0.86f, 1.52f, 1.06f, 1.72f,
                1.14f, 1.96f, 1.26f, H }, Cliff);
            s.Line(0.05f, 1.49f, 0.42f, 1.46f, 0.016f, Snow);
            s.Line(0.42f, 1.46f, 0.86f, 1.52f, 0.016f, Snow);
            s.Line(0.86f, 1.52f, 1.06f, 1.72f, 0.01f, Stone);

            // The wolf stands on the cliff with its head raised. Points are given relative to its feet.
            float x = 0.56f, gy = 1.47f;
            Func<float, float> wx = dx => x + dx, wy = dy => gy + dy;
            // Tail.
            s.Line(wx(-0.27f), wy(-0.30f), wx(-0.42f), wy(-0.20f), 0.11f, FurDark);
            s.Line(wx(-0.42f), wy(-0.20f), wx(-0.48f), wy(-0.07f), 0.085f, FurDark);
            // Hind legs.
            s.Line(wx(-0.22f), wy(-0.24f), wx(-0.28f), wy(-0.11f), 0.07f, FurDark);
            s.Line(wx(-0.28f), wy(-0.11f), wx(-0.23f), wy(-0.01f), 0.05f, FurDark);
            s.Line(wx(-0.14f), wy(-0.22f), wx(-0.19f), wy(-0.10f), 0.065f, Fur);
            s.Line(wx(-0.19f), wy(-0.10f), wx(-0.14f), wy(-0.01f), 0.048f, Fur);
            // Body.
            s.Line(wx(-0.20f), wy(-0.29f), wx(0.10f), wy(-0.31f), 0.2f, Fur);
            // Front legs.
            s.Line(wx(0.08f), wy(-0.24f), wx(0.07f), wy(-0.01f), 0.05f, FurDark);
            s.Line(wx(0.15f), wy(-0.26f), wx(0.16f), wy(-0.01f), 0.052f, Fur);
            // Neck, head and snout.
            s.Line(wx(0.06f), wy(-0.33f), wx(0.17f), wy(-0.47f), 0.2f, Fur);
            s.Line(wx(0.17f), wy(-0.47f), wx(0.23f), wy(-0.58f), 0.15f, Fur);
            s.Line(wx(0.24f), wy(-0.60f), wx(0.31f), wy(-0.74f), 0.075f, Fur);
            // Nose and mouth.
            s.Line(wx(0.315f), wy(-0.755f), wx(0.315f), wy(-0.755f), 0.034f, Dark);
            s.Line(wx(0.26f), wy(-0.615f), wx(0.325f), wy(-0.70f), 0.012f, Dark);
            // Ears.
            s.Polygon(new[] { wx(0.14f), wy(-0.56f), wx(0.06f), wy(-0.66f), wx(0.19f), wy(-0.62f) }, FurDark);
            s.Polygon(new[] { wx(0.09f), wy(-0.50f), wx(0.00f), wy(-0.58f), wx(0.13f), wy(-0.57f) }, Fur);
            // Eye.
            s.Line(wx(0.225f), wy(-0.60f), wx(0.225f), wy(-0.60f), 0.02f, Ochre);
        }

        // A border band round the edges, with an inner dark line, an ochre zigzag along each side
        // and an ochre dot in each corner.
        static void Borders(StrokeSurface s)
        {
            // These are the top, bottom, left and right bands, each Edge (0.11) wide.
            s.Polygon(new[] { 0f, 0f, W, 0f, W, Edge, 0f, Edge }, Band);
            s.Polygon(new[] { 0f, H - Edge, W, H - Edge, W, H, 0f, H }, Band);
            s.Polygon(new[] { 0f, 0f, Edge, 0f, Edge, H, 0f, H }, Band);
            s.Polygon(new[] { W - Edge, 0f, W, 0f, W, H, W - Edge, H }, Band);
            s.Line(Edge, Edge, W - Edge, Edge, 0.012f, Dark);
            s.Line(Edge, H - Edge, W - Edge, H - Edge, 0.012f, Dark);
            s.Line(Edge, Edge, Edge, H - Edge, 0.012f, Dark);
            s.Line(W - Edge, Edge, W - Edge, H - Edge, 0.012f, Dark);
            // The zigzags run along the middle of each band, 0.055 in, with a period of 0.12 and a
            // height of ±0.028.
            foreach (float ya in new[] { 0.055f, H - 0.055f })
                for (float x = Edge; x < W - Edge - 0.01f; x += 0.12f) { s.Line(x, ya + 0.028f, x + 0.06f, ya - 0.028f, 0.012f, Ochre); s.Line(x + 0.06f, ya - 0.028f, x + 0.12f, ya + 0.028f, 0.012f, Ochre); }
            foreach (float xa in new[] { 0.055f, W - 0.055f })
                for (float y = Edge; y < H - Edge - 0.01f; y += 0.12f) { s.Line(xa + 0.028f, y, xa - 0.028f, y + 0.06f, 0.012f, Ochre); s.Line(xa - 0.028f, y + 0.06f, xa + 0.028f, y + 0.12f, 0.012f, Ochre); }
            // The corner dots go on last so they cover where the side zigzags meet.
            foreach (float xa in new[] { 0.055f, W - 0.055f })
                foreach (float ya in new[] { 0.055f, H - 0.055f })
                    s.Line(xa, ya, xa, ya, 0.06f, Ochre);
        }
    }
}
