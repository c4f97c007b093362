using System;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;
using Random = System.Random;

namespace NorvaDor
{
    /// <summary>
    /// Two video poker machines behind the bar. Draw poker: the player steps the cursor card by
    /// card, holds what they want and draws; the payout follows once the drawn cards have turned.
    /// The machine is chosen by pointing at it; other players can watch.
    /// </summary>
    public partial class VideoPokerBar : CasinoTableBase
    {
        public const int Machines = 2;

        /// <summary>When set, the next deal is a royal flush.</summary>
        internal static bool ForceRoyal;

        // How long the server waits after the draw before settling, so the payout lands with
        // the reveal of the drawn cards.
        private const float RevealSeconds = 1.2f;

        /// <summary>The bets this table offers, kept on its ZDO.</summary>
        internal const string KeyBets = "vp_bets";

        // Index into the offered bets; cycled with Alt + Use while the machine is idle.
        private int betIndex;

        /// <summary>The top hand the house has to be able to pay.</summary>
        private const PokerHand Covered = PokerHand.FourOfAKind;

        internal static string Key(int machine, string what) => "vp" + machine + "_" + what;

        protected override string TableName => "Video Poker";
        protected override int ConfiguredBet => VideoPokerRules.ParseBets(CasinoPlugin.PokerBets.Value)[0];
        protected override float[] SeatAngles => new float[0]; // stand in front of a machine

        protected override bool Busy => AnyActive(nview.GetZDO());

        private static bool AnyActive(ZDO zdo)
        {
            for (int m = 0; m < Machines; m++)
                if (zdo.GetInt(Key(m, "state")) != 0) return true;
            return false;
        }

        /// <summary>
        /// Cover for the top payout at the least valuable bet, less the stake itself.
        /// </summary>
        protected override int BankCoverNeeded
        {
            get
            {
                // Reads the offered bets from the ZDO, falling back to "10" when none are stored
                // yet.
                int cheapest = VideoPokerRules.ParseBets(nview.GetZDO().GetString(KeyBets, "10")).Min();
                // Example: with 10 as the cheapest bet and a four of a kind paying 25 per coin,
                // the house must hold 10 * 25 - 10 = 240 beyond the stake.
                return cheapest * Payouts[(int)Covered] - cheapest;
            }
        }

        private static int[] Payouts => VideoPokerRules.ParsePayouts(CasinoPlugin.PokerPayouts.Value);

        private readonly Random rng = new Random();
        private readonly Choice[] choices = new Choice[] { new Choice(), new Choice() };

        private sealed class Choice
        {
            public int Kept; public int Cursor;
            public int Serial = -1; // ZDO generation these picks belong to
        }

        protected override void RegisterGameRpcs()
        {
            nview.Register<int, int, string>("VP_Deal", RPC_Deal);
            nview.Register<int, int>("VP_Draw", RPC_Draw);
            // Only the owner seeds the bets, and only once, so a later config change does not
            // alter bets already on the ZDO.
            if (nview.IsOwner() && nview.GetZDO().GetString(KeyBets, "").Length == 0)
                nview.GetZDO().Set(KeyBets, CasinoPlugin.PokerBets.Value);
        }

        /// <summary>Which machine's screen the player is aimed at, or -1.</summary>
        internal int HoveredMachine()
        {
            var look = Player.m_localPlayer;
            var hover = look != null ? look.GetHoverObject() : null;
            // Walks up from the hovered collider to this table's root, so hovering another table's
            // machine never matches.
            for (var t = hover != null && hover.transform.IsChildOf(transform) ? hover.transform : null; t != null && t != transform; t = t.parent)
                if (t.name.StartsWith("PokerMachine", StringComparison.Ordinal))
                    return Mathf.Clamp(t.name[t.name.Length - 1] - '0', 0, Machines - 1);
            return -1;
        }

        protected override bool LookingAtGame => HoveredMachine() >= 0;

        /// <summary>Authoritative turn, mine only when I started it.</summary>
        internal bool IsMine(ZDO zdo, int machine) =>
            zdo.GetInt(Key(machine, "state")) == (int)VidState.Playing
            && zdo.GetLong(Key(machine, "peer")) == ZNet.GetUID();

        internal int LocalHolds(int machine) => choices[machine].Kept;
        internal int LocalCursor(int machine) => choices[machine].Cursor;

