/*
 * Encodes European roulette as plain integers. Pocket numbers 0 to 36 double as straight-bet
 * codes, and codes 37 to 48 name the six even-money chances, the three dozens and the three
 * columns. Wins tests a bet against a rolled pocket, ReturnMultiple gives the chips paid back
 * including the stake, and Settle sums both over a set of stakes. Stakes travel as text through
 * Encode and Decode. The layout constants and Spot place each bet's chip stack, and the felt
 * painter reads the same values so the cells and the stacks line up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NorvaDor
{
    /// <summary>European roulette rules: single zero, 37 pockets. A won straight bet returns 36x its chips, one of the
    /// six even-money chances (red, black, odd, even, low, high) 2x, a dozen or column 3x.</summary>
    public static partial class RouletteRules
    {
        /// <summary>
        /// Also the first code past the numbers, which is why Red takes the value 37.
        /// </summary>
        public const int Pockets = 37;

        public const int Red = 37;
        public const int Black = 38;
        public const int Odd = 39;
        public const int Even = 40;
        public const int Low = 41;
        public const int High = 42;
        /// <summary>
        /// The dozens are Dozen1 + 0 to 2 (43 to 45) and the columns are Column1 + 0 to 2 (46 to
        /// 48). BetCount is one past the last code.
        /// </summary>
        public const int Dozen1 = 43;
        public const int Column1 = 46;
        public const int BetCount = 49;

        // Felt-space layout in table-local metres: x grows right, the number rows run down from RowsTop.
        public const float LayoutX0 = -0.28f;   // 0 column outer edge
        public const float ZeroW = 0.12f;
        public const float CellW = 0.115f;      // one betting cell: 12 columns/dozens, 3 rows
        public const float ColumnBetW = 0.12f;

        public const float RowsTop = 0.48f;     // top edge of the number rows
        public const float RowH = 0.18f;        // each of the three number rows
        public const float DozenH = 0.15f;      // the dozen strip under the numbers
        public const float OutsideH = 0.15f;

        /// <summary>
        /// Zero is not in Reds, so IsRed(0) is false.
        /// </summary>
        public static bool IsRed(int n) { return Reds.Contains(n); }

        /// <summary>
        /// With the n &gt; 0 test, zero counts as neither red nor black.
        /// </summary>
        public static bool IsBlack(int n) { return n > 0 && !Reds.Contains(n); }

        /// <summary>A uniformly drawn pocket, 0-36.</summary>
        public static int Spin(Random rng) { return rng.Next(Pockets); }

        /// <summary>True when a roll of `n` wins the given bet.</summary>
        public static bool Wins(int bet, int n)
        {
            // This is checked before the zero test, so a bet on 0 wins when 0 is rolled.
            if (bet >= 0 && bet <= 36)
            {
                return bet == n;
            }
            // Every outside bet loses on zero, so the cases below only ever see n ≥ 1.
            if (n == 0)
            {
                return false;
            }
            switch (bet)
            {
                case Red:
                    return IsRed(n);
                case Black:
                    return IsBlack(n);
                case Odd:
                    return n % 2 == 1;
                case Even:
                    return n % 2 == 0;
                case Low:
                    return n <= 18;
                case High:
                    return n >= 19;
                default:
                    if (bet >= Dozen1 && bet < Column1)
                    {
                        // Example: n = 13 gives 12 / 12 = 1, which is Dozen1 + 1, the 2nd 12. For
                        // n = 12 the result is 0, the 1st 12.
                        return (n - 1) / 12 == bet - Dozen1;
                    }
                    // Example: n = 34 gives 33 % 3 = 0, which is Column1, the same column as 1 and
                    // 4. Negative or unknown codes fail both range tests and return false.
                    return bet >= Column1 && bet < BetCount && (n - 1) % 3 == bet - Column1;
            }
        }

        /// <summary>Multiple returned per chip on a won bet: straight pays 36, an even-money chance 2, a dozen/column 3.</summary>
        public static int ReturnMultiple(int bet)
        {
            // The multiple includes the returned stake. A straight bet's 36 is 35 won plus the
            // chip back.
            if (bet >= 0 && bet <= 36)
            {
                return 36;
            }
            // Codes 37 to 42 are the even-money chances (2) and 43 to 48 are the dozens and
            // columns (3). Settle only applies this after Wins succeeds.
            return bet < Dozen1 ? 2 : 3;
        }

        /// <summary>
        /// Valid codes are exactly 0 to 48.
        /// </summary>
        public static bool Valid(int bet) { return bet >= 0 && bet < BetCount; }

        public static string Name(int bet)
        {
            if (bet >= 0 && bet <= 36)
            {
                return bet.ToString(CultureInfo.InvariantCulture);
            }
            switch (bet)
            {
                case Red:
                    return "Red";
                case Black:
                    return "Black";
                case Odd:
                    return "Odd";
                case Even:
                    return "Even";
                case Low:
                    return "1-18";
                case High:
                    return "19-36";
                default:
                    if (bet >= Dozen1 && bet < Column1)
                    {
                        // The index is 0 to 2 inside this range.
                        return new[] { "1st 12", "2nd 12", "3rd 12" }[bet - Dozen1];
                    }
                    // Any code outside 0 to 48 is named "?".
                    return bet >= Column1 && bet < BetCount ? "Column " + (bet - Column1 + 1) : "?";
            }
        }

        /// <summary>Callout for the dealer banner: the number and its colour.</summary>
        public static string Call(int n) { return n + (n == 0 ? " Green" : IsRed(n) ? " Red" : " Black"); }

        /// <summary>Wire format: `peer:bet:chips` triples joined by ';'.</summary>
        public static string Encode(IEnumerable<Stake> stakes)
        {
            // Stakes with zero or negative chips are left out. Example: Peer 7, Bet 38, Chips 5
            // plus Peer 7, Bet 0, Chips 2 gives "7:38:5;7:0:2". No stakes gives "". Invariant
            // culture keeps the digits the same on every locale.
            return string.Join(";", stakes.Where(s => s.Chips > 0)
                .Select(s => s.Peer.ToString(CultureInfo.InvariantCulture) + ":" + s.Bet.ToString(CultureInfo.InvariantCulture) + ":" + s.Chips.ToString(CultureInfo.InvariantCulture)).ToArray());
        }

        /// <summary>
        /// The inverse of Encode. A null or empty string gives an empty list, which matches
        /// Encode's "" for no stakes.
        /// </summary>
        public static List<Stake> Decode(string text)
        {
            List<Stake> results = new List<Stake>();
            if (string.IsNullOrEmpty(text))
            {
                return results;
            }
            foreach (string entry in text.Split(';'))
            {
                // An entry needs exactly three fields, integer parts, a Valid bet and positive
                // chips. Otherwise it is skipped silently. Example: "7:38:5;x;7:99:1" yields one
                // stake. Duplicate entries are kept as separate stakes.
                string[] f = entry.Split(':');
                long peer; int bet, chips;
                if (f.Length == 3 && long.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out peer) &&
                    int.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out bet) &&
                    int.TryParse(f[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out chips) && Valid(bet) && chips > 0)
                {
                    results.Add(new Stake { Peer = peer, Bet = bet, Chips = chips });
                }
            }
            return results;
        }

        /// <summary>One wager. `Bet` is 0-36 or a bet code above.</summary>
        public struct Stake
        {
            public long Peer;
            public int Bet;
            public int Chips;
        }

        /// <summary>Total staked and returned by a set of stakes against the rolled number `n`, with each chip
        /// worth `chipSize`. Sums are kept in longs.</summary>
        public static void Settle(IEnumerable<Stake> theirs, int n, int chipSize, out long staked, out long returned)
        {
            // The sums start at zero, so an empty sequence yields 0 staked and 0 returned.
            staked = 0;
            returned = 0;
            foreach (Stake s in theirs)
            {
                // The cast comes before the multiply so that chips × chipSize is computed in long
                // rather than int. Every stake counts as staked, including losing and unknown
                // codes.
                staked += (long)s.Chips * chipSize;
                if (Wins(s.Bet, n))
                {
                    // Example: 3 chips on Red with chipSize 10 and n = 1 gives staked 30 and
                    // returned 60. With n = 0 it gives staked 30 and returned 0.
                    returned += (long)s.Chips * chipSize * ReturnMultiple(s.Bet);
                }
            }
        }

        // Edges of the layout on the felt: the numbers start after the zero strip and end before the column bets;
        //   the dozen and outside strips lie below the three number rows.
        public static float NumbersX0 { get { return LayoutX0 + ZeroW; } }
        /// <summary>
        /// NumbersX0 = −0.28 + 0.12 = −0.16, and LayoutX1 = −0.16 + 12 × 0.115 + 0.12 = 1.34.
        /// </summary>
        public static float LayoutX1 { get { return NumbersX0 + 12f * CellW + ColumnBetW; } }
        /// <summary>
        /// 0.48 − 3 × 0.18 = −0.06.
        /// </summary>
        public static float NumbersBottom { get { return RowsTop - 3f * RowH; } }
        /// <summary>
        /// −0.06 − 0.15 − 0.15 = −0.36.
        /// </summary>
        public static float LayoutBottom { get { return NumbersBottom - DozenH - OutsideH; } }

        /// <summary>Felt point of a bet's chip stack. Numbers are cell centres; the zero sits mid-height in its strip
        /// beside the three rows; each column bet sits beside its row, each dozen centred under its four columns;
        /// the outside strip holds six bets, two cells wide each.</summary>
        public static void Spot(int bet, out float x, out float z)
        {
            // The zero sits at x = −0.28 + 0.06 = −0.22 and z = 0.48 − 0.27 = 0.21, level with the
            // middle row.
            if (bet == 0) { x = LayoutX0 + ZeroW / 2f; z = RowsTop - 3f * RowH / 2f; return; }
            if (bet >= 1 && bet <= 36)
            {
                // c is the column (0 to 11) and r the row (0 to 2), counted up from NumbersBottom.
                // So 1, 4, … 34 fill the bottom row and 3, 6, … 36 the top. Example: 14 gives c =
                // 4, r = 1, so x = −0.16 + 4.5 × 0.115 ≈ 0.358 and z = −0.06 + 1.5 × 0.18 = 0.21.
                int c = (bet - 1) / 3, r = (bet - 1) % 3;
                x = NumbersX0 + (c + 0.5f) * CellW;
                z = NumbersBottom + (r + 0.5f) * RowH;
                return;
            }
            if (bet >= Column1 && bet < BetCount)
            {
                // Column bet k sits beside row k, the same row whose numbers Wins assigns to it
                // through (n − 1) % 3.
                x = NumbersX0 + 12f * CellW + ColumnBetW / 2f;
                z = NumbersBottom + (bet - Column1 + 0.5f) * RowH;
                return;
            }
            if (bet >= Dozen1 && bet < Column1)
            {
                // Example: Dozen1 gives x = −0.16 + 0.5 × 0.46 = 0.07 and z = −0.06 − 0.075 =
                // −0.135.
                x = NumbersX0 + (bet - Dozen1 + 0.5f) * 4f * CellW;
                z = NumbersBottom - DozenH / 2f;
                return;
            }
            // Left to right the order is 1-18, Even, Red, Black, Odd, 19-36. Example: Red has k =
            // 2, so x = −0.16 + 2.5 × 0.23 = 0.415 and z = −0.285. A code missing from the array
            // gets k = −1, which lands half a cell pair west of the numbers.
            int k = Array.IndexOf(new[] { Low, Even, Red, Black, Odd, High }, bet);
            x = NumbersX0 + (k + 0.5f) * 2f * CellW;
            z = NumbersBottom - DozenH - OutsideH / 2f;
        }

        /// <summary>The European wheel order, pocket 0 first: the painter places each number at the angle of its
        /// slot (see RoulettePainter.PocketAngle).</summary>
        public static readonly int[] WheelOrder = { 0, 32, 15, 19, 4, 21, 2, 25, 17, 34, 6, 27, 13, 36, 11, 30, 8, 23, 10, 5, 24, 16, 33, 1, 20, 14, 31, 9, 22, 18, 29, 7, 28, 12, 35, 3, 26 };

        /// <summary>
        /// Eighteen pockets. With the zero, the other eighteen of 1 to 36 make up the black
        /// pockets.
        /// </summary>
        private static readonly HashSet<int> Reds = new HashSet<int> { 1, 3, 5, 7, 9, 12, 14, 16, 18, 19, 21, 23, 25, 27, 30, 32, 34, 36 };
    }
}
