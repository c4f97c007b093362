using System;
using System.Collections.Generic;
using System.Globalization;

namespace NorvaDor
{
    /// <summary>
    /// Pure layout for the leaderboard and cashier boards. No Unity
    /// references here so it can be unit-tested.
    /// </summary>
    public static class BoardPainter
    {
        // Physical face, metres.
        public const float FaceW = 1.9f;
        public const float FaceH = 1.3f;

        public const int PixelsPerMetre = 400;
        /// <summary>
        /// 1.9 m at 400 px per metre is 760 px; the +0.5 rounds to nearest rather than truncating a
        /// value like 759.999.
        /// </summary>
        public const int Width  = (int)(FaceW * 400 + 0.5f);   // 760
        public const int Height = (int)(FaceH * 400 + 0.5f);   // 520

        // Longest name a row shows.
        public const int MaxNameChars = 12;

        /// <summary>
        /// RGB triples; every colour passed to the surface is three bytes.
        /// </summary>
        private static readonly byte[] Gold = { 236, 186, 78 };
        private static readonly byte[] Pale = { 232, 220, 190 };
        private static readonly byte[] Dim  = { 150, 112, 60 };

        // Metres down from the top edge of the face.
        private const float RowH = 0.082f;
        private const float RowStroke = 0.013f;
        private const float RankX = 0.12f;
        private const float NameX = 0.27f;
        private const float AmountRight = 1.79f;
        private const float FirstRowY = 0.46f;
        private const float RowStep = 0.165f;

        /// <summary>
        /// Paints the five-row leaderboard. Rows without a roller get only
        /// their rank and a faint rule.
        /// Text alignment: -1 left, 0 centre, 1 right.
        /// </summary>
        public static byte[] Paint(IList<HighRoller> rollers)
        {
            var s = new StrokeSurface(Width, Height, PixelsPerMetre);
            s.Planks(58f, 38f, 24f, 104);
            // The title is centred on the face at one row step down, so it sits above the first
            // row at 0.46.
            s.Text("HIGH ROLLERS", FaceW / 2f, RowStep, 0.125f, 0.019f, Gold, 0);
            // Top rule, and a rule under the title with a small diamond at
            // each end.
            s.Line(0.1f, 0.045f, 1.8f, 0.045f, 0.008f, Dim);
            s.Line(0.16f, 0.305f, 1.74f, 0.305f, 0.01f, Gold);
            // A diamond is drawn at each end of the title rule: the left one at 0.11 and the right
            // one on the amount column's right edge.
            foreach (float ax in new[] { 0.11f, AmountRight })
            {
                s.Line(ax - 0.03f, 0.305f, ax, 0.275f, 0.008f, Gold);
                s.Line(ax, 0.275f, ax + 0.03f, 0.305f, 0.008f, Gold);
                s.Line(ax + 0.03f, 0.305f, ax, 0.335f, 0.008f, Gold);
                s.Line(ax, 0.335f, ax - 0.03f, 0.305f, 0.008f, Gold);
            }
            // Always five rows; a shorter or null list leaves the remaining rows as empty rank
            // plus rule.
            for (int i = 0; i < 5; i++)
            {
                // Row i sits at 0.46 + i × 0.165, so row 5 lands at 1.12, above the bottom rule at
                // 1.255.
                float y = FirstRowY + i * RowStep;
                bool filled = rollers != null && i < rollers.Count;
                // The top roller is painted gold, the others pale; empty rows are dim.
                byte[] col = !filled ? Dim : i == 0 ? Gold : Pale;
                s.Text((i + 1).ToString(CultureInfo.InvariantCulture),
                       RankX, y, RowH, RowStroke, i == 0 ? Gold : Dim, 0);
                if (!filled)
                {
                    s.Line(NameX, y, AmountRight, y, 0.004f, new byte[] { 78, 58, 36 });
                    continue;
                }
                s.Text(BoardName(rollers[i].Name), NameX, y, RowH, RowStroke,
                       col, -1);
                s.Text(Amount(rollers[i].Coins), AmountRight, y, RowH, RowStroke,
                       col, 1);
            }
            s.Line(0.1f, 1.255f, 1.8f, 1.255f, 0.008f, Dim);
            return s.Pixels;
        }

        // The cashier's sign: a small plank with one word on it.
        public const float CashierFaceW = 1.8f;
        public const float CashierFaceH = 0.42f;
        /// <summary>
        /// The sign is painted at 300 px per metre, not 400: 1.8 m gives 540 px and 0.42 m gives
        /// 126 px.
        /// </summary>
        public const int CashierW = (int)(CashierFaceW * 300 + 0.5f);   // 540
        public const int CashierH = (int)(CashierFaceH * 300 + 0.5f);   // 126

        public static byte[] PaintCashier()
        {
            var s = new StrokeSurface(CashierW, CashierH, 300f);
            s.Planks(58f, 38f, 24f, 63);
            s.Text("CASHIER", CashierFaceW / 2f, 0.215f,
                   0.2f, 0.030f, Gold, 0);
            // A round stud with a small shadow stroke at each side.
            foreach (float x in new[] { 0.17f, 1.63f })
            {
                float y = 0.21f;
                // A zero-length line with a wide stroke paints a filled disc; the dim disc is
                // drawn first so the narrower gold one leaves a rim.
                s.Line(x, y, x, y, 0.20f, Dim);
                s.Line(x, y, x, y, 0.17f, Gold);
                s.Line(x - 0.02f, y - 0.04f, x + 0.03f, y + 0.05f, 0.016f, Dim);
            }
            // Rules along the top and bottom.
            s.Line(0.32f, 0.04f, 1.48f, 0.04f, 0.008f, Dim);
            s.Line(0.32f, 0.38f, 1.48f, 0.38f, 0.008f, Dim);
            return s.Pixels;
        }

        public static string BoardName(string name)
        {
            var sb = new System.Text.StringBuilder();
            // FormD splits accented letters into base plus combining mark, so the mark can be
            // dropped below and É becomes E.
            string value = (name ?? "").Trim().ToUpperInvariant()
                .Normalize(System.Text.NormalizationForm.FormD);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (char.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                    continue;
                // These letters have no decomposition, so they are spelled out by hand.
                switch (c)
                {
                    case 'Ø': sb.Append('O'); break;
                    case 'Æ': sb.Append("AE"); break;
                    case 'Œ': sb.Append("OE"); break;
                    case 'Þ': sb.Append("TH"); break;
                    case 'Ð': sb.Append('D'); break;
                    case 'ẞ': case 'ß': sb.Append("SS"); break;
                    default: sb.Append(c); break;
                }
            }
            string v = sb.ToString();
            // The cut is applied after expansion, so "Æ" counts as two characters; trailing spaces
            // left by the cut are removed.
            return v.Length <= MaxNameChars ? v
                : v.Substring(0, MaxNameChars).TrimEnd();
        }

        public static string Amount(long coins)
        {
            // Clamped to 0..999,999,999 so negative values show as 0 and the widest amount is
            // "999,999,999" with invariant separators.
            return Math.Min(Math.Max(0L, coins), 999999999L)
                .ToString("N0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Whether <paramref name="ch"/> has its own letterform on the face.
        /// </summary>
        public static bool CanWrite(char ch)
        {
            return StrokeSurface.CanWrite(ch);
        }

        /// <summary>
        /// Advance width of painted board text at <paramref name="height"/>
        /// metres tall.
        /// </summary>
        public static float TextWidth(string text, float height)
        {
            return StrokeSurface.TextWidth(text, height);
        }
    }
}
