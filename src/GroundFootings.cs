using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Jotunn.Managers;
using Jotunn.Utils;

namespace NorvaDor
{
    // Footings under a piece: blocks that reach down to the ground where the
    // piece stands above it, and cloth panels that hang down to the ground.
    public partial class GroundFootings : MonoBehaviour
    {
        /// <summary>
        /// Drape roots are also given FootingName, so Awake gathers blocks and drapes alike; a
        /// child named DrapeName is what marks a drape.
        /// </summary>
        public const string FootingName = "Footing";
        public const string DrapeName = "Drape";
        const float Lift = 0.3f;
        // How far a footing reaches to find the ground BELOW it (not to
        // measure its own height — it stands where there's no ground).
        const float Reach = 8f;
        /// <summary>
        /// Gaps of this size or less count as standing on the ground, and nothing is shown.
        /// </summary>
        const float Smallest = 0.03f;
        const float HemRadius = 0.08f;
        // The slit through the front panel's skirt, so it parts around each
        // leg instead of gathering in bulk.
        const float Slit = 0.04f;
        /// <summary>
        /// Across and Down count quads, so a skin has Across + 1 by Down + 1 vertices.
        /// </summary>
        const int Across = 14;
        const int Down = 18;
        const int Samples = 11;
        const int HemSides = 10;

        Transform[] footings = new Transform[0];
        Renderer[] blocks = new Renderer[0];
        bool[] drapes = new bool[0];
        MeshFilter[] cloths = new MeshFilter[0];
        float[] widths = new float[0];
        /// <summary>
        /// The drops each cloth was last built with, Samples per footing, footing i starting at i *
        /// Samples. They start at zero, so the first Shape always rebuilds.
        /// </summary>
        float[] shapedTo = new float[0];
        // A rolled-over velvet band along the bottom of every cloth,
        // gold-corded in the fairy-light colour.
        const int CordSides = 5;
        static Material cordGold;
        static Material rollVelvet;

        public static void Add(Transform root, Vector3 at, float width, float depth, Material material)
        {
            var g = new GameObject(FootingName) { layer = TableModelKit.PieceLayer };
            g.transform.SetParent(root, false);
            // The cube hangs from this point. Centred at -0.5 with height 1, its top sits here and
            // its bottom one unit of the footing's y scale below, so a y scale equal to the gap
            // reaches the ground.
            g.transform.localPosition = at;
            // The block starts hidden; Update shows it and stretches it down
            // to the ground where there is a gap below it.
            TableModelKit.Part(g.transform, "Block", PrimitiveType.Cube,
                new Vector3(0f, -0.5f, 0f), new Vector3(width, 1f, depth),
                Vector3.zero, material).GetComponent<Renderer>().enabled = false;
        }

        // The two pavilion drapes: the velvet's edge itself, the low point
        // following the height the piece's collider was cut to, swagged to
        // the hem above, a band rolled and corded along it at the bottom.
        // alongX says which way the wall runs, so which way the panel stands.
        public static void AddDrape(Transform root, Vector3 at, float width,
            bool alongX, Material material)
        {
            // The drape's root also counts as a footing.
            var drape = new GameObject(FootingName);
            drape.layer = TableModelKit.PieceLayer;
            drape.transform.SetParent(root, false);
            drape.transform.localPosition = at;
            drape.transform.localRotation = alongX ? Quaternion.identity
                : Quaternion.Euler(0f, 90f, 0f);
            // Every sample starts one unit down; Shape replaces these once the ground below has
            // been measured.
            var drops = new float[Samples];
            for (int i = 0; i < Samples; i++) drops[i] = 1f;

            var cloth = TableModelKit.MeshPart(drape.transform, DrapeName,
                DrapeMesh(width - Slit, drops, null), material);
            // Made once and shared by every drape.
            if (cordGold == null)
                cordGold = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.6f, 0.55f);
            if (rollVelvet == null)
                rollVelvet = TableModelKit.Make(new Color(0.72f, 0.12f, 0.15f),
                    TableModelKit.LeatherTexture(), 0.45f, 0f);
            var rend = cloth.GetComponent<Renderer>();
            // The hem roll is the same velvet, darker and unshiny; the cord
            // is the fairy-light gold.
            rend.sharedMaterials = new[] { material, rollVelvet, cordGold };
            // Hidden until Update finds at least 0.25 of gap below.
            rend.enabled = false;
        }

