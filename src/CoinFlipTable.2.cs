/*
 * Runs a networked coin-flip hand on the owner of the table's network view. Players join through
 * an RPC that checks their stake and the house's cover, and the first join starts the lobby timer.
 * Update then throws the coin in the last FlipLead seconds and settles the hand once the timer
 * runs out. The hand list and seat slots live only on the owner, while the player count, throw
 * side, throw count and bet piles are written to the shared ZDO. Settlement passes the
 * CoinFlipRules payouts to the base class, releases the house and rewrites every pile.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;

namespace NorvaDor
{
    public partial class CoinFlipTable : CasinoTableBase
    {
        internal const string KeyPlayers = "casino_players";
        internal const string KeyFlips = "cf_flips";
        internal const string KeyHeads = "cf_heads";
        internal const string KeyPiles = "cf_piles";
        private const float FlipLead = 1.6f;     // the coin is thrown this many seconds before the timer ends
        /// <summary>
        /// Guards one throw per hand; both Update, on an empty hand, and Resolve reset it.
        /// </summary>
        private bool coinThrown;                 // this hand's throw has happened
        private bool thrownHeads;

        /// <summary>
        /// Six seat angles in degrees, 60 apart; the array's length also bounds the slots
        /// AssignSlot hands out.
        /// </summary>
        internal static readonly float[] Seats = { 0f, 60f, 120f, 180f, 240f, 300f };

        /// <summary>
        /// Maps each peer to its seat slot for the current hand, and is cleared when a new hand
        /// opens.
        /// </summary>
        private readonly Dictionary<long, int> slots = new Dictionary<long, int>();
        private readonly List<CoinFlipBet> hand = new List<CoinFlipBet>();
        private readonly System.Random rng = new System.Random();

        protected override string TableName { get { return "Coin Flip Table"; } }

        protected override int ConfiguredBet { get { return CasinoPlugin.BetPerHand.Value; } }

        protected override float[] SeatAngles { get { return Seats; } }

        protected override float SeatRadius { get { return CasinoPlugin.ChairRadius.Value + 0.2f; } }

        protected override bool Busy { get { return hand.Count > 0; } }

        // The bank must be able to cover one winning bet's profit.
        protected override int BankCoverNeeded
        {
            // With a 50-coin bet and multiplier 2, WinPayout gives 100, so the bank must cover 50;
            // KeyBet falls back to 50 when unset.
            get
            {
                int bet = nview.GetZDO().GetInt(KeyBet, 50);
                return CoinFlipRules.WinPayout(bet, CasinoPlugin.PayoutMultiplier.Value) - bet;
            }
        }

        protected override void RegisterGameRpcs()
        {
            nview.Register<bool, int, string, int>("Casino_Join", RPC_Join);
        }

        protected override string GameHoverText(ZDO zdo)
        {
            int bet = zdo.GetInt(KeyBet, 50);
            string text = "Coin flip - " + bet + " coins a hand";
            int joined = zdo.GetInt(KeyPlayers, 0);
            if (joined > 0)
            {
                text += "\nIn this hand: " + joined + " (flip in " + SecondsLeft(zdo) + "s)";
            }
            text += "\n[<color=yellow><b>$KEY_Use</b></color>] Bet Heads";
            text += "\n[<color=yellow><b>$KEY_AltPlace</b></color> + <color=yellow><b>$KEY_Use</b></color>] Bet Tails";
            return text;
        }

        protected override void OnPlayerInteract(Player player, bool alt)
        {
            int amount;
            if (!TakeStake(player, out amount))
            {
                return;
            }
            // Plain use sends heads and the alt use sends tails, along with the stake already
            // taken and the nearest seat as the preferred chair.
            nview.InvokeRPC("Casino_Join", !alt, amount, player.GetPlayerName(), NearestSeat(player));
        }

        private void Update()
        {
            // Only the owner drives the hand; other clients follow it through the ZDO.
            if (nview == null || !nview.IsValid() || !nview.IsOwner())
            {
                return;
            }
            ZDO zdo = nview.GetZDO();
            // With no bets, a stale player count is cleared, the throw flag reset and any house
            // hold released, every frame.
            if (hand.Count == 0)
            {
                if (zdo.GetInt(KeyPlayers, 0) != 0)
                {
                    zdo.Set(KeyPlayers, 0);
                }
                coinThrown = false;
                HouseRelease();
                return;
            }
            float left = TimeLeft;
            // Throws once per hand inside the final FlipLead seconds; for example, with 1.2 s left
            // and no throw yet, it fires now.
            if (!coinThrown && left >= 0f && left <= FlipLead)
            {
                ThrowCoin();
            }
            // If frames skipped the throw window, Resolve throws the coin itself.
            if (TimerExpired())
            {
                Resolve();
            }
        }

        // Counts down 3, 2 and 1 to everyone in the hand.
        protected override void OnCountdown(int secondsLeft)
        {
            if (secondsLeft < 1 || secondsLeft > 3)
            {
                return;
            }
            foreach (CoinFlipBet seat in hand)
            {
                Tell(seat.Peer, "Flip in " + secondsLeft + "...");
            }
        }

        private void RPC_Join(long sender, bool heads, int bet, string playerName, int chair)
        {
            // Joins count only on the owner, whose hand list decides the flip.
            if (!nview.IsOwner())
            {
                return;
            }
            ZDO zdo = nview.GetZDO();
            // Checks run in order: bet size, duplicate player, full table, coin in the air. Each
            // one refunds the stake with its reason before anything is reserved from the house.
            if (bet != zdo.GetInt(KeyBet, 50))
            {
                Refund(sender, bet, "Wrong bet size, stake returned.");
                return;
            }
            if (hand.Any(s => s.Peer == sender))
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
            // The house must be able to cover this bet's full payout before it is taken.
            if (!HouseTake(sender, bet, CoinFlipRules.WinPayout(bet, CasinoPlugin.PayoutMultiplier.Value)))
            {
                return;
            }
            // The first bet opens the hand, starting the lobby timer and dropping slots left from
            // the previous hand.
            if (hand.Count == 0)
            {
                StartTimer(CasinoPlugin.LobbySeconds.Value);
                slots.Clear();
            }
            hand.Add(new CoinFlipBet { Peer = sender, Name = playerName, Heads = heads, Bet = bet });
            slots[sender] = CardTables.AssignSlot(slots.Values, chair, Seats.Length);
            zdo.Set(KeyPlayers, hand.Count);
            // All piles are re-encoded for every join: six coins in state S, silver for a tails
            // bet.
            zdo.Set(KeyPiles, BetPiles.Encode(hand.Select(b => new BetPile
            {
                Slot = SlotOf(b.Peer), Coins = 6, State = 'S', Silver = !b.Heads
            })));
            Announce(playerName + " bets " + (heads ? "Heads" : "Tails") + " (" + hand.Count + " in the hand)");
            Sound(CasinoSound.Bet);
        }

        private void ThrowCoin()
        {
            coinThrown = true;
            thrownHeads = CoinFlipRules.FlipHeads(rng);
            ZDO zdo = nview.GetZDO();
            // The counter rises on every throw, so two throws landing the same side still change a
            // stored value.
            zdo.Set(KeyHeads, thrownHeads ? 1 : 0);
            zdo.Set(KeyFlips, zdo.GetInt(KeyFlips, 0) + 1);
        }

        private void Resolve()
        {
            // If the timer ran out before the coin was thrown, it is thrown now.
            if (!coinThrown)
            {
                ThrowCoin();
            }
            // The hand is copied and cleared, the timer stopped and the count zeroed before any
            // payout, so the next Update takes the empty-hand path even if a later step throws.
            bool heads = thrownHeads;
            coinThrown = false;
            var bets = hand.ToList();
            this.hand.Clear();
            StopTimer();
            nview.GetZDO().Set(KeyPlayers, 0);
            CoinFlipResult outcome = CoinFlipRules.Resolve(bets, heads, CasinoPlugin.PayoutMultiplier.Value);
            int bet = nview.GetZDO().GetInt(KeyBet, 50);
            foreach (CoinFlipPayment payment in outcome.Payments)
            {
                // Each payout is tried on its own, so one failure is logged and the rest are still
                // paid.
                try
                {
                    PayOutcome(payment.Peer, payment.Payout, bet, payment.Note, false);
                }
                catch (System.Exception error)
                {
                    CasinoPlugin.Log.LogError("Coin flip payout failed: " + error);
                }
            }
            HouseRelease();
            // Each stake's pile shows how it settled: won, paid back or lost.
            var settled = new System.Collections.Generic.List<BetPile>();
            foreach (CoinFlipBet seat in bets)
            {
                CoinFlipPayment payment = outcome.Payments.FirstOrDefault(p => p.Peer == seat.Peer);
                int payout = payment != null ? payment.Payout : 0;
                // A zero payout gives state L with six coins. A payout above the stake gives W,
                // and any other positive payout gives T. For example, a 50 bet paid 100 gives
                // ratio 2 for CoinsFor and state W.
                settled.Add(new BetPile
                {
                    Slot = SlotOf(seat.Peer),
                    Silver = !seat.Heads,
                    Coins = payout > 0 ? BetPiles.CoinsFor(payout / (double)System.Math.Max(1, seat.Bet)) : 6,
                    State = payout <= 0 ? 'L' : (payout > seat.Bet ? 'W' : 'T')
                });
            }
            nview.GetZDO().Set(KeyPiles, BetPiles.Encode(settled));
            try
            {
                Announce(outcome.Announcement);
            }
            catch (System.Exception error)
            {
                CasinoPlugin.Log.LogError("Coin flip announce failed: " + error);
            }
        }

        private int SlotOf(long peer)
        {
            int slot;
            // A peer with no slot gives -1.
            if (!slots.TryGetValue(peer, out slot))
            {
                return -1;
            }
            return slot;
        }
    }
}
