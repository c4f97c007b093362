using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Coin-flip table. A walnut pedestal stands on six feet. On top sits a felt disc
    /// with a walnut apron edged in gilt, and a fur rail runs round the rim. Six painted
    /// shields hang from brass bosses around the edge. A gallows post at the rim carries
    /// a lantern over the centre, and the coin rests on a dais in the middle.
    ///
    /// Geometry only; see CoinFlipVisuals for the motion.
    /// </summary>
    public static partial class CoinFlipTableModel
    {
        public const string RootName = "CoinFlipVisual";

        // Felt surface height.
        internal const float TopY = 0.8f;

        // Height of the coin above its pivot when it is at rest.
        public const float CoinRestY = 0.007f;

        public static void Build(GameObject prefab)
        {
            // Clears whatever the prefab already carried before the table geometry is added, so a
            // rebuild does not stack two models.
            TableModelKit.Strip(prefab);
            // Every part below hangs off this root; CoinFlipVisuals finds CoinPivot and CoinLight
            // by name directly under it, so those names and this parenting must stay in step.
            Transform t = TableModelKit.Root(prefab, RootName);

            // ---- materials ---------------------------------------------------
            Texture2D woodTex = TableModelKit.WoodTexture();
            Material walnut   = TableModelKit.Make(new Color(0.62f, 0.45f, 0.30f), woodTex, 0.15f);
            Material walnutDk = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), woodTex, 0.12f);
            Material gilt     = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);
            Material warpaint = TableModelKit.Make(new Color(0.62f, 0.12f, 0.10f), woodTex, 0.2f);
            Material bluepaint= TableModelKit.Make(new Color(0.14f, 0.28f, 0.50f), woodTex, 0.2f);
            Material fur      = TableModelKit.Make(new Color(0.90f, 0.88f, 0.82f), TableModelKit.FurTexture(), 0.08f);
            Material voidMat  = TableModelKit.Make(new Color(0.05f, 0.07f, 0.16f), null, 0.1f);
            Material felt     = TableModelKit.Make(Color.white, TableModelKit.Png(TableArt.CoinFlipFelt()), 0.05f);

            // ---- the felt disc and its aprons --------------------------------
            float r = 1.1f;   // felt radius, the play surface
            // 120 segments on a 1.1 radius gives edges of about 5.8 cm, short enough that the rim
            // reads as round.
            System.Collections.Generic.List<Vector2> disc = TableModelKit.CircleOutline(r, 120);
            TableModelKit.MeshPart(t, "Felt",
                TableModelKit.Cap(disc, TopY, true, new Vector2(-r, -r), new Vector2(r, r)), felt);

            // Apron: a shallow cylinder skirt hanging under the rim, so the table reads
            // as thick rather than a poster on a shelf.
            System.Collections.Generic.List<Vector2> apron = TableModelKit.Offset(disc, 0.10f);
            // The band spans 0.66 to 0.78, just under the felt at 0.8, so the skirt meets the felt
            // without poking through it.
            TableModelKit.MeshPart(t, "Apron",
                TableModelKit.Band(apron, 0.66f, 0.78f, 1.5f), walnutDk);
            // Underside cap so nothing is ever hollow from below.
            TableModelKit.MeshPart(t, "Underside",
                TableModelKit.Cap(apron, 0.66f, false, new Vector2(-r - 1f, -r - 1f), new Vector2(r + 1f, r + 1f)), walnutDk);

            // Gilt rings at both apron edges.
            System.Collections.Generic.List<Vector2> outside = TableModelKit.Offset(disc, 0.102f);
            // The trim rings sit at 0.775 and 0.665, each just inside one end of the apron band,
            // so they cover the seams at its top and bottom edges.
            TableModelKit.MeshPart(t, "ApronTrimTop", TableModelKit.Tube(outside, 0.775f, 0.010f, 6, 1f), gilt);
            TableModelKit.MeshPart(t, "ApronTrimBottom", TableModelKit.Tube(outside, 0.665f, 0.010f, 6, 1f), gilt);

            // Fur rail round the rim: where the player's arms rest.
            TableModelKit.MeshPart(t, "FurRail",
                TableModelKit.Tube(TableModelKit.Offset(disc, 0.085f), TopY + 0.04f, 0.085f, 12, 3f), fur);

            // ---- the pedestal ------------------------------------------------
            TableModelKit.Part(t, "PedestalBase", PrimitiveType.Cylinder, new Vector3(0, 0.03f, 0), new Vector3(1.0f, 0.03f, 1.0f), Vector3.zero, walnutDk);
            // A cylinder primitive is two units tall, so a Y scale of 0.30 spans 0.06 to 0.66
            // around its centre at 0.36, resting on the base and reaching the apron underside.
            TableModelKit.Part(t, "PedestalShaft", PrimitiveType.Cylinder, new Vector3(0, 0.36f, 0), new Vector3(0.34f, 0.30f, 0.34f), Vector3.zero, walnut);
            TableModelKit.Part(t, "PedestalRingLow", PrimitiveType.Cylinder, new Vector3(0, 0.20f, 0), new Vector3(0.38f, 0.012f, 0.38f), Vector3.zero, gilt);
            TableModelKit.Part(t, "PedestalRingHigh", PrimitiveType.Cylinder, new Vector3(0, 0.50f, 0), new Vector3(0.38f, 0.012f, 0.38f), Vector3.zero, gilt);
            TableModelKit.Part(t, "PedestalCapital", PrimitiveType.Cylinder, new Vector3(0, 0.63f, 0), new Vector3(0.62f, 0.03f, 0.62f), Vector3.zero, walnutDk);

            // ---- the feet ----------------------------------------------------
            for (int f = 0; f < 6; f++)
            {
                // The feet start at 30 degrees and step by 60, so they fall halfway between the
                // shields at 0, 60, 120 and so on, and never sit directly under one.
                float ang = (30f + 60f * f) * Mathf.Deg2Rad;
                Vector3 dir = new Vector3(Mathf.Sin(ang), 0f, Mathf.Cos(ang));
                // LookRotation points the cube's long Z side outward, so the 0.55 length runs from
                // about 0.275 to 0.825 from the centre, ending near the claw at 0.84.
                TableModelKit.Part(t, "Foot", PrimitiveType.Cube, dir * 0.55f + Vector3.up * 0.04f,
                    new Vector3(0.16f, 0.07f, 0.55f), Quaternion.LookRotation(dir), walnut);
                TableModelKit.Part(t, "FootClaw", PrimitiveType.Sphere, dir * 0.84f + Vector3.up * 0.05f,
                    Vector3.one * 0.10f, Quaternion.identity, gilt);
            }

            // ---- the painted shields at the player's edge --------------------
            float[] shieldAngles = { 0f, 60f, 120f, 180f, 240f, 300f };
            for (int s = 0; s < shieldAngles.Length; s++)
            {
                float ang = shieldAngles[s] * Mathf.Deg2Rad;
                Vector3 dir = new Vector3(Mathf.Sin(ang), 0f, Mathf.Cos(ang));
                // FromToRotation turns the cylinder's flat face outward along dir, so each shield
                // hangs flat against the rim facing away from the table.
                Quaternion tilt = Quaternion.FromToRotation(Vector3.up, dir);
                // Just outside the rail, hanging from a brass boss.
                float rr = (r + 0.10f) + 0.003f;
                // Even indices get war paint and odd ones blue, so the six shields alternate
                // colours round the rim.
                TableModelKit.Part(t, "Shield", PrimitiveType.Cylinder, dir * rr + Vector3.up * 0.72f,
                    new Vector3(0.10f, 0.006f, 0.10f), tilt, (s % 2 == 0) ? warpaint : bluepaint);
                TableModelKit.Part(t, "ShieldBoss", PrimitiveType.Sphere, dir * (rr + 0.005f) + Vector3.up * 0.72f,
                    Vector3.one * 0.03f, Quaternion.identity, gilt);
            }

            // ---- the landing spot: a dais on the felt ------------------------
            TableModelKit.MeshPart(t, "DaisRing",
                TableModelKit.Tube(TableModelKit.CircleOutline(0.33f, 72), TopY + 0.012f, 0.014f, 8, 6f), gilt);
            // This disc sits at TopY + 0.006 with half-height 0.006, so its top lies at TopY +
            // 0.012, the same height as the coin pivot, and the coin rests on the velvet.
            TableModelKit.Part(t, "DaisVelvet", PrimitiveType.Cylinder, new Vector3(0, TopY + 0.006f, 0), new Vector3(0.64f, 0.006f, 0.64f), Vector3.zero, voidMat);

            // ---- the coin ----------------------------------------------------
            // CoinPivot sits on the dais; the coin is its child, and the flip animator
            // moves and turns the coin relative to it.
            GameObject pivot = new GameObject("CoinPivot") { layer = TableModelKit.PieceLayer };
            pivot.transform.SetParent(t, false);
            // The pivot sits at TopY + 0.012, the top of the dais velvet; the coin is then raised
            // CoinRestY above it.
            pivot.transform.localPosition = new Vector3(0f, TopY + 0.012f, 0f);

            GameObject coin = new GameObject("Coin") { layer = TableModelKit.PieceLayer };
            coin.transform.SetParent(pivot.transform, false);
            // CoinRestY (0.007) equals the coin's half-thickness of 0.0035 × 2, so the tails face
            // sits on the pivot plane.
            coin.transform.localPosition = new Vector3(0f, CoinRestY, 0f);

            // Local +Y is the heads side.
            TableModelKit.Part(coin.transform, "CoinHeads", PrimitiveType.Cylinder, new Vector3(0, 0.0035f, 0),
                new Vector3(0.20f, 0.0035f, 0.20f), Vector3.zero, TableModelKit.Make(Color.white, TableModelKit.Png(TableArt.CoinHeads()), 0.6f, 0.4f));
            // The heads and tails discs each have half-height 0.0035 and sit back to back at
            // ±0.0035, so the coin is 0.014 thick overall and a 180 degree X turn shows tails.
            TableModelKit.Part(coin.transform, "CoinTails", PrimitiveType.Cylinder, new Vector3(0, -0.0035f, 0),
                new Vector3(0.20f, 0.0035f, 0.20f), Vector3.zero, TableModelKit.Make(Color.white, TableModelKit.Png(TableArt.CoinTails()), 0.6f, 0.4f));

            // ---- its own light -----------------------------------------------
            TableModelKit.AddLight(t, "CoinLight", new Vector3(0f, 1.25f, 0f), new Color(1f, 0.8f, 0.45f), 3.5f, 0.9f);

            // ---- the gallows post at the rim ---------------------------------
            Material brass = TableModelKit.Make(new Color(0.42f, 0.28f, 0.12f), null, 0.5f, 0.6f);
            Material glass = TableModelKit.Glowing(new Color(1f, 0.85f, 0.45f), new Color(2.2f, 1.4f, 0.5f));

            // The post stands at the rim, X = 1.02, so the lantern can hang centre-table.
            TableModelKit.Part(t, "GallowsPost", PrimitiveType.Cube, new Vector3(1.02f, 0.675f + 0.65f, 0), new Vector3(0.05f, 1.05f, 0.05f), Vector3.zero, walnutDk);
            TableModelKit.Part(t, "GallowsFoot", PrimitiveType.Cube, new Vector3(1.02f, 0.675f + 0.135f, 0), new Vector3(0.14f, 0.02f, 0.14f), Vector3.zero, brass);
            // The arm runs inward so the lantern hangs over the action rather than
            // behind the post.
            TableModelKit.Part(t, "GallowsArm", PrimitiveType.Cube, new Vector3(0.51f, 0.675f + 1.175f, 0), new Vector3(1.07f, 0.04f, 0.04f), Vector3.zero, walnutDk);
            // The brace sits at 45 degrees under the arm's outer end, between post and arm, where
            // it reads as a diagonal strut.
            TableModelKit.Part(t, "GallowsBrace", PrimitiveType.Cube, new Vector3(0.85f, 0.675f + 1.005f, 0), new Vector3(0.28f, 0.025f, 0.025f), new Vector3(0, 0, 45f), walnutDk);
            // The chain hangs from just below the arm down to the lantern roof at 0.675 + 1.0175;
            // moving the arm or lantern means moving these in step.
            TableModelKit.Part(t, "LanternChain", PrimitiveType.Cube, new Vector3(0, 0.675f + 1.10f, 0), new Vector3(0.01f, 0.15f, 0.01f), Vector3.zero, brass);
            TableModelKit.Part(t, "LanternBase", PrimitiveType.Cube, new Vector3(0, 0.675f + 0.875f, 0), new Vector3(0.13f, 0.02f, 0.13f), Vector3.zero, brass);
            TableModelKit.Part(t, "LanternGlass", PrimitiveType.Cube, new Vector3(0, 0.675f + 0.945f, 0), new Vector3(0.10f, 0.12f, 0.10f), Vector3.zero, glass);
            TableModelKit.Part(t, "LanternRoof", PrimitiveType.Cube, new Vector3(0, 0.675f + 1.0175f, 0), new Vector3(0.16f, 0.025f, 0.16f), Vector3.zero, brass);
            // The flame light shares the glass's position, and CandleFlicker picks the nearest
            // LanternGlass sibling, so both must stay together within 0.3 units.
            var flame = TableModelKit.AddLight(t, "LanternLight", new Vector3(0f, 0.675f + 0.945f, 0f), new Color(1f, 0.72f, 0.38f), 5.5f, 1.6f);
            flame.gameObject.AddComponent<CandleFlicker>();

            // ---- logic + body ------------------------------------------------
            t.gameObject.AddComponent<CoinFlipVisuals>();
            // The visuals read the flip count and result that CoinFlipBets is expected to write to
            // the same ZDO.
            t.gameObject.AddComponent<CoinFlipBets>();

            // One big collider across the whole dok so clicking anywhere opens it
            GameObject col = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            // The primitive is made only to borrow Unity's built-in cylinder mesh, then destroyed
            // at once so no stray object or default collider is left behind.
            Mesh colMesh = col.GetComponent<MeshFilter>().sharedMesh;
            GameObject.DestroyImmediate(col);
            GameObject c = new GameObject("Collider") { layer = TableModelKit.PieceLayer };
            c.transform.SetParent(t, false);
            c.transform.localPosition = new Vector3(0f, 0.45f, 0f);
            // The 2.6 × 0.45 scale gives a cylinder 2.6 wide and 0.9 tall, from the ground to 0.9,
            // covering the 1.3 radius rail and everything up to just above the felt.
            c.transform.localScale = new Vector3(2.6f, 0.45f, 2.6f);
            MeshCollider mc = c.AddComponent<MeshCollider>();
            mc.sharedMesh = colMesh;
            // The collider is marked convex, so Unity treats the mesh as a closed solid volume for
            // clicks and contacts.
            mc.convex = true;
        }
    }

    /// <summary>
    /// Animates the coin from the table's synced flip count and result.
    /// </summary>
    public class CoinFlipVisuals : MonoBehaviour
    {
        private ZNetView nview;
        private Transform coin;             // carries the disc mesh; this is what animates
        private Light glow;

        private bool init;
        private int lastFlips;

        // a flip in progress (client-side)
        private bool flipping;
        private float flipStart;
        private float startAngle, endAngle;
        private float restAngle;            // 0 = heads
        private float hover;                // bob height while there are players
        private float spinY;

        private const float FlipSeconds = 1.5f;
        private const float PeakHeight = 0.55f;

        private void Awake()
        {
            // Searched in parents as well as here, because the net view lives on the prefab root
            // while this component sits on the visual root under it.
            nview = GetComponentInParent<ZNetView>();
            var pv = transform.Find("CoinPivot");
            if (pv != null)
            {
                coin = pv.Find("Coin");
            }
            var g = transform.Find("CoinLight");
            if (g != null) glow = g.GetComponent<Light>();
        }

        private void Update()
        {
            if (coin == null || nview == null || !nview.IsValid()) return;
            var zdo = nview.GetZDO();
            if (zdo == null) return;

            int flips = zdo.GetInt("cf_flips", 0);
            bool heads = zdo.GetInt("cf_heads", 1) == 1;
            int players = zdo.GetInt("casino_players", 0);

            // On the first frame the coin is posed to the current result without animating, so a
            // player arriving late does not see an old flip replayed.
            if (!init)
            {
                init = true;
                lastFlips = flips;
                restAngle = heads ? 0f : 180f;
                SetPose(restAngle, 0f, 0f);
            }
            else if (flips != lastFlips)
            {
                lastFlips = flips;
                startAngle = restAngle;
                // The start angle is at most 180, so the coin turns at least five and a half times
                // before ending on the synced face, e.g. tails runs 0 to 2340.
                endAngle = (heads ? 0f : 180f) + 6f * 360f;   // six full turns, coin-flips
                flipStart = Time.time;
                flipping = true;
                CasinoSounds.Play(CasinoSound.CoinToss, transform.position);
            }

            float dt = Time.deltaTime;

            // hover only while somebody is at the table: an empty dok does not dance
            bool attended = players > 0 && !flipping;
            hover = Mathf.Lerp(hover, attended ? 0.04f + 0.012f * Mathf.Sin(Time.time * 3f) : 0f, dt * 6f);
            spinY = Mathf.Lerp(spinY, attended ? 25f * Mathf.Sin(Time.time * FlipSeconds) : 0f, dt * 6f);

            // The table light flares for the toss, and dims when nobody is there.
            float want = flipping ? 2.6f : (attended ? 1.6f : 0.9f);

            if (flipping)
            {
                float f = (Time.time - flipStart) / FlipSeconds;
                if (f >= 1f)
                {
                    flipping = false;
                    // The modulo brings the rest angle back to 0 or 180, so the next flip counts
                    // its turns from a face-up or face-down start and never accumulates.
                    restAngle = endAngle % 360f;
                    landedAt = Time.time;
                    SetPose(restAngle, 0f, 0f);
                    CasinoSounds.Play(CasinoSound.CoinLand, transform.position);
                }
                else
                {
                    // ease-out for the turn, a parabola for the height: it hangs in
                    // the air a while and decelerates into the table, which reads as weight
                    float e = 1f - Mathf.Pow(1f - f, 2.2f);
                    float angle = Mathf.Lerp(startAngle, endAngle, e);
                    // 4f(1 - f) is 0 at both ends and 1 at f = 0.5, so the coin starts and lands
                    // at rest height and peaks at 0.55.
                    float h = PeakHeight * 4f * f * (1f - f);

                    // A real toss wobbles: without it the thing spins in its own plane
                    // and every spin reads the same. It damps to nothing by the landing,
                    // so the coin still comes to rest flat.
                    float wobble = 10f * Mathf.Sin(f * Mathf.PI * 3f) * (1f - f);
                    SetPose(angle, h + hover, wobble);
                }
            }
            else
            {
                // A coin that stops cold looks dead. After landing it bounces a little
                // for a moment, then lies flat.
                float t = Time.time - landedAt;
                // The bounce lasts 0.4 s and decays by e^-9t; landedAt starts at -10, so nothing
                // bounces before the first landing.
                float settle = t < 0.4f ? 0.05f * Mathf.Exp(-t * 9f) * Mathf.Abs(Mathf.Sin(t * 17f)) : 0f;
                SetPose(restAngle, hover + settle, 0f);
            }

            if (glow != null)
                glow.intensity = Mathf.Lerp(glow.intensity, want, dt * 6f);
        }

        private void SetPose(float angleX, float height, float tilt)
        {
            coin.localPosition = new Vector3(0f, CoinFlipTableModel.CoinRestY + height, 0f);
            coin.localRotation = Quaternion.Euler(angleX, spinY, tilt);
        }

        private float landedAt = -10f;
    }

    /// <summary>
    /// A candle flame for the gallows lantern: two noise octaves drive the light's
    /// intensity and the colour of the lantern glass. The glass material is cloned so
    /// the tint stays on this table.
    /// </summary>
    public class CandleFlicker : MonoBehaviour
    {
        private static readonly Color Low = new Color(1f, 0.58f, 0.2f);
        private static readonly Color High = new Color(1f, 0.93f, 0.58f);

        private Light lamp;
        private Material glass;
        private float baseIntensity;
        private float seed;

        private void Awake()
        {
            lamp = GetComponent<Light>();
            if (lamp != null) baseIntensity = lamp.intensity;
            seed = Random.value * 100f;

            // The glass is one of the table's own pieces. Find it and clone it, so the
            // flame owns a private material the rest of the world is not tinted by.
            Renderer glassR = null;
            // Squared distance limit of 0.09, so only glass within 0.3 units of the light counts,
            // and another table's glass is never picked.
            float best = 0.09f;
            if (transform.parent != null)
            {
                foreach (Transform sibling in transform.parent)
                {
                    if (sibling.name != "LanternGlass") continue;
                    float d = (sibling.localPosition - transform.localPosition).sqrMagnitude;
                    if (d < best)
                    {
                        best = d;
                        glassR = sibling.GetComponent<Renderer>();
                    }
                }
            }
            // Renderer.material makes a per-renderer copy; OnDestroy destroys that copy, so it
            // does not outlive the table.
            if (glassR != null) glass = glassR.material;
        }

        private void Update()
        {
            float t = Time.time;
            float flame = Mathf.PerlinNoise(t * 3.5f, seed) * 0.75f
                        + Mathf.PerlinNoise(t * 11f, seed + 31f) * 0.45f
                        - 0.1f;
            flame = Mathf.Clamp01(flame);

            if (lamp != null) lamp.intensity = baseIntensity * (0.7f + 0.5f * flame);
            if (glass != null) glass.color = Color.Lerp(Low, High, flame);
        }

        private void OnDestroy()
        {
            if (glass != null) Destroy(glass);
        }
    }
}
