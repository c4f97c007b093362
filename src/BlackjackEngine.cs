using System;
using System.Collections.Generic;
using System.Linq;

namespace NorvaDor
{
    // Pure table logic, no Valheim and no Unity, so it can be tested
    // on its own. Cards are numbers 0..51: rank = card % 13 (0 is ace,
    // 9..12 are the faces), suit = card / 13.
    public class BjHand
    {
        public readonly List<int> Cards = new List<int>();
        public BjStatus Status;
        public int Bet;
        public bool Doubled;
        public bool FromSplit;
        public int Payout;
        public string Result;
    }

    // One person at the table: one hand, or two after a split. Every hand
    // has its own stake and pays on its own.
    public class BjSeat
    {
        public long Peer;
        public string Name;
        public int Bet;
        public int Payout;
        public string Result;
        public readonly List<BjHand> Hands = new List<BjHand> { new BjHand() };

        // The first hand's cards, for the code that predates hands.
        public List<int> Cards { get { return Hands[0].Cards; } }
        /// <summary>
        /// Covers every hand, including a split hand's stake and any doubling.
        /// </summary>
        public int Staked { get { return Hands.Sum(h => h.Bet); } }

        // The first hand still playing. Null once none are left playing.
        public BjHand Active { get { return Hands.FirstOrDefault(h => h.Status == BjStatus.Playing); } }

        // For the code that predates split: a seat read as one hand.
        public BjStatus Status
        {
            get
            {
                // Read as one hand, a split seat counts as bust only when every hand busted.
                // Otherwise it counts as stood, even with a blackjack hand.
                if (Hands.Count == 1) return Hands[0].Status;
                if (Hands.Any(h => h.Status == BjStatus.Playing)) return BjStatus.Playing;
                return Hands.All(h => h.Status == BjStatus.Bust) ? BjStatus.Bust : BjStatus.Stood;
            }
        }
    }

    public class BjPayment
    {
        public BjSeat Seat;        // who gets paid or taken
        public int Payout;         // coin back; 0 takes all
        public string Note;        // for the chat line
    }

    public class BjResult
    {
        public int DealerTotal;
        public string DealerText;
        public List<BjPayment> Payments = new List<BjPayment>();
    }

    // Table logic, no Valheim and no unity so it can be tested on its own.
    public class BlackjackEngine
    {
        public readonly List<BjSeat> Seats = new List<BjSeat>();
        public readonly List<int> Dealer = new List<int>();

        private static readonly string[] Ranks = { "A", "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K" };
        private static readonly string[] Suits = { "s", "h", "d", "c" };

        /// <summary>
        /// Draw takes cards from the end of the list, so the last element is the next card dealt.
        /// </summary>
        private readonly List<int> deck;          // top of the stack is the end
        private readonly Random rng;

        public BlackjackEngine(List<int> deck, Random rng = null)
        {
            this.deck = deck;
            this.rng = rng ?? new Random();
        }

        // Fisher-Yates over cards 0..51.
        public static List<int> ShuffledDeck(Random rng)
        {
            List<int> deck = Enumerable.Range(0, 52).ToList();
            for (int i = deck.Count - 1; i > 0; i--)
            {
                // j runs from 0 to i inclusive, which keeps the shuffle uniform.
                int j = rng.Next(i + 1);
                int swap = deck[i];
                deck[i] = deck[j];
                deck[j] = swap;
            }
            return deck;
        }

        public BjSeat AddSeat(long peer, string name, int bet)
        {
            BjSeat seat = new BjSeat { Peer = peer, Name = name, Bet = bet };
            // Sets the first hand's stake before the seat is listed. Staked adds up the hand bets,
            // so seat.Bet is only the base stake.
            seat.Hands[0].Bet = bet;   // before Seats has it, or Staked counts it twice
            Seats.Add(seat);
            return seat;
        }

        public BjSeat SeatFor(long peer) { return Seats.FirstOrDefault(s => s.Peer == peer); }

        public bool AnyPlaying { get { return Seats.Any(s => s.Status == BjStatus.Playing); } }

