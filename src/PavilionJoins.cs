using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Jotunn.Utils;

namespace NorvaDor
{
    // Six bays to a pavilion. Where another pavilion has a bay at the same
    // spot, this one's bay is hidden, so joined pavilions share it. The roof
    // parts go where something covers the pavilion from above, the storey
    // deck shows where that cover sits at deck height, and a bay's valance
    // goes where a stair lands over it.
    public partial class PavilionJoins : MonoBehaviour
    {
        internal static readonly List<PavilionJoins> All = new List<PavilionJoins>();
        public const int Bays = 6;
        // Half the pavilion's footprint.
        static float HalfW { get { return 6.06f; } }
        static float HalfD { get { return 3.06f; } }
        public const string BayName = "Bay";
        public const string PlaqueName = "Plaque";
        /// <summary>
        /// Hits from anything but a pavilion count as cover only within this distance above a
        /// probe.
        /// </summary>
        const float Close = 0.5f;
        const float CheckSeconds = 1f;
        // The deck's height above the pavilion's base.
        public static float Storey { get { return 4.24f; } }

        ZNetView nview;
        /// <summary>
        /// Found by name, Bay0 to Bay5 and Plaque0 to Plaque1; missing ones stay null.
        /// </summary>
        readonly GameObject[] bays = new GameObject[Bays];
        readonly GameObject[] plaques = new GameObject[2];
        readonly bool[] joined = new bool[Bays];
        GameObject[] roof = new GameObject[0];
        // The parts taken away where something covers the pavilion.
        public static readonly string[] RoofParts =
        {
            "Canopy", "RidgePole", "RidgeEnd", "ColliderCanopy"
        };
        GameObject deck;
        GameObject[] valance = new GameObject[0];
        int[] valanceBay = new int[0];
        /// <summary>
        /// Starts true to match the roof parts as built, so the first uncovered check changes
        /// nothing.
        /// </summary>
        bool roofed = true;
        readonly bool[] stairAt = new bool[Bays];
        // The child holding the deck's parts.
        public const string DeckName = "StoreyDeck";
        public const float BeamDepth = 0.24f;

        // Local middle of each bay.
        static readonly Vector3[] Middles =
        {
            new Vector3(-3f, 0f, 3f), new Vector3(3f, 0f, 3f),
            new Vector3(-3f, 0f, -3f), new Vector3(3f, 0f, -3f),
            new Vector3(-6f, 0f, 0f), new Vector3(6f, 0f, 0f)
        };

        float nextCheck;

        void Awake()
        {
            nview = GetComponent<ZNetView>();
            foreach (var tr in GetComponentsInChildren<Transform>(true))
            {
                for (int i = 0; i < Bays; i++)
                    if (tr.name == BayName + i) bays[i] = tr.gameObject;
                for (int i = 0; i < plaques.Length; i++)
                    if (tr.name == PlaqueName + i) plaques[i] = tr.gameObject;
            }

            var roof = new List<GameObject>();
            foreach (var tr in GetComponentsInChildren<Transform>(true))
                if (Array.IndexOf(RoofParts, tr.name) >= 0)
                    roof.Add(tr.gameObject);
            this.roof = roof.ToArray();

            foreach (var tr in GetComponentsInChildren<Transform>(true))
                if (tr.name == DeckName) deck = tr.gameObject;

            var valance = new List<GameObject>();
            var valanceBay = new List<int>();
            for (int i = 0; i < Bays; i++)
            {
                if (bays[i] == null) continue;
                foreach (var tr in bays[i].GetComponentsInChildren<Transform>(true))
                    if (tr.name.StartsWith("Valance", StringComparison.Ordinal))
                    {
                        valance.Add(tr.gameObject);
                        valanceBay.Add(i);
                    }
            }
            this.valance = valance.ToArray();
            this.valanceBay = valanceBay.ToArray();

            if (nview == null || nview.GetZDO() == null) return;
            All.Add(this);
            // A random offset spreads the pavilions' checks over different frames.
            nextCheck = Time.time + UnityEngine.Random.value * CheckSeconds;
        }

        void OnDestroy()
        {
            All.Remove(this);
        }

        void Update()
        {
            if (nview == null || !nview.IsValid() || Time.time < nextCheck) return;
            nextCheck = Time.time + CheckSeconds;

            for (int i = 0; i < Bays; i++)
            {
                joined[i] = HasNeighbour(transform.TransformPoint(Middles[i]));
                // SetActive is called only when the bay's state differs from the wanted one.
                if (bays[i] != null && bays[i].activeSelf == joined[i])
                    bays[i].SetActive(!joined[i]);
            }

            // A deck over nothing would hang in the open.
            float deck;
            // Covered when at least 11 of the 21 probes hit something.
            bool covered = Covered(out deck) >= 0.5f;
            if (covered == roofed)
            {
                roofed = !covered;
                foreach (var p in roof)
                    if (p != null) p.SetActive(roofed);
            }

            // The storey deck is only there where the pavilion is covered and
            // most of that cover sits off the deck height.
            bool deckIn = covered && deck >= 0.5f;
            if (this.deck != null && this.deck.activeSelf != deckIn)
                this.deck.SetActive(deckIn);

            // A stair landing over a bay takes that bay's valance away.
            for (int i = 0; i < Bays; i++) stairAt[i] = StairCrosses(i);
            for (int i = 0; i < valance.Length; i++)
            {
                // valanceBay holds each valance's bay index, so valance i follows stairAt for that
                // bay.
                bool wanted = !stairAt[valanceBay[i]];
                if (valance[i] != null && valance[i].activeSelf != wanted)
                    valance[i].SetActive(wanted);
            }

            for (int i = 0; i < plaques.Length; i++)
            {
                // Plaque 0 follows bays 0 and 1, plaque 1 bays 2 and 3; a plaque hides when either
                // of its bays is joined.
                bool wanted = joined[i * 2] || joined[i * 2 + 1];
                if (plaques[i] != null && plaques[i].activeSelf == wanted)
                    plaques[i].SetActive(!wanted);
            }
        }