        // Two skins facing opposite ways, stitched across the bottom by a
        // half-tube turn. Vertices are 15 across x 19 down per skin.
        static Mesh DrapeMesh(float width, float[] drops, Mesh mesh)
        {
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            var hemTris = new List<int>();
            var cordTris = new List<int>();
            foreach (int side in new[] { -1, 1 })
            {
                int edge = verts.Count;
                // The bottom row of this skin, which the hem roll and cord follow.
                var low = new Vector3[Across + 1];
                for (int r = 0; r <= Down; r++)
                {
                    // The skirt swings as far out toward the base as it does
                    // up at the hem, instead of laying down flat.
                    float s = DrapeShape.RowT(r);
                    for (int c = 0; c <= Across; c++)
                    {
                        // 14 is Across, so f runs from 0 at one edge to 1 at the other.
                        float f = c / 14f;
                        DrapeShape.Point(width, drops, side, f, s,
                            out float x, out float y, out float z, out float radius);
                        var p = new Vector3(x, y, z);
                        verts.Add(p);
                        // Each strip shows its own half of the fabric, so the
                        // swing doesn't repeat it on one side and cut it off
                        // on the other.
                        uvs.Add(new Vector2(side < 0 ? f * 0.5f : 1f - f * 0.5f, 1f - s));
                        if (r == Down) low[c] = p;
                    }
                }
                // Every skin vertex is copied for the back face. Shared vertices would have
                // RecalculateNormals average the two windings into nothing.
                int pairs = verts.Count - edge;
                for (int k = 0; k < pairs; k++)
                {
                    verts.Add(verts[edge + k]);
                    uvs.Add(uvs[edge + k]);
                }
                for (int r = 0; r < Down; r++)
                    for (int c = 0; c < Across; c++)
                    {
                        // 15 is Across + 1, the vertices in one row, so upper is the same column
                        // one row down the list.
                        int v = edge + r * 15 + c;
                        int right = v + 1, upper = v + Across + 1, ur = upper + 1;
                        tris.AddRange(new[] { v, upper, right, right, upper, ur });
                        // The same quad on the copies with the winding reversed, so the back is
                        // drawn too.
                        tris.AddRange(new[] { pairs + v, pairs + right, pairs + upper,
                            pairs + right, pairs + ur, pairs + upper });
                    }

                // The turn, centred on the sag line.
                int rollTris = verts.Count;
                // HemSides vertices round each bottom point; ring c starts at rollTris + c *
                // HemSides.
                for (int c = 0; c <= Across; c++)
                {
                    var centre = new Vector3(low[c].x, low[c].y, 0f);
                    for (int k = 0; k < HemSides; k++)
                    {
                        float a = k / (float)HemSides * Mathf.PI * 2f;
                        // An oval: with HemRadius 0.08 it is 0.068 high and 0.092 deep.
                        verts.Add(centre + new Vector3(0f,
                            Mathf.Sin(a) * HemRadius * 0.85f,
                            Mathf.Cos(a) * HemRadius * 1.15f));
                        // U runs from 0 to 2 along the roll, so the texture repeats twice.
                        uvs.Add(new Vector2(c / (float)Across * 2f, k / (float)HemSides));
                    }
                }
                for (int c = 0; c < Across; c++)
                    for (int k = 0; k < HemSides; k++)
                    {
                        int a = rollTris + c * HemSides + k;
                        // The modulo joins the last side back to the first, closing the tube.
                        int b = rollTris + c * HemSides + (k + 1) % HemSides;
                        int d = a + HemSides, dn = b + HemSides;
                        hemTris.AddRange(new[] { a, b, d, b, dn, d });
                    }
                // End caps, so the turn doesn't show through an open end.
                foreach (int c in new[] { 0, Across })
                {
                    // A fan from a centre vertex over the ring.
                    int hub = verts.Count;
                    verts.Add(new Vector3(low[c].x, low[c].y, 0f));
                    uvs.Add(Vector2.zero);
                    for (int k = 0; k < HemSides; k++)
                        hemTris.AddRange(new[] { hub,
                            rollTris + c * HemSides + k,
                            rollTris + c * HemSides + (k + 1) % HemSides });
                }

                // The gold cord along each side of the turn.
                foreach (float cordSide in new[] { 1f, -1f })
                {
                    int cordStart = verts.Count;
                    for (int c = 0; c <= Across; c++)
                    {
                        // Placed 50 degrees up the oval on each face, about 0.052 above the sag
                        // line and 0.059 out, as a tube of radius 0.015.
                        var centre = new Vector3(low[c].x,
                            low[c].y + Mathf.Sin(50f * Mathf.Deg2Rad) * HemRadius * 0.85f,
                            cordSide * Mathf.Cos(50f * Mathf.Deg2Rad) * HemRadius * 1.15f);
                        for (int k = 0; k < CordSides; k++)
                        {
                            float a = k / (float)CordSides * Mathf.PI * 2f;
                            verts.Add(centre + new Vector3(0f,
                                Mathf.Sin(a) * 0.015f, Mathf.Cos(a) * 0.015f));
                            // The cord's material has no texture, so its UVs stay at zero.
                            uvs.Add(Vector2.zero);
                        }
                    }
                    for (int c = 0; c < Across; c++)
                        for (int k = 0; k < CordSides; k++)
                        {
                            int a = cordStart + c * CordSides + k;
                            int b = cordStart + c * CordSides + (k + 1) % CordSides;
                            int d = a + CordSides, dn = b + CordSides;
                            cordTris.AddRange(new[] { a, b, d, b, dn, d });
                        }
                }
            }

            if (mesh == null)
            {
                mesh = new Mesh { name = DrapeName };
            }
            else
            {
                // Cleared first so the old triangles never index past the new vertex list.
                mesh.Clear();
            }
            mesh.SetVertices(verts);
            mesh.SetUVs(0, uvs);
            // Three submeshes for the three materials set on the renderer.
            mesh.subMeshCount = 3;
            mesh.SetTriangles(tris, 0);
            mesh.SetTriangles(hemTris, 1);
            mesh.SetTriangles(cordTris, 2);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        void Awake()
        {
            var all = new List<Transform>();
            // Inactive children are included, so hidden footings are found too.
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name == FootingName) all.Add(t);
            footings = all.ToArray();
            blocks = new Renderer[footings.Length];
            drapes = new bool[footings.Length];
            cloths = new MeshFilter[footings.Length];
            widths = new float[footings.Length];
            shapedTo = new float[footings.Length * Samples];
            for (int i = 0; i < footings.Length; i++)
            {
                var drape = footings[i].Find(DrapeName);
                drapes[i] = drape != null;
                if (drapes[i])
                {
                    cloths[i] = drape.GetComponent<MeshFilter>();
                    // For a drape, the cloth's renderer is the one switched on and off.
                    blocks[i] = drape.GetComponent<Renderer>();
                    // The width comes from the mesh already on the cloth, with 1.5 when there is
                    // none.
                    widths[i] = cloths[i] != null && cloths[i].sharedMesh != null
                        ? cloths[i].sharedMesh.bounds.size.x : 1.5f;
                }
                else
                {
                    blocks[i] = footings[i].GetComponentInChildren<Renderer>(true);
                }
            }
            // terrain, piece, static_solid and Default.
            mask = LayerMask.GetMask("terrain", "piece", "static_solid", "Default");
        }
        int mask;
        int checks;
        float nextCheck;

