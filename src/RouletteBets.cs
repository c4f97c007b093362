using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Chip piles on the roulette felt, each placed at its bet's spot.
    /// </summary>
    public class RouletteBets : TableBets
    {
        protected override string StateKey { get { return "rl_piles"; } }
        protected override float FeltY { get { return RouletteTableModel.TopY; } }
        protected override Vector3 House { get { return new Vector3(-0.28f, 0f, 0.45f); } }

        /// <summary>key % 100 is the bet number; key / 100 shifts the pile within a small grid around its spot.</summary>
        public override Vector3 Spot(int key)
        {
            // The double modulo keeps the number in 0–99 even for negative keys.
            int number = ((key % 100) + 100) % 100;
            int stack = key / 100;
            float x, z;
            // An invalid number falls back to the spot for 0.
            RouletteRules.Spot(RouletteRules.Valid(number) ? number : 0, out x, out z);
            // stack % 3 spreads piles across x at offsets of −1, 0 and +1 steps. (stack/3) % 3
            // spreads them across z at −0.5, 0.5 and 1.5 steps. After 9 stacks the grid repeats
            // and piles overlap.
            float stepX = ((stack % 3) - 1) * 0.032f;
            float stepZ = ((stack / 3 % 3) - 0.5f) * 0.040f;
            return new Vector3(x + stepX, 0f, z + stepZ);
        }
    }
}