        // Two cards around the table, the dealer included, and a 21 on the
        // first two cards is a blackjack. Returns true when the dealer has 21
        // or nobody is left to play, so the caller can settle straight away.
        public bool Deal()
        {
            for (int round = 0; round < 2; round++)
            {
                // One card each per round, and the dealer takes one after the seats, as at a real
                // table.
                foreach (BjSeat seat in Seats) seat.Cards.Add(Draw());
                Dealer.Add(Draw());
            }
            foreach (BjSeat seat in Seats)
                if (Total(seat.Cards) == 21) seat.Hands[0].Status = BjStatus.Blackjack;
            return Total(Dealer) == 21 || !AnyPlaying;
        }

        // Whether a hand may be split: two cards of the same rank on a seat
        // that has not split before. Ranks are compared exactly, so ten and
        // jack do not split.
        public bool CanSplit(BjSeat seat)
        {
            if (seat == null || seat.Hands.Count != 1) return false;
            BjHand h = seat.Hands[0];
            // Compares rank only, not suit.
            return h.Status == BjStatus.Playing && h.Cards.Count == 2 && h.Cards[0] % 13 == h.Cards[1] % 13;
        }

        public BjActionResult Act(long peer, bool hit)
        {
            BjSeat seat = SeatFor(peer);
            if (seat == null) return BjActionResult.NotSeated;
            BjHand hand = seat.Active;
            // Acts on the first hand still playing, so split hands are played in order.
            if (hand == null) return BjActionResult.Ignored;
            if (hit)
            {
                hand.Cards.Add(Draw());
                int total = Total(hand.Cards);
                if (total > 21) hand.Status = BjStatus.Bust;
                else if (total == 21) hand.Status = BjStatus.Stood;
            }
            else hand.Status = BjStatus.Stood;
            return BjActionResult.Acted;
        }

        // Double down is one card on a two-card hand that has not doubled yet,
        // and nothing more.
        public bool CanDouble(BjSeat seat)
        {
            BjHand h = seat == null ? null : seat.Active;
            return h != null && h.Cards.Count == 2 && !h.Doubled;
        }

        public BjActionResult Double(long peer)
        {
            BjSeat seat = SeatFor(peer);
            if (seat == null) return BjActionResult.NotSeated;
            if (seat.Active == null) return BjActionResult.Ignored;
            if (!CanDouble(seat)) return BjActionResult.NotAllowed;
            BjHand hand = seat.Active;
            // Adds the base stake and not the hand's own bet. A split hand doubles by seat.Bet the
            // same way.
            hand.Bet += seat.Bet;
            hand.Doubled = true;
            hand.Cards.Add(Draw());
            // One card only, and the hand is finished whatever the total.
            hand.Status = Total(hand.Cards) > 21 ? BjStatus.Bust : BjStatus.Stood;
            return BjActionResult.Acted;
        }

        // Split the two cards into two hands, each on its own stake, each
        // dealt one more card, and both in play. Split aces get one card each
        // and stand.
        public BjActionResult Split(long peer)
        {
            BjSeat seat = SeatFor(peer);
            if (seat == null) return BjActionResult.NotSeated;
            if (seat.Active == null) return BjActionResult.Ignored;
            if (!CanSplit(seat)) return BjActionResult.NotAllowed;
            BjHand first = seat.Hands[0];
            BjHand second = new BjHand { Bet = seat.Bet, FromSplit = true };
            // Read before the cards are moved, while both first-hand cards are present.
            bool aces = first.Cards[0] % 13 == 0;
            second.Cards.Add(first.Cards[1]);
            first.Cards.RemoveAt(1);
            first.FromSplit = true;
            seat.Hands.Add(second);
            foreach (BjHand h in seat.Hands)
            {
                h.Cards.Add(Draw());
                // Split aces take one card and stand, and so does any 21. Because FromSplit is
                // set, a 21 here is never a blackjack.
                if (aces || Total(h.Cards) == 21) h.Status = BjStatus.Stood;
            }
            return BjActionResult.Acted;
        }

        // The deadline: every hand still playing stops where it stands, so
        // Settle counts the money on cards as they are.
        public void StandAll()
        {
            foreach (BjSeat seat in Seats)
                foreach (BjHand h in seat.Hands.Where(h => h.Status == BjStatus.Playing))
                    h.Status = BjStatus.Stood;
        }