        // What is over the pavilion, probed upwards from just below the deck
        // height across the whole footprint.
        static int coverMask = -1;
        float Covered(out float deck)
        {
            deck = 0f;
            int over = 0;
            if (coverMask == -1)
                coverMask = LayerMask.GetMask("piece", "piece_nonsolid", "Default");
            int probes = 0;
            var up = transform.up;
            // A miss says nothing about the cover, so it counts neither way.
            for (int xi = 0; xi < 7; xi++)
                for (int zi = 0; zi < 3; zi++)
                {
                    // A 7 by 3 grid at cell centres. xi = 0 gives x = -6.06 * 6/7, about -5.19.
                    // The rays start 3.89 up and reach 10.39.
                    var from = transform.TransformPoint(new Vector3(
                        HalfW * ((xi + 0.5f) / 7f * 2f - 1f),
                        Storey - 0.35f,
                        HalfD * ((zi + 0.5f) / 3f * 2f - 1f)));
                    // Every hit, not the nearest one alone: a part of another
                    // pavilion counts at any distance, anything else only close
                    // above the probe.
                    float over0 = float.MaxValue;
                    bool belongs = false;
                    foreach (var h in Physics.RaycastAll(from, up, 6.5f,
                        coverMask, QueryTriggerInteraction.Ignore))
                    {
                        if (h.collider == null || h.collider.transform.IsChildOf(transform)) continue;
                        bool own = h.collider.GetComponentInParent<PavilionJoins>() != null;
                        if (h.distance > Close && !own) continue;
                        // Keeps the nearest kept hit, and whether it belongs to another pavilion.
                        if (h.distance < over0) { over0 = h.distance; belongs = own; }
                    }
                    if (over0 != float.MaxValue)
                    {
                        probes++;
                        float top = Storey - 0.35f + over0;
                        // Height of the hit above the base. Another pavilion's part between 4.14
                        // and 4.39 is at deck height and doesn't add to over.
                        if (belongs)
                        {
                            // Another pavilion's part that is not at deck height.
                            if (top < Storey - 0.1f || top > Storey + 0.15f) over++;
                        }
                    }
                }
            // Of the probes that hit, the share where another pavilion lies off deck height; 0
            // when none hit.
            if (probes > 0) deck = over / (float)probes;
            // The share of the probes that hit anything.
            return probes / 21f;
        }

        // Whether a world point sits at deck height over another pavilion.
        public static bool OverAnotherStorey(Vector3 world, Transform self)
        {
            foreach (var other in All)
            {
                if (other == null || other.transform == self) continue;
                var p = other.transform.InverseTransformPoint(world);
                // The footprint plus 0.3 on each side, and from 3.54 to 5.44 above the other
                // pavilion's base.
                if (Mathf.Abs(p.x) <= HalfW + 0.3f && Mathf.Abs(p.z) <= HalfD + 0.3f
                    && p.y > Storey - 0.7f && p.y < Storey + 1.2f)
                    return true;
            }
            return false;
        }

        // Whether a stair's landing point lies at deck height over this bay.
        bool StairCrosses(int bay)
        {
            var middle = Middles[bay];
            // Bays 0 to 3 lie along the long sides at z = ±3 and run along x. Bays 4 and 5 are the
            // ends at x = ±6 and run along z.
            bool alongX = bay < 4;
            foreach (var stair in CasinoStair.All)
            {
                if (stair == null) continue;
                var landing = stair.LandingPoint;
                if (!landing.HasValue) continue;
                var L = transform.InverseTransformPoint(landing.Value);
                if (L.y < Storey - 0.6f || L.y > Storey + 0.6f) continue;
                float along = alongX ? L.x - middle.x : L.z - middle.z;
                float across = alongX ? L.z - middle.z : L.x - middle.x;
                // A bay is 6 long, so 3.1 takes its length plus 0.1 each way.
                if (Mathf.Abs(along) <= 3.1f && Mathf.Abs(across) <= 0.6f) return true;
            }
            return false;
        }

        // A bay of a neighbouring pavilion with a lower instance id whose middle lands on this
        // one, so of two joined pavilions one keeps the shared bay.
        bool HasNeighbour(Vector3 bayMiddle)
        {
            foreach (var other in All)
            {
                if (other == null || other == this || other.GetInstanceID() > GetInstanceID()) continue;
                // 400 is 20 squared; pavilions more than 20 apart can't share a bay.
                if ((other.transform.position - transform.position).sqrMagnitude > 400f) continue;
                // A bay matches when its middle is within 0.5 (0.25 squared).
                for (int i = 0; i < Bays; i++)
                    if ((other.transform.TransformPoint(Middles[i]) - bayMiddle).sqrMagnitude < 0.25f)
                        return true;
            }
            return false;
        }
    }
}
