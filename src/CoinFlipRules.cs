using System;
using System.Collections.Generic;
using System.Linq;

namespace NorvaDor
{
    /// <summary>One player's bet, either side of the flip.</summary>
    public class CoinFlipBet
    {
        public long Peer;
        public string Name;
        public bool Heads;
        public int Bet;
    }

    /// A bet's settlement: what to pay back and what to tell them.
    public class CoinFlipPayment
    {
        public long Peer;
        public int Payout;
        public string Note;
    }

    /// The settled flip: which way it fell, the line for the room, and who gets what back.
    public class CoinFlipResult
    {
        public bool Heads;
        public string Announcement;
        public List<CoinFlipPayment> Payments = new List<CoinFlipPayment>();
    }

    /// <summary>
    /// Pure rules for the coin flip: one fifty/fifty throw, every bet that called it wins
    /// bet times the multiplier, every other bet is lost.
    /// </summary>
    public static class CoinFlipRules
    {
        /// <summary>One even throw.</summary>
        public static bool FlipHeads(Random rng)
        {
            return rng.NextDouble() < 0.5;
        }

        /// <summary>What a caller is paid back, stake included. A caller wins only this much,
        /// never anyone else's stake.</summary>
        public static int WinPayout(int bet, float multiplier)
        {
            // Rounded to the nearest coin: bet 50 at 1.9 gives 95, 45 of it profit. Math.Round
            // rounds halves to even.
            return (int)Math.Round((double)(bet * multiplier));
        }

        public static CoinFlipResult Resolve(IList<CoinFlipBet> bets, bool heads, float multiplier)
        {
            CoinFlipResult result = new CoinFlipResult { Heads = heads };
            List<string> winners = new List<string>();
            List<string> losers = new List<string>();
            foreach (CoinFlipBet bet in bets)
            {
                bool win = bet.Heads == heads;
                // A loss pays 0; the stake was already taken when the bet was placed.
                int payout = win ? WinPayout(bet.Bet, multiplier) : 0; // a loss stays where it fell
                (win ? winners : losers).Add(bet.Name);
                result.Payments.Add(new CoinFlipPayment
                {
                    Peer = bet.Peer,
                    Payout = payout,
                    Note = win ? "You won " + (payout - bet.Bet) + " coins!" : "You lost " + bet.Bet + " coins."
                });
            }
            string said = "The coin lands on " + (heads ? "Heads" : "Tails") + "!";
            // An empty bet list yields only the landing line with no winners or losers.
            if (winners.Count > 0)
            {
                said += " Winners: " + string.Join(", ", winners.ToArray()) + ".";
            }
            if (losers.Count > 0)
            {
                said += " Losers: " + string.Join(", ", losers.ToArray()) + ".";
            }
            result.Announcement = said;
            return result;
        }
    }
}
