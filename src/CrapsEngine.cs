using System;
using System.Collections.Generic;
using System.Linq;

namespace NorvaDor
{
    /// <summary>
    /// Craps as a pure rules engine (no Unity, no networking).
    /// Line bets: Pass/Don't Pass pay 1:1, with odds behind them up to 3x the line bet, paid at true odds.
    /// Field, Place 6 and Place 8, and the Hard 4/6/8/10 hardway bets (a hardway stays up while it wins, and loses on 7
    /// or when its number rolls the easy way; Hard 4 and Hard 10 pay 7-for-1, Hard 6 and Hard 8 pay 9-for-1).
    /// Come-out rolls (point off): 7 or 11 pays the Pass Line; 2, 3 or 12 loses it (12 pushes the Don't Pass line);
    /// any other number becomes the point.
    /// With a point: rolling the point pays the Pass Line and its odds; a 7 is a seven-out and the dice pass on.
    /// </summary>
    public class CrapsEngine
    {
        /// <summary>Number of bet types; indices of <see cref="BetNames"/> follow CrapsBet's order:
        /// 0 Pass Line, 1 Don't Pass line, 2 Pass odds, 3 Don't Pass odds, 4 Field, 5 Place 6, 6 Place 8,
        /// 7 Hard 4, 8 Hard 6, 9 Hard 8, 10 Hard 10.</summary>
        public const int BetTypes = 11;

        /// <summary>
        /// Indexed by (int)CrapsBet, so the order must match the enum; Win and Lose build their
        /// result lines from it.
        /// </summary>
        public static readonly string[] BetNames =
        {
            "Pass Line", "Don't Pass", "Pass Odds", "Don't Pass Odds", "Field", "Place 6", "Place 8",
            "Hard 4", "Hard 6", "Hard 8", "Hard 10"
        };

        /// <summary>The hardway bets.</summary>
        public static readonly CrapsBet[] Hardways = { CrapsBet.Hard4, CrapsBet.Hard6, CrapsBet.Hard8, CrapsBet.Hard10 };

        /// <summary>Odds behind the line can be at most this multiple of the line bet.</summary>
        public const int MaxOddsMultiple = 3;

        public readonly List<CrapsPlayer> Players = new List<CrapsPlayer>();

        // Peer holding the dice; cleared on a seven-out, when passedFrom remembers who had them.
        private long holder;
        /// <summary>
        /// Lets the search for the next shooter start after the player who sevened out, even though
        /// holder is then 0.
        /// </summary>
        private long passedFrom;

        /// <summary>Point showing between throws; 0 while the next roll is a come-out.</summary>
        public int Point { get; private set; }

        /// <summary>The number a hardway bet is made on.</summary>
        public static int HardNumber(CrapsBet bet)
        {
            switch (bet) { case CrapsBet.Hard8: return 8; case CrapsBet.Hard6: return 6; case CrapsBet.Hard4: return 4; default: return 10; }
        }

        /// <summary>Hardway pay ratio: 7 for 1 on Hard 4 and Hard 10, 9 for 1 on Hard 6 and Hard 8.</summary>
        public static int HardPays(CrapsBet bet) { return bet == CrapsBet.Hard4 || bet == CrapsBet.Hard10 ? 7 : 9; }

        public CrapsPlayer PlayerFor(long peer)
        {
            // Null when the peer has never bet; a new player is only added by Bet.
            return Players.FirstOrDefault(p => p.Peer == peer);
        }

        public bool AnyBets { get { return Players.Any(p => p.HasAnyBet); } }

        /// <summary>The player who currently holds the dice (null when nobody with a line bet can shoot).</summary>
        public CrapsPlayer Shooter
        {
            get
            {
                if (Point != 0)
                {
                    // While a point is up the dice stay with the holder, even if that player no
                    // longer has a line bet.
                    return PlayerFor(holder);
                }

                // On a come-out the current holder keeps the dice only while they still have a
                // line bet down.
                var last = PlayerFor(holder);
                if (last != null && last.HasLineBet)
                {
                    return last;
                }

                // FindIndex gives -1 when nobody matches, so the search below then starts at
                // Players[0].
                int start = Players.FindIndex(p => p.Peer == (holder != 0 ? holder : passedFrom));
                // Walks every seat once, starting after the last shooter and wrapping around, so
                // with 3 players and start 2 it tries 0, 1, then 2.
                for (int i = 1; i <= Players.Count; i++)
                {
                    var cand = Players[(start + i + Players.Count) % Players.Count];
                    if (cand.HasLineBet)
                    {
                        return cand;
                    }
                }

                return null;
            }
        }

