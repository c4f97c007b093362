using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Watches video poker ZDOs and runs the screens: five cards that turn one by one as each
    /// is dealt or drawn, a HELD flag on the kept ones, a pointer over the card the player is
    /// choosing, and the machine's own paytable lit on the current rank.
    /// </summary>
    public partial class VideoPokerVisuals : MonoBehaviour
    {
        private ZNetView nview;
        private VideoPokerBar bar;

        private const float ActiveRange = 30f; // no screen work when the player is farther away

        // One card flip: at FlipTime/2 the old face gives way to the new one.
        private const float FlipTime = 0.16f;
        private const float DealStagger = 0.12f; // between dealt cards
        private const float DrawPause = 0.22f;   // beat before the drawn cards fill in
        private const float DrawStagger = 0.13f; // between drawn cards

        private const int HandSize = 5;

        // Five per machine, flattened machine-major; each card can have two flips queued
        // (a redeal can land while the last one is still turning).
        private const int Slots = HandSize * VideoPokerBar.Machines;
        private readonly MeshFilter[] cards = new MeshFilter[Slots];
        private readonly Renderer[] held = new Renderer[Slots]; // HELD flag over each card
        private readonly Renderer[] pointer = new Renderer[Slots]; // marks the card being chosen
        private readonly Renderer[] drawLamp = new Renderer[2]; // light under the Draw button
        private readonly Renderer[] paytable = new Renderer[2]; // the machine's paytable, lit on the current rank

        /// <summary>
        /// Machine-major layout: machine 1, card 2 is slot 1 * 5 + 2 = 7.
        /// </summary>
        private static int At(int machine, int card) => machine * HandSize + card;

        private readonly int[] shown = new int[Slots];
        private readonly Vector3[] size = new Vector3[Slots];
        /// <summary>
        /// Two queued flips per slot: index slot*2 is the current flip, slot*2+1 the next; -1 marks
        /// an empty entry.
        /// </summary>
        private readonly float[] turnAt = new float[2 * Slots];
        private readonly int[] turnTo = new int[2 * Slots];
        private readonly int[] seenSerial = new int[VideoPokerBar.Machines];
        private readonly string[] seenCards = new string[VideoPokerBar.Machines];
        // When the last flip of each deal lands, so the screen waits for the cards
        // before showing holds, pointer and rank.
        private readonly float[] settledAt = new float[VideoPokerBar.Machines];

        // The win flash, per machine; it ends WinShow seconds after the hand lands.
        private readonly float[] winFrom = new float[VideoPokerBar.Machines];
        private readonly int[] winMask = new int[VideoPokerBar.Machines];
        private readonly int[] winHand = new int[VideoPokerBar.Machines];
        private const float WinShow = 4f;

        private void Awake()
        {
            nview = GetComponent<ZNetView>();
            bar = GetComponent<VideoPokerBar>();
            for (int m = 0; m < VideoPokerBar.Machines; m++)
            {
                // int.MinValue marks a machine not yet seen, distinct from any real serial.
                seenSerial[m] = int.MinValue;
                winFrom[m] = -100f; // well past any wash
                var board = transform.Find("CasinoBarVisual/PokerPaytable" + m);
                if (board != null) paytable[m] = board.GetComponent<Renderer>();
                var screen = transform.Find("CasinoBarVisual/PokerScreen" + m);
                if (screen == null) continue;
                for (int c = 0; c < HandSize; c++)
                {
                    var slot = screen.Find("Card" + c);
                    var kept = screen.Find("Held" + c);
                    var point = screen.Find("Pointer" + c);
                    if (slot != null)
                    {
                        cards[At(m, c)] = slot.GetComponent<MeshFilter>();
                        size[At(m, c)] = slot.localScale;
                    }
                    if (kept != null) held[At(m, c)] = kept.GetComponent<Renderer>();
                    if (point != null) pointer[At(m, c)] = point.GetComponent<Renderer>();
                }
                var lamp = screen.Find("DrawLamp");
                if (lamp != null) drawLamp[m] = lamp.GetComponent<Renderer>();
            }
            for (int i = 0; i < Slots; i++) shown[i] = -1; // blank card back until dealt
            for (int i = 0; i < turnAt.Length; i++) turnAt[i] = -1f;
        }

        private void Update()
        {
            if (nview == null || !nview.IsValid() || bar == null) return;
            var player = Player.m_localPlayer;
            // With no local player the screens still update.
            if (player != null && (player.transform.position - transform.position).sqrMagnitude > ActiveRange * ActiveRange) return;
            VideoPokerModel.RefreshPaytable();
            VideoPokerModel.DimForNight();
            var zdo = nview.GetZDO();
            float now = Time.time;
            for (int m = 0; m < VideoPokerBar.Machines; m++)
            {
                int state = zdo.GetInt(VideoPokerBar.Key(m, "state"));
                string text = zdo.GetString(VideoPokerBar.Key(m, "cards"));
                var hand = VideoPokerRules.Decode(text);
                Follow(m, zdo.GetInt(VideoPokerBar.Key(m, "serial")), text, hand, state, now);
                for (int c = 0; c < HandSize; c++) Turn(At(m, c), now);
                bool mine = bar.IsMine(zdo, m);
                int holds = bar.LocalHolds(m);
                int cursorAt = bar.LocalCursor(m);
                bool settled = now >= settledAt[m];
                float washAge = now - winFrom[m];
                bool washing = winMask[m] != 0 && washAge >= 0f && washAge < WinShow;
                // Example: at now = 1.3, (int)(5.2) = 5 is odd, so the lamps are off for that
                // quarter second.
                bool washOn = (int)(now * 4f) % 2 == 0; // flash twice a second, shared by both lamps
                for (int c = 0; c < HandSize; c++)
                {
                    int slot = At(m, c);
                    bool washCard = washing && (winMask[m] & (1 << c)) != 0;
                    // HELD stays dark while the cards move under it.
                    if (held[slot] != null) held[slot].enabled = washCard ? washOn : (mine && settled && (holds & (1 << c)) != 0);
                    if (pointer[slot] != null) pointer[slot].enabled = (mine && settled && cursorAt == c);
                    // Win wash: a pulse on the cards that pay, only once the flip has landed.
                    if (cards[slot] != null && TurnDone(slot))
                    {
                        float pop = washCard ? 1f + 0.07f * Mathf.Abs(Mathf.Sin(washAge * Mathf.PI * 2f)) : 1f;
                        cards[slot].transform.localScale = new Vector3(size[slot].x * pop, size[slot].y, size[slot].z * pop);
                    }
                }
                // Light under the button: strobes during the win wash, blinks while the cursor is on Draw.
                if (drawLamp[m] != null) drawLamp[m].enabled = washing
                    ? (int)(now * 8f) % 2 == 0
                    : (mine && settled && cursorAt >= HandSize && (int)(now * 3f) % 2 == 0);
                // The machine's paytable names the hand: the winning rank during the wash,
                // the current rank while playing, dark otherwise.
                if (paytable[m] != null)
                {
                    PokerHand lit = PokerHand.Nothing;
                    if (washing) lit = washOn ? (PokerHand)winHand[m] : PokerHand.Nothing;
                    else if (state == (int)VidState.Playing && settled && hand != null) lit = VideoPokerRules.Evaluate(hand);
                    var wanted = VideoPokerModel.PaytableFor(lit);
                    if (paytable[m].sharedMaterial != wanted) paytable[m].sharedMaterial = wanted;
                }
            }
        }

        // --- card flips ---

        private void Follow(int machine, int serial, string text, int[] hand, int state, float now)
        {
            if (seenSerial[machine] == int.MinValue) // first sight of this game ever
            {
                seenSerial[machine] = serial;
                seenCards[machine] = text;
                for (int c = 0; c < HandSize; c++)
                    Show(At(machine, c), hand != null ? hand[c] : -1); // mid-game joiners must not see a dealing flip-in
                return;
            }
            // Nothing changed: same deal and same cards.
            if (serial == seenSerial[machine] && text == seenCards[machine]) return;
            // A new serial is a fresh deal; same serial with new cards is a draw.
            bool dealt = serial != seenSerial[machine];
            seenSerial[machine] = serial;
            seenCards[machine] = text;
            winMask[machine] = 0; // a fresh hand ends the wash
            if (hand == null)
            {
                for (int c = 0; c < HandSize; c++) // new game, cards face down
                {
                    int slot = At(machine, c);
                    turnAt[slot * 2] = turnAt[slot * 2 + 1] = -1f; // drop flips still queued from the last hand
                    if (cards[slot] != null) cards[slot].transform.localScale = size[slot];
                    Show(slot, -1);
                }
                return;
            }
            float done = now;
            int flipped = 0;
            for (int c = 0; c < HandSize; c++)
            {
                int slot = At(machine, c);
                if (dealt)
                {
                    // Example: card 3 starts 0.05 + 3 * 0.12 = 0.41 seconds after the change and
                    // lands at 0.57.
                    float start = now + 0.05f + c * DealStagger;
                    Queue(slot, start, hand[c]);
                    done = start + FlipTime;
                }
                else if (Final(slot) != hand[c]) // only drawn cards move between draws
                {
                    // The drawn card first flips to its back at once, then to the new face after
                    // the pause.
                    Queue(slot, now, -1);
                    // Drawn cards stagger by their order among changed cards, not by position.
                    float start = now + DrawPause + flipped++ * DrawStagger;
                    Queue(slot, start, hand[c]);
                    done = start + FlipTime;
                }
            }
            settledAt[machine] = done;
            // A draw while still Playing cannot happen; only a finished hand opens the win wash.
            if (!dealt && state != (int)VidState.Playing) // drawn, not abandoned
            {
                var rank = VideoPokerRules.Evaluate(hand);
                if (rank != PokerHand.Nothing)
                {
                    winHand[machine] = (int)rank;
                    winMask[machine] = VideoPokerRules.WinningCards(hand);
                    winFrom[machine] = done; // the wash opens on the landed hand
                }
            }
        }

        private void Queue(int slot, float start, int card)
        {
            // Picks the first free entry of this slot's two-entry queue.
            int queued = turnAt[slot * 2] < 0f ? 0 : 1;
            // A third flip pushes the pending ones through at once, so the newest card is never
            // dropped.
            if (queued == 1 && turnAt[slot * 2 + 1] >= 0f) // both slots taken: finish the pending flips now
            {
                Show(slot, turnTo[slot * 2 + 1]);
                cards[slot].transform.localScale = size[slot];
                turnAt[slot * 2] = turnAt[slot * 2 + 1] = -1f;
                queued = 0;
            }
            turnAt[slot * 2 + queued] = start;
            turnTo[slot * 2 + queued] = card;
        }

        /// <summary>
        /// The face a slot will show after all queued flips land.
        /// </summary>
        private int Final(int slot) =>
            turnAt[slot * 2 + 1] >= 0f ? turnTo[slot * 2 + 1]
                : turnAt[slot * 2] >= 0f ? turnTo[slot * 2]
                : shown[slot];

        private bool TurnDone(int slot) => turnAt[slot * 2] < 0f;

        private void Turn(int slot, float now)
        {
            var filter = cards[slot];
            if (filter == null || turnAt[slot * 2] < 0f) return;
            // u runs 0 to 1 over one flip; negative means the flip has not started yet.
            float u = (now - turnAt[slot * 2]) / FlipTime;
            if (u < 0f)
            {
                return;
            }
            if (u >= 0.5f)
            {
                // The face swaps once, at the midpoint, when the card is edge-on.
                if (shown[slot] != turnTo[slot * 2])
                {
                    Show(slot, turnTo[slot * 2]);
                    // No sound when turning to the blank back.
                    if (shown[slot] >= 0) CasinoSounds.Play(CasinoSound.Card, filter.transform.position, 0.5f);
                }
            }
            if (u >= 1f)
            {
                filter.transform.localScale = size[slot];
                // Moves the second queued flip forward; it keeps its own start time.
                turnAt[slot * 2] = turnAt[slot * 2 + 1];
                turnTo[slot * 2] = turnTo[slot * 2 + 1];
                turnAt[slot * 2 + 1] = -1f;
                return;
            }
            // Never fully zero width, so the card does not vanish at the midpoint.
            float width = Mathf.Max(0.04f, Mathf.Abs(Mathf.Cos(u * Mathf.PI))); // 1 at the ends, 0 edge-on at the middle
            filter.transform.localScale = new Vector3(size[slot].x * width, size[slot].y, size[slot].z);
        }

        private void Show(int slot, int card)
        {
            shown[slot] = card;
            if (cards[slot] != null) CardDeck.ShowOnScreen(cards[slot], card);
        }
    }
}
