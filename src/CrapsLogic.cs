/*
 * Plain data for one craps roll: a player's stakes, one stake per bet kind, the result of the roll
 * for each player, and the roll itself with its dice, flags and headline. These types hold values
 * only and compute no payouts.
 */
using System.Collections.Generic;
using System.Linq;

namespace NorvaDor
{
    public class CrapsPlayer
    {
        public long Peer;
        public string Name;
        // The rail: one stake per bet kind.
        public readonly int[] Bets = new int[11];   // indexed by (int)CrapsBet

        /// <summary>
        /// A bet kind whose int value is 11 or more throws IndexOutOfRangeException, because the
        /// array length is fixed.
        /// </summary>
        public int On(CrapsBet b) { return Bets[(int)b]; }
        public bool HasLineBet { get { return On(CrapsBet.Pass) > 0 || On(CrapsBet.DontPass) > 0; } }
        /// <summary>
        /// A zero or negative stake does not count as a bet.
        /// </summary>
        public bool HasAnyBet { get { return Bets.Any(b => b > 0); } }
    }

    public class CrapsOutcome
    {
        public CrapsPlayer Player;
        public readonly List<string> Lines = new List<string>();
        public readonly List<CrapsBet> Lost = new List<CrapsBet>();
        public int Paid;       // credit (and stake return, where paid)
        public int Net;        // Paid minus stake lost this roll
    }

    public class CrapsRoll
    {
        public int D1, D2;
        public bool ComeOut;
        public bool PointMade;
        public bool SevenOut;
        public int NewPoint;
        public string Headline;
        public readonly List<CrapsOutcome> Outcomes = new List<CrapsOutcome>();
        /// <summary>
        /// Computed from D1 and D2 on each read, so it stays correct if either die changes.
        /// </summary>
        public int Sum { get { return D1 + D2; } }
    }
}
