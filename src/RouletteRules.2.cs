/*
 * Holds the rules of single-zero roulette as plain data and arithmetic: bet codes, win tests,
 * payout multiples, bet names, a text wire format for stakes, and the table-local positions of
 * every bet cell. Bets are ints, where 0-36 are straight-up numbers and 37-48 are outside, dozen
 * and column bets. Stakes travel as Encode text, come back through Decode (which keeps only valid
 * rows), and are totalled by Settle against a number from Spin. Spot and the layout properties
 * supply the coordinates that the felt painter and bet placement share.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace NorvaDor
{
    // Single-zero roulette: 0 and the numbers 1-36.
    // Pure logic, no Unity objects.
    public static partial class RouletteRules
    {
        /// <summary>
        /// Spin draws from 0 to Pockets - 1, so all 37 results are equally likely for a uniform
        /// generator.
        /// </summary>
        public const int Pockets = 37;                       // 0-36

        // Outside bets get codes above 36; inside bets are their own number.
        public const int Red = 37, Black = 38, Odd = 39, Even = 40, Low = 41, High = 42;
        public const int Dozen1 = 43;                        // 43 = 1st 12, 44 = 2nd 12, 45 = 3rd 12
        public const int Column1 = 46;                       // 46 = column 1, 47 = 2, 48 = 3
        /// <summary>
        /// The valid bet codes are 0-48.
        /// </summary>
        public const int BetCount = 49;                      // top bound for decoding

        // Layout sizes, table-local metres.
        public const float LayoutX0 = -0.28f, ZeroW = 0.12f, CellW = 0.115f, ColumnBetW = 0.12f;
        /// <summary>
        /// Three number rows of 0.18 m sit under RowsTop, and the dozens and outside bands lie
        /// beneath them.
        /// </summary>
        public const float RowsTop = 0.48f, RowH = 0.18f, DozenH = 0.15f, OutsideH = 0.15f;

        /// <summary>
        /// IsRed reads the Reds set. IsBlack also requires n &gt; 0, so 0 is neither red nor black.
        /// </summary>
        public static bool IsRed(int n) { return Reds.Contains(n); }
        public static bool IsBlack(int n) { return n > 0 && !Reds.Contains(n); }

        /// <summary>
        /// The caller owns the generator, so its seed decides the sequence of results.
        /// </summary>
        public static int Spin(System.Random rng) { return rng.Next(Pockets); }

        public static bool Wins(int bet, int n)
        {
            if (bet >= 0 && bet <= 36) return bet == n;      // inside: the number itself
            // Because of this early return, the tests below can assume n is 1-36.
            if (n == 0) return false;                         // outside bets lose on green
            switch (bet)
            {
                case Red: return IsRed(n);
                case Black: return IsBlack(n);
                case Odd: return n % 2 == 1;
                case Even: return n % 2 == 0;
                case Low: return n <= 18;
                case High: return n >= 19;
                default:
                    // For example, n = 13 gives (13 - 1) / 12 = 1, which matches the 2nd 12 (code
                    // 44).
                    if (bet >= Dozen1 && bet < Column1) return (n - 1) / 12 == bet - Dozen1;
                    // For example, n = 14 gives 13 % 3 = 1, which matches column 2 (code 47). This
                    // is also the row Spot puts 14 in.
                    if (bet >= Column1 && bet < BetCount) return (n - 1) % 3 == bet - Column1;
                    // An unknown code never wins.
                    return false;
            }
        }

        // Payout multiple on a winning bet, including the stake returned.
        public static int ReturnMultiple(int bet) { return bet >= 0 && bet <= 36 ? 36 : bet < Dozen1 ? 2 : 3; }

        /// <summary>
        /// Decode relies on this to drop unknown codes.
        /// </summary>
        public static bool Valid(int bet) { return bet >= 0 && bet < BetCount; }

        public static string Name(int bet)
        {
            if (bet >= 0 && bet <= 36) return bet.ToString(CultureInfo.InvariantCulture);
            switch (bet)
            {
                case Red: return "Red";
                case Black: return "Black";
                case Odd: return "Odd";
                case Even: return "Even";
                case Low: return "1-18";
                case High: return "19-36";
                default:
                    if (bet >= Dozen1 && bet < Column1) return new[] { "1st 12", "2nd 12", "3rd 12" }[bet - Dozen1];
                    // Column names are 1-based: code 46 gives "Column 1".
                    if (bet >= Column1 && bet < BetCount) return "Column " + (bet - Column1 + 1);
                    return "?";
            }
        }

        // The dealer's call: "17 Black", "0 Green".
        public static string Call(int n) { return n + (n == 0 ? " Green" : IsRed(n) ? " Red" : " Black"); }

        // --- Wire format: "peer:bet:chips" rows joined by ';' ---

        public struct Stake { public long Peer; public int Bet, Chips; }

        /// <summary>
        /// Rows with zero or negative chips are skipped. A stake of peer 7 betting 3 chips on Even
        /// (code 40) encodes as "7:40:3", and no stakes give an empty string.
        /// </summary>
        public static string Encode(IEnumerable<Stake> stakes)
        {
            return string.Join(";", stakes.Where(s => s.Chips > 0)
                .Select(s => s.Peer.ToString(CultureInfo.InvariantCulture) + ":" + s.Bet.ToString(CultureInfo.InvariantCulture) + ":" + s.Chips.ToString(CultureInfo.InvariantCulture))
                .ToArray());
        }

        public static List<Stake> Decode(string text)
        {
            var list = new List<Stake>();
            // Null or empty text gives an empty list rather than one bad row.
            if (string.IsNullOrEmpty(text)) return list;
            // A row is dropped without error if it lacks three fields, fails to parse, names an
            // invalid bet, or has no chips. Duplicate rows are kept as separate stakes.
            foreach (string part in text.Split(';'))
            {
                string[] f = part.Split(':');
                long peer; int bet, chips;
                if (f.Length == 3 && long.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out peer)
                    && int.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out bet)
                    && int.TryParse(f[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out chips)
                    && Valid(bet) && chips > 0) list.Add(new Stake { Peer = peer, Bet = bet, Chips = chips });
            }
            return list;
        }

        // Totals what the given stakes put in and what they get back on the called number.
        public static void Settle(IEnumerable<Stake> theirs, int n, int chipSize, out long staked, out long returned)
        {
            // Results are gross, so the net result is returned - staked. For example, 5 chips on
            // 17 at chipSize 10 with 17 called gives staked 50 and returned 1800 (a multiple of
            // 36).
            staked = 0; returned = 0;
            foreach (Stake s in theirs)
            {
                // The long cast keeps chips × chipSize from overflowing int.
                staked += (long)s.Chips * chipSize;
                if (Wins(s.Bet, n)) returned += (long)s.Chips * chipSize * ReturnMultiple(s.Bet);
            }
        }

        // --- Layout geometry, table-local: X along the layout, Z across it ---
        public static float NumbersX0 { get { return -0.16f; } }        // start of the 1-36 grid
        /// <summary>
        /// This is 12 cells of 0.115 m (1.38) plus the column-bet strip, ending at 1.34.
        /// </summary>
        public static float LayoutX1 { get { return NumbersX0 + 1.38f + ColumnBetW; } }
        /// <summary>
        /// 0.48 - 3 × 0.18 = -0.06.
        /// </summary>
        public static float NumbersBottom { get { return RowsTop - 3 * RowH; } }
        /// <summary>
        /// -0.06 - 0.15 - 0.15 = -0.36.
        /// </summary>
        public static float LayoutBottom { get { return NumbersBottom - DozenH - OutsideH; } }   // past the dozens + outside rows

        public static void Spot(int bet, out float x, out float z)
        {
            // Zero is placed at x -0.22, centred across all three rows at z 0.21.
            if (bet == 0) { x = NumbersX0 - 0.06f; z = NumbersBottom + (3f * RowH) / 2f; return; }
            if (bet >= 1 && bet <= 36)
            {
                // Numbers advance along X in threes, with 1, 4, 7… in the bottom row. For example,
                // 36 gives col 11 and row 2, so (1.1625, 0.39).
                int col = (bet - 1) / 3, row = (bet - 1) % 3;
                x = NumbersX0 + (col + 0.5f) * CellW;
                z = NumbersBottom + (row + 0.5f) * RowH;
                return;
            }
            if (bet >= Column1 && bet < BetCount)
            {
                // This is the middle of the column-bet strip, x 1.28, in the row whose numbers the
                // column wins on.
                x = NumbersX0 + 12 * CellW + ColumnBetW / 2f;
                z = NumbersBottom + (bet - Column1 + 0.5f) * RowH;
                return;
            }
            if (bet >= Dozen1 && bet < Column1)
            {
                // Each dozen spans 4 cells (0.46 m), so the 1st 12 centres at x 0.07.
                x = NumbersX0 + (bet - Dozen1 + 0.5f) * 4 * CellW;
                z = NumbersBottom - DozenH / 2f;
                return;
            }
            // Outside cells are each two columns wide, in the order listed here. A code that
            // matched nothing above gets an index of -1, which puts x at -0.275.
            int outIdx = Array.IndexOf(new[] { Low, Even, Red, Black, Odd, High }, bet);
            x = NumbersX0 + (outIdx + 0.5f) * 2 * CellW;
            z = (NumbersBottom - DozenH) - OutsideH / 2f;
        }

        // European wheel order, starting at 0.
        public static readonly int[] WheelOrder =
        {
            0,32,15,19,4,21,2,25,17,34,6,27,13,36,11,30,8,23,10,5,24,16,33,1,20,14,31,9,22,18,29,7,28,12,35,3,26
        };

        /// <summary>
        /// The 18 red numbers of the single-zero wheel.
        /// </summary>
        static readonly HashSet<int> Reds = new HashSet<int> { 1, 3, 5, 7, 9, 12, 14, 16, 18, 19, 21, 23, 25, 27, 30, 32, 34, 36 };
    }
}
