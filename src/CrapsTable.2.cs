/*
 * Runs a craps game at one table: the owner of the network view keeps a CrapsEngine, accepts bets
 * and throws through two RPCs, and mirrors the whole game into ZDO entries that every client
 * reads. Clients build their menu, hover text and bet panel only from those entries, decoding
 * their own stakes with CrapsLayout.FindBets into the shared myBets array. A throw sets the
 * rolling flag, draws both dice and starts a timer. Update on the owner calls Settle when that
 * timer runs out; Settle scores the roll, publishes the felt and then pays each player. Publish
 * must follow every change to engine state, since the ZDO is the only route by which clients learn
 * of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace NorvaDor
{
    public partial class CrapsTable : CasinoTableBase
    {
        /// <summary>
        /// Holds 0 while the point is off and the point number otherwise; KeyPointShown below names
        /// the same entry, so both read one value.
        /// </summary>
        private const string KeyPoint = "craps_point";     // 0 off, else 4-10
        private const string KeyBets = "craps_bets";
        /// <summary>
        /// Publish writes the shooter's peer in invariant digits, a bar, then his name; it is empty
        /// when the engine has no shooter.
        /// </summary>
        private const string KeyShooter = "craps_shooter"; // peer|name, "" if nobody
        private const string KeyLast = "craps_last";
        internal const string KeyRolling = "craps_rolling";
        /// <summary>
        /// Holds "count,die1,die2"; the count rises on every throw, so two throws with the same
        /// faces still give different strings.
        /// </summary>
        internal const string KeyRoll = "craps_roll";
        internal const string KeyPointShown = "craps_point";
        internal const string KeyPiles = "craps_piles";

        /// <summary>
        /// Menu and panel id for the throw; -1 cannot clash with a bet index, which runs from 0 to
        /// 10.
        /// </summary>
        private const int ThrowChoice = -1;
        /// <summary>
        /// Seconds between the throw and Settle, while the dice are shown in the air.
        /// </summary>
        private const int RollSeconds = 2;

        /// <summary>
        /// Exists only on the owner and only after the first bet arrives; while it is null, Update
        /// clears any leftover game state from the ZDO.
        /// </summary>
        private CrapsEngine game;
        /// <summary>
        /// True from RPC_Throw until Settle; bets and further throws are refused meanwhile.
        /// </summary>
        private bool rolling;
        private int rollCount;
        private readonly System.Random rng = new System.Random();
        // seat slots for the felt piles
        private readonly Dictionary<long, int> slots = new Dictionary<long, int>();
        /// <summary>
        /// Marker piles for bets the last roll lost; any new bet or throw clears them, so they show
        /// only between a settle and the next action.
        /// </summary>
        private readonly List<BetPile> justLost = new List<BetPile>();
        /// <summary>
        /// Faces drawn by RPC_Throw and kept for Settle and Publish; both start at 1.
        /// </summary>
        private int die1 = 1, die2 = 1;
        private string lastHeadline = "";
        /// <summary>
        /// Scratch array of 11 entries indexed by CrapsBet, filled by FindBets with the local
        /// peer's coins per bet; Options, GameHoverText and Host.Chips each refill it before
        /// reading it.
        /// </summary>
        private readonly int[] myBets = new int[11];

        protected override string TableName { get { return "Craps Table"; } }
        protected override int ConfiguredBet { get { return CasinoPlugin.CrapsBet.Value; } }
        protected override float[] SeatAngles { get { return Seats; } }
        protected override float[] SeatRadii { get { return Radii; } }
        // seats are spots around the layout, not stools
        protected override Vector3[] SeatSpots { get { return Enumerable.Range(0, 8)
            .Select(i => new Vector3(CrapsLayout.SeatX[i], 0f, CrapsLayout.SeatZ[i])).ToArray(); } }
        // degrees, facing the layout
        protected override float[] SeatYaws { get { return Enumerable.Range(0, 8).Select(i => Mathf.Abs(CrapsLayout.SeatZ[i]) < 0.1f
            ? (CrapsLayout.SeatX[i] > 0 ? -90f : 90f)
            : (CrapsLayout.SeatZ[i] > 0 ? 180f : 0f)).ToArray(); } }
        /// <summary>
        /// The table counts as busy while the dice roll or while any player still has chips down.
        /// </summary>
        protected override bool Busy { get { return rolling || (game != null && game.AnyBets); } }
        /// <summary>
        /// Twice the chip size, which defaults to 25: a 25 chip needs 50 in cover.
        /// </summary>
        protected override int BankCoverNeeded { get { return nview.GetZDO().GetInt(KeyBet, 25) * 2; } }

        internal static readonly float[] Seats = Enumerable.Range(0, 8).Select(CrapsLayout.SeatAngle).ToArray();
        private static readonly float[] Radii = Enumerable.Range(0, 8).Select(CrapsLayout.SeatRadius).ToArray();

        protected override void RegisterGameRpcs()
        {
            // The bet RPC carries bet type, coins, player name and nearest chair, in the order
            // RPC_Bet takes them.
            nview.Register<int, int, string, int>("Craps_Bet", RPC_Bet);
            nview.Register("Craps_Throw", RPC_Throw);
        }

        /// <summary>The menu a player would see: throw first if the dice are his, otherwise each open bet as its own line.</summary>
        private List<Option> Options(ZDO zdo)
        {
            var opts = new List<Option>();
            // Nothing is offered while the dice roll, so the panel has no cell to press.
            if (zdo.GetInt(KeyRolling, 0) == 1) return opts;
            int chip = zdo.GetInt(KeyBet, 25);
            int point = zdo.GetInt(KeyPoint, 0);
            long me = ZNet.GetUID();
            // Refills the shared myBets with this peer's coins per bet, decoded from the published
            // bet string.
            CrapsLayout.FindBets(zdo.GetString(KeyBets, ""), me, myBets);
            bool iHaveBets = myBets.Any(b => b > 0);

            // The throw follows the dice: the shooter's own, or anyone's with a bet down once
            // the shooter has left. The test is which peer is on the dice, never whether he has
            // bet, so the table's clients and its host read the stick the same way.
            long shooter = ShooterPeer(zdo);
            if (shooter == me)
            {
                opts.Add(new Option { Choice = ThrowChoice, Label = "Throw the dice" });
            }
            else if (shooter != 0 && iHaveBets && CasinoAccess.PlayerIdOfPeer(shooter) == 0)
            {
                // walking off with the stick must never stop the game
                opts.Add(new Option { Choice = ThrowChoice, Label = "Throw the dice (the shooter has gone)" });
            }

            // Each bet is capped at the chip times the configured maximum, never less than one
            // chip; with a 25 chip and a maximum of 4 the cap is 100, and a bet is offered only
            // while its stake is under that.
            int cap = chip * Mathf.Max(1, CasinoPlugin.CrapsMaxChips.Value);
            Action<CrapsBet, string> add = (bet, label) =>
            {
                // The label shows coins already on the bet, e.g. "Field  (50 on it)".
                int have = myBets[(int)bet];
                opts.Add(new Option { Choice = (int)bet,
                    Label = label + (have > 0 ? "  (" + have + " on it)" : "") });
            };

            // With the point off only the two line bets open; once a point is set, odds and place
            // bets open and the line bets are no longer offered.
            if (point == 0)
            {
                if (myBets[(int)CrapsBet.Pass] < cap) add(CrapsBet.Pass, "Pass Line");
                if (myBets[(int)CrapsBet.DontPass] < cap) add(CrapsBet.DontPass, "Don't Pass");
            }
            else
            {
                int passAmt = myBets[(int)CrapsBet.Pass], dontAmt = myBets[(int)CrapsBet.DontPass];
                // Odds open only behind a line bet already down, up to three times its stake: 25
                // on the Pass Line allows odds while they total under 75.
                if (passAmt > 0 && myBets[(int)CrapsBet.PassOdds] < passAmt * 3)
                    add(CrapsBet.PassOdds, "Odds behind the Pass Line");
                if (dontAmt > 0 && myBets[(int)CrapsBet.DontOdds] < dontAmt * 3)
                    add(CrapsBet.DontOdds, "Odds behind Don't Pass");
                if (myBets[(int)CrapsBet.Place6] < cap) add(CrapsBet.Place6, "Place the 6");
                if (myBets[(int)CrapsBet.Place8] < cap) add(CrapsBet.Place8, "Place the 8");
            }
            // Field and every hardway stay open on every roll, each under the same cap.
            if (myBets[(int)CrapsBet.Field] < cap) add(CrapsBet.Field, "Field");
            foreach (CrapsBet h in CrapsEngine.Hardways)
                if (myBets[(int)h] < cap) add(h, CrapsEngine.BetNames[(int)h]);
            return opts;
        }

        // Peer and name of the shooter, kept in one string as "peer|name".
        private static long ShooterPeer(ZDO zdo)
        {
            // The bar must follow at least one character, so an empty, bar-less or unparsable
            // entry gives peer 0, which Options reads as no shooter.
            string s = zdo.GetString(KeyShooter, ""); int bar = s.IndexOf('|');
            return bar > 0 && long.TryParse(s.Substring(0, bar), System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out long peer) ? peer : 0;
        }
        private static string ShooterName(ZDO zdo)
        {
            // Takes everything after the first bar, so a name holding a bar keeps it; with no bar
            // the name is empty.
            string s = zdo.GetString(KeyShooter, ""); int bar = s.IndexOf('|');
            return bar < 0 ? "" : s.Substring(bar + 1);
        }

        protected override string GameHoverText(ZDO zdo)
        {
            // Hover text is built only from the ZDO, so the owner and clients show the same state.
            int chip = zdo.GetInt(KeyBet, 25), point = zdo.GetInt(KeyPoint, 0);
            string shooter = ShooterName(zdo);
            string last = zdo.GetString(KeyLast, "");
            var sb = new StringBuilder("Craps - " + chip + " coins a chip");
            sb.Append("\nPoint: ").Append(point == 0 ? "off (come-out roll)" : point.ToString());
            sb.Append("\nShooter: ").Append(shooter.Length > 0 ? shooter
                : "whoever bets the Pass Line first");
            if (last.Length > 0) sb.Append('\n').Append(last);
            // While rolling the text stops here, leaving out the player's bets and the use prompt.
            if (zdo.GetInt(KeyRolling, 0) == 1) { sb.Append("\nThe dice are in the air..."); return sb.ToString(); }

            CrapsLayout.FindBets(zdo.GetString(KeyBets, ""), ZNet.GetUID(), myBets);
            var mine = new List<string>();
            for (int b = 0; b < myBets.Length; b++)
                if (myBets[b] > 0) mine.Add(CrapsEngine.BetNames[b] + " " + myBets[b]);
            if (mine.Count > 0) sb.Append("\nYour bets: ").Append(string.Join(", ", mine.ToArray()));
            if (ShooterPeer(zdo) == ZNet.GetUID())
                sb.Append("\n<color=yellow>You're the shooter.</color>");
            sb.Append('\n').Append(UseKey).Append(" Open the table");
            return sb.ToString();
        }

        protected override void OnPlayerInteract(Player player, bool alt)
        {
            // Each interaction makes a new Host bound to this table and player; the panel draws
            // the shared static grid.
            BetPanel.Open(new Host(this, player), Layout, 8f, 5f);
        }

        /// <summary>
        /// Choice is a CrapsBet index or ThrowChoice; Label is the menu text.
        /// </summary>
        private struct Option { public int Choice; public string Label; }

        /// <summary>
        /// The bet panel's grid: one cell per bet, and the throw below them.
        /// </summary>
        private static List<BetPanel.Cell> layout;
        private static List<BetPanel.Cell> Layout
        {
            get
            {
                // Built once and shared by every table, since it holds only ids, labels, positions
                // and tints.
                if (layout != null) return layout;
                Color win = new Color(0.30f, 0.62f, 0.40f), dark = new Color(0.55f, 0.55f, 0.58f);
                // Cells sit on an eight-column grid with X and W in columns and Y in rows; row 4
                // holds the throw.
                layout = new List<BetPanel.Cell>
                {
                    new BetPanel.Cell { Id = (int)CrapsBet.Pass,     Label = "Pass Line",               X = 0, Y = 0, W = 4, Tint = win },
                    new BetPanel.Cell { Id = (int)CrapsBet.DontPass, Label = "Don't Pass",              X = 4, Y = 0, W = 4, Tint = dark },
                    new BetPanel.Cell { Id = (int)CrapsBet.PassOdds, Label = "Odds behind the Pass Line", X = 0, Y = 1, W = 4 },
                    new BetPanel.Cell { Id = (int)CrapsBet.DontOdds, Label = "Odds behind Don't Pass",  X = 4, Y = 1, W = 4 },
                    new BetPanel.Cell { Id = (int)CrapsBet.Place6,   Label = "Place the 6",             X = 0, Y = 2, W = 2 },
                    new BetPanel.Cell { Id = (int)CrapsBet.Place8,   Label = "Place the 8",             X = 2, Y = 2, W = 2 },
                    new BetPanel.Cell { Id = (int)CrapsBet.Field,    Label = "Field",                   X = 4, Y = 2, W = 4 },
                    new BetPanel.Cell { Id = (int)CrapsBet.Hard4,    Label = "Hard 4  (7:1)",           X = 0, Y = 3, W = 2, Tint = dark },
                    new BetPanel.Cell { Id = (int)CrapsBet.Hard6,    Label = "Hard 6  (9:1)",           X = 2, Y = 3, W = 2, Tint = dark },
                    new BetPanel.Cell { Id = (int)CrapsBet.Hard8,    Label = "Hard 8  (9:1)",           X = 4, Y = 3, W = 2, Tint = dark },
                    new BetPanel.Cell { Id = (int)CrapsBet.Hard10,   Label = "Hard 10  (7:1)",          X = 6, Y = 3, W = 2, Tint = dark },
                    new BetPanel.Cell { Id = ThrowChoice, Label = "Throw the dice", X = 2, Y = 4, W = 4,
                        Tint = new Color(0.95f, 0.75f, 0.3f) },
                };
                return layout;
            }
        }

        // --- The state machine, run by the table's owner -------------------------

        private void Update()
        {
            // Only the owner runs the game; every other client only reads the ZDO.
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;
            ZDO zdo = nview.GetZDO();

            if (game == null)
            {
                // The ZDO can show bets, a point or a roll while this instance has no engine;
                // those entries are wiped and a note left in the last-roll line, so no client
                // keeps seeing a game that nothing here can settle.
                if (zdo.GetString(KeyBets, "").Length > 0 || zdo.GetInt(KeyPoint, 0) != 0 || zdo.GetInt(KeyRolling, 0) != 0)
                {
                    zdo.Set(KeyBets, ""); zdo.Set(KeyPoint, 0); zdo.Set(KeyRolling, 0);
                    zdo.Set(KeyShooter, ""); zdo.Set(KeyPiles, ""); zdo.Set(KeySeats, "");
                    zdo.Set(KeyLast, "The previous game was abandoned.");
                }
                // HouseRelease is called on every frame with no engine, and below whenever no roll
                // is pending and no bets stand.
                HouseRelease();
                return;
            }
            if (rolling && TimerExpired()) { Settle(); return; }
            if (!rolling && !game.AnyBets) HouseRelease();
        }

        // --- Bets ----------------------------------------------------------------

        private void RPC_Bet(long sender, int betType, int coins, string playerName, int chair)
        {
            if (!nview.IsOwner()) return;
            int chip = nview.GetZDO().GetInt(KeyBet, 25);
            // Each rejection refunds the coins, because Host.Add takes the stake from the player
            // before it sends this RPC.
            if (betType < 0 || betType >= 11) { Refund(sender, coins, "Stake returned."); return; }
            if (rolling) { Refund(sender, coins, "The dice are in the air, stake returned."); return; }
            // A bet must be exactly one chip: with a 25 chip, 50 coins is refunded whole.
            if (coins != chip) { Refund(sender, coins, "Wrong bet size, stake returned."); return; }
            // The engine is created by the first bet that passes the checks above; WhyNot then
            // applies the per-bet rules, with the same floor of one chip on the maximum that
            // Options uses.
            if (game == null) game = new CrapsEngine();

            var bet = (CrapsBet)betType;
            string denied = game.WhyNot(sender, bet, coins, chip, Mathf.Max(1, CasinoPlugin.CrapsMaxChips.Value));
            if (denied != null) { Refund(sender, coins, denied + " Stake returned."); return; }
            // HouseTake gets the stake and the bet's largest possible return from MaxReturn; when
            // it returns false this method stops without recording the bet and refunds nothing
            // here.
            if (!HouseTake(sender, coins, CrapsEngine.MaxReturn(bet, coins))) return;

            game.Bet(sender, playerName, bet, coins);
            // A slot is chosen once per peer, avoiding slots of other players who have chips down;
            // slots of players without bets count as free.
            if (!slots.ContainsKey(sender) || slots[sender] < 0)
            {
                var taken = game.Players.Where(p => p.HasAnyBet && p.Peer != sender && slots.ContainsKey(p.Peer))
                    .Select(p => slots[p.Peer]).ToList();
                slots[sender] = CardTables.AssignSlot(taken, chair, 8);
            }
            // A new bet clears the loss markers, so the felt shows only standing bets.
            justLost.Clear();
            Publish();
            Sound(CasinoSound.Bet);
        }

        // --- The throw and the settling ------------------------------------------

        private void RPC_Throw(long sender)
        {
            // A throw that arrives while the dice are in the air is ignored without a message.
            if (!nview.IsOwner() || rolling) return;
            CrapsPlayer shooter = game != null ? game.Shooter : null;
            if (shooter == null) { Tell(sender, "Nobody can throw until someone bets the Pass Line or Don't Pass."); return; }
            // someone else throws only if the shooter has left and he has a bet down
            if (shooter.Peer != sender)
            {
                // Another player may throw only when PlayerIdOfPeer returns 0 for the shooter's
                // peer and the sender has a bet down, the same test Options makes from the ZDO.
                CrapsPlayer presser = game.PlayerFor(sender);
                if (CasinoAccess.PlayerIdOfPeer(shooter.Peer) != 0 || presser == null || !presser.HasAnyBet)
                { Tell(sender, "Only the shooter, " + shooter.Name + ", can throw."); return; }
            }
            rolling = true;
            // Next(1, 7) yields 1 to 6 per die; the faces are fixed here but scored only in
            // Settle.
            die1 = rng.Next(1, 7); die2 = rng.Next(1, 7);
            rollCount++;
            justLost.Clear();
            // Publish raises the rolling flag for clients; Update calls Settle once the timer
            // expires.
            StartTimer(RollSeconds);
            Publish();
            foreach (CrapsPlayer p in game.Players)
                Tell(p.Peer, "No more bets! " + shooter.Name + " throws the dice.");
        }

        private void Settle()
        {
            StopTimer();
            rolling = false;
            int chip = nview.GetZDO().GetInt(KeyBet, 25);
            CrapsRoll roll = game.Roll(die1, die2);
            lastHeadline = roll.Headline;
            justLost.Clear();
            foreach (CrapsOutcome o in roll.Outcomes)
            {
                // Loss markers, 3 coins in state 'L', are made only for players who have a slot.
                if (!slots.TryGetValue(o.Player.Peer, out int seat) || seat < 0) continue;
                foreach (CrapsBet gone in o.Lost)
                    justLost.Add(new BetPile { Slot = CrapsLayout.Key(seat, gone), Coins = 3, State = 'L' });
            }
            // The felt is published before any payout, so the board updates even if a payout
            // throws.
            Publish();

            foreach (CrapsOutcome o in roll.Outcomes)
            {
                // Each player's payout runs in its own try, so one failure does not skip the
                // players after it.
                try
                {
                    // E.g. the headline, then "Field 25, Hard 8 25" style lines, then "You're up
                    // 50 on that roll."; a net of zero adds no last line.
                    string msg = roll.Headline + "\n" + string.Join(", ", o.Lines.ToArray())
                        + (o.Net > 0 ? "\nYou're up " + o.Net + " on that roll."
                            : (o.Net < 0 ? "\nYou're down " + (-o.Net) + " on that roll." : ""));
                    if (o.Paid > 0) Pay(o.Player.Peer, o.Paid, msg); else Tell(o.Player.Peer, msg);
                    Won(o.Player.Peer, o.Net);
                    // A big win means a net of five chips or more: with a 25 chip, 125 or more.
                    if (o.Net > 0) Sound(o.Player.Peer, o.Net >= chip * 5 ? CasinoSound.BigWin : CasinoSound.Win);
                    else if (o.Net < 0) Sound(o.Player.Peer, CasinoSound.Lose);
                }
                catch (Exception e) { CasinoPlugin.Log.LogError("Craps payout failed: " + e); }
            }
            if (!game.AnyBets) HouseRelease();
            // The announcement comes after all payouts, in its own try, so its failure cannot undo
            // or block them.
            try { Announce(roll.Headline); } catch (Exception e) { CasinoPlugin.Log.LogError("Craps announce failed: " + e); }
        }

        private void Publish()
        {
            ZDO zdo = nview.GetZDO();
            int chip = zdo.GetInt(KeyBet, 25);
            // Every entry is rewritten on each call, so after it the ZDO matches the engine whole.
            zdo.Set(KeyPoint, game.Point);
            zdo.Set(KeyBets, CrapsLayout.EncodeBets(game.Players));
            zdo.Set(KeyRolling, rolling ? 1 : 0);
            zdo.Set(KeyRoll, rollCount + "," + die1 + "," + die2);
            zdo.Set(KeyLast, lastHeadline);
            CrapsPlayer sh = game.Shooter;
            // Invariant culture so ShooterPeer parses the same digits back on every client.
            zdo.Set(KeyShooter, sh != null ? sh.Peer.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|" + sh.Name : "");
            // Seats list only players with chips down; one with no slot yet is sent with slot -1.
            zdo.Set(KeySeats, BetPiles.EncodeSeats(game.Players.Where(p => p.HasAnyBet).Select(p =>
            {
                if (!slots.TryGetValue(p.Peer, out int s)) s = -1;
                return new SeatInfo { Peer = p.Peer, Slot = s, Flags = "" };
            })));
            // the felt shows the standing bets, and what the last roll took
            var piles = new List<BetPile>();
            foreach (CrapsPlayer p in game.Players)
            {
                if (!slots.TryGetValue(p.Peer, out int slot) || slot < 0) continue;
                for (int b = 0; b < p.Bets.Length; b++)
                {
                    if (p.Bets[b] <= 0) continue;
                    var which = (CrapsBet)b;
                    // PileCoins turns the stake into the pile size drawn; odds piles are marked
                    // silver.
                    piles.Add(new BetPile { Slot = CrapsLayout.Key(slot, which), Coins = CrapsLayout.PileCoins(p.Bets[b], chip),
                        State = 'S', Silver = which == CrapsBet.PassOdds || which == CrapsBet.DontOdds });
                }
            }
            // A loss marker is kept only where no standing pile uses the same slot key, so a
            // standing bet wins that spot.
            piles.AddRange(justLost.Where(l => !piles.Any(p => p.Slot == l.Slot)));
            zdo.Set(KeyPiles, BetPiles.Encode(piles));
        }

        /// <summary>
        /// The bet panel queries the table through this host; each member reads the ZDO afresh and
        /// returns a neutral value once the view is gone.
        /// </summary>
        private sealed class Host : BetPanel.IHost
        {
            private readonly CrapsTable table;
            private readonly Player player;

            public Host(CrapsTable table, Player player)
            {
                this.table = table;
                this.player = player;
            }

            private ZDO Zdo
            {
                get
                {
                    // Null when the table is destroyed or its view invalid; callers then return
                    // empty or false values.
                    if (table == null || table.nview == null || !table.nview.IsValid()) return null;
                    return table.nview.GetZDO();
                }
            }

            public string Title
            {
                get
                {
                    ZDO zdo = Zdo;
                    return "Craps - " + (zdo != null ? zdo.GetInt("casino_bet", 25) : 0) + " coins a chip";
                }
            }

            /// <summary>
            /// Chips cannot be taken back from the panel, and ClearMine has nothing to do.
            /// </summary>
            public bool CanTakeBack { get { return false; } }

            public void ClearMine() { }

            public string Status()
            {
                ZDO zdo = Zdo;
                if (zdo == null) return "";
                int point = zdo.GetInt(KeyPoint, 0);
                string shooter = ShooterName(zdo);
                string line = "Point: " + (point == 0 ? "off" : point.ToString()) + "   Shooter: "
                    + (shooter.Length > 0 ? shooter : "first on the Pass Line");
                if (zdo.GetInt(KeyRolling, 0) == 1) return line + "   The dice are in the air...";
                string last = zdo.GetString(KeyLast, "");
                return last.Length > 0 ? line + "\n" + last : line;
            }

            public int Chips(int id)
            {
                ZDO zdo = Zdo;
                if (zdo == null || id < 0 || id >= 11) return 0;
                CrapsLayout.FindBets(zdo.GetString(KeyBets, ""), ZNet.GetUID(), table.myBets);
                // The floor of 1 keeps the division from being by zero; 75 coins at 25 a chip
                // shows 3 chips, and integer division drops any remainder.
                int chip = Math.Max(1, zdo.GetInt("casino_bet", 25));
                return table.myBets[id] / chip;
            }

            public bool Available(int id)
            {
                ZDO zdo = Zdo;
                // Each cell runs the full Options menu, so the panel and the menu follow one set
                // of rules.
                return zdo != null && table.Options(zdo).Any(o => o.Choice == id);
            }

            public void Add(int id)
            {
                // Available is checked again at the press, since the ZDO may have changed after
                // the cell was drawn.
                if (Zdo == null || player == null || !Available(id)) return;
                if (id == ThrowChoice)
                {
                    // The throw goes to the owner and the panel closes, as it would anyway once
                    // rolling is published.
                    table.nview.InvokeRPC("Craps_Throw");
                    BetPanel.Close();
                    return;
                }
                // The stake is taken locally first and nothing is sent if that fails; the owner
                // refunds any bet it rejects.
                if (!table.TakeStake(player, out int stake)) return;
                table.nview.InvokeRPC("Craps_Bet", id, stake, player.GetPlayerName(), table.NearestSeat(player));
                table.LocalSound(CasinoSound.Bet);
            }

            public bool StillOpen()
            {
                // The panel closes for anyone but the local player, or once he is dead.
                if (table == null || Zdo == null || player == null || player != Player.m_localPlayer || player.IsDead()) return false;
                if (Zdo.GetInt(KeyRolling, 0) == 1) return false;
                // 25 is the square of 5, so the panel closes beyond 5 units from the table.
                if ((player.transform.position - table.transform.position).sqrMagnitude > 25f) return false;
                // With RequireSeated set, the player must sit or be attached to keep the panel
                // open.
                if (CasinoPlugin.RequireSeated.Value && !player.IsSitting() && !player.IsAttached()) return false;
                return true;
            }
        }
    }
}
