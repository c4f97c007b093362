using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jotunn.Entities;
using UnityEngine;
using UnityEngine.Rendering;

namespace NorvaDor
{
    // The video poker machine: a cabinet under a gold-ridged roof, the paytable framed above
    // the card screen, and the draw lamp on the ledge down front.
    public static class VideoPokerModel
    {
        public const string RootName = "CasinoBarVisual";
        public const string ScreenName = "PokerScreen";
        public const string ColliderName = "PokerMachine";
        public const string PaytableName = "PokerPaytable";

        public const float Width = 0.64f;
        private const float CardW = 0.10f, CardH = 0.145f, CardStep = 0.118f;

        // One map for the paytable, repainted when the payout schedule changes.
        private static Texture2D paytable;
        private static string painted;
        private static Material paytableMaterial;

        // Indexed by PokerHand: the paytable with that hand's row lit.
        private static readonly Material[] litPaytables = new Material[VideoPokerRules.Names.Length];

        private const float NightLevel = 0.6f; // brightness the cards and the paytable settle at by night

        private static float level = 1f;
        private static int dimmedOn = -1; // Time.frameCount of the change already applied (negative: never)

        /// <summary>Eases the cards and the paytable toward the night brightness, once per frame.</summary>
        internal static void DimForNight()
        {
            if (Time.frameCount == dimmedOn)
            {
                return;
            }
            // Frames since the last applied change scale the step, so the fade keeps the same pace
            // if a frame goes unvisited. The first call only records the frame and leaves the
            // level as it is.
            float rate = dimmedOn < 0 ? 0f : Mathf.Min(1f, Time.unscaledDeltaTime * (Time.frameCount - dimmedOn));
            dimmedOn = Time.frameCount;
            float target = EnvMan.instance != null && EnvMan.IsNight() ? NightLevel : 1f;
            // At 0.25 per second the night dim from 1 to 0.6 takes about 1.6 seconds.
            level = Mathf.MoveTowards(level, target, rate * 0.25f);
            Color c = new Color(level, level, level, 1f);
            // The card screen material is shared by every machine, so one call per frame is enough
            // for all of them.
            CardDeck.ScreenMaterial.color = c;
            if (paytableMaterial != null)
            {
                paytableMaterial.color = c;
            }
            // Lit copies need the same tint, or a winning row would stay at full brightness at
            // night.
            foreach (Material lit in litPaytables)
            {
                if (lit != null)
                {
                    lit.color = c;
                }
            }
        }

        /// <summary>Repaints the paytable when the payout schedule has changed, and drops
        /// the lit copies painted from the old one.</summary>
        internal static void RefreshPaytable()
        {
            // Before the settings entry is bound, the built-in schedule is painted.
            string schedule = CasinoPlugin.PokerPayouts == null ? VideoPokerRules.DefaultPayouts : CasinoPlugin.PokerPayouts.Value;
            // Only a changed schedule string repaints. The same text leaves the texture and its
            // mipmaps alone.
            if (paytable != null && schedule == painted)
            {
                return;
            }
            if (paytable == null)
            {
                paytable = NewPaytableTexture();
            }
            painted = schedule;
            // The plain map is refilled in place, so the shared material that holds it needs no
            // rebuild.
            Fill(paytable, PokerPainter.Paint(VideoPokerRules.ParsePayouts(schedule)));
            // The lit copies show the old schedule: drop them, they are repainted on demand.
            for (int i = 0; i < litPaytables.Length; i++)
            {
                if (litPaytables[i] == null)
                {
                    continue;
                }
                // The texture and the material are both created here per lit hand, so both are
                // destroyed together.
                UnityEngine.Object.Destroy(litPaytables[i].mainTexture);
                UnityEngine.Object.Destroy(litPaytables[i]);
                litPaytables[i] = null;
            }
        }

