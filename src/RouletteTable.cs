/*
 * Runs a European roulette table on the casino table base. Clients open a bet panel through the
 * nested Host, which takes one chip's coins from the player and sends RL_Bet. The owner of the
 * network view validates each bet, keeps it in the per-peer chips dictionary and publishes stakes
 * and coin piles to the ZDO. The owner's Update starts the spin when the betting timer runs out
 * and, SpinSeconds later, Resolve settles every player through RouletteRules. Clients only ever
 * read the ZDO keys, while the owner's in-memory dictionaries decide the round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace NorvaDor
{
    /// <summary>
    /// European roulette. Every player places any number of chips on the layout: single numbers, a dozen,
    /// a column or one of the even chances. Then the house spins the wheel and pays everyone their own bets.
    /// Stakes are already in the house when a bet is placed, so nobody can walk away from a losing spin.
    /// </summary>
    public class RouletteTable : CasinoTableBase
    {
        /// <summary>
        /// KeyState is 1 while the wheel spins and 0 otherwise; the hover text and the panel read a
        /// non-empty KeyStakes as "a round is open".
        /// </summary>
        internal const string KeyState = "rl_state";
        internal const string KeyStakes = "rl_bets";
        internal const string KeyResult = "rl_result";
        /// <summary>
        /// Counts spins, so "Last number" is only shown once at least one spin has happened.
        /// </summary>
        internal const string KeySpins = "rl_spins";
        internal const string KeyPiles = "rl_piles";

        /// <summary>
        /// Measured on the owner's Time.time from Spin to Resolve.
        /// </summary>
        public const float SpinSeconds = 8f;

        // Chairs around the wheel.
        internal static readonly float[] SeatX = { -0.95f, 0.10f, 1.15f, 2.15f, 0.75f, -0.40f };
        internal static readonly float[] SeatZ = { -1.25f, -1.25f, -1.25f, 0f, 1.25f, 1.25f };
        static readonly float[] Yaws = { 0f, 0f, 0f, -90f, 180f, 180f };
        /// <summary>
        /// Angle from +Z toward +X in degrees: seat 3 at (2.15, 0) gives Atan2(2.15, 0) = 90.
        /// </summary>
        internal static readonly float[] Seats = SeatX.Select((x, i) => Mathf.Atan2(x, SeatZ[i]) * Mathf.Rad2Deg).ToArray();
        /// <summary>
        /// Distance of each chair from the table centre: seat 0 gives sqrt(0.95² + 1.25²) ≈ 1.57.
        /// </summary>
        static readonly float[] Radii = SeatX.Select((x, i) => Mathf.Sqrt(x * x + SeatZ[i] * SeatZ[i])).ToArray();

        protected override string TableName => "Roulette Table";
        protected override int ConfiguredBet => CasinoPlugin.RouletteChip.Value;
        protected override float[] SeatAngles => Seats;
        protected override float[] SeatRadii => Radii;
        protected override Vector3[] SeatSpots => SeatX.Select((x, i) => new Vector3(x, 0f, SeatZ[i])).ToArray();
        protected override float[] SeatYaws => Yaws;
        /// <summary>
        /// Stays true while any stake is held, not only during the spin.
        /// </summary>
        protected override bool Busy => spinning || chips.Count > 0;

        /// <summary>
        /// Read from the shared ZDO, so clients and owner agree on it. It defaults to 10 and is
        /// never below 1.
        /// </summary>
        int Chip => Math.Max(1, nview.GetZDO().GetInt(KeyBet, 10));
        /// <summary>
        /// With a chip of 10 the house must cover 350.
        /// </summary>
        protected override int BankCoverNeeded => Chip * 35;

        readonly Random rng = new Random();
        /// <summary>
        /// Owner-only state: peer to (bet id to chip count). It is cleared by Resolve and per peer
        /// by RPC_Clear.
        /// </summary>
        readonly Dictionary<long, Dictionary<int, int>> chips = new Dictionary<long, Dictionary<int, int>>();
        readonly Dictionary<long, string> names = new Dictionary<long, string>();
        /// <summary>
        /// Seat slot per peer for the current round, used to place that peer's piles.
        /// </summary>
        readonly Dictionary<long, int> slots = new Dictionary<long, int>();
        bool spinning;
        float spinEnd;
        /// <summary>
        /// Drawn at spin start; read by Resolve.
        /// </summary>
        int result;

        protected override void RegisterGameRpcs()
        {
            // Arguments: bet id, player name and the chair nearest the sender.
            nview.Register<int, string, int>("RL_Bet", RPC_Bet);
            nview.Register("RL_Clear", RPC_Clear);
        }

        protected override string GameHoverText(ZDO zdo)
        {
            string text = "Roulette - chips of " + Chip + " coins";
            // A non-empty KeyStakes with state 0 means betting is open and the timer is running.
            if (zdo.GetInt(KeyState, 0) == 1) { text += "\nThe wheel is spinning..."; }
            else if (zdo.GetString(KeyStakes, "").Length > 0) { text += "\nBets close in " + SecondsLeft(zdo) + "s"; }
            // KeyResult is written as soon as the spin starts, so hiding it while state is 1 keeps
            // the number unseen until Resolve.
            if (zdo.GetInt(KeySpins, 0) > 0 && zdo.GetInt(KeyState, 0) == 0)
            {
                text += "\nLast number: " + RouletteRules.Call(zdo.GetInt(KeyResult, 0));
            }
            return text + "\n[<color=yellow><b>$KEY_Use</b></color>] Place your bets";
        }

        protected override void OnPlayerInteract(Player player, bool alt)
        {
            // 14 and 5 match the layout's extent: X runs from 0 to 13 and Y from 0 to 4.
            BetPanel.Open(new Host(this, player), Layout, 14f, 5f);
        }

        /// <summary>The layout card: zero at the left on three rows, the even chances on the bottom row.</summary>
        static List<BetPanel.Cell> layout;
        /// <summary>
        /// Built once and cached in a static field shared by every table.
        /// </summary>
        static List<BetPanel.Cell> Layout => layout ?? (layout = Build());

        static List<BetPanel.Cell> Build()
        {
            var red = new Color(0.78f, 0.20f, 0.16f);
            var black = new Color(0.30f, 0.30f, 0.32f);
            var zero = new Color(0.20f, 0.62f, 0.34f);
            // Zero spans all three number rows (H = 3).
            var cells = new List<BetPanel.Cell> { new BetPanel.Cell { Id = 0, Label = "0", X = 0f, Y = 0f, H = 3f, Tint = zero } };
            for (int n = 1; n <= 36; n++)
            {
                // Numbers fill 12 columns of three, lowest at the bottom row: 1 goes to X1,Y2, 3
                // to X1,Y0, 4 to X2,Y2 and 36 to X12,Y0.
                cells.Add(new BetPanel.Cell { Id = n, Label = n.ToString(), X = 1 + (n - 1) / 3, Y = 2 - (n - 1) % 3,
                    Tint = RouletteRules.IsRed(n) ? red : black });
            }
            for (int col = 0; col < 3; col++)
            {
                // Ids 46 to 48 sit at X13; id 46 is on row 2, beside 1, 4, … 34.
                cells.Add(new BetPanel.Cell { Id = 46 + col, Label = "2 to 1", X = 13, Y = 2 - col });
            }
            for (int d = 0; d < 3; d++)
            {
                // Ids 43 to 45, each four cells wide on row 3; d = 0 spans X1 to X4, under numbers
                // 1 to 12.
                cells.Add(new BetPanel.Cell { Id = 43 + d, Label = RouletteRules.Name(43 + d), X = 1 + 4 * d, Y = 3, W = 4 });
            }
            // Display order on the bottom row; 37 is tinted red and 38 black.
            int[] chances = { 41, 40, 37, 38, 39, 42 };
            for (int k = 0; k < chances.Length; k++)
            {
                cells.Add(new BetPanel.Cell { Id = chances[k], Label = RouletteRules.Name(chances[k]), X = 1 + 2 * k, Y = 4, W = 2,
                    Tint = chances[k] == 37 ? red : chances[k] == 38 ? black : Color.white });
            }
            return cells;
        }

        void Update()
        {
            // Only the owner runs the round; other clients render from the ZDO.
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) { return; }
            var zdo = nview.GetZDO();
            if (spinning)
            {
                // Nothing else runs during the spin, so the timer cannot fire again.
                if (Time.time >= spinEnd) { Resolve(); }
                return;
            }
            // An idle table resets its state and rewrites stale stakes from the empty chip table.
            if (chips.Count == 0)
            {
                if (zdo.GetInt(KeyState, 0) != 0) { zdo.Set(KeyState, 0); }
                if (zdo.GetString(KeyStakes, "").Length > 0) { Publish(); }
                HouseRelease();
            }
            else if (TimerExpired())
            {
                // The timer is started by the first chip of a round in RPC_Bet.
                Spin();
            }
        }

        protected override void OnCountdown(int secondsLeft)
        {
            // Only the last three seconds are announced, and only to players holding chips.
            if (secondsLeft < 1 || secondsLeft > 3) { return; }
            foreach (long peer in chips.Keys) { Tell(peer, "No more bets in " + secondsLeft + "..."); }
        }

        void RPC_Bet(long sender, int bet, string playerName, int chair)
        {
            // The client has already taken the chip's coins in Host.Add, so every rejection below
            // refunds it.
            if (!nview.IsOwner()) { return; }
            int chip = Chip;
            if (spinning)
            {
                Refund(sender, chip, "No more bets: the wheel is spinning. Chip returned.");
                return;
            }
            if (!RouletteRules.Valid(bet))
            {
                Refund(sender, chip, "Chip returned.");
                return;
            }
            // Only new players are turned away when the table is full; players already betting can
            // keep adding.
            if (!chips.ContainsKey(sender) && chips.Count >= CasinoPlugin.MaxPlayers.Value)
            {
                Refund(sender, chip, "The table is full. Chip returned.");
                return;
            }
            var player = chips.TryGetValue(sender, out var mine) ? mine : new Dictionary<int, int>();
            player.TryGetValue(bet, out int onThis);
            // The per-bet cap is at least 1 even if configured lower.
            if (onThis >= Math.Max(1, CasinoPlugin.RouletteMaxChips.Value))
            {
                Refund(sender, chip, "That's the most chips allowed on one bet. Chip returned.");
                return;
            }
            // Reserves the stake and its full possible return, chip × ReturnMultiple(bet), from
            // the house; if this fails, the bet is not recorded.
            if (!HouseTake(sender, chip, chip * RouletteRules.ReturnMultiple(bet))) { return; }

            bool firstChip = chips.Count == 0;
            // The first chip of a round starts the timer (at least 5 s) and drops last round's
            // seat assignments.
            if (firstChip) { StartTimer(Math.Max(5, CasinoPlugin.RouletteBetSeconds.Value)); slots.Clear(); }
            player[bet] = onThis + 1;
            chips[sender] = player;
            names[sender] = playerName ?? "Someone";
            // A peer keeps the slot first assigned this round, chosen from its chair among the
            // slots already taken.
            if (!slots.ContainsKey(sender)) { slots[sender] = CardTables.AssignSlot(slots.Values, chair, Seats.Length); }
            // Publishes after every accepted chip so all panels and piles update.
            Publish();
            Sound(CasinoSound.Bet);
        }

        void RPC_Clear(long sender)
        {
            // Peers without chips are ignored.
            if (!nview.IsOwner() || !chips.TryGetValue(sender, out var onMe)) { return; }
            if (spinning) { Tell(sender, "Too late: the wheel is spinning."); return; }
            // Refund uses the current chip size: 3 chips on red and 2 on 17 at 10 coins gives 50.
            int total = onMe.Values.Sum() * Chip;
            chips.Remove(sender);
            Pay(sender, total, "Your bets are back: " + total.ToString("N0") + " coins.");
            // With no players left the timer stops and Update goes idle.
            if (chips.Count == 0) { StopTimer(); }
            Publish();
        }

        void Spin()
        {
            // The number is fixed here, before the ball is shown landing.
            spinning = true;
            spinEnd = Time.time + SpinSeconds;
            result = RouletteRules.Spin(rng);
            // Stops the countdown so OnCountdown does not keep warning during the spin.
            StopTimer();
            var zdo = nview.GetZDO();
            zdo.Set(KeyResult, result);
            zdo.Set(KeySpins, zdo.GetInt(KeySpins, 0) + 1);
            zdo.Set(KeyState, 1);
            Sound(CasinoSound.CoinToss);
            Announce("No more bets!");
            foreach (long peer in chips.Keys) { Tell(peer, "No more bets!"); }
        }

        /// <summary>Pays every player back and shows all the settled bets. Runs on the table's owner.</summary>
        void Resolve()
        {
            int win = result, chip = Chip;
            // Copies the outer dictionary, so chips.Clear below leaves the snapshot used for
            // payouts intact.
            var tally = chips.ToDictionary(p => p.Key, p => p.Value);
            var stacks = new List<BetPile>();
            // Spin state ends before paying out, so a new round can start as soon as Resolve
            // finishes.
            spinning = false;
            chips.Clear();
            nview.GetZDO().Set(KeyState, 0);
            foreach (var player in tally)
            {
                var mine = player.Value.Select(b => new RouletteRules.Stake { Peer = player.Key, Bet = b.Key, Chips = b.Value }).ToList();
                // Gives this player's total stake and total return for the winning number.
                RouletteRules.Settle(mine, win, chip, out long staked, out long returned);
                // Staked 30 and returned 20 gives "You get 20 of your 30 coins back"; returned 0
                // reports the full loss.
                string outcome = RouletteRules.Call(win) + ". " + (returned > staked ? "You won " + (returned - staked).ToString("N0") + " coins!"
                    : returned > 0 ? "You get " + returned.ToString("N0") + " of your " + staked.ToString("N0") + " coins back."
                    : "No luck: you lost " + staked.ToString("N0") + " coins.");
                // Amounts are clamped to int. The last flag is set when the return is at least ten
                // times the stake. A failed payout is logged so the remaining players are still
                // paid.
                try { PayOutcome(player.Key, (int)Math.Min(int.MaxValue, returned), (int)Math.Min(int.MaxValue, staked), outcome, returned >= staked * 10); }
                catch (Exception e) { CasinoPlugin.Log.LogError("Roulette payout failed: " + e); }
                // -1 for a peer without a slot, which PileKey maps to the shared extra spot.
                int player_slot = SlotOf(player.Key);
                foreach (var s in mine)
                {
                    bool won = RouletteRules.Wins(s.Bet, win);
                    // Winning piles grow with the bet's multiple, capped at 6, and the chip count:
                    // a multiple of 2 with 3 chips gives CoinsFor(2 × 2.0 = 4). Losing piles keep
                    // their stake size.
                    stacks.Add(new BetPile { Slot = PileKey(player_slot, s.Bet), State = won ? 'W' : 'L',
                        Coins = won ? BetPiles.CoinsFor(Math.Min(RouletteRules.ReturnMultiple(s.Bet), 6) * PileMultiple(s.Chips)) : PileCoins(s.Chips) });
                }
            }
            // The house cover is freed only after every payout has been made.
            HouseRelease();
            var done = nview.GetZDO();
            done.Set(KeyStakes, "");
            // Replaces the 'S' stake piles with won or lost piles for the clients to show.
            done.Set(KeyPiles, BetPiles.Encode(stacks));
            Announce("The ball lands on " + RouletteRules.Call(win) + ".");
        }

        void Publish()
        {
            // One stake per peer per bet id.
            var flat = chips.SelectMany(p => p.Value.Select(b => new RouletteRules.Stake { Peer = p.Key, Bet = b.Key, Chips = b.Value })).ToList();
            var zdo = nview.GetZDO();
            zdo.Set(KeyStakes, RouletteRules.Encode(flat));
            // Open stakes are shown as 'S' piles, sized by chip count.
            zdo.Set(KeyPiles, BetPiles.Encode(flat.Select(s => new BetPile { Slot = PileKey(SlotOf(s.Peer), s.Bet), Coins = PileCoins(s.Chips), State = 'S' })));
        }

        int SlotOf(long peer)
        {
            return slots.TryGetValue(peer, out int s) ? s : -1;
        }

        /// <summary>The pile at a player's spot for one kind of bet. Players without a chair share one extra spot after the last.</summary>
        internal static int PileKey(int slot, int bet)
        {
            // Bet ids stay below 100, so keys don't collide: slot 2, bet 17 gives 217; no slot
            // gives 6 × 100 + 17 = 617.
            return (slot < 0 ? Seats.Length : slot) * 100 + bet;
        }

        static int PileCoins(int chips)
        {
            // 2 coins plus 2 per chip, capped at 40: 1 chip gives 4, and 19 or more give 40.
            return Math.Min(2 + chips * 2, 40);
        }

        static double PileMultiple(int chips)
        {
            // 3 chips give 2.0.
            return 1.0 + chips / 3.0;
        }

        /// <summary>Clicking the wheel opens the panel: every bet with its total, working chips added or taken back.</summary>
        sealed class Host : BetPanel.IHost
        {
            readonly RouletteTable table;
            readonly Player player;

            public Host(RouletteTable table, Player player) { this.table = table; this.player = player; }

            /// <summary>
            /// Null once the table is gone or its view is invalid; every member checks it first.
            /// </summary>
            ZDO Zdo => table != null && table.nview != null && table.nview.IsValid() ? table.nview.GetZDO() : null;

            public string Title => "Roulette - chips of " + (table != null ? table.Chip : 0) + " coins";

            public string Status()
            {
                var zdo = Zdo;
                if (zdo == null) { return ""; }
                long me = ZNet.GetUID();
                // Totals come from the owner-published ZDO, so they show accepted chips, not local
                // clicks.
                int mine = RouletteRules.Decode(zdo.GetString(KeyStakes, "")).Where(s => s.Peer == me).Sum(s => s.Chips);
                string yours = mine > 0 ? "Your bets: " + (mine * table.Chip).ToString("N0") + " coins.   " : "";
                if (zdo.GetInt(KeyState, 0) == 1) { return yours + "No more bets: the wheel is spinning."; }
                string last = zdo.GetInt(KeySpins, 0) > 0 ? "Last number: " + RouletteRules.Call(zdo.GetInt(KeyResult, 0)) + ".   " : "";
                return zdo.GetString(KeyStakes, "").Length > 0 ? yours + last + "Bets close in " + SecondsLeft(zdo) + "s."
                                                               : last + "Place your bets: click a bet to put a chip on it.";
            }

            public int Chips(int id)
            {
                var zdo = Zdo;
                if (zdo == null) { return 0; }
                long me = ZNet.GetUID();
                // Chips the local player has on one bet id, as published by the owner.
                return RouletteRules.Decode(zdo.GetString(KeyStakes, "")).Where(s => s.Peer == me && s.Bet == id).Sum(s => s.Chips);
            }

            public void Add(int id)
            {
                var zdo = Zdo;
                if (zdo == null || player == null) { return; }
                if (zdo.GetInt(KeyState, 0) == 1) { player.Message(MessageHud.MessageType.Center, "No more bets: the wheel is spinning."); return; }
                int chip = table.Chip;
                // Coins are taken locally before the RPC; the owner returns them if it rejects the
                // bet.
                if (!CoinUtil.TryTake(player, chip)) { player.Message(MessageHud.MessageType.Center, "You need " + chip + " coins for a chip."); return; }
                // The nearest seat is sent as the chair used for this player's slot.
                table.nview.InvokeRPC("RL_Bet", id, player.GetPlayerName(), table.NearestSeat(player));
                table.LocalSound(CasinoSound.Bet);
            }

            public bool Available(int id)
            {
                var zdo = Zdo;
                // Every id is offered whenever the wheel is not spinning; the id itself is not
                // checked.
                return zdo != null && zdo.GetInt(KeyState, 0) == 0;
            }

            public bool CanTakeBack => true;

            public void ClearMine()
            {
                if (Zdo == null) { return; }
                table.nview.InvokeRPC("RL_Clear");
                table.LocalSound(CasinoSound.Select);
            }

            /// <summary>Closing is safe at any time: money is only taken at the moment of a bet, never here.</summary>
            public bool StillOpen()
            {
                // Closes for anyone other than the local player, or once the player is dead.
                if (table == null || Zdo == null || player == null || player != Player.m_localPlayer || player.IsDead()) { return false; }
                if (Zdo.GetInt(KeyState, 0) == 1) { return false; }
                // Stays open only within 5 units of the table (25 is the squared distance).
                if ((player.transform.position - table.transform.position).sqrMagnitude > 25f) { return false; }
                if (CasinoPlugin.RequireSeated.Value && !player.IsSitting() && !player.IsAttached()) { return false; }
                return true;
            }
        }
    }
}