        /// <summary>
        /// Keep the picks in step with which deal this is, locking on the first known cards.
        /// </summary>
        private void Follow(ZDO zdo, int machine, int[] cards)
        {
            int serial = zdo.GetInt(Key(machine, "serial"));
            var choice = choices[machine];
            // Picks are kept per serial, so they survive repeated calls within one deal and reset
            // on the next one.
            if (serial == choice.Serial) return;
            choice.Serial = serial;
            // Null cards mean the deal is not yet visible; nothing is held, but the serial is
            // still taken.
            choice.Kept = cards != null ? VideoPokerRules.SuggestHolds(cards) : 0;
            choice.Cursor = 5; // start on the draw button
        }

        protected override string GameHoverText(ZDO zdo)
        {
            int m = HoveredMachine();
            if (m < 0) return "";
            string drop = new string('\n', Mathf.Max(0, CasinoPlugin.PokerHoverDrop.Value));
            int[] offered = VideoPokerRules.ParseBets(zdo.GetString(KeyBets, "10"));
            // The local bet index is clamped because the offered list can shrink under it.
            int bet = offered[Mathf.Clamp(betIndex, 0, offered.Length - 1)];
            var state = (VidState)zdo.GetInt(Key(m, "state"));
            if (state == VidState.Settling) return drop + "Drawing...";
            if (state != VidState.Playing)
            {
                string last = zdo.GetString(Key(m, "last"));
                return drop + "Video Poker   Bet: " + bet + " coins"
                    + (last.Length > 0 ? "\n" + last : "")
                    + "\n[<color=yellow><b>$KEY_Use</b></color>] Deal"
                    + "   [<color=yellow><b>$KEY_AltPlace</b></color> + <color=yellow><b>$KEY_Use</b></color>] Change bet";
            }
            if (!IsMine(zdo, m))
                return drop + zdo.GetString(Key(m, "name"), "Someone") + " is playing.";
            int[] now = VideoPokerRules.Decode(zdo.GetString(Key(m, "cards")));
            if (now == null) return drop + "Dealing...";
            Follow(zdo, m, now);
            var hand = VideoPokerRules.Evaluate(now);
            string so_far = hand == PokerHand.Nothing ? "Nothing yet" : VideoPokerRules.Names[(int)hand] + " so far";
            int cursor = choices[m].Cursor;
            if (cursor >= 5)
            {
                // Counts the set bits among the low five of the hold mask.
                int held = Enumerable.Range(0, 5).Count(k => (choices[m].Kept & (1 << k)) != 0);
                return drop + so_far + "   Holding " + held + (held == 1 ? " card" : " cards")
                    + "\n[<color=yellow><b>$KEY_Use</b></color>] Draw"
                    + "   [<color=yellow><b>$KEY_AltPlace</b></color> + <color=yellow><b>$KEY_Use</b></color>] Choose cards";
            }
            bool on = (choices[m].Kept & (1 << cursor)) != 0;
            return drop + so_far + "   " + VideoPokerRules.CardName(now[cursor]) + (on ? "  <color=yellow>HELD</color>" : "")
                + "\n[<color=yellow><b>$KEY_Use</b></color>]" + (on ? " Let go" : " Hold")
                + "   [<color=yellow><b>$KEY_AltPlace</b></color> + <color=yellow><b>$KEY_Use</b></color>]"
                + (cursor == 4 ? " To the draw button" : " Next card");
        }

