/*
 * Puts the Ride the Bus engine on a shared table that several players use at once. Only the owner
 * of the network view runs the engine: join and pick requests arrive as RPCs, Update drives the
 * lobby and pick timers, and Publish writes every change to the ZDO. Every client, the owner
 * included, builds its hover text and pick menu from those ZDO values, and keeps its own cursor
 * over the offered options. The table goes from Idle to Lobby on the first join, to Playing when
 * the lobby timer runs out, and back to Idle once no seat is riding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BepInEx.Logging;
using UnityEngine;

namespace NorvaDor
{
    // Shared table. Open lobby, round timer, per-player picks.
    // Only the owning client mutates state; everyone else just mirrors the ZDO.
    public partial class RideTheBusTable : CasinoTableBase
    {
        public RideTheBusTable() { }

        /// <summary>
        /// Stored in the ZDO as an int, so the order of members is part of the synced format.
        /// </summary>
        private enum Phase { Idle, Lobby, Playing }

        // Sit-down spots around the table, degrees on the play surface.
        internal static readonly float[] Seats = { 50f, 90f, 130f, 230f, 270f, 310f };

        protected override string TableName => "Ride the Bus Table";
        protected override int ConfiguredBet => CasinoPlugin.RideBusBet.Value;
        protected override float[] SeatAngles => Seats;
        protected override bool Busy => phase != Phase.Idle;

        // Synced so every client shows the same thing.
        private const string KeyPhase = "rtb_phase";        // Phase
        private const string KeyView = "rtb_view";          // public read-out text
        private const string KeyOpts = "rtb_opts";          // pipe-separated labels a player is choosing between
        internal const string KeyCards = "rtb_cards";       // card codes for the table display
        internal const string KeyPiles = "rtb_piles";       // bet piles at the seats
        /// <summary>
        /// Bumped each time a round opens. Clients reset their cursor when it changes and send it
        /// with each pick, so the owner can drop stale picks.
        /// </summary>
        private const string KeyRoundId = "rtb_rid";

        /// <summary>
        /// Created when the first player joins an idle table, and kept after the hand so the last
        /// cards stay on view.
        /// </summary>
        private RideTheBusEngine game;
        private Phase phase = Phase.Idle;
        private int roundId;
        /// <summary>
        /// Local cursor into the option list; it is never synced, so each client has its own.
        /// </summary>
        private int pickIndex;

        /// <summary>
        /// Maps each seated peer to a table slot; cleared whenever a new engine is created.
        /// </summary>
        private readonly Dictionary<long, int> slots = new Dictionary<long, int>();
        private readonly System.Random rng = new System.Random();
        private int pickRoundId = -1;      // which round the current pickIndex belongs to

        // The house must cover the worst case: the top payout on one stake.
        protected override int BankCoverNeeded
        {
            get
            {
                // With bet 100 and a top payout of 12, ceil(1200) - 100 gives 1100, the most the
                // house can lose on one stake.
                int bet = nview.GetZDO().GetInt(KeyBet, 100);
                double best = RideTheBusEngine.ParsePayouts(CasinoPlugin.RideBusPayouts.Value).Last();
                return (int)Math.Ceiling(bet * best) - bet;
            }
        }

        protected override void RegisterGameRpcs()
        {
            nview.Register<int, string, int>("RTB_Join", RPC_Join);
            nview.Register<int, int>("RTB_Pick", RPC_Pick);
        }

        // --- Interaction ---------------------------------------------------------------
        protected override string GameHoverText(ZDO zdo)
        {
            // Everything here comes from synced values, so every client shows the same table
            // state.
            int bet = zdo.GetInt(KeyBet, 100);
            var p = (Phase)zdo.GetInt(KeyPhase, (int)Phase.Idle);
            string view = zdo.GetString(KeyView, "");
            int left = SecondsLeft(zdo);

            var sb = new StringBuilder("Ride the Bus - " + bet + " coins a hand");
            if (view.Length > 0) sb.Append('\n').Append(view);

            switch (p)
            {
                case Phase.Lobby:
                    sb.Append('\n').Append(UseKey).Append(" Sit in  (dealing in ").Append(left).Append("s)");
                    break;

                case Phase.Playing:
                    // Finds the local player's row in the view text. The wording BuildView writes
                    // decides which branch runs, so the two must stay in step.
                    string mine = MyRow(view);
                    if (mine == null)
                        sb.Append("\nHand in progress - join the next one.");
                    else if (mine.Contains("locked:"))
                        sb.Append("\nLocked in. (").Append(left).Append("s)");
                    else if (mine.Contains("choosing"))
                    {
                        string[] opts = OptionList(zdo);
                        // The cursor is synced here as well, so the highlight always matches the
                        // index that Use would send.
                        SyncSelection(zdo, opts.Length);
                        sb.Append("\nYour pick (").Append(left).Append("s):");
                        for (int i = 0; i < opts.Length; i++)
                        {
                            sb.Append('\n');
                            if (i == pickIndex) sb.Append("<color=yellow>> ").Append(opts[i]).Append("</color>");
                            else sb.Append("   ").Append(opts[i]);
                        }
                        sb.Append('\n').Append(UseKey).Append(" Lock in   ").Append(AltUseKey).Append(" Next option");
                    }
                    else
                        sb.Append("\nYou're out of this hand.");
                    break;

                default:
                    sb.Append('\n').Append(UseKey).Append(" Sit in for ").Append(bet).Append(" coins");
                    break;
            }
            return sb.ToString();
        }

        // Options a player's cursor can land on - the real ones, plus cash out from Round 2.
        private static string[] OptionList(ZDO zdo)
        {
            string joined = zdo.GetString(KeyOpts, "");
            // Checked because splitting an empty string yields one empty label.
            return joined.Length == 0 ? new string[0] : joined.Split('|');
        }

        // Resets the cursor when a new round starts, so nobody walks in with a stale choice.
        private void SyncSelection(ZDO zdo, int count)
        {
            int id = zdo.GetInt(KeyRoundId, 0);
            if (id != pickRoundId) { pickRoundId = id; pickIndex = 0; }
            // Clamped in case the list got shorter; with no options the cursor stays at 0.
            pickIndex = Mathf.Clamp(pickIndex, 0, Mathf.Max(0, count - 1));
        }

        private static string MyRow(string view)
        {
            var self = Player.m_localPlayer;
            if (self == null) return null;
            // Rows start with the name followed by " (", so another name that merely begins the
            // same way does not match.
            string mine = self.GetPlayerName() + " (";
            foreach (string l in view.Split('\n'))
                if (l.StartsWith(mine)) return l;
            return null;
        }

        protected override void OnPlayerInteract(Player player, bool alt)
        {
            ZDO zdo = nview.GetZDO();
            // While a hand is playing, Use and Alt work the pick menu; joining is only possible in
            // other phases.
            if (zdo.GetInt(KeyPhase, (int)Phase.Idle) == (int)Phase.Playing)
            {
                string[] options = OptionList(zdo);
                if (options.Length == 0) return;
                SyncSelection(zdo, options.Length);

                if (alt)
                {
                    pickIndex = (pickIndex + 1) % options.Length;
                    LocalSound(CasinoSound.Select);
                    player.Message(MessageHud.MessageType.Center, "Selected: " + options[pickIndex]);
                }
                else
                {
                    // The round id goes with the pick so the owner can drop a pick made against an
                    // older menu.
                    nview.InvokeRPC("RTB_Pick", pickIndex, zdo.GetInt(KeyRoundId, 0));
                }
                return;
            }

            // The stake is taken on this client first; the owner sends it back through Refund if
            // it turns the join down.
            if (!TakeStake(player, out int bet)) return;
            nview.InvokeRPC("RTB_Join", bet, player.GetPlayerName(), NearestSeat(player));
        }

        // --- Housekeeping ------------------------------------------------------------
        private void Update()
        {
            // Only the owner advances the game.
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;
            var zdo = nview.GetZDO();

            if (phase == Phase.Idle)
            {
                // The synced state shows a hand that this client is not running, so the table is
                // reset to idle.
                if (zdo.GetInt(KeyPhase, (int)Phase.Idle) != (int)Phase.Idle)
                {
                    zdo.Set(KeyPhase, (int)Phase.Idle);
                    zdo.Set(KeyOpts, "");
                    zdo.Set(KeyView, "The previous hand was abandoned.");
                    zdo.Set(KeyCards, "");
                    zdo.Set(KeyPiles, "");
                    zdo.Set(KeySeats, "");
                }
                // Runs every frame while the table is idle.
                HouseRelease();
                return;
            }
            if (!TimerExpired()) return;

            // An expired lobby timer deals the hand; an expired pick timer closes the round and
            // settles seats that did not pick.
            if (phase == Phase.Lobby) StartHand();
            else EndRound();
        }

        protected override void OnCountdown(int secondsLeft)
        {
            // Only the last three seconds are announced.
            if (game == null || secondsLeft < 1 || secondsLeft > 3) return;
            foreach (var s in game.Seats)
                if (phase == Phase.Lobby) Tell(s.Peer, "Dealing in " + secondsLeft + "...");
                else if (phase == Phase.Playing && s.Status == RideStatus.Riding && s.Pick < 0)
                    Tell(s.Peer, "Pick! " + secondsLeft + "...");
        }

        // --- RPCs ------------------------------------------------------------------
        private void RPC_Join(long sender, int bet, string playerName, int chair)
        {
            if (!nview.IsOwner()) return;
            // Each rejection below refunds the stake the client has already taken.
            if (bet != nview.GetZDO().GetInt(KeyBet, 100)) { Refund(sender, bet, "Wrong bet size, stake returned."); return; }
            if (phase == Phase.Playing) { Refund(sender, bet, "A hand is in progress, stake returned. Join the next one."); return; }

            // The first join on an idle table gets a fresh deck, with payouts read from config at
            // that moment.
            if (phase == Phase.Idle)
            {
                game = new RideTheBusEngine(RideTheBusEngine.ShuffledDeck(rng), RideTheBusEngine.ParsePayouts(CasinoPlugin.RideBusPayouts.Value));
                slots.Clear();
            }
            if (game.Seats.Any(s => s.Peer == sender)) { Refund(sender, bet, "You're already in this hand, stake returned."); return; }
            if (game.Seats.Count >= CasinoPlugin.MaxPlayers.Value) { Refund(sender, bet, "Table is full, stake returned."); return; }

            // A player can reach the top payout - the house has to be able to pay.
            if (!HouseTake(sender, bet, (int)Math.Ceiling(bet * game.Payout(RideTheBusEngine.Rounds)))) return;

            if (phase == Phase.Idle)
            {
                // Only the first successful join starts the lobby timer; later joins do not extend
                // it.
                phase = Phase.Lobby;
                StartTimer(CasinoPlugin.LobbySeconds.Value);
            }
            game.AddSeat(sender, playerName, bet);
            slots[sender] = CardTables.AssignSlot(slots.Values, chair, Seats.Length);
            Publish();
            Announce(playerName + " sits in for " + bet + " coins.");
            Sound(CasinoSound.Bet);
        }

        private void StartHand()
        {
            phase = Phase.Playing;
            // The engine must open round 1 before BeginRound publishes its options.
            game.StartHand();
            BeginRound();
            foreach (var s in game.Seats)
                Tell(s.Peer, "Round 1/" + RideTheBusEngine.Rounds + ": " + game.Question()
                    + " Right pays x" + RideTheBusEngine.Fmt(game.Payout(1)) + ". Shift+E changes your pick, E locks it in.");
        }

        private void BeginRound()
        {
            // The id is bumped before Publish so clients receive the new id together with the new
            // options.
            roundId++;
            StartTimer(CasinoPlugin.PickSeconds.Value);
            Publish();
        }

        private void RPC_Pick(long sender, int optionIndex, int id)
        {
            // Picks carrying an old round id are ignored, as is any pick that arrives outside
            // play.
            if (!nview.IsOwner() || phase != Phase.Playing || id != roundId) return;
            // CashedOut has no case of its own and falls through to Settle, which pays the
            // cash-out.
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
            Settle();
            // If every seat is out, the hand ends with no card. When everyone still riding has
            // picked, the round closes at once instead of waiting for the timer.
            if (game.RidingCount == 0) { FinishHand(); return; }
            if (game.AllPicked) EndRound();
            else Publish();
        }

        private void EndRound()
        {
            // Stopped first; BeginRound starts a fresh timer if the hand goes on.
            StopTimer();
            var outcome = game.EndRound();
            // No card is flipped when nobody was still riding.
            if (outcome.Card >= 0) Sound(CasinoSound.Card);
            Settle();
            if (outcome.Headline != null)
                try { Announce(outcome.Headline); }
                catch (Exception e) { CasinoPlugin.Log.LogError("Ride the Bus announce failed: " + e); }

            if (outcome.HandOver) { FinishHand(); return; }

            // The engine has already moved Round on, so the messages below name the new question
            // and its payout.
            BeginRound();
            foreach (var s in outcome.Advanced)
                Tell(s.Peer, "The card is the " + outcome.CardName + " - correct! You're on x" + RideTheBusEngine.Fmt(s.Multiplier)
                     + ". Round " + game.Round + "/" + RideTheBusEngine.Rounds + ": " + game.Question()
                     + " Right pays x" + RideTheBusEngine.Fmt(game.Payout(game.Round)) + ".");
        }

        // --- Wallet + display ---------------------------------------------------------
        // Pays each settled seat; a failed payout is logged and the rest still go out.
        private void Settle()
        {
            // Draining the queue means each settlement is paid once, even if Settle runs again in
            // the same round.
            foreach (RideSettlement st in game.TakeSettlements())
            {
                try { PayOutcome(st.Seat.Peer, st.Payout, st.Seat.Bet, st.Note, false); }
                catch (Exception e) { CasinoPlugin.Log.LogError("Ride the Bus payout failed: " + e); }
            }
        }

        private void FinishHand()
        {
            StopTimer();
            phase = Phase.Idle;
            HouseRelease();
            // Options are cleared while Drawn and the seats stay, so the idle view shows the last
            // hand.
            game.Options = new List<RideOption>();
            Publish();
        }

        private void Publish()
        {
            // Rewrites every synced key each time; it is only reached on the owner.
            var zdo = nview.GetZDO();
            zdo.Set(KeyPhase, (int)phase);
            zdo.Set(KeyRoundId, roundId);
            // Options are offered only while Playing; Idle and Lobby publish an empty list.
            zdo.Set(KeyOpts, phase == Phase.Playing ? OptionsText() : "");
            zdo.Set(KeyView, BuildView());
            zdo.Set(KeyCards, game == null ? "" : CardTables.EncodeRideBus(game.Drawn, phase == Phase.Playing));
            zdo.Set(KeyPiles, BuildPiles());
            zdo.Set(KeySeats, game == null ? "" : BetPiles.EncodeSeats(game.Seats.Select(s =>
            {
                // A seat without a slot is sent with slot -1.
                int slot; return new SeatInfo { Peer = s.Peer, Slot = slots.TryGetValue(s.Peer, out slot) ? slot : -1, Flags = "" };
            })));
        }

        // One pile per player, at their seat. State P while their pick is still open.
        private string BuildPiles()
        {
            if (game == null) return "";
            var piles = new List<BetPile>();
            foreach (var s in game.Seats)
            {
                int slot;
                // Seats without a slot get no pile.
                if (!slots.TryGetValue(s.Peer, out slot) || slot < 0) continue;
                var p = new BetPile { Slot = slot, Coins = BetPiles.CoinsFor(s.Multiplier) };
                if (s.Status == RideStatus.Riding)
                    p.State = phase == Phase.Playing && s.Pick < 0 ? 'P' : 'S';
                else if (s.Status == RideStatus.Bust)
                    p.State = 'L';
                else
                    p.State = s.Multiplier > 1 ? 'W' : 'T';
                piles.Add(p);
            }
            return BetPiles.Encode(piles);
        }

        private string OptionsText()
        {
            // The cash-out label comes last, at index Options.Count, which the engine treats as
            // cash out. It shows Payout(Round - 1), the multiplier won in the round just cleared,
            // for example x2 at round 2 with the defaults.
            var labels = game.Options.Select(o => o.Label).ToList();
            if (game.Round >= 2)                                    // no cashing out on the opening call
                labels.Add("Cash out x" + RideTheBusEngine.Fmt(game.Payout(game.Round - 1)));
            return string.Join("|", labels.ToArray());
        }

        private string BuildView()
        {
            if (game == null) return "";
            var sb = new StringBuilder();
            // Shows "Cards:" during play and "Last hand:" once the hand is over.
            if (game.Drawn.Count > 0)
                sb.Append(phase == Phase.Playing ? "Cards: " : "Last hand: ")
                  .Append(string.Join(", ", game.Drawn.Select(RideTheBusEngine.CardName).ToArray())).Append('\n');
            if (phase == Phase.Playing)
                sb.Append("Round ").Append(game.Round).Append('/').Append(RideTheBusEngine.Rounds).Append(": ")
                  .Append(game.Question()).Append(" (right = x").Append(RideTheBusEngine.Fmt(game.Payout(game.Round))).Append(")\n");
            foreach (var s in game.Seats)
            {
                // Each row begins "Name (bet)", the prefix MyRow matches; the hover text looks for
                // " - locked:" and " - choosing..." in it.
                sb.Append(s.Name).Append(" (").Append(s.Bet).Append(")");
                if (s.Status == RideStatus.Riding)
                {
                    if (phase == Phase.Lobby) sb.Append(" - ready");
                    else sb.Append(" x").Append(RideTheBusEngine.Fmt(s.Multiplier)).Append(s.Pick >= 0 ? " - locked: " + s.PickLabel : " - choosing...");
                }
                else sb.Append(" - ").Append(s.Result);
                sb.Append('\n');
            }
            // Trims the final newline so the read-out ends on the last row.
            return sb.ToString().TrimEnd('\n');
        }
    }
}
