/*
 * Paints the roulette table's two textures on StrokeSurface canvases and returns their pixel
 * buffers: the felt with its betting layout and the numbered wheel. The felt asks
 * RouletteRules.Spot for every cell, so the painted grid and the chip stacks come from the same
 * layout constants. It maps table metres to canvas metres by shifting x and flipping z. The wheel
 * walks RouletteRules.WheelOrder slot by slot, placing each number at PocketAngle of its slot, and
 * then draws gold rings over the pockets.
 */
using System;
using System.Globalization;

namespace NorvaDor
{
    /// <summary>The roulette table's pictures, drawn on a StrokeSurface: the felt with the betting layout, and the
    /// numbered wheel.</summary>
    public static partial class RoulettePainter
    {
        public const float FeltHalfW = 1.50f;     // half the felt's width, metres
        public const float FeltHalfD = 0.62f;     // half the felt's depth, metres

        /// <summary>
        /// At 400 px per metre, 1200 px is 3.0 = 2 × FeltHalfW and 496 px is 1.24 = 2 × FeltHalfD.
        /// The sizes and half-extents must change together.
        /// </summary>
        public const int FeltPPM = 400;
        public const int FeltW = 1200, FeltH = 496;

        public const float WheelR = 0.4f;
        public const float NumberRingIn = 0.30f;
        /// <summary>
        /// The radii nest from the rim in: WheelR 0.40, NumberRingIn 0.30, PocketIn 0.235.
        /// </summary>
        public const float PocketIn = 0.235f;
        /// <summary>
        /// 1024 px at 1280 px per metre is 0.8 = 2 × WheelR, so the rim fills the canvas.
        /// </summary>
        public const int WheelPPM = 1280;
        public const int WheelSize = 1024;

        private static readonly byte[] Gold = { 236, 186, 78 };
        private static readonly byte[] Cream = { 250, 246, 236 };
        private static readonly byte[] RedInk = { 128, 18, 16 };
        private static readonly byte[] BlackInk = { 14, 12, 12 };
        private static readonly byte[] GreenInk = { 28, 120, 64 };
        private static readonly byte[] Line = { 230, 214, 170 };
        private static readonly byte[] Dim = { 18, 74, 44 };

