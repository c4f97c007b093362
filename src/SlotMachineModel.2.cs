/*
 * Builds a slot-machine cabinet as children of a given prefab: Build hides the prefab's renderers,
 * strips its colliders, then creates a scaled root and fills it with primitive parts, sprite
 * faces, two point lights and one box collider. Build first sets the static layer, shader,
 * fallback material and root that Make, Part and Sprite read, so those helpers only work after
 * that setup. Shield, RoofSide and Prow call Part for groups mirrored by a ±1 argument.
 * WoodTexture and StoneTexture generate greyscale textures that the materials tint. Three
 * components are attached to the root at the end.
 */
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Builds a Viking slot-machine cabinet out of primitives and hides the table's own
    /// renderers and colliders. When no Standard shader is available the parts copy the
    /// table's own material instead.
    ///
    /// x is across the machine, y is up, z is the player's side.
    /// </summary>
    public static partial class SlotMachineModel
    {
        public const string RootName = "SlotMachineVisual";

        /// <summary>
        /// Uniform scale about the prefab origin.
        /// </summary>
        private const float Scale = 0.9f;

        // Sprite draw order within the machine, back to front.
        internal const int OrderBack = 10;
        internal const int OrderReels = 20;
        internal const int OrderFront = 30;
        /// <summary>
        /// Bulbs, the jackpot icon and the jackpot digits all share this top order.
        /// </summary>
        internal const int OrderBulbs = 40;

        /// <summary>
        /// Equals the body's half-depth, so the body's front face is at z 0.25; in this code it is
        /// used only as the depth of the sign frame bars.
        /// </summary>
        private const float FrontZ = 0.25f;
        /// <summary>
        /// The sprite planes step forward from the body face at 0.25: reel backing 0.31, reels
        /// 0.32, front decal 0.335, bulbs 0.345, so each layer sits slightly in front of the one it
        /// overlays as well as sorting after it.
        /// </summary>
        private const float ZReelBack = 0.31f;
        private const float ZReels = 0.32f;
        private const float ZFront = 0.335f;
        private const float ZBulbs = 0.345f;

        /// <summary>
        /// Static state written by Build and read by Make, Part and Sprite; a second Build call
        /// overwrites it.
        /// </summary>
        private static int pieceLayer;
        private static Transform root;
        private static Shader shader;
        private static Material fallbackMaterial;

        public static void Build(GameObject prefab)
        {
            // NameToLayer returns -1 when no layer named piece exists, so layer 0 is used instead.
            pieceLayer = LayerMask.NameToLayer("piece");
            if (pieceLayer < 0) pieceLayer = 0;

            Material tableMaterial = null;
            // Renderers are disabled, including inactive ones, and the first non-null shared
            // material found is kept for Make's fallback path.
            foreach (var r in prefab.GetComponentsInChildren<Renderer>(true))
            {
                if (tableMaterial == null && r.sharedMaterial != null) tableMaterial = r.sharedMaterial;
                r.enabled = false;
            }
            // DestroyImmediate removes the colliders now, so the BoxCollider added at the end is
            // the only collider left on the cabinet.
            foreach (var c in prefab.GetComponentsInChildren<Collider>(true)) Object.DestroyImmediate(c);

            // Standard is tried first, then Legacy Shaders/Diffuse; only when both are missing
            // does Make copy the table material.
            shader = Shader.Find("Standard");
            if (shader == null) shader = Shader.Find("Legacy Shaders/Diffuse");
            if (shader == null)
                CasinoPlugin.Log.LogWarning("Slot machine: no Standard shader found, falling back to the table's own material.");
            // Stored even when a shader was found; Make reads it only when shader is null.
            fallbackMaterial = tableMaterial;

            // Both textures are generated anew on each Build call and shared by every material
            // given them.
            Texture2D wood  = WoodTexture();
            Texture2D stone = StoneTexture();

            // Make takes tint, texture, smoothness and metallic; iron and brass are untextured
            // with metallic 0.5, the rest are wood or stone with metallic 0.
            Material frame  = Make(new Color(0.62f, 0.45f, 0.30f), wood,  0.15f, 0f);
            Material board  = Make(new Color(0.36f, 0.24f, 0.16f), wood,  0.12f, 0f);
            Material trim   = Make(new Color(0.80f, 0.60f, 0.40f), wood,  0.18f, 0f);
            Material plinth = Make(new Color(0.55f, 0.55f, 0.58f), stone, 0.08f, 0f);
            Material iron   = Make(new Color(0.20f, 0.21f, 0.24f), null,  0.45f, 0.5f);
            Material brass  = Make(new Color(0.95f, 0.72f, 0.26f), null,  0.55f, 0.5f);
            Material red    = Make(new Color(0.62f, 0.12f, 0.10f), wood,  0.20f, 0f);
            Material blue   = Make(new Color(0.14f, 0.28f, 0.50f), wood,  0.20f, 0f);
            Material bone   = Make(new Color(0.88f, 0.82f, 0.66f), wood,  0.20f, 0f);

            var rootGo = new GameObject(RootName);
            rootGo.layer = pieceLayer;
            rootGo.transform.SetParent(prefab.transform, false);
            // Everything is parented under this root, so the 0.9 scale shrinks sizes and positions
            // alike: the body top at local y 2.00 ends at 1.80 in prefab space.
            rootGo.transform.localScale = Vector3.one * Scale;
            // Must be set before any Part or Sprite call, since both parent to root.
            root = rootGo.transform;

            // Stone plinth, two raised courses under the body
            Part("PlinthLow",  PrimitiveType.Cube, new Vector3(0, 0.03f, 0), new Vector3(1.30f, 0.06f, 0.92f), Vector3.zero, plinth);
            // The lower course spans y 0 to 0.06 and the upper 0.06 to 0.12, where the body
            // starts.
            Part("PlinthHigh", PrimitiveType.Cube, new Vector3(0, 0.09f, 0), new Vector3(1.16f, 0.06f, 0.80f), Vector3.zero, plinth);

            // The body spans y 0.12 to 2.00, x ±0.50 and z ±0.25; most other offsets are measured
            // against these faces.
            Part("Body",       PrimitiveType.Cube, new Vector3(0, 1.06f, 0), new Vector3(1.00f, 1.88f, 0.50f), Vector3.zero, frame);

            // Four corner posts, slightly taller than the body.
            foreach (float sx in new[] { -1f, 1f })
            foreach (float sz in new[] { -1f, 1f })
                Part("Post", PrimitiveType.Cube, new Vector3(0.545f * sx, 1.07f, 0.30f * sz),
                    new Vector3(0.09f, 1.94f, 0.14f), Vector3.zero, board);

            // Straps span x 0.495 to 0.515, just proud of the side faces at ±0.50, at heights
            // clear of the shields' y ranges (0.58 to 1.06 and 1.28 to 1.76).
            foreach (float sx in new[] { -1f, 1f })
            {
                Part("StrapLow",  PrimitiveType.Cube, new Vector3(0.505f * sx, 0.40f, 0), new Vector3(0.02f, 0.07f, 0.52f), Vector3.zero, iron);
                Part("StrapHigh", PrimitiveType.Cube, new Vector3(0.505f * sx, 1.90f, 0), new Vector3(0.02f, 0.07f, 0.52f), Vector3.zero, iron);
            }

            // Spans y 1.99 to 2.04 over the body top at 2.00 and overhangs the body by 0.10 on
            // each side.
            Part("TopBeam", PrimitiveType.Cube, new Vector3(0, 2.015f, 0.04f), new Vector3(1.20f, 0.05f, 0.76f), Vector3.zero, board);

            // Round shields at shoulder and hip height on both sides.
            Shield( 1f, 1.52f, red,  bone, brass);
            // Colours swap between sides, so each colour sits high on one side and low on the
            // other.
            Shield( 1f, 0.82f, blue, bone, brass);
            Shield(-1f, 1.52f, blue, bone, brass);
            Shield(-1f, 0.82f, red,  bone, brass);

            // The shelf spans z 0.22 to 0.54 in front of the body; the 0.03-deep ShelfEdge at
            // 0.545 caps its front.
            Part("Shelf",     PrimitiveType.Cube, new Vector3(0, 0.965f, 0.38f), new Vector3(1.10f, 0.07f, ZReels), Vector3.zero, trim);
            Part("ShelfEdge", PrimitiveType.Cube, new Vector3(0, 0.965f, 0.545f), new Vector3(1.12f, 0.05f, 0.03f), Vector3.zero, brass);

            // Shelf arms running back to the body front.
            Part("ShelfSupportL", PrimitiveType.Cube, new Vector3(-0.42f, 0.88f, 0.40f), new Vector3(0.07f, 0.12f, 0.26f), Vector3.zero, board);
            // Supports span y 0.82 to 0.94, reaching the shelf underside at 0.93.
            Part("ShelfSupportR", PrimitiveType.Cube, new Vector3( 0.42f, 0.88f, 0.40f), new Vector3(0.07f, 0.12f, 0.26f), Vector3.zero, board);

            // Stepped gable: four tiers, each narrower than the one below.
            Part("GableStep1", PrimitiveType.Cube, new Vector3(0, 2.050f, 0), new Vector3(0.98f, 0.100f, 0.50f), Vector3.zero, frame);
            Part("GableStep2", PrimitiveType.Cube, new Vector3(0, 2.150f, 0), new Vector3(0.74f, 0.100f, 0.50f), Vector3.zero, frame);
            Part("GableStep3", PrimitiveType.Cube, new Vector3(0, 2.250f, 0), new Vector3(0.50f, 0.100f, 0.50f), Vector3.zero, frame);
            Part("GableStep4", PrimitiveType.Cube, new Vector3(0, 2.350f, 0), new Vector3(0.26f, 0.100f, 0.50f), Vector3.zero, frame);

            // Pitch is atan(0.625 / 0.78) = 38.66 degrees.
            RoofSide( 1f, board, red, trim);
            RoofSide(-1f, board, red, trim);
            // The ridge is 0.92 long in z, longer than the 0.80 roof slabs, and covers their
            // meeting line at the apex.
            Part("Ridge", PrimitiveType.Cube, new Vector3(0, 2.475f, 0), new Vector3(0.13f, 0.08f, 0.92f), Vector3.zero, iron);

            // Prow finials at both gable ends.
            Prow( 1f, board, brass, bone);
            Prow(-1f, board, brass, bone);

            // Sits on the left at x -0.60, just outside the left posts, behind the lever pivot at
            // x -0.64.
            Part("LeverPlate", PrimitiveType.Cube, new Vector3(-0.60f, 1.00f, 0.17f), new Vector3(0.05f, 0.30f, 0.12f), Vector3.zero, iron);

            // Lever: an iron arm on a pivot with a red ball at the tip.
            var leverPivot = new GameObject("LeverPivot");
            leverPivot.layer = pieceLayer;
            leverPivot.transform.SetParent(root, false);
            leverPivot.transform.localPosition = new Vector3(-0.64f, 1.00f, 0.17f);
            // A -30 degree turn about x moves the pivot's up axis to about (0, 0.87, -0.5), so the
            // lever leans back away from the player.
            leverPivot.transform.localRotation = Quaternion.Euler(-30f, 0f, 0f);
            // A Unity cylinder is 2 units tall, so y scale 0.26 at y 0.26 runs the arm from the
            // pivot to 0.52 along its axis, and the 0.12 ball at 0.54 caps the tip.
            Part("LeverArm",  PrimitiveType.Cylinder, new Vector3(0, 0.26f, 0), new Vector3(0.045f, 0.26f, 0.045f), Vector3.zero, iron, leverPivot.transform);
            Part("LeverBall", PrimitiveType.Sphere,  new Vector3(0, 0.54f, 0),  Vector3.one * 0.12f, Vector3.zero, red,  leverPivot.transform);

            // ---------------- sprite faces ---------------- //
            var sprites = SlotSprites.Instance;
            // A 180 degree turn about y turns each sprite to face the player's side at +z; the
            // back-facing copies use identity instead.
            var flip = Quaternion.Euler(0f, 180f, 0f);

            float yFront = 1.060f;
            // Centred at the body's mid-height, y 1.06.
            Sprite("FrontDecal", sprites.Front, new Vector3(0f, yFront, ZFront), flip, OrderFront);

            float yGable = 2.200f;
            Sprite("GableDecal",     sprites.Gable, new Vector3(0f, yGable, ZFront),  flip,             OrderFront);
            // The gable art appears at both ends, the back copy at -ZFront facing -z.
            Sprite("GableDecalBack", sprites.Gable, new Vector3(0f, yGable, -ZFront), Quaternion.identity, OrderFront);

            float yReels = 1.360f;

            Sprite("ReelBack", sprites.ReelBack, new Vector3(0f, yReels, ZReelBack), flip, OrderBack);

            // Reel x offsets are negated: seen from +z, root's -x is on the viewer's right, so a
            // positive art x lands on the right.
            for (int c = 0; c < 3; c++)
                Sprite("Reel" + c, sprites.Symbols[c],
                    new Vector3(-SlotArt.ReelX[c], yReels, ZReels), flip, OrderReels);

            // BulbXY holds x,y pairs, so half its length is the bulb count; x is negated as for
            // the reels and y is used as local height directly.
            for (int i = 0; i < SlotArt.BulbXY.Length / 2; i++)
                Sprite("Bulb" + i, sprites.Glow,
                    new Vector3(-SlotArt.BulbXY[i * 2], SlotArt.BulbXY[i * 2 + 1], ZBulbs),
                    flip, OrderBulbs);

            // ---------------- jackpot sign ---------------- //
            Material sign = Make(new Color(0.05f, 0.045f, 0.04f), wood, 0.10f, 0f);

            // The sign is centred at y 3.20 and z 0.47, above the prow heads and forward of the
            // body front.
            const float SignCenterY = 3.20f;
            const float SignZ = 0.47f;
            const float SignDepth = 0.05f;

            // Slim posts carrying the sign, with the side bars of the brass frame.
            foreach (float sx in new[] { -1f, 1f })
            {
                // Each post runs from y 2.1 up to the board's bottom edge: height 3.20 - 0.15 -
                // 2.1 = 0.95, centre (2.1 + 3.05) / 2 = 2.575.
                Part("SignPost", PrimitiveType.Cube, new Vector3(0.42f * sx, (2.1f + SignCenterY - 0.15f) / 2f, SignZ),
                    new Vector3(0.06f, SignCenterY - 0.15f - 2.1f, 0.06f), Vector3.zero, board);
                // Frame bars are 0.25 deep against the board's 0.05, so they reach 0.125 in front
                // of and behind SignZ and enclose the sprites at ±0.095.
                Part("SignFrameSide", PrimitiveType.Cube, new Vector3(0.555f * sx, SignCenterY, SignZ), new Vector3(0.035f, 0.365f, FrontZ), Vector3.zero, brass);
            }

            // The board's edges are at x ±0.54 and y 3.05 to 3.35; the frame bars at ±0.555 and
            // ±0.165 straddle those edges.
            Part("SignBoard", PrimitiveType.Cube, new Vector3(0f, SignCenterY, SignZ), new Vector3(1.08f, 0.30f, SignDepth), Vector3.zero, sign);
            Part("SignFrameTop", PrimitiveType.Cube, new Vector3(0f, SignCenterY + 0.165f, SignZ), new Vector3(1.145f, 0.035f, FrontZ), Vector3.zero, brass);
            Part("SignFrameBottom", PrimitiveType.Cube, new Vector3(0f, SignCenterY - 0.165f, SignZ), new Vector3(1.145f, 0.035f, FrontZ), Vector3.zero, brass);

            // The jackpot icon and digits are shown on both faces of the sign.
            float signNear = SignZ + 0.095f;
            float signFar  = SignZ - 0.095f;
            var iconFront = Sprite("JackpotIconFront", sprites.Symbols[4],
                new Vector3(0f, SignCenterY, signNear), flip, OrderBulbs);
            var iconBack = Sprite("JackpotIconBack", sprites.Symbols[4],
                new Vector3(0f, SignCenterY, signFar), Quaternion.identity, OrderBulbs);
            // Both icons get the same uniform scale; the digit sprites keep scale 1.
            iconFront.transform.localScale = iconBack.transform.localScale = Vector3.one * 0.82608694f;

            // Ten digit sprites per face start stacked at the sign centre showing cell 0; Build
            // never moves or changes them after this.
            for (int i = 0; i < 10; i++)
            {
                Sprite("JackpotFront" + i, DigitSprites.Instance.Cells[0],
                    new Vector3(0f, SignCenterY, signNear), flip, OrderBulbs);
                Sprite("JackpotBack" + i, DigitSprites.Instance.Cells[0],
                    new Vector3(0f, SignCenterY, signFar), Quaternion.identity, OrderBulbs);
            }

            // Warm glow in front of the reels.
            var lightGo = new GameObject("GlowLight") { layer = pieceLayer };
            lightGo.transform.SetParent(root, false);
            // Sits 0.75 in front of the body centre at about reel height, 1.35 against the reels'
            // 1.36.
            lightGo.transform.localPosition = new Vector3(0f, 1.35f, 0.75f);
            var light = lightGo.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(1f, 0.72f, 0.38f);
            light.range = 6.5f;
            light.intensity = 1f;
            // ForcePixel has Unity light with this light per pixel regardless of the quality
            // setting's pixel light count.
            light.renderMode = LightRenderMode.ForcePixel;
            light.shadows = LightShadows.None;

            // Softer fill light above and in front of the cabinet.
            var fillGo = new GameObject("AmbientLight") { layer = pieceLayer };
            fillGo.transform.SetParent(root, false);
            fillGo.transform.localPosition = new Vector3(0f, 2.5f, 1.3f);
            var fill = fillGo.AddComponent<Light>();
            fill.type = LightType.Point;
            fill.color = new Color(1f, 0.78f, 0.5f);
            fill.range = 7f;
            fill.intensity = 1.4f;
            fill.renderMode = LightRenderMode.ForcePixel;
            fill.shadows = LightShadows.None;

            // The cabinet's one collider spans y 0 to 2.60, x ±0.66 and z ±0.46, matching the
            // lower plinth's 0.92 depth and just exceeding its 1.30 width, before the root's 0.9
            // scale.
            var colGo = new GameObject("Collider") { layer = pieceLayer };
            colGo.transform.SetParent(root, false);
            var col = colGo.AddComponent<BoxCollider>();
            col.center = new Vector3(0f, 1.30f, 0f);
            col.size = new Vector3(1.32f, 2.60f, 0.92f);

            // Added only after every child object has been created.
            rootGo.AddComponent<SlotMachineVisuals>();
            rootGo.AddComponent<SlotAmbience>();
            rootGo.AddComponent<JackpotDisplay>();
        }

        /// <summary>
        /// Returns a new material on each call. With no shader it copies the table material and
        /// retints it, or, when the prefab had no material either, returns a Sprites/Default
        /// material with no tint or texture; both fallback paths ignore texture, smoothness and
        /// metallic.
        /// </summary>
        private static Material Make(Color color, Texture2D texture, float smoothness, float metallic)
        {
            if (shader == null)
            {
                // Without a Standard shader, copy the table's own material.
                if (fallbackMaterial == null) return new Material(Shader.Find("Sprites/Default"));
                return new Material(fallbackMaterial) { color = color };
            }

            var mat = new Material(shader);
            mat.color = color;
            if (texture != null) mat.mainTexture = texture;
            // Guarded because Legacy Shaders/Diffuse, the second shader tried, has neither
            // _Glossiness nor _Metallic.
            if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", smoothness);
            if (mat.HasProperty("_Metallic"))   mat.SetFloat("_Metallic", metallic);
            return mat;
        }

        /// <summary>128x128 grey bitmap: vertical grain with a per-plank tone and a
        /// darker plank seam every 32 columns.</summary>
        private static Texture2D WoodTexture()
        {
            const int size = 128;
            var t = new Texture2D(size, size, TextureFormat.RGBA32, true);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Each 32-column band is one plank, four across. tone is 0.85 plus up to 0.10
                    // of noise keyed only on the plank index, so it is constant within a plank;
                    // grain adds up to 0.30, so c ranges from about 0.60 to 0.95 before seams.
                    int plank = x / 32;
                    float tone = 0.9f + 0.1f * Mathf.PerlinNoise(plank * 5.3f, 0.5f) - 0.05f;
                    // Stretching y by 0.012 makes the first noise vary slowly upward, so streaks
                    // run vertically; the second term adds finer streaks.
                    float grain = Mathf.PerlinNoise(x * 0.1f + plank * 7f, y * 0.012f) * 0.22f
                                + Mathf.PerlinNoise(x * 0.7f, y * 0.035f) * 0.08f;
                    float c = tone * (0.7f + grain);
                    // The first and last column of each plank drop to 55% to mark the seam.
                    if (x % 32 == 0 || x % 32 == 31) c *= 0.55f;
                    c = Mathf.Clamp01(c);
                    t.SetPixel(x, y, new Color(c, c, c, 1f));
                }
            }
            t.wrapMode = TextureWrapMode.Repeat;
            // Apply uploads the pixels and, as the texture was created with mipmaps, rebuilds
            // them.
            t.Apply();
            return t;
        }

        /// <summary>128x128 block-fitted ashlar: 64x32 blocks, alternate courses
        /// offset by 32, darker joints.</summary>
        private static Texture2D StoneTexture()
        {
            const int size = 128;
            var t = new Texture2D(size, size, TextureFormat.RGBA32, true);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // tone ranges from 0.62 to 1.00, mixing a broad and a fine noise layer.
                    float tone = 0.62f
                               + 0.30f * Mathf.PerlinNoise(x * 0.09f + 3f, y * 0.09f + 9f)
                               + 0.08f * Mathf.PerlinNoise(x * 0.6f, y * 0.6f);
                    int course = y / 32;
                    // Odd courses shift by 32 pixels, so vertical joints fall at x 0 and 64 on
                    // even courses and x 32 and 96 on odd ones; rows at each multiple of 32 are
                    // the bed joints, and all joints drop to 60%.
                    int bx = (x + (course % 2) * 32) % 64;
                    if (y % 32 == 0 || bx == 0) tone *= 0.60f;
                    t.SetPixel(x, y, new Color(tone, tone, tone, 1f));
                }
            }
            t.wrapMode = TextureWrapMode.Repeat;
            t.Apply();
            return t;
        }

        /// <summary>
        /// Round shield on the side of the cabinet. Unity's cylinder axis is y, so a
        /// 90 degree turn about z makes the disc face along x.
        /// </summary>
        private static void Shield(float side, float y, Material face, Material rim, Material boss)
        {
            // Discs are 0.02 thick (cylinder height 2 times 0.01). The face sits 0.012 further out
            // than the rim and is 0.06 narrower, leaving a 0.03 rim ring; the boss sits beyond
            // both at 0.545.
            var edge = new Vector3(0f, 0f, 90f);
            Part("ShieldRim",  PrimitiveType.Cylinder, new Vector3(0.515f * side, y, -0.08f), new Vector3(0.48f, 0.01f, 0.48f), edge, rim);
            Part("ShieldFace", PrimitiveType.Cylinder, new Vector3(0.527f * side, y, -0.08f), new Vector3(0.42f, 0.01f, 0.42f), edge, face);
            Part("ShieldBoss", PrimitiveType.Sphere,   new Vector3(0.545f * side, y, -0.08f), new Vector3(0.09f, 0.09f, 0.09f), Vector3.zero, boss);
        }

        /// <summary>
        /// One sloping roof side: a slab, a row of alternating shingles on top of it
        /// and a bargeboard at each gable end.
        /// </summary>
        private static void RoofSide(float side, Material slab, Material shingle, Material board)
        {
            // downSlope and normal are perpendicular and about unit length (0.78² + 0.625² ≈ 1);
            // for side 1, the -38.66 degree turn about z carries a cube's x axis onto (0.78,
            // -0.625), along downSlope.
            var baseAt = new Vector3(0.269f * side, 2.223f, 0f);
            var downSlope = new Vector3(0.78f * side, -0.625f, 0f);
            var normal = new Vector3(0.625f * side, 0.78f, 0f);
            var pitch = new Vector3(0f, 0f, -38.66f * side);

            Part("Roof", PrimitiveType.Cube, baseAt,
                new Vector3(0.86f, 0.06f, 0.8f), pitch, slab);

            // Shingle runs along the slope alternate between the two materials.
            for (int i = -3; i <= 3; i++)
            {
                // Seven shingles, i from -3 to 3, are spaced 0.115 along the slope, covering
                // ±0.345 of the slab's ±0.43, and raised 0.04 along the normal.
                var position = baseAt + downSlope * (i * 0.115f) + normal * 0.040f;
                // (i & 1) is 0 for -2, 0 and 2 and 1 for the odd values, negative ones included,
                // so three strips take the shingle material and four the slab material.
                Part("Shingle", PrimitiveType.Cube, position,
                    new Vector3(0.075f, 0.025f, 0.8f), pitch, (i & 1) == 0 ? shingle : slab);
            }

            foreach (float end in new[] { -1f, 1f })
            {
                // Bargeboards sit at z ±0.41, just past the slab's ends at ±0.40, raised 0.015
                // along the normal.
                Part("Bargeboard", PrimitiveType.Cube,
                    baseAt + normal * 0.015f + new Vector3(0f, 0f, 0.41f * end),
                    new Vector3(0.92f, 0.085f, 0.045f), pitch, board);
            }
        }

        /// <summary>
        /// dir picks the gable end along z. The neck cylinders tilt 15, 45 then 75 degrees about x
        /// toward that end, so the neck curls outward to the head at z 0.75; eyes and horns are
        /// mirrored across x by sx.
        /// </summary>
        private static void Prow(float dir, Material wood, Material gold, Material eye)
        {
            Part("ProwNeck1", PrimitiveType.Cylinder, new Vector3(0, 2.55f, 0.47f * dir),
                new Vector3(0.075f, 0.075f, 0.075f), new Vector3(15f * dir, 0, 0), wood);
            Part("ProwNeck2", PrimitiveType.Cylinder, new Vector3(0, 2.63f, 0.54f * dir),
                new Vector3(0.070f, 0.070f, 0.070f), new Vector3(45f * dir, 0, 0), wood);
            Part("ProwNeck3", PrimitiveType.Cylinder, new Vector3(0, 2.68f, 0.62f * dir),
                new Vector3(0.065f, 0.065f, 0.065f), new Vector3(75f * dir, 0, 0), wood);
            Part("ProwHead", PrimitiveType.Sphere, new Vector3(0, 2.69f, 0.75f * dir),
                new Vector3(0.11f, 0.10f, 0.22f), Vector3.zero, gold);
            foreach (float sx in new[] { -1f, 1f })
            {
                Part("ProwEye", PrimitiveType.Sphere, new Vector3(0.05f * sx, 2.72f, 0.71f * dir),
                    Vector3.one * 0.028f, Vector3.zero, eye);
                Part("ProwHorn", PrimitiveType.Cylinder, new Vector3(0.05f * sx, 2.78f, 0.66f * dir),
                    new Vector3(0.022f, 0.050f, 0.022f), new Vector3(-20f * dir, 0, -25f * sx), gold);
            }
        }

        /// <summary>
        /// Strips the collider CreatePrimitive adds and parents to root unless another parent is
        /// passed; position, rotation and scale are local to that parent. Materials are assigned as
        /// sharedMaterial, so every part given the same Make result shares one instance.
        /// </summary>
        private static GameObject Part(string name, PrimitiveType type, Vector3 pos,
                                       Vector3 scale, Vector3 euler, Material mat,
                                       Transform parent = null)
        {
            var go = GameObject.CreatePrimitive(type);
            go.name = name;
            go.layer = pieceLayer;
            var c = go.GetComponent<Collider>();
            if (c != null) Object.DestroyImmediate(c);

            go.transform.SetParent(parent != null ? parent : root, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = Quaternion.Euler(euler);
            go.transform.localScale = scale;

            var r = go.GetComponent<Renderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            return go;
        }

        /// <summary>
        /// Always parents to root; sprites neither cast nor receive shadows, and sortingOrder
        /// together with the small z offsets decides their overlap.
        /// </summary>
        private static SpriteRenderer Sprite(string name, Sprite sprite,
                                             Vector3 pos, Quaternion rot, int order)
        {
            var go = new GameObject(name) { layer = pieceLayer };
            go.transform.SetParent(root, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = rot;

            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.sortingOrder = order;
            sr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            sr.receiveShadows = false;
            return sr;
        }
    }
}
