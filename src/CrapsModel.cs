/*
 * Holds the dice game's state as plain data: each seated player's stake per bet type, each
 * player's settlement from a roll, and the roll itself shared by the whole table.
 */
using System.Collections.Generic;
using System.Linq;

namespace NorvaDor
{
    // One seated player's stakes.
    public class CrapsPlayer
    {
        public long Peer;
        public string Name;
        /// <summary>
        /// Indexed by the integer value of CrapsBet in On, so every bet value must be below 11.
        /// </summary>
        public readonly int[] Bets = new int[11];

        public int On(CrapsBet bet)
        {
            return Bets[(int)bet];
        }

        public bool HasLineBet
        {
            // Pass or Don't Pass counts as a line bet; any other stake does not.
            get { return On(CrapsBet.Pass) > 0 || On(CrapsBet.DontPass) > 0; }
        }

        public bool HasAnyBet
        {
            get { return Bets.Any(b => b > 0); }
        }
    }

    // One player's share of a roll's settlement.
    public class CrapsOutcome
    {
        public CrapsPlayer Player;
        public readonly List<string> Lines = new List<string>();
        public readonly List<CrapsBet> Lost = new List<CrapsBet>();
        public int Paid;
        public int Net;
    }

    // Result of one dice throw, shared by every player at the table.
    public class CrapsRoll
    {
        public int D1, D2;
        /// <summary>
        /// Computed from the two dice each time it is read.
        /// </summary>
        public int Sum { get { return D1 + D2; } }
        public bool ComeOut;
        public bool PointMade;
        public bool SevenOut;
        public int NewPoint;
        public string Headline;
        public readonly List<CrapsOutcome> Outcomes = new List<CrapsOutcome>();
    }
}
