/*
 * Builds the coin-flip table's look from primitives and generated meshes under one root transform,
 * then animates its coin and lantern. Build places the coin as a "Coin" object inside "CoinPivot"
 * and adds a light named "CoinLight"; CoinFlipVisuals, attached to the same root, finds these with
 * transform.Find, so those names and that parenting must stay in step. Each frame CoinFlipVisuals
 * reads a flip counter and the face from the networked ZDO and starts a tumble when the counter
 * changes, so every client plays the same flip. CandleFlicker pairs its light with the nearest
 * sibling named "LanternGlass" and pulses both together.
 */
using System.Collections.Generic;
using UnityEngine;
using PrimitiveType = UnityEngine.PrimitiveType;

namespace NorvaDor
{
    // Coin flip table: a round felt top with a brass-trimmed apron on a pedestal with six
    // feet, six shields set into the apron, and at its heart a coin under a lantern hung
    // from a gallows.
    public static partial class CoinFlipTableModel
    {
        /// <summary>
        /// Name passed to TableModelKit.Root in Build; the transform it returns is the parent of
        /// every part built here.
        /// </summary>
        public const string RootName = "CoinFlipVisual";

        /// <summary>
        /// Height of the felt surface. The dais ring, dais velvet and coin pivot are placed
        /// relative to it, but the apron, trims, fur rail, pedestal and gallows use literal
        /// heights, so changing TopY alone separates the top from the rest.
        /// </summary>
        internal const float TopY = 0.80f;

        // Coin rest height above the felt, for the flip bobbing and landing in CoinFlipVisuals.
        public const float CoinRestY = 0.007f;

