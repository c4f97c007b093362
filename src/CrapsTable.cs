/*
 * Runs a craps table in which the owning peer holds the only CrapsEngine and copies its state into
 * the table's ZDO keys, so every client can draw the point, the shooter, the seats, the chip piles
 * and its own options from those keys alone. Each player acts through the Host adapter that
 * BetPanel drives, and the adapter sends the Craps_Bet, Craps_Throw and Craps_Down RPCs to the
 * owner. The owner checks each request, refunds or pays coins, updates the engine and then calls
 * Publish. A throw sets the rolling flag, draws both dice and starts a timer. Update, on the
 * owner, calls Settle once the timer expires, and Settle resolves the roll and pays or tells each
 * player. When this instance has no engine, Update clears any leftover table keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BepInEx.Logging;
using UnityEngine;

namespace NorvaDor
{
    public partial class CrapsTable : CasinoTableBase
    {
        /// <summary>
        /// KeyPoint and KeyPointShown hold the same string, so the point that Update wipes is the
        /// same ZDO value that Publish writes.
        /// </summary>
        const string KeyPoint = "craps_point";
        const string KeyBets = "craps_bets";
        const string KeyShooter = "craps_shooter";
        const string KeyLast = "craps_last";
        internal const string KeyRolling = "craps_rolling";
        internal const string KeyRoll = "craps_roll";
        internal const string KeyPointShown = "craps_point";
        internal const string KeyPiles = "craps_piles";
        /// <summary>
        /// Shares the id space of panel cells and options with the CrapsBet indices 0–10, and is
        /// negative so it can never match a bet type.
        /// </summary>
        const int ThrowChoice = -1;         // player panel: throw the dice
        const int RollSeconds = 2;

        /// <summary>
        /// Dice are drawn only on the owner, inside RPC_Throw.
        /// </summary>
        readonly System.Random rng = new System.Random();
        /// <summary>
        /// Owner-side seat index per peer, filled in on a peer's first accepted bet; a missing
        /// entry or -1 means the peer has no seat and gets no piles drawn.
        /// </summary>
        readonly Dictionary<long, int> slots = new Dictionary<long, int>();

        CrapsEngine game;                   // host's simulation of the table
        /// <summary>
        /// Markers for bets lost on the last roll. Settle fills it, and the next bet or throw
        /// empties it.
        /// </summary>
        readonly List<BetPile> justLost = new List<BetPile>();
        bool rolling;
        int die1 = 1, die2 = 1;
        /// <summary>
        /// Goes up on every throw, so the published KeyRoll string changes even when two throws
        /// show the same faces.
        /// </summary>
        int rollCount;
        string lastHeadline = "";

        // The local player's bets, read back from the table.
        readonly int[] myBets = new int[11];

        protected override string TableName { get { return "Craps Table"; } }
        protected override int ConfiguredBet { get { return CasinoPlugin.CrapsBet.Value; } }
        /// <summary>
        /// Eight seat angles and radii, computed once from CrapsLayout when the class loads.
        /// </summary>
        internal static readonly float[] Seats = Enumerable.Range(0, 8).Select(
            i => CrapsLayout.SeatAngle(i)).ToArray();
        static readonly float[] Radii = Enumerable.Range(0, 8).Select(
            i => CrapsLayout.SeatRadius(i)).ToArray();
        protected override float[] SeatAngles { get { return Seats; } }
        protected override float[] SeatRadii { get { return Radii; } }
        /// <summary>
        /// Builds a new array on every access from CrapsLayout's seat coordinates.
        /// </summary>
        protected override Vector3[] SeatSpots
        {
            get
            {
                return Enumerable.Range(0, 8).Select(i =>
                    new Vector3(CrapsLayout.SeatX[i], 0f, CrapsLayout.SeatZ[i])).ToArray();
            }
        }
        /// <summary>
        /// Example: a seat at Z 0 and X 2 gets -90; a seat at Z 1.5 gets 180, and one at Z -1.5
        /// gets 0.
        /// </summary>
        protected override float[] SeatYaws
        {
            get
            {
                // Sideline seats turn to face the middle; the
                // rest face the felt directly.
                return Enumerable.Range(0, 8).Select(i =>
                    Mathf.Abs(CrapsLayout.SeatZ[i]) < 0.1f
                        ? (CrapsLayout.SeatX[i] > 0f ? -90f : 90f)
                        : (CrapsLayout.SeatZ[i] > 0f ? 180f : 0f)).ToArray();
            }
        }
        /// <summary>
        /// The table counts as busy while the owner has a roll pending or the engine holds any bet.
        /// </summary>
        protected override bool Busy { get { return rolling || (game != null && game.AnyBets); } }

        /// <summary>
        /// Twice the chip size; with the default of 25 the bank must cover 50.
        /// </summary>
        protected override int BankCoverNeeded { get { return nview.GetZDO().GetInt(KeyBet, 25) * 2; } }

        protected override void RegisterGameRpcs()
        {
            nview.Register<int, int, string, int>("Craps_Bet", RPC_Bet);
            nview.Register("Craps_Throw", RPC_Throw);
            nview.Register<int>("Craps_Down", RPC_Down);
        }

        /// <summary>
        /// Works out what the local player may do right now from the ZDO alone, so it runs on any
        /// client. Available and the panel rely on it, but RPC_Bet still checks each bet again on
        /// the owner. It returns an empty list while the dice are rolling.
        /// </summary>
        List<Option> Options(ZDO zdo)
        {
            var o = new List<Option>();
            if (zdo.GetInt(KeyRolling, 0) == 1) return o;       // no bets until the dice settle
            int unit = zdo.GetInt(KeyBet, 25);
            int point = zdo.GetInt(KeyPointShown, 0);
            long me = ZNet.GetUID();
            CrapsLayout.FindBets(zdo.GetString(KeyBets, ""), me, myBets);
            bool iHaveBets = myBets.Any(b => b > 0);

            long shooter = ShooterPeer(zdo);
            // A second path lets anyone with bets down throw when the shooter's peer has no player
            // id; RPC_Throw applies the same rule.
            if (shooter == me) o.Add(new Option { Choice = ThrowChoice, Label = "Throw the dice" });
            else if (shooter != 0 && iHaveBets && CasinoAccess.PlayerIdOfPeer(shooter) == 0)
                o.Add(new Option { Choice = ThrowChoice, Label = "Throw the dice (the shooter has gone)" });

            // Cap per bet spot: unit 25 with CrapsMaxChips 4 gives 100, so a spot is offered while
            // the player has less than 100 on it. A setting of 0 or less still allows one chip.
            int chip = unit * Mathf.Max(1, CasinoPlugin.CrapsMaxChips.Value);
            Action<CrapsBet, string> add = (bet, label) =>
            {
                int have = myBets[(int)bet];
                o.Add(new Option { Choice = (int)bet, Label = label + (have > 0 ? "  (" + have + " on it)" : "") });
            };
            if (point == 0)
            {
                if (myBets[(int)CrapsBet.Pass] < chip) add(CrapsBet.Pass, "Pass Line");
                if (myBets[(int)CrapsBet.DontPass] < chip) add(CrapsBet.DontPass, "Don't Pass");
            }
            else
            {
                // Odds up to three times the line bet, and place bets, once a point is set.
                int bp = myBets[(int)CrapsBet.Pass], bd = myBets[(int)CrapsBet.DontPass];
                // Example: with 50 on the Pass Line, pass odds stay on offer while less than 150
                // sits behind it.
                if (bp > 0 && myBets[(int)CrapsBet.PassOdds] < bp * 3) add(CrapsBet.PassOdds, "Odds behind the Pass Line");
                if (bd > 0 && myBets[(int)CrapsBet.DontOdds] < bd * 3) add(CrapsBet.DontOdds, "Odds behind Don't Pass");
                if (myBets[(int)CrapsBet.Place6] < chip) add(CrapsBet.Place6, "Place the 6");
                if (myBets[(int)CrapsBet.Place8] < chip) add(CrapsBet.Place8, "Place the 8");
            }
            // Field and hardway bets are offered whether or not a point is set, capped like the
            // other spots.
            if (myBets[(int)CrapsBet.Field] < chip) add(CrapsBet.Field, "Field");
            foreach (CrapsBet h in CrapsEngine.Hardways)
                if (myBets[(int)h] < chip) add(h, CrapsEngine.BetNames[(int)h]);
            return o;
        }

        // The shooter is stored as "peer|name", or empty.
        static long ShooterPeer(ZDO zdo)
        {
            string s = zdo.GetString(KeyShooter, "");
            int bar = s.IndexOf('|');
            long peer;
            // Gives 0 when there is no bar, when the bar comes first, or when the peer part does
            // not parse; "12345|name" gives 12345.
            return bar > 0 && long.TryParse(s.Substring(0, bar), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out peer) ? peer : 0;
        }

        static string ShooterName(ZDO zdo)
        {
            string s = zdo.GetString(KeyShooter, "");
            int bar = s.IndexOf('|');
            // Takes everything after the first bar, so a name may itself hold bars; gives an empty
            // string when no bar is present.
            return bar >= 0 ? s.Substring(bar + 1) : "";
        }

        protected override string GameHoverText(ZDO zdo)
        {
            var sb = new StringBuilder("Craps - " + zdo.GetInt(KeyBet, 25) + " coins a chip");
            int point = zdo.GetInt(KeyPointShown, 0);
            sb.Append("\nPoint: ").Append(point == 0 ? "off (come-out roll)" : point.ToString());
            string who = ShooterName(zdo);
            sb.Append("\nShooter: ").Append(who.Length > 0 ? who : "whoever bets the Pass Line first");
            string last = zdo.GetString(KeyLast, "");
            if (last.Length > 0) sb.Append('\n').Append(last);
            // While the dice are rolling, the player's bets and the shooter notice are left out
            // and the text stops early.
            if (zdo.GetInt(KeyRolling, 0) == 1) { sb.Append("\nThe dice are in the air..."); return sb.ToString(); }
            CrapsLayout.FindBets(zdo.GetString(KeyBets, ""),
                ZNet.GetUID(), myBets);
            var mine = new List<string>();
            for (int i = 0; i < myBets.Length; i++)
                if (myBets[i] > 0) mine.Add(CrapsEngine.BetNames[i] + " " + myBets[i]);
            if (mine.Count > 0) sb.Append("\nYour bets: ").Append(string.Join(", ", mine.ToArray()));
            if (ShooterPeer(zdo) == ZNet.GetUID()) sb.Append("\n<color=yellow>You're the shooter.</color>");
            sb.Append('\n').Append(UseKey).Append(" Open the table");
            return sb.ToString();
        }

        protected override void OnPlayerInteract(Player player, bool alt)
        {
            // Every use opens a fresh Host for this player over the shared cached layout, on an 8
            // by 5 grid.
            BetPanel.Open(new Host(this, player), Layout, Sx, Sy);
        }

        /// <summary>
        /// Matches the layout's columns 0–7 and rows 0–4.
        /// </summary>
        const float Sx = 8f, Sy = 5f;

        /// <summary>
        /// Reads the published flag rather than the owner-only rolling field, so it gives the right
        /// answer on clients too.
        /// </summary>
        bool Rolling { get { return nview != null && nview.IsValid() && nview.GetZDO().GetInt(KeyRolling, 0) == 1; } }

        // A player who throws closes the popup; once the roll
        // lands, reopen it for them so they see the outcome.
        bool reopening;

        /// <summary>
        /// The reopening flag keeps at most one Reopen coroutine running per table instance.
        /// </summary>
        void ReopenAfterRoll(Player player)
        {
            if (reopening) return;
            reopening = true;
            StartCoroutine(Reopen(player));
        }

        /// <summary>
        /// Waits up to 4 seconds for the roll flag to appear, then up to 10 seconds for it to
        /// clear, then 0.3 seconds more. If either wait times out it carries on anyway.
        /// </summary>
        System.Collections.IEnumerator Reopen(Player player)
        {
            // Wait for the host to take the throw, then for the roll to land.
            float deadline = Time.time + 4f;
            while (!Rolling && Time.time < deadline) yield return null;
            deadline = Time.time + 10f;
            while (Rolling && Time.time < deadline) yield return null;
            yield return new WaitForSeconds(0.3f);
            // Cleared before the checks below, so a later throw can schedule another reopen even
            // when this one opens nothing.
            reopening = false;

            // Skips reopening if the player has changed, a panel is already open, or the table no
            // longer qualifies under StillOpen.
            if (player == null || player != Player.m_localPlayer || BetPanel.IsOpen) yield break;
            var host = new Host(this, player);
            if (host.StillOpen()) BetPanel.Open(host, Layout, Sx, Sy);
        }

        // The felt: every bet spot plus Throw.
        static List<BetPanel.Cell> layout;
        /// <summary>
        /// Built on first use and then cached in a static field shared by every table. Each cell Id
        /// is the choice that Options and Host.Add compare against, and the throw cell uses
        /// ThrowChoice.
        /// </summary>
        static List<BetPanel.Cell> Layout
        {
            get
            {
                if (layout != null) return layout;
                Color hi = new Color(0.30f, 0.62f, 0.40f);
                Color grey = new Color(0.55f, 0.55f, 0.58f);
                layout = new List<BetPanel.Cell>
                {
                    new BetPanel.Cell { Id = 0, Label = "Pass Line",                X = 0, Y = 0, W = 4, Tint = hi },
                    new BetPanel.Cell { Id = 1, Label = "Don't Pass",               X = 4, Y = 0, W = 4, Tint = grey },
                    new BetPanel.Cell { Id = 2, Label = "Odds behind the Pass Line", X = 0, Y = 1, W = 4 },
                    new BetPanel.Cell { Id = 3, Label = "Odds behind Don't Pass",   X = 4, Y = 1, W = 4 },
                    new BetPanel.Cell { Id = 5, Label = "Place the 6",              X = 0, Y = 2, W = 2 },
                    new BetPanel.Cell { Id = 6, Label = "Place the 8",              X = 2, Y = 2, W = 2 },
                    new BetPanel.Cell { Id = 4, Label = "Field",                    X = 4, Y = 2, W = 4 },
                    new BetPanel.Cell { Id = 7,  Label = "Hard 4  (7:1)",           X = 0, Y = 3, W = 2, Tint = grey },
                    new BetPanel.Cell { Id = 8,  Label = "Hard 6  (9:1)",           X = 2, Y = 3, W = 2, Tint = grey },
                    new BetPanel.Cell { Id = 9,  Label = "Hard 8  (9:1)",           X = 4, Y = 3, W = 2, Tint = grey },
                    new BetPanel.Cell { Id = 10, Label = "Hard 10  (7:1)",          X = 6, Y = 3, W = 2, Tint = grey },
                    new BetPanel.Cell { Id = ThrowChoice, Label = "Throw the dice", X = 2, Y = 4, W = 4,
                        Tint = new Color(0.95f, 0.75f, 0.30f) },
                };
                return layout;
            }
        }

        struct Option { public int Choice; public string Label; }

        /// <summary>
        /// Adapter that BetPanel calls. Each member reads the ZDO again and falls back to empty
        /// values once the table's network view is gone.
        /// </summary>
        sealed class Host : BetPanel.IHost, BetPanel.IPickUp
        {
            readonly CrapsTable table;
            readonly Player player;

            public Host(CrapsTable table, Player player)
            {
                this.table = table;
                this.player = player;
            }

            ZDO Zdo
            {
                get
                {
                    if (table == null || table.nview == null || !table.nview.IsValid()) return null;
                    return table.nview.GetZDO();
                }
            }

            public string Title
            {
                get { return "Craps - " + (Zdo != null ? Zdo.GetInt("casino_bet", 25) : 0) + " coins a chip"; }
            }

            public bool CanTakeBack { get { return true; } }

            public void ClearMine()
            {
                // The -1 asks the owner to take down every bet that may come off.
                if (Zdo != null) table.nview.InvokeRPC("Craps_Down", -1);
            }

            public void Remove(int id)
            {
                // Sends a pick-up only when the local player has at least one whole chip on that
                // spot.
                if (Zdo == null || id < 0 || id >= 11 || Chips(id) <= 0) return;
                table.nview.InvokeRPC("Craps_Down", id);
            }

            public string Status()
            {
                ZDO zdo = Zdo;
                if (zdo == null) return "";
                int point = zdo.GetInt(KeyPointShown, 0);
                string who = ShooterName(zdo);
                string line = "Point: " + (point == 0 ? "off" : point.ToString())
                    + "   Shooter: " + (who.Length > 0 ? who : "first on the Pass Line");
                if (zdo.GetInt(KeyRolling, 0) == 1) return line + "   The dice are in the air...";
                string last = zdo.GetString(KeyLast, "");
                return last.Length > 0 ? line + "\n" + last : line;
            }

            /// <summary>
            /// Converts coins to whole chips by integer division: 60 coins at a unit of 25 shows as
            /// 2. A unit of 0 or less is treated as 1.
            /// </summary>
            public int Chips(int id)
            {
                ZDO zdo = Zdo;
                if (zdo == null || id < 0 || id >= 11) return 0;
                CrapsLayout.FindBets(zdo.GetString(KeyBets, ""), ZNet.GetUID(), table.myBets);
                int unit = Math.Max(1, zdo.GetInt("casino_bet", 25));
                return table.myBets[id] / unit;
            }

            public bool Available(int id)
            {
                ZDO zdo = Zdo;
                return zdo != null && table.Options(zdo).Any(o => o.Choice == id);
            }

            /// <summary>
            /// A throw closes the panel and arranges for it to reopen after the roll. A bet takes
            /// the stake from the player first, then sends it with the nearest seat; RPC_Bet
            /// refunds it for each rejection it checks.
            /// </summary>
            public void Add(int id)
            {
                if (Zdo == null || player == null || !Available(id)) return;
                if (id == ThrowChoice)
                {
                    table.nview.InvokeRPC("Craps_Throw");
                    BetPanel.Close();
                    table.ReopenAfterRoll(player);
                    return;
                }
                int stake;
                if (!table.TakeStake(player, out stake)) return;
                table.nview.InvokeRPC("Craps_Bet", id, stake, player.GetPlayerName(), table.NearestSeat(player));
                table.LocalSound(CasinoSound.Bet);
            }

            /// <summary>
            /// Returning false closes the panel. A roll in progress also schedules the reopen, and
            /// 25 is the squared distance, so a player more than 5 units away loses the panel.
            /// </summary>
            public bool StillOpen()
            {
                if (table == null || Zdo == null || player == null || player != Player.m_localPlayer || player.IsDead())
                    return false;
                if (Zdo.GetInt(KeyRolling, 0) == 1)
                {
                    table.ReopenAfterRoll(player);
                    return false;
                }
                if ((player.transform.position - table.transform.position).sqrMagnitude > 25f) return false;
                if (CasinoPlugin.RequireSeated.Value && !player.IsSitting() && !player.IsAttached()) return false;
                return true;
            }
        }

        void Update()
        {
            // Only the owner simulates the game; other peers just read the keys.
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;
            ZDO zdo = nview.GetZDO();
            // This instance holds no engine, so any bets, point or rolling flag left in the ZDO
            // are cleared and the reason is left in KeyLast.
            if (game == null)
            {
                // Without a running game, any leftover table state is wiped.
                if (zdo.GetString(KeyBets, "").Length > 0
                    || zdo.GetInt(KeyPoint, 0) != 0 || zdo.GetInt(KeyRolling, 0) != 0)
                {
                    zdo.Set(KeyBets, "");
                    zdo.Set(KeyPoint, 0);
                    zdo.Set(KeyRolling, 0);
                    zdo.Set(KeyShooter, "");
                    zdo.Set(KeyPiles, "");
                    zdo.Set(KeySeats, "");
                    zdo.Set(KeyLast, "The previous game was abandoned.");
                }
                HouseRelease();
                return;
            }
            // Settle stops the timer itself, so it runs once per throw.
            if (rolling && TimerExpired()) { Settle(); return; }
            if (!rolling && !game.AnyBets) HouseRelease();
        }

        // A player panel bet: [betType, coins, name, chair]. An unknown
        // betType is refunded like any other rejected bet.
        void RPC_Bet(long sender, int betType, int coins, string playerName, int chair)
        {
            // Checks run in order: owner, bet type, rolling, chip size, engine rules, house cover.
            // Each rejection except the last refunds the stake.
            if (!nview.IsOwner()) return;
            int unit = nview.GetZDO().GetInt(KeyBet, 25);
            if (betType < 0 || betType >= 11)
                { Refund(sender, coins, "Stake returned."); return; }
            if (rolling) { Refund(sender, coins, "The dice are in the air, stake returned."); return; }
            // Each RPC carries exactly one chip, so several chips on a spot arrive as separate
            // bets.
            if (coins != unit)
                { Refund(sender, coins, "Wrong bet size, stake returned."); return; }

            // The engine is created on the first bet that passes the checks above, before the
            // engine's own rules are checked.
            if (game == null) game = new CrapsEngine();
            CrapsBet bet = (CrapsBet)betType;
            string why = game.WhyNot(sender, bet, coins,
                unit, Mathf.Max(1, CasinoPlugin.CrapsMaxChips.Value));
            if (why != null) { Refund(sender, coins, why + " Stake returned."); return; }

            // The house must be able to cover the most this bet could return; if it cannot, the
            // bet is not placed.
            if (!HouseTake(sender, coins, CrapsEngine.MaxReturn(bet, coins))) return;
            game.Bet(sender, playerName, bet, coins);
            // A peer without a seat gets one, avoiding the seats already taken.
            if (!slots.ContainsKey(sender) || slots[sender] < 0)
            {
                var used = game.Players.Where(p => p.HasAnyBet && p.Peer != sender
                    && slots.ContainsKey(p.Peer)).Select(p => slots[p.Peer]).ToList();
                // Picks one of the 8 seats, given the player's chosen chair and the seats already
                // in use.
                slots[sender] = CardTables.AssignSlot(used, chair, 8);
            }
            justLost.Clear();                     // a new bet clears the lost piles
            Publish();
            Sound(CasinoSound.Bet);
        }

        // A player panel pick-up: betType is the CrapsBet to take down,
        // or -1 for every bet that may come off.
        void RPC_Down(long sender, int betType)
        {
            // Pick-ups are handled only by the owner and only once an engine exists.
            if (!nview.IsOwner() || game == null) return;
            if (rolling) { Tell(sender, "The dice are in the air."); return; }
            int unit = nview.GetZDO().GetInt(KeyBet, 25);
            int total;
            if (betType < 0)
            {
                total = game.TakeAllDown(sender, unit);
                // A total of 0 or less means nothing was taken down; the message then tells apart
                // having bets that may not come off and having none at all.
                if (total <= 0)
                {
                    var p = game.PlayerFor(sender);
                    Tell(sender, p != null && (p.HasAnyBet)
                        ? "Nothing you have down can come off right now."
                        : "You have no bets down.");
                    return;
                }
            }
            else
            {
                // Indices past the last bet type are dropped without a reply.
                if (betType >= 11) return;
                string why = game.WhyNotDown(sender, (CrapsBet)betType, unit);
                if (why != null) { Tell(sender, why); return; }
                total = game.TakeDown(sender, (CrapsBet)betType, unit);
            }
            // Pays back the coins taken down, then publishes so the piles shrink at once.
            Pay(sender, total, "Picked up " + total.ToString("N0") + " coins.");
            Publish();
            Sound(sender, CasinoSound.Bet);
        }

        void RPC_Throw(long sender)
        {
            // A second throw during a roll is ignored without a reply.
            if (!nview.IsOwner() || rolling) return;
            CrapsPlayer sh = game != null ? game.Shooter : null;
            if (sh == null)
            {
                Tell(sender, "Nobody can throw until someone bets the Pass Line or Don't Pass.");
                return;
            }
            // The sender may stand in for the shooter only if the shooter's peer has no player id
            // and the sender has a bet down.
            if (sh.Peer != sender)      // orphan shooter: any player with a bet may throw
            {
                var mine = game.PlayerFor(sender);
                if (CasinoAccess.PlayerIdOfPeer(sh.Peer) != 0 || mine == null || !mine.HasAnyBet)
                { Tell(sender, "Only the shooter, " + sh.Name + ", can throw."); return; }
            }
            // The dice are drawn now but only resolved in Settle after RollSeconds. Publish
            // therefore sends KeyRolling 1 together with the new faces, and bets stay closed until
            // then.
            rolling = true;
            die1 = rng.Next(1, 7);
            die2 = rng.Next(1, 7);
            rollCount++;
            justLost.Clear();
            StartTimer(RollSeconds);
            Publish();
            foreach (var pl in game.Players) Tell(pl.Peer, "No more bets! " + sh.Name + " throws the dice.");
        }

        void Settle()
        {
            StopTimer();
            rolling = false;
            int unit = nview.GetZDO().GetInt(KeyBet, 25);
            // The engine resolves the roll drawn in RPC_Throw; the payouts depend on its Outcomes
            // and Headline.
            CrapsRoll roll = game.Roll(die1, die2);
            lastHeadline = roll.Headline;
            justLost.Clear();
            // Each lost bet of a seated player leaves a 3-coin marker with state L on that seat's
            // spot; unseated players leave no marker.
            foreach (CrapsOutcome o in roll.Outcomes)
                if (slots.TryGetValue(o.Player.Peer, out int lostSeat) && lostSeat >= 0)
                    foreach (CrapsBet lost in o.Lost)
                        justLost.Add(new BetPile
                        {
                            Slot = CrapsLayout.Key(lostSeat, lost),
                            Coins = 3, State = 'L',
                        });
            // Publishes before any payout, so a failing payout cannot hold back the new table
            // state.
            Publish();              // shows this roll's lost piles
            foreach (CrapsOutcome o in roll.Outcomes)
            {
                // One failing payout must not stop the others.
                try
                {
                    string msg = roll.Headline + "\n" + string.Join(", ", o.Lines.ToArray())
                        + (o.Net > 0 ? "\nYou're up " + o.Net + " on that roll."
                           : o.Net < 0 ? "\nYou're down " + (-o.Net) + " on that roll." : "");
                    if (o.Paid > 0) Pay(o.Player.Peer, o.Paid, msg);
                    else Tell(o.Player.Peer, msg);
                    Won(o.Player.Peer, o.Net);
                    // A big win needs a net gain of at least five chips; at a unit of 25 that is
                    // 125.
                    if (o.Net > 0) Sound(o.Player.Peer, o.Net >= unit * 5 ? CasinoSound.BigWin : CasinoSound.Win);
                    else if (o.Net < 0) Sound(o.Player.Peer, CasinoSound.Lose);
                }
                catch (Exception e) { CasinoPlugin.Log.LogError("Craps payout failed: " + e); }
            }
            // With no bets left, the house hold is released right after the payouts.
            if (!game.AnyBets) HouseRelease();
            try
            {
                Announce(roll.Headline);
            }
            catch (Exception e) { CasinoPlugin.Log.LogError("Craps announce failed: " + e); }
        }

        // Mirror the engine state into the table's ZDO for every client.
        void Publish()
        {
            // Writes every shared key from the engine. It needs a non-null game, which each caller
            // has already ensured.
            ZDO zdo = nview.GetZDO();
            int unit = zdo.GetInt(KeyBet, 25);
            zdo.Set(KeyPointShown, game.Point);
            zdo.Set(KeyBets, CrapsLayout.EncodeBets(game.Players));
            zdo.Set(KeyRolling, rolling ? 1 : 0);
            zdo.Set(KeyRoll, rollCount + "," + die1 + "," + die2);
            zdo.Set(KeyLast, lastHeadline);
            CrapsPlayer sh = game.Shooter;
            // Written in the peer|name form that ShooterPeer and ShooterName read back, using
            // invariant culture so the number parses the same on every client.
            zdo.Set(KeyShooter, sh != null ? sh.Peer.ToString(CultureInfo.InvariantCulture) + "|" + sh.Name : "");
            // Only players with bets down are seated.
            zdo.Set(KeySeats, BetPiles.EncodeSeats(game.Players.Where(p => p.HasAnyBet)
                .Select(p => new SeatInfo
                {
                    Peer = p.Peer,
                    Slot = slots.TryGetValue(p.Peer, out int s) ? s : -1,
                    Flags = "",
                })));
            // Each seated player's bets; the last roll's lost piles fill spots left empty.
            var piles = new List<BetPile>();
            // Live bets become S piles sized by PileCoins, and odds piles are marked silver.
            // Players with no seat get no piles.
            foreach (var pl in game.Players)
                if (slots.TryGetValue(pl.Peer, out int seat) && seat >= 0)
                    for (int i = 0; i < pl.Bets.Length; i++)
                        if (pl.Bets[i] > 0)
                        {
                            var b = (CrapsBet)i;
                            piles.Add(new BetPile
                            {
                                Slot = CrapsLayout.Key(seat, b),
                                Coins = CrapsLayout.PileCoins(pl.Bets[i], unit),
                                State = 'S', Silver = b == CrapsBet.PassOdds || b == CrapsBet.DontOdds,
                            });
                        }
            // A lost marker is kept only where no live pile shares its slot; if a player has bet
            // Field again, the live Field pile hides that seat's lost Field marker.
            piles.AddRange(justLost.Where(l => !piles.Any(p => p.Slot == l.Slot)));
            zdo.Set(KeyPiles, BetPiles.Encode(piles));
        }

    }
}