        public bool CanThrow(long peer)
        {
            var s = Shooter;
            return s != null && s.Peer == peer;
        }

        /// <summary>
        /// Rejects a bet for a human reason, or returns null when it can be made.
        /// </summary>
        public string WhyNot(long peer, CrapsBet bet, int coins, int unit, int maxUnits)
        {
            // A bet must be a positive whole number of units: with a unit of 10, 25 coins is
            // rejected.
            if (coins <= 0 || unit <= 0 || coins % unit != 0)
            {
                return "Wrong bet size.";
            }

            var p = PlayerFor(peer);
            // The limits below count what the player already has on this bet, not only the new
            // stake.
            int have = p == null ? 0 : p.On(bet);
            switch (bet)
            {
                case CrapsBet.Pass:
                case CrapsBet.DontPass:
                    if (Point != 0)
                    {
                        return "Line bets go down before the come-out roll.";
                    }

                    break;
                case CrapsBet.PassOdds:
                case CrapsBet.DontOdds:
                    if (Point == 0)
                    {
                        return "Odds can only be taken once there is a point.";
                    }

                    // Pass odds need a Pass Line bet and Don't Pass odds need a Don't Pass bet.
                    int line = p == null ? 0 : p.On(bet == CrapsBet.PassOdds ? CrapsBet.Pass : CrapsBet.DontPass);
                    if (line <= 0)
                    {
                        return "You need a " + (bet == CrapsBet.PassOdds ? "Pass Line" : "Don't Pass") + " bet to take odds on.";
                    }

                    // With a line bet of 20, odds can reach 60 in total, counting earlier odds.
                    if (have + coins > line * MaxOddsMultiple)
                    {
                        return "Odds are limited to " + MaxOddsMultiple + " times your line bet.";
                    }

                    // Odds return here, so only the multiple of the line bet limits them, not the
                    // table limit.
                    return null;
                case CrapsBet.Place6:
                case CrapsBet.Place8:
                    if (Point == 0)
                    {
                        return "Place bets go down once there is a point.";
                    }

                    break;
            }

            // Applies to the line, Field, place and hardway bets: with a unit of 10 and a maxUnits
            // of 5 a bet tops out at 50.
            if (have + coins > unit * maxUnits)
            {
                return "That bet is at the table limit.";
            }

            return null;
        }

        /// <summary>
        /// Only adds the stake; limits are checked by WhyNot, not here.
        /// </summary>
        public CrapsPlayer Bet(long peer, string name, CrapsBet bet, int coins)
        {
            var p = PlayerFor(peer);
            if (p == null)
            {
                p = new CrapsPlayer { Peer = peer, Name = name };
                Players.Add(p);
            }

            // The name is refreshed on every bet, so a renamed peer shows its latest name.
            p.Name = name;
            p.Bets[(int)bet] += coins;
            return p;
        }

        /// <summary>The most a bet can return, stake included.</summary>
        public static int MaxReturn(CrapsBet bet, int coins)
        {
            switch (bet)
            {
                case CrapsBet.PassOdds:
                    // The highest true-odds payout is 2:1 on 4 and 10, so the stake plus the win
                    // is at most 3x.
                    return coins * 3;
                case CrapsBet.Field:
                    // A 2 or a 12 pays 2-for-1, so the Field returns at most triple the stake.
                    return coins * 3;
                case CrapsBet.Place6:
                case CrapsBet.Place8:
                    // Integer division rounds down: 12 coins return 12 + 14 = 26.
                    return coins + coins * 7 / 6;
                case CrapsBet.Hard4:
                case CrapsBet.Hard6:
                case CrapsBet.Hard8:
                case CrapsBet.Hard10:
                    return coins + coins * HardPays(bet);
                default:
                    // Line bets and Don't Pass odds; on Don't Pass odds the best payout is 5:6 on
                    // 6 and 8, which stays under 2x.
                    return coins * 2;
            }
        }