        /// <summary>The paytable material, lit for a winning hand: <c>Nothing</c> is the
        /// plain map, any other hand the map with that row lit.</summary>
        internal static Material PaytableFor(PokerHand hand)
        {
            // This call comes first, so the plain map and the lit copies always follow the current
            // schedule.
            RefreshPaytable();
            if (paytableMaterial == null)
            {
                paytableMaterial = TableModelKit.Unlit(paytable);
            }
            if (hand == PokerHand.Nothing)
            {
                return paytableMaterial;
            }
            // PokerHand values run from 0 to 9, which matches the length of Names and so indexes
            // this array.
            int i = (int)hand;
            if (litPaytables[i] == null)
            {
                Texture2D tex = NewPaytableTexture();
                // The lit copy is painted from the same schedule text as the plain map, so the two
                // stay in step.
                Fill(tex, PokerPainter.Paint(VideoPokerRules.ParsePayouts(painted), hand));
                litPaytables[i] = TableModelKit.Unlit(tex);
                // A new lit copy takes the current dim level instead of flashing at full
                // brightness until the next frame.
                litPaytables[i].color = paytableMaterial.color;
            }
            return litPaytables[i];
        }

        private static Texture2D NewPaytableTexture()
        {
            // The size matches PokerPainter's buffer, because Fill reads exactly Width*Height*4
            // bytes.
            Texture2D tex = new Texture2D(PokerPainter.Width, PokerPainter.Height, TextureFormat.RGBA32, true);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 8;
            return tex;
        }

        private static void Fill(Texture2D tex, byte[] rgba)
        {
            int w = PokerPainter.Width, h = PokerPainter.Height;
            Color32[] pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                // For example, with h = 240 the painter's top row y = 0 is read from buffer row
                // 239 and lands in Unity's bottom pixel row.
                int i = (h - 1 - y) * w * 4; // Y-down buffer onto Unity's bottom-up pixel rows
                for (int x = 0; x < w; x++, i += 4)
                {
                    // The painter's alpha byte is ignored, and every pixel is written opaque.
                    pixels[y * w + x] = new Color32(rgba[i], rgba[i + 1], rgba[i + 2], 255);
                }
            }
            tex.SetPixels32(pixels);
            // Mipmaps are rebuilt here so trilinear and anisotropic sampling stay sharp at an
            // angle.
            tex.Apply(true); // with mipmaps
        }

