/*
 * Runs a multiplayer blackjack table in which only the owner of the network object decides what
 * happens. A client takes its stake locally and then sends a join, action or double/split RPC. The
 * owner checks each request, refunds any it rejects, drives a BlackjackEngine and writes phase, a
 * text view, encoded cards, bet piles and seat flags into the ZDO. Every client builds its hover
 * text and visuals from that ZDO data. While the owner is in Lobby or Playing, its Update moves
 * the game on when the shared timer runs out. A separate static class builds the table's mesh
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jotunn.Managers;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// A blackjack table for up to five players against the dealer, with the
    /// house staking the dealer.  Phases:
    ///  Idle    – waiting for someone to sit in
    ///  Lobby   – a public countdown (LobbySeconds) for more players
    ///  Playing – hit / stand per player with a public clock
    /// </summary>
    public partial class BlackjackTable : CasinoTableBase
    {
        /// <summary>
        /// Seat angles in degrees around the table. A player's deck slot is an index into this
        /// array, and the model's shield layout uses its own copy of the same five values.
        /// </summary>
        internal static readonly float[] Seats = { 100f, 140f, 180f, 220f, 260f };

        /// <summary>
        /// Keys for the ZDO fields that Publish writes and the hover text reads, so that clients
        /// which do not own the table see the same state.
        /// </summary>
        private const string KeyPhase = "bj_phase";
        private const string KeyView = "bj_view";
        /// <summary>
        /// Internal rather than private, so other classes in the assembly can read the card and
        /// pile encodings.
        /// </summary>
        internal const string KeyCards = "bj_cards";
        internal const string KeyPiles = "bj_piles";

        /// <summary>
        /// One generator serves both the deck shuffle and the engine created on each first join.
        /// </summary>
        private readonly System.Random rng = new System.Random();
        /// <summary>
        /// Null until the first join of a round. After settling it is kept, so the final cards and
        /// results stay published until the next round replaces it.
        /// </summary>
        private BlackjackEngine game;
        private enum Phase { Idle, Lobby, Playing }
        /// <summary>
        /// Exists only on the owner. Code that runs on any client reads the phase stored in the ZDO
        /// instead.
        /// </summary>
        private Phase phase = Phase.Idle;

        // Each player's fixed seat around the table (their own deck slot), so
        // their cards stack on their own spot no matter who is actually sitting.
        private readonly Dictionary<long, int> slots = new Dictionary<long, int>();

        protected override string TableName => "Blackjack Table";
        protected override int ConfiguredBet => CasinoPlugin.BlackjackBet.Value;
        protected override float[] SeatAngles => Seats;
        protected override float SeatRadius => CasinoPlugin.ChairRadius.Value + 0.20f;
        protected override bool Busy => phase != Phase.Idle;

        // Extra stake for doubling or splitting: another bet on the hand.
        private const int ExtraDouble = 1;
        /// <summary>
        /// Sent over the BJ_Extra RPC as a plain int. ExtrasHoverLine uses 0 to mean no key is
        /// pressed.
        /// </summary>
        private const int ExtraSplit = 2;

        /// <summary>
        /// The house covers the larger of an even-money win or the blackjack payout, minus the
        /// player's own stake. For a bet of 100 at a 1.5 payout, max(200, 150) - 100 = 100. At a
        /// payout of 3, max(200, 300) - 100 = 200.
        /// </summary>
        protected override int BankCoverNeeded
        {
            get
            {
                int bet = nview.GetZDO().GetInt(KeyBet, 100);
                return Math.Max(bet * 2, (int)Math.Round(bet * CasinoPlugin.BlackjackPayout.Value)) - bet;
            }
        }

        /// <summary>
        /// The generic parameter lists must match the argument order that InvokeRPC uses in the
        /// interact and hover code.
        /// </summary>
        protected override void RegisterGameRpcs()
        {
            nview.Register<int, string, int>("BJ_Join", RPC_Join);
            nview.Register<bool>("BJ_Action", RPC_Action);
            nview.Register<int, int>("BJ_Extra", RPC_Extra);
        }

        /// <summary>
        /// Reads only ZDO values, so it works the same on the owner and on every other client.
        /// </summary>
        protected override string GameHoverText(ZDO zdo)
        {
            int bet = zdo.GetInt(KeyBet, 100);
            var phase = (Phase)zdo.GetInt(KeyPhase, (int)Phase.Idle);
            string view = zdo.GetString(KeyView, "");
            int seconds = SecondsLeft(zdo);

            var sb = new StringBuilder("Blackjack - " + bet + " coins a hand");
            if (view.Length > 0) sb.Append('\n').Append(view);
            switch (phase)
            {
                case Phase.Lobby:
                    sb.Append('\n').Append(UseKey).Append(" Sit in  (dealing in ").Append(seconds).Append("s)");
                    break;
                case Phase.Playing:
                    sb.Append('\n').Append(UseKey).Append(" Hit   ").Append(AltUseKey)
                        .Append(" Stand  (").Append(seconds).Append("s)");
                    // Building the hover line also polls the double and split keys, so those moves
                    // can only be sent while the player is looking at the table.
                    sb.Append(ExtrasHoverLine(bet));
                    break;
                default:
                    sb.Append('\n').Append(UseKey).Append(" Sit in for ").Append(bet).Append(" coins");
                    break;
            }
            return sb.ToString();
        }

        // Shows the double / split prompt for the local player's seat and sends
        // the request when its key is pressed.
        private string ExtrasHoverLine(int bet)
        {
            SeatInfo seat;
            // The flags come from the seat data that BuildWho published, and they are non-empty
            // only while a hand is being played.
            if (!LocalSeat(out seat) || string.IsNullOrEmpty(seat.Flags)) return "";
            bool dbl = seat.Flags.IndexOf('D') >= 0, spl = seat.Flags.IndexOf('S') >= 0;
            if (!dbl && !spl) return "";

            string line = "\n";
            if (dbl)
                line += "[<color=yellow><b>" + CasinoPlugin.DoubleKey.Value.MainKey + "</b></color>] Double down   ";
            if (spl)
                line += "[<color=yellow><b>" + CasinoPlugin.SplitKey.Value.MainKey + "</b></color>] Split   ";
            line += "(" + bet + " more coins)";

            Player me = Player.m_localPlayer;
            // Key presses are ignored while a text field, the console or chat has focus, so typing
            // cannot spend coins.
            if (me == null || TextInput.IsVisible() || Console.IsVisible() ||
                (Chat.instance != null && Chat.instance.HasFocus())) return line;

            // If both keys are held, double wins over split.
            int kind = dbl && CasinoPlugin.DoubleKey.Value.IsDown() ? ExtraDouble
                     : spl && CasinoPlugin.SplitKey.Value.IsDown() ? ExtraSplit
                     : 0;
            int stake;
            // The stake is deducted on this client first. The owner returns it with Refund if the
            // request is rejected.
            if (kind != 0 && TakeStake(me, out stake))
                nview.InvokeRPC("BJ_Extra", kind, stake);
            return line;
        }

        // Sits in between hands; during a hand the use key hits and the alt
        // key stands.
        protected override void OnPlayerInteract(Player player, bool alt)
        {
            // Uses the phase stored in the ZDO, because only the owner's local field is ever
            // updated.
            if (nview.GetZDO().GetInt(KeyPhase, (int)Phase.Idle) == (int)Phase.Playing)
            {
                nview.InvokeRPC("BJ_Action", !alt);
                return;
            }
            int stake;
            if (!TakeStake(player, out stake)) return;
            // The nearest chair is only a hint. The owner turns it into a deck slot with
            // AssignSlot.
            nview.InvokeRPC("BJ_Join", stake, player.GetPlayerName(), NearestSeat(player));
        }

        private void Update()
        {
            // Game progress runs only on the owner. Other clients just render what was published.
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;
            ZDO zdo = nview.GetZDO();

            // A local Idle phase while the ZDO shows another phase means this client took
            // ownership in the middle of a hand. That hand is wiped, because no engine state came
            // with it.
            if (phase == Phase.Idle)
            {
                // A hand left running by a previous owner.
                if (zdo.GetInt(KeyPhase, (int)Phase.Idle) != (int)Phase.Idle)
                {
                    zdo.Set(KeyPhase, (int)Phase.Idle);
                    zdo.Set(KeyView, "The previous hand was abandoned.");
                    zdo.Set(KeyCards, "");
                    zdo.Set(KeyPiles, "");
                    zdo.Set(KeySeats, "");
                }
                // Called on every idle frame, so any house reservation is dropped whenever no hand
                // is running.
                HouseRelease();
                return;
            }
            if (!TimerExpired()) return;

            if (phase == Phase.Lobby)
                StartHand();
            else
            {
                // When the turn clock runs out, every seat that has not finished is made to stand,
                // and the hand settles.
                game.StandAll();
                Settle();
            }
        }

        protected override void OnCountdown(int secondsLeft)
        {
            // Only the last three seconds of a countdown get a per-player warning, and only once
            // an engine exists.
            if (game == null || secondsLeft < 1 || secondsLeft > 3) return;
            foreach (BjSeat s in game.Seats)
            {
                if (phase == Phase.Lobby) Tell(s.Peer, "Dealing in " + secondsLeft + "...");
                else if (phase == Phase.Playing && s.Status == BjStatus.Playing) Tell(s.Peer, "Hit or stand! " + secondsLeft + "...");
            }
        }

        /// <summary>
        /// Checks run in a fixed order: bet size, hand in progress, duplicate player, table full,
        /// then the house reservation. Each failure before the reservation refunds the stake with
        /// its own message.
        /// </summary>
        private void RPC_Join(long sender, int bet, string playerName, int chair)
        {
            if (!nview.IsOwner()) return;
            if (bet != nview.GetZDO().GetInt(KeyBet, 100))
            {
                Refund(sender, bet, "Wrong bet size, stake returned.");
                return;
            }
            if (phase == Phase.Playing)
            {
                Refund(sender, bet, "A hand is in progress, stake returned. Join the next one.");
                return;
            }
            if (phase == Phase.Idle)
            {
                // The first joiner of a round gets a fresh shuffled deck, engine and slot map.
                // Later joiners during the lobby share them.
                game = new BlackjackEngine(BlackjackEngine.ShuffledDeck(rng), rng);
                slots.Clear();
            }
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
            // Reserves the same cover amount that BankCoverNeeded computes.
            if (!HouseTake(sender, bet, Math.Max(bet * 2, (int)Math.Round(bet * CasinoPlugin.BlackjackPayout.Value)))) return;

            // Only the first joiner opens the lobby and starts its countdown. Later joiners do not
            // restart it.
            if (phase == Phase.Idle)
            {
                phase = Phase.Lobby;
                StartTimer(CasinoPlugin.LobbySeconds.Value);
            }
            game.AddSeat(sender, playerName, bet);
            // Their own deck slot: the seat they're sitting at, or nearest free.
            slots[sender] = CardTables.AssignSlot(slots.Values, chair, Seats.Length);
            // Publishes without the dealer's hidden cards.
            Publish(false);
            Announce(playerName + " sits in for " + bet + " coins.");
            Sound(CasinoSound.Bet);
        }

        private void StartHand()
        {
            phase = Phase.Playing;
            // When Deal returns true, the hand settles at once and skips the playing turn.
            bool instant = game.Deal();
            StartTimer(CasinoPlugin.TurnSeconds.Value);
            foreach (BjSeat s in game.Seats)
            {
                // The hint mentions splitting only together with doubling, and mentions doubling
                // alone only when the engine allows it.
                string hint = game.CanSplit(s)
                    ? "  (" + CasinoPlugin.DoubleKey.Value.MainKey + " doubles, " +
                      CasinoPlugin.SplitKey.Value.MainKey + " splits)"
                    : game.CanDouble(s) ? "  (" + CasinoPlugin.DoubleKey.Value.MainKey + " doubles)" : "";
                Tell(s.Peer, "Your hand: " + BlackjackEngine.Describe(s) + hint);
            }
            // Dealer[0] is the one dealer card every view reveals before settlement.
            Announce("Cards are out! Dealer shows " + BlackjackEngine.CardName(game.Dealer[0]) + ".");
            Sound(CasinoSound.Card);
            if (instant) Settle();
            else Publish(false);
        }

        private void RPC_Action(long sender, bool hit)
        {
            if (!nview.IsOwner() || phase != Phase.Playing) return;
            // NotSeated and Ignored return before publishing, so an invalid action leaves the
            // table state unchanged.
            switch (game.Act(sender, hit))
            {
                case BjActionResult.NotSeated:
                    Tell(sender, "You're not in this hand.");
                    return;
                case BjActionResult.Ignored:
                    return;
            }
            Tell(sender, "Your hand: " + BlackjackEngine.Describe(game.SeatFor(sender)));
            if (hit) Sound(CasinoSound.Card);
            // Once no seat is still playing, the hand settles straight away without waiting for
            // the clock.
            if (game.AnyPlaying) Publish(false);
            else Settle();
        }

        // Doubling or splitting costs another stake of the hand's own bet.
        private void RPC_Extra(long sender, int kind, int bet)
        {
            if (!nview.IsOwner()) return;
            // Computed before the kind is checked, so an unknown kind is labelled "split". It is
            // still refunded by the generic check below.
            string label = kind == ExtraDouble ? "double down" : "split";
            if (phase != Phase.Playing || game == null)
            {
                Refund(sender, bet, "There's no hand to " + label + " on, stake returned.");
                return;
            }
            BjSeat seat = game.SeatFor(sender);
            if (seat == null)
            {
                Refund(sender, bet, "You're not in this hand, stake returned.");
                return;
            }
            // The extra stake must equal this seat's original bet. For a bet of 100, doubling or
            // splitting costs exactly 100 more.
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
            bool legal = kind == ExtraDouble ? game.CanDouble(seat) : game.CanSplit(seat);
            if (!legal)
            {
                Refund(sender, bet, "You can't " + label + " now, stake returned.");
                return;
            }
            // The reservation is twice the extra stake, enough to pay that stake back at even
            // money.
            if (!HouseTake(sender, bet, bet * 2)) return;

            if (kind == ExtraDouble) game.Double(sender);
            else
            {
                game.Split(sender);
                // A split adds a hand to play, so the turn clock restarts. A double does not
                // restart it.
                StartTimer(CasinoPlugin.TurnSeconds.Value);
            }
            Tell(sender, "Your hand: " + BlackjackEngine.Describe(seat));
            Announce(seat.Name + (kind == ExtraDouble ? " doubles down." : " splits."));
            Sound(CasinoSound.Bet);
            Sound(CasinoSound.Card);
            if (game.AnyPlaying) Publish(false);
            else Settle();
        }

        private void Settle()
        {
            // Stopping the timer first keeps Update from firing another settle. Setting the phase
            // to Idle before Publish means clients see Idle, and the seat flags come out empty.
            StopTimer();
            BjResult result = game.Settle(CasinoPlugin.BlackjackPayout.Value);
            phase = Phase.Idle;
            Publish(true);
            // A failed payout must not stop the rest of the players being paid.
            foreach (BjPayment p in result.Payments)
            {
                try { PayOutcome(p.Seat.Peer, p.Payout, p.Seat.Staked, p.Note, p.Seat.Status == BjStatus.Blackjack); }
                catch (Exception e) { CasinoPlugin.Log.LogError("Blackjack payout failed: " + e); }
            }
            // The house reservation is released only after every payment has been attempted.
            HouseRelease();
            try { Announce(result.DealerText); }
            catch (Exception e) { CasinoPlugin.Log.LogError("Blackjack announce failed: " + e); }
        }

        /// <summary>
        /// Writes all five ZDO fields together, so clients never combine a new phase with old cards
        /// or piles.
        /// </summary>
        private void Publish(bool revealDealer)
        {
            ZDO zdo = nview.GetZDO();
            zdo.Set(KeyPhase, (int)phase);
            zdo.Set(KeyView, BuildView(revealDealer));
            zdo.Set(KeyCards, BuildCards(revealDealer));
            zdo.Set(KeyPiles, BuildPiles());
            zdo.Set(KeySeats, BuildWho());
        }

        // Who is dealt in, at which deck slot, and whether they may double (D)
        // or split (S) right now.  A player without a slot gets -1.
        private string BuildWho()
        {
            if (game == null) return "";
            return BetPiles.EncodeSeats(game.Seats.Select(s =>
            {
                int chair;
                if (!slots.TryGetValue(s.Peer, out chair)) chair = -1;
                // Seat flags are published only during play, so the double and split prompts
                // disappear once a hand is settled.
                string flags = phase != Phase.Playing ? ""
                    : (game.CanDouble(s) ? "D" : "") + (game.CanSplit(s) ? "S" : "");
                return new SeatInfo { Peer = s.Peer, Slot = chair, Flags = flags };
            }));
        }

        // One bet pile per seated player: their stake while the hand runs, and
        // what a finished hand paid them.
        private string BuildPiles()
        {
            if (game == null) return "";
            var list = new List<BetPile>();
            foreach (BjSeat s in game.Seats)
            {
                int chair;
                if (!slots.TryGetValue(s.Peer, out chair) || chair < 0) continue;
                // The chip count scales with how many bets are at stake. A bet of 100 with 200
                // staked after a double gives a ratio of 2.0. Math.Max stops a zero bet from
                // causing a division by zero.
                var pile = new BetPile { Slot = chair, Coins = BetPiles.CoinsFor(s.Staked / (double)Math.Max(1, s.Bet)) };
                if (s.Result != null)
                {
                    // For example, a payout of 0 shows L, a payout of 300 on 200 staked shows W,
                    // and a payout of 200 on 200 staked shows T.
                    pile.State = s.Payout <= 0 ? 'L' : s.Payout > s.Staked ? 'W' : 'T';
                    if (s.Payout > 0) pile.Coins = BetPiles.CoinsFor(s.Payout / (double)Math.Max(1, s.Bet));
                }
                else if (s.Status == BjStatus.Bust) pile.State = 'L';
                else pile.State = phase == Phase.Playing && s.Status == BjStatus.Playing ? 'P' : 'S';
                list.Add(pile);
            }
            return BetPiles.Encode(list);
        }

        private string BuildCards(bool revealDealer)
        {
            if (game == null) return "";
            var dealer = new List<int>();
            for (int i = 0; i < game.Dealer.Count; i++)
                dealer.Add(revealDealer || i == 0 ? game.Dealer[i] : -1);
            var players = new List<KeyValuePair<int, IList<IList<int>>>>();
            foreach (BjSeat s in game.Seats)
            {
                int chair;
                // Seats without a valid slot are left out of the card encoding, and also out of
                // the piles above.
                if (!slots.TryGetValue(s.Peer, out chair) || chair < 0) continue;
                players.Add(new KeyValuePair<int, IList<IList<int>>>(chair, s.Hands.Select(h => (IList<int>)h.Cards).ToList()));
            }
            return CardTables.EncodeBlackjack(dealer, players);
        }

        private string BuildView(bool revealDealer)
        {
            if (game == null) return "";
            var sb = new StringBuilder();
            if (game.Dealer.Count > 0)
            {
                sb.Append("Dealer: ");
                if (revealDealer) sb.Append(BlackjackEngine.CardsText(game.Dealer)).Append(" = ").Append(BlackjackEngine.Total(game.Dealer));
                else sb.Append(BlackjackEngine.CardName(game.Dealer[0])).Append(" ??");
                sb.Append('\n');
            }
            foreach (BjSeat s in game.Seats)
            {
                sb.Append(s.Name).Append(" (").Append(s.Bet).Append(")");
                if (s.Cards.Count > 0) sb.Append(": ").Append(BlackjackEngine.Describe(s));
                if (s.Result != null) sb.Append(" - ").Append(s.Result);
                sb.Append('\n');
            }
            // Each line ends with a newline, so trimming removes the one after the last seat.
            return sb.ToString().TrimEnd('\n');
        }
    }

    /// <summary>
    /// Builds the blackjack table's visual model: a D-shaped felt top with
    /// apron, rail and legs, a shield at each seat, coin trays, lanterns and
    /// the deck.  Cards and chips are drawn at runtime from ZDO data.
    /// </summary>
    public static class BlackjackTableModel
    {
        /// <summary>
        /// The name of the child object under which every visual part is created.
        /// </summary>
        public const string RootName = "BlackjackVisual";
        /// <summary>
        /// Also used at the end of Build to place the deck block and its top card.
        /// </summary>
        internal static readonly Vector3 DeckPosition = new Vector3(0.57f, 0.845f, 0.32f);
        /// <summary>
        /// The height of the felt surface.
        /// </summary>
        internal const float TopY = 0.8f;

        public static void Build(GameObject prefab)
        {
            // Strips the prefab first, then creates the root object that all parts below are
            // attached to.
            TableModelKit.Strip(prefab);
            Transform visual = TableModelKit.Root(prefab, RootName);
            var wood = TableModelKit.WoodTexture();
            var ha = TableModelKit.Make(new Color(0.62f, 0.45f, 0.30f), wood, 0.15f); var apron = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), wood, 0.12f);
            var brass = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);
            var steel = TableModelKit.Make(new Color(0.78f, 0.78f, 0.82f), null, 0.5f, 0.6f);
            var redShield = TableModelKit.Make(new Color(0.62f, 0.12f, 0.10f), wood, 0.2f);
            var blueShield = TableModelKit.Make(new Color(0.14f, 0.28f, 0.50f), wood, 0.2f);
            var leather = TableModelKit.Make(new Color(0.34f, 0.13f, 0.10f), TableModelKit.LeatherTexture(), 0.35f);
            var feltMat = TableModelKit.Make(Color.white, TableModelKit.Png(TableArt.BlackjackFelt()), 0.05f);
            var metal = TableModelKit.Make(new Color(0.42f, 0.28f, 0.12f), null, 0.5f, 0.6f);
            var glow = TableModelKit.Glowing(new Color(1, 0.85f, 0.45f), new Color(2.2f, 1.4f, 0.5f));

            // D-shaped table top.
            float h = 1.2f, d = 0.45f, t = 0.14f;
            var top = TableModelKit.DOutline(h, d, t, 72, 10);
            // Caps the outline at the felt height as an upward-facing surface. The two vectors
            // give the bounds from -h to h across and -h to d in depth.
            TableModelKit.MeshPart(visual, "Felt", TableModelKit.Cap(top, TopY, true, new Vector2(-h, -h), new Vector2(h, d)), feltMat);
            var apronEdge = TableModelKit.Offset(top, 0.1f);
            // The apron is a band between heights 0.66 and 0.78 around an outline offset 0.1 from
            // the top.
            TableModelKit.MeshPart(visual, "Apron", TableModelKit.Band(apronEdge, 0.66f, 0.78f, 1.5f), apron);
            TableModelKit.MeshPart(visual, "Underside", TableModelKit.Cap(apronEdge, 0.66f, false, new Vector2(-h - 1, -h - 1), new Vector2(h + 1, d + 1)), apron);
            var trim = TableModelKit.Offset(top, 0.102f);
            TableModelKit.MeshPart(visual, "ApronTrimTop", TableModelKit.Tube(trim, 0.775f, 0.010f, 6, 1f), brass);
            TableModelKit.MeshPart(visual, "ApronTrimBottom", TableModelKit.Tube(trim, 0.665f, 0.010f, 6, 1f), brass);
            var r = TableModelKit.Offset(top, 0.07f);
            TableModelKit.MeshPart(visual, "Rail", TableModelKit.Tube(r, 0.83f, 0.07f, 12, 2.2f), leather);
            TableModelKit.MeshPart(visual, "RailInlay", TableModelKit.Tube(r, 0.896f, 0.008f, 6, 1f), brass);

            // The x and z position of each of the four legs.
            float[,] legs = { { -0.8f, -0.45f }, { TopY, -0.45f }, { -1.02f, 0.26f }, { 1.02f, 0.26f } };
            for (int i = 0; i < 4; i++)
            {
                float lx = legs[i, 0], lz = legs[i, 1];
                TableModelKit.Part(visual, "LegFoot", PrimitiveType.Cube, new Vector3(lx, 0.03f, lz), new Vector3(0.24f, 0.06f, 0.24f), Vector3.zero, ha);
                TableModelKit.Part(visual, "Leg", PrimitiveType.Cube, new Vector3(lx, 0.34f, lz), new Vector3(0.14f, 0.56f, 0.14f), Vector3.zero, apron);
                TableModelKit.Part(visual, "LegBand", PrimitiveType.Cube, new Vector3(lx, 0.52f, lz), new Vector3(0.17f, 0.03f, 0.17f), Vector3.zero, brass);
                TableModelKit.Part(visual, "LegCap", PrimitiveType.Cube, new Vector3(lx, 0.64f, lz), new Vector3(0.2f, 0.05f, 0.2f), Vector3.zero, ha);
            }

            // A painted shield with a brass boss at each seat, alternating red
            // and blue.
            float cy = h + 0.10f;
            // The same angles as BlackjackTable.Seats, so each shield lines up with a player seat.
            float[] seats = { 100, 140, 180, 220, 260 };
            for (int i = 0; i < seats.Length; i++)
            {
                // Sine gives x and cosine gives z. At 180° the radial is (0, 0, -1), the player
                // side where ColliderPlayers sits. At 100° it is about (0.985, 0, -0.174).
                float a = seats[i] * Mathf.Deg2Rad;
                var radial = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));
                // Turns the flat cylinder's up axis to point outward, so the shield faces away
                // from the table.
                var rot = Quaternion.FromToRotation(Vector3.up, radial);
                // Seats 0, 2 and 4 get red shields, and seats 1 and 3 get blue.
                TableModelKit.Part(visual, "Shield", PrimitiveType.Cylinder, radial * (cy + 0.003f) + Vector3.up * 0.72f, new Vector3(0.10f, 0.006f, 0.10f), rot, i % 2 == 0 ? redShield : blueShield);
                TableModelKit.Part(visual, "ShieldBoss", PrimitiveType.Sphere, radial * (cy + 0.008f) + Vector3.up * 0.72f, Vector3.one * 0.03f, Quaternion.identity, brass);
            }

            // Money trays at the dealer's corners with small coin stacks, and a
            // lantern either side of the dealer.
            foreach (float sign in new float[] { -1, 1 })
            {
                TableModelKit.Part(visual, "Tray", PrimitiveType.Cube, new Vector3(TopY * sign, 0.806f, 0.28f), new Vector3(0.34f, 0.012f, 0.14f), Vector3.zero, apron);
                float[] sh = { 0.036f, 0.054f, 0.030f };
                for (int s = 0; s < sh.Length; s++)
                    TableModelKit.Part(visual, "CoinStack", PrimitiveType.Cylinder, new Vector3(TopY * sign + (s - 1) * 0.075f, 0.812f + sh[s] / 2f, 0.28f), new Vector3(0.064f, sh[s] / 2f, 0.064f), Vector3.zero, brass);
                TableModelKit.Part(visual, "CoinStackSilver", PrimitiveType.Cylinder, new Vector3(TopY * sign + 0.15f * sign, 0.832f, 0.28f), new Vector3(0.064f, 0.020f, 0.064f), Vector3.zero, steel);

                float px = 1.02f * sign, pz = 0.3f;
                TableModelKit.Part(visual, "LanternPost", PrimitiveType.Cube, new Vector3(px, 1.0f, pz), new Vector3(0.025f, 0.4f, 0.025f), Vector3.zero, apron);
                TableModelKit.Part(visual, "LanternFoot", PrimitiveType.Cube, new Vector3(px, 0.81f, pz), new Vector3(0.10f, 0.02f, 0.10f), Vector3.zero, metal);
                TableModelKit.Part(visual, "LanternBase", PrimitiveType.Cube, new Vector3(px, 1.205f, pz), new Vector3(0.12f, 0.02f, 0.12f), Vector3.zero, metal);
                TableModelKit.Part(visual, "LanternGlass", PrimitiveType.Cube, new Vector3(px, 1.27f, pz), new Vector3(0.09f, 0.11f, 0.09f), Vector3.zero, glow);
                TableModelKit.Part(visual, "LanternRoof", PrimitiveType.Cube, new Vector3(px, 1.3375f, pz), new Vector3(0.14f, 0.025f, 0.14f), Vector3.zero, metal);
                // Each lantern light gets a CandleFlicker component.
                TableModelKit.AddLight(visual, "LanternLight", new Vector3(px, 1.27f, pz), new Color(1f, 0.72f, 0.38f), 5.0f, 1.5f)
                    .gameObject.AddComponent<CandleFlicker>();
            }

            // The deck, and the card, bet and dealer behaviours on the visual
            // root.
            TableModelKit.Part(visual, "Deck", PrimitiveType.Cube, new Vector3(DeckPosition.x, 0.816f, DeckPosition.z), new Vector3(0.10f, 0.03f, 0.145f), Vector3.zero, redShield);
            var deck = CardDeck.Create(visual, "DeckTop");
            // Shows card -1, the same value BuildCards uses for a hidden dealer card.
            CardDeck.Show(deck, -1);
            deck.transform.localPosition = new Vector3(DeckPosition.x, 0.833f, DeckPosition.z);
            deck.transform.localScale = new Vector3(0.10f, 1f, 0.145f);
            // These three behaviours on the visual root handle the cards, bet piles and dealer
            // that are drawn at runtime.
            visual.gameObject.AddComponent<BlackjackCards>();
            visual.gameObject.AddComponent<BlackjackBets>();
            visual.gameObject.AddComponent<RavenDealer>();

            // Two boxes cover the dealer half and the player half of the table.
            TableModelKit.AddBox(visual, "ColliderDealer", new Vector3(0, 0.45f, 0.175f), new Vector3(2.68f, 0.9f, 0.75f));
            TableModelKit.AddBox(visual, "ColliderPlayers", new Vector3(0f, 0.45f, -0.7f), new Vector3(2.0f, 0.9f, 1.0f));
        }
    }
}
