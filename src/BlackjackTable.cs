using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BepInEx.Logging;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// A blackjack table you sit at and play at. Walk over and press the key to take a seat
    /// with a bet; the hand is dealt to everyone at the table.
    ///
    /// A deal comes together when the first seat joins. From then on each hand runs on its
    /// own clock (<c>CasinoPlugin.TurnSeconds</c>), shown as a countdown. When it runs out
    /// every hand still open stands, so nobody can hold the table up. Once nobody is playing
    /// the next seat to join starts the next deal.
    /// </summary>
    public partial class BlackjackTable : CasinoTableBase
    {
        // Synced ZDO values.
        private const string KeyPhase = "bj_phase";
        private const string KeyView = "bj_view";
        internal const string KeyCards = "bj_cards";
        internal const string KeyPiles = "bj_piles";

        private enum Phase { Idle, Lobby, Playing }

        private readonly System.Random rng = new System.Random();
        /// <summary>
        /// Peer to slot index, kept on the owner and cleared at the start of each deal.
        /// </summary>
        private readonly Dictionary<long, int> slots = new Dictionary<long, int>();

        // Owner-only state
        private BlackjackEngine game;
        private Phase phase = Phase.Idle;

        // Seat angles.
        internal static readonly float[] Seats = { 100f, 140f, 180f, 220f, 260f };

        /// <summary>Staking on a hand in progress. The extra stake has to match the Bet the
        /// dealer locked in with, so these always go to the host.</summary>
        private const int ExtraDouble = 1;
        private const int ExtraSplit = 2;

        /// <summary>
        /// What the open prompt was last built for, so the panel only gets rebuilt when there
        /// is something new - opening it again would push it back to the centre of the screen.
        /// </summary>
        private string movesShownFor = "";
        private float nextMovesCheck;

        /// <summary>The cell ids of the moves offered on the panel: hit, stand, double and split.</summary>
        private const int MoveHit = 0, MoveStand = 1, MoveDouble = 2, MoveSplit = 3;

        protected override string TableName { get { return "Blackjack Table"; } }
        protected override int ConfiguredBet { get { return CasinoPlugin.BlackjackBet.Value; } }
        protected override float[] SeatAngles { get { return Seats; } }
        protected override float SeatRadius { get { return CasinoPlugin.ChairRadius.Value + 0.2f; } }
        /// <summary>
        /// Lobby and Playing both count as busy.
        /// </summary>
        protected override bool Busy { get { return phase != Phase.Idle; } }

        protected override int BankCoverNeeded
        {
            get
            {
                // The house must cover the worst payout less the stake it already holds: the
                // larger of twice the bet and bet times the payout, minus the bet. With bet 100
                // and payout 2.5 that is max(200, 250) - 100 = 150.
                int bet = nview.GetZDO().GetInt(KeyBet, 100);
                return Math.Max(bet * 2,
                    (int)Math.Round((double)(bet * CasinoPlugin.BlackjackPayout.Value))) - bet;
            }
        }

        protected override void RegisterGameRpcs()
        {
            nview.Register<int, string, int>("BJ_Join", RPC_Join);
            nview.Register<bool>("BJ_Action", RPC_Action);
            nview.Register<int, int>("BJ_Extra", RPC_Extra);
        }

        protected override string GameHoverText(ZDO zdo)
        {
            int bet = zdo.GetInt(KeyBet, 100);
            var phase = (Phase)zdo.GetInt(KeyPhase, 0);
            string view = zdo.GetString(KeyView, "");
            int secs = SecondsLeft(zdo);

            var sb = new StringBuilder("Blackjack - " + bet + " coins a hand");
            if (view.Length > 0) sb.Append('\n').Append(view);

            switch (phase)
            {
                case Phase.Lobby:
                    sb.Append('\n').Append(UseKey).Append(" Sit in  (dealing in ").Append(secs).Append("s)");
                    break;
                case Phase.Playing:
                    SeatInfo mine;
                    if (LocalSeat(out mine) && mine.Flags.IndexOf('P') >= 0)
                    {
                        sb.Append('\n').Append(UseKey).Append(" Your move  (").Append(secs).Append("s)");
                        sb.Append(ExtrasHoverLine(bet));
                    }
                    else
                        sb.Append("\nHand in progress  (").Append(secs).Append("s)");
                    break;
                default:
                    sb.Append('\n').Append(UseKey).Append(" Sit in for ").Append(bet).Append(" coins");
                    break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// The extra-stake keys this seat still has - or nothing when it has none. The keys
        /// are read here, while the hover is shown, and a press sends the extra stake to the host.
        /// </summary>
        private string ExtrasHoverLine(int bet)
        {
            SeatInfo seat;
            // Outside play the flags are empty, so no extra keys are shown.
            if (!LocalSeat(out seat) || string.IsNullOrEmpty(seat.Flags)) return "";

            bool canDouble = seat.Flags.IndexOf('D') >= 0;
            bool canSplit = seat.Flags.IndexOf('S') >= 0;
            if (!canDouble && !canSplit) return "";

            string s = "\n";
            if (canDouble) s += "[<color=yellow><b>" + CasinoPlugin.DoubleKey.Value.MainKey + "</b></color>] Double down   ";
            if (canSplit) s += "[<color=yellow><b>" + CasinoPlugin.SplitKey.Value.MainKey + "</b></color>] Split   ";
            s += "(" + bet + " more coins)";

            var player = Player.m_localPlayer;
            // Keys are not read while typing in a text box, the console or chat, so typed letters
            // never stake coins.
            if (player == null || TextInput.IsVisible() || Console.IsVisible()
                || Chat.instance != null && Chat.instance.HasFocus())
                return s;

            // Double wins when both keys are down. A kind of 0 means no key was pressed and
            // nothing is sent.
            int kind = (canDouble && CasinoPlugin.DoubleKey.Value.IsDown()) ? ExtraDouble
                     : (canSplit && CasinoPlugin.SplitKey.Value.IsDown())   ? ExtraSplit
                     : 0;

            int extra;
            // The stake is taken on this client first. The host refunds it if the move is refused.
            if (kind != 0 && TakeStake(player, out extra))
                nview.InvokeRPC("BJ_Extra", kind, extra);

            return s;
        }

        protected override void OnPlayerInteract(Player player, bool alt)
        {
            // While a hand is played, the interact key opens the move panel instead of joining.
            if (nview.GetZDO().GetInt(KeyPhase, 0) == (int)Phase.Playing)
            {
                OpenMoves(player);
                return;
            }

            int bet;
            if (!TakeStake(player, out bet)) return;

            // chair is where this player happens to be standing, not an assigned seat.
            nview.InvokeRPC("BJ_Join", bet, player.GetPlayerName(), NearestSeat(player));
        }

        /// <summary>This player's line of the round, for the open panel to show. Empty
        /// when they are not at the table.</summary>
        private static string MyLine(ZDO zdo)
        {
            var me = Player.m_localPlayer;
            if (me == null) return "";

            // Matches the "Name (bet)" lines written by BuildView. If two seats share a name, the
            // first line wins.
            string prefix = me.GetPlayerName() + " (";
            foreach (string line in zdo.GetString(KeyView, "").Split('\n'))
                if (line.StartsWith(prefix, StringComparison.Ordinal)) return line;
            return "";
        }

        /// <summary>Whether the local player's hand is open for a move while a hand is played.</summary>
        private bool HasMove(out SeatInfo seat)
        {
            // Defaulted so Flags is never null when this returns false.
            seat = new SeatInfo { Slot = -1, Flags = "" };
            if (nview == null || !nview.IsValid()
                || nview.GetZDO().GetInt(KeyPhase, 0) != (int)Phase.Playing) return false;

            return LocalSeat(out seat) && seat.Flags.IndexOf('P') >= 0;
        }

        private void ShowMovesWhenDue()
        {
            // Checked a few times a second, and never over a panel that is already open.
            if (Time.time < nextMovesCheck || BetPanel.IsOpen) return;

            // At most four checks a second.
            nextMovesCheck = Time.time + 0.25f;

            SeatInfo seat;
            if (!HasMove(out seat)) return;

            var player = Player.m_localPlayer;
            // 25 is a squared distance, so the panel only opens within 5 units of the table.
            if (player == null
                || (player.transform.position - transform.position).sqrMagnitude
                   > 25f) return;

            // Nothing changed since it was last shown - rebuilding would only move it back.
            string key = MyLine(nview.GetZDO()) + "|" + seat.Flags;
            if (key == movesShownFor) return;

            movesShownFor = key;
            OpenMoves(player);
        }

        private void OpenMoves(Player player)
        {
            var host = new Moves(this, player);
            // No panel opens for a player out of range, dead, or without an open hand.
            if (!host.StillOpen()) return;

            int bet = nview.GetZDO().GetInt(KeyBet, 100);
            var cells = new List<BetPanel.Cell>
            {
                new BetPanel.Cell { Id = MoveHit, Label = "Hit", X = 0f, Y = 0f, W = 4f, H = 1.2f,
                                    Tint = new Color(0.55f, 0.85f, 0.55f) },
                new BetPanel.Cell { Id = MoveStand, Label = "Stand", X = 4f, Y = 0f, W = 4f, H = 1.2f,
                                    Tint = new Color(0.85f, 0.45f, 0.40f) },
                new BetPanel.Cell { Id = MoveDouble, Label = "Double down  (+" + bet + ")", X = 0f, Y = 1.4f, W = 4f },
                new BetPanel.Cell { Id = MoveSplit, Label = "Split  (+" + bet + ")", X = 4f, Y = 1.4f, W = 4f },
            };

            // Two rows on an 8 by 2.4 grid: Hit and Stand at the top, Double and Split 1.4 below.
            BetPanel.Open(host, cells, 8f, 2.4f);
        }

        /// <summary>The move picker for a hand: hit, stand, double or split, sent to the host.</summary>
        private sealed class Moves : BetPanel.IHost
        {
            private readonly BlackjackTable table;
            private readonly Player player;
            public Moves(BlackjackTable table, Player player) { this.table = table; this.player = player; }

            private ZDO Zdo
            {
                get
                {
                    if (table == null || table.nview == null || !table.nview.IsValid()) return null;
                    return table.nview.GetZDO();
                }
            }

            public string Title { get { return "Blackjack - your move"; } }

            public string Status()
            {
                ZDO zdo = Zdo;
                if (zdo == null) return "";

                // The dealer's up card and the player's own line - not the whole board.
                string dealer = "";
                foreach (string line in zdo.GetString(KeyView, "").Split('\n'))
                    if (line.StartsWith("Dealer:", StringComparison.Ordinal)) dealer = line;

                string mine = MyLine(zdo);
                // Keeps only what follows the first ": ", dropping the name and bet.
                int colon = mine.IndexOf(": ", StringComparison.Ordinal);
                if (colon >= 0) mine = mine.Substring(colon + 2);

                return dealer + "   (" + SecondsLeft(zdo) + "s)\nYou: " + mine;
            }

            /// <summary>
            /// No chips are placed and nothing can be taken back on this panel.
            /// </summary>
            public int Chips(int id) { return 0; }

            public bool CanTakeBack { get { return false; } }
            public void ClearMine() { }

            public bool Available(int id)
            {
                SeatInfo seat;
                if (table == null || !table.HasMove(out seat)) return false;
                if (id == MoveDouble) return seat.Flags.IndexOf('D') >= 0;
                if (id == MoveSplit) return seat.Flags.IndexOf('S') >= 0;
                return true;
            }

            public void Add(int id)
            {
                // The table may have moved on between opening the panel and the click, so moves
                // are checked again.
                if (!Available(id)) return;

                if (id == MoveHit || id == MoveStand)
                    table.nview.InvokeRPC("BJ_Action", id == MoveHit);
                else
                {
                    // Staking more - take it the same way a seat's stake is taken, so a player
                    // who cannot cover it gets told straight away rather than by a refund.
                    int extra;
                    if (table.TakeStake(player, out extra))
                        table.nview.InvokeRPC("BJ_Extra", id == MoveDouble ? ExtraDouble : ExtraSplit, extra);
                }
                // An accepted pick plays the sound and closes the panel, even when TakeStake
                // refused the extra stake.
                table.LocalSound(CasinoSound.LockIn);
                BetPanel.Close();
            }

            public bool StillOpen()
            {
                SeatInfo seat;
                if (player == null || player != Player.m_localPlayer || player.IsDead()
                    || table == null || !table.HasMove(out seat)) return false;

                return (player.transform.position - table.transform.position).sqrMagnitude
                       <= 25f;
            }
        }

        private void Update()
        {
            if (nview == null || !nview.IsValid()) return;

            // The panel check runs on every client. Everything after it runs only on the owner.
            ShowMovesWhenDue();
            if (!nview.IsOwner()) return;

            ZDO zdo = nview.GetZDO();

            if (phase == Phase.Idle)
            {
                // A phase left on the ZDO with no engine behind it (after a restart) is
                // cleared, so the next player starts a fresh deal.
                if (zdo.GetInt(KeyPhase, 0) != (int)Phase.Idle)
                {
                    zdo.Set(KeyPhase, (int)Phase.Idle);
                    zdo.Set(KeyView, "The previous hand was abandoned.");
                    zdo.Set(KeyCards, "");
                    zdo.Set(KeyPiles, "");
                    zdo.Set(KeySeats, "");
                }
                // An idle table holds no bank cover.
                HouseRelease();
                return;
            }

            if (!TimerExpired()) return;

            if (phase == Phase.Lobby) StartHand();
            else
            {
                // Hands still open when the clock runs out stand on what they have - a
                // player who never acts cannot hold up the table.
                game.StandAll();
                Settle();
            }
        }

        protected override void OnCountdown(int secondsLeft)
        {
            // Only the last three seconds are called out, and only while an engine exists. In
            // play, only seats still playing hear it.
            if (game == null || secondsLeft < 1 || secondsLeft > 3) return;

            foreach (BjSeat seat in game.Seats)
            {
                if (phase == Phase.Lobby)
                    Tell(seat.Peer, "Dealing in " + secondsLeft + "...");
                else if (phase == Phase.Playing && seat.Status == BjStatus.Playing)
                    Tell(seat.Peer, "Hit or stand! " + secondsLeft + "...");
            }
        }

        // --- Host RPCs ---------------------------------------------------------

        private void RPC_Join(long sender, int bet, string playerName, int chair)
        {
            if (!nview.IsOwner()) return;

            // Only the table's configured bet is accepted. Any other amount is refunded.
            if (bet != nview.GetZDO().GetInt(KeyBet, 100))
            {
                Refund(sender, bet, "Wrong bet size, stake returned.");
                return;
            }

            // A hand already in progress cannot be joined - the cards are out.
            if (phase == Phase.Playing)
            {
                Refund(sender, bet, "A hand is in progress, stake returned. Join the next one.");
                return;
            }

            // A new deal gets a freshly shuffled deck and forgets the previous deal's slots. This
            // must run before the seat checks below, which read game.
            if (phase == Phase.Idle)
            {
                game = new BlackjackEngine(BlackjackEngine.ShuffledDeck(rng), rng);
                slots.Clear();
            }

            // A second join from the same peer is refunded, not given a second seat.
            if (game.Seats.Any(s => s.Peer == sender))
            {
                Refund(sender, bet, "You're already in this hand, stake returned.");
                return;
            }

            if (game.Seats.Count >= CasinoPlugin.MaxPlayers.Value)
            {
                Refund(sender, bet, "Table is full, stake returned.");
                return;
            }

            // Same worst case as BankCoverNeeded, before the stake is subtracted. With bet 100 and
            // payout 2.5 the house sets aside 250 for this seat.
            int worst = Math.Max(bet * 2,
                (int)Math.Round((double)(bet * CasinoPlugin.BlackjackPayout.Value)));
            // On false nothing else changes here: no seat is added and the phase stays where it
            // was.
            if (!HouseTake(sender, bet, worst)) return;

            // The phase moves to Lobby only after the first stake is banked, so a refused first
            // join leaves the table Idle with its lobby timer unstarted.
            if (phase == Phase.Idle)
            {
                phase = Phase.Lobby;
                StartTimer(CasinoPlugin.LobbySeconds.Value);
            }

            game.AddSeat(sender, playerName, bet);
            // The slot starts from the chair the player stood nearest, among the slots not yet
            // taken.
            slots[sender] = CardTables.AssignSlot(slots.Values, chair, Seats.Length);
            Publish(false);
            Announce(playerName + " sits in for " + bet + " coins.");
            Sound(CasinoSound.Bet);
        }

        private void StartHand()
        {
            phase = Phase.Playing;
            bool dealerBlackjack = game.Deal();
            StartTimer(CasinoPlugin.TurnSeconds.Value);

            foreach (BjSeat seat in game.Seats)
            {
                string options = game.CanSplit(seat)
                    ? "  (" + CasinoPlugin.DoubleKey.Value.MainKey + " doubles, " + CasinoPlugin.SplitKey.Value.MainKey + " splits)"
                    : game.CanDouble(seat)
                        ? "  (" + CasinoPlugin.DoubleKey.Value.MainKey + " doubles)"
                        : "";
                Tell(seat.Peer, "Your hand: " + BlackjackEngine.Describe(seat) + options);
            }
            Announce("Cards are out! Dealer shows " + BlackjackEngine.CardName(game.Dealer[0]) + ".");
            Sound(CasinoSound.Card);

            // A dealer blackjack settles at once and no player gets a move. Settle also stops the
            // timer just started.
            if (dealerBlackjack) Settle();
            else Publish(false);
        }

        private void RPC_Action(long sender, bool hit)
        {
            if (!nview.IsOwner() || phase != Phase.Playing) return;

            // NotSeated and Ignored return before any message or publish. Every other result goes
            // on to update the hand.
            switch (game.Act(sender, hit))
            {
                case BjActionResult.NotSeated: Tell(sender, "You're not in this hand."); return;
                case BjActionResult.Ignored: return;
            }

            Tell(sender, "Your hand: " + BlackjackEngine.Describe(game.SeatFor(sender)));
            if (hit) Sound(CasinoSound.Card); // the new card arrives

            // Settling happens when the last open hand closes, without waiting for the clock.
            if (game.AnyPlaying) Publish(false);
            else Settle();
        }

        /// <summary>
        /// The extra stakes - doubling or splitting. Refunded to the player when the move
        /// cannot be made.
        /// </summary>
        private void RPC_Extra(long sender, int kind, int bet)
        {
            if (!nview.IsOwner()) return;
            string name = kind == ExtraDouble ? "double down" : "split";

            // game is null before any deal has started on this owner.
            if (phase != Phase.Playing || game == null)
            {
                Refund(sender, bet, "There's no hand to " + name + " on, stake returned.");
                return;
            }

            BjSeat seat = game.SeatFor(sender);
            if (seat == null)
            {
                Refund(sender, bet, "You're not in this hand, stake returned.");
                return;
            }

            // Only ever the same stake again - anything else came from a tampered client.
            if (bet != seat.Bet)
            {
                Refund(sender, bet, "Wrong bet size, stake returned.");
                return;
            }

            if (kind != ExtraDouble && kind != ExtraSplit)
            {
                Refund(sender, bet, "Stake returned.");
                return;
            }

            // Checked BEFORE the stake is banked, so a refused move never costs anything.
            if (kind == ExtraDouble ? !game.CanDouble(seat) : !game.CanSplit(seat))
            {
                Refund(sender, bet, "You can't " + name + " now, stake returned.");
                return;
            }

            // An extra stake is covered at twice its size. A 100 double or split sets aside 200.
            if (!HouseTake(sender, bet, bet * 2)) return;

            if (kind == ExtraDouble) game.Double(sender);
            else
            {
                game.Split(sender);

                // A second hand is a second decision, and on the clock with the rest of them.
                StartTimer(CasinoPlugin.TurnSeconds.Value);
            }

            Tell(sender, "Your hand: " + BlackjackEngine.Describe(seat));
            Announce(seat.Name + (kind == ExtraDouble
                ? " doubles down." : " splits."));

            // The confirm, and the card that arrives with it.
            Sound(CasinoSound.Bet);
            Sound(CasinoSound.Card);

            if (game.AnyPlaying) Publish(false);
            else Settle();
        }

        private void Settle()
        {
            StopTimer();
            BjResult result = game.Settle(CasinoPlugin.BlackjackPayout.Value);
            // Idle has to be set before Publish. BuildWho then writes empty flags, and every
            // client's move panel sees no open hand and stops offering moves.
            phase = Phase.Idle;
            Publish(true); // show the dealer's hole card at once

            foreach (BjPayment p in result.Payments)
            {
                // Each payment on its own, so one failed payout does not stop the rest,
                // the bank release or the announcement.
                try
                {
                    // The last argument marks a natural blackjack for PayOutcome.
                    PayOutcome(p.Seat.Peer, p.Payout, p.Seat.Staked, p.Note,
                        p.Seat.Status == BjStatus.Blackjack);
                }
                catch (Exception e)
                {
                    CasinoPlugin.Log.LogError("Blackjack payout failed: " + e);
                }
            }
            // The bank cover is released only after every payment has been tried.
            HouseRelease();

            // The dealer's part of the round, said once.
            try
            {
                Announce(result.DealerText);
            }
            catch (Exception e)
            {
                CasinoPlugin.Log.LogError("Blackjack announce failed: " + e);
            }
        }

        private void Publish(bool revealDealer)
        {
            ZDO zdo = nview.GetZDO();
            zdo.Set(KeyPhase, (int)phase);
            zdo.Set(KeyView, BuildView(revealDealer));
            // Until the reveal, hidden dealer cards are sent as -1.
            zdo.Set(KeyCards, BuildCards(revealDealer));
            zdo.Set(KeyPiles, BuildPiles());
            zdo.Set(KeySeats, BuildWho());
        }

        /// <summary>Who sits in which slot, and while a hand is played which moves each seat
        /// still has: P for an open hand, D for double, S for split.</summary>
        private string BuildWho()
        {
            if (game == null) return "";
            return BetPiles.EncodeSeats(game.Seats.Select(s =>
            {
                int slot;
                if (!slots.TryGetValue(s.Peer, out slot)) slot = -1;
                // Flags stay empty outside play, so no client is offered a move in the lobby or
                // after settling.
                string flags = phase != Phase.Playing ? ""
                    : (s.Active != null ? "P" : "") + (game.CanDouble(s) ? "D" : "") + (game.CanSplit(s) ? "S" : "");
                return new SeatInfo { Peer = s.Peer, Slot = slot, Flags = flags };
            }));
        }

        /// <summary>The round's stakes as coin piles at each seat's slot, sized relative to the
        /// bet and marked lost, won, returned, in play or staked.</summary>
        private string BuildPiles()
        {
            if (game == null) return "";
            var list = new List<BetPile>();
            foreach (BjSeat seat in game.Seats)
            {
                int slot;
                // Seats without a slot get no pile and no cards, but still appear in the hover
                // view.
                if (!slots.TryGetValue(seat.Peer, out slot) || slot < 0) continue;

                var pile = new BetPile
                {
                    Slot = slot,
                    Coins = BetPiles.CoinsFor((double)seat.Staked / Math.Max(1, seat.Bet)),
                };

                if (seat.Result != null)
                {
                    // A payout equal to the stake is the stake coming back unchanged.
                    pile.State = seat.Payout <= 0 ? 'L'
                               : seat.Payout > seat.Staked ? 'W'
                               : 'T';
                    if (seat.Payout > 0)
                        pile.Coins = BetPiles.CoinsFor((double)seat.Payout / Math.Max(1, seat.Bet));
                }
                else
                {
                    // A bust is decided even while play goes on elsewhere.
                    if (seat.Status == BjStatus.Bust) pile.State = 'L';
                    else
                        pile.State = phase == Phase.Playing && seat.Status == BjStatus.Playing
                                   ? 'P' : 'S';
                }
                list.Add(pile);
            }
            return BetPiles.Encode(list);
        }

        /// <summary>The cards on the felt - every seated player's hands at their chair, and
        /// the dealer's at the middle. Until the dealer is revealed only the dealer's first
        /// card is shown.</summary>
        private string BuildCards(bool revealDealer)
        {
            if (game == null) return "";
            var dealer = new List<int>();
            for (int i = 0; i < game.Dealer.Count; i++)
                dealer.Add(revealDealer || i == 0 ? game.Dealer[i] : -1);

            var hands = new List<KeyValuePair<int, IList<IList<int>>>>();
            foreach (BjSeat seat in game.Seats)
            {
                int slot;
                if (!slots.TryGetValue(seat.Peer, out slot) || slot < 0) continue;
                hands.Add(new KeyValuePair<int, IList<IList<int>>>(
                    slot, seat.Hands.Select<BjHand, IList<int>>(h => h.Cards).ToList()));
            }
            return CardTables.EncodeBlackjack(dealer, hands);
        }

        /// <summary>The hover text: dealer's up card, then every seat's hand and coins in it.</summary>
        private string BuildView(bool revealDealer)
        {
            if (game == null) return "";
            var sb = new StringBuilder();

            if (game.Dealer.Count > 0)
            {
                sb.Append("Dealer: ");
                if (revealDealer)
                    sb.Append(BlackjackEngine.CardsText(game.Dealer)).Append(" = ")
                      .Append(BlackjackEngine.Total(game.Dealer));
                else
                    sb.Append(BlackjackEngine.CardName(game.Dealer[0])).Append(" ??");
                sb.Append('\n');
            }

            foreach (BjSeat seat in game.Seats)
            {
                sb.Append(seat.Name).Append(" (").Append(seat.Bet).Append(")");
                if (seat.Cards.Count > 0) sb.Append(": ").Append(BlackjackEngine.Describe(seat));
                if (seat.Result != null) sb.Append(" - ").Append(seat.Result);
                sb.Append('\n');
            }
            return sb.ToString().TrimEnd('\n');
        }
    }
}
