/*
 * Runs a networked Ride the Bus card table. The ZDO owner keeps the real RideTheBusEngine, phase
 * and round counter, while every client rebuilds hover text and the pick panel only from strings
 * published on the ZDO. Players join through RTB_Join while the table is Idle or in the Lobby. The
 * owner's Update then moves the hand along on timer expiry: Lobby to dealing, Playing to EndRound,
 * and Reveal to the next round, until the engine reports the hand over. Picks come back through
 * RTB_Pick tagged with a round id. After each change Publish rewrites every key, and clients find
 * their own row in the view text by player name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BepInEx.Logging;
using UnityEngine;

namespace NorvaDor
{
    public partial class RideTheBusTable : CasinoTableBase
    {
        protected override string TableName { get { return "Ride the Bus Table"; } }
        protected override int ConfiguredBet { get { return CasinoPlugin.RideBusBet.Value; } }
        protected override float[] SeatAngles { get { return Seats; } }

        /// <summary>
        /// Stored on the ZDO as an int under KeyPhase. Idle is 0, which Update compares against as
        /// a literal.
        /// </summary>
        private enum Phase { Idle, Lobby, Playing, Reveal }
        /// <summary>
        /// Sets the length of the reveal pause and the window in which OnCountdown sends warnings,
        /// so warnings start at 3 seconds left.
        /// </summary>
        private const int RevealSeconds = 3;

        /// <summary>
        /// Six entries; Seats.Length is also the slot count passed to CardTables.AssignSlot.
        /// </summary>
        internal static readonly float[] Seats = { 50f, 90f, 130f, 230f, 270f, 310f };

        private const string KeyPhase = "rtb_phase";
        private const string KeyView = "rtb_view";
        private const string KeyOpts = "rtb_opts";
        internal const string KeyCards = "rtb_cards";
        internal const string KeyPiles = "rtb_piles";
        private const string KeyRoundId = "rtb_rid";

        /// <summary>
        /// Maps each seated peer to its table slot. Only the owner fills it, and it is cleared
        /// whenever the first join of a hand creates a new engine.
        /// </summary>
        private readonly Dictionary<long, int> slots = new Dictionary<long, int>();

        private readonly System.Random rng = new System.Random();
        private RideTheBusEngine game;
        private Phase phase = Phase.Idle;
        /// <summary>
        /// Bumped on every BeginRound and never reset, so an id from an earlier hand or round never
        /// equals the current one.
        /// </summary>
        private int roundId;

        protected override bool Busy { get { return phase != Phase.Idle; } }

        protected override int BankCoverNeeded
        {
            get
            {
                int bet = nview.GetZDO().GetInt(KeyBet, 100);
                // Takes the last parsed payout as the best multiplier. With bet 100 and a last
                // payout of 4.5, the result is ceil(450) - 100 = 350.
                double best = System.Linq.Enumerable.Last(RideTheBusEngine.ParsePayouts(CasinoPlugin.RideBusPayouts.Value));
                return (int)Math.Ceiling(bet * best) - bet;
            }
        }

        protected override void RegisterGameRpcs()
        {
            // The parameter types must match the InvokeRPC calls: stake, player name and nearest
            // seat for joins; option index and round id for picks.
            nview.Register<int, string, int>("RTB_Join", RPC_Join);
            nview.Register<int, int>("RTB_Pick", RPC_Pick);
        }

        protected override string GameHoverText(ZDO zdo)
        {
            int bet = zdo.GetInt(KeyBet, 100);
            // Reads the phase from the ZDO rather than the owner-only field, so hover text is
            // right on every client.
            var phase = (Phase)zdo.GetInt(KeyPhase, (int)Phase.Idle);
            string view = zdo.GetString(KeyView, "");
            int remain = SecondsLeft(zdo);
            var sb = new StringBuilder("Ride the Bus - " + bet + " coins a hand");
            if (view.Length > 0) sb.Append('\n').Append(view);
            switch (phase)
            {
                case Phase.Playing:
                    // The local player's row from BuildView decides the prompt: no row means a
                    // spectator, "locked:" means waiting, and "choosing" means a pick is owed.
                    string mine = MyRow(view);
                    if (mine == null) sb.Append("\nHand in progress - join the next one.");
                    else if (mine.Contains("locked:"))
                    {
                        sb.Append("\nLocked in. (").Append(remain).Append("s)");
                        string waiting = WaitingFor(view);
                        if (waiting.Length > 0) sb.Append("  Waiting for ").Append(waiting).Append('.');
                    }
                    else if (mine.Contains("choosing"))
                        sb.Append("\nYour pick (").Append(remain).Append("s): ")
                            .Append(string.Join(" / ", OptionList(zdo))).Append('\n')
                            .Append(UseKey).Append(" Choose");
                    else sb.Append("\nYou're out of this hand.");
                    break;
                case Phase.Reveal:
                    sb.Append(MyRow(view) != null ? "\nNext round in " : "\nHand in progress - next round in ").Append(remain).Append("s.");
                    break;
                case Phase.Lobby:
                    sb.Append('\n').Append(UseKey).Append(" Sit in  (dealing in ").Append(remain).Append("s)");
                    break;
                default:
                    sb.Append('\n').Append(UseKey).Append(" Sit in for ").Append(bet).Append(" coins");
                    break;
            }
            return sb.ToString();
        }

        protected override void OnPlayerInteract(Player player, bool alt)
        {
            // Reveal ignores use. Playing reopens the pick panel. Idle or Lobby takes the stake
            // locally and asks the owner to seat the player, and the owner may refund.
            var phase = (Phase)nview.GetZDO().GetInt(KeyPhase, (int)Phase.Idle);
            if (phase == Phase.Reveal) return;
            if (phase == Phase.Playing) { OpenPicks(player); return; }
            int chips;
            if (!TakeStake(player, out chips)) return;
            nview.InvokeRPC("RTB_Join", chips, player.GetPlayerName(), NearestSeat(player));
        }

        private static string[] OptionList(ZDO zdo)
        {
            string text = zdo.GetString(KeyOpts, "");
            // Splitting an empty string would give one empty option, so an empty value becomes an
            // empty array instead.
            return text.Length == 0 ? new string[0] : text.Split('|');
        }

        /// <summary>
        /// Guess cells share one row 8 units wide. For options A, B and "Cash out x2", the two
        /// guesses get W=4 at X=0 and X=4. The cash-out cell sits on a second row, and the panel
        /// grows to 2.5 high. Each cell Id is the option index that Picks.Add sends back.
        /// </summary>
        private void OpenPicks(Player player)
        {
            ZDO zdo = nview.GetZDO();
            string[] options = OptionList(zdo);
            if (options.Length == 0) return;
            var picks = new Picks(this, player, zdo.GetInt(KeyRoundId, 0));
            // Skips opening when the round has moved on, the player is not choosing, or the player
            // is too far away.
            if (!picks.StillOpen()) return;
            // OptionsText only ever appends the cash-out entry last, so checking the final
            // option's prefix is enough to detect it.
            bool cashOut = options[options.Length - 1].StartsWith("Cash out", StringComparison.Ordinal);
            int guesses = cashOut ? options.Length - 1 : options.Length;
            var cells = new List<BetPanel.Cell>();
            for (int i = 0; i < guesses; i++)
            {
                cells.Add(new BetPanel.Cell
                {
                    Id = i,
                    Label = options[i],
                    X = 8.0f / guesses * i,
                    Y = 0f,
                    W = 8.0f / guesses,
                    H = 1.2f,
                    Tint = Tint(options[i]),
                });
            }
            if (cashOut)
                cells.Add(new BetPanel.Cell
                    {
                        Id = options.Length - 1,
                        Label = options[options.Length - 1],
                        X = 1f,
                        Y = 1.5f,
                        W = 6f,
                        Tint = new Color(0.95f, 0.75f, 0.3f),
                    });
            BetPanel.Open(picks, cells, 8f, cashOut ? 2.5f : 1.2f);
        }

        // Red for the red, black for the black.
        private static Color Tint(string option)
        {
            if (option == "Red" || option == "Hearts" || option == "Diamonds")
                return new Color(0.85f, 0.35f, 0.32f);
            if (option == "Black" || option == "Spades" || option == "Clubs")
                return new Color(0.45f, 0.45f, 0.5f);
            // Any label outside these six names gets white.
            return Color.white;
        }

        /// <summary>
        /// Throttles the panel check to once every 0.25 seconds.
        /// </summary>
        private float nextPanelCheck;
        /// <summary>
        /// Remembers the round for which the panel was last opened automatically. -1 never equals a
        /// published round, so the first Playing round opens it.
        /// </summary>
        private int panelRoundId = -1;

        private void ShowPicksWhenDue()
        {
            if (Time.time < nextPanelCheck || BetPanel.IsOpen) return;
            nextPanelCheck = Time.time + 0.25f;
            ZDO zdo = nview.GetZDO();
            if (zdo.GetInt(KeyPhase, (int)Phase.Idle) != (int)Phase.Playing) return;
            int round = zdo.GetInt(KeyRoundId, 0);
            // Auto-opens at most once per round. A player who closes the panel can reopen it by
            // using the table.
            if (round == panelRoundId) return;
            string mine = MyRow(zdo.GetString(KeyView, ""));
            if (mine == null || !mine.Contains("choosing")) return;
            Player player = Player.m_localPlayer;
            // Compares squared distance against 25, so the panel opens only within 5 units without
            // a square root.
            if (player == null || (player.transform.position - transform.position).sqrMagnitude > 5f * 5f)
                return;
            panelRoundId = round;
            OpenPicks(player);
        }

        /// <summary>
        /// Collects the names on rows ending in "choosing...". The name is the text before " (" in
        /// the "Name (bet)" row format, and a row with no name is skipped.
        /// </summary>
        private static string WaitingFor(string view)
        {
            var names = new List<string>();
            foreach (string line in view.Split('\n'))
            {
                if (!line.EndsWith("choosing...")) continue;
                int at = line.IndexOf(" (", StringComparison.Ordinal);
                if (at > 0) names.Add(line.Substring(0, at));
            }
            return string.Join(", ", names.ToArray());
        }

        /// <summary>
        /// Returns the first view line that starts with the local player's name followed by " (".
        /// Returns null when there is no local player or no such row.
        /// </summary>
        private static string MyRow(string view)
        {
            Player player = Player.m_localPlayer;
            if (player == null) return null;
            string mine = player.GetPlayerName() + " (";
            foreach (string line in view.Split('\n'))
                if (line.StartsWith(mine)) return line;
            return null;
        }

        private void Update()
        {
            if (nview == null || !nview.IsValid()) return;
            // Runs on every client. The state machine below runs only on the owner.
            ShowPicksWhenDue();
            if (!nview.IsOwner()) return;
            ZDO zdo = nview.GetZDO();
            if (phase == Phase.Idle)
            {
                // The ZDO shows a hand that this instance's local phase is not running, so the
                // published state is wiped and marked abandoned.
                if (zdo.GetInt(KeyPhase, 0) != 0)
                {
                    zdo.Set(KeyPhase, (int)Phase.Idle);
                    zdo.Set(KeyOpts, "");
                    zdo.Set(KeyView, "The previous hand was abandoned.");
                    zdo.Set(KeyCards, "");
                    zdo.Set(KeyPiles, "");
                    zdo.Set(KeySeats, "");
                }
                HouseRelease();
                return;
            }
            // On expiry, Lobby deals, Reveal starts the next round, and Playing ends the round
            // because the pick time ran out.
            if (!TimerExpired()) return;
            if (phase == Phase.Lobby) StartHand();
            else if (phase == Phase.Reveal) BeginRound();
            else EndRound();
        }

        protected override void OnCountdown(int secondsLeft)
        {
            // Warns only in the last RevealSeconds seconds. The Lobby warns every seat, and
            // Playing warns only riders who have not picked.
            if (game == null || secondsLeft < 1 || secondsLeft > RevealSeconds) return;
            foreach (RideSeat seat in game.Seats)
            {
                if (phase == Phase.Lobby) Tell(seat.Peer, "Dealing in " + secondsLeft + "...");
                else if (phase == Phase.Playing && seat.Status == RideStatus.Riding && seat.Pick < 0)
                    Tell(seat.Peer, "Pick! " + secondsLeft + "...");
            }
        }

        /// <summary>
        /// The owner checks, in order: matching bet size, no hand under way, a new engine on the
        /// first join, duplicate seat, and table limit. Every failed check refunds the stake.
        /// </summary>
        private void RPC_Join(long sender, int bet, string playerName, int chair)
        {
            if (!nview.IsOwner()) return;
            if (bet != nview.GetZDO().GetInt(KeyBet, 100))
            { Refund(sender, bet, "Wrong bet size, stake returned."); return; }
            if (phase == Phase.Playing || phase == Phase.Reveal)
            { Refund(sender, bet, "A hand is in progress, stake returned. Join the next one."); return; }
            if (phase == Phase.Idle)
            {
                game = new RideTheBusEngine(RideTheBusEngine.ShuffledDeck(rng),
                    RideTheBusEngine.ParsePayouts(CasinoPlugin.RideBusPayouts.Value));
                slots.Clear();
            }
            if (game.Seats.Any(s => s.Peer == sender))
            { Refund(sender, bet, "You're already in this hand, stake returned."); return; }
            if (game.Seats.Count >= CasinoPlugin.MaxPlayers.Value)
            { Refund(sender, bet, "Table is full, stake returned."); return; }
            // The house must cover the round-4 payout; bet 100 at x5 needs 500. If HouseTake
            // fails, the method returns without seating.
            int cover = (int)Math.Ceiling(bet * game.Payout(4));
            if (!HouseTake(sender, bet, cover)) return;
            // Only the first successful join starts the lobby timer, and later joins do not extend
            // it.
            if (phase == Phase.Idle)
            {
                phase = Phase.Lobby;
                StartTimer(CasinoPlugin.LobbySeconds.Value);
            }
            game.AddSeat(sender, playerName, bet);
            slots[sender] = CardTables.AssignSlot(slots.Values, chair, Seats.Length);
            Publish();
            Announce(playerName + " sits in for " + bet + " coins.");
            Sound(CasinoSound.Bet);
        }

        /// <summary>
        /// BeginRound sets Playing, bumps the round id, starts the pick timer and publishes before
        /// the first question is sent to each seat.
        /// </summary>
        private void StartHand()
        {
            phase = Phase.Playing;
            game.StartHand();
            BeginRound();
            foreach (RideSeat seat in game.Seats)
                Tell(seat.Peer, "Round 1/" + 4 + ": " + game.Question() +
                    " Right pays x" + RideTheBusEngine.Fmt(game.Payout(1)) + ". Shift+E changes your pick, E locks it in.");
        }

        private void BeginRound()
        {
            phase = Phase.Playing;
            roundId++;
            StartTimer(CasinoPlugin.PickSeconds.Value);
            Publish();
        }

        private void RPC_Pick(long sender, int optionIndex, int id)
        {
            // Drops picks that are not for the current round id, such as ones sent from a panel
            // left open past its round.
            if (!nview.IsOwner() || phase != Phase.Playing || id != roundId) return;
            switch (game.Pick(sender, optionIndex))
            {
                case RidePickResult.NotSeated: Tell(sender, "You're not in this hand."); return;
                case RidePickResult.Ignored:
                case RidePickResult.Invalid: return;
                case RidePickResult.Locked:
                    Tell(sender, "Locked in: " + game.SeatFor(sender).PickLabel);
                    Sound(sender, CasinoSound.LockIn);
                    break;
            }
            // Pays anything the engine queued by this pick, such as a seat that left the ride. If
            // nobody is still riding, the hand ends.
            Settle();
            if (game.RidingCount == 0)
            { FinishHand(); return; }
            // Once everyone has picked, the round ends early.
            if (game.AllPicked) EndRound();
            else Publish();
        }

        /// <summary>
        /// Resolves the round. A card index of 0 or more means a card was drawn and gets a sound.
        /// Queued payouts are settled before the announcement.
        /// </summary>
        private void EndRound()
        {
            StopTimer();
            RideRoundOutcome outcome = game.EndRound();
            if (outcome.Card >= 0) Sound(CasinoSound.Card);
            Settle();
            if (outcome.Headline != null)
            {
                // A failed announcement is logged, so the hand still finishes or moves on to the
                // reveal.
                try { Announce(outcome.Headline); }
                catch (Exception e) { CasinoPlugin.Log.LogError("Ride the Bus announce failed: " + e); }
            }
            if (outcome.HandOver)
            { FinishHand(); return; }
            phase = Phase.Reveal;
            StartTimer(RevealSeconds);
            Publish();
            // Each seat that guessed right hears the revealed card, its new multiplier and the
            // next question, whose round number game.Round now gives.
            foreach (RideSeat seat in outcome.Advanced)
                Tell(seat.Peer, "The card is the " + outcome.CardName + " - correct! You're on x" +
                    RideTheBusEngine.Fmt(seat.Multiplier) + ". Round " + game.Round + "/" + 4 +
                    ": " + game.Question() + " Right pays x" + RideTheBusEngine.Fmt(game.Payout(game.Round)) + ".");
        }

        private void Settle()
        {
            // Drains the engine's settlement queue. Each payout has its own try, so one failure
            // does not skip the remaining seats.
            foreach (RideSettlement s in game.TakeSettlements())
            {
                try { PayOutcome(s.Seat.Peer, s.Payout, s.Seat.Bet, s.Note, false); }
                catch (Exception e) { CasinoPlugin.Log.LogError("Ride the Bus payout failed: " + e); }
            }
        }

        private void FinishHand()
        {
            StopTimer();
            phase = Phase.Idle;
            HouseRelease();
            // The engine is kept, so the published view still shows the "Last hand" cards and
            // results until a new join replaces it.
            game.Options = new List<RideOption>();
            Publish();
        }

        /// <summary>
        /// Called only by the owner after each state change. Options are published only while
        /// Playing, and seats without a slot are written with slot -1.
        /// </summary>
        private void Publish()
        {
            ZDO zdo = nview.GetZDO();
            zdo.Set(KeyPhase, (int)phase);
            zdo.Set(KeyRoundId, roundId);
            zdo.Set(KeyOpts, phase == Phase.Playing ? OptionsText() : "");
            zdo.Set(KeyView, BuildView());
            zdo.Set(KeyCards, game == null ? "" : CardTables.EncodeRideBus(game.Drawn, phase == Phase.Playing));
            zdo.Set(KeyPiles, BuildPiles());
            zdo.Set(KeySeats, game == null ? "" : BetPiles.EncodeSeats(
                game.Seats.Select(s => {
                    int slot; return new SeatInfo { Peer = s.Peer, Slot = slots.TryGetValue(s.Peer, out slot) ? slot : -1, Flags = "" }; })));
        }

        private string BuildPiles()
        {
            if (game == null) return "";
            var piles = new List<BetPile>();
            foreach (RideSeat seat in game.Seats)
            {
                int slot;
                if (!slots.TryGetValue(seat.Peer, out slot) || slot < 0) continue;
                // Pile state letters: P means riding with a pick still owed during Playing, S
                // means riding otherwise, L means bust, W means finished above x1, and T means
                // finished at x1 or below.
                var pile = new BetPile { Slot = slot, Coins = BetPiles.CoinsFor(seat.Multiplier) };
                if (seat.Status == RideStatus.Riding)
                    pile.State = phase == Phase.Playing && seat.Pick < 0 ? 'P' : 'S';
                else if (seat.Status == RideStatus.Bust) pile.State = 'L';
                else pile.State = seat.Multiplier > 1 ? 'W' : 'T';
                piles.Add(pile);
            }
            return BetPiles.Encode(piles);
        }

        private string OptionsText()
        {
            // Labels follow the engine's option order, so a label's index is the optionIndex that
            // RPC_Pick hands to game.Pick. On round 3 the cash-out offers Payout(2).
            var names = game.Options.Select(o => o.Label).ToList();
            // No point cashing out on the first card: it's the same x1 as
            // leaving now, and offering it would invite saying yes to standing
            // up for nothing.
            if (game.Round >= 2) names.Add("Cash out x" + RideTheBusEngine.Fmt(game.Payout(game.Round - 1)));
            return string.Join("|", names.ToArray());
        }

        /// <summary>
        /// The row format "Name (bet) ..." and its "locked:" and "choosing..." markers are parsed
        /// back by MyRow, WaitingFor and GameHoverText. The "Round " line is read by Picks.Status.
        /// </summary>
        private string BuildView()
        {
            if (game == null) return "";
            var sb = new StringBuilder();
            // The trail is public during the whole hand: you can count what's
            // left in the deck and reason your way to the answer.
            if (game.Drawn.Count > 0)
                sb.Append(phase == Phase.Playing || phase == Phase.Reveal
                    ? "Cards: " : "Last hand: ")
                    .Append(string.Join(", ", game.Drawn.Select(RideTheBusEngine.CardName).ToArray())).Append('\n');
            if (phase == Phase.Playing)
                sb.Append("Round ").Append(game.Round).Append('/').Append(4)
                    .Append(": ").Append(game.Question())
                    .Append(" (right = x").Append(RideTheBusEngine.Fmt(game.Payout(game.Round))).Append(")\n");
            foreach (RideSeat seat in game.Seats)
            {
                sb.Append(seat.Name).Append(" (").Append(seat.Bet).Append(")");
                if (seat.Status == RideStatus.Riding)
                {
                    // In the reveal everyone still aboard is riding on, so say
                    // that instead of pretending they're still choosing.
                    if (phase == Phase.Lobby) sb.Append(" - ready");
                    else if (phase == Phase.Reveal) sb.Append(" x").Append(RideTheBusEngine.Fmt(seat.Multiplier)).Append(" - riding on");
                    else sb.Append(" x").Append(RideTheBusEngine.Fmt(seat.Multiplier))
                        .Append(seat.Pick >= 0 ? " - locked: " + seat.PickLabel : " - choosing...");
                }
                else sb.Append(" - ").Append(seat.Result);
                sb.Append('\n');
            }
            // Removes the newline left after the last seat row.
            return sb.ToString().TrimEnd('\n');
        }

        /// <summary>
        /// Connects BetPanel to this table for the local player, fixed to the round id it was
        /// opened in. Choosing a cell sends one pick and closes the panel, and no chips are staked
        /// or taken back.
        /// </summary>
        private sealed class Picks : BetPanel.IHost
        {
            public Picks(RideTheBusTable table, Player player, int round)
            { this.table = table; this.player = player; this.round = round; }

            private readonly RideTheBusTable table;
            private readonly Player player;
            private readonly int round;
            private ZDO Zdo
            {
                get
                {
                    // Null once the table is destroyed or its network view is invalid, which makes
                    // Add and Status do nothing.
                    return table != null && table.nview != null && table.nview.IsValid()
                        ? table.nview.GetZDO() : null;
                }
            }

            public string Title { get { return "Ride the Bus - your pick"; } }
            public string Status()
            {
                ZDO zdo = Zdo;
                if (zdo == null) return "";
                foreach (string line in zdo.GetString(KeyView, "").Split('\n'))
                    if (line.StartsWith("Round ", StringComparison.Ordinal))
                        return line + "   (" + SecondsLeft(zdo) + "s)";
                return "";
            }
            public int Chips(int id) { return 0; }
            public bool Available(int id) { return true; }
            public bool CanTakeBack { get { return false; } }
            public void ClearMine() { }
            public void Add(int id)
            {
                if (Zdo == null) return;
                // Sends the round captured at opening, so the owner rejects the pick if the round
                // has already changed.
                table.nview.InvokeRPC("RTB_Pick", id, round);
                table.LocalSound(CasinoSound.LockIn);
                BetPanel.Close();
            }

            /// <summary>
            /// Closes the panel once the player is gone, no longer local, or dead, or the phase or
            /// round has changed, the row no longer shows choosing, or the player is more than 5
            /// units away.
            /// </summary>
            public bool StillOpen()
            {
                ZDO zdo = Zdo;
                if (zdo == null || player == null || player != Player.m_localPlayer
                    || player.IsDead()) return false;
                if (zdo.GetInt(KeyPhase, (int)Phase.Idle) != (int)Phase.Playing
                    || zdo.GetInt(KeyRoundId, 0) != round) return false;
                string mine = MyRow(zdo.GetString(KeyView, ""));
                if (mine == null || !mine.Contains("choosing")) return false;
                return (player.transform.position - table.transform.position).sqrMagnitude <= 5f * 5f;
            }
        }
    }
}