        void Update()
        {
            if (Time.time < nextCheck) return;
            // Done several times at first: ZNetView moves the piece
            // afterwards.
            nextCheck = Time.time + (checks < 10 ? 0.5f : 10f);
            // Ten checks half a second apart cover the first five seconds; after that, one every
            // ten seconds.
            checks++;
            for (int i = 0; i < footings.Length; i++)
            {
                // Skips parts that have been destroyed since Awake.
                if (footings[i] == null || blocks[i] == null) continue;
                float gap = GapBelow(footings[i].position, drapes[i]);
                bool wanted = gap > Smallest;
                if (drapes[i])
                {
                    // A drape over less than 0.25 of gap, or over a casino wall or door, stays
                    // hidden. 0.25 is also the shortest drop Shape builds.
                    if (wanted && (gap < 0.25f || WallBelow(footings[i].position))) wanted = false;
                    if (wanted) Shape(i, gap);
                }
                else if (wanted)
                {
                    // A fitted block: glued down to the platform, not left
                    // hovering — stretched by how far the ground is below it,
                    // so it has no gap and its base is still flush with it.
                    footings[i].localScale = new Vector3(1f, gap + 0.02f, 1f);
                }
                if (blocks[i].enabled != wanted) blocks[i].enabled = wanted;
            }
        }

