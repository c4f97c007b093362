/*
 * Renders and animates playing cards on casino tables, builds the seats around them, and shows a
 * clickable bet window. TableCards polls a synced string from the table's ZDO each frame while the
 * local player is in range, asks a subclass to turn it into card spots, and then deals, flips,
 * moves and removes card objects keyed by spot key. TableSeats measures a vanilla chair or throne
 * prefab on each build call and copies its sitting pose onto generated seat objects. BetPanel
 * keeps at most one window open through a static field, forwards clicks to an IHost, and polls the
 * host to refresh labels and chip counts; a Harmony postfix on Chair hover text reads
 * BetPanel.IsOpen.
 */
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace NorvaDor
{
    // Shared card rendering for card tables. One script per game: it reads the
    // table's synced card string, decodes it through CardTables, and deals, flips
    // and clears the cards on the felt.

    public abstract class TableCards : MonoBehaviour
    {
        /// <summary>
        /// Beyond this distance from the local player the table skips both state reads and
        /// animation; the check compares squared lengths, so 40 becomes 1600.
        /// </summary>
        private const float ActiveRange = 40f;
        /// <summary>
        /// Seconds between successive newly created cards within one Apply call.
        /// </summary>
        private const float DealGap = 0.13f;
        private const float FlipSeconds = 0.35f;
        /// <summary>
        /// Height added per spot layer so stacked cards do not overlap; see Apply for the worked
        /// height.
        /// </summary>
        private const float LayerHeight = 0.004f;
        /// <summary>
        /// Per-spot animation record. Pos is the smoothed local position and Target is where it is
        /// heading; Leaving marks a card sliding back to the deck, which Animate destroys on
        /// arrival.
        /// </summary>
        private sealed class Card
        {
            public MeshFilter Filter;
            public int Shown;            // below zero is face down
            public Vector3 Pos;
            public Vector3 Target;
            public float Yaw;
            public float Wait;           // counts down before it may move (dealing)
            public bool Leaving;
            public float Flip = 1f;      // 0-1 while turning a card over
        }

        /// <summary>
        /// Live cards keyed by the spot key from Spots, so a spot that keeps its key across states
        /// keeps its object and animates instead of being recreated.
        /// </summary>
        private readonly Dictionary<string, Card> cards = new Dictionary<string, Card>();
        /// <summary>
        /// Reusable key list shared by Apply and Animate; each clears it before use, and Update
        /// always runs Apply to completion before Animate.
        /// </summary>
        private readonly List<string> scratch = new List<string>();
        private ZNetView nview;
        private string lastState;
        private bool started;

        /// <summary>
        /// ZDO string key holding the table's card state.
        /// </summary>
        protected abstract string StateKey { get; }
        /// <summary>
        /// Local height of the felt surface; cards rest just above it.
        /// </summary>
        protected abstract float FeltY { get; }
        /// <summary>
        /// Local position new cards start from and leaving cards return to.
        /// </summary>
        protected abstract Vector3 DealFrom { get; }
        /// <summary>
        /// Decodes the state string into the cards to show; it may throw on bad input, which Apply
        /// catches.
        /// </summary>
        protected abstract List<CardSpot> Spots(string state);

        /// <summary>
        /// The view is looked up on a parent, so the card component may sit on a child of the
        /// networked table.
        /// </summary>
        private void Awake() { nview = GetComponentInParent<ZNetView>(); }

        private void Update()
        {
            if (nview == null || !nview.IsValid()) return;
            ZDO zdo = nview.GetZDO();
            if (zdo == null) return;
            // With no local player the range check is skipped and the table keeps updating.
            Player near = Player.m_localPlayer;
            if (near != null && (near.transform.position - transform.position).sqrMagnitude > ActiveRange * ActiveRange)
                return;

            string state = zdo.GetString(StateKey, "");
            // The first pass always applies, even for an empty string, and does so instantly so
            // cards loaded with the world appear in place rather than being dealt; later passes
            // run only when the synced string changes.
            if (!started || state != lastState)
            {
                Apply(state, !started);
                started = true;
                lastState = state;
            }
            Animate();
        }

        private void Apply(string state, bool instantly)
        {
            List<CardSpot> wanted;
            try { wanted = Spots(state); }
            catch (System.Exception e)
            {
                // Never let a bad state string spam the log every frame.
                CasinoPlugin.Log.LogWarning("Could not read the cards on " + name + ": " + e.Message);
                // Update still records this string as lastState, so the same bad string is not
                // retried until it changes.
                return;
            }

            // scratch starts as every current key; each wanted spot removes its own, leaving only
            // the cards no longer on the table.
            scratch.Clear();
            scratch.AddRange(cards.Keys);
            int dealt = 0;
            foreach (CardSpot spot in wanted)
            {
                scratch.Remove(spot.Key);
                // Example: with FeltY 0.8, layer 0 rests at 0.804 and layer 2 at 0.812.
                Vector3 home = new Vector3(spot.X, FeltY + LayerHeight * (spot.Layer + 1), spot.Z);
                Card card;
                // A card already sliding away is replaced by a fresh one dealt from the deck
                // rather than reused.
                if (!cards.TryGetValue(spot.Key, out card) || card.Leaving)
                {
                    // card is non-null here only when it was leaving; a missing key leaves it
                    // null.
                    if (card != null) Destroy(card.Filter.gameObject);
                    card = new Card { Filter = CardDeck.Create(transform, "Card_" + spot.Key), Shown = spot.Card };
                    card.Filter.transform.localScale = new Vector3(spot.W, 1f, spot.H);
                    CardDeck.Show(card.Filter, spot.Card);
                    // Only newly created cards count toward the deal stagger: the first waits 0 s,
                    // the second 0.13 s, the third 0.26 s.
                    card.Pos = instantly ? home : DealFrom;
                    card.Wait = instantly ? 0f : dealt++ * DealGap;
                    cards[spot.Key] = card;
                }
                else if (card.Shown != spot.Card)
                {
                    // Only a face-down to face-up change during play restarts the flip animation;
                    // turning a card face down, or any change on an instant pass, leaves Flip as
                    // it was, so the tilt changes at once in Animate.
                    card.Flip = (card.Shown < 0 && spot.Card >= 0 && !instantly) ? 0f : card.Flip;
                    card.Shown = spot.Card;
                    CardDeck.Show(card.Filter, spot.Card);
                }
                // Existing cards glide to their new spot and rotation; scale is reapplied in case
                // the spot size changed.
                card.Target = home;
                card.Yaw = spot.Yaw;
                card.Filter.transform.localScale = new Vector3(spot.W, 1f, spot.H);
            }

            // Gone from the table: vanish on load, slide back to the deck when playing.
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
                    // Wait is cleared so the card starts moving immediately, even if it was still
                    // waiting to be dealt; Animate removes it once it is within 0.03 of DealFrom.
                    card.Leaving = true;
                    card.Wait = 0f;
                    card.Target = DealFrom;
                }
            }
        }

        private void Animate()
        {
            float t = Time.deltaTime;
            // Keys of cards that finished leaving are collected here and removed after the loop,
            // since the dictionary cannot change while it is being enumerated.
            scratch.Clear();
            foreach (KeyValuePair<string, Card> pair in cards)
            {
                Card card = pair.Value;
                Transform tr = card.Filter.transform;
                // A card waiting to be dealt is hidden and does not move, so staggered cards
                // appear one after another from DealFrom.
                if (card.Wait > 0f) { card.Wait -= t; tr.gameObject.SetActive(false); continue; }
                if (!tr.gameObject.activeSelf) tr.gameObject.SetActive(true);

                // Exponential smoothing that does not depend on frame rate: at 60 fps t is about
                // 0.0167, so each frame covers about 17% of the remaining distance.
                card.Pos = Vector3.Lerp(card.Pos, card.Target, 1f - Mathf.Exp(-t * 11f));
                float gap = Vector3.Distance(card.Pos, card.Target);
                if (card.Leaving && gap < 0.03f) { scratch.Add(pair.Key); continue; }

                // Cards lift while travelling and settle as they arrive: a gap of 0.1 lifts by
                // 0.03, and the lift is capped at 0.05.
                float arc = Mathf.Min(0.05f, gap * 0.3f);
                // A tilt of 180 about local z shows the card's back; settled face-up cards use 0.
                float tilt = card.Shown < 0 ? 180f : 0f;
                if (card.Flip < 1f)
                {
                    card.Flip = Mathf.Min(1f, card.Flip + t / FlipSeconds);
                    // Smoothstep easing: at Flip 0.5 eased is 0.5, giving a tilt of 90 degrees and
                    // the full 0.06 hop.
                    float eased = card.Flip * card.Flip * (3f - 2f * card.Flip);
                    tilt = Mathf.Lerp(180f, 0f, eased);
                    arc += 0.06f * Mathf.Sin(eased * Mathf.PI); // little hop part way round
                }
                tr.localPosition = card.Pos + Vector3.up * arc;
                // The face tilt is applied in the card's own frame first and the yaw about the
                // table's up axis after it, so the flip turns the card about its own z axis
                // whatever its yaw.
                tr.localRotation = Quaternion.Euler(0f, card.Yaw, 0f) * Quaternion.Euler(0f, 0f, tilt);
            }
            foreach (string key in scratch)
            {
                Destroy(cards[key].Filter.gameObject);
                cards.Remove(key);
            }
        }
    }

    public class BlackjackCards : TableCards
    {
        protected override string StateKey { get { return "bj_cards"; } }
        protected override float FeltY { get { return 0.8f; } }
        protected override Vector3 DealFrom { get { return BlackjackTableModel.DeckPosition; } }
        protected override List<CardSpot> Spots(string state)
        {
            // The layout depends on BlackjackTable.Seats as well as the state string.
            return CardTables.BlackjackSpots(state, BlackjackTable.Seats);
        }
    }

    public class RideTheBusCards : TableCards
    {
        protected override string StateKey { get { return "rtb_cards"; } }
        protected override float FeltY { get { return 0.8f; } }
        /// <summary>
        /// Cards come from a fixed point at z -1.32, 0.05 above the 0.8 felt.
        /// </summary>
        protected override Vector3 DealFrom { get { return new Vector3(0f, 0.85f, -1.32f); } }
        protected override List<CardSpot> Spots(string state)
        {
            return CardTables.RideBusSpots(state);
        }
    }

    // ----------------------------------------------------
    // Seats. TableSeats builds chairs around a table, each sitting the way the
    // vanilla Chair does.
    // ----------------------------------------------------

    [HarmonyLib.HarmonyPatch(typeof(Chair), "GetHoverText")]
    internal static class SeatWinningsPatch
    {
        /// <summary>
        /// Runs after the vanilla Chair hover text is built and only alters chairs under a
        /// CasinoTableBase: it appends the winnings line, or blanks the text while a bet window is
        /// open.
        /// </summary>
        private static void Postfix(Chair __instance, ref string __result)
        {
            if (__instance == null || __instance.GetComponentInParent<CasinoTableBase>() == null) return;
            if (BetPanel.IsOpen) { __result = ""; return; } // no hover text while the bet window is open
            __result = __result + CasinoTableBase.WinningsHoverLine();
        }
    }

    /// <summary>
    /// Builds sitting points on a table prefab under a child root named Seats, copying pose values
    /// from a vanilla chair.
    /// </summary>
    public static class TableSeats
    {
        public const string RootName = "Seats";

        // What sitting on a vanilla chair does to the player. SitDrop is how far
        // the attach point lies below the seat top.
        private sealed class Sitting
        {
            /// <summary>
            /// AttachPos and AttachRot are in the vanilla prefab's root space; only the x/z offset
            /// and rotation are reused, the height coming from SitDrop.
            /// </summary>
            public Vector3 AttachPos;
            public Vector3 Detach;
            public Quaternion AttachRot;
            public string Animation;
            public string Name;
            public float UseDistance;
            public float SitDrop;
        }

        /// <summary>
        /// Reads sitting values from piece_throne01 when throne is set, falling back to
        /// piece_chair02 if that prefab is missing, and to the defaults below if neither is found.
        /// Each call looks up the prefab and scans its colliders again.
        /// </summary>
        private static Sitting Measure(bool throne)
        {
            Vector3 attachPos = Vector3.zero;
            Quaternion attachRot = Quaternion.identity;
            // Fallbacks, used only if the vanilla chair is missing.
            Vector3 detach = new Vector3(0f, 0.5f, 0f);
            string anim = "attach_chair";
            string label = "$piece_chair";
            float use = 2f;
            float sitDrop = 0.4f;
            // Reported in the log line to show whether SitDrop came from geometry.
            string how = "assumed";

            string prefabName = throne ? "piece_throne01" : "piece_chair02";
            GameObject prefab = PrefabManager.Instance.GetPrefab(prefabName);
            if (prefab == null && throne)
            {
                prefabName = "piece_chair02";
                prefab = PrefabManager.Instance.GetPrefab(prefabName);
            }
            Chair vanilla = prefab != null ? prefab.GetComponentInChildren<Chair>(true) : null;
            if (vanilla != null)
            {
                if (vanilla.m_attachPoint != null)
                {
                    // The attach point is converted into the prefab's root space, so the values
                    // hold whatever the prefab's own transform is.
                    attachPos = prefab.transform.InverseTransformPoint(vanilla.m_attachPoint.position);
                    attachRot = Quaternion.Inverse(prefab.transform.rotation) * vanilla.m_attachPoint.rotation;

                    // The player drops onto the seat top, so measure the sit height from
                    // the chair's own geometry (the lowest seat top above the attach
                    // point).
                    float top = float.MaxValue;
                    foreach (BoxCollider bc in prefab.GetComponentsInChildren<BoxCollider>(true))
                    {
                        // Top face centre of this box, in prefab space.
                        Vector3 topCentre = prefab.transform.InverseTransformPoint(
                            bc.transform.TransformPoint(bc.center + Vector3.up * bc.size.y * 0.5f));
                        Vector3 s = bc.transform.lossyScale;
                        // Boxes under 0.2 wide or deep at world scale are skipped.
                        if (Mathf.Abs(bc.size.x * s.x) < 0.2f || Mathf.Abs(bc.size.z * s.z) < 0.2f) continue; // not a seat
                        // Only tops 0.15 to 0.7 above the attach point count, and the lowest wins.
                        // Example: attach y 0.1 and a seat top at 0.52 give a sit drop of 0.42.
                        if (topCentre.y > attachPos.y + 0.15f && topCentre.y < attachPos.y + 0.7f && topCentre.y < top)
                            top = topCentre.y;
                    }
                    if (top < float.MaxValue) { sitDrop = top - attachPos.y; how = "measured"; }
                    CasinoPlugin.Log.LogInfo("Casino seats: " + prefabName + " pose " + vanilla.m_attachAnimation
                        + ", attach height " + attachPos.y.ToString("0.000") + ", sit drop " + sitDrop.ToString("0.000") + " (" + how + ").");
                }
                // Detach offset, animation, name and use distance are copied even when the chair
                // has no attach point; in that case the pose stays at zero and identity and
                // SitDrop stays 0.4.
                detach = vanilla.m_detachOffset;
                if (!string.IsNullOrEmpty(vanilla.m_attachAnimation)) anim = vanilla.m_attachAnimation;
                if (!string.IsNullOrEmpty(vanilla.m_name)) label = vanilla.m_name;
                if (vanilla.m_useDistance > 0f) use = vanilla.m_useDistance;
            }
            else
            {
                CasinoPlugin.Log.LogWarning("Vanilla chair not found; casino seats will use default sitting values.");
            }
            return new Sitting
            {
                AttachPos = attachPos,
                AttachRot = attachRot,
                Detach = detach,
                Animation = anim,
                Name = label,
                UseDistance = use,
                SitDrop = sitDrop
            };
        }

        // Rows a plain seat right on the rim of a round table, each with the vanilla
        // chair's own sitting pose.
        public static void BuildPlain(GameObject prefab, float[] angles, float radius, float seatHeight, float width, float depth, string name)
        {
            // Angles are degrees around the table, with 0 pointing along +z and 90 along +x; each
            // seat gets a box collider from the floor to seatHeight and an attach point SitDrop
            // below its top, so seatHeight 0.5 with SitDrop 0.4 attaches the player at 0.1.
            Sitting sit = Measure(false);
            Transform root = TableModelKit.Root(prefab, RootName);
            for (int i = 0; i < angles.Length; i++)
            {
                float a = angles[i] * Mathf.Deg2Rad;
                Vector3 dir = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));
                GameObject seat = new GameObject("Seat" + i);
                seat.layer = TableModelKit.PieceLayer;
                seat.transform.SetParent(root, false);
                seat.transform.localPosition = dir * radius;
                seat.transform.localRotation = Quaternion.LookRotation(-dir); // faces the centre
                BoxCollider bc = seat.AddComponent<BoxCollider>();
                bc.center = new Vector3(0f, seatHeight / 2f, 0f);
                bc.size = new Vector3(width, seatHeight, depth);
                GameObject attach = new GameObject("AttachPoint");
                attach.layer = TableModelKit.PieceLayer;
                attach.transform.SetParent(seat.transform, false);
                // The vanilla x/z offset is kept; the height comes from this seat rather than from
                // the vanilla chair.
                attach.transform.localPosition = new Vector3(sit.AttachPos.x, seatHeight - sit.SitDrop, sit.AttachPos.z);
                attach.transform.localRotation = sit.AttachRot;
                Chair chair = seat.AddComponent<Chair>();
                chair.m_name = name;
                chair.m_useDistance = sit.UseDistance;
                chair.m_attachPoint = attach.transform;
                chair.m_detachOffset = sit.Detach;
                chair.m_attachAnimation = sit.Animation;
                chair.m_inShip = false;
            }
        }

        // A stool or throne per seat, back turned to the table (the player sits at
        // +z, so the back goes on the -z side), pose and sit height from the
        // vanilla chair or throne.
        public static void Build(GameObject prefab, float[] angles, float radius, Color cushionColour, bool throne,
            float[] radii = null, Vector3[] places = null, float seatHeight = 0f, float[] yaws = null)
        {
            // Sitting values are copied into locals used for every seat in the loop.
            Sitting sit = Measure(throne);
            Vector3 attachPos = sit.AttachPos;
            Quaternion attachRot = sit.AttachRot;
            Vector3 detach = sit.Detach;
            string anim = sit.Animation;
            string label = sit.Name;
            float use = sit.UseDistance;
            float sitDrop = sit.SitDrop;

            Texture2D wood = TableModelKit.WoodTexture();
            Material woodM = TableModelKit.Make(new Color(0.62f, 0.45f, 0.3f), wood, 0.15f);
            Material dark = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), wood, 0.12f);
            Material gold = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);
            Material cushion = TableModelKit.Make(cushionColour, TableModelKit.LeatherTexture(), 0.3f);

            float w = throne ? 0.95f : 0.64f;
            float d = throne ? 0.8f : 0.6f;
            // A positive seatHeight overrides the default bench height for both styles.
            float h = seatHeight > 0f ? seatHeight : (throne ? 0.5f : 0.48f);
            float backH = throne ? 1.75f : 0.4f;
            float post = throne ? 0.12f : 0.07f;
            float legBar = throne ? 0.12f : 0.08f; // leg and stretcher section around the seat bench

            Transform root = TableModelKit.Root(prefab, RootName);
            // Explicit places take priority: angles is then not read and may be null, radii is
            // ignored, and every seat uses dir +z, so without yaws it faces -z.
            int count = places != null ? places.Length : angles.Length;
            for (int i = 0; i < count; i++)
            {
                float a = places != null ? 0f : angles[i] * Mathf.Deg2Rad;
                Vector3 dir = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));
                GameObject seat = new GameObject("Seat" + i);
                seat.layer = TableModelKit.PieceLayer;
                Transform t = seat.transform;
                t.SetParent(root, false);
                // radii gives a per-seat distance where it has an entry; seats past its end fall
                // back to radius.
                t.localPosition = places != null ? places[i] : dir * (radii != null && i < radii.Length ? radii[i] : radius);
                t.localRotation = yaws != null && i < yaws.Length
                    ? Quaternion.Euler(0f, yaws[i], 0f) // the player sits at +z, back at -z
                    : Quaternion.LookRotation(-dir);    // faces the centre

                // Bench parts (boards, legs, stretchers) are placed by local x/z
                // below, so they sit the same whether the seat faces the centre or not.
                float hx = w / 2f - legBar / 2f - 0.02f;
                // Legs sit inset from the bench corners. For a stool hx is 0.32 - 0.04 - 0.02 =
                // 0.26 and hz is 0.24.
                float hz = d / 2f - legBar / 2f - 0.02f;
                // Legs run from the floor up to just under the board, which spans h-0.1 to h-0.04.
                float benchH = h - 0.09f;
                foreach (float sx in new[] { -hx, hx })
                    foreach (float sz in new[] { -hz, hz })
                        TableModelKit.Part(t, "Leg", PrimitiveType.Cube,
                            new Vector3(sx, benchH / 2f, sz), new Vector3(legBar, benchH, legBar), Vector3.zero, dark);
                TableModelKit.Part(t, "Stretcher", PrimitiveType.Cube, new Vector3(0f, h * 0.35f, 0f), new Vector3(hx * 2f, 0.04f, 0.04f), Vector3.zero, dark);

                TableModelKit.Part(t, "Board", PrimitiveType.Cube, new Vector3(0f, h - 0.07f, 0f), new Vector3(w, 0.06f, d), Vector3.zero, woodM);
                // The cushion top is 0.005 above h and is shifted 0.02 towards +z, the side the
                // player sits on.
                TableModelKit.Part(t, "Cushion", PrimitiveType.Cube, new Vector3(0f, h - 0.02f, 0.02f), new Vector3(w - 0.1f, 0.05f, d - 0.12f), Vector3.zero, cushion);

                // Backrest at the -z end, the posts rising clear above the back
                // rail, rounded finials atop them.
                float back = -(d / 2f - post / 2f);
                // For a stool, back is -0.265 and topY is 0.88.
                float topY = h + backH;
                float px = w / 2f - post / 2f;
                foreach (float sx in new[] { -px, px })
                {
                    // Each post spans from h-0.04 up to topY.
                    TableModelKit.Part(t, "BackPost", PrimitiveType.Cube,
                        new Vector3(sx, (h - 0.04f + topY) / 2f, back), new Vector3(post, topY - h + 0.04f, post), Vector3.zero, dark);
                    TableModelKit.Part(t, "Finial", PrimitiveType.Sphere, new Vector3(sx, topY + post * 0.3f, back),
                        Vector3.one * post * 1.5f, Quaternion.identity, gold);
                }
                // Panel and top rail filling the gap above the cushion, so the
                // back reads as one piece rather than floating posts.
                float panelLow = throne ? h - 0.02f : h + 0.12f;
                float panelHigh = topY - 0.06f;
                float panelMid = (panelLow + panelHigh) / 2f;
                TableModelKit.Part(t, "BackPanel", PrimitiveType.Cube,
                    new Vector3(0f, panelMid, back), new Vector3(w - post, panelHigh - panelLow, post * 0.5f), Vector3.zero, woodM);
                TableModelKit.Part(t, "TopRail", PrimitiveType.Cube, new Vector3(0f, topY - 0.04f, back),
                    new Vector3(w + 0.03f, 0.07f, post + 0.01f), Vector3.zero, dark);

                // Viking shields, one each side of the back, with gold bosses.
                float shieldY = throne ? h + backH * 0.68f : panelMid;
                float dia = throne ? 0.42f : 0.2f;
                // One shield on each face of the panel, just outside its half thickness of
                // post*0.25 so the disc does not sit inside it; the 90 degree x turn points the
                // flat cylinder along z.
                foreach (float fz in new[] { back - post * 0.25f - 0.004f, back + post * 0.25f + 0.004f })
                {
                    TableModelKit.Part(t, "Shield", PrimitiveType.Cylinder,
                        new Vector3(0f, shieldY, fz), new Vector3(dia, 0.004f, dia), Quaternion.Euler(90f, 0f, 0f), cushion);
                    TableModelKit.Part(t, "ShieldBoss", PrimitiveType.Sphere,
                        new Vector3(0f, shieldY, fz), Vector3.one * dia * 0.26f, Quaternion.identity, gold);
                }

                if (throne)
                {
                    foreach (float sx in new[] { -px, px }) // arms and ball knobs
                    {
                        TableModelKit.Part(t, "Arm", PrimitiveType.Cube,
                            new Vector3(sx, h + 0.24f, 0.02f), new Vector3(post, 0.07f, d - 0.04f), Vector3.zero, dark);
                        // Arm posts stand at the +z end of each arm.
                        TableModelKit.Part(t, "ArmPost", PrimitiveType.Cube, new Vector3(sx, h + 0.1f, d / 2f - post / 2f - 0.02f),
                            new Vector3(post * 0.8f, 0.24f, post * 0.8f), Vector3.zero, dark);
                        TableModelKit.Part(t, "ArmKnob", PrimitiveType.Sphere, new Vector3(sx, h + 0.29f, d / 2f - post / 2f - 0.02f),
                            Vector3.one * post * 1.1f, Quaternion.identity, gold);
                    }
                    // A crest on the back, and a gold band across the back
                    TableModelKit.Part(t, "Crest", PrimitiveType.Cube, new Vector3(0f, topY + 0.06f, back),
                        new Vector3(w * 0.55f, 0.14f, post * 0.7f), Vector3.zero, woodM);
                    TableModelKit.Part(t, "CrestTrim", PrimitiveType.Cube, new Vector3(0f, topY + 0.14f, back),
                        new Vector3(w * 0.6f, 0.025f, post * 0.8f), Vector3.zero, gold);
                    TableModelKit.Part(t, "BackBand", PrimitiveType.Cube, new Vector3(0f, h + backH * 0.4f, back),
                        new Vector3(w - post, 0.03f, post * 0.5f + 0.01f), Vector3.zero, gold);
                }

                // Two colliders per seat: a solid block from the floor to h, and a slab for the
                // backrest from h to h+backH.
                BoxCollider seatBc = seat.AddComponent<BoxCollider>();
                seatBc.center = new Vector3(0f, h / 2f, 0f);
                seatBc.size = new Vector3(w, h, d);
                BoxCollider backBc = seat.AddComponent<BoxCollider>();
                backBc.center = new Vector3(0f, h + backH / 2f, back);
                backBc.size = new Vector3(w, backH, post);

                GameObject attach = new GameObject("AttachPoint");
                attach.layer = TableModelKit.PieceLayer;
                attach.transform.SetParent(t, false);
                // As in BuildPlain, the attach height is the seat height minus the measured sit
                // drop.
                attach.transform.localPosition = new Vector3(attachPos.x, h - sitDrop, attachPos.z);
                attach.transform.localRotation = attachRot;
                Chair chair = seat.AddComponent<Chair>();
                chair.m_name = label;
                chair.m_useDistance = use;
                chair.m_attachPoint = attach.transform;
                chair.m_detachOffset = detach;
                chair.m_attachAnimation = anim;
                chair.m_inShip = false;
            }
        }
    }

    // One bet window for the tables: a grid of bet cells to click.

    public class BetPanel : MonoBehaviour
    {
        /// <summary>
        /// Grid cell for one bet button; X, Y, W and H are in grid units, and Id is what the host
        /// receives.
        /// </summary>
        public sealed class Cell
        {
            public int Id;
            public string Label;
            public float X, Y; // units from the top-left of the grid
            public float W = 1f, H = 1f;
            public Color Tint = Color.white;
        }

        /// <summary>
        /// Game side of a bet window. Add is called on left click, Status, Chips and Available are
        /// polled on each refresh, and StillOpen is checked every frame.
        /// </summary>
        public interface IHost
        {
            string Title { get; }
            string Status();
            int Chips(int id);
            void Add(int id);
            bool Available(int id);
            bool CanTakeBack { get; }
            void ClearMine();
            bool StillOpen(); // false once the window should close
        }

        // Hosts whose cells take their label at run time rather than a fixed name.
        public interface ILabels
        {
            string LabelFor(int id, string label);
        }

        // Hosts whose players can also take chips back off a cell by
        // right-clicking it.
        public interface IPickUp
        {
            void Remove(int id);
        }

        /// <summary>
        /// Adds right-button click handling, which Button's onClick does not report.
        /// </summary>
        private sealed class RightClick : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
        {
            public System.Action Clicked;
            public void OnPointerClick(UnityEngine.EventSystems.PointerEventData e)
            {
                if (e.button == UnityEngine.EventSystems.PointerEventData.InputButton.Right && Clicked != null)
                    Clicked();
            }
        }

        /// <summary>
        /// Example: a 6 by 3 grid gives a width of 6*52 + 44 = 356 px and a height of
        /// 46+52+132+56+44 = 330 px, plus 22 if the hint line is shown.
        /// </summary>
        private const float Unit = 52f;    // px per grid unit
        private const float RowUnit = 44f; // px per row
        private const float Margin = 22f;
        private const float TitleH = 46f;
        private const float StatusH = 52f;
        private const float FooterH = 56f;
        private const float HintH = 22f;

        /// <summary>
        /// Only one window exists at a time; Open closes the previous one first and IsOpen reads
        /// this field.
        /// </summary>
        private static BetPanel open;

        private IHost host;
        private readonly List<Cell> cells = new List<Cell>();
        private readonly List<GameObject> buttons = new List<GameObject>();
        private Text status;
        private float nextRefresh;
        /// <summary>
        /// Set by a close key so the close happens on the following Update.
        /// </summary>
        private bool closeNextFrame;

        public static bool IsOpen { get { return open != null; } }

        // gridW x gridH is the size of the whole layout in grid units.
        public static void Open(IHost host, IList<Cell> layout, float gridW, float gridH)
        {
            Close();
            if (GUIManager.Instance == null || GUIManager.CustomGUIFront == null)
                return; // no HUD on a headless server

            // A host that also implements IPickUp gets right-click removal and an extra hint row.
            IPickUp pickUp = host as IPickUp;
            float width = gridW * Unit + Margin * 2f;
            float height = TitleH + StatusH + gridH * RowUnit + FooterH + Margin * 2f + (pickUp != null ? HintH : 0f);
            GameObject go = GUIManager.Instance.CreateWoodpanel(
                GUIManager.CustomGUIFront.transform,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, -40f),
                width, height, false);
            go.name = "CasinoBetPanel";
            BetPanel panel = go.AddComponent<BetPanel>();
            panel.host = host;
            open = panel;

            panel.Label(host.Title, new Vector2(0f, -(Margin + TitleH / 2f)), width - Margin * 2f, TitleH, 30, GUIManager.Instance.ValheimOrange);
            // The status label is kept so Refresh can rewrite it.
            panel.status = panel.Label("", new Vector2(0f, -(Margin + TitleH + StatusH / 2f)), width - Margin * 2f, StatusH, 18, new Color(0.92f, 0.88f, 0.78f));
            if (panel.status != null)
            {
                panel.status.horizontalOverflow = HorizontalWrapMode.Wrap;     // wrap long statuses
                panel.status.verticalOverflow = VerticalWrapMode.Truncate;     // and keep clear of the button rows beneath
                panel.status.resizeTextForBestFit = true;                      // shrink gently rather than overflow
                panel.status.resizeTextMinSize = 11;
                panel.status.resizeTextMaxSize = 18;
            }

            // Grid rows start below the title and status bands, 120 px from the top.
            float top = Margin + TitleH + StatusH;
            foreach (Cell cell in layout)
            {
                // Buttons anchor to the panel's top-left with y going down. Example: a cell at X
                // 1, Y 0, W 2, H 1 is centred at (126, -142) and sized 100 by 40.
                Vector2 pos = new Vector2(Margin + (cell.X + cell.W / 2f) * Unit, -(top + (cell.Y + cell.H / 2f) * RowUnit));
                GameObject button = GUIManager.Instance.CreateButton(cell.Label, go.transform,
                    new Vector2(0f, 1f), new Vector2(0f, 1f), pos, cell.W * Unit - 4f, cell.H * RowUnit - 4f);
                Image image = button.GetComponent<Image>();
                if (image != null) image.color = cell.Tint;
                // Copied so each listener keeps its own cell id.
                int id = cell.Id;
                button.GetComponent<Button>().onClick.AddListener(() => panel.host.Add(id));
                if (pickUp != null)
                {
                    RightClick click = button.AddComponent<RightClick>();
                    click.Clicked = () => pickUp.Remove(id);
                }
                // cells and buttons are filled in step, so index i refers to the same cell in both
                // during Refresh.
                panel.cells.Add(cell);
                panel.buttons.Add(button);
            }

            // Centre of the footer row, measured down from the top edge; the hint sits just above
            // it.
            float footerY = -(height - Margin - FooterH / 2f);
            if (pickUp != null)
                panel.Label("Left-click a bet to add a chip, right-click to pick one up",
                    new Vector2(0f, footerY + FooterH / 2f + HintH / 2f - 4f), width - Margin * 2f, HintH, 15, new Color(0.8f, 0.74f, 0.62f));
            // With a take-back button the two footer buttons sit 110 px either side of centre;
            // otherwise Close is centred.
            if (host.CanTakeBack)
                GUIManager.Instance.CreateButton("Take my bets back", go.transform,
                        new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(-110f, footerY), 200f, 40f)
                    .GetComponent<Button>().onClick.AddListener(() => panel.host.ClearMine());
            GUIManager.Instance.CreateButton("Close", go.transform,
                    new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(host.CanTakeBack ? 110f : 0f, footerY), 200f, 40f)
                .GetComponent<Button>().onClick.AddListener(Close);

            // Input stays blocked until Close or OnDestroy releases it.
            GUIManager.BlockInput(true);
            // Fills labels and counts at once rather than leaving the buttons at their fixed
            // labels.
            panel.Refresh();
        }

        public static void Close()
        {
            // Does nothing when no window is open, so Open can call it unconditionally.
            if (open == null) return;
            GameObject go = open.gameObject;
            // open is cleared before Destroy, so OnDestroy finds it no longer points at this panel
            // and does not release input a second time.
            open = null;
            GUIManager.BlockInput(false);
            Destroy(go);
        }

        private Text Label(string text, Vector2 pos, float width, float height, int size, Color colour)
        {
            // Text is anchored to the top centre, so pos.y is the negative distance from the top
            // edge.
            GameObject go = GUIManager.Instance.CreateText(text, transform,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), pos,
                GUIManager.Instance.AveriaSerifBold, size, colour, true, Color.black, width, height, false);
            Text label = go.GetComponent<Text>();
            if (label != null) label.alignment = TextAnchor.MiddleCenter;
            return label;
        }

        private void Update()
        {
            // Closes as soon as the host goes away or stops taking bets, or the game menu is
            // shown.
            if (host == null || !host.StillOpen() || Menu.IsVisible() || closeNextFrame)
            {
                Close();
                return;
            }
            if (ZInput.GetKeyDown(KeyCode.Escape, false) || ZInput.GetButtonDown("JoyMenu") || ZInput.GetButtonDown("JoyButtonB"))
            {
                closeNextFrame = true; // one frame so the key does not also reach the menu
                return;
            }
            // Refresh runs at most every 0.15 s.
            if (Time.time < nextRefresh) return;
            nextRefresh = Time.time + 0.15f;
            Refresh();
        }

        private void Refresh()
        {
            if (status != null) status.text = host.Status();
            ILabels labels = host as ILabels;
            for (int i = 0; i < cells.Count; i++)
            {
                int chips = host.Chips(cells[i].Id);
                // A host implementing ILabels can replace a cell's fixed label on each refresh.
                string base_ = labels != null ? labels.LabelFor(cells[i].Id, cells[i].Label) : cells[i].Label;
                // Example: label Red with 3 chips shows as Red followed by a gold x3.
                SetText(buttons[i], chips > 0 ? base_ + "  <color=#FFD54A>x" + chips + "</color>" : base_);
                Button button = buttons[i].GetComponent<Button>();
                // Cells the host marks unavailable stay visible but cannot be clicked.
                if (button != null) button.interactable = host.Available(cells[i].Id);
            }
        }

        private static void SetText(GameObject button, string text)
        {
            // Prefers a TextMeshPro label and falls back to legacy Text; rich text is turned on so
            // the chip count colour tag renders.
            TMPro.TMP_Text tmp = button.GetComponentInChildren<TMPro.TMP_Text>(true);
            if (tmp != null) { tmp.richText = true; tmp.text = text; return; }
            Text legacy = button.GetComponentInChildren<Text>(true);
            if (legacy != null) { legacy.supportRichText = true; legacy.text = text; }
        }

        private void OnDestroy()
        {
            // Releases input when the panel is destroyed other than through Close.
            if (open == this) { open = null; GUIManager.BlockInput(false); }
        }
    }
}
