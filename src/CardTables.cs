using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace NorvaDor
{
    /// <summary>
    /// The pure halves of card dealing: wire strings and where on a surface
    /// each card goes. Cards travel as comma-separated deck indices (0–51),
    /// with -1 for a face-down card.
    /// </summary>
    public static class CardTables
    {
        public const int FaceDown = -1;

        // ------------------------------- Blackjack ------------------------

        // Seat hands sit half a metre out from the centre; the dealer's
        // hand sits on the centreline.
        private const float BjHandRadius = 0.5f;
        private const float BjDealerZ = 0.2f;
        private const float BjW = 0.095f, BjH = 0.135f;
        private const float BjDealerW = 0.1f, BjDealerH = 0.145f;
        private const float BjSplitOffset = 0.082f;

        /// <summary>
        /// Wire encoding: dealer first, then each occupied seat in order,
        /// its hands split by '/': "D=8,12;0=23,23;3=24,22/30,31".
        /// Seats without cards are left out.
        /// </summary>
        public static string EncodeBlackjack(IList<int> dealer,
            IEnumerable<KeyValuePair<int, IList<IList<int>>>> seats)
        {
            var sb = new StringBuilder("D=").Append(Join(dealer));
            foreach (var kv in seats)
            {
                if (kv.Key < 0 || kv.Value == null) continue;
                // Empty or null hands are dropped, and a seat whose hands are all empty is left
                // out entirely.
                var hands = kv.Value.Where(h => h != null && h.Count > 0)
                    .Select(h => Join(h)).ToArray();
                if (hands.Length == 0) continue;
                sb.Append(';').Append(kv.Key.ToString(CultureInfo.InvariantCulture))
                    .Append('=').Append(string.Join("/", hands));
            }
            return sb.ToString();
        }

        /// <summary>
        /// One slip per card: dealer key "d3", seat hand key "s0.1.2"
        /// (seat 0, second hand, third card), so the cards of a split hand
        /// keep their own keys. At most two hands per seat are laid out.
        /// </summary>
        public static List<CardSpot> BlackjackSpots(string state, float[] seatAngles)
        {
            var spots = new List<CardSpot>();
            if (string.IsNullOrEmpty(state)) return spots;
            foreach (var part in state.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq <= 0) continue;
                string key = part.Substring(0, eq);
                var hands = part.Substring(eq + 1).Split('/');
                // Only the first hand decides whether the part is skipped; a seat with an empty
                // first hand loses any second hand too.
                var cards = Parse(hands[0]);
                if (cards.Count == 0) continue;
                if (key == "D")
                {
                    // Cards fan at 0.12 apart but squeeze so the whole row spans at most 0.5: six
                    // cards step 0.1.
                    float step = Step(cards.Count, 0.12f, 0.5f);
                    for (int i = 0; i < cards.Count; i++)
                        spots.Add(new CardSpot
                        {
                            Key = "d" + i,
                            Card = cards[i],
                            X = (i - (cards.Count - 1) / 2f) * step,
                            Z = BjDealerZ, Yaw = 0,
                            W = BjDealerW, H = BjDealerH, Layer = i
                        });
                }
                else if (int.TryParse(key, NumberStyles.Integer,
                             CultureInfo.InvariantCulture, out int seat)
                         && seat >= 0 && seat < seatAngles.Length)
                {
                    // Seat angles are degrees; at 0° the hand sits at +Z, and at 90° at +X.
                    double a = seatAngles[seat] * Math.PI / 180.0;
                    float sn = (float)Math.Sin(a), cs = (float)Math.Cos(a);
                    // Hand's own axis: outward towards the seat, and across it.
                    float ux = sn, uz = cs, tx = -cs, tz = sn;
                    bool split = hands.Length > 1;
                    // A third hand or more in the string is ignored.
                    for (int h = 0; h < hands.Length && h < 2; h++)
                    {
                        if (h > 0) cards = Parse(hands[h]);
                        float side = split ? (h == 0 ? -BjSplitOffset : BjSplitOffset) : 0;
                        // Split hands use tighter steps so the two fans, 0.164 apart, do not
                        // overlap.
                        float step = split ? Step(cards.Count, 0.045f, 0.06f)
                            : Step(cards.Count, 0.07f, 0.22f);
                        for (int i = 0; i < cards.Count; i++)
                        {
                            float along = side + (i - (cards.Count - 1) / 2f) * step;
                            spots.Add(new CardSpot
                            {
                                Key = "s" + seat + "." + h + "." + i,
                                Card = cards[i],
                                X = ux * BjHandRadius + tx * along,
                                Z = uz * BjHandRadius + tz * along,
                                Yaw = seatAngles[seat] + 180f,
                                W = BjW, H = 0.135f, Layer = i
                            });
                        }
                    }
                }
            }
            return spots;
        }

        private static float Step(int count, float normal, float span)
        {
            // Zero or one card needs no step; otherwise the spacing is capped so count − 1 gaps
            // fit in span.
            return count > 1 ? Math.Min(normal, span / (count - 1)) : 0;
        }

        // ------------------------------ Ride the Bus ----------------------

        // Four stations along the plank.
        private static readonly float[] RideStations = { -1.02f, -0.34f, 0.34f, 1.02f };
        private const float RideW = 0.135f, RideH = 0.19f;

        /// <summary>
        /// "c0,c1,c2,c3" — the cards turned so far, in station order, plus
        /// a face-down -1 when the next card is waiting.
        /// </summary>
        public static string EncodeRideBus(IList<int> drawn, bool nextWaiting)
        {
            var parts = drawn.Take(RideStations.Length).ToList();
            // The face-down marker is added only when a station is still free, so the string never
            // exceeds four cards.
            if (nextWaiting && parts.Count < RideStations.Length) parts.Add(-1);
            return Join(parts);
        }

        /// <summary>One slip per station: key "r2", laid at its station
        /// along the plank.</summary>
        public static List<CardSpot> RideBusSpots(string state)
        {
            var spots = new List<CardSpot>();
            var cards = Parse(state);
            for (int i = 0; i < cards.Count && i < RideStations.Length; i++)
                spots.Add(new CardSpot
                {
                    Key = "r" + i, Card = cards[i],
                    X = 0, Z = RideStations[i], Yaw = 90,
                    W = RideW, H = RideH, Layer = 0
                });
            return spots;
        }

        // ------------------------------ shared bits ------------------------

        private static string Join(IEnumerable<int> cards)
        {
            return string.Join(",", cards.Select(c => c.ToString(CultureInfo.InvariantCulture)).ToArray());
        }

        private static List<int> Parse(string text)
        {
            var list = new List<int>();
            if (string.IsNullOrEmpty(text)) return list;
            foreach (var s in text.Split(','))
                if (int.TryParse(s, NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out int c))
                    list.Add(c >= 0 && c < CardPainter.Back ? c : FaceDown);
            return list;
        }

        /// <summary>Keeps the preferred seat when it is free, else the first
        /// free one; -1 when the table is full.</summary>
        public static int AssignSlot(ICollection<int> taken, int preferred, int count)
        {
            if (preferred >= 0 && preferred < count && !taken.Contains(preferred))
                return preferred;
            for (int i = 0; i < count; i++)
                if (!taken.Contains(i)) return i;
            return -1;
        }

        public static int NearestSeat(float degrees, float[] seatAngles)
        {
            int best = -1; float bestDelta = float.MaxValue;
            for (int i = 0; i < seatAngles.Length; i++)
            {
                // Wraps the difference into −180..180 and takes its size, so 350° and 10° are 20°
                // apart; an empty array gives −1.
                float delta = Math.Abs(((degrees - seatAngles[i]) % 360f + 540f) % 360f - 180f);
                if (delta < bestDelta) { bestDelta = delta; best = i; }
            }
            return best;
        }
    }
}
