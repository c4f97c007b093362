using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Footing blocks under a table: each footing looks for the ground below it and, when there is
    /// a gap, grows into a solid block down to the ground; otherwise it stays hidden.
    /// </summary>
    public partial class GroundFootings : MonoBehaviour
    {
        /// <summary>The child name the footing blocks share.</summary>
        public const string FootingName = "Footing";
        private const float Lift = 0.30f;      // raycast origin above the foot
        private const float Reach = 8f;        // max drop searched
        private const float Smallest = 0.03f;  // smaller gaps are left alone

        /// <summary>Adds a hidden footing block at the given spot under the root.</summary>
        public static void Add(Transform root, Vector3 at, float width, float depth, Material material)
        {
            var footing = new GameObject(FootingName) { layer = TableModelKit.PieceLayer };
            footing.transform.SetParent(root, false);
            footing.transform.localPosition = at;
            // The block's centre is at -0.5 with height 1, so it hangs from the footing's origin,
            // and scaling the footing in y stretches it straight down.
            GameObject part = TableModelKit.Part(footing.transform, "Block", PrimitiveType.Cube, new Vector3(0f, -0.5f, 0f), new Vector3(width, 1f, depth), Vector3.zero, material);
            part.GetComponent<Renderer>().enabled = false;
        }

        private Transform[] footings = new Transform[0];
        private Renderer[] blocks = new Renderer[0];
        private int mask;
        private int checks;           // the first checks come quickly
        private float nextCheck;

        private void Awake()
        {
            var found = new System.Collections.Generic.List<Transform>();
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                if (t.name == FootingName) found.Add(t);
            footings = found.ToArray();
            blocks = new Renderer[footings.Length];
            for (int i = 0; i < footings.Length; i++) blocks[i] = footings[i].GetComponentInChildren<Renderer>(true);
            mask = LayerMask.GetMask(new[] { "terrain", "piece", "static_solid", "Default" });
        }

        private void Update()
        {
            if (Time.time < nextCheck) return;
            // Checked often at first, then every ten seconds, so a terrain edit is picked up.
            nextCheck = Time.time + (checks < 10 ? 0.5f : 10f);
            checks++;

            for (int i = 0; i < footings.Length; i++)
            {
                if (footings[i] == null || blocks[i] == null) continue;
                float gap = GapBelow(footings[i].position);
                bool grows = gap > Smallest;
                // The block goes 2 cm past the measured gap so it sinks slightly into the ground.
                if (grows) footings[i].localScale = new Vector3(1f, gap + 0.02f, 1f);
                if (blocks[i].enabled != grows) blocks[i].enabled = grows;
            }
        }

        private float GapBelow(Vector3 foot)
        {
            float nearest = float.MaxValue;
            foreach (RaycastHit hit in Physics.RaycastAll(foot + Vector3.up * Lift, Vector3.down, Reach + Lift, mask, QueryTriggerInteraction.Ignore))
            {
                // Hits on the table's own colliders are skipped, so the table cannot count as
                // ground under itself.
                if (hit.collider == null || hit.collider.transform.IsChildOf(transform)) continue;
                if (hit.distance < nearest) nearest = hit.distance;
            }
            // The ray starts Lift above the foot, so Lift is subtracted; ground above the foot
            // counts as no gap, and no hit within Reach also gives no gap.
            return nearest == float.MaxValue ? 0f : Mathf.Max(0f, nearest - Lift);
        }
    }
}