        // One machine: wood cabinet under a sloped roof, a gold frame holding the paytable
        // above the card screen, a ledge with the button rim and the draw lamp, and a light
        // facing the seat.
        public static void BuildMachine(Transform root, int index, float x, float top,
                                        float front, Material oak, Material oakDark,
                                        Material gold, Material bronze)
        {
            // The cabinet centre sits 0.18 behind the front edge. Face parts are placed relative
            // to front, not z.
            float z = front - 0.18f;
            Material baize = TableModelKit.Make(new Color(0.07f, 0.20f, 0.12f), TableModelKit.LeatherTexture(), 0.05f, 0f);
            Material neon = TableModelKit.Glowing(new Color(1f, 0.85f, 0.45f), new Color(2.2f, 1.4f, 0.50f));

            // Plinth the padded stool stands on, cabinet behind it.
            TableModelKit.Part(root, "PokerPlinth", PrimitiveType.Cube, new Vector3(x, top + 0.02f, z + 0.02f),
                new Vector3(Width + 0.04f, 0.04f, 0.42f), Vector3.zero, oak);
            TableModelKit.Part(root, "PokerCabinet", PrimitiveType.Cube, new Vector3(x, top + 0.33f, z),
                new Vector3(Width, 0.66f, 0.36f), Vector3.zero, oakDark);

            // Roof halves sloping down to either side, a gold ridge along the top.
            for (int side = -1; side <= 1; side += 2)
            {
                TableModelKit.Part(root, "PokerRoof", PrimitiveType.Cube, new Vector3(x + 0.17f * side, top + 0.72f, z),
                    new Vector3(0.40f, 0.04f, 0.44f), new Vector3(0f, 0f, -24f * side), oak);
            }
            TableModelKit.Part(root, "PokerRidge", PrimitiveType.Cube, new Vector3(x, top + 0.66f + 0.145f, z),
                new Vector3(0.05f, 0.05f, 0.48f), Vector3.zero, gold);
            TableModelKit.Part(root, "PokerRidgeEnd", PrimitiveType.Sphere, new Vector3(x, top + 0.66f + 0.15f, front + 0.07f),
                Vector3.one * 0.08f, Quaternion.identity, gold);

            // The paytable and the screen sit 0.07 ahead of the front edge, clear of the frame
            // rails at front + 0.04 with their 0.09 depth.
            float faceZ = front + 0.07f;
            float paytableY = top + 0.5f;
            float screenY = top + 0.2f;

            // Gold frame on the front: three rails and two stiles.
            foreach (float railY in new[] { top + 0.635f, top + 0.345f, top + 0.085f })
            {
                TableModelKit.Part(root, "PokerFrame", PrimitiveType.Cube, new Vector3(x, railY, front + 0.04f),
                    new Vector3(Width, 0.03f, 0.09f), Vector3.zero, gold);
            }
            for (int side = -1; side <= 1; side += 2)
            {
                TableModelKit.Part(root, "PokerFrameSide", PrimitiveType.Cube, new Vector3(x + 0.31f * side, top + 0.36f, front + 0.04f),
                    new Vector3(0.02f, 0.58f, 0.09f), Vector3.zero, gold);
            }

            // The paytable, facing the seat, over the baize behind the cards.
            Material paytableFace = PaytableFor(PokerHand.Nothing);
            // The index suffix gives each machine's paytable and screen a distinct name so they
            // can be found per machine.
            GameObject board = TableModelKit.Part(root, PaytableName + index.ToString(), PrimitiveType.Quad,
                new Vector3(x, paytableY, faceZ), new Vector3(PokerPainter.PanelW, PokerPainter.PanelH, 1f),
                new Vector3(0f, 180f, 0f), paytableFace);
            board.GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
            TableModelKit.Part(root, "PokerBaize", PrimitiveType.Cube, new Vector3(x, screenY, front + 0.005f),
                new Vector3(0.6f, 0.23f, 0.01f), Vector3.zero, baize);

            // The screen: five cards, each with a hidden held bar below and a pointer above.
            GameObject screen = new GameObject(ScreenName + index.ToString());
            screen.layer = TableModelKit.PieceLayer;
            screen.transform.SetParent(root, false);
            screen.transform.localPosition = new Vector3(x, screenY, faceZ);
            Quaternion faceUp = Quaternion.Euler(90f, 0f, 0f) * Quaternion.Euler(0f, 180f, 0f);
            for (int i = 0; i < VideoPokerRules.HandSize; i++)
            {
                // Card 0 is at +2 steps and card 4 at -2, so with the screen turned to face the
                // seat, hold-mask bit i runs left to right.
                float cx = (2 - i) * CardStep;
                MeshFilter card = CardDeck.CreateOnScreen(screen.transform, "Card" + i.ToString());
                card.transform.localPosition = new Vector3(cx, 0f, 0f);
                card.transform.localRotation = faceUp;
                card.transform.localScale = new Vector3(CardW, 1f, CardH);
                // Every card starts blank until a hand is dealt. The -1 is passed through to
                // ShowOnScreen as it stands.
                CardDeck.ShowOnScreen(card, -1);
                GameObject held = TableModelKit.Part(screen.transform, "Held" + i.ToString(), PrimitiveType.Cube,
                    new Vector3(cx, -0.0885f, 0f), new Vector3(0.085f, 0.014f, 0.012f), Vector3.zero, neon);
                GameObject pointer = TableModelKit.Part(screen.transform, "Pointer" + i.ToString(), PrimitiveType.Cube,
                    new Vector3(cx, 0.0905f, 0f), new Vector3(0.03f, 0.018f, 0.012f), new Vector3(0f, 0f, 45f), neon);
                foreach (GameObject marker in new[] { held, pointer })
                {
                    Renderer r = marker.GetComponent<Renderer>();
                    r.shadowCastingMode = ShadowCastingMode.Off;
                    // The held bars and pointers start hidden and are only drawn when shown.
                    r.enabled = false;
                }
            }

            // Ledge with the button rim, and the draw lamp on it (hidden until lit).
            TableModelKit.Part(root, "PokerLedge", PrimitiveType.Cube, new Vector3(x, top + 0.035f, front + 0.08f),
                new Vector3(0.6f, 0.07f, 0.16f), Vector3.zero, oak);
            TableModelKit.Part(root, "PokerButtonRim", PrimitiveType.Cube, new Vector3(x, top + 0.074f, front + 0.12f),
                new Vector3(0.16f, 0.008f, 0.06f), Vector3.zero, bronze);
            // The lamp is parented to the screen, so the root-space height and depth are converted
            // into screen-local offsets.
            GameObject lamp = TableModelKit.Part(screen.transform, "DrawLamp", PrimitiveType.Cube,
                new Vector3(0f, top + 0.093f - screenY, front + 0.12f - faceZ), new Vector3(0.11f, 0.03f, 0.035f), Vector3.zero, neon);
            lamp.GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
            lamp.GetComponent<Renderer>().enabled = false;

            TableModelKit.AddLight(root, "PokerLight", new Vector3(x, top + 0.34f, front + 0.5f),
                new Color(1f, 0.82f, 0.56f), 1.5f, 1.1f);
        }
    }

    /// <summary>Console command that makes the next video poker hand a royal flush.</summary>
    public class PokerCommand : ConsoleCommand
    {
        public override string Name => "casino_poker";
        public override string Help => "royal - the next video poker hand you deal is a royal flush";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            // Only the word "royal" arms the rig. Anything else only prints usage.
            if (args.Length == 0 || args[0].ToLowerInvariant() != "royal")
            {
                Console.instance.Print("Usage: casino_poker royal");
                return;
            }
            // This sets a one-shot flag for the next deal.
            VideoPokerBar.ForceRoyal = true;
            Console.instance.Print("The next video poker hand you deal will be a royal flush.");
        }
    }

    public static class VideoPokerRules
    {
        public const int HandSize = 5;

        /// <summary>Hold mask covering all five cards.</summary>
        public const int HoldAll = 31;
        public static readonly string[] Names = { "Nothing", "Jacks or Better", "Two Pair", "Three of a Kind", "Straight", "Flush", "Full House", "Four of a Kind", "Straight Flush", "Royal Flush" };
        /// <summary>Default payout schedule, Royal Flush first.</summary>
        public const string DefaultPayouts = "250,50,25,9,6,4,3,2,1";
        /// <summary>
        /// Index 0 (Nothing) always pays 0. The schedule string cannot set it.
        /// </summary>
        private static readonly int[] Default = { 0, 1, 2, 3, 4, 6, 9, 25, 50, 250 };

        /// <summary>Card number = rank + 13 * suit, rank 0 being the ace.</summary>
        private static readonly string[] Ranks = { "Ace", "2", "3", "4", "5", "6", "7", "8", "9", "10", "Jack", "Queen", "King" };
        private static readonly string[] Suits = { "Spades", "Hearts", "Diamonds", "Clubs" };

        /// <summary>Nine comma-separated coin amounts, Royal Flush first. Anything
        /// unreadable falls back to the shipped defaults so a typo can't zero the table.</summary>
        public static int[] ParsePayouts(string text)
        {
            // A fresh copy is returned each time, so callers cannot change the shared defaults.
            int[] fallback = (int[])Default.Clone();
            if (string.IsNullOrEmpty(text))
            {
                return fallback;
            }
            string[] parts = text.Split(',');
            if (parts.Length != 9)
            {
                return fallback;
            }
            int[] result = new int[10];
            for (int i = 0; i < 9; i++)
            {
                // A non-number, a negative, or anything above 100000 rejects the whole schedule,
                // not just that one entry.
                if (!int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int amount) || amount < 0 || amount > 100000)
                {
                    return fallback;
                }
                // The text runs from Royal Flush down, so entry i lands at hand 9 - i. For example
                // "250,...,1" gives result[9] = 250 and result[1] = 1.
                result[9 - i] = amount;
            }
            return result;
        }
        /// <summary>Five card numbers to the winning <see cref="PokerHand"/> (Nothing for
        /// anything that doesn't qualify - the lowest paying hand is a pair of jacks).</summary>
        public static PokerHand Evaluate(IList<int> cards)
        {
            int[] count = new int[13];
            bool flush = true;
            for (int i = 0; i < HandSize; i++)
            {
                // rank = card % 13 and suit = card / 13. For example, card 23 is the Jack of
                // Hearts.
                count[cards[i] % 13]++;
                flush &= cards[i] / 13 == cards[0] / 13;
            }
            int pairs = 0, threes = 0, fours = 0, lowest = 13, highest = -1;
            bool hasPriceCard = false; // pair of jacks, queens, kings or aces
            for (int r = 0; r < 13; r++)
            {
                if (count[r] == 0)
                {
                    continue;
                }
                lowest = Math.Min(lowest, r);
                highest = Math.Max(highest, r);
                switch (count[r])
                {
                    // Rank 0 is the ace and 10 to 12 are jack to king, so this marks a pair that
                    // pays.
                    case 2: pairs++; hasPriceCard |= r == 0 || r >= 10; break;
                    case 3: threes++; break;
                    case 4: fours++; break;
                }
            }
            bool plain = pairs == 0 && threes == 0 && fours == 0;
            // The ace-high straight wraps, because the ace is rank 0. With a flush it is the
            // royal.
            bool wheel = plain && count[0] == 1 && count[9] == 1 && count[10] == 1 && count[11] == 1 && count[12] == 1;
            // Five distinct ranks spanning 4 make a straight. For example, ranks 4 to 8 give 8 - 4
            // == 4.
            bool straight = plain && (highest - lowest == 4 || wheel);
            // Royal is tested before the plain straight flush so it takes the higher payout.
            if (flush && wheel)
            {
                return PokerHand.RoyalFlush;
            }
            if (flush && straight)
            {
                return PokerHand.StraightFlush;
            }
            if (fours == 1)
            {
                return PokerHand.FourOfAKind;
            }
            if (threes == 1 && pairs == 1)
            {
                return PokerHand.FullHouse;
            }
            if (flush)
            {
                return PokerHand.Flush;
            }
            if (straight)
            {
                return PokerHand.Straight;
            }
            if (threes == 1)
            {
                return PokerHand.ThreeOfAKind;
            }
            if (pairs == 2)
            {
                return PokerHand.TwoPair;
            }
            if (pairs == 1 && hasPriceCard)
            {
                return PokerHand.JacksOrBetter;
            }
            return PokerHand.Nothing;
        }

        /// <summary>Bit mask of the cards that make the hand: all five for straights,
        /// flushes, full houses and straight flushes. Zero for a losing hand.</summary>
        public static int WinningCards(IList<int> cards)
        {
            PokerHand hand = Evaluate(cards);
            if (hand == PokerHand.Nothing)
            {
                return 0;
            }
            // Straights and better use all five cards, except four of a kind, whose kicker is left
            // out.
            if (hand >= PokerHand.Straight && hand != PokerHand.FourOfAKind)
            {
                return HoldAll;
            }
            int[] count = new int[13];
            for (int i = 0; i < HandSize; i++)
            {
                count[cards[i] % 13]++;
            }
            // A two-pair hand has two ranks with a count of 2, so both pairs get marked.
            int needed = hand == PokerHand.FourOfAKind ? 4 : hand == PokerHand.ThreeOfAKind ? 3 : 2;
            int mask = 0;
            for (int i = 0; i < HandSize; i++)
            {
                int r = cards[i] % 13;
                // For jacks or better, a low pair elsewhere cannot exist, but only paying ranks
                // are marked.
                if (count[r] == needed && (hand != PokerHand.JacksOrBetter || r == 0 || r >= 10))
                {
                    mask |= 1 << i;
                }
            }
            return mask;
        }

        public static int[] Deal(System.Random rng)
        {
            int[] cards = new int[HandSize];
            int dealt = 0;
            while (dealt < HandSize)
            {
                int card = rng.Next(52);
                // Only the slots already dealt are searched, because the zeros in unfilled slots
                // would wrongly match card 0.
                if (Array.IndexOf(cards, card, 0, dealt) >= 0)
                {
                    continue;
                }
                cards[dealt++] = card;
            }
            return cards;
        }

        public static int[] Draw(IList<int> dealt, int holdMask, System.Random rng)
        {
            // Every dealt card, held or not, is kept out of the draw, so a discarded card cannot
            // come back.
            HashSet<int> kept = new HashSet<int>(dealt);
            int[] result = dealt.ToArray();
            for (int i = 0; i < HandSize; i++)
            {
                if ((holdMask & (1 << i)) != 0)
                {
                    continue;
                }
                int card;
                do
                {
                    card = rng.Next(52);
                } while (!kept.Add(card));
                result[i] = card;
            }
            return result;
        }

        /// <summary>Suggested hold mask: a made straight or better in full, else any
        /// matched ranks, else four to a flush, else the high cards (jack and up, aces).</summary>
        public static int SuggestHolds(IList<int> cards)
        {
            // A hand that is already a straight or better is held whole.
            if (Evaluate(cards) >= PokerHand.Straight && Evaluate(cards) != PokerHand.FourOfAKind)
            {
                return HoldAll;
            }
            int[] rankCount = new int[13], suitCount = new int[4];
            for (int i = 0; i < HandSize; i++)
            {
                rankCount[cards[i] % 13]++;
                suitCount[cards[i] / 13]++;
            }
            int mask = 0;
            for (int i = 0; i < HandSize; i++)
            {
                // Any pair or better is held, whether or not it pays on its own.
                if (rankCount[cards[i] % 13] >= 2)
                {
                    mask |= 1 << i;
                }
            }
            if (mask != 0)
            {
                return mask;
            }
            for (int i = 0; i < HandSize; i++)
            {
                // Four cards to a flush, so at most one suit can reach a count of 4.
                if (suitCount[cards[i] / 13] == 4)
                {
                    mask |= 1 << i;
                }
            }
            if (mask != 0)
            {
                return mask;
            }
            for (int i = 0; i < HandSize; i++)
            {
                if (cards[i] % 13 == 0 || cards[i] % 13 >= 10)
                {
                    mask |= 1 << i;
                }
            }
            // This can be 0, which means discard all five.
            return mask;
        }

        /// <summary>Five comma-separated card numbers.</summary>
        public static string Encode(IList<int> cards)
        {
            return string.Join(",", cards.Select(c => c.ToString(CultureInfo.InvariantCulture)).ToArray());
        }

        public static int[] Decode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            string[] parts = text.Split(',');
            if (parts.Length != HandSize)
            {
                return null;
            }
            int[] cards = new int[HandSize];
            for (int i = 0; i < HandSize; i++)
            {
                // Each entry must be a card number from 0 to 51.
                if (!int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out cards[i]) || cards[i] < 0 || cards[i] > 51)
                {
                    return null;
                }
            }
            // Duplicate cards reject the whole string.
            return cards.Distinct().Count() == HandSize ? cards : null;
        }

        public static string CardName(int card)
        {
            return Ranks[card % 13] + " of " + Suits[card / 13];
        }

        /// <summary>A comma-separated list of positive coin amounts. Nothing readable
        /// gives the single default bet of 10.</summary>
        public static int[] ParseBets(string text)
        {
            List<int> bets = new List<int>();
            // A null string acts as empty. Zero, negative and unreadable entries are skipped.
            foreach (string part in (text ?? "").Split(','))
            {
                if (int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int bet) && bet > 0)
                {
                    bets.Add(bet);
                }
            }
            return bets.Count > 0 ? bets.ToArray() : new[] { 10 };
        }
    }

    /// <summary>
    /// Paints the video poker paytable: a planked panel with a rim line top and bottom,
    /// a rule down the middle, and nine hand/payout rows in two columns.
    /// </summary>
    public static class PokerPainter
    {
        public const float PanelW = 0.60f, PanelH = 0.24f; // metres

        public const int PixelsPerMetre = 1000;
        /// <summary>
        /// The width is 0.60 m at 1000 pixels per metre, and the height is 0.24 m at the same rate.
        /// </summary>
        public const int Width = 600;
        public const int Height = 240;
        private static readonly byte[] Gold = { 240, 192, 84 }; // payouts, Royal Flush and the lit band
        private static readonly byte[] Ink = { 26, 22, 34 };    // lettering on the lit band
        private static readonly byte[] Pale = { 234, 224, 198 }; // hand names
        private static readonly byte[] Dim = { 150, 112, 60 };   // the rim and the middle rule

        /// <summary>
        /// (0.60 - 0.022 - 0.03 - 0.022) / 2 = 0.263 m per column.
        /// </summary>
        public static float ColumnWidth { get { return (PanelW - Margin - 0.03f - Margin) * 0.5f; } }

        public const float RowH = 0.02f;

        private const float Stroke = 0.0034f;
        /// <summary>Pitch between hand rows, and where the first one sits.</summary>
        private const float RowStep = 0.041f;
        private const float FirstRow = 0.038f;

        public const float Margin = 0.022f;
        public const float ColumnGap = 0.03f;

        /// <summary>
        /// Paints the panel for a schedule: the left column holds Royal Flush down to Flush,
        /// the right one Straight down to Jacks or Better, each hand with its payout
        /// right-aligned beside it. The <paramref name="lit"/> hand's row is highlighted.
        /// </summary>
        public static byte[] Paint(int[] payouts, PokerHand lit = PokerHand.Nothing)
        {
            StrokeSurface s = new StrokeSurface(Width, Height, PixelsPerMetre);
            s.Planks(26f, 22f, 34f, 0);
            s.Line(0.012f, 0.012f, PanelW - 0.012f, 0.012f, 0.003f, Dim);
            s.Line(0.012f, PanelH - 0.012f, PanelW - 0.012f, PanelH - 0.012f, 0.003f, Dim);
            // The rule between the two columns.
            s.Line(PanelW * 0.5f, ColumnGap, PanelW * 0.5f, PanelH - ColumnGap, 0.002f, Dim);

            for (int i = 0; i < 9; i++)
            {
                // i = 0 is Royal Flush and i = 8 is Jacks or Better, matching the schedule order.
                PokerHand hand = (PokerHand)(9 - i);
                int col = i < 5 ? 0 : 1;
                int row = i < 5 ? i : i - 5;
                float left = Margin + col * (ColumnWidth + ColumnGap);
                // The right column sits half a row lower, so its four rows are centred against the
                // left column's five.
                float y = FirstRow + row * RowStep + (col == 1 ? RowStep * 0.5f : 0f);
                // Royal Flush's name is gilt.
                byte[] handInk = i == 0 ? Gold : Pale;
                byte[] payoutInk = Gold;
                // The lit hand's row: a gold band with dark lettering on it.
                if (hand == lit && lit != PokerHand.Nothing)
                {
                    float x0 = left - 0.007f;
                    float x1 = left + ColumnWidth + 0.007f;
                    // The band spans about 0.038 m, just under one RowStep, so neighbouring rows
                    // stay clear of it.
                    float band = 0.01886f;
                    s.Polygon(new[] { x0, y - band, x1, y - band, x1, y + band, x0, y + band }, Gold);
                    handInk = payoutInk = Ink;
                }
                s.Text(VideoPokerRules.Names[(int)hand].ToUpperInvariant(), left, y, RowH, Stroke, handInk, -1);
                // The payout is aligned to the column's right edge, while the name is aligned to
                // its left.
                s.Text(payouts[(int)hand].ToString(CultureInfo.InvariantCulture), left + ColumnWidth, y, RowH, Stroke, payoutInk, 1);
            }
            return s.Pixels;
        }
    }
}
