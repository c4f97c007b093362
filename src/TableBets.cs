using System.Collections.Generic;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Shows each seat's bet on the felt as stacks of gold or silver coins, which slide in when laid, hop when
    /// raised, and slide away when lost or withdrawn.
    /// </summary>
    public abstract class TableBets : MonoBehaviour
    {
        private sealed class Pile
        {
            public Transform Root;
            public int Coins;
            public bool Silver;
            public Vector3 Pos;
            public Vector3 Target;
            public bool Leaving;
            public float Pop = 1f;
        }

        private readonly Dictionary<int, Pile> piles = new Dictionary<int, Pile>();
        private readonly List<int> scratch = new List<int>();
        private static Material gold;
        private static Material silver;
        private ZNetView nview;
        private string lastState;
        private bool started;

        /// <summary>Beyond this distance from the local player the piles are not updated.</summary>
        private const float ActiveRange = 40f;
        private const float CoinHeight = 0.006f;
        private const float CoinWidth = 0.06f;
        private const float StackSpacing = 0.066f;

        protected abstract string StateKey { get; }
        protected abstract float FeltY { get; }
        /// <summary>Where a seat's pile sits, in the table's frame.</summary>
        public abstract Vector3 Spot(int slot);
        protected abstract Vector3 House { get; }

        /// <summary>
        /// Where a seat's pile sits, in world space, on the felt.
        /// </summary>
        public Vector3 SpotWorld(int slot)
        {
            Vector3 spot = Spot(slot);
            return transform.TransformPoint(new Vector3(spot.x, FeltY, spot.z));
        }

        /// <summary>How high above the felt a seat's perch sits.</summary>
        protected const float RailTop = 0.1f;

        /// <summary>How far out past the table's edge a seat's perch sits.</summary>
        protected const float RailOut = 0.07f;

        /// <summary>Where a seat's player reaches to, in the table's frame.</summary>
        protected virtual Vector3 Perch(int slot)
        {
            Vector3 spot = Spot(slot);
            // By default a perch is 0.35 from the centre, on the side opposite the pile's spot,
            // and level with the felt.
            return -new Vector3(spot.x, 0f, spot.z).normalized * 0.35f;
        }

        /// <summary><see cref="Perch"/> in world space.</summary>
        public Vector3 PerchWorld(int slot)
        {
            Vector3 spot = Perch(slot);
            return transform.TransformPoint(new Vector3(spot.x, FeltY + spot.y, spot.z));
        }

        /// <summary>What is laid out right now, in seat order, as last read out of the ZDO.</summary>
        public List<BetPile> Current { get; private set; } = new List<BetPile>();
        /// <summary>The seat whose pile last changed, and when, so the thrown money can land where the stack grows.</summary>
        public int LastChangedSlot { get; private set; } = -1;
        public float LastChangeTime { get; private set; } = -100f;

        private void Awake() => nview = GetComponentInParent<ZNetView>();

        private void Update()
        {
            if (nview == null || !nview.IsValid()) return;
            ZDO zdo = nview.GetZDO();
            if (zdo == null) return;

            Player player = Player.m_localPlayer;
            if (player != null && (player.transform.position - transform.position).sqrMagnitude > ActiveRange * ActiveRange)
            {
                return;
            }

            string state = zdo.GetString(StateKey, "");
            if (!started || state != lastState)
            {
                Apply(state, instantly: !started);
                started = true;
                lastState = state;
            }
            Animate();
        }

        private void Apply(string state, bool instantly)
        {
            Current = BetPiles.Decode(state);
            scratch.Clear();
            scratch.AddRange(piles.Keys);

            foreach (BetPile pile in Current)
            {
                Vector3 place = Spot(pile.Slot);
                Vector3 mark = new Vector3(place.x, FeltY, place.z);
                scratch.Remove(pile.Slot);

                // A pile marked 'L' or holding no coins counts as lost and goes to the house, not
                // back to its seat.
                bool leaving = pile.State == 'L' || pile.Coins <= 0;
                Pile existing;
                piles.TryGetValue(pile.Slot, out existing);
                if (leaving)
                {
                    // Lost or emptied: the pile goes to the house.
                    if (existing != null && !existing.Leaving)
                    {
                        existing.Leaving = true;
                        existing.Target = new Vector3(House.x, FeltY, House.z);
                        // Note is skipped on the first read, so opening a table shows no money
                        // flying in.
                        Note(pile.Slot, instantly);
                    }
                    continue;
                }

                if (existing == null || existing.Leaving)
                {
                    if (existing != null)
                    {
                        // A pile laid again while its old one was leaving gets a fresh object, and
                        // the old one vanishes at once.
                        Destroy(existing.Root.gameObject);
                    }
                    existing = new Pile { Root = NewRoot(pile.Slot), Silver = pile.Silver };
                    // A new pile starts 0.22 outward from the table centre along its spot's
                    // direction and 0.05 up, then slides in; spot (0,0,0.8) starts at
                    // (0,0.05,1.02).
                    Vector3 start = new Vector3(place.x, 0f, place.z).normalized * 0.22f; // out near the seat that laid the money
                    existing.Pos = instantly ? mark : mark + start + Vector3.up * 0.05f;
                    Build(existing, pile.Coins, pile.Silver);
                    piles[pile.Slot] = existing;
                    Note(pile.Slot, instantly);
                }
                else if (existing.Coins != pile.Coins || existing.Silver != pile.Silver)
                {
                    // Only a growing pile hops; a shrinking one or a metal change is simply
                    // rebuilt in place.
                    if (pile.Coins > existing.Coins && !instantly)
                    {
                        existing.Pop = 0f; // more coins: the pile hops
                    }
                    Build(existing, pile.Coins, pile.Silver);
                    Note(pile.Slot, instantly);
                }
                // Target is set every read so a pile follows its spot if the spot moves.
                existing.Target = mark;
            }

            // Gone from the list: back out toward the seat it came from.
            foreach (int slot in scratch)
            {
                Pile existing;
                // A pile already headed to the house is left on that path rather than turned back
                // to the seat.
                if (!piles.TryGetValue(slot, out existing) || existing.Leaving)
                {
                    continue;
                }
                if (instantly)
                {
                    Destroy(existing.Root.gameObject);
                    piles.Remove(slot);
                    continue;
                }
                Vector3 place = Spot(slot);
                existing.Leaving = true;
                // A withdrawn pile leaves 0.25 further outward from its spot, toward the seat, and
                // is destroyed when it gets near.
                existing.Target = new Vector3(place.x, FeltY, place.z) + new Vector3(place.x, 0f, place.z).normalized * 0.25f;
            }
        }

        private void Note(int slot, bool instantly)
        {
            if (instantly)
            {
                return;
            }
            LastChangedSlot = slot;
            LastChangeTime = Time.time;
        }

        private Transform NewRoot(int slot)
        {
            GameObject go = new GameObject("Bet" + slot) { layer = TableModelKit.PieceLayer };
            go.transform.SetParent(transform, false);
            return go.transform;
        }

        /// <summary>Rebuilds a pile: a centre stack, and any further stacks set around it.</summary>
        private void Build(Pile pile, int coins, bool isSilver)
        {
            // Destroy takes effect at end of frame, so children are counted before the new stacks
            // are added; going backward keeps GetChild indices valid.
            for (int i = pile.Root.childCount - 1; i >= 0; i--)
            {
                Destroy(pile.Root.GetChild(i).gameObject);
            }
            pile.Coins = coins;
            pile.Silver = isSilver;

            // The two coin materials are static, made once and shared by every table's piles.
            if (gold == null)
            {
                gold = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);
            }
            if (silver == null)
            {
                silver = TableModelKit.Make(new Color(0.78f, 0.78f, 0.82f), null, 0.5f, 0.6f);
            }
            int[] stacks = BetPiles.Stacks(coins);
            for (int s = 0; s < stacks.Length; s++)
            {
                Vector3 place = Vector3.zero;
                if (s > 0)
                {
                    // Stacks after the first ring the centre 0.066 out, sixty degrees apart, so
                    // six fit around it before any two coincide.
                    float angle = (s - 1) * Mathf.PI / 3f; // sixty degrees apart
                    place = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * StackSpacing;
                }

                // Unity's cylinder primitive is two units tall, so a y scale of height/2 gives
                // exactly height; ten coins make a 0.06 stack, centred at 0.03.
                float height = stacks[s] * CoinHeight;
                TableModelKit.Part(
                    pile.Root, "Stack", PrimitiveType.Cylinder,
                    place + Vector3.up * (height / 2f), new Vector3(CoinWidth, height / 2f, CoinWidth),
                    Vector3.zero, isSilver ? silver : gold);
            }
        }

        private void Animate()
        {
            float dt = Time.deltaTime;
            scratch.Clear();
            foreach (KeyValuePair<int, Pile> pair in piles)
            {
                Pile pile = pair.Value;
                pile.Pos = Vector3.Lerp(pile.Pos, pile.Target, 1f - Mathf.Exp(-dt * 9f));
                // 0.0009 is 0.03 squared: a leaving pile is destroyed within 0.03 of where it was
                // sent.
                if (pile.Leaving && (pile.Pos - pile.Target).sqrMagnitude < 0.0009f)
                {
                    scratch.Add(pair.Key);
                    continue;
                }
                float lift = 0f;
                if (pile.Pop < 1f)
                {
                    // A hop lasts 0.45 seconds and peaks 0.035 high halfway through.
                    pile.Pop = Mathf.Min(1f, pile.Pop + dt / 0.45f);
                    lift = 0.035f * Mathf.Sin(pile.Pop * Mathf.PI);
                }
                pile.Root.localPosition = pile.Pos + Vector3.up * lift;
            }
            foreach (int slot in scratch)
            {
                Destroy(piles[slot].Root.gameObject);
                piles.Remove(slot);
            }
        }
    }

    public class BlackjackBets : TableBets
    {
        protected override string StateKey => "bj_piles";
        protected override float FeltY => 0.8f;
        /// <summary>Out at the table's edge, along the seat's own side.</summary>
        protected override Vector3 Perch(int slot)
        {
            // Blackjack seats all reach in from the same side at z 0.52, spread along x at 0.45 of
            // their pile's x.
            return new Vector3(Spot(slot).x * 0.45f, RailTop, 0.52f);
        }
        public override Vector3 Spot(int slot)
        {
            // Out-of-range slots are clamped to the nearest seat, so a bad slot shows at an end
            // seat instead of throwing.
            BetPiles.RingSpot(BlackjackTable.Seats[Mathf.Clamp(slot, 0, BlackjackTable.Seats.Length - 1)], 0.8f, out float x, out float z);
            return new Vector3(x, 0f, z);
        }
        protected override Vector3 House => new Vector3(0f, 0f, 0.36f);
    }

    public class CoinFlipBets : TableBets
    {
        protected override string StateKey => "cf_piles";
        protected override float FeltY => 0.8f;
        public override Vector3 Spot(int slot)
        {
            BetPiles.RingSpot(CoinFlipTable.Seats[Mathf.Clamp(slot, 0, CoinFlipTable.Seats.Length - 1)], 0.8f, out float x, out float z);
            return new Vector3(x, 0f, z);
        }
        protected override Vector3 House => new Vector3(0.3f, 0f, 0f);
    }

    public class RideTheBusBets : TableBets
    {
        protected override string StateKey => "rtb_piles";
        protected override float FeltY => 0.8f;
        /// <summary>
        /// Out past the table's edge on the side opposite the seat's pile, level with the pile.
        /// </summary>
        protected override Vector3 Perch(int slot)
        {
            Vector3 spot = Spot(slot);
            // The perch sits across the table from its pile, 0.29 plus the rail overhang beyond
            // the pile's distance from the centre line; a pile at x 0.4 puts it at x -0.76.
            return new Vector3(-Mathf.Sign(spot.x) * (Mathf.Abs(spot.x) + 0.29f + RailOut), RailTop, spot.z);
        }

        public override Vector3 Spot(int slot)
        {
            BetPiles.RideBusSpot(RideTheBusTable.Seats[Mathf.Clamp(slot, 0, RideTheBusTable.Seats.Length - 1)], 0.95f, 1.5f, out float x, out float z);
            return new Vector3(x, 0f, z);
        }
        protected override Vector3 House => new Vector3(0f, 0f, -1.15f);
    }
}
