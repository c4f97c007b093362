using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Video poker. Put in stakes, deal five cards, highlight the ones you
    /// want to keep, and the rest are replaced when you draw.
    ///
    /// Each machine's game is a handful of ZDO variables written only by the
    /// owner, with a serial number that goes up with every new hand.
    /// </summary>
    public partial class VideoPokerBar : CasinoTableBase
    {
        /// <summary>Separate machines for players to sit at.</summary>
        public const int Machines = 2;

        /// <summary>
        /// Only the owner draws from this generator, in RPC_Deal and Finish, so followers never
        /// deal or replace cards.
        /// </summary>
        private readonly System.Random rng = new System.Random();
        internal const string KeyBets = "vp_bets";

        /// <summary>
        /// Debug switch. The next deal on any machine comes up a royal flush,
        /// so the jackpot paths can be tested.
        /// It is deliberately not a config entry: nobody should be able to
        /// turn their own server's payouts into this by accident.
        /// </summary>
        internal static bool ForceRoyal;

        /// <summary>
        /// A held, finished hand stays on screen for a moment before it is
        /// counted, so nobody loses in the same frame they read the paytable.
        /// </summary>
        private const float RevealSeconds = 1.2f;

        /// <summary>The hand whose payout the house has to cover for a deal.</summary>
        private const PokerHand Covered = PokerHand.FourOfAKind;

        /// <summary>The panel id of the Draw button, after the five cards.</summary>
        private const int DrawButton = 5;

        /// <summary>How close the player has to be for the holds panel.</summary>
        private const float HoldsRange = 6f;

        /// <summary>The client's choice, follower side only, one per machine.</summary>
        private sealed class Choice
        {
            /// <summary>
            /// Bit i set means card i is held, so only the low five bits matter.
            /// </summary>
            public int Kept;
            /// <summary>
            /// Either a card index, or DrawButton, which is past the last card.
            /// </summary>
            public int Cursor;
            /// <summary>
            /// Starts below any serial the ZDO can hold, so the first hand seen, even serial 0,
            /// always resets the choice.
            /// </summary>
            public int Serial = -1;
        }

        /// <summary>
        /// For example, machine 1 and "state" give "vp1_state".
        /// </summary>
        internal static string Key(int machine, string what)
        {
            return "vp" + machine + "_" + what;
        }

        protected override string TableName
        {
            get { return "Video Poker"; }
        }

        int betIndex;

        protected override int ConfiguredBet
        {
            get { return VideoPokerRules.ParseBets(CasinoPlugin.PokerBets.Value)[0]; }
        }

        protected override float[] SeatAngles
        {
            get { return new float[0]; }
        }

        protected override bool Busy
        {
            get { return AnyActive(nview.GetZDO()); }
        }

        static bool AnyActive(ZDO zdo)
        {
            for (int m = 0; m < Machines; m++)
            {
                // State 0 is idle, 1 is dealt and waiting for holds, and 2 is drawn and waiting to
                // be settled.
                if (zdo.GetInt(Key(m, "state"), 0) != 0) return true;
            }
            return false;
        }

        /// <summary>
        /// What the bankroll has to hold: the covered hand's net win at the
        /// smallest allowed bet.
        /// </summary>
        protected override int BankCoverNeeded
        {
            get
            {
                // The bet list comes from the ZDO, not the config, so every peer covers the same
                // amount.
                int bet = VideoPokerRules.ParseBets(nview.GetZDO().GetString(KeyBets, "10")).Min();
                // Payouts multiply the whole stake, so the stake is taken off to get the net win.
                // With a 10 coin minimum and a multiplier of 25 this is 250 - 10 = 240.
                return bet * Payouts[(int)Covered] - bet;
            }
        }

        static int[] Payouts
        {
            // This is parsed from the config on every read, so a changed paytable takes effect on
            // the next hand.
            get { return VideoPokerRules.ParsePayouts(CasinoPlugin.PokerPayouts.Value); }
        }

        protected override void RegisterGameRpcs()
        {
            nview.Register<int, int, string>("VP_Deal", RPC_Deal);
            nview.Register<int, int>("VP_Draw", RPC_Draw);

            // Only an owner with no list yet seeds it. After that the ZDO string stays in force
            // even if the config changes, and followers fall back to "10" until it arrives.
            if (nview.IsOwner() && nview.GetZDO().GetString(KeyBets, "").Length == 0)
            {
                nview.GetZDO().Set(KeyBets, CasinoPlugin.PokerBets.Value);
            }
        }

        /// <summary>
        /// Which machine the crosshair is on, climbing the hit collider's
        /// parents until one of ours is found. A cast ray returns the collider
        /// it hits, so checking the object hovered directly would miss a hit
        /// on the cabinet or the cards.
        /// </summary>
        internal int HoveredMachine()
        {
            Player player = Player.m_localPlayer;
            GameObject hover = player != null ? player.GetHoverObject() : null;
            Transform t = hover != null ? hover.transform : null;
            // The search stops at the bar itself, so anything hovered that is not under a
            // PokerMachine child gives -1.
            while (t != null && t != transform)
            {
                if (t.name.StartsWith("PokerMachine", StringComparison.Ordinal))
                {
                    // The machine index is the last character read as a digit. A name not ending
                    // in a digit is clamped into range rather than rejected.
                    return Mathf.Clamp(t.name[t.name.Length - 1] - '0', 0, Machines - 1);
                }
                t = t.parent;
            }
            return -1;
        }

        protected override bool LookingAtGame
        {
            get { return HoveredMachine() >= 0; }
        }

        /// <summary>Is this machine mid-hand with the local player at it?</summary>
        internal bool IsMine(ZDO zdo, int machine)
        {
            // The peer was set to the RPC sender at deal time, so it matches this client's ZNet
            // UID only at the machine it dealt.
            return zdo.GetInt(Key(machine, "state"), 0) == 1 && zdo.GetLong(Key(machine, "peer"), 0L) == ZNet.GetUID();
        }

        /// <summary>The cards this client is holding, indexed by machine, local follower side only.</summary>
        readonly Choice[] choices = new Choice[Machines] { new Choice(), new Choice() };

        /// <summary>Which hand the popup was opened for, so a new one can be opened for the next.</summary>
        int holdsShownFor = int.MinValue;

        /// <summary>How the local player is picking cards at a machine, for the visual only.</summary>
        internal int LocalHolds(int machine) { return choices[machine].Kept; }
        /// <summary>
        /// The visuals read both of these to light the markers for this client's own hand only.
        /// </summary>
        internal int LocalCursor(int machine) { return choices[machine].Cursor; }

        /// <summary>
        /// Pick up a (possibly new) hand. The keep suggestion and the selection
        /// only reset when it is a different hand - pressing Draw and getting
        /// the same hand back must not throw the player's work away.
        /// </summary>
        void Follow(ZDO zdo, int machine, int[] cards)
        {
            int serial = zdo.GetInt(Key(machine, "serial"), 0);
            var c = choices[machine];
            // Same serial, same hand: the player's toggled holds survive being re-received.
            if (serial == c.Serial) return;

            c.Serial = serial;
            // Undecodable cards start with nothing held.
            c.Kept = cards != null ? VideoPokerRules.SuggestHolds(cards) : 0;
            // The cursor starts on Draw, which the visuals show as the blinking draw lamp rather
            // than a card pointer.
            c.Cursor = DrawButton;
        }

        protected override string GameHoverText(ZDO zdo)
        {
            int machine = HoveredMachine();
            if (machine < 0) return "";

            // Extra blank lines push the hover text down. A negative setting counts as none.
            string newlines = new string('\n', Mathf.Max(0, CasinoPlugin.PokerHoverDrop.Value));
            var bets = VideoPokerRules.ParseBets(zdo.GetString(KeyBets, "10"));
            // betIndex is per client and may be out of range for a shorter bet list, so it is
            // clamped on every read.
            int bet = bets[Mathf.Clamp(betIndex, 0, bets.Length - 1)];
            int state = zdo.GetInt(Key(machine, "state"), 0);

            // The hand is on its reveal delay, and no input is taken until it is settled.
            if (state == 2) return newlines + "Drawing...";

            if (state != 1)
            {
                string last = zdo.GetString(Key(machine, "last"), "");
                return newlines + "Video Poker   Bet: " + bet + " coins"
                    + (last.Length > 0 ? "\n" + last : "")
                    + "\n[<color=yellow><b>$KEY_Use</b></color>] Deal   [<color=yellow><b>$KEY_AltPlace</b></color> + <color=yellow><b>$KEY_Use</b></color>] Choose bet";
            }

            if (!IsMine(zdo, machine))
            {
                return newlines + zdo.GetString(Key(machine, "name"), "Someone") + " is playing.";
            }

            var cards = VideoPokerRules.Decode(zdo.GetString(Key(machine, "cards"), ""));
            // State 1 with no readable cards is shown as still dealing, not as a hand.
            if (cards == null) return newlines + "Dealing...";
            Follow(zdo, machine, cards);

            // This counts the set bits among the five card positions.
            int held = Enumerable.Range(0, VideoPokerRules.HandSize).Count(i => (choices[machine].Kept & (1 << i)) != 0);
            return newlines + HandLine(zdo, machine, cards)
                + "   Holding " + held + (held == 1 ? " card" : " cards")
                + "\n[<color=yellow><b>$KEY_Use</b></color>] Choose cards and draw";
        }

        protected override void OnPlayerInteract(Player player, bool alt)
        {
            int machine = HoveredMachine();
            if (machine < 0) return;
            ZDO zdo = nview.GetZDO();
            int state = zdo.GetInt(Key(machine, "state"), 0);

            // No input is taken during the reveal, so a deal cannot start on a machine that is
            // still settling.
            if (state == 2) return;

            if (state != 1)
            {
                var bets = VideoPokerRules.ParseBets(zdo.GetString(KeyBets, "10"));
                // The index is stored clamped so the bet taken below matches what the hover text
                // showed.
                betIndex = Mathf.Clamp(betIndex, 0, bets.Length - 1);

                if (alt)
                {
                    BetSizePanel.Open("Video poker - choose your bet", bets, betIndex,
                        i =>
                        {
                            betIndex = i;
                            LocalSound(CasinoSound.Select);
                            player.Message(MessageHud.MessageType.Center, "Bet: " + bets[i] + " coins");
                        },
                        i => "Betting " + bets[i].ToString("N0") + " coins a hand.",
                        () => player != null && player == Player.m_localPlayer && !player.IsDead()
                              && nview != null && nview.IsValid()
                              && nview.GetZDO().GetInt(Key(machine, "state"), 0) == 0
                              && (player.transform.position - transform.position).sqrMagnitude <= 25f);
                    return;
                }

                // The coins leave the player here, before the owner has checked anything. Each
                // owner-side rejection in RPC_Deal refunds them.
                int bet = bets[betIndex];
                if (!CoinUtil.TryTake(player, bet))
                {
                    player.Message(MessageHud.MessageType.Center, "You need " + bet + " coins to play.");
                    return;
                }
                // The bet travels with the request because the owner checks it against its own
                // list, not against this client's index.
                nview.InvokeRPC("VP_Deal", machine, bet, player.GetPlayerName());
            }
            else if (IsMine(zdo, machine))
            {
                OpenHolds(player, machine);
            }
            else
            {
                player.Message(MessageHud.MessageType.Center, "That machine is in use.");
            }
        }

        /// <summary>
        /// What the hand pays, and how much exactly. A hand that pays nothing
        /// yet shows what the lowest paying hand would be worth.
        /// </summary>
        string HandLine(ZDO zdo, int machine, int[] cards)
        {
            int bet = zdo.GetInt(Key(machine, "bet"), 0);
            var hand = VideoPokerRules.Evaluate(cards);
            var pays = Payouts;
            if (hand == PokerHand.Nothing)
            {
                // Names[1] and pays[1] are the lowest paying hand, shown as the target to reach.
                return "Nothing yet (" + VideoPokerRules.Names[1] + " pays you " + (bet * pays[1]).ToString("N0") + ")";
            }
            return VideoPokerRules.Names[(int)hand] + ": pays you " + (bet * pays[(int)hand]).ToString("N0") + " coins";
        }

        /// <summary>The machine this client is sitting at, if any.</summary>
        int MyMachine(ZDO zdo)
        {
            for (int m = 0; m < Machines; m++)
            {
                if (IsMine(zdo, m)) return m;
            }
            return -1;
        }

        /// <summary>
        /// The deal arrives some moments after Use is pressed, so the panel has
        /// to notice the hand when it lands rather than when it is asked for.
        /// A serial number goes with every new hand, which is what stops a
        /// fresh panel from opening again every time the cards are re-received.
        /// </summary>
        void ShowHoldsWhenDue()
        {
            // The check runs four times a second, not every frame.
            if (Time.time < nextHoldsCheck) return;
            // This returns before the next check time is set, so the panel opens on the first
            // frame after another panel closes.
            if (BetPanel.IsOpen) return;              // keep looking until the player is free to see it
            nextHoldsCheck = Time.time + 0.25f;

            ZDO zdo = nview.GetZDO();
            int machine = MyMachine(zdo);
            if (machine < 0) return;

            int serial = zdo.GetInt(Key(machine, "serial"), 0);
            // Each serial opens the panel once. Re-received cards with the same serial do nothing.
            if (serial == holdsShownFor) return;

            Player player = Player.m_localPlayer;
            // Squared distance against HoldsRange squared, 36. The serial is not marked as shown,
            // so walking into range later still opens the panel.
            if (player == null || (player.transform.position - transform.position).sqrMagnitude > HoldsRange * HoldsRange) return;

            // The serial is marked only once the panel is actually about to open.
            holdsShownFor = serial;
            OpenHolds(player, machine);
        }

        float nextHoldsCheck;

        /// <summary>
        /// The panel for the five most recent cards. It checks that the
        /// player is still here, still alive and still on the same machine
        /// before each input goes through, so wandering off between opening it
        /// and clicking simply costs nothing.
        /// </summary>
        void OpenHolds(Player player, int machine)
        {
            ZDO zdo = nview.GetZDO();
            var cards = VideoPokerRules.Decode(zdo.GetString(Key(machine, "cards"), ""));
            // A hand that is unreadable, or belongs to someone else, opens nothing.
            if (cards == null || !IsMine(zdo, machine)) return;
            Follow(zdo, machine, cards);

            var host = new Holds(this, player, machine, zdo.GetInt(Key(machine, "serial"), 0));
            // This is the same check the panel applies to each input, run once before it is built.
            if (!host.StillOpen()) return;

            var cells = new List<BetPanel.Cell>();
            for (int c = 0; c < VideoPokerRules.HandSize; c++)
            {
                int card = cards[c];
                // card / 13 is the suit index, and suits 1 and 2 get the red tint.
                bool red = (card / 13) == 1 || (card / 13) == 2;
                cells.Add(new BetPanel.Cell
                {
                    Id = c,
                    Label = BlackjackEngine.CardName(card),
                    X = 3f * c, Y = 0,
                    W = 3f, H = 1.6f,
                    Tint = red ? new Color(1f, 0.82f, 0.8f) : Color.white
                });
            }
            // Five cards 3 wide fill the 15 wide panel. Draw sits below them from 5 to 10, which
            // centres it.
            cells.Add(new BetPanel.Cell
            {
                Id = DrawButton, Label = "Draw",
                X = 5f, Y = 1.9f, W = 5f,
                Tint = new Color(0.95f, 0.75f, 0.3f)
            });

            BetPanel.Open(host, cells, 15f, 2.9f);
        }

        /// <summary>Network time in seconds, so ages agree whoever owns the bar.</summary>
        static long Now
        {
            // Truncated to whole seconds, which is all the idle timeout needs.
            get { return ZNet.instance != null ? (long)ZNet.instance.GetTimeSeconds() : 0L; }
        }

        static long NowMs
        {
            get { return ZNet.instance != null ? (long)(ZNet.instance.GetTimeSeconds() * 1000.0) : 0L; }
        }

        void Update()
        {
            // This runs on every client, owner included, so the owner's own player gets the panel
            // too.
            if (nview == null || !nview.IsValid()) return;
            ShowHoldsWhenDue();
            if (!nview.IsOwner()) return;

            ZDO zdo = nview.GetZDO();
            bool any = false;

            for (int m = 0; m < Machines; m++)
            {
                int state = zdo.GetInt(Key(m, "state"), 0);
                if (state == 0) continue;
                any = true;

                if (state == 2)
                {
                    long due = zdo.GetLong(Key(m, "due"), 0L);
                    long ms = NowMs;
                    // A due time more than 10 s ahead can only come from network time moving back,
                    // since Finish sets it 1.2 s ahead. It is settled at once rather than left
                    // stalled.
                    if (ms >= due || due - ms > 10000L) Settle(m);
                    continue;
                }

                long idle = Now - zdo.GetLong(Key(m, "since"), 0L);
                // The timeout is at least 15 s. Negative idle time beyond 5 s also counts as
                // stale. An abandoned hand is drawn with the suggested holds, not forfeited.
                if (idle > Mathf.Max(15, CasinoPlugin.PokerIdleSeconds.Value) || idle < -5)
                {
                    var cards = VideoPokerRules.Decode(zdo.GetString(Key(m, "cards"), ""));
                    Finish(m, cards != null ? VideoPokerRules.SuggestHolds(cards) : 0);
                }
            }

            // The house hold is released only once every machine is idle.
            if (!any && Hold > 0) HouseRelease();
        }

        void RPC_Deal(long sender, int machine, int bet, string playerName)
        {
            if (!nview.IsOwner()) return;
            ZDO zdo = nview.GetZDO();

            // Each early rejection refunds the stake the client already took.
            if (machine < 0 || machine >= Machines) { Refund(sender, bet, "Stake returned."); return; }
            if (zdo.GetInt(Key(machine, "state"), 0) != 0) { Refund(sender, bet, "That machine is in use, stake returned."); return; }
            if (!VideoPokerRules.ParseBets(zdo.GetString(KeyBets, "10")).Contains(bet)) { Refund(sender, bet, "That bet isn't allowed here, stake returned."); return; }

            // Cover the covered hand's payout before dealing.
            int exposure = bet * Payouts[(int)Covered];
            // The house has to cover the covered hand's full return. For example, a bet of 20 at
            // 25x is 500.
            if (!HouseTake(sender, bet, exposure)) return;

            int[] cards = VideoPokerRules.Deal(rng);
            if (ForceRoyal)
            {
                // The flag is cleared before use, so only one deal per process is forced, on
                // whichever bar deals first.
                ForceRoyal = false;
                cards = new[] { 9, 10, 11, 12, 0 };
            }
            zdo.Set(Key(machine, "cards"), VideoPokerRules.Encode(cards));
            zdo.Set(Key(machine, "bet"), bet);
            zdo.Set(Key(machine, "peer"), sender);
            zdo.Set(Key(machine, "name"), playerName ?? "");
            // Network seconds, compared in Update for the idle timeout.
            zdo.Set(Key(machine, "since"), Now);
            // A new serial per deal is what makes clients reset holds, open the panel and animate
            // a fresh deal.
            zdo.Set(Key(machine, "serial"), zdo.GetInt(Key(machine, "serial"), 0) + 1);
            // State goes last, so the cards, bet and peer are all set once it reads 1.
            zdo.Set(Key(machine, "state"), 1);
        }

        void RPC_Draw(long sender, int machine, int holdMask)
        {
            if (!nview.IsOwner()) return;
            ZDO zdo = nview.GetZDO();

            if (machine < 0 || machine >= Machines) return;
            if (zdo.GetInt(Key(machine, "state"), 0) != 1) return;
            // Only the player the hand was dealt to can draw it.
            if (zdo.GetLong(Key(machine, "peer"), 0L) != sender) return;

            Finish(machine, holdMask);
        }

        /// <summary>
        /// Replace what the player did not keep and record the result. Owner
        /// side. The replacements are decided here rather than on the player's
        /// client, so a modded client cannot send a hand back and pick the
        /// best of five that it invents.
        /// </summary>
        void Finish(int machine, int holdMask)
        {
            ZDO zdo = nview.GetZDO();
            int bet = zdo.GetInt(Key(machine, "bet"), 0);
            int[] dealt = VideoPokerRules.Decode(zdo.GetString(Key(machine, "cards"), ""));

            PokerHand hand = PokerHand.Nothing;
            // This also covers cards that cannot be decoded: the hand counts as Nothing and the
            // stake comes back.
            long pay = bet;              // even money returned by default, a safety net

            if (dealt != null)
            {
                // The mask is cut to the five card bits whatever the client sent.
                int[] final = VideoPokerRules.Draw(dealt, holdMask & 31, rng);
                hand = VideoPokerRules.Evaluate(final);
                // Capped to fit the int stored below. A bet of 1000 at a multiplier of 5,000,000
                // would otherwise overflow.
                pay = Math.Min(int.MaxValue, (long)bet * Payouts[(int)hand]);
                zdo.Set(Key(machine, "cards"), VideoPokerRules.Encode(final));
            }

            zdo.Set(Key(machine, "hand"), (int)hand);
            zdo.Set(Key(machine, "pay"), (int)pay);
            // Due is in network milliseconds, 1200 ms from now.
            zdo.Set(Key(machine, "due"), NowMs + (long)(RevealSeconds * 1000));
            // Update settles state 2 once due passes.
            zdo.Set(Key(machine, "state"), 2);
        }

        /// <summary>
        /// The hand is on show; count it. Owner side, some moments after the draw.
        /// </summary>
        void Settle(int machine)
        {
            ZDO zdo = nview.GetZDO();
            int bet = zdo.GetInt(Key(machine, "bet"), 0);
            long peer = zdo.GetLong(Key(machine, "peer"), 0L);
            string playerName = zdo.GetString(Key(machine, "name"), "Someone");
            // Clamped so a bad stored value cannot index past Names.
            var hand = (PokerHand)Mathf.Clamp(zdo.GetInt(Key(machine, "hand"), 0), 0, VideoPokerRules.Names.Length - 1);
            // A missing pay defaults to the stake. A negative one counts as nothing.
            int pay = Mathf.Max(0, zdo.GetInt(Key(machine, "pay"), bet));

            string name = VideoPokerRules.Names[(int)hand];
            // Three outcomes: a net win, the stake back, or a loss. A zero bet with zero pay reads
            // as a loss of 0.
            zdo.Set(Key(machine, "last"), playerName + ": " + (pay > bet ? name + ", won " + (pay - bet).ToString("N0")
                : pay == bet && bet > 0 ? name + ", stake back" : "nothing, lost " + bet));
            // State is cleared before paying, so a payout that throws still frees the machine.
            zdo.Set(Key(machine, "state"), 0);

            try
            {
                string message = pay > bet ? name + "! You won " + (pay - bet).ToString("N0") + " coins."
                    : pay == bet ? name + ". You get your stake back."
                    : "Nothing. You lost " + bet + ".";
                Pay(peer, pay, message);
                // This records the net result, which is -bet on a loss.
                Won(peer, (long)pay - bet);

                // Getting the stake back plays no sound.
                if (pay <= 0) Sound(peer, CasinoSound.Lose);
                else if (pay > bet) Sound(peer, (int)hand >= (int)PokerHand.Straight ? CasinoSound.BigWin : CasinoSound.Win);

                // This compares by enum value, so the covered hand and every hand ranked above it
                // are announced.
                if ((int)hand >= (int)Covered)
                {
                    Announce(playerName + " hit a " + name + " at video poker and won " + (pay - bet).ToString("N0") + " coins!");
                }
            }
            catch (Exception e)
            {
                CasinoPlugin.Log.LogError("Video poker payout failed: " + e);
            }

            // Settle is where the hold is usually released. Update releases it too if a machine
            // goes idle some other way.
            if (!AnyActive(zdo)) HouseRelease();
        }

        /// <summary>
        /// The keep-and-draw panel for one hand at one machine. It only stays
        /// open while the same player is alive, near and on the same hand.
        /// </summary>
        private sealed class Holds : BetPanel.IHost, BetPanel.ILabels
        {
            private readonly VideoPokerBar bar;
            private readonly Player player;
            private readonly int machine;
            private readonly int serial;

            public Holds(VideoPokerBar bar, Player player, int machine, int serial)
            {
                this.bar = bar;
                this.player = player;
                this.machine = machine;
                this.serial = serial;
            }

            ZDO Zdo
            {
                get
                {
                    if (bar == null || bar.nview == null || !bar.nview.IsValid()) return null;
                    return bar.nview.GetZDO();
                }
            }

            public string Title
            {
                get { return "Video poker - keep cards, then draw"; }
            }

            public string Status()
            {
                ZDO zdo = Zdo;
                int[] cards = zdo != null ? VideoPokerRules.Decode(zdo.GetString(Key(machine, "cards"), "")) : null;
                if (cards == null) return "";
                return bar.HandLine(zdo, machine, cards) + "\nClick the cards you want to keep. The paytable shows what each hand pays you.";
            }

            public string LabelFor(int id, string label)
            {
                // The Draw button and anything past it keep their plain label.
                if (id >= DrawButton) return label;
                if ((bar.choices[machine].Kept & (1 << id)) == 0) return label;
                return label + "\n<color=#FFD54A>HELD</color>";
            }

            public int Chips(int id) { return 0; }

            public bool Available(int id) { return true; }

            public bool CanTakeBack
            {
                get { return false; }
            }

            public void ClearMine() { }

            public void Add(int id)
            {
                ZDO zdo = Zdo;
                // The hand may have been settled or timed out since the panel opened.
                if (zdo == null || !bar.IsMine(zdo, machine)) return;

                if (id == DrawButton)
                {
                    // The owner decides the replacements; only the mask is sent.
                    bar.nview.InvokeRPC("VP_Draw", machine, bar.choices[machine].Kept);
                    bar.LocalSound(CasinoSound.LockIn);
                    BetPanel.Close();
                    return;
                }

                // Clicking a card toggles its hold bit.
                bar.choices[machine].Kept ^= 1 << id;
                bar.LocalSound(CasinoSound.Select);
            }

            public bool StillOpen()
            {
                ZDO zdo = Zdo;
                if (zdo == null || player == null || player != Player.m_localPlayer || player.IsDead()) return false;
                // A new serial means a new hand, which closes this panel.
                if (!bar.IsMine(zdo, machine) || zdo.GetInt(Key(machine, "serial"), 0) != serial) return false;
                return (player.transform.position - bar.transform.position).sqrMagnitude <= HoldsRange * HoldsRange;
            }
        }
    }
}
