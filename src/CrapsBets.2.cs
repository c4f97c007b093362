/*
 * Chip placement for the craps layout: gives TableBets its state key, felt height and house spot,
 * and turns a bet key into a felt point through CrapsLayout's seat and bet split.
 */
using UnityEngine;

namespace NorvaDor
{
    /// <summary>The chips on the craps layout.</summary>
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