        protected override void OnPlayerInteract(Player player, bool alt)
        {
            int m = HoveredMachine();
            if (m < 0) return;
            var zdo = nview.GetZDO();
            var state = (VidState)zdo.GetInt(Key(m, "state"));

            if (state == VidState.Settling) return; // payout pending

            if (state != VidState.Playing)
            {
                int[] offered = VideoPokerRules.ParseBets(zdo.GetString(KeyBets, "10"));
                // Clamped before use because the offered bets on the ZDO may have changed since
                // the last pick.
                betIndex = Mathf.Clamp(betIndex, 0, offered.Length - 1);
                if (alt)
                {
                    // Alt cycles the bet while the machine is idle.
                    betIndex = (betIndex + 1) % offered.Length;
                    LocalSound(CasinoSound.Select);
                    player.Message(MessageHud.MessageType.Center, "Bet: " + offered[betIndex] + " coins");
                    return;
                }
                int bet = offered[betIndex];
                // Coins are taken locally before the RPC; every server-side rejection in RPC_Deal
                // has to refund them.
                if (!CoinUtil.TryTake(player, bet))
                {
                    player.Message(MessageHud.MessageType.Center, "You need " + bet + " coins to play.");
                    return;
                }
                nview.InvokeRPC("VP_Deal", m, bet, player.GetPlayerName());
                return;
            }

            if (!IsMine(zdo, m))
            {
                player.Message(MessageHud.MessageType.Center, "That machine is in use.");
                return;
            }
            Follow(zdo, m, VideoPokerRules.Decode(zdo.GetString(Key(m, "cards"))));
            if (alt)
            {
                // Cursor runs 0..4 over the cards and 5 for the draw button.
                choices[m].Cursor = (choices[m].Cursor + 1) % 6; // past the draw button wraps to the first card
                LocalSound(CasinoSound.Select);
                return;
            }
            if (choices[m].Cursor < 5)
            {
                // Toggles this card's bit; the mask stays local until the draw sends it.
                choices[m].Kept ^= 1 << choices[m].Cursor;
                LocalSound(CasinoSound.LockIn);
                return;
            }
            // Only the peer that dealt can draw; RPC_Draw checks the sender against the stored
            // peer.
            nview.InvokeRPC("VP_Draw", m, choices[m].Kept);
        }

        // Server time, in whole seconds and in milliseconds.
        private static long Now => ZNet.instance != null ? (long)ZNet.instance.GetTimeSeconds() : 0L;
        private static long NowMs => ZNet.instance != null ? (long)(ZNet.instance.GetTimeSeconds() * 1000.0) : 0L;

        private void Update()
        {
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;
            var zdo = nview.GetZDO();
            bool anyPlaying = false;
            for (int m = 0; m < Machines; m++)
            {
                var state = (VidState)zdo.GetInt(Key(m, "state"));
                if (state == VidState.Idle) continue;
                anyPlaying = true;
                if (state == VidState.Settling)
                {
                    // Settle once due; a due time far ahead means the clock jumped, so settle then too.
                    long due = zdo.GetLong(Key(m, "due"));
                    long now = NowMs;
                    // Example: a due time 12 seconds ahead is more than the 1.2 second reveal can
                    // explain, so the hand settles at once.
                    if (now >= due || due - now > 10000) Settle(m);
                    continue;
                }
                // A hand left alone too long draws with the suggested holds.
                long since = Now - zdo.GetLong(Key(m, "since"));
                // The limit is at least 15 seconds whatever the config says; a start time more
                // than 5 seconds in the future is also treated as stale.
                if (since > Mathf.Max(15, CasinoPlugin.PokerIdleSeconds.Value) || since < -5)
                {
                    var hand = VideoPokerRules.Decode(zdo.GetString(Key(m, "cards")));
                    Finish(m, hand != null ? VideoPokerRules.SuggestHolds(hand) : 0);
                }
            }
            // Releases the house hold once no machine is busy.
            if (!anyPlaying && Hold > 0) HouseRelease();
        }

        private void RPC_Deal(long sender, int machine, int bet, string playerName)
        {
            if (!nview.IsOwner()) return;
            var zdo = nview.GetZDO();
            if (machine < 0 || machine >= Machines)
            {
                Refund(sender, bet, "Stake returned.");
                return;
            }
            if (zdo.GetInt(Key(machine, "state")) != 0)
            {
                Refund(sender, bet, "That machine is in use, stake returned.");
                return;
            }
            if (!VideoPokerRules.ParseBets(zdo.GetString(KeyBets, "10")).Contains(bet)) // denomination changed under the player
            {
                Refund(sender, bet, "That bet isn't allowed here, stake returned.");
                return;
            }
            // HouseTake reserves the top payout for this bet; when it returns false, no deal is
            // made and RPC_Deal does nothing further.
            if (!HouseTake(sender, bet, bet * Payouts[(int)Covered])) return; // can't cover the top payout

            var deal = VideoPokerRules.Deal(rng);
            if (ForceRoyal) { ForceRoyal = false; deal = new[] { 9, 10, 11, 12, 0 }; } // 10 J Q K A
            zdo.Set(Key(machine, "cards"), VideoPokerRules.Encode(deal));
            zdo.Set(Key(machine, "bet"), bet);
            zdo.Set(Key(machine, "peer"), sender);
            zdo.Set(Key(machine, "name"), playerName ?? "");
            zdo.Set(Key(machine, "since"), Now);
            // The serial bump tells clients a new deal started, even when the cards match the
            // previous deal.
            zdo.Set(Key(machine, "serial"), zdo.GetInt(Key(machine, "serial")) + 1);
            // State is set last so watchers never see Playing with the previous hand's fields.
            zdo.Set(Key(machine, "state"), (int)VidState.Playing); // state last: visuals and hover react
        }