        /// <summary>The felt: gold rails along the long edges and the betting layout - the 0 at the west, the 1-36
        /// grid in red or black cells, the "2-1" column bets, the dozens and the six outside bets below.</summary>
        public static byte[] PaintFelt()
        {
            StrokeSurface c = new StrokeSurface(FeltW, FeltH, FeltPPM);
            c.Planks(22f, 92f, 52f, 0);

            // Canvas coordinates are measured from the west and north edges. Example: x = −0.28
            // maps to 1.22 and RowsTop 0.48 maps to 0.14, so higher rows are drawn nearer the top.
            Func<float, float> X = (x) => x + FeltHalfW;
            Func<float, float> Z = (z) => FeltHalfD - z;
            // The two rails run 0.04 inside the felt's ends and long edges.
            c.Line(X(-1.46f), Z(0.58f), X(1.46f), Z(0.58f), 0.010f, Gold);
            c.Line(X(-1.46f), Z(-0.58f), X(1.46f), Z(-0.58f), 0.010f, Gold);

            float x0 = RouletteRules.LayoutX0;
            float x1 = RouletteRules.LayoutX1;
            float nx0 = RouletteRules.NumbersX0;
            float zr = RouletteRules.RowsTop;
            float zb = RouletteRules.NumbersBottom;
            float zl = RouletteRules.LayoutBottom;
            const float cell = RouletteRules.CellW;
            const float rowH = RouletteRules.RowH;

            // Numbers 1-36: red/black cells by the wheel's own rule, the numeral in cream over its shade,
            // each cell placed at its bet's spot.
            for (int n = 1; n <= 36; n++)
            {
                RouletteRules.Spot(n, out float nx, out float nz);
                bool red = RouletteRules.IsRed(n);
                byte[] shade = red ? RedInk : BlackInk;
                // Each cell is inset 12 mm from its ruled lines. half = 0.0575 − 0.012 = 0.0455
                // and v = 0.09 − 0.012 = 0.078.
                float half = cell / 2f - 0.012f, v = rowH / 2f - 0.012f;
                c.Polygon(new[] { X(nx - half), Z(nz + v), X(nx + half), Z(nz + v), X(nx + half), Z(nz - v), X(nx - half), Z(nz - v) }, shade);
                c.TextLined(n.ToString(CultureInfo.InvariantCulture), X(nx), Z(nz), 0.052f, 0.011f, Cream, 0, 0.0035f);
            }

            // 0: a green wedge pointing west across the three rows.
            RouletteRules.Spot(0, out float nx0p, out float nz0p);
            // The tip is 1 cm inside the west edge at the zero spot's height. The base runs along
            // the numbers' west edge, 1 cm in from the top and bottom rows.
            c.Polygon(new float[] { X(x0 + 0.01f), Z(nz0p), X(nx0 - 0.01f), Z(zr - 0.01f), X(nx0 - 0.01f), Z(zb + 0.01f) }, GreenInk);
            // The numeral is shifted 0.012 east of the spot, toward the wedge's wide end.
            c.TextLined("0", X(nx0p + 0.012f), Z(nz0p), 0.065f, 0.013f, Cream, 0, 0.0035f);

            // Column labels on the 2-to-1 bets, and the dozen labels under the numbers.
            for (int k = 0; k < 3; k++)
            {
                // Both labels use Spot, so they land exactly where the column and dozen chips
                // stack.
                RouletteRules.Spot(RouletteRules.Column1 + k, out float ccx, out float ccz);
                c.Text("2-1", X(ccx), Z(ccz), 0.040f, 0.007f, Gold, 0);
                RouletteRules.Spot(RouletteRules.Dozen1 + k, out float dcx, out float dcz);
                c.Text(new[] { "1ST 12", "2ND 12", "3RD 12" }[k], X(dcx), Z(dcz), 0.055f, 0.009f, Gold, 0);
            }

            // Outside bets.
            foreach (int code in new[] { RouletteRules.Low, RouletteRules.Even, RouletteRules.Odd, RouletteRules.High })
            {
                RouletteRules.Spot(code, out float ox, out float oz);
                string label = code == RouletteRules.Low ? "1-18" : code == RouletteRules.Even ? "EVEN" : code == RouletteRules.Odd ? "ODD" : "19-36";
                c.Text(label, X(ox), Z(oz), 0.050f, 0.009f, Gold, 0);
            }

            // Red / black chance cells: a diamond per cell, like the real layout's lozenges.
            foreach (int code in new[] { RouletteRules.Red, RouletteRules.Black })
            {
                RouletteRules.Spot(code, out float cx, out float cc);
                float dx = 0.055f;
                // The offsets are added after mapping, which works because the mappings only shift
                // and flip. The diamond is 0.176 wide and 0.11 tall, inside a 0.23 by 0.15 cell.
                c.Polygon(new[] { X(cx), Z(cc) - dx, X(cx) + dx * 1.6f, Z(cc), X(cx), Z(cc) + dx, X(cx) - dx * 1.6f, Z(cc) }, code == RouletteRules.Red ? RedInk : BlackInk);
            }

            // Ruled lines: the 12x3 number grid, the zero box, the dozen strip and the outside-bet strip.
            for (int r = 0; r <= 3; r++) // row boundaries, z
                c.Line(X(nx0), Z(zb + r * rowH), X(x1), Z(zb + r * rowH), 0.008f, Line);
            // These three lines box the zero strip on its top, bottom and west sides.
            c.Line(X(x0), Z(zr), X(nx0), Z(zr), 0.008f, Line);
            c.Line(X(x0), Z(zb), X(nx0), Z(zb), 0.008f, Line);
            c.Line(X(x0), Z(zr), X(x0), Z(zb), 0.008f, Line);
            // v = 12 falls on the edge between the numbers and the 2-1 bets.
            for (int v = 0; v <= 13; v++) // cell boundaries along the band
                c.Line(X(nx0 + v * cell), Z(zr), X(nx0 + v * cell), Z(zb), 0.008f, Line);
            // Closes the east edge of the layout at x1 = 1.34.
            c.Line(X(x1), Z(zr), X(x1), Z(zb), 0.008f, Line);
            // zs = −0.06 − 0.15 = −0.21, the line between the dozen and outside strips.
            float zs = zb - RouletteRules.DozenH;
            // Both strips span only the twelve number columns, with nothing beneath the 2-1 bets.
            c.Line(X(nx0), Z(zs), X(nx0 + 12 * cell), Z(zs), 0.008f, Line);
            c.Line(X(nx0), Z(zl), X(nx0 + 12 * cell), Z(zl), 0.008f, Line);
            // Dozen edges fall every four cells, at x −0.16, 0.30, 0.76 and 1.22.
            for (int s = 0; s <= 3; s++) // dozen boundaries
                c.Line(X(nx0 + s * 4 * cell), Z(zb), X(nx0 + s * 4 * cell), Z(zs), 0.008f, Line);
            // Seven lines, one every two cells, make the six outside cells.
            for (int h = 0; h <= 6; h++) // outside-bet boundaries
                c.Line(X(nx0 + h * 2 * cell), Z(zs), X(nx0 + h * 2 * cell), Z(zl), 0.008f, Line);

            // A dim round patch west of the layout.
            c.Line(X(-0.90f), Z(0f), X(-0.90f), Z(0f), 1.12f, Dim);

            // The caller receives only the surface's pixel buffer.
            return c.Pixels;
        }

        /// <summary>Angle of the wheel pocket at slot i, one pocket's width per slot from slot 0.</summary>
        public static float PocketAngle(int i) { return (float)(-2 * Math.PI * i / RouletteRules.Pockets); }

