/*
 * Runs the rules of one hand of Ride the Bus for a list of seats, with no networking or wallet
 * access. Cards are ints 0–51 taken in order from a deck the caller supplies. StartHand opens
 * round 1, Pick records each seat's choice, and EndRound flips the next card, advances or busts
 * seats and queues settlements. Results leave the engine only through TakeSettlements, which the
 * caller drains after Pick and EndRound. Options is rebuilt each round, and pick indexes point
 * into it, with one extra index meaning cash out from round 2 on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorvaDor
{
    // One hand of Ride the Bus. Cards flip up one at a time, and you can only cash out
    // once you have at least one right answer to show for it.
    public class RideTheBusEngine
    {
        /// <summary>
        /// Also the number of payout entries expected; ParsePayouts rejects any other count.
        /// </summary>
        public const int Rounds = 4;

        public readonly List<RideSeat> Seats = new List<RideSeat>();
        public readonly List<int> Drawn = new List<int>();       // cards flipped so far this hand
        public int Round { get; private set; }
        public List<RideOption> Options = new List<RideOption>();

        private readonly List<RideSettlement> settlements = new List<RideSettlement>();
        /// <summary>
        /// Read by position: the Nth card flipped in a hand is deck[N-1], so a new StartHand on the
        /// same engine starts again from deck[0].
        /// </summary>
        private readonly IList<int> deck;                         // shared, pre-shuffled
        /// <summary>
        /// Indexed by rounds cleared minus one, so it must hold at least Rounds entries.
        /// </summary>
        private readonly double[] payouts;

        // Classic four rounds, host-configurable.
        public static readonly double[] DefaultPayouts = { 2.0, 2.5, 3.5, 12.0 };

        /// <summary>
        /// A null payouts array falls back to DefaultPayouts; the deck needs at least Rounds cards,
        /// since EndRound reads one per round.
        /// </summary>
        public RideTheBusEngine(IList<int> deck, double[] payouts)
        {
            this.deck = deck;
            this.payouts = payouts ?? DefaultPayouts;
        }

        public RideSeat AddSeat(long peer, string name, int bet)
        {
            var s = new RideSeat { Peer = peer, Name = name, Bet = bet };
            Seats.Add(s);
            return s;
        }

        /// <summary>
        /// Returns the first match only; the table turns away a second join from the same peer.
        /// </summary>
        public RideSeat SeatFor(long peer) => Seats.FirstOrDefault(s => s.Peer == peer);
        public int RidingCount => Seats.Count(s => s.Status == RideStatus.Riding);
        /// <summary>
        /// Also true when nobody is riding, because All over no elements is true.
        /// </summary>
        public bool AllPicked => Seats.Where(s => s.Status == RideStatus.Riding).All(s => s.Pick >= 0);

        /// <summary>
        /// Clears the cards and any pending settlements, but keeps the seats and their statuses.
        /// </summary>
        public void StartHand()
        {
            Drawn.Clear();
            settlements.Clear();
            Round = 1;
            BeginRound();
        }

        /// <summary>
        /// Resets picks only for seats still riding, so bust and cashed-out seats keep their last
        /// pick label for the view.
        /// </summary>
        private void BeginRound()
        {
            Options = BuildOptions(Round, Drawn);
            foreach (var s in Seats.Where(s => s.Status == RideStatus.Riding))
            {
                s.Pick = -1;
                s.PickLabel = null;
            }
        }

        // Payout for surviving a given round, 1 through Rounds.
        public double Payout(int roundsCleared) => payouts[Math.Max(1, Math.Min(Rounds, roundsCleared)) - 1];

        public string Question() => Question(Round, Drawn);

        /// <summary>
        /// Hands back the queued settlements and empties the queue, so each one is paid only once.
        /// </summary>
        public List<RideSettlement> TakeSettlements()
        {
            var copy = settlements.ToList();
            settlements.Clear();
            return copy;
        }

        // --- Picks -----------------------------------------------------------------
        public RidePickResult Pick(long peer, int optionIndex)
        {
            var s = SeatFor(peer);
            if (s == null) return RidePickResult.NotSeated;
            // A seat that has already locked a pick, or is no longer riding, is ignored rather
            // than rejected.
            if (s.Status != RideStatus.Riding || s.Pick >= 0) return RidePickResult.Ignored;

            // Index Options.Count is the cash-out slot from round 2 on. For example, with Higher
            // and Lower offered, index 2 cashes out at the seat's current multiplier.
            bool cashOutOption = Round >= 2 && optionIndex == Options.Count;
            if (!cashOutOption && (optionIndex < 0 || optionIndex >= Options.Count)) return RidePickResult.Invalid;

            if (cashOutOption)
            {
                // Cashing out ends this seat's hand at once, before the card is turned.
                CashOut(s, "You cashed out.", RideStatus.CashedOut);
                return RidePickResult.CashedOut;
            }
            s.Pick = optionIndex;
            s.PickLabel = Options[optionIndex].Label;
            return RidePickResult.Locked;
        }

        // Closes the round: whoever has not picked yet is settled here, then the next
        // card is turned over. Called on a full house or when the timer runs out.
        public RideRoundOutcome EndRound()
        {
            // ToList copies the set first, because CashOut changes Status, which the query filters
            // on. In round 1 a silent seat has won nothing and is marked SatOut; in later rounds
            // it keeps what it has earned.
            foreach (var s in Seats.Where(s => s.Status == RideStatus.Riding && s.Pick < 0).ToList())
            {
                if (Round == 1) CashOut(s, "No pick in time - stake returned.", RideStatus.SatOut);
                else CashOut(s, "Out of time - you cashed out.", RideStatus.CashedOut);
            }

            var outcome = new RideRoundOutcome();
            var riding = Seats.Where(s => s.Status == RideStatus.Riding).ToList();
            // If nobody is left riding, no card is drawn and Card and CardName stay unset.
            if (riding.Count == 0)
            {
                outcome.HandOver = true;              // everyone sat out or cashed out
                return outcome;
            }

            // Drawn gains one card per round, so round N flips deck[N-1].
            int card = deck[Drawn.Count];
            Drawn.Add(card);
            string cardName = CardName(card);
            // Only round 1 asks about colour, so only its card name gets the colour tag.
            if (Round == 1) cardName += IsRed(card) ? " (RED)" : " (BLACK)";

            outcome.Card = card;
            outcome.CardName = cardName;

            foreach (var s in riding)
            {
                // s.Pick indexes the Options built for this round, which stay unchanged until
                // BeginRound runs further down.
                if (Options[s.Pick].Wins(card))
                {
                    // The multiplier is replaced, not compounded: clearing round 2 with the
                    // defaults sets it to 2.5, not 2.0 × 2.5.
                    s.Multiplier = Payout(Round);
                    outcome.Advanced.Add(s);
                }
                else
                {
                    s.Status = RideStatus.Bust;
                    s.Result = "BUST -" + s.Bet;
                    outcome.Busted.Add(s);
                    settlements.Add(new RideSettlement
                    {
                        Seat = s,
                        Payout = 0,
                        Note = "The card is the " + cardName + ". You picked " + s.PickLabel.ToUpperInvariant() + " and lost " + s.Bet + " coins.",
                    });
                }
            }

            // Getting through Round 4 correctly pays out too.
            if (Round >= Rounds)
            {
                // ToList lets the loop remove from Advanced. Emptying it makes HandOver true
                // below, so no fifth round starts.
                foreach (var s in outcome.Advanced.ToList())
                {
                    CashOut(s, $"The card is the {cardName}. You rode the bus all the way!", RideStatus.CashedOut);
                    outcome.Advanced.Remove(s);
                }
            }

            outcome.Headline = $"Round {Round}: {cardName}.";
            if (outcome.Busted.Count > 0)
                outcome.Headline += " Out: " + string.Join(", ", outcome.Busted.Select(s => s.Name).ToArray()) + ".";

            // The hand goes on only while someone advanced. Round then moves up, and new options
            // are built against the card just drawn.
            outcome.HandOver = outcome.Advanced.Count == 0;
            if (!outcome.HandOver)
            {
                Round++;
                BeginRound();
            }
            return outcome;
        }

        private void CashOut(RideSeat s, string note, RideStatus status)
        {
            // Math.Round rounds halves to even. For example, bet 100 at x2.5 pays 250 and shows
            // "+150"; a payout below the stake shows the negative difference with no plus sign.
            int payout = (int)Math.Round(s.Bet * s.Multiplier);
            s.Status = status;
            s.Result = status == RideStatus.SatOut
                ? "sat out (stake returned)"
                : "CASHED OUT x" + Fmt(s.Multiplier) + " " + (payout >= s.Bet ? "+" : "") + (payout - s.Bet);
            settlements.Add(new RideSettlement { Seat = s, Payout = payout, Note = note + " " + payout + " coins paid." });
        }

        // --- Options -----------------------------------------------------------------
        // Only options that some remaining card can still win.
        public static List<RideOption> BuildOptions(int round, IList<int> drawn)
        {
            // Each definition pairs a label with a test on a card; the list is then cut to those
            // that some unseen card can still satisfy.
            var defs = new List<KeyValuePair<string, Func<int, bool>>>();
            switch (round)
            {
                case 1:
                    defs.Add(Def("Red", c => IsRed(c)));
                    defs.Add(Def("Black", c => !IsRed(c)));
                    break;
                case 2:
                    {
                        int first = Value(drawn[0]);
                        // Values are ace high, so against an ace (14) no card is higher and only
                        // Lower is offered. A card of equal value loses both Higher and Lower.
                        defs.Add(Def("Higher", c => Value(c) > first));
                        defs.Add(Def("Lower", c => Value(c) < first));
                        break;
                    }
                case 3:
                    {
                        int lo = Math.Min(Value(drawn[0]), Value(drawn[1]));
                        int hi = Math.Max(Value(drawn[0]), Value(drawn[1]));
                        // Both bounds are strict, so a card matching either value loses both ways.
                        // If the two cards share a value, nothing fits inside and Inside is
                        // dropped.
                        defs.Add(Def("Inside", c => Value(c) > lo && Value(c) < hi));
                        defs.Add(Def("Outside", c => Value(c) < lo || Value(c) > hi));
                        break;
                    }
                default:
                    // Only three cards are drawn by round 4, so no suit of thirteen can run out
                    // and all four suits are offered.
                    for (int suit = 0; suit < 4; suit++)
                    {
                        // Copies the loop variable so that each lambda tests its own suit rather
                        // than the final value of the shared loop variable.
                        int s = suit;
                        defs.Add(Def(SuitNames[suit], c => c / 13 == s));
                    }
                    break;
            }

            // Drawn cards are left out, so an option counts as winnable only against cards still
            // unseen.
            var remaining = Enumerable.Range(0, 52).Where(c => !drawn.Contains(c)).ToList();
            var built = new List<RideOption>();
            foreach (var d in defs)
                if (remaining.Any(d.Value))
                    built.Add(new RideOption { Label = d.Key, Wins = d.Value });
            return built;
        }

        private static KeyValuePair<string, Func<int, bool>> Def(string label, Func<int, bool> wins)
            => new KeyValuePair<string, Func<int, bool>>(label, wins);

        public static string Question(int round, IList<int> drawn)
        {
            switch (round)
            {
                case 1: return "Red or Black?";
                case 2: return "Higher or Lower than " + CardName(drawn[0]) + "?";
                case 3:
                    {
                        int a = drawn[0], b = drawn[1];
                        // Orders the two cards by value so the question reads low to high.
                        if (Value(a) > Value(b)) { int t = a; a = b; b = t; }
                        return "Inside or Outside " + CardName(a) + " to " + CardName(b) + "?";
                    }
                default: return "Which suit?";
            }
        }

        // "2,2.5,3.5,12" - four numbers, must never fall.
        public static double[] ParsePayouts(string text)
        {
            // Null reads as empty, which splits into a single part and so returns the defaults.
            var parts = (text ?? "").Split(',');
            if (parts.Length != Rounds) return DefaultPayouts;
            var result = new double[Rounds];
            for (int i = 0; i < Rounds; i++)
            {
                // With invariant culture the decimal separator is a dot. "2,2.5,3.5,12" parses to
                // those four values, while "2,1.5,3,4" falls at the second entry and "0.5,2,3,4"
                // starts below 1, so both return DefaultPayouts.
                if (!double.TryParse(parts[i].Trim(), System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out double v) || v < 1.0)
                    return DefaultPayouts;
                if (i > 0 && v < result[i - 1]) return DefaultPayouts;
                result[i] = v;
            }
            return result;
        }

        /// <summary>
        /// Shows up to two decimals and drops trailing zeros: 12.0 gives "12" and 2.5 gives "2.5".
        /// </summary>
        public static string Fmt(double multiplier) => multiplier.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

        private static readonly string[] Ranks = { "Ace", "2", "3", "4", "5", "6", "7", "8", "9", "10", "Jack", "Queen", "King" };
        private static readonly string[] SuitNames = { "Spades", "Hearts", "Diamonds", "Clubs" };

        /// <summary>
        /// For card codes 0–51, card / 13 picks the suit and card % 13 the rank, so 13 is the Ace
        /// of Hearts.
        /// </summary>
        public static string CardName(int card) => Ranks[card % 13] + " of " + SuitNames[card / 13];
        public static int Value(int card) => card % 13 == 0 ? 14 : card % 13 + 1;   // ace high
        /// <summary>
        /// Suits 1 and 2, Hearts and Diamonds, are red.
        /// </summary>
        public static bool IsRed(int card) => card / 13 == 1 || card / 13 == 2;

        public static List<int> ShuffledDeck(Random rng)
        {
            // Fisher–Yates shuffle: each position, working down from the end, swaps with a random
            // index at or below it.
            var deck = Enumerable.Range(0, 52).ToList();
            for (int i = 51; i > 0; i--)
            {
                int j = rng.Next(i + 1);
                int t = deck[i]; deck[i] = deck[j]; deck[j] = t;
            }
            return deck;
        }
    }
}
