using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Moves the video poker cards and lights the markers the model ships
    /// for it. The held and pointer markers only show for the player at the
    /// machine: the marker is one object for everybody, so showing it
    /// unchecked would put one player's selection on everyone's screen.
    /// </summary>
    public partial class VideoPokerVisuals : MonoBehaviour
    {
        /// <summary>
        /// Updates are skipped beyond 30 m, but still run when there is no local player.
        /// </summary>
        private const float ActiveRange = 30f;

        /// <summary>
        /// A card turns face down and then up, over this long. Half of it is
        /// spent thinning the card out till it is edge on; the swap happens
        /// there, where nobody can tell which face went out. Short, because
        /// the hand is still a speed game and a slow flip would bury it.
        /// </summary>
        const float FlipTime = 0.16f;

        /// <summary>Time between cards arriving, so a new hand reads as dealt rather than appearing at once.</summary>
        const float DealStagger = 0.12f;

        /// <summary>How long the old cards are seen before a draw starts.</summary>
        const float DrawPause = 0.22f;

        /// <summary>Time between the cards that are being replaced turning over.</summary>
        const float DrawStagger = 0.13f;

        /// <summary>How long the winning line is lit and the hand name shows on the face.</summary>
        const float WinShow = 4f;

        const int Cards = 5;
        /// <summary>
        /// Ten slots, indexed by At. Machine 1, card 2 is slot 7.
        /// </summary>
        const int Slots = VideoPokerBar.Machines * Cards;
        readonly MeshFilter[] cards = new MeshFilter[Slots];
        readonly Renderer[] held = new Renderer[Slots];
        readonly Renderer[] pointer = new Renderer[Slots];
        readonly Renderer[] drawLamp = new Renderer[VideoPokerBar.Machines];
        readonly Renderer[] paytable = new Renderer[VideoPokerBar.Machines];
        /// <summary>
        /// -1 is a card showing its back.
        /// </summary>
        readonly int[] shown = new int[Slots];
        readonly Vector3[] size = new Vector3[Slots];

        /// <summary>Card turning state, two flips lined up end to end so a swap is one motion.</summary>
        readonly float[] turnAt = new float[Slots * 2];
        /// <summary>
        /// Slot*2 is the flip in progress and slot*2+1 the one queued behind it. A time of -1 means
        /// none.
        /// </summary>
        readonly int[] turnTo = new int[Slots * 2];

        readonly int[] seenSerial = new int[VideoPokerBar.Machines];
        readonly string[] seenCards = new string[VideoPokerBar.Machines];
        readonly float[] settledAt = new float[VideoPokerBar.Machines];
        readonly float[] winFrom = new float[VideoPokerBar.Machines];
        readonly int[] winMask = new int[VideoPokerBar.Machines];
        readonly int[] winHand = new int[VideoPokerBar.Machines];

        ZNetView nview;
        VideoPokerBar bar;

        static int At(int machine, int card)
        {
            return machine * Cards + card;
        }

        void Awake()
        {
            nview = GetComponent<ZNetView>();
            bar = GetComponent<VideoPokerBar>();
            for (int m = 0; m < VideoPokerBar.Machines; m++)
            {
                // Marks the machine as not yet seen, so the first Follow shows the hand without
                // animating.
                seenSerial[m] = int.MinValue;
                // Far enough back that no win is lit at start.
                winFrom[m] = -100f;

                var paytableMarker = transform.Find("CasinoBarVisual/PokerPaytable" + m);
                if (paytableMarker != null)
                {
                    paytable[m] = paytableMarker.GetComponent<Renderer>();
                }

                var screen = transform.Find("CasinoBarVisual/PokerScreen" + m);
                // A machine without a screen gets no cards or lamp, but its paytable was already
                // looked up.
                if (screen == null) { continue; }
                for (int c = 0; c < Cards; ++c)
                {
                    var marker = screen.Find("Card" + c);
                    var heldMarker = screen.Find("Held" + c);
                    var pointerMarker = screen.Find("Pointer" + c);
                    if (marker != null)
                    {
                        cards[At(m, c)] = marker.GetComponent<MeshFilter>();
                        // The model's own scale, restored after every flip and win pulse.
                        size[At(m, c)] = marker.localScale;
                    }

                    if (heldMarker != null)
                    {
                        held[At(m, c)] = heldMarker.GetComponent<Renderer>();
                    }
                    if (pointerMarker != null)
                    {
                        pointer[At(m, c)] = pointerMarker.GetComponent<Renderer>();
                    }
                }

                var lampObject = screen.Find("DrawLamp");
                if (lampObject != null)
                {
                    drawLamp[m] = lampObject.GetComponent<Renderer>();
                }
            }
            for (int i = 0; i < Slots; i++)
            {
                shown[i] = -1;
            }
            for (int i = 0; i < turnAt.Length; i++)
            {
                turnAt[i] = -1f;
            }
        }

        void Update()
        {
            if (nview == null || !nview.IsValid() || bar == null) { return; }
            Player player = Player.m_localPlayer;
            if (player != null && (player.transform.position - transform.position).sqrMagnitude > ActiveRange * ActiveRange) { return; }

            VideoPokerModel.RefreshPaytable();
            VideoPokerModel.DimForNight();
            var zdo = nview.GetZDO();
            float now = Time.time;

            for (int m = 0; m < VideoPokerBar.Machines; ++m)
            {
                int state = zdo.GetInt(VideoPokerBar.Key(m, "state"), 0);
                string text = zdo.GetString(VideoPokerBar.Key(m, "cards"), "");
                var hand = VideoPokerRules.Decode(text);
                Follow(m, zdo.GetInt(VideoPokerBar.Key(m, "serial"), 0), text, hand, state, now);

                for (int c = 0; c < VideoPokerRules.HandSize; c++)
                {
                    Turn(At(m, c), now);
                }

                bool mine = bar.IsMine(zdo, m);
                int kept = bar.LocalHolds(m);
                int cursor = bar.LocalCursor(m);
                // Held and pointer markers wait until the cards stop turning.
                bool still = now >= settledAt[m];
                float sinceWin = now - winFrom[m];
                bool winning = winMask[m] != 0 && sinceWin >= 0f && sinceWin < WinShow;
                // Toggles every quarter second.
                bool swell = (int)(now * 4f) % 2 == 0;

                for (int c = 0; c < VideoPokerRules.HandSize; c++)
                {
                    int i = At(m, c);
                    bool addition = winning && (winMask[m] & (1 << c)) != 0;

                    if (held[i] != null)
                    {
                        // Winning cards blink for every viewer. Held markers show only for the
                        // player's own hand.
                        held[i].enabled = addition ? swell : mine && still && (kept & (1 << c)) != 0;
                    }
                    if (pointer[i] != null)
                    {
                        pointer[i].enabled = mine && still && cursor == c;
                    }

                    // Win the same way a game show card does: bigger, for a beat.
                    if (cards[i] != null && TurnDone(i))
                    {
                        // Up to 7% wider and deeper, peaking twice a second. Only x and z change,
                        // because flips already animate x.
                        float grow = addition ? 1f + 0.07f * Mathf.Abs(Mathf.Sin(sinceWin * Mathf.PI * 2f)) : 1f;
                        cards[i].transform.localScale = new Vector3(size[i].x * grow, size[i].y, size[i].z * grow);
                    }
                }
                if (drawLamp[m] != null)
                {
                    // Blinks every eighth of a second on a win, otherwise every third of a second
                    // while the cursor is on Draw.
                    drawLamp[m].enabled = winning ? (int)(now * 8f) % 2 == 0
                        : mine && still && cursor >= VideoPokerRules.HandSize && (int)(now * 3f) % 2 == 0;
                }
                if (paytable[m] != null)
                {
                    // Winning flashes the name on the face of the hand's own row
                    // until the hand is put away and the plain paytable comes back.
                    PokerHand name = PokerHand.Nothing;
                    if (winning)
                    {
                        name = swell ? (PokerHand)winHand[m] : PokerHand.Nothing;
                    }
                    else if (state == 1 && still && hand != null)
                    {
                        // While holds are being picked, the paytable names what the hand makes
                        // now.
                        name = VideoPokerRules.Evaluate(hand);
                    }

                    Material wanted = VideoPokerModel.PaytableFor(name);
                    // The material is only assigned when it changes, not every frame.
                    if (paytable[m].sharedMaterial != wanted)
                    {
                        paytable[m].sharedMaterial = wanted;
                    }
                }
            }
        }

        /// <summary>Reshow the cards whenever the replicated hand changes, and animate it turning.</summary>
        void Follow(int machine, int serial, string text, int[] hand, int state, float now)
        {
            if (seenSerial[machine] == int.MinValue)
            {
                // First sight: a game already in progress is shown at once.
                seenSerial[machine] = serial;
                seenCards[machine] = text;
                for (int c = 0; c < VideoPokerRules.HandSize; ++c)
                {
                    Show(At(machine, c), hand != null ? hand[c] : -1);
                }
                return;
            }
            // A draw keeps the serial but changes the cards, so both are compared.
            if (serial == seenSerial[machine] && text == seenCards[machine]) { return; }

            bool newHand = serial != seenSerial[machine];
            seenSerial[machine] = serial;
            seenCards[machine] = text;

            // A winning line only lasts one hand; the next one puts it away.
            winMask[machine] = 0;

            if (hand == null)
            {
                for (int c = 0; c < VideoPokerRules.HandSize; ++c)
                {
                    Show(At(machine, c), -1);
                }
                return;
            }

            // Ends up as the moment the last card finishes turning.
            float latest = now;
            int replaced = 0;
            for (int c = 0; c < VideoPokerRules.HandSize; ++c)
            {
                int i = At(machine, c);

                if (newHand)
                {
                    // Cards arrive one after the other rather than all at once.
                    float go = now + 0.05f + c * DealStagger;
                    // Card 4 starts 0.05 + 4 × 0.12 = 0.53 s in and lands at 0.69 s.
                    Queue(i, go, hand[c]);
                    latest = go + FlipTime;
                    continue;
                }

                // A draw: only the cards that were not held come over, and they
                // are put away face down first so the two hands read as
                // separate rather than the old one morphing.
                if (Final(i) == hand[c]) { continue; }
                Queue(i, now, -1);                                   // put away
                // The second replaced card turns up at 0.22 + 0.13 = 0.35 s.
                float at = now + DrawPause + replaced++ * DrawStagger;
                Queue(i, at, hand[c]);
                latest = at + FlipTime;
            }
            settledAt[machine] = latest;

            // The winning line is read once the hand is on show, not while it
            // is still turning over.
            if (!newHand && state != 1)
            {
                // Reached only for a draw seen outside state 1, so a fresh deal never lights a
                // win. The light starts when the last card lands.
                PokerHand name = VideoPokerRules.Evaluate(hand);
                if (name != PokerHand.Nothing)
                {
                    winHand[machine] = (int)name;
                    winMask[machine] = VideoPokerRules.WinningCards(hand);
                    winFrom[machine] = latest;
                }
            }
        }

        /// <summary>Queue turning a card to a face, both ends included. -1 is back.</summary>
        void Queue(int slot, float start, int card)
        {
            // A second flip onto a card already turning is folded into the
            // same pass, so it lands exactly where the first one ends.
            int second = turnAt[slot * 2] >= 0f ? 1 : 0;
            // Both places are taken, so the queued flip is finished at once rather than lost.
            if (second == 1 && turnAt[slot * 2 + 1] >= 0f)
            {
                // Anything a third queue would overwrite is settled instead.
                Show(slot, turnTo[slot * 2 + 1]);
                if (cards[slot] != null) { cards[slot].transform.localScale = size[slot]; }
                turnAt[slot * 2] = turnAt[slot * 2 + 1] = -1f;
                second = 0;
            }

            turnAt[slot * 2 + second] = start;
            turnTo[slot * 2 + second] = card;
        }

        /// <summary>What a card will be showing once everything queued has turned.</summary>
        int Final(int slot)
        {
            // The queued flip wins over the current one, and both win over what is shown.
            if (turnAt[slot * 2 + 1] >= 0f) { return turnTo[slot * 2 + 1]; }
            if (turnAt[slot * 2] >= 0f) { return turnTo[slot * 2]; }
            return shown[slot];
        }

        bool TurnDone(int slot)
        {
            // Done means no flip in progress. Anything queued moves up when the current flip ends.
            return turnAt[slot * 2] < 0f;
        }

        /// <summary>One card turning: thin towards edge on, swap, fill back out, and a soft click as it lands.</summary>
        void Turn(int slot, float now)
        {
            MeshFilter card = cards[slot];
            if (card == null || turnAt[slot * 2] < 0f) { return; }

            // 0 to 1 across FlipTime. A flip that has not started yet is left alone.
            float raw = (now - turnAt[slot * 2]) / FlipTime;
            if (raw < 0f) { return; }

            // The face swaps at the halfway point, where the card is edge on.
            if (raw >= 0.5f && shown[slot] != turnTo[slot * 2])
            {
                Show(slot, turnTo[slot * 2]);
                // Only turning to a face clicks, not turning to the back.
                if (shown[slot] >= 0)
                {
                    CasinoSounds.Play(CasinoSound.Card, card.transform.position, 0.5f);
                }
            }

            if (raw >= 1f)
            {
                card.transform.localScale = size[slot];
                // Whatever is queued behind it starts now.
                turnAt[slot * 2] = turnAt[slot * 2 + 1];
                turnTo[slot * 2] = turnTo[slot * 2 + 1];
                turnAt[slot * 2 + 1] = -1f;
                return;
            }

            // |cos(πt)| runs 1, 0, 1 over the flip, for example 0.71 at a quarter. The 0.04 floor
            // keeps the scale from reaching zero.
            float width = Mathf.Max(0.04f, Mathf.Abs(Mathf.Cos(raw * Mathf.PI)));
            card.transform.localScale = new Vector3(size[slot].x * width, size[slot].y, size[slot].z);
        }

        void Show(int slot, int card)
        {
            shown[slot] = card;
            if (cards[slot] != null)
            {
                CardDeck.ShowOnScreen(cards[slot], card);
            }
        }
    }
}
