/*
 * Plain data for wager-riding rounds. It covers each seat's stake and pick, the answers with a win
 * test on a card number, the gold a wager comes back as, and a round's card with who advanced or
 * busted. These types hold values only, and the logic that fills them is outside them.
 */
using System;
using System.Collections.Generic;

namespace NorvaDor
{
    /// One seat riding a round.
    public class RideSeat
    {
        public long Peer;
        public string Name;
        public int Bet;
        public RideStatus Status;
        /// <summary>
        /// Starts at −1, before any answer is chosen.
        /// </summary>
        public int Pick = -1;
        public string PickLabel;
        /// <summary>
        /// Starts at 1, leaving the stake unchanged.
        /// </summary>
        public double Multiplier = 1;
        public string Result;
    }

    /// One answer a rider can pick, and which cards win it.
    public class RideOption
    {
        public string Label;
        public Func<int, bool> Wins;
    }

    /// What one seat's wager comes back as.
    public class RideSettlement
    {
        public RideSeat Seat;
        /// Total gold the wager comes back as.
        public int Payout;
        public string Note;
    }

    /// The result of one round: the card, who went on and who went bust.
    public class RideRoundOutcome
    {
        /// <summary>
        /// −1 until a card is drawn.
        /// </summary>
        public int Card = -1;
        public string CardName;
        public List<RideSeat> Advanced = new List<RideSeat>();
        public List<RideSeat> Busted = new List<RideSeat>();
        public bool HandOver;
        public string Headline;
    }
}