        private void RPC_Draw(long sender, int machine, int holdMask)
        {
            if (!nview.IsOwner()) return;
            var zdo = nview.GetZDO();
            if (machine < 0 || machine >= Machines || (VidState)zdo.GetInt(Key(machine, "state")) != VidState.Playing) return;
            if (zdo.GetLong(Key(machine, "peer")) != sender) return; // not your hand
            Finish(machine, holdMask);
        }

        /// <summary>
        /// Draws the final hand and schedules the payout for after the reveal beat (the hover
        /// text reads "Drawing..." until then).
        /// </summary>
        private void Finish(int machine, int holdMask)
        {
            var zdo = nview.GetZDO();
            int bet = zdo.GetInt(Key(machine, "bet"));
            int[] hand = VideoPokerRules.Decode(zdo.GetString(Key(machine, "cards")));
            PokerHand rank = PokerHand.Nothing;
            // Without decodable cards the stake is returned as the payout.
            int payout = bet;
            if (hand != null)
            {
                // Only the low five bits are used, whatever mask the client sends.
                int[] final = VideoPokerRules.Draw(hand, holdMask & 31, rng);
                rank = VideoPokerRules.Evaluate(final);
                // Computed in long and capped at int.MaxValue so a large bet times a large
                // multiplier cannot overflow.
                payout = (int)Math.Min(int.MaxValue, (long)bet * Payouts[(int)rank]);
                zdo.Set(Key(machine, "cards"), VideoPokerRules.Encode(final));
            }
            zdo.Set(Key(machine, "hand"), (int)rank);
            zdo.Set(Key(machine, "pay"), payout);
            // Settling waits for RevealSeconds, letting clients finish the draw flips before the
            // result shows.
            zdo.Set(Key(machine, "due"), NowMs + (long)(RevealSeconds * 1000));
            zdo.Set(Key(machine, "state"), (int)VidState.Settling);
        }

        /// <summary>
        /// Records the result, frees the machine and pays the player.
        /// </summary>
        private void Settle(int machine)
        {
            var zdo = nview.GetZDO();
            int bet = zdo.GetInt(Key(machine, "bet"));
            long peer = zdo.GetLong(Key(machine, "peer"));
            string name = zdo.GetString(Key(machine, "name"), "Someone");
            // The stored rank is clamped into the Names range so a bad value cannot index past it.
            var rank = (PokerHand)Mathf.Clamp(zdo.GetInt(Key(machine, "hand")), 0, VideoPokerRules.Names.Length - 1);
            // Pay falls back to the bet when missing and is never negative.
            int pay = Mathf.Max(0, zdo.GetInt(Key(machine, "pay"), bet));
            string word = VideoPokerRules.Names[(int)rank];
            zdo.Set(Key(machine, "last"), name + ": " + (pay > bet ? word + ", won " + (pay - bet).ToString("N0")
                : pay == bet && bet > 0 ? word + ", stake back" : "nothing, lost " + bet));
            // The machine goes idle before paying, so a throwing payout still frees it.
            zdo.Set(Key(machine, "state"), (int)VidState.Idle);
            try
            {
                string line = pay > bet ? word + "! You won " + (pay - bet).ToString("N0") + " coins."
                    : pay == bet ? word + ". You get your stake back." : "Nothing. You lost " + bet + ".";
                Pay(peer, pay, line);
                // Net result is the payout less the stake, in long so the subtraction cannot
                // overflow.
                Won(peer, (long)pay - bet);
                if (pay <= 0) Sound(peer, CasinoSound.Lose);
                else if (pay > bet) Sound(peer, rank >= PokerHand.Straight ? CasinoSound.Big : CasinoSound.Win);
                if (rank >= PokerHand.FourOfAKind) Announce(name + " hit a " + word + " at video poker and won " + (pay - bet).ToString("N0") + " coins!");
            }
            catch (Exception e)
            {
                CasinoPlugin.Log.LogError("Video poker payout failed: " + e);
            }
            // The house hold is released only after the last active machine settles.
            if (!AnyActive(zdo)) HouseRelease();
        }
    }
}