        /// <summary>The wheel: concentric pockets with their numbers on the same turned scale the device uses.
        /// Zero is green, red numbers are red, the rest black, and rings divide the number band from the ball track.</summary>
        public static byte[] PaintWheel()
        {
            // The canvas is square, with the wheel centre mapped to its middle.
            StrokeSurface c = new StrokeSurface(WheelSize, WheelSize, WheelPPM);
            c.Planks(70f, 46f, 28f, 0);
            float R = WheelR;
            // The wheel centre (0, 0) maps to (0.4, 0.4), and z is flipped as on the felt.
            Func<float, float> X = (x) => x + R;
            Func<float, float> Z = (z) => R - z;
            // One pocket is 2π / 37 ≈ 0.1698 rad, the same step PocketAngle takes.
            double pocket = 2 * Math.PI / 37.0;

            for (int i = 0; i < 37; i++)
            {
                // Slot 0, at angle 0, holds the zero. Slot 1 holds 32, about 0.17 rad round in the
                // negative direction.
                int n = RouletteRules.WheelOrder[i];
                // c2 fills the outer band and ink fills the inner band. Each is chosen by the same
                // zero, red or black test.
                byte[] c2 = n == 0 ? GreenInk : (RouletteRules.IsRed(n) ? RedInk : BlackInk);
                byte[] ink = n == 0 ? new byte[] { 18, 84, 44 } : (RouletteRules.IsRed(n) ? new byte[] { 104, 16, 14 } : new byte[] { 10, 10, 10 });
                // The edges lie half a pocket either side of the slot's angle. Because PocketAngle
                // steps negative, slot i's a0 equals slot i + 1's a1, so the sectors tile the
                // circle.
                double a0 = PocketAngle(i) - pocket / 2, a1 = PocketAngle(i) + pocket / 2;

                // Pocket band: arc from the ball track in to the number ring.
                System.Collections.Generic.List<float> band = new System.Collections.Generic.List<float>();
                // Six steps give seven points along each arc.
                const int steps = 6;
                for (int s = 0; s <= steps; s++)
                {
                    double a = a0 + (a1 - a0) * s / steps;
                    band.Add(X(R * (float)Math.Cos(a))); band.Add(Z(R * (float)Math.Sin(a)));
                }
                // The inner arc is walked backwards, so the 14 vertices trace the sector's outline
                // without crossing.
                for (int s = steps; s >= 0; s--)
                {
                    double a = a0 + (a1 - a0) * s / steps;
                    band.Add(X(NumberRingIn * (float)Math.Cos(a))); band.Add(Z(NumberRingIn * (float)Math.Sin(a)));
                }
                c.Polygon(band.ToArray(), c2);

                // Number band: from the number ring in to the pocket floor.
                System.Collections.Generic.List<float> nums = new System.Collections.Generic.List<float>();
                // The same sector shape, between radii 0.30 and 0.235.
                for (int s = 0; s <= steps; s++)
                {
                    double a = a0 + (a1 - a0) * s / steps;
                    nums.Add(X(NumberRingIn * (float)Math.Cos(a))); nums.Add(Z(NumberRingIn * (float)Math.Sin(a)));
                }
                for (int s = steps; s >= 0; s--)
                {
                    double a = a0 + (a1 - a0) * s / steps;
                    nums.Add(X(PocketIn * (float)Math.Cos(a))); nums.Add(Z(PocketIn * (float)Math.Sin(a)));
                }
                c.Polygon(nums.ToArray(), ink);

                // Pocket divider, then the number along the pocket, turned to face outward.
                c.Line(X(PocketIn * (float)Math.Cos(a0)), Z(PocketIn * (float)Math.Sin(a0)), X(R * (float)Math.Cos(a0)), Z(R * (float)Math.Sin(a0)), 0.004f, Gold);
                // rr = (0.40 + 0.30) / 2 = 0.35, which centres the numeral across the outer band.
                float rr = (R + NumberRingIn) / 2f;
                double mid = PocketAngle(i);
                // mid + π/2 is the tangent direction, so the digits run along the rim.
                c.TextTurnedLined(n.ToString(CultureInfo.InvariantCulture), X(rr * (float)Math.Cos(mid)), Z(rr * (float)Math.Sin(mid)), 0.034f, 0.0075f, Cream, (float)(mid + Math.PI / 2.0), 0.0022f);
            }

            // Gold rings: the outer rim, the number ring and the inner pocket edge.
            foreach (float rr in new[] { R - 0.003f, NumberRingIn, PocketIn })
            {
                // Each ring is 120 straight chords of 3° each. The rim ring at R − 0.003 is pulled
                // in by half its 0.006 stroke.
                for (int s = 0; s < 120; s++)
                {
                    double a1 = 2 * Math.PI * s / 120, a2 = 2 * Math.PI * (s + 1) / 120;
                    c.Line(X(rr * (float)Math.Cos(a1)), Z(rr * (float)Math.Sin(a1)), X(rr * (float)Math.Cos(a2)), Z(rr * (float)Math.Sin(a2)), 0.006f, Gold);
                }
            }
            // The rings are drawn last, so they lie over the pocket colours.
            return c.Pixels;
        }
    }
}
