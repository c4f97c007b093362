/*
 * Paints the roulette felt and wheel textures and returns each as the pixel buffer of a
 * StrokeSurface. Polygons, lines and text are placed in metres, and each surface is built with its
 * own pixels-per-metre. The felt takes every cell centre from RouletteRules.Spot and its layout
 * edges from RouletteRules, so the painted grid matches the layout geometry that RouletteRules
 * defines for each bet code. The wheel walks RouletteRules.WheelOrder and places slot i at
 * PocketAngle(i). Each painter builds a fresh surface and shares only the read-only ink arrays, so
 * the two can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace NorvaDor
{
    public static partial class RoulettePainter
    {
        // --- Felt texture geometry ---
        // Table-local: X along the layout, Z across it.
 
        public const float FeltHalfW = 1.50f;                          // half length
        public const float FeltHalfD = 0.62f;                          // half depth
        public const int FeltPPM = 400;                                // the numbers need real resolution
        /// <summary>
        /// These are literals and must be updated by hand if a half size or FeltPPM changes: 2 ×
        /// 1.50 × 400 = 1200 and 2 × 0.62 × 400 = 496.
        /// </summary>
        public const int FeltW = 1200, FeltH = 496;                    // FeltHalfW/FeltHalfD * 2 * FeltPPM

        // --- The wheel texture ---
        public const float WheelR = 0.40f, NumberRingIn = 0.30f, PocketIn = 0.235f;
        /// <summary>
        /// 1024 px at 1280 px per metre spans 0.8 m, which is exactly the wheel's diameter of 2 ×
        /// WheelR.
        /// </summary>
        public const int WheelPPM = 1280, WheelSize = 1024;

        // --- Inks ---
        static readonly byte[] Gold = { 236, 186, 78 }, Cream = { 250, 246, 236};
        static readonly byte[] RedInk = { 128, 18, 16 }, BlackInk = { 14, 12, 12 }, GreenInk = { 28, 120, 64 };
        static readonly byte[] Line = { 230, 214, 170 }, Dim = { 18, 74, 44 };

        // --- The felt: planks, frame, pockets, labels and grid lines ---
        public static byte[] PaintFelt()
        {
            var s = new StrokeSurface(FeltW, FeltH, FeltPPM);
            s.Planks(22f, 92f, 52, 0);
            // Shifts coordinates so the felt's left edge is at 0. The Z map flips the axis, so +Z
            // edges land at the top of the image.
            Func<float, float> px = x => x + FeltHalfW;            // felt-local X -> pixel X
            Func<float, float> pz = z => FeltHalfD - z;            // felt-local Z -> pixel Y
 
            // GOLD FRAME along both long edges.
            float fT = 0.010f;
            s.Line(px(-1.46f), pz(+0.58f), px(+1.46f), pz(+0.58f), fT, Gold);
            s.Line(px(-1.46f), pz(-0.58f), px(+1.46f), pz(-0.58f), fT, Gold);
 
            // Layout edges come from RouletteRules so the painted cells line up with the same
            // geometry Spot uses.
            float layoutX0 = RouletteRules.LayoutX0, numX0 = RouletteRules.NumbersX0, layoutX1 = RouletteRules.LayoutX1;
            float numsZ = 0.48f, numsBtm = RouletteRules.NumbersBottom, layoutBtm = RouletteRules.LayoutBottom;
            // These repeat RouletteRules.CellW (0.115) and RowH (0.18), and numsZ repeats RowsTop
            // (0.48). They must stay equal, or the grid lines will drift away from the cell
            // centres that Spot returns.
            float pocket = 0.115f;
            float rowH = 0.18f;
            // The 36 number cells: an inset patch in its colour, with the number on it
            for (int n = 1; n <= 36; n++)
            {
                // For n = 1, col 0 and row 0 give a centre of (-0.1025, 0.03).
                RouletteRules.Spot(n, out float cx, out float cz);
                byte[] ink = RouletteRules.IsRed(n) ? RedInk : BlackInk;
                      // Insets the coloured patch 12 mm inside the grid lines: a half width of
                      // 0.0455 and a half depth of 0.078.
                      float hw = pocket / 2f - 0.012f, hd = rowH / 2f - 0.012f;
                // The polygon takes flat x,y pairs, here the four corners of the patch.
                s.Polygon(new[] { px(cx - hw), pz(cz + hd), px(cx + hw), pz(cz + hd), px(cx + hw), pz(cz - hd), px(cx - hw), pz(cz - hd) }, ink);
                s.TextLined(n.ToString(CultureInfo.InvariantCulture), px(cx), pz(cz), 0.052f, 0.011f, Cream, 0, 0.0035f);
            }
            RouletteRules.Spot(0, out float zx, out float zz);
            // The zero cell is a green triangle. Its point sits at the outer layout edge (x -0.27)
            // at mid-height, and its base runs along the start of the numbers grid, from z 0.47
            // down to -0.05.
            s.Polygon(new[] {
                px(layoutX0 + 0.01f), pz(zz), px(numX0 - 0.01f), pz(numsZ - 0.01f),
                px(numX0 - 0.01f), pz(numsBtm + 0.01f) }, GreenInk);
            // The label is nudged 12 mm towards the triangle's wide base, where there is more
            // room.
            s.TextLined("0", px(zx + 0.012f), pz(zz), 0.065f, 0.013f, Cream, 0, 0.0035f);
 
            // The column cells (2:1), dozens, and the outside cells.
            for (int col = 0; col < 3; col++)
            {
                // Column bets sit at x 1.28, in the strip past the 12 number columns.
                RouletteRules.Spot(RouletteRules.Column1 + col, out float x, out float z);
                s.Text("2-1", px(x), pz(z), 0.04f, 0.007f, Gold);
                RouletteRules.Spot(RouletteRules.Dozen1 + col, out x, out z);
                s.Text(new[] { "1ST 12", "2ND 12", "3RD 12" }[col], px(x), pz(z), 0.055f, 0.009f, Gold);
            }
            // Red and Black are left out here because they get diamonds below instead of text.
            foreach (int c in new[] { RouletteRules.Low, RouletteRules.Even, RouletteRules.Odd, RouletteRules.High })
            {
                RouletteRules.Spot(c, out float x, out float z);
                s.Text(c == RouletteRules.Low ? "1-18" : c == RouletteRules.Even ? "EVEN" : c == RouletteRules.Odd ? "ODD" : "19-36", px(x), pz(z), 0.05f, 0.009f, Gold);
            }
            foreach (int c in new[] { RouletteRules.Red, RouletteRules.Black })
            {
                RouletteRules.Spot(c, out float x, out float z);
                float d = 0.055f;
                // The offsets are added after mapping, so the diamond is 0.088 m wide on each side
                // of centre and 0.055 m tall on each side.
                s.Polygon(new[] { px(x), pz(z) - d, px(x) + d * 1.6f, pz(z), px(x), pz(z) + d, px(x) - d * 1.6f, pz(z) }, c == RouletteRules.Red ? RedInk : BlackInk);
            }
 
            // GRID LINES: column rules, row rules, the zero cell, the dozens cells
            // and the outside cells.
            for (int col = 0; col <= 13; col++)
                s.Line(px(numX0 + col * pocket), pz(numsZ), px(numX0 + col * pocket), pz(numsBtm), 0.008f, Line);
            // Closes the right edge of the column-bet strip at LayoutX1 (1.34).
            s.Line(px(layoutX1), pz(numsZ), px(layoutX1), pz(numsBtm), 0.008f, Line);
            // Four rules bound the three number rows and run on through the column-bet strip.
            for (int row = 0; row <= 3; row++)
                s.Line(px(numX0), pz(numsBtm + row * rowH), px(layoutX1), pz(numsBtm + row * rowH), 0.008f, Line);
            // These three edges frame the zero cell. The triangle inside it is inset by 10 mm.
            s.Line(px(layoutX0), pz(numsZ), px(numX0), pz(numsZ), 0.008f, Line);            // zero cell's top edge
            s.Line(px(layoutX0), pz(numsBtm), px(numX0), pz(numsBtm), 0.008f, Line);        // zero cell's bottom edge
            s.Line(px(layoutX0), pz(numsZ), px(layoutX0), pz(numsBtm), 0.008f, Line);       // zero cell's outer edge
            // With NumbersBottom at -0.06, the dozens band spans -0.06 to -0.21 and the outside
            // band spans -0.21 to -0.36.
            float dozTop = numsBtm - RouletteRules.DozenH;
            s.Line(px(numX0), pz(dozTop), px(numX0 + 12 * pocket), pz(dozTop), 0.008f, Line);
            s.Line(px(numX0), pz(layoutBtm), px(numX0 + 12 * pocket), pz(layoutBtm), 0.008f, Line);
            // Dozen dividers fall every 4 cells, at 0, 0.46, 0.92 and 1.38 m past numX0.
            for (int d = 0; d <= 3; d++) s.Line(px(numX0 + d * 4 * pocket), pz(numsBtm), px(numX0 + d * 4 * pocket), pz(dozTop), 0.008f, Line);
            // Outside dividers fall every 2 cells, so 7 rules bound the 6 outside cells that Spot
            // places.
            for (int o = 0; o <= 6; o++) s.Line(px(numX0 + o * 2 * pocket), pz(dozTop), px(numX0 + o * 2 * pocket), pz(layoutBtm), 0.008f, Line);
 
            // A wide dark dot where the wheel stands.
            s.Line(px(-0.9f), pz(0f), px(-0.9f), pz(0f), 1.12f, Dim);
            return s.Pixels;
        }
 
        // Angle of wheel slot i: slot 0 at angle 0, each further slot one pocket width on.
        public static float PocketAngle(int i) { return (float)(i * (-2.0 * Math.PI) / RouletteRules.Pockets); }

        // --- The wheel: pocket wedges with their numbers and gold rings ---
        public static byte[] PaintWheel()
        {
            // The wheel is painted onto a square 1024 px surface.
            var s = new StrokeSurface(WheelSize, WheelSize, WheelPPM);
            s.Planks(70, 46, 28, 0);
            float rad = WheelR;
            // The wheel centre maps to (0.4, 0.4), the middle of the texture.
            Func<float, float> px = x => x + rad;                   // wheel-local X -> pixel X
            Func<float, float> pz = z => rad - z;                   // wheel-local Z -> pixel Y

            // 37 pockets, each an outer number wedge and an inner pocket wedge
            double half = 2 * Math.PI / RouletteRules.Pockets / 2;                  // half a pocket's width
            // Slot i carries the number at WheelOrder[i]. PocketAngle steps negatively, so
            // consecutive slots turn in the direction of decreasing angle.
            for (int i = 0; i < RouletteRules.Pockets; i++)
            {
                int n = RouletteRules.WheelOrder[i];
                byte[] ink = n == 0 ? GreenInk : RouletteRules.IsRed(n) ? RedInk : BlackInk;
                // These are darker shades used for the inner pocket wedge, while ink colours the
                // number ring.
                byte[] wedge = n == 0 ? new byte[] { 18, 84, 44 } : RouletteRules.IsRed(n) ? new byte[] { 104, 16, 14 } : new byte[] { 10, 10, 10 };
                // Each pocket spans 2π/37 ≈ 0.170 rad, centred on its slot angle.
                double a0 = PocketAngle(i) - half, a1 = PocketAngle(i) + half;
                var outerWedge = new List<float>();
                // The outer arc is traced forwards and the inner arc backwards, giving one closed
                // 14-vertex outline of the annular sector that does not cross itself.
                for (int k = 0; k <= 6; k++) { double a = a0 + (a1 - a0) * k / 6; outerWedge.Add(px(rad * (float)Math.Cos(a))); outerWedge.Add(pz(rad * (float)Math.Sin(a))); }
                for (int k = 6; k >= 0; k--) { double a = a0 + (a1 - a0) * k / 6; outerWedge.Add(px(NumberRingIn * (float)Math.Cos(a))); outerWedge.Add(pz(NumberRingIn * (float)Math.Sin(a))); }
                s.Polygon(outerWedge.ToArray(), ink);
                var innerWedge = new List<float>();
                // The same sector shape is built between the number ring and the pocket floor
                // radius.
                for (int k = 0; k <= 6; k++) { double a = a0 + (a1 - a0) * k / 6; innerWedge.Add(px(NumberRingIn * (float)Math.Cos(a))); innerWedge.Add(pz(NumberRingIn * (float)Math.Sin(a))); }
                for (int k = 6; k >= 0; k--) { double a = a0 + (a1 - a0) * k / 6; innerWedge.Add(px(PocketIn * (float)Math.Cos(a))); innerWedge.Add(pz(PocketIn * (float)Math.Sin(a))); }
                s.Polygon(innerWedge.ToArray(), wedge);
                // Only each pocket's leading edge a0 is drawn. Since a0 of one slot equals a1 of
                // the previous slot, every boundary gets exactly one gold divider.
                s.Line(px(PocketIn * (float)Math.Cos(a0)), pz(PocketIn * (float)Math.Sin(a0)), px(rad * (float)Math.Cos(a0)), pz(rad * (float)Math.Sin(a0)), 0.004f, Gold);
                // The number sits at radius 0.35, midway across the number ring.
                float mid = (rad + NumberRingIn) / 2f; double am = PocketAngle(i);
                // The text is turned a quarter-turn from its radial angle, so it runs along the
                // ring.
                s.TextTurnedLined(n.ToString(CultureInfo.InvariantCulture), px(mid * (float)Math.Cos(am)), pz(mid * (float)Math.Sin(am)), 0.034f, 0.0075f, Cream, (float)(am + Math.PI / 2), 0.0022f);
            }
            // Three gold circles are drawn: at the rim (pulled 3 mm in to 0.397), at the number
            // ring's inner edge, and at the pocket edge.
            foreach (float r in new[] { rad - 0.003f, NumberRingIn, PocketIn })
                for (int k = 0; k < 120; k++)
                {
                    // Each circle is 120 straight segments of 3° each.
                    double a0 = 2 * Math.PI * k / 120, a1 = 2 * Math.PI * (k + 1) / 120;
                    s.Line(px(r * (float)Math.Cos(a0)), pz(r * (float)Math.Sin(a0)), px(r * (float)Math.Cos(a1)), pz(r * (float)Math.Sin(a1)), 0.006f, Gold);
                }
            return s.Pixels;
        }
    }
}
