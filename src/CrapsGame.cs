using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace NorvaDor
{
    /// <summary>
    /// The rules of a craps table: who shoots, which bets may go up or come down, and how each
    /// roll settles.
    /// </summary>
    public class CrapsEngine
    {
        public readonly List<CrapsPlayer> Players = new List<CrapsPlayer>();

        /// <summary>The point, or 0 in the come-out roll.</summary>
        public int Point { get; private set; }

        // The player holding the dice, and the one who held them at the last seven-out.
        private long holder;
        private long passedFrom;

        public CrapsPlayer PlayerFor(long peer) => Players.FirstOrDefault((CrapsPlayer p) => p.Peer == peer);

        public bool AnyBets => Players.Any((CrapsPlayer p) => p.HasAnyBet);

        /// <summary>
        /// The player holding the dice. While there is a point the holder keeps them. Between hands
        /// the holder keeps them as long as he has a line bet; otherwise they go clockwise to the
        /// next player who has one.
        /// </summary>
        public CrapsPlayer Shooter
        {
            get
            {
                // This can be null if the holder has left; nobody else gets the dice until the
                // hand ends.
                if (Point != 0) return PlayerFor(holder); // the shooter keeps the dice until the hand ends

                CrapsPlayer held = PlayerFor(holder);
                if (held != null && held.HasLineBet) return held;

                // Otherwise the dice go round to the next player with a Pass/Don't Pass bet.
                int from = Players.FindIndex((CrapsPlayer p) => p.Peer == (holder != 0 ? holder : passedFrom));
                for (int i = 1; i <= Players.Count; i++)
                {
                    CrapsPlayer p = Players[(from + i + Players.Count) % Players.Count];
                    if (p.HasLineBet) return p;
                }
                return null;
            }   
        }

        public bool CanThrow(long peer)
        {
            CrapsPlayer shooter = Shooter;
            return shooter != null && shooter.Peer == peer;
        }

        /// <summary>Why a bet can't go up, or null when it can.</summary>
        public string WhyNot(long peer, CrapsBet bet, int coins, int unit, int maxUnits)
        {
            if (coins <= 0 || unit <= 0 || coins % unit != 0) return "Wrong bet size.";

            CrapsPlayer p = PlayerFor(peer);
            int had = p?.On(bet) ?? 0;

            switch (bet)
            {
                case CrapsBet.Pass:
                case CrapsBet.DontPass:
                    // This covers Don't Pass as well: both line bets can only go up on the
                    // come-out.
                    if (Point != 0) return "Line bets go down before the come-out roll.";
                    break;

                case CrapsBet.PassOdds:
                case CrapsBet.DontOdds:
                    if (Point == 0) return "Odds can only be taken once there is a point.";
                    CrapsBet line = bet == CrapsBet.PassOdds ? CrapsBet.Pass : CrapsBet.DontPass;
                    int lineCoins = p?.On(line) ?? 0;
                    if (lineCoins <= 0) return "You need a " + (bet == CrapsBet.PassOdds ? "Pass Line" : "Don't Pass") + " bet to take odds on.";
                    // Odds are checked only against three times the line bet and return here, so
                    // the table limit below never applies to them.
                    if (had + coins > lineCoins * MaxOddsMultiple) return "Odds are limited to " + MaxOddsMultiple + " times your line bet.";
                    return null;

                case CrapsBet.Place6:
                case CrapsBet.Place8:
                    if (Point == 0) return "Place bets go down once there is a point.";
                    break;
            }

            if (had + coins > unit * maxUnits) return "That bet is at the table limit.";
            return null;
        }

        /// <summary>
        /// Why a bet can't be taken down, or null when it can. A Pass Line bet stays up once there
        /// is a point, and the shooter has to keep a line bet down.
        /// </summary>
        public string WhyNotDown(long peer, CrapsBet bet, int chip)
        {
            CrapsPlayer p = PlayerFor(peer);
            if (p == null || p.On(bet) <= 0) return "You have nothing on that bet.";
            if (bet == CrapsBet.Pass && Point != 0)
                return "A Pass Line bet stays up once there is a point.";
            if ((bet == CrapsBet.Pass || bet == CrapsBet.DontPass)
                && ReferenceEquals(Shooter, p)
                && p.On(CrapsBet.Pass) + p.On(CrapsBet.DontPass) - Math.Min(Math.Max(1, chip), p.On(bet)) <= 0)
                return "You're the shooter: your line bet has to stay down.";
            return null;
        }

        /// <summary>
        /// Pulls chips off a bet. Taking a Pass/Don't Pass bet down also brings down any odds
        /// above the new limit.
        /// </summary>
        public int TakeDown(long peer, CrapsBet bet, int chip)
        {
            CrapsPlayer p = PlayerFor(peer);
            if (p == null || chip <= 0) return 0;

            int given = Math.Min(chip, p.On(bet));
            p.Bets[(int)bet] -= given;

            if (bet == CrapsBet.Pass || bet == CrapsBet.DontPass)
            {
                CrapsBet odds = bet == CrapsBet.Pass ? CrapsBet.PassOdds : CrapsBet.DontOdds;
                // Lowering a line bet also lowers its odds limit. With 10 on Don't Pass and 30 on
                // the odds, taking 5 off leaves a limit of 15 and returns 5 + 15 = 20.
                int ceiling = p.On(bet) * MaxOddsMultiple;
                if (p.On(odds) > ceiling)
                {
                    given += p.On(odds) - ceiling;
                    p.Bets[(int)odds] = ceiling;
                }
            }
            return given;
        }

        /// <summary>
        /// Takes down everything a player may take down, odds first, leaving what has to stay up.
        /// Returns the chips actually paid back.
        /// </summary>
        public int TakeAllDown(long peer, int chip)
        {
            CrapsPlayer p = PlayerFor(peer);
            if (p == null || chip <= 0) return 0;

            int total = 0;
            // Odds come off before their line bet, and Pass comes off last, so the shooter's rule
            // sees the line bets as long as possible.
            CrapsBet[] order =
            {
                CrapsBet.PassOdds, CrapsBet.DontOdds, CrapsBet.Field, CrapsBet.Place6, CrapsBet.Place8,
                CrapsBet.Hard4, CrapsBet.Hard6, CrapsBet.Hard8, CrapsBet.Hard10,
                CrapsBet.DontPass, CrapsBet.Pass
            };
            // Each TakeDown removes at least one chip's worth, so the loop always ends. A shooter
            // with 5 on Pass and a chip of 2 comes down 5 to 3 to 1, then stops.
            foreach (CrapsBet bet in order)
                while (p.On(bet) > 0 && WhyNotDown(peer, bet, chip) == null)
                    total += TakeDown(peer, bet, chip);
            return total;
        }

        /// <summary>
        /// This does no checking; WhyNot is meant to be asked first. A new peer is added, and the
        /// name is refreshed on every bet.
        /// </summary>
        public CrapsPlayer Bet(long peer, string name, CrapsBet bet, int coins)
        {
            CrapsPlayer p = PlayerFor(peer);
            if (p == null)
            {
                p = new CrapsPlayer { Peer = peer, Name = name };
                Players.Add(p);
            }
            p.Name = name;
            p.Bets[(int)bet] += coins;
            return p;
        }

        /// <summary>
        /// Indexed by (int)bet, so the order must follow the CrapsBet values.
        /// </summary>
        public static readonly string[] BetNames =
        {
            "Pass Line", "Don't Pass", "Pass Odds", "Don't Pass Odds", "Field", "Place 6", "Place 8",
            "Hard 4", "Hard 6", "Hard 8", "Hard 10"
        };

        public static readonly CrapsBet[] Hardways = { CrapsBet.Hard4, CrapsBet.Hard6, CrapsBet.Hard8, CrapsBet.Hard10 };

        public static int HardNumber(CrapsBet bet)
        {
            switch (bet)
            {
                case CrapsBet.Hard8: return 8;
                case CrapsBet.Hard6: return 6;
                case CrapsBet.Hard4: return 4;
                // Any bet other than the three named gives 10, so only pass a hardway.
                default: return 10;
            }
        }

        public static int HardPays(CrapsBet bet)
        {
            switch (bet)
            {
                case CrapsBet.Hard4:
                case CrapsBet.Hard10: return 7; // 7-to-1
                default: return 9;              // 9-to-1 on a hard 6 or 8
            }
        }

        public const int BetTypes = (int)CrapsBet.Hard10 + 1;

        /// <summary>Odds are capped at 3x the line bet.</summary>
        public const int MaxOddsMultiple = 3;

        /// <summary>
        /// The most a bet can return when it wins: stake back plus winnings.
        /// </summary>
        public static int MaxReturn(CrapsBet bet, int coins)
        {
            switch (bet)
            {
                // Pass odds on 4 or 10 pay 2 to 1, so the stake comes back three times. Don't odds
                // never pay more than even money, so the default bounds them.
                case CrapsBet.PassOdds: return coins * 3;
                case CrapsBet.Field: return coins * 3;
                case CrapsBet.Place6:
                // This rounds the same way as Win: 6 returns 6 + 7 = 13.
                case CrapsBet.Place8: return coins + coins * 7 / 6;
                case CrapsBet.Hard4:
                case CrapsBet.Hard6:
                case CrapsBet.Hard8:
                case CrapsBet.Hard10: return coins + coins * HardPays(bet);
                default: return coins * 2; // the 1:1 bets return the stake plus the stake again
            }
        }

        /// <summary>
        /// Settles one roll against the bets on the layout, moves the point, and returns what each
        /// player won and lost.
        /// </summary>
        public CrapsRoll Roll(int d1, int d2)
        {
            CrapsPlayer shooter = Shooter;
            // Pin the holder before settling, so a seven-out records in passedFrom the player who
            // actually threw.
            if (shooter != null) holder = shooter.Peer;

            CrapsRoll roll = new CrapsRoll { D1 = d1, D2 = d2, ComeOut = Point == 0 };
            int sum = d1 + d2;
            // Settle against the point as it was before this roll; Point itself only moves after
            // every player is paid.
            int point = Point;

            foreach (CrapsPlayer p in Players.Where((CrapsPlayer pl) => pl.HasAnyBet).ToList())
            {
                CrapsOutcome o = new CrapsOutcome { Player = p };

                // The one-roll field first: on the come-out as much as anywhere.
                if (p.On(CrapsBet.Field) > 0)
                {
                    if (sum == 2 || sum == 3 || sum == 4 || sum == 9 || sum == 10 || sum == 11 || sum == 12)
                        Win(o, CrapsBet.Field, (sum == 2 || sum == 12) ? 2 : 1, 1, true);
                    else
                        Lose(o, CrapsBet.Field);
                }

                // Hardways only work while there is a point.
                if (point != 0)
                    foreach (CrapsBet b in Hardways)
                        if (p.On(b) > 0)
                        {
                            int hard = HardNumber(b);
                            if (sum == 7)
                                Lose(o, b);
                            else if (sum == hard)
                            {
                                if (d1 == d2)
                                    Win(o, b, HardPays(b), 1, false);
                                else
                                    Lose(o, b);
                            }
                        }

                if (point == 0)
                {
                    if (sum == 7 || sum == 11)
                    {
                        if (p.On(CrapsBet.Pass) > 0) Win(o, CrapsBet.Pass, 1, 1, true);
                        if (p.On(CrapsBet.DontPass) > 0) Lose(o, CrapsBet.DontPass);
                    }
                    else if (sum == 2 || sum == 3 || sum == 12)
                    {
                        if (p.On(CrapsBet.Pass) > 0) Lose(o, CrapsBet.Pass);
                        if (p.On(CrapsBet.DontPass) > 0)
                        {
                            // A 12 on the come-out pushes Don't Pass and returns the stake; 2 or 3
                            // wins it.
                            if (sum == 12) Push(o, CrapsBet.DontPass);
                            else Win(o, CrapsBet.DontPass, 1, 1, true);
                        }
                    }
                    // 4, 5, 6, 8, 9, 10 sets the point.
                }
                else if (sum == point)
                {
                    if (p.On(CrapsBet.Pass) > 0) Win(o, CrapsBet.Pass, 1, 1, true);
                    if (p.On(CrapsBet.PassOdds) > 0) Win(o, CrapsBet.PassOdds, OddsNum(point), OddsDen(point), true);
                    if (p.On(CrapsBet.DontPass) > 0) Lose(o, CrapsBet.DontPass);
                    if (p.On(CrapsBet.DontOdds) > 0) Lose(o, CrapsBet.DontOdds);
                    // Place bets also work when the point is made, but never on the come-out.
                    PlaceHit(o, sum);
                }
                else if (sum == 7)
                {
                    if (p.On(CrapsBet.Pass) > 0) Lose(o, CrapsBet.Pass);
                    if (p.On(CrapsBet.PassOdds) > 0) Lose(o, CrapsBet.PassOdds);
                    if (p.On(CrapsBet.DontPass) > 0) Win(o, CrapsBet.DontPass, 1, 1, true);
                    // The don't side lays the odds, so the ratio is turned over: 1:2 on 4 or 10,
                    // 2:3 on 5 or 9, 5:6 on 6 or 8.
                    if (p.On(CrapsBet.DontOdds) > 0) Win(o, CrapsBet.DontOdds, OddsDen(point), OddsNum(point), true);
                    if (p.On(CrapsBet.Place6) > 0) Lose(o, CrapsBet.Place6);
                    if (p.On(CrapsBet.Place8) > 0) Lose(o, CrapsBet.Place8);
                }
                else
                {
                    PlaceHit(o, sum);
                }

                if (o.Lines.Count > 0) roll.Outcomes.Add(o);
            }

            string called = "Rolled " + sum + " (" + d1 + " + " + d2 + ")";
            if (point == 0)
            {
                if (sum == 7 || sum == 11)
                    roll.Headline = called + ": a natural! The Pass Line wins.";
                else if (sum == 2 || sum == 3 || sum == 12)
                    roll.Headline = called + ": craps. The Pass Line loses.";
                else
                {
                    Point = sum;
                    roll.NewPoint = sum;
                    roll.Headline = called + ": the point is " + sum + ".";
                }
            }
            else if (sum == point)
            {
                Point = 0;
                roll.PointMade = true;
                roll.Headline = called + ": the point is made! The Pass Line wins.";
            }
            else if (sum == 7)
            {
                Point = 0;
                roll.SevenOut = true;
                // The point made keeps the holder. Only a seven-out clears it, so Shooter has to
                // look for the next player.
                passedFrom = holder;
                holder = 0;
                roll.Headline = called + ": seven out. The dice pass on.";
            }
            else
                roll.Headline = called + ". The point is still " + point + ".";

            return roll;
        }

        /// <summary>True payoff ratio for the odds on each point: numerator : denominator.</summary>
        private static int OddsNum(int point) { return point == 4 || point == 10 ? 2 : point == 5 || point == 9 ? 3 : 6; }
        private static int OddsDen(int point) { return point == 4 || point == 10 ? 1 : point == 5 || point == 9 ? 2 : 5; }

        /// <summary>Pays a place bet whose number came up; the bet stays up.</summary>
        private static void PlaceHit(CrapsOutcome o, int sum)
        {
            if (sum == 6 && o.Player.On(CrapsBet.Place6) > 0) Win(o, CrapsBet.Place6, 7, 6, false);
            if (sum == 8 && o.Player.On(CrapsBet.Place8) > 0) Win(o, CrapsBet.Place8, 7, 6, false);
        }

        private static void Win(CrapsOutcome o, CrapsBet bet, int num, int den, bool comesDown)
        {
            int stake = o.Player.On(bet);
            // Winnings are rounded down. Place 6 with 10 pays 10*7/6 = 11, odds on a 5 with 3 pay
            // 3*3/2 = 4, and don't odds on a 4 with 5 pay 5*1/2 = 2.
            int winnings = (int)((long)stake * num / den);
            // A bet that stays up, like a place or hardway win, is paid only its winnings and
            // keeps its stake on the layout.
            o.Paid += winnings + (comesDown ? stake : 0);
            o.Net += winnings;
            o.Lines.Add(BetNames[(int)bet] + " +" + winnings);
            if (comesDown) o.Player.Bets[(int)bet] = 0;
        }

        private static void Lose(CrapsOutcome o, CrapsBet bet)
        {
            int stake = o.Player.On(bet);
            o.Net -= stake;
            o.Lines.Add(BetNames[(int)bet] + " -" + stake);
            o.Lost.Add(bet);
            o.Player.Bets[(int)bet] = 0;
        }

        private static void Push(CrapsOutcome o, CrapsBet bet)
        {
            int stake = o.Player.On(bet);
            o.Paid += stake;
            o.Lines.Add(BetNames[(int)bet] + " pushes");
            o.Player.Bets[(int)bet] = 0;
        }
    }

    /// <summary>
    /// Where things sit on the craps felt, in table coordinates centred on the felt: eight seats
    /// run around the table, and each bet has its spot on the layout.
    /// </summary>
    public static class CrapsLayout
    {
        public const float HalfW = 1.5f;
        public const float HalfD = 0.6f;
        public const float Corner = 0.25f;

        // Bands for the line bets, the row of number boxes, the field, the puck's off spot and
        // the hardway column.
        public const float PassZ0 = 0.44f, PassZ1 = 0.56f, DontZ0 = 0.33f, DontZ1 = 0.42f, BandZ = 0.27f;
        public const float BoxX0 = -1.16f, BoxW = 0.24f;
        public const float FieldX0 = 0.36f, FieldX1 = 1.24f;
        public const float OffX = 1.36f;
        public const float HardX0 = -1.46f, HardX1 = -1.2f;

        public static readonly int[] Numbers = { 4, 5, 6, 8, 9, 10 };

        /// <summary>How many seats the table has, and where each one sits relative to the felt centre.</summary>
        public const int SeatCount = 8;
        public static readonly float[] SeatX = { 0f, 1f, 2.15f, 1f, 0f, -1f, -2.15f, -1f };
        public static readonly float[] SeatZ = { 1.25f, 1.25f, 0f, -1.25f, -1.25f, -1.25f, 0f, 1.25f };

        /// <summary>The direction of a seat from the felt centre, in degrees from 0 to 360.</summary>
        public static float SeatAngle(int seat)
        {
            // Atan2(x, z) measures the angle from +z toward +x. Seat 0 is 0°, seat 2 is 90°, seat
            // 4 is 180°, and seat 6 comes out at -90° and is wrapped to 270°.
            double a = Math.Atan2(SeatX[seat], SeatZ[seat]) * 180.0 / Math.PI;
            return (float)(a < 0 ? a + 360 : a);
        }

        /// <summary>A seat's distance from the felt centre.</summary>
        public static float SeatRadius(int seat) { return (float)Math.Sqrt(SeatX[seat] * SeatX[seat] + SeatZ[seat] * SeatZ[seat]); }

        public static float BoxCentreX(int number)
        {
            int i = Array.IndexOf(Numbers, number);
            // A number that isn't a box falls back to the box for 4. 4 gives -1.04, 6 gives -0.56
            // and 10 gives 0.16.
            return BoxX0 + BoxW * (Math.Max(0, i) + 0.5f);
        }

        /// <summary>
        /// The four hardways sit at z -0.2025, -0.0675, 0.0675 and 0.2025.
        /// </summary>
        public static float HardZ(CrapsBet bet) { return -0.27f + 0.135f * (Array.IndexOf(CrapsEngine.Hardways, bet) + 0.5f); }

        /// <summary>Where the puck sits: on its number's box, or off at the side when there is no point.</summary>
        public static void PuckSpot(int point, out float x, out float z)
        {
            z = 0f;
            // Any value without a box, including 0, puts the puck off to the side.
            x = Array.IndexOf(Numbers, point) < 0 ? OffX : BoxCentreX(point);
        }

        /// <summary>A seat and a bet packed into one number.</summary>
        public static int Key(int seat, CrapsBet bet) { return seat * 100 + (int)bet; }
        public static int KeySeat(int key) { return key / 100; }
        public static CrapsBet KeyBet(int key) { return (CrapsBet)(key % 100); }

        /// <summary>
        /// Where a seat's chips for a bet sit on the felt, in table coordinates.
        /// </summary>
        public static void Spot(int seat, CrapsBet bet, out float x, out float z)
        {
            // Out-of-range seats are clamped to the nearest real seat, not rejected.
            seat = Math.Max(0, Math.Min(SeatCount - 1, seat));
            float sx = SeatX[seat], sz = SeatZ[seat];

            if (bet == CrapsBet.Field)
            {
                // Field chips spread across the field, four seats to a row.
                x = (FieldX0 + FieldX1) * 0.5f + (seat % 4 - 1.5f) * CrapsLayout.Corner * 0.88f;
                // Seats 0 to 3 use the upper row and 4 to 7 the lower row. Across a row the
                // offsets run from -0.33 to +0.33 around x 0.8.
                z = seat < 4 ? 0.035f : -0.035f;
                return;
            }

            bool hardway = bet == CrapsBet.Hard4 || bet == CrapsBet.Hard6 || bet == CrapsBet.Hard8 || bet == CrapsBet.Hard10;
            if (hardway)
            {
                x = (HardX0 + HardX1) * 0.5f + (seat % 4 - 1.5f) * 0.06333333f;
                z = HardZ(bet) + (seat < 4 ? 0.034f : -0.034f);
                return;
            }

            if (bet == CrapsBet.Place6 || bet == CrapsBet.Place8)
            {
                // Place chips sit on their number's box, one row per pair of seats.
                x = BoxCentreX(bet == CrapsBet.Place6 ? 6 : 8) + (seat % 2 == 0 ? -0.075f : 0.075f);
                // Seats 0 and 1 sit at z -0.21, and each pair after that sits 0.12 higher, up to
                // 0.15 for seats 6 and 7.
                z = -0.21f + (seat / 2) * 0.12f;
                return;
            }

            // Line bets and their odds go on the band on the player's side of the table, the odds
            // beside the line chips.
            float side = Math.Abs(sz) > 0.5f ? Math.Sign(sz) : -1f; // the end seats use the lower band
            // Side seats are spread over x from -1 to 1, and the end seats (sx ±2.15, sz 0) go to
            // x ±1.3.
            float prone = Math.Abs(sz) > 0.5f ? Math.Max(-1f, Math.Min(1f, sx)) : Math.Sign(sx) * 1.3f;
            bool dont = bet == CrapsBet.DontPass || bet == CrapsBet.DontOdds;
            bool odds = bet == CrapsBet.PassOdds || bet == CrapsBet.DontOdds;

            z = side * (dont ? (CrapsLayout.DontZ0 + CrapsLayout.DontZ1) : (CrapsLayout.PassZ0 + CrapsLayout.PassZ1)) * 0.5f;
            // The odds sit 0.11 toward the middle from the line chips on the right, and 0.11 to
            // the right otherwise.
            x = prone + (odds ? (prone > 0.5f ? -0.11f : 0.11f) : 0f);
        }

        public static string EncodeBets(IEnumerable<CrapsPlayer> players)
        {
            StringBuilder sb = new StringBuilder();
            foreach (CrapsPlayer p in players)
            {
                if (!p.HasAnyBet) continue;
                if (sb.Length > 0) sb.Append(';');
                // Invariant culture keeps the text the same on every machine, for example
                // "42:5,0,0,...", with entries joined by ';'.
                sb.Append(p.Peer.ToString(CultureInfo.InvariantCulture)).Append(':');
                sb.Append(string.Join(",", p.Bets.Select(b => b.ToString(CultureInfo.InvariantCulture)).ToArray()));
            }
            return sb.ToString();
        }

        /// <summary>A player's chips from the encoded table state; false when they have nothing up.</summary>
        public static bool FindBets(string state, long peer, int[] bets)
        {
            // The array is cleared first, so a false result always leaves it all zero.
            Array.Clear(bets, 0, bets.Length);
            if (string.IsNullOrEmpty(state)) return false;
            foreach (string entry in state.Split(';'))
            {
                int colon = entry.IndexOf(':');
                long p;
                // Entries that are badly formed or belong to other peers are skipped. The first
                // entry for the peer decides the result.
                if (colon <= 0 || !long.TryParse(entry.Substring(0, colon), NumberStyles.Integer, CultureInfo.InvariantCulture, out p) || p != peer) continue;
                string[] parts = entry.Substring(colon + 1).Split(',');
                for (int i = 0; i < bets.Length && i < parts.Length; i++)
                {
                    int v;
                    // Values that are missing, unreadable or not positive stay 0, and extra values
                    // past the array are ignored.
                    if (int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out v) && v > 0) bets[i] = v;
                }
                return bets.Any(b => b > 0);
            }
            return false;
        }

        /// <summary>How many coin pieces show a chip total: three per chip, at least one, at most 36.</summary>
        public static int PileCoins(int coins, int unit)
        {
            // Whole chips only: 25 with a unit of 10 is 2 chips, or 6 pieces. 5 with a unit of 10
            // still shows one piece, and 12 chips or more show 36.
            return unit > 0 && coins > 0 ? Math.Max(1, Math.Min(36, coins / unit * 3)) : 0;
        }
    }
}
