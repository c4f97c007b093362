/*
 * Runs a shared coin flip. CoinFlipRules holds the pure parts: a fair flip, a rounded payout and
 * the settlement of a bet list. CoinFlipTable runs a table over the network. The stake is taken on
 * the player's client, and an RPC then carries the side, stake, name and seat to the view's owner,
 * which alone keeps the hand in memory. The owner checks each bet, has the house cover it, starts
 * the timer on the first bet and mirrors the count and piles into the ZDO. Its Update throws the
 * coin just before the timer ends, then settles the hand on expiry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorvaDor
{
    /// <summary>A bet on the flip: <see cref="Heads"/> true = Heads, false = Tails.</summary>
    public class CoinFlipBet
    {
        /// <summary>
        /// Network peer id of the bettor. Payments, refunds and seat slots are all keyed by it.
        /// </summary>
        public long Peer;
        public string Name;
        public bool Heads;
        public int Bet;
    }

    /// <summary>One bettor's slice of the settlement.</summary>
    public class CoinFlipPayment
    {
        public long Peer;
        /// <summary>Coins paid back: the stake times the multiplier on a win, nothing on a loss
        /// (the stake was already taken when the bet was laid).</summary>
        public int Payout;
        public string Note;
    }

    /// <summary>Everything one flip settles into: the side the coin landed on and who gets what.</summary>
    public class CoinFlipResult
    {
        public bool Heads;
        public List<CoinFlipPayment> Payments = new List<CoinFlipPayment>();
        public string Announcement;
    }

    /// <summary>
    /// The coin flip: pick a side, the coin spins, a win pays the stake times the multiplier.
    /// </summary>
    public static class CoinFlipRules
    {
        /// <summary>A fair flip: Heads with probability one half.</summary>
        public static bool FlipHeads(Random rng) => rng.NextDouble() < 0.5;

        /// <summary>The coins paid back on a win: the stake times the multiplier, rounded.</summary>
        public static int WinPayout(int bet, float multiplier)
            => (int)Math.Round(bet * multiplier);

        /// <summary>
        /// Resolves the flip against the bets: <list type="bullet">
        /// <item>A matching side is paid the stake at the multiplier, a mismatch loses it.</item>
        /// <item>Every bet gets a payment entry, a lost one with a payout of zero.</item>
        /// </list>
        /// </summary>
        public static CoinFlipResult Resolve(IList<CoinFlipBet> bets, bool heads, float multiplier)
        {
            // With no bets, the result has no payments and the announcement names only the side.
            CoinFlipResult result = new CoinFlipResult { Heads = heads };
            List<string> winners = new List<string>();
            List<string> losers = new List<string>();
            foreach (CoinFlipBet bet in bets)
            {
                bool match = bet.Heads == heads;
                int payout = match ? WinPayout(bet.Bet, multiplier) : 0;
                (match ? winners : losers).Add(bet.Name);
                // Payments keep the order of the bets. A win note shows the net gain: a stake of
                // 50 at multiplier 2 pays 100 and reads "You won 50 coins!".
                result.Payments.Add(new CoinFlipPayment
                {
                    Peer = bet.Peer,
                    Payout = payout,
                    Note = match
                        ? "You won " + (payout - bet.Bet) + " coins!"
                        : "You lost " + bet.Bet + " coins."
                });
            }

            string side = heads ? "Heads" : "Tails";
            string announcement = "The coin lands on " + side + "!";
            // A group with nobody in it is left out of the sentence.
            if (winners.Count > 0) announcement += " Winners: " + string.Join(", ", winners.ToArray()) + ".";
            if (losers.Count > 0) announcement += " Losers: " + string.Join(", ", losers.ToArray()) + ".";
            result.Announcement = announcement;
            return result;
        }
    }

    /// <summary>
    /// The flip game: everyone at the table shares the same coin flip. Each player bets Heads or Tails.</summary>
    public partial class CoinFlipTable : CasinoTableBase
    {
        /// <summary>ZDO key: how many players are in the current hand.</summary>
        internal const string KeyPlayers = "casino_players";
        /// <summary>
        /// Raised by one on every throw, so it changes even when two flips in a row land on the
        /// same side.
        /// </summary>
        internal const string KeyFlips = "cf_flips";
        internal const string KeyHeads = "cf_heads";
        internal const string KeyPiles = "cf_piles";

        /// <summary>Seat angles around the table, 60° apart.</summary>
        internal static readonly float[] Seats = { 0f, 60f, 120f, 180f, 240f, 300f };
        protected override string TableName => "Coin Flip Table";
        protected override int ConfiguredBet => CasinoPlugin.BetPerHand.Value;
        protected override float[] SeatAngles => Seats;
        protected override float SeatRadius => CasinoPlugin.ChairRadius.Value + 0.2f;
        protected override bool Busy => hand.Count > 0;

        protected override int BankCoverNeeded
        {
            get
            {
                // The house covers only the win payout less the stake it already holds, with 50 as
                // the fallback bet: a stake of 50 at multiplier 2 needs 100 - 50 = 50.
                int bet = nview.GetZDO().GetInt(KeyBet, 50);
                return CoinFlipRules.WinPayout(bet, CasinoPlugin.PayoutMultiplier.Value) - bet;
            }
        }

        /// <summary>
        /// Peer to seat slot. It is cleared when the next hand's first bet arrives, not in Resolve,
        /// so the settled piles can still find each seat.
        /// </summary>
        private readonly Dictionary<long, int> slots = new Dictionary<long, int>();
        /// <summary>
        /// Filled only on the owner; other clients see just the ZDO count and piles.
        /// </summary>
        private readonly List<CoinFlipBet> hand = new List<CoinFlipBet>();
        private readonly Random rng = new Random();
        /// <summary>
        /// While set, new joins are refunded. It is cleared when the hand settles or the table is
        /// idle.
        /// </summary>
        private bool coinThrown;
        private bool thrownHeads;

        /// <summary>The flip comes this long before the timer runs out, so the flying coin shows on
        /// the table while the betting window is still open.</summary>
        private const float FlipLead = 1.6f;

        protected override void RegisterGameRpcs()
        {
            // The generic types must match RPC_Join's parameters after the sender.
            nview.Register<bool, int, string, int>("Casino_Join", RPC_Join);
        }

        protected override string GameHoverText(ZDO zdo)
        {
            int bet = zdo.GetInt(KeyBet, 50);
            int players = zdo.GetInt(KeyPlayers, 0);
            string stake = "Coin flip - " + bet + " coins a hand";
            if (players > 0) stake += "\nIn this hand: " + players +
                " (flip in " + SecondsLeft(zdo) + "s)";
            return stake + "\n[<color=yellow><b>$KEY_Use</b></color>] Bet Heads" +
                "\n[<color=yellow><b>$KEY_AltPlace</b></color> + <color=yellow><b>$KEY_Use</b></color>] Bet Tails";
        }

        protected override void OnPlayerInteract(Player player, bool alt)
        {
            int bet;
            // The stake is taken before the RPC is sent, and the owner returns it with Refund if
            // the join is rejected. Without alt the bet is Heads.
            if (!TakeStake(player, out bet)) return;
            nview.InvokeRPC("Casino_Join",
                alt ? false : true, bet, player.GetPlayerName(), NearestSeat(player));
        }

        private void Update()
        {
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;
            ZDO zdo = nview.GetZDO();
            // While idle, this runs every frame: it zeroes a stale count, clears the throw flag
            // and releases any house cover.
            if (hand.Count == 0)
            {
                // idle: keep the player count current for the hover text
                if (zdo.GetInt(KeyPlayers, 0) != 0) zdo.Set(KeyPlayers, 0);
                coinThrown = false;
                HouseRelease();
                return;
            }

            float time = TimeLeft;
            // With a 10-second lobby, the throw comes once TimeLeft drops to 1.6. A negative
            // TimeLeft never throws here, and Resolve throws instead.
            if (!coinThrown && time >= 0 && time <= FlipLead) ThrowCoin();
            if (TimerExpired()) Resolve();
        }

        protected override void OnCountdown(int secondsLeft)
        {
            // Only the last three seconds are told, and only to bettors in the hand.
            if (secondsLeft < 1 || secondsLeft > 3) return;
            foreach (CoinFlipBet s in hand) Tell(s.Peer, "Flip in " + secondsLeft + "...");
        }

        private void RPC_Join(long sender, bool heads, int bet, string playerName, int chair)
        {
            if (!nview.IsOwner()) return;
            ZDO zdo = nview.GetZDO();
            // Each rejection refunds the stake and returns before the house is asked to cover
            // anything.
            if (bet != zdo.GetInt(KeyBet, 50))
            {
                Refund(sender, bet, "Wrong bet size, stake returned.");
                return;
            }
            if (hand.Any(b => b.Peer == sender))
            {
                Refund(sender, bet, "You're already in this hand, stake returned.");
                return;
            }
            if (hand.Count >= CasinoPlugin.MaxPlayers.Value)
            {
                Refund(sender, bet, "Table is full, stake returned.");
                return;
            }
            if (coinThrown)
            {
                Refund(sender, bet, "The coin is already in the air, stake returned.");
                return;
            }
            // The house must cover the full win payout. If it declines, the bet is not added.
            if (!HouseTake(sender, bet, CoinFlipRules.WinPayout(bet, CasinoPlugin.PayoutMultiplier.Value))) return;

            // The first accepted bet opens the betting window and drops the previous hand's slots.
            if (hand.Count == 0)
            {
                StartTimer(CasinoPlugin.LobbySeconds.Value);
                slots.Clear();
            }
            hand.Add(new CoinFlipBet { Peer = sender, Name = playerName, Heads = heads, Bet = bet });
            slots[sender] = CardTables.AssignSlot(slots.Values, chair, Seats.Length);
            zdo.Set(KeyPlayers, hand.Count);
            // All piles are rebuilt, with silver for Tails. SlotOf finds the newcomer because its
            // slot was just stored.
            zdo.Set(KeyPiles, BetPiles.Encode(hand.Select(b => new BetPile { Slot = SlotOf(b.Peer),
                Coins = 6, State = 'S', Silver = !b.Heads })));
            Announce(playerName + " bets " + (heads ? "Heads" : "Tails") +
                " (" + hand.Count + " in the hand)");
            Sound(CasinoSound.Bet);
        }

        /// <summary>Throws the coin once, a little ahead of the timer's end, so the flying coin is
        /// seen on the felt while the betting window is still open.</summary>
        private void ThrowCoin()
        {
            coinThrown = true;
            // The side reaches the ZDO before the timer ends, so the flying coin can show it.
            thrownHeads = CoinFlipRules.FlipHeads(rng);
            ZDO zdo = nview.GetZDO();
            zdo.Set(KeyHeads, thrownHeads ? 1 : 0);
            zdo.Set(KeyFlips, zdo.GetInt(KeyFlips, 0) + 1);
        }

        private void Resolve()
        {
            // If expiry came before Update saw the throw window, the coin is thrown here so the
            // hand still gets a side.
            if (!coinThrown) ThrowCoin();
            bool heads = thrownHeads;
            coinThrown = false;
            // The hand is copied and cleared, and the timer stopped, before any payout, so the
            // table is free again whatever the payments do.
            List<CoinFlipBet> seats = hand.ToList();
            hand.Clear();
            StopTimer();
            nview.GetZDO().Set(KeyPlayers, 0);

            CoinFlipResult result = CoinFlipRules.Resolve(seats, heads, CasinoPlugin.PayoutMultiplier.Value);
            int bet = nview.GetZDO().GetInt(KeyBet, 50);
            foreach (CoinFlipPayment payment in result.Payments)
            {
                // Each payout is guarded on its own, so one failure is logged and the other
                // bettors are still paid.
                try { PayOutcome(payment.Peer, payment.Payout, bet, payment.Note, false); }
                catch (Exception e)
                { CasinoPlugin.Log.LogError("Coin flip payout failed: " + e); }
            }
            HouseRelease();

            // the piles left on the felt for each seat: won, tied or lost, silver for a Tails bet
            List<BetPile> leftover = new List<BetPile>();
            foreach (CoinFlipBet seat in seats)
            {
                // RPC_Join allows one bet per peer, so this finds that peer's only payment.
                CoinFlipPayment p = result.Payments.FirstOrDefault(r => r.Peer == seat.Peer);
                int payout = p != null ? p.Payout : 0;
                // A loss leaves six coins marked 'L'. A paid bet is sized by payout over stake
                // (100 on 50 gives CoinsFor(2.0)) and is marked 'W' if it is above the stake or
                // 'T' if it equals it. Math.Max keeps a zero stake from dividing by zero.
                leftover.Add(new BetPile { Slot = SlotOf(seat.Peer), Silver = !seat.Heads,
                    Coins = payout > 0 ? BetPiles.CoinsFor((double)payout /
                        Math.Max(1, seat.Bet)) : 6,
                    State = payout <= 0 ? 'L' : payout > seat.Bet ? 'W' : 'T' });
            }
            nview.GetZDO().Set(KeyPiles, BetPiles.Encode(leftover));

            try { Announce(result.Announcement); }
            catch (Exception e)
            { CasinoPlugin.Log.LogError("Coin flip announce failed: " + e); }
        }

        private int SlotOf(long peer)
        {
            int slot;
            // Returns -1 for a peer with no slot.
            return slots.TryGetValue(peer, out slot) ? slot : -1;
        }
    }
}