        // The ground is measured at each sample along the cloth's width, and
        // the velvet is cut to reach it there.
        void Shape(int i, float middleGap)
        {
            float half = widths[i] / 2f;
            var drops = new float[Samples];
            bool moved = false;
            for (int s = 0; s < Samples; s++)
            {
                var along = footings[i].TransformPoint(new Vector3(DrapeShape.SampleAt(s) * half, 0f, 0f));
                float gap = GapBelow(along, drape: true);
                // A sample with no ground below, or ground right at the foot, takes the middle gap
                // instead of collapsing the cloth there.
                if (gap <= Smallest) gap = middleGap;
                // At least 0.25, and 0.01 short of the ground: a gap of 1.2 gives 1.19, and a gap
                // of 0.2 gives 0.25.
                drops[s] = Mathf.Max(0.25f, gap - 0.01f);
                // The mesh is rebuilt only when some sample moves more than 0.02, so repeated
                // checks don't remake it.
                if (Mathf.Abs(drops[s] - shapedTo[i * Samples + s]) > 0.02f) moved = true;
            }
            if (!moved || cloths[i] == null) return;
            for (int s = 0; s < Samples; s++) shapedTo[i * Samples + s] = drops[s];
            // Reuse the one we've already handed over; the shared mesh is
            // never touched.
            var current = cloths[i].sharedMesh != null
                && cloths[i].sharedMesh.name == "DrapeShaped" ? cloths[i].sharedMesh : null;
            var mesh = DrapeMesh(widths[i], drops, current);
            // The name marks this instance's own mesh, so the next Shape refills it instead of
            // making another.
            mesh.name = "DrapeShaped";
            cloths[i].sharedMesh = mesh;
        }

        // How far the ray looks down from its lifted start.
        const float Reach2 = Reach + 0.3f;

        /// <summary>
        /// Casts from Lift above the foot so a surface level with it is still hit. Reach2 of 8.3
        /// finds ground up to 8 below. Returns 0 when nothing is hit, which reads as no gap.
        /// </summary>
        float GapBelow(Vector3 foot, bool drape = false)
        {
            float best = float.MaxValue;
            // Every surface under this foot; the nearest one counts.
            foreach (var h in Physics.RaycastAll(foot + Vector3.up * Lift, Vector3.down,
                Reach2, mask, QueryTriggerInteraction.Ignore))
            {
                // The piece's own colliders never count as ground.
                if (h.collider == null || h.collider.transform.IsChildOf(transform)) continue;
                if (drape)
                {
                    // What is right at the foot, and beams and posts, are not
                    // ground for the cloth to fall onto.
                    if (h.distance < Lift + 0.02f) continue;
                    var own = h.collider.name;
                    if (own == "ColliderBeam" || own == "ColliderPost") continue;
                }
                if (h.distance < best) best = h.distance;
            }
            // A nearest hit at 1.5 gives a gap of 1.2; a hit closer than Lift clamps to 0.
            return best == float.MaxValue ? 0f : Mathf.Max(0f, best - Lift);
        }

        // A casino wall or door standing right below the footing.
        bool WallBelow(Vector3 foot)
        {
            // A sphere of radius 0.35, centred 1.5 below the foot.
            foreach (var hit in Physics.OverlapSphere(foot + Vector3.down * 1.5f, 0.35f,
                mask, QueryTriggerInteraction.Ignore))
            {
                if (hit == null || hit.transform.IsChildOf(transform)) continue;
                var nv = hit.GetComponentInParent<ZNetView>();
                // The networked root's name is used, so a hit on any child collider counts. The
                // prefix match takes in every name that begins with it.
                var name = nv != null ? nv.gameObject.name : "";
                if (name.StartsWith("piece_casino_door", StringComparison.Ordinal)
                    || name.StartsWith("piece_casino_wall", StringComparison.Ordinal))
                    return true;
            }
            return false;
        }
    }

}
