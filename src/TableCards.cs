using System.Collections.Generic;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Draws a table's cards from its ZDO state, dealing, turning and collecting them as the state changes.
    /// </summary>
    public abstract class TableCards : MonoBehaviour
    {
        private sealed class Card
        {
            public MeshFilter Filter;
            public int Shown;
            public Vector3 Pos;
            public Vector3 Target;
            public float Yaw;
            public float Wait;
            public bool Leaving;
            public float Flip = 1f;
        }

        /// <summary>Beyond this distance from the local player the cards are not updated.</summary>
        private const float ActiveRange = 40f;

        /// <summary>
        /// Cards dealt in one change wait 0, 0.13, 0.26 seconds and so on, in the order Spots lists
        /// them.
        /// </summary>
        private const float DealGap = 0.13f;
        private const float FlipSeconds = 0.35f;
        /// <summary>
        /// Each layer lifts a card 0.004 above the felt, layer 0 already at 0.004, so overlapping
        /// cards never share a depth and never flicker.
        /// </summary>
        private const float LayerHeight = 0.004f;

        private readonly Dictionary<string, Card> cards = new Dictionary<string, Card>();
        private readonly List<string> scratch = new List<string>();
        private ZNetView nview;
        private string lastState;
        private bool started;

        protected abstract string StateKey { get; }
        protected abstract float FeltY { get; }
        /// <summary>Where a new card starts out before it slides to its seat: the deck.</summary>
        protected abstract Vector3 DealFrom { get; }
        /// <summary>Every live card on the table, in a stable order; anything not listed leaves.</summary>
        protected abstract List<CardSpot> Spots(string state);

        private void Awake() => nview = GetComponentInParent<ZNetView>();

        private void Update()
        {
            if (nview == null || !nview.IsValid())
            {
                return;
            }

            ZDO zdo = nview.GetZDO();
            if (zdo == null)
            {
                return;
            }

            Player player = Player.m_localPlayer;
            // With no local player, as on a dedicated server, the range check is skipped and the
            // table still updates.
            if (player != null && (player.transform.position - transform.position).sqrMagnitude > ActiveRange * ActiveRange)
            {
                return;
            }

            string state = zdo.GetString(StateKey, "");
            // The first read after waking is shown as it stands, without dealing or flipping, so a
            // table walked up to mid-game does not replay its deal.
            if (!started || state != lastState)
            {
                Apply(state, instantly: !started);
                started = true;
                lastState = state;
            }

            Animate();
        }

        /// <summary>
        /// Reconciles what the ZDO says with what is on the table: new cards appear at the deck and slide to their
        /// seat, a card whose face changed turns over, and one that is gone leaves for the deck and is then
        /// destroyed. Deciphering the string is the subclass's business; reconciling is the same for all tables.
        /// </summary>
        private void Apply(string state, bool instantly)
        {
            List<CardSpot> spots;
            // A state the subclass cannot parse keeps the table as it was and is logged; lastState
            // is still set after this returns, so the same bad string is not retried every frame.
            try
            {
                spots = Spots(state);
            }
            catch (System.Exception ex)
            {
                CasinoPlugin.Log.LogWarning($"Could not read the cards on {name}: {ex.Message}");
                return;
            }

            scratch.Clear();
            // Starts as every known key; each key still present is struck off, and whatever
            // remains has left the table.
            scratch.AddRange(cards.Keys);

            int dealt = 0;
            foreach (CardSpot spot in spots)
            {
                scratch.Remove(spot.Key);
                Vector3 target = new Vector3(spot.X, FeltY + LayerHeight * (spot.Layer + 1), spot.Z);

                Card card;
                if (!cards.TryGetValue(spot.Key, out card) || card.Leaving)
                {
                    // A card new to this piece, or one coming back while it was leaving: a fresh object, dealt from
                    // the deck unless the table has only just been seen.
                    if (card != null)
                    {
                        // A card called back while leaving loses its old object, so no copy is
                        // left flying to the deck.
                        Destroy(card.Filter.gameObject);
                    }
                    card = new Card { Filter = CardDeck.Create(transform, "Card_" + spot.Key), Shown = spot.Card };
                    card.Filter.transform.localScale = new Vector3(spot.W, 1f, spot.H);
                    CardDeck.Show(card.Filter, spot.Card);
                    card.Pos = instantly ? target : DealFrom;
                    card.Wait = instantly ? 0f : dealt++ * DealGap;
                    cards[spot.Key] = card;
                }
                else if (card.Shown != spot.Card)
                {
                    // The flip plays only when a face-down card (negative value) gets a real face;
                    // any other face change swaps the mesh at once.
                    if (card.Shown < 0 && spot.Card >= 0 && !instantly)
                    {
                        card.Flip = 0f; // the dealer turned it over
                    }
                    card.Shown = spot.Card;
                    CardDeck.Show(card.Filter, spot.Card);
                }

                card.Target = target;
                card.Yaw = spot.Yaw;
                card.Filter.transform.localScale = new Vector3(spot.W, 1f, spot.H);
            }

            foreach (string key in scratch)
            {
                Card card = cards[key];
                if (instantly)
                {
                    Destroy(card.Filter.gameObject);
                    cards.Remove(key);
                }
                else
                {
                    card.Leaving = true;
                    // A leaving card goes straight away even if it had not yet been dealt.
                    card.Wait = 0f;
                    card.Target = DealFrom;
                }
            }
        }

        private void Animate()
        {
            float dt = Time.deltaTime;
            scratch.Clear();
            foreach (KeyValuePair<string, Card> pair in cards)
            {
                Card card = pair.Value;
                Transform self = card.Filter.transform;
                if (card.Wait > 0f)
                {
                    card.Wait -= dt;
                    // A card still waiting its turn stays hidden at the deck until its delay runs
                    // out.
                    self.gameObject.SetActive(false);
                    continue;
                }
                if (!self.gameObject.activeSelf)
                {
                    self.gameObject.SetActive(true);
                }

                // Exponential easing at rate 11 covers about 1 - e^-0.18, roughly 17%, of the gap
                // per 60 fps frame, the same at any frame rate.
                card.Pos = Vector3.Lerp(card.Pos, card.Target, 1f - Mathf.Exp(-dt * 11f));
                float remaining = Vector3.Distance(card.Pos, card.Target);
                // Removal waits until the whole loop is done, since the dictionary cannot change
                // while it is being enumerated.
                if (card.Leaving && remaining < 0.03f)
                {
                    scratch.Add(pair.Key);
                    continue;
                }

                // The card rises while travelling, capped at 0.05, and settles flat as it arrives.
                float lift = Mathf.Min(0.05f, remaining * 0.3f);
                float faceYaw = card.Shown < 0 ? 180f : 0f;
                if (card.Flip < 1f)
                {
                    card.Flip = Mathf.Min(1f, card.Flip + dt / FlipSeconds);
                    float t = card.Flip * card.Flip * (3f - 2f * card.Flip); // smoothstep
                    // A flip runs from back-up (180°) to face-up, rising 0.06 at its midpoint over
                    // 0.35 seconds.
                    faceYaw = Mathf.Lerp(180f, 0f, t);
                    lift += 0.06f * Mathf.Sin(t * Mathf.PI);
                }

                self.localPosition = card.Pos + Vector3.up * lift;
                // Turning about the card's own Z for its face comes first, so the table yaw then
                // aims the card without tilting it.
                self.localRotation = Quaternion.Euler(0f, card.Yaw, 0f) * Quaternion.Euler(0f, 0f, faceYaw);
            }

            foreach (string key in scratch)
            {
                Destroy(cards[key].Filter.gameObject);
                cards.Remove(key);
            }
        }
    }

    /// <summary>The blackjack table's cards.</summary>
    public class BlackjackCards : TableCards
    {
        protected override string StateKey => "bj_cards";
        protected override float FeltY => 0.8f;
        protected override Vector3 DealFrom => BlackjackTableModel.DeckPosition;
        protected override List<CardSpot> Spots(string state) => CardTables.BlackjackSpots(state, BlackjackTable.Seats);
    }

    /// <summary>The ride-the-bus table's cards.</summary>
    public class RideTheBusCards : TableCards
    {
        protected override string StateKey => "rtb_cards";
        protected override float FeltY => 0.8f;
        protected override Vector3 DealFrom => new Vector3(0f, 0.85f, -1.32f);
        protected override List<CardSpot> Spots(string state) => CardTables.RideBusSpots(state);
    }
}
