using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Geometry of the craps board: where the seats stand, where each seat's chips for a bet sit, and where the point
    /// puck goes. Also packs the players' bets into a string and reads them back.
    /// </summary>
    public static class CrapsLayout
    {
        /// <summary>The six point numbers.</summary>
        public static readonly int[] Numbers = { 4, 5, 6, 8, 9, 10 };

        /// <summary>Seats around the table.</summary>
        public const int SeatCount = 8;

        /// <summary>Seat positions in the table's local space, in metres.</summary>
        public static readonly float[] SeatX = { 0f, 1f, 2.15f, 1f, 0f, -1f, -2.15f, -1f };
        /// <summary>
        /// Seats 0 to 3 lie on +z or +x and seats 4 to 7 on -z or -x; Spot relies on seat &lt; 4
        /// and seat % 4.
        /// </summary>
        public static readonly float[] SeatZ = { 1.25f, 1.25f, 0f, -1.25f, -1.25f, -1.25f, 0f, 1.25f };

        public const float HalfW = 1.5f;
        public const float HalfD = 0.6f;
        public const float Corner = 0.25f;

        public const float PassZ0 = 0.44f, PassZ1 = 0.56f;   // pass line band
        public const float DontZ0 = 0.33f, DontZ1 = 0.42f;   // don't pass band
        public const float BandZ = 0.27f;                    // inner edge of the number boxes

        public const float BoxX0 = -1.16f, BoxW = 0.24f;

        public const float FieldX0 = 0.36f, FieldX1 = 1.24f;
        public const float OffX = 1.36f;

        public const float HardX0 = -1.46f, HardX1 = -1.2f;
        /// <summary>
        /// Splits the range from -0.27 into four rows of 0.135, one per hardway in Hardways order;
        /// Hard4 lands at -0.2025.
        /// </summary>
        public static float HardZ(CrapsBet bet) { return -0.27f + 0.135f * (Array.IndexOf(CrapsEngine.Hardways, bet) + 0.5f); }

        /// <summary>Azimuth of a seat in degrees: 0 toward +z, increasing toward +x.</summary>
        public static float SeatAngle(int seat)
        {
            // Atan2(x, z) measures from +z, so seat 2 at (2.15, 0) gives 90.
            double a = Math.Atan2(SeatX[seat], SeatZ[seat]) * 180d / Math.PI;
            return (float)(a < 0 ? a + 360 : a);
        }

        /// <summary>Distance of a seat from the table's centre.</summary>
        public static float SeatRadius(int seat) { return (float)Math.Sqrt(SeatX[seat] * SeatX[seat] + SeatZ[seat] * SeatZ[seat]); }

        /// <summary>X of the centre of a point number's box; an unknown number falls on the first box.</summary>
        public static float BoxCentreX(int number)
        {
            // Hard 4 and Hard 10 map to boxes 0 and 5; Place 8 is box 3, at -1.16 + 0.24 * 3.5 =
            // -0.32.
            int k = Math.Max(0, Array.IndexOf(Numbers, number));
            return BoxX0 + BoxW * (k + 0.5f);
        }

        /// <summary>Where the point puck sits: on the point number's box, or at <see cref="OffX"/> when there is no point.</summary>
        public static void PuckSpot(int point, out float x, out float z)
        {
            z = 0f;
            x = Array.IndexOf(Numbers, point) < 0 ? OffX : BoxCentreX(point);
        }

        /// <summary>One number for a seat and a bet type.</summary>
        public static int Key(int seat, CrapsBet bet)
        {
            // Works only while there are fewer than 100 bet types; seat 3 with Field (4) gives
            // 304.
            return seat * 100 + (int)bet;
        }

        public static int KeySeat(int key)
        {
            return key / 100;
        }

        public static CrapsBet KeyBet(int key)
        {
            return (CrapsBet)(key % 100);
        }

        /// <summary>Packs every player with bets as "peer:bet0,bet1,...", separated by ';'.</summary>
        public static string EncodeBets(IEnumerable<CrapsPlayer> players)
        {
            var sb = new StringBuilder();
            foreach (var p in players)
            {
                if (!p.HasAnyBet)
                {
                    continue;
                }

                if (sb.Length > 0)
                {
                    sb.Append(';');
                }

                // Invariant culture keeps numbers free of group separators and local digits so
                // FindBets can read them back.
                sb.Append(p.Peer.ToString(CultureInfo.InvariantCulture)).Append(':')
                  .Append(string.Join(",", p.Bets.Select(b => b.ToString(CultureInfo.InvariantCulture)).ToArray()));
            }

            return sb.ToString();
        }

        public static bool FindBets(string state, long peer, int[] bets)
        {
            // Cleared first, so a miss or a failed parse always leaves all zeros.
            Array.Clear(bets, 0, bets.Length);
            if (string.IsNullOrEmpty(state))
            {
                return false;
            }

            foreach (string chair in state.Split(';'))
            {
                int i = chair.IndexOf(':');
                long who;
                // Skips pieces with no peer, a peer that will not parse, or another player's peer.
                if (i <= 0 || !long.TryParse(chair.Substring(0, i), NumberStyles.Integer, CultureInfo.InvariantCulture, out who) || who != peer)
                {
                    continue;
                }

                var parts = chair.Substring(i + 1).Split(',');
                // Extra fields are ignored and missing ones stay 0; negative or unparsable values
                // also stay 0.
                for (int k = 0; k < bets.Length && k < parts.Length; k++)
                {
                    int b;
                    if (int.TryParse(parts[k], NumberStyles.Integer, CultureInfo.InvariantCulture, out b) && b > 0)
                    {
                        bets[k] = b;
                    }
                }

                // Stops at the first entry for the peer, even if it holds only zeros.
                return bets.Any(b => b > 0);
            }

            return false;
        }

        /// <summary>How many chips a wager is drawn as: three per unit, at most 36.</summary>
        public static int PileCoins(int coins, int unit)
        {
            // Always draws at least one chip for a positive wager: with a unit of 10, 25 coins
            // give 2 units, so 6 chips.
            return unit > 0 && coins > 0 ? Math.Max(1, Math.Min(36, coins / unit * 3)) : 0;
        }

        /// <summary>Where a seat's chips for a bet type sit on the board.</summary>
        public static void Spot(int seat, CrapsBet bet, out float x, out float z)
        {
            // Clamps the seat so an out-of-range index still lands on the board.
            seat = Math.Max(0, Math.Min(SeatCount - 1, seat));
            float px = SeatX[seat], pz = SeatZ[seat];
            switch (bet)
            {
                case CrapsBet.Field:
                    // Four spots across, one per seat % 4, with seats 0 to 3 on the +z half of the
                    // box.
                    x = 0.47f + (seat % 4) * 0.22f;
                    z = seat < 4 ? 0.035f : -0.035f;
                    break;
                case CrapsBet.Hard4: case CrapsBet.Hard6: case CrapsBet.Hard8: case CrapsBet.Hard10:
                    x = -1.425f + (seat % 4) * (0.19f / 3f);
                    z = HardZ(bet) + (seat < 4 ? 0.034f : -0.034f);
                    break;
                case CrapsBet.Place6: case CrapsBet.Place8:
                    x = BoxCentreX(bet == CrapsBet.Place6 ? 6 : 8) + (seat % 2 == 0 ? -0.075f : 0.075f);
                    // Seat pairs are stacked in four rows from -0.21 to 0.15; even seats sit left
                    // and odd seats right.
                    z = -0.21f + (seat / 2) * 0.12f;
                    break;
                default:
                    // Seats on a long side (|z| > 0.5) bet on their own side's line; the end seats
                    // 2 and 6 use the -z side at x = ±1.3.
                    float right = Math.Abs(pz) > 0.5f ? (float)Math.Sign(pz) : -1f;
                    float along = Math.Abs(pz) > 0.5f ? Math.Max(-1f, Math.Min(1f, px)) : (float)Math.Sign(px) * 1.3f;
                    bool sub = bet == CrapsBet.DontPass || bet == CrapsBet.DontOdds;
                    bool odds = bet == CrapsBet.PassOdds || bet == CrapsBet.DontOdds;
                    z = right * (sub ? DontZ1 + DontZ0 : PassZ0 + PassZ1) * 0.5f;
                    // Odds chips are shifted 0.11 toward the centre from the line chips, so the
                    // two stacks do not overlap.
                    x = along + (odds ? (along > 0.5f ? -0.11f : 0.11f) : 0f);
                    break;
            }
        }
    }
}
