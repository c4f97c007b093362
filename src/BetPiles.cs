using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace NorvaDor
{
    // One stack on the board. Its state: P playing, S staying, W won,
    // T a push, L loss.
    public class BetPile
    {
        public int Slot, Coins;
        public char State;
        public bool Silver;
    }

    public class SeatInfo
    {
        public long Peer;
        public int Slot;
        public string Flags;
    }

    // Text encoding of the bet piles and seats kept in shared state, and the
    // spots seats take around a table.
    public static class BetPiles
    {
        /// <summary>
        /// One character per state. Decode accepts any single character here, not only these five.
        /// </summary>
        public const char Acting = 'P';     // chips in play
        public const char Waiting = 'S';    // chips down, they already played
        public const char Won = 'W';        // they stand collecting
        public const char Push = 'T';       // stake comes home
        public const char Lost = 'L';       // chips stay

        /// <summary>
        /// Coins drawn per unit stake. A stake of 1.5 becomes round(6*1.5) = 9 coins.
        /// </summary>
        public const int StakeCoins = 6;
        /// <summary>
        /// The cap is 12*7 = 84 coins, drawn as up to seven stacks.
        /// </summary>
        private const int MaxPerStack = 12;
        private const int MaxStacks = 7;

        public static string Encode(IEnumerable<BetPile> piles)
        {
            StringBuilder sb = new StringBuilder();
            foreach (BetPile p in piles)
            {
                // Piles with a negative slot are left out of the text.
                if (p.Slot < 0) continue;
                if (sb.Length > 0) sb.Append(';');
                // Format is "slot:coins:state:s|g", for example "3:9:P:g;5:12:W:s". Invariant
                // culture keeps the digits the same on every client.
                sb.Append(p.Slot.ToString(CultureInfo.InvariantCulture)).Append(':')
                  .Append(Math.Max(0, p.Coins).ToString(CultureInfo.InvariantCulture)).Append(':')
                  .Append(p.State).Append(':').Append(p.Silver ? 's' : 'g');
            }
            return sb.ToString();
        }

        public static List<BetPile> Decode(string state)
        {
            List<BetPile> piles = new List<BetPile>();
            if (string.IsNullOrEmpty(state)) return piles;
            foreach (string entry in state.Split(';'))
            {
                string[] p = entry.Split(':');
                int slot, coins;
                // Entries that are malformed or have a negative slot or coin count are skipped,
                // not thrown on. A missing fourth field reads as gold.
                if (p.Length < 3 || p[2].Length != 1)
                    continue;
                if (!int.TryParse(p[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out slot) || slot < 0)
                    continue;
                if (!int.TryParse(p[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out coins) || coins < 0)
                    continue;
                piles.Add(new BetPile { Slot = slot, Coins = coins, State = p[2][0], Silver = p.Length > 3 && p[3] == "s" });
            }
            return piles;
        }

        // Who sits where, as the guests see it — "peer:slot:flags;…"
        public static string EncodeSeats(IEnumerable<SeatInfo> seats)
        {
            StringBuilder sb = new StringBuilder();
            foreach (SeatInfo s in seats)
            {
                if (sb.Length > 0) sb.Append(';');
                // Flags must not contain ':' or ';', or the separators break. A null Flags is
                // written as empty.
                sb.Append(s.Peer.ToString(CultureInfo.InvariantCulture)).Append(':')
                  .Append(s.Slot.ToString(CultureInfo.InvariantCulture)).Append(':').Append(s.Flags ?? "");
            }
            return sb.ToString();
        }

        public static bool FindSeat(string state, long peer, out SeatInfo seat)
        {
            // When nothing matches, seat still comes back non-null with Slot -1 and empty flags.
            seat = new SeatInfo { Peer = peer, Slot = -1, Flags = "" };
            if (string.IsNullOrEmpty(state)) return false;
            foreach (string entry in state.Split(';'))
            {
                string[] p = entry.Split(':');
                long who;
                int slot;
                // The first entry for the peer with a parsable slot wins. Later duplicates are
                // ignored.
                if (p.Length < 2 || !long.TryParse(p[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out who) || who != peer)
                    continue;
                if (!int.TryParse(p[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out slot))
                    continue;
                seat.Slot = slot;
                seat.Flags = p.Length > 2 ? p[2] : "";
                return true;
            }
            return false;
        }

        public static int CoinsFor(double multiple)
        {
            // Zero, negative and NaN give no coins. Any positive multiple gives at least one coin,
            // capped at 84.
            if (double.IsNaN(multiple) || multiple <= 0) return 0;
            return Math.Max(1, Math.Min(MaxPerStack * MaxStacks, (int)Math.Round(StakeCoins * multiple)));
        }

        public static int[] Stacks(int coins)
        {
            // Coin counts are clamped to 0..84, so there are at most seven stacks. For 30: [12,
            // 12, 6].
            coins = Math.Max(0, Math.Min(MaxPerStack * MaxStacks, coins));
            List<int> stacks = new List<int>();
            while (coins > 0)
            {
                int chunk = Math.Min(MaxPerStack, coins);
                stacks.Add(chunk);
                coins -= chunk;
            }
            return stacks.ToArray();
        }

        // A spot on a circle of the given radius; the angle is in degrees,
        // 0 along +z, 90 along +x.
        public static void RingSpot(float seatAngle, float radius, out float x, out float z)
        {
            double a = seatAngle * Math.PI / 180.0;
            x = (float)Math.Sin(a) * radius;
            z = (float)Math.Cos(a) * radius;
        }

        // A spot on the ship's curved floor: z runs along the ship, and x
        // follows a circular arc fitted to the half width and half length,
        // on the side the angle points to.
        public static void RideBusSpot(float seatAngle, float shipHalfWidth, float shipHalfLength, out float x, out float z)
        {
            double a = seatAngle * Math.PI / 180.0;
            // z stays within ±1.6 whatever the ship's length.
            z = (float)(1.6 * Math.Cos(a));
            // Radius of the circle through the centre and the hull at half width. With half width
            // 1 and half length 2, r = (1+4)/2 = 2.5.
            double r = (shipHalfWidth * shipHalfWidth + shipHalfLength * shipHalfLength)
                       / (2.0 * shipHalfWidth);
            // Depth of the arc at z, measured from the centreline. Inside the sqrt it is clamped
            // at zero, so a short circle does not give NaN. At z=0 this gives the half width, and
            // it falls off as |z| grows.
            double dip = Math.Sqrt(Math.Max(0.0, r * r - z * z)) - (r - shipHalfWidth);
            // 0.29 pulls the seat in from the hull. An angle of exactly 0 or 180 puts the seat on
            // the negative-x side.
            x = (float)((dip - 0.29) * (Math.Sin(a) > 0.0 ? 1.0 : -1.0));
        }
    }
}