        public CrapsRoll Roll(int d1, int d2)
        {
            var shooter = Shooter;
            if (shooter != null)
            {
                // Pins the dice to the shooter chosen before this throw, so the Shooter lookup
                // after a seven-out starts from them.
                holder = shooter.Peer;
            }

            var r = new CrapsRoll { D1 = d1, D2 = d2, ComeOut = Point == 0 };
            int sum = d1 + d2;
            // The point before this roll; all bets settle against it even though Point changes
            // further down.
            int point = Point;
            // ToList copies the list first, so settling a bet never changes the collection being
            // walked.
            foreach (var p in Players.Where(p => p.HasAnyBet).ToList())
            {
                var o = new CrapsOutcome { Player = p };
                if (p.On(CrapsBet.Field) > 0)
                {
                    // Every roll settles the Field, come-out rolls included; 5, 6, 7 and 8 lose
                    // it.
                    if (sum == 2 || sum == 3 || sum == 4 || sum == 9 || sum == 10 || sum == 11 || sum == 12)
                    {
                        // 2 and 12 both pay 2-for-1; the others 1-for-1.
                        Win(o, CrapsBet.Field, sum == 2 || sum == 12 ? 2 : 1, 1, true);
                    }
                    else
                    {
                        Lose(o, CrapsBet.Field);
                    }
                }

                // Hardways only work while a point is up; on a come-out they neither win nor lose.
                if (point != 0)
                {
                    foreach (CrapsBet hw in Hardways)
                    {
                        if (p.On(hw) <= 0)
                        {
                            continue;
                        }

                        int hard = HardNumber(hw);
                        if (sum == 7)
                        {
                            // Seven rolled either way kills every hardway on the table, Hard 4 and Hard 10 included.
                            Lose(o, hw);
                        }
                        else if (sum == hard)
                        {
                            if (d1 == d2)
                            {
                                // Hardway made: the bet stays up.
                                Win(o, hw, HardPays(hw), 1, false);
                            }
                            else
                            {
                                // The number rolled the easy way, such as 6 from 2 + 4, loses the
                                // hardway.
                                Lose(o, hw);
                            }
                        }
                    }
                }

                // On a come-out, 4 to 10 other than 7 leaves the line bets standing and sets the
                // point below.
                if (point == 0)
                {
                    if (sum == 7 || sum == 11)
                    {
                        if (p.On(CrapsBet.Pass) > 0) { Win(o, CrapsBet.Pass, 1, 1, true); }
                        if (p.On(CrapsBet.DontPass) > 0) { Lose(o, CrapsBet.DontPass); }
                    }
                    else if (sum == 2 || sum == 3 || sum == 12)
                    {
                        if (p.On(CrapsBet.Pass) > 0) { Lose(o, CrapsBet.Pass); }

                        if (p.On(CrapsBet.DontPass) > 0)
                        {
                            if (sum == 12) { Push(o, CrapsBet.DontPass); }
                            else { Win(o, CrapsBet.DontPass, 1, 1, true); }
                        }
                    }
                }
                else if (sum == point)
                {
                    if (p.On(CrapsBet.Pass) > 0) { Win(o, CrapsBet.Pass, 1, 1, true); }
                    if (p.On(CrapsBet.PassOdds) > 0) { Win(o, CrapsBet.PassOdds, OddsNum(point), OddsDen(point), true); }
                    if (p.On(CrapsBet.DontPass) > 0) { Lose(o, CrapsBet.DontPass); }
                    if (p.On(CrapsBet.DontOdds) > 0) { Lose(o, CrapsBet.DontOdds); }
                    // A point of 6 or 8 also pays the matching place bet.
                    PlaceHit(o, sum);
                }
                else if (sum == 7)
                {
                    if (p.On(CrapsBet.Pass) > 0) { Lose(o, CrapsBet.Pass); }
                    if (p.On(CrapsBet.PassOdds) > 0) { Lose(o, CrapsBet.PassOdds); }
                    if (p.On(CrapsBet.DontPass) > 0) { Win(o, CrapsBet.DontPass, 1, 1, true); }
                    // Don't Pass odds lay the true odds, so the ratio is flipped: on a point of 4,
                    // 30 coins win 15.
                    if (p.On(CrapsBet.DontOdds) > 0) { Win(o, CrapsBet.DontOdds, OddsDen(point), OddsNum(point), true); }
                    if (p.On(CrapsBet.Place6) > 0) { Lose(o, CrapsBet.Place6); }
                    if (p.On(CrapsBet.Place8) > 0) { Lose(o, CrapsBet.Place8); }
                }
                else
                {
                    // Any other number; only a 6 or an 8 pays a place bet, and it stays up.
                    PlaceHit(o, sum);
                }

                // Players whose bets were untouched by this roll are left out of the outcomes.
                if (o.Lines.Count > 0)
                {
                    r.Outcomes.Add(o);
                }
            }

            string what = "Rolled " + sum + " (" + d1 + " + " + d2 + ")";
            if (point == 0)
            {
                if (sum == 7 || sum == 11)
                {
                    r.Headline = what + ": a natural! The Pass Line wins.";
                }
                else if (sum == 2 || sum == 3 || sum == 12)
                {
                    r.Headline = what + ": craps. The Pass Line loses.";
                }
                else
                {
                    Point = sum;
                    r.NewPoint = sum;
                    r.Headline = what + ": the point is " + sum + ".";
                }
            }
            else if (sum == point)
            {
                Point = 0;
                r.PointMade = true;
                r.Headline = what + ": the point is made! The Pass Line wins.";
            }
            else if (sum == 7)
            {
                Point = 0;
                r.SevenOut = true;
                // Lets the Shooter search carry on from this player once holder is cleared.
                passedFrom = holder;
                holder = 0;
                r.Headline = what + ": seven out. The dice pass on.";
            }
            else
            {
                r.Headline = what + ". The point is still " + point + ".";
            }

            return r;
        }