        // Dealer plays it out, then every hand is priced: bust loses,
        // blackjack pays blackjackPayout (its own stake back when the
        // dealer has one too), otherwise higher total wins, equal pushes.
        public BjResult Settle(float blackjackPayout)
        {
            // When every hand has busted the dealer draws nothing, so there are no extra cards to
            // show.
            bool anyLeft = Seats.Any(s => s.Hands.Any(h => h.Status != BjStatus.Bust));
            // Counted before the dealer draws. Only an untouched two-card 21 is a natural.
            bool dealerNatural = Dealer.Count == 2 && Total(Dealer) == 21;
            if (anyLeft && !dealerNatural)   // dealer keeps drawing to 17 (soft stands)
                while (Total(Dealer) < 17) Dealer.Add(Draw());

            int dTotal = Total(Dealer);
            BjResult result = new BjResult
            {
                DealerTotal = dTotal,
                DealerText = "Dealer finishes on " + dTotal + (dTotal > 21 ? " (bust)." : ".")
            };
            foreach (BjSeat seat in Seats)
            {
                foreach (BjHand h in seat.Hands)
                {
                    int total = Total(h.Cards);
                    // The order of the checks matters. Bust loses first, even to a dealer bust.
                    // Blackjack is checked before the dealer's natural, so it pushes against one.
                    if (h.Status == BjStatus.Bust) h.Payout = 0;
                    else if (h.Status == BjStatus.Blackjack)
                        h.Payout = dealerNatural ? h.Bet : (int)Math.Round(h.Bet * blackjackPayout);
                    else if (dealerNatural) h.Payout = 0;
                    else if (dTotal > 21 || total > dTotal) h.Payout = h.Bet * 2;
                    else if (total == dTotal) h.Payout = h.Bet;
                    else h.Payout = 0;
                    // The result is worked out against this hand's own bet, which may be doubled.
                    h.Result = Outcome(h.Payout, h.Bet);
                }
                seat.Payout = seat.Hands.Sum(h => h.Payout);
                seat.Result = Outcome(seat.Payout, seat.Staked);
                // One hand, as it always read; two hands, each on its own.
                string note = seat.Hands.Count == 1
                    ? "Dealer " + dTotal + ", you " + Total(seat.Cards) + ": " + seat.Result
                    : "Dealer " + dTotal + ". " + string.Join(", ", seat.Hands.Select((h, i) => "hand " + (i + 1) + " " + Total(h.Cards) + " " + h.Result).ToArray()) + ". Overall: " + seat.Result;
                result.Payments.Add(new BjPayment
                {
                    Seat = seat,
                    Payout = seat.Payout,
                    Note = note
                });
            }
            return result;
        }

        private static string Outcome(int payout, int staked)
        {
            // Payout is what comes back, so the net is payout minus stake: 0 against 10 reads
            // "LOSE -10".
            if (payout > staked) return "WIN +" + (payout - staked);
            return payout == staked ? "PUSH" : "LOSE -" + (staked - payout);
        }

        public static string Describe(BjSeat s)
        {
            return string.Join("  |  ", s.Hands.Select(Describe).ToArray());
        }

        public static string Describe(BjHand h)
        {
            string status = h.Status == BjStatus.Bust ? " BUST"
                : h.Status == BjStatus.Blackjack ? " BLACKJACK"
                : h.Status == BjStatus.Stood ? (h.Doubled ? " (doubled)" : " (stand)") : "";
            return CardsText(h.Cards) + " = " + Total(h.Cards) + status;
        }
        public static string CardName(int card) { return Ranks[card % 13] + Suits[card / 13]; }
        public static string CardsText(List<int> cards) { return string.Join(" ", cards.Select(CardName).ToArray()); }

        public static int Total(List<int> cards)
        {
            int total = 0, aces = 0;
            foreach (int c in cards)
            {
                int rank = c % 13;
                // Aces start at 11, and each one drops to 1 while the total is over 21. A+A+9: 31
                // becomes 21.
                if (rank == 0) { aces++; total += 11; }
                else total += rank >= 9 ? 10 : rank + 1;
            }
            while (total > 21 && aces > 0) { total -= 10; aces--; }
            return total;
        }

        private int Draw()
        {
            // An empty deck is refilled with a fresh 52-card shuffle, so a round never runs out of
            // cards. Cards already dealt can then show up again.
            if (deck.Count == 0) deck.AddRange(ShuffledDeck(rng));
            int card = deck[deck.Count - 1];
            deck.RemoveAt(deck.Count - 1);
            return card;
        }
    }
}
