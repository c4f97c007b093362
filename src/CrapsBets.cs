/*
 * Places craps chip piles by giving TableBets a state key, the felt height CrapsTableModel.TopY
 * and a house spot at x 1.36. Spot splits each pile key into seat and bet and asks CrapsLayout
 * where that seat's bet lies.
 */
using UnityEngine;

namespace NorvaDor
{
    /// Chip piles on the craps felt, each set at the spot CrapsLayout gives
    /// for its seat and bet.
    public partial class CrapsBets : TableBets
    {
        protected override string StateKey { get { return "craps_piles"; } }
        protected override float FeltY { get { return CrapsTableModel.TopY; } }
        protected override Vector3 House { get { return new Vector3(1.36f, 0f, 0f); } }

        public override Vector3 Spot(int key)
        {
            float x, z;
            CrapsLayout.Spot(CrapsLayout.KeySeat(key), CrapsLayout.KeyBet(key), out x, out z);
            return new Vector3(x, 0f, z);
        }
    }
}