        /// <summary>
        /// Parts are all parented to root. The coin stack ends with the pivot at TopY + 0.012, the
        /// top of the velvet dais, so the coin sits on the dais rather than on the felt.
        /// </summary>
        public static void Build(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Transform root = TableModelKit.Root(prefab, RootName);
            // Felt radius. Everything that sits at the apron face (shields, bosses) adds the same
            // 0.10 that Offset gives the apron outline, so for 1.1 the apron face is at 1.2.
            const float rim = 1.1f;

            Texture2D wood = TableModelKit.WoodTexture();
            Material woodLight = TableModelKit.Make(new Color(0.62f, 0.45f, 0.30f), wood, 0.15f);
            Material woodDark = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), wood, 0.12f);
            Material brass = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);
            Material shieldRed = TableModelKit.Make(new Color(0.62f, 0.12f, 0.10f), wood, 0.20f);
            Material shieldBlue = TableModelKit.Make(new Color(0.14f, 0.28f, 0.50f), wood, 0.20f);
            // Fur: pale frost white.
            Material furWhite = TableModelKit.Make(new Color(0.90f, 0.88f, 0.82f), TableModelKit.FurTexture(), 0.08f);
            Material dais = TableModelKit.Make(new Color(0.05f, 0.07f, 0.16f), null, 0.1f);

            Material felt = TableModelKit.Make(Color.white, TableModelKit.Png(TableArt.CoinFlipFelt()), 0.05f);
            Material coinHeads = TableModelKit.Make(Color.white, TableModelKit.Png(TableArt.CoinHeads()), 0.6f, 0.4f);
            Material coinTails = TableModelKit.Make(Color.white, TableModelKit.Png(TableArt.CoinTails()), 0.6f, 0.4f);

            // A 120-segment circle of radius rim; the Cap call below is given its bounding square,
            // (-1.1, -1.1) to (1.1, 1.1).
            List<Vector2> feltOut = TableModelKit.CircleOutline(rim, 120);
            TableModelKit.MeshPart(root, "Felt",
                TableModelKit.Cap(feltOut, TopY, true, new Vector2(-rim, -rim), new Vector2(rim, rim)), felt);

            // The apron band runs from 0.66 up to 0.78, just under the felt at TopY 0.80, and the
            // underside cap is placed at the band's lower height, 0.66.
            List<Vector2> apronOut = TableModelKit.Offset(feltOut, 0.10f);
            TableModelKit.MeshPart(root, "Apron", TableModelKit.Band(apronOut, 0.66f, 0.78f, 1.5f), woodDark);
            TableModelKit.MeshPart(root, "Underside", TableModelKit.Cap(apronOut, 0.66f, false,
                new Vector2(-rim - 1f, -rim - 1f), new Vector2(rim + 1f, rim + 1f)), woodDark);
            // The trim outline sits 0.002 outside the apron outline, and the two tubes run at
            // 0.775 and 0.665, just inside the band's 0.78 top and 0.66 bottom.
            List<Vector2> trimOut = TableModelKit.Offset(feltOut, 0.102f);
            TableModelKit.MeshPart(root, "ApronTrimTop", TableModelKit.Tube(trimOut, 0.775f, 0.010f, 6, 1f), brass);
            TableModelKit.MeshPart(root, "ApronTrimBottom", TableModelKit.Tube(trimOut, 0.665f, 0.010f, 6, 1f), brass);
            // Fur band around the apron.
            TableModelKit.MeshPart(root, "FurRail",
                TableModelKit.Tube(TableModelKit.Offset(feltOut, 0.085f), 0.84f, 0.085f, 12, 3f), furWhite);

            // Unity's cylinder primitive is 2 units tall and 1 unit wide, so y scale is half the
            // height. The base spans 0 to 0.06, the shaft 0.06 to 0.66 and the capital 0.60 to
            // 0.66, meeting the apron underside at 0.66.
            TableModelKit.Part(root, "PedestalBase", PrimitiveType.Cylinder,
                new Vector3(0f, 0.03f, 0f), new Vector3(1f, 0.03f, 1f), Vector3.zero, woodDark);
            TableModelKit.Part(root, "PedestalShaft", PrimitiveType.Cylinder,
                new Vector3(0f, 0.36f, 0f), new Vector3(0.34f, 0.30f, 0.34f), Vector3.zero, woodLight);
            TableModelKit.Part(root, "PedestalRingLow", PrimitiveType.Cylinder,
                new Vector3(0f, 0.20f, 0f), new Vector3(0.38f, 0.012f, 0.38f), Vector3.zero, brass);
            TableModelKit.Part(root, "PedestalRingHigh", PrimitiveType.Cylinder,
                new Vector3(0f, 0.50f, 0f), new Vector3(0.38f, 0.012f, 0.38f), Vector3.zero, brass);
            TableModelKit.Part(root, "PedestalCapital", PrimitiveType.Cylinder,
                new Vector3(0f, 0.63f, 0f), new Vector3(0.62f, 0.03f, 0.62f), Vector3.zero, woodDark);

            // Six feet with brass claws.
            for (int i = 0; i < 6; i++)
            {
                // Angles 30, 90 … 330 fall halfway between the shield angles 0, 60 … 300, so feet
                // point between shields. Sin gives x and Cos gives z, so 0° points along +z.
                float ang = (30f + 60f * i) * Mathf.Deg2Rad;
                Vector3 outward = new Vector3(Mathf.Sin(ang), 0f, Mathf.Cos(ang));
                // LookRotation turns the cube's 0.55 length to point outward; centred at 0.55 it
                // reaches from 0.275 to 0.825, and the claw at 0.84 sits just past its tip.
                TableModelKit.Part(root, "Foot", PrimitiveType.Cube,
                    outward * 0.55f + Vector3.up * 0.04f, new Vector3(0.16f, 0.07f, 0.55f),
                    Quaternion.LookRotation(outward), woodLight);
                TableModelKit.Part(root, "FootClaw", PrimitiveType.Sphere,
                    outward * 0.84f + Vector3.up * 0.05f, Vector3.one * 0.10f, Quaternion.identity, brass);
            }

            // Shields set into the apron, alternating red and blue.
            float[] cults = { 0f, 60f, 120f, 180f, 240f, 300f };
            for (int i = 0; i < cults.Length; i++)
            {
                float ang = cults[i] * Mathf.Deg2Rad;
                Vector3 outward = new Vector3(Mathf.Sin(ang), 0f, Mathf.Cos(ang));
                // Turns the cylinder's axis, its local y, to point outward, so the flat disc faces
                // out from the apron.
                Quaternion lay = Quaternion.FromToRotation(Vector3.up, outward);
                // Must match the 0.10 Offset of apronOut. The shield disc is 0.012 thick, so
                // centred at 1.203 it spans 1.197 to 1.209, sunk slightly into the apron face at
                // height 0.72, inside the 0.66–0.78 band.
                float apron = rim + 0.1f;
                TableModelKit.Part(root, "Shield", PrimitiveType.Cylinder,
                    outward * (apron + 0.003f) + Vector3.up * 0.72f, new Vector3(0.10f, 0.006f, 0.10f), lay,
                    (i & 1) == 0 ? shieldRed : shieldBlue);
                TableModelKit.Part(root, "ShieldBoss", PrimitiveType.Sphere,
                    outward * (apron + 0.008f) + Vector3.up * 0.72f, Vector3.one * 0.03f,
                    Quaternion.identity, brass);
            }

            // A brass ring around a velvet dais for the coin to rest on.
            TableModelKit.MeshPart(root, "DaisRing", TableModelKit.Tube(
                TableModelKit.CircleOutline(0.33f, 72), TopY + 0.012f, 0.014f, 8, 6f), brass);
            // Scale 0.64 gives a radius of 0.32, just inside the 0.33 brass ring, and the disc's
            // 0.012 thickness runs from TopY to TopY + 0.012, where the coin pivot sits.
            TableModelKit.Part(root, "DaisVelvet", PrimitiveType.Cylinder,
                new Vector3(0f, TopY + 0.006f, 0f), new Vector3(0.64f, 0.006f, 0.64f), Vector3.zero, dais);

            // The coin, moved by CoinFlipVisuals.
            GameObject coinPivot = new GameObject("CoinPivot");
            coinPivot.layer = TableModelKit.PieceLayer;
            coinPivot.transform.SetParent(root, false);
            coinPivot.transform.localPosition = new Vector3(0f, TopY + 0.012f, 0f);

            // The two faces are 0.007-thick discs centred at ±0.0035, so the coin spans −0.007 to
            // +0.007 around its own origin. Lifting it by CoinRestY puts the lower face exactly on
            // the pivot, and a 180° turn about x swaps which face is up.
            GameObject coin = new GameObject("Coin") { layer = TableModelKit.PieceLayer };
            coin.transform.SetParent(coinPivot.transform, false);
            coin.transform.localPosition = new Vector3(0f, CoinRestY, 0f);
            TableModelKit.Part(coin.transform, "CoinHeads", PrimitiveType.Cylinder,
                new Vector3(0f, 0.0035f, 0f), new Vector3(0.20f, 0.0035f, 0.20f), Vector3.zero, coinHeads);
            TableModelKit.Part(coin.transform, "CoinTails", PrimitiveType.Cylinder,
                new Vector3(0f, -0.0035f, 0f), new Vector3(0.20f, 0.0035f, 0.20f), Vector3.zero, coinTails);

            // CoinFlipVisuals finds this light by name and eases its intensity toward 0.9 at rest,
            // 1.6 while players wait, or 2.6 during a flip.
            TableModelKit.AddLight(root, "CoinLight",
                new Vector3(0f, 1.25f, 0f), new Color(1f, 0.8f, 0.45f), 3.5f, 0.9f);

            // The gallows: a post, a foot, a swing arm braced back to it, and a lantern
            // hanging on a short chain over the heart where the coin flips.
            Material ironDark = TableModelKit.Make(new Color(0.42f, 0.28f, 0.12f), null, 0.5f, 0.6f);
            Material lampGlass = TableModelKit.Glowing(new Color(1f, 0.85f, 0.45f), new Color(2.2f, 1.4f, 0.5f));
            // The post spans 0.80 to 1.85, with its foot on the felt at 0.81. The arm, centred at
            // x 0.51 and 1.07 long, runs from −0.025 to 1.045 at the post top, reaching past the
            // table centre, and the brace is turned 45° about z.
            TableModelKit.Part(root, "GallowsPost", PrimitiveType.Cube,
                new Vector3(1.02f, 1.325f, 0f), new Vector3(0.05f, 1.05f, 0.05f), Vector3.zero, woodDark);
            TableModelKit.Part(root, "GallowsFoot", PrimitiveType.Cube,
                new Vector3(1.02f, 0.81f, 0f), new Vector3(0.14f, 0.02f, 0.14f), Vector3.zero, ironDark);
            TableModelKit.Part(root, "GallowsArm", PrimitiveType.Cube,
                new Vector3(0.51f, 1.85f, 0f), new Vector3(1.07f, 0.04f, 0.04f), Vector3.zero, woodDark);
            TableModelKit.Part(root, "GallowsBrace", PrimitiveType.Cube,
                new Vector3(0.85f, 1.68f, 0f), new Vector3(0.28f, 0.025f, 0.025f), new Vector3(0f, 0f, 45f), woodDark);
            // The chain spans 1.70 to 1.85, from the arm down to the roof (1.68–1.705), with the
            // glass at 1.56–1.68 and the base at 1.54–1.56.
            TableModelKit.Part(root, "LanternChain", PrimitiveType.Cube,
                new Vector3(0f, 1.775f, 0f), new Vector3(0.010f, 0.15f, 0.010f), Vector3.zero, ironDark);
            TableModelKit.Part(root, "LanternBase", PrimitiveType.Cube,
                new Vector3(0f, 1.55f, 0f), new Vector3(0.13f, 0.02f, 0.13f), Vector3.zero, ironDark);
            TableModelKit.Part(root, "LanternGlass", PrimitiveType.Cube,
                new Vector3(0f, 1.62f, 0f), new Vector3(0.10f, 0.12f, 0.10f), Vector3.zero, lampGlass);
            TableModelKit.Part(root, "LanternRoof", PrimitiveType.Cube,
                new Vector3(0f, 1.6925f, 0f), new Vector3(0.16f, 0.025f, 0.16f), Vector3.zero, ironDark);
            // The lantern's light, with a flickering flame.
            TableModelKit.AddLight(root, "LanternLight", new Vector3(0f, 1.62f, 0f),
                new Color(1f, 0.72f, 0.38f), 5.5f, 1.6f).gameObject.AddComponent<CandleFlicker>();

            // Added on root because its Awake looks up CoinPivot and CoinLight as direct children
            // of its own transform.
            root.gameObject.AddComponent<CoinFlipVisuals>();
            root.gameObject.AddComponent<CoinFlipBets>();

            // A throwaway primitive supplies Unity's built-in cylinder mesh. Only that shared mesh
            // is kept; the object itself is destroyed at once.
            GameObject proxy = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            Mesh colliderMesh = proxy.GetComponent<MeshFilter>().sharedMesh;
            Object.DestroyImmediate(proxy);
            GameObject col = new GameObject("Collider") { layer = TableModelKit.PieceLayer };
            col.transform.SetParent(root, false);
            col.transform.localPosition = new Vector3(0f, 0.45f, 0f);
            // Scale 2.6 gives a radius of 1.3, enclosing the apron at 1.2, and y 0.45 on the
            // 2-unit cylinder spans from the floor to 0.9, just above the felt.
            col.transform.localScale = new Vector3(2.6f, 0.45f, 2.6f);
            MeshCollider collider = col.AddComponent<MeshCollider>();
            collider.sharedMesh = colliderMesh;
            collider.convex = true;
        }
    }

    // Animates the coin-flip table's coin: it tumbles when a flip lands. Every client reacts
    // to the ZDO values, so the flip plays on all clients.
    public class CoinFlipVisuals : MonoBehaviour
    {
        /// <summary>
        /// Flip length; it also sets the frequency of the idle y-axis sway below.
        /// </summary>
        private const float FlipSeconds = 1.5f;
        /// <summary>
        /// The arc 4t(1 − t) reaches 1 at t = 0.5, so the coin peaks 0.55 above its rest height
        /// halfway through the flip.
        /// </summary>
        private const float PeakHeight = 0.55f;

        private ZNetView nview;
        private Transform coin;
        private Light glow;
        private bool init;
        /// <summary>
        /// The last seen cf_flips value; any difference, up or down, starts a flip.
        /// </summary>
        private int lastFlips;

        private bool flipping;
        private float flipStart, startAngle, endAngle;
        /// <summary>
        /// Starts far in the past so the landing bounce, which lasts only 0.4 s after landedAt,
        /// does not play on the first frames.
        /// </summary>
        private float landedAt = -10f;
        /// <summary>
        /// The landed face, kept as 0 (heads) or 180 (tails).
        /// </summary>
        private float restAngle;
        private float hover, spinY;

        private void Awake()
        {
            // The view is taken from a parent, while the coin and light must be children of this
            // object's own transform.
            nview = GetComponentInParent<ZNetView>();
            Transform pivot = transform.Find("CoinPivot");
            if (pivot != null)
            {
                coin = pivot.Find("Coin");
            }
            Transform gl = transform.Find("CoinLight");
            if (gl != null)
            {
                glow = gl.GetComponent<Light>();
            }
        }

        private void Update()
        {
            if (coin == null || nview == null || !nview.IsValid())
            {
                return;
            }
            ZDO zdo = nview.GetZDO();
            if (zdo == null)
            {
                return;
            }
            // A missing cf_heads reads as 1, which counts as heads.
            int flips = zdo.GetInt("cf_flips", 0);
            bool heads = zdo.GetInt("cf_heads", 1) == 1;
            int players = zdo.GetInt("casino_players", 0);

            // The coin lies heads-up at rest and is flipped end over end about its x axis.
            if (!init)
            {
                init = true;
                lastFlips = flips;
                restAngle = heads ? 0f : 180f;
                Pose(restAngle, 0f, 0f);
            }
            else if (flips != lastFlips)
            {
                lastFlips = flips;
                // restAngle changes only on landing, so a new count during a flip restarts from
                // the last landed face. Six extra turns are added: from tails (180) to heads the
                // coin goes to 2160, which is 5.5 turns, and from heads to heads it goes 0 to
                // 2160, six turns.
                startAngle = restAngle;
                endAngle = (heads ? 0f : 180f) + 360f * 6f;
                flipStart = Time.time;
                flipping = true;
                CasinoSounds.Play(CasinoSound.CoinToss, transform.position);
            }

            float step = Time.deltaTime;
            bool waiting = players > 0 && !flipping;
            // Lerp with step * 6 eases toward the target at a rate that depends on frame time.
            // Hover and sway apply only while players are seated and no flip is running.
            hover = Mathf.Lerp(hover, waiting ? 0.04f + 0.012f * Mathf.Sin(Time.time * 3f) : 0f, step * 6f);
            spinY = Mathf.Lerp(spinY, waiting ? 25f * Mathf.Sin(Time.time * FlipSeconds) : 0f, step * 6f);
            float glowTarget = flipping ? 2.6f : waiting ? 1.6f : 0.9f;

            if (flipping)
            {
                float t = (Time.time - flipStart) / FlipSeconds;
                if (t >= 1f)
                {
                    flipping = false;
                    // 2160 % 360 = 0 for heads and 2340 % 360 = 180 for tails, which gives back
                    // the rest angles used at start.
                    restAngle = endAngle % 360f;
                    landedAt = Time.time;
                    Pose(restAngle, 0f, 0f);
                    CasinoSounds.Play(CasinoSound.CoinLand, transform.position);
                }
                else
                {
                    // Fast start, slow settle onto the face at the end.
                    float eased = 1f - Mathf.Pow(1f - t, 2.2f);
                    float angle = Mathf.Lerp(startAngle, endAngle, eased);
                    float arc = PeakHeight * 4f * t * (1f - t);
                    // A wobble of 1.5 cycles whose size shrinks to zero as t reaches 1; it is
                    // passed to Pose as the z rotation.
                    float yaw = 10f * Mathf.Sin(t * Mathf.PI * 3f) * (1f - t);
                    Pose(angle, arc + hover, yaw);
                }
            }
            else
            {
                float since = Time.time - landedAt;
                // For 0.4 s after landing, |sin| gives repeated hops whose height falls from 0.05
                // by e^(−9s); at 0.4 s the factor is e^(−3.6) ≈ 0.027.
                float bounce = since < 0.4f ? 0.05f * Mathf.Exp(-since * 9f) * Mathf.Abs(Mathf.Sin(since * 17f)) : 0f;
                Pose(restAngle, hover + bounce, 0f);
            }

            if (glow != null)
            {
                glow.intensity = Mathf.Lerp(glow.intensity, glowTarget, step * 6f);
            }
        }

        /// <summary>
        /// Height is added on top of CoinRestY, and the idle sway spinY is always applied as the y
        /// rotation, even mid-flip.
        /// </summary>
        private void Pose(float angleX, float height, float tilt)
        {
            coin.localPosition = new Vector3(0f, CoinFlipTableModel.CoinRestY + height, 0f);
            coin.localRotation = Quaternion.Euler(angleX, spinY, tilt);
        }
    }

    // Flickers a candle flame: the light's intensity, and the glass it lights. The lamps'
    // glass material is instanced so only its own flame pulses.
    public class CandleFlicker : MonoBehaviour
    {
        private static readonly Color Low = new Color(1f, 0.58f, 0.20f);
        private static readonly Color High = new Color(1f, 0.93f, 0.58f);

        private Light lamp;
        private Material glass;
        /// <summary>
        /// Captured once in Awake, so each frame scales from the starting intensity instead of
        /// compounding on the last frame's value.
        /// </summary>
        private float baseIntensity;
        private float seed;

        private void Awake()
        {
            lamp = GetComponent<Light>();
            if (lamp != null)
            {
                baseIntensity = lamp.intensity;
            }
            // A random offset into the noise, so separate lamps do not flicker in step.
            seed = Random.value * 100f;

            Transform parent = transform.parent;
            Renderer body = null;
            // 0.09 is 0.3 squared, so only a LanternGlass sibling within 0.3 in local space can be
            // picked, and the nearest one wins.
            float best = 0.09f;
            if (parent != null)
            {
                foreach (Transform sibling in parent)
                {
                    if (sibling.name != "LanternGlass")
                    {
                        continue;
                    }
                    float sq = (sibling.localPosition - transform.localPosition).sqrMagnitude;
                    if (sq < best)
                    {
                        best = sq;
                        body = sibling.GetComponent<Renderer>();
                    }
                }
            }
            if (body != null)
            {
                // Reading Renderer.material gives this renderer its own copy, which is why only
                // this glass changes colour and why OnDestroy destroys it.
                glass = body.material;
            }
        }

        private void Update()
        {
            float t = Time.time;
            // Two noise layers at different speeds: 0.75·n1 + 0.45·n2 − 0.1 runs from about −0.1
            // to 1.1 before clamping to 0–1. Intensity then ranges from 0.7 to 1.2 times the base.
            float flame = Mathf.Clamp01(0.75f * Mathf.PerlinNoise(t * 3.5f, seed)
                + 0.45f * Mathf.PerlinNoise(t * 11f, seed + 31f) - 0.1f);
            if (lamp != null)
            {
                lamp.intensity = baseIntensity * (0.7f + 0.5f * flame);
            }
            if (glass != null)
            {
                glass.color = Color.Lerp(Low, High, flame);
            }
        }

        private void OnDestroy()
        {
            // Destroys the copy made in Awake, which is not removed along with the object.
            if (glass != null)
            {
                Object.Destroy(glass);
            }
        }
    }
}