        /// <summary>True odds numerator for a point: 4 and 10 pay 2:1, 5 and 9 pay 3:2, 6 and 8 pay 6:5.</summary>
        private static int OddsNum(int point)
        {
            // Any other value falls through to 6:5, so callers must pass only 6 or 8 to get it.
            return point == 4 || point == 10 ? 2 : point == 5 || point == 9 ? 3 : 6;
        }

        private static int OddsDen(int point)
        {
            return point == 4 || point == 10 ? 1 : point == 5 || point == 9 ? 2 : 5;
        }

        private static void PlaceHit(CrapsOutcome o, int sum)
        {
            // Place bets pay 7:6 and stay up; 6 coins win 7, and 5 coins win only 5 because of
            // rounding.
            if (sum == 6 && o.Player.On(CrapsBet.Place6) > 0) { Win(o, CrapsBet.Place6, 7, 6, false); }
            if (sum == 8 && o.Player.On(CrapsBet.Place8) > 0) { Win(o, CrapsBet.Place8, 7, 6, false); }
        }

        private static void Win(CrapsOutcome o, CrapsBet bet, int num, int den, bool comesDown)
        {
            int staked = o.Player.On(bet);
            // The product is taken in long so a large stake times the ratio cannot overflow before
            // the division; the result rounds down.
            int win = (int)((long)staked * num / den);
            // Paid counts coins handed back, stake included when the bet comes down, while Net
            // counts only the win.
            o.Paid += win + (comesDown ? staked : 0);
            o.Net += win;
            o.Lines.Add(BetNames[(int)bet] + " +" + win);
            if (comesDown)
            {
                o.Player.Bets[(int)bet] = 0;
            }
        }

        private static void Lose(CrapsOutcome o, CrapsBet bet)
        {
            int staked = o.Player.On(bet);
            o.Net -= staked;
            o.Lines.Add(BetNames[(int)bet] + " -" + staked);
            o.Lost.Add(bet);
            // The lost stake is not added to Paid; only Net and the Lost list record it.
            o.Player.Bets[(int)bet] = 0;
        }

        private static void Push(CrapsOutcome o, CrapsBet bet)
        {
            int staked = o.Player.On(bet);
            // The stake comes back with no change to Net.
            o.Paid += staked;
            o.Lines.Add(BetNames[(int)bet] + " pushes");
            o.Player.Bets[(int)bet] = 0;
        }
    }
}
