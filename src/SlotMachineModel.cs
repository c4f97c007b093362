/*
 * Builds a slot machine's visible cabinet in code under a given prefab. Build hides the prefab's
 * renderers, deletes its colliders, creates a root scaled to 0.9, and then places primitives and
 * sprites under that root in root-local coordinates. It finishes with two point lights, one box
 * collider and three behaviour components. The helpers read static fields that Build sets first
 * (the layer, the root, the chosen shader and a fallback material), so Part, Sprite, Link and Make
 * work as intended only when called from Build after those are set. Link, Shield, RoofSide, Prow
 * and CoinTray all go through Part, while flat artwork from SlotSprites and DigitSprites goes
 * through Sprite.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// The slot machine's physical model. The prefab's own renderers are hidden and its colliders removed;
    /// the cabinet is then built from primitives and sprites under a scaled-down root.
    /// </summary>
    public static partial class SlotMachineModel
    {
        public const string RootName = "SlotMachineVisual";

        /// <summary>
        /// Applied once, as the root's localScale, so every position and size below is shrunk
        /// together; the box collider is shrunk the same way.
        /// </summary>
        private const float Scale = 0.9f;

        /// <summary>
        /// Sorting orders for the sprite renderers, from back to front: within the same sorting
        /// layer a higher order draws over a lower one. They are internal, so other code in the
        /// assembly can read them.
        /// </summary>
        internal const int OrderBack = 10;
        internal const int OrderReels = 20;
        internal const int OrderFront = 30;
        internal const int OrderBulbs = 40;

        /// <summary>
        /// The body cube is 0.5 deep and centred at z = 0, so its front face is at z = 0.25. The Z
        /// values below step outward from that face (0.31, 0.32, 0.335, 0.345), stacking the reel
        /// backing, reels, front decal and bulbs in separate planes in front of the wood.
        /// </summary>
        private const float FrontZ = 0.25f;
        private const float ZReelBack = 0.31f;
        private const float ZReels = 0.32f;
        private const float ZFront = 0.335f;
        private const float ZBulbs = 0.345f;

        /// <summary>
        /// Shared state filled in by Build and read by Part, Sprite and Make. A second call to
        /// Build overwrites all four.
        /// </summary>
        private static int pieceLayer;
        private static Transform root;
        private static Shader shader;
        private static Material fallbackMaterial;

        public static void Build(GameObject prefab)
        {
            // NameToLayer returns -1 when no layer has that name, so the model then falls back to
            // layer 0.
            pieceLayer = LayerMask.NameToLayer("piece");
            if (pieceLayer < 0)
            {
                pieceLayer = 0;
            }

            // The first non-null shared material on the prefab is kept. Make copies it when no lit
            // shader can be found.
            Material woodBase = null;
            foreach (Renderer r in prefab.GetComponentsInChildren<Renderer>(true))
            {
                if (woodBase == null && r.sharedMaterial != null)
                {
                    woodBase = r.sharedMaterial;
                }
                // Renderers are only disabled, not destroyed, so the prefab's own meshes stay on
                // the object but are not drawn.
                r.enabled = false;
            }

            foreach (Collider c in prefab.GetComponentsInChildren<Collider>(true))
            {
                // DestroyImmediate removes each collider at once rather than at the end of the
                // frame. The single box collider added near the end of Build takes their place.
                Object.DestroyImmediate(c);
            }

            // Shader.Find returns null for a name it cannot load, so Standard is tried first and
            // then the legacy diffuse shader. If both fail, shader stays null and Make switches to
            // copying fallbackMaterial.
            shader = Shader.Find("Standard");
            if (shader == null)
            {
                shader = Shader.Find("Legacy Shaders/Diffuse");
            }
            if (shader == null)
            {
                CasinoPlugin.Log.LogWarning("Slot machine: no Standard shader found, falling back to the table's own material.");
            }
            fallbackMaterial = woodBase;

            // The wood texture is greyscale, so each Make call below tints it through the material
            // colour; materials given null keep a plain colour.
            Texture2D wood = WoodTexture();
            Material stained = Make(new Color(0.62f, 0.45f, 0.3f), wood, 0.15f, 0f);
            Material stainedDark = Make(new Color(0.36f, 0.24f, 0.16f), wood, 0.12f, 0f);
            Material stainedLight = Make(new Color(0.8f, 0.6f, 0.4f), wood, 0.18f, 0f);
            Material iron = Make(new Color(0.2f, 0.21f, 0.24f), null, 0.45f, 0.5f);
            Material brass = Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);
            Material red = Make(new Color(0.62f, 0.12f, 0.1f), wood, 0.2f, 0f);
            Material blue = Make(new Color(0.14f, 0.28f, 0.5f), wood, 0.2f, 0f);
            Material gilt = Make(new Color(0.88f, 0.82f, 0.66f), wood, 0.2f, 0f);
            // The swing arm is leather-wrapped wood grip, not brass.
            Material leather = Make(new Color(0.34f, 0.13f, 0.1f), TableModelKit.LeatherTexture(), 0.35f, 0f);
            Material burnt = Make(new Color(0.42f, 0.28f, 0.12f), null, 0.5f, 0.6f);

            // Every piece below is a child of this root, which sits at the prefab's origin in its
            // local space. Its scale of 0.9 scales them all.
            GameObject rootObject = new GameObject(RootName);
            rootObject.layer = pieceLayer;
            rootObject.transform.SetParent(prefab.transform, false);
            rootObject.transform.localScale = Vector3.one * Scale;
            root = rootObject.transform;

            // The base, and the four claw-feet gripping it, their talons clutching.
            Part("PlinthLow", PrimitiveType.Cube, new Vector3(0f, 0.045f, 0f), new Vector3(1.24f, 0.07f, 0.86f), Vector3.zero, stainedDark);
            Part("PlinthHigh", PrimitiveType.Cube, new Vector3(0f, 0.105f, 0f), new Vector3(1.14f, 0.05f, 0.78f), Vector3.zero, stained);
            // In the first loop sx picks the z = ±0.43 edge for mouldings running along X; in the
            // second it picks the x = ±0.62 edge for mouldings running along Z. Together they form
            // a brass rectangle around the plinth.
            foreach (float sx in new[] { -1f, 1f })
            {
                Link("PlinthMoulding", new Vector3(-0.62f, 0.082f, 0.43f * sx), new Vector3(0.62f, 0.082f, 0.43f * sx), 0.018f, brass);
            }
            foreach (float sx in new[] { -1f, 1f })
            {
                Link("PlinthMoulding", new Vector3(0.62f * sx, 0.082f, -0.43f), new Vector3(0.62f * sx, 0.082f, 0.43f), 0.018f, brass);
            }
            foreach (float fx in new[] { -1f, 1f })
            {
                foreach (float fz in new[] { -1f, 1f })
                {
                    // The ball's centre height equals its radius (0.09 diameter / 2), so it rests
                    // on the floor at y = 0.
                    Vector3 ball = new Vector3(0.58f * fx, 0.045f, 0.4f * fz);
                    Part("ClawBall", PrimitiveType.Sphere, ball, Vector3.one * 0.09f, Vector3.zero, brass);
                    foreach (float splay in new[] { -50f, 0f, 50f })
                    {
                        Quaternion spread = Quaternion.Euler(0f, splay, 0f);
                        // The outward direction is the corner's diagonal, for example (1,0,1)
                        // normalized, turned by -50°, 0° and 50° about Y, giving three talons
                        // fanned around each corner. Each talon runs from 0.045 out and 0.03 up to
                        // 0.075 out and 0.04 down.
                        Vector3 outward = spread * new Vector3(fx, 0f, fz).normalized;
                        Link("Talon", ball + outward * 0.045f + Vector3.up * 0.03f, ball + outward * 0.075f - Vector3.up * 0.04f, 0.022f, burnt);
                    }
                }
            }

            // The body and the cabinet posts rising to the gable with their bands, finials and piping, and
            // the iron straps across the sides.
            Part("Body", PrimitiveType.Cube, new Vector3(0f, 1.06f, 0f), new Vector3(1f, 1.88f, 0.5f), Vector3.zero, stained);
            foreach (float sx in new[] { -1f, 1f })
            {
                foreach (float sz in new[] { -1f, 1f })
                {
                    Part("Post", PrimitiveType.Cube, new Vector3(0.545f * sx, 1.07f, 0.3f * sz), new Vector3(0.09f, 1.94f, 0.14f), Vector3.zero, stainedDark);
                    foreach (float y in new[] { 0.22f, 0.62f, 1.10f, 1.66f, 1.98f })
                    {
                        // At x 0.55 and 0.095 wide, each band is slightly wider than the post
                        // (0.545, 0.09 wide), so it wraps the post instead of hiding inside it.
                        Part("PostBand", PrimitiveType.Cube, new Vector3(0.55f * sx, y, 0.3f * sz), new Vector3(0.095f, 0.035f, 0.155f), Vector3.zero, brass);
                    }
                    // Only the two posts on the +Z side, the side carrying the decals, get a
                    // finial and vertical piping.
                    if (sz > 0f)
                    {
                        Part("PostFinial", PrimitiveType.Sphere, new Vector3(0.545f * sx, 2.1f, 0.3f), Vector3.one * 0.085f, Vector3.zero, brass);
                        Link("Piping", new Vector3(0.511f * sx, 0.14f, 0.374f), new Vector3(0.511f * sx, 1.99f, 0.374f), 0.02f, brass);
                    }
                }
            }
            foreach (float sx in new[] { -1f, 1f })
            {
                // Body half-width is 0.5, so straps at x = ±0.505 and 0.02 thick sit just on the
                // side faces.
                Part("StrapLow", PrimitiveType.Cube, new Vector3(0.505f * sx, 0.4f, 0f), new Vector3(0.02f, 0.07f, 0.52f), Vector3.zero, iron);
                Part("StrapHigh", PrimitiveType.Cube, new Vector3(0.505f * sx, 1.9f, 0f), new Vector3(0.02f, 0.07f, 0.52f), Vector3.zero, iron);
            }

            // The cornice along the top, its gold piping, and the shields on either side.
            Part("TopBeam", PrimitiveType.Cube, new Vector3(0f, 2.015f, 0.04f), new Vector3(1.2f, 0.05f, 0.76f), Vector3.zero, stainedDark);
            Link("Piping", new Vector3(-0.6f, 1.988f, 0.425f), new Vector3(0.6f, 1.988f, 0.425f), 0.02f, brass);
            // Each side gets two shields at heights 1.52 and 0.82. The colours are swapped between
            // the sides, so red is on top at +X and blue is on top at -X.
            Shield(1f, 1.52f, red, gilt, brass);
            Shield(1f, 0.82f, blue, gilt, brass);
            Shield(-1f, 1.52f, blue, gilt, brass);
            Shield(-1f, 0.82f, red, gilt, brass);

            // The shelf the player stands at.
            Part("Shelf", PrimitiveType.Cube, new Vector3(0f, 0.965f, 0.36f), new Vector3(1.1f, 0.07f, 0.28f), Vector3.zero, stainedLight);

            // The armrest along the shelf's front: a horizontal wrapped grip with a brass cap at each end,
            // studded along its length.
            Part("Armrest", PrimitiveType.Cylinder, new Vector3(0f, 0.962f, 0.52f), new Vector3(0.085f, 0.55f, 0.085f), new Vector3(0f, 0f, 90f), leather);
            foreach (float side in new[] { -1f, 1f })
            {
                Part("ArmrestCap", PrimitiveType.Sphere, new Vector3(0.555f * side, 0.962f, 0.52f), Vector3.one * 0.1f, Vector3.zero, brass);
                // The studs are placed at 0.105, 0.21, 0.315 and 0.42 on each side, plus the
                // centre stud below, making nine in all. Their y of 1.003 is near the top of the
                // grip (0.962 plus 0.0425 radius).
                for (int i = 1; i <= 4; i++)
                {
                    Part("ArmrestStud", PrimitiveType.Sphere, new Vector3(0.105f * i * side, 1.003f, 0.52f), Vector3.one * 0.02f, Vector3.zero, brass);
                }
            }
            // The centre stud, and the brass rail running beneath the grip.
            Part("ArmrestStud", PrimitiveType.Sphere, new Vector3(0f, 1.003f, 0.52f), Vector3.one * 0.02f, Vector3.zero, brass);
            Link("ArmrestRail", new Vector3(-0.55f, 0.912f, 0.548f), new Vector3(0.55f, 0.912f, 0.548f), 0.02f, brass);

            CoinTray(burnt, brass);

            Part("ShelfSupportL", PrimitiveType.Cube, new Vector3(-0.42f, 0.88f, 0.4f), new Vector3(0.07f, 0.12f, 0.26f), Vector3.zero, stainedDark);
            Part("ShelfSupportR", PrimitiveType.Cube, new Vector3(0.42f, 0.88f, 0.4f), new Vector3(0.07f, 0.12f, 0.26f), Vector3.zero, stainedDark);

            // The gable, stepping up in four slabs, the two roof slopes meeting at the ridge, and a carved
            // prow at each end.
            Part("GableStep1", PrimitiveType.Cube, new Vector3(0f, 2.05f, 0f), new Vector3(0.98f, 0.1f, 0.5f), Vector3.zero, stained);
            Part("GableStep2", PrimitiveType.Cube, new Vector3(0f, 2.15f, 0f), new Vector3(0.74f, 0.1f, 0.5f), Vector3.zero, stained);
            Part("GableStep3", PrimitiveType.Cube, new Vector3(0f, 2.25f, 0f), new Vector3(0.5f, 0.1f, 0.5f), Vector3.zero, stained);
            Part("GableStep4", PrimitiveType.Cube, new Vector3(0f, 2.35f, 0f), new Vector3(0.26f, 0.1f, 0.5f), Vector3.zero, stained);
            // RoofSide is given the dark wood for the slab, red for alternate shingles and light
            // wood for the bargeboards.
            RoofSide(1f, stainedDark, red, stainedLight);
            RoofSide(-1f, stainedDark, red, stainedLight);
            Part("Ridge", PrimitiveType.Cube, new Vector3(0f, 2.475f, 0f), new Vector3(0.13f, 0.08f, 0.92f), Vector3.zero, iron);
            Prow(1f, stainedDark, brass, gilt);
            Prow(-1f, stainedDark, brass, gilt);

            // The lever: plate on the housing, studs in it, a boss at its base, a brass column on a rotated
            // pivot, and a glowing red ball at the tip.
            Part("LeverPlate", PrimitiveType.Cube, new Vector3(-0.585f, 1f, 0.17f), new Vector3(0.05f, 0.36f, 0.16f), Vector3.zero, stainedDark);
            foreach (float y in new[] { -0.15f, 0.15f })
            {
                Part("LeverStud", PrimitiveType.Sphere, new Vector3(-0.612f, 1f + y, 0.17f), Vector3.one * 0.03f, Vector3.zero, brass);
            }
            Part("LeverBoss", PrimitiveType.Cylinder, new Vector3(-0.625f, 1f, 0.17f), new Vector3(0.15f, 0.03f, 0.15f), new Vector3(0f, 0f, 90f), brass);
            // The lever's arm, bands, collar and ball are parented to this transform and placed
            // along its local Y. Rotating this one object therefore tilts the whole lever about
            // its base; here it leans -30° about X.
            GameObject pivot = new GameObject("LeverPivot");
            pivot.layer = pieceLayer;
            pivot.transform.SetParent(root, false);
            pivot.transform.localPosition = new Vector3(-0.64f, 1f, 0.17f);
            pivot.transform.localRotation = Quaternion.Euler(-30f, 0f, 0f);
            // The arm spans 0 to 0.52 along the pivot's Y (centre 0.26, half-height 0.26). The
            // collar at 0.505 and the ball centred at 0.57 cap its end.
            Part("LeverArm", PrimitiveType.Cylinder, new Vector3(0f, 0.26f, 0f), new Vector3(0.04f, 0.26f, 0.04f), Vector3.zero, brass, pivot.transform);
            // Bands wound along the column, alternately tilted, and a brass collar beneath the ball.
            for (int i = 0; i < 5; i++)
            {
                // The five bands sit at 0.08, 0.16, 0.24, 0.32 and 0.40, tilted +14° on even
                // indices and -14° on odd ones.
                Part("LeverBand", PrimitiveType.Cylinder, new Vector3(0f, 0.08f + 0.08f * i, 0f), new Vector3(0.052f, 0.011f, 0.052f), new Vector3(0f, 0f, i % 2 == 0 ? 14f : -14f), burnt, pivot.transform);
            }
            Part("LeverCollar", PrimitiveType.Cylinder, new Vector3(0f, 0.505f, 0f), new Vector3(0.07f, 0.015f, 0.07f), Vector3.zero, brass, pivot.transform);
            Part("LeverBall", PrimitiveType.Sphere, new Vector3(0f, 0.57f, 0f), Vector3.one * 0.13f, Vector3.zero, GlowingGlass(new Color(1f, 0.2f, 0.14f), red), pivot.transform);

            // The decals on the front and on both faces of the gable, the reels, and the bulbs.
            SlotSprites sprites = SlotSprites.Instance;
            // With a 180° turn about Y, a sprite faces the +Z side, where the front decals sit.
            // From there root +X is on the viewer's left, which is why the SlotArt X values below
            // are negated.
            Quaternion faceBack = Quaternion.Euler(0f, 180f, 0f);

            float bodyY = 1.06f;
            Sprite("FrontDecal", sprites.Front, new Vector3(0f, bodyY, ZFront), faceBack, OrderFront);

            float gableY = 2.2f;
            Sprite("GableDecal", sprites.Gable, new Vector3(0f, gableY, ZFront), faceBack, OrderFront);
            // The back gable decal keeps identity rotation and sits at -ZFront, so it faces out of
            // the -Z side with no mirroring.
            Sprite("GableDecalBack", sprites.Gable, new Vector3(0f, gableY, -ZFront), Quaternion.identity, OrderFront);

            float reelsY = 1.36f;
            Sprite("ReelBack", sprites.ReelBack, new Vector3(0f, reelsY, ZReelBack), faceBack, OrderBack);
            for (int i = 0; i < 3; i++)
            {
                // One reel renderer per index 0..2, named Reel0, Reel1 and Reel2, each showing the
                // matching entry of sprites.Symbols.
                Sprite("Reel" + i, sprites.Symbols[i], new Vector3(-SlotArt.ReelX[i], reelsY, ZReels), faceBack, OrderReels);
            }

            // BulbXY holds flat x,y pairs, so its length / 2 is the bulb count. Index i*2 is x
            // (negated for the +Z facing) and i*2+1 is y.
            for (int i = 0; i < SlotArt.BulbXY.Length / 2; i++)
            {
                Sprite("Bulb" + i, sprites.Glow, new Vector3(-SlotArt.BulbXY[i * 2], SlotArt.BulbXY[i * 2 + 1], ZBulbs), faceBack, OrderBulbs);
            }

            // The sign board above the machine, on two posts, with the jackpot medallion and count on both
            // faces.
            Material signBack = Make(new Color(0.05f, 0.045f, 0.04f), wood, 0.1f, 0f);
            float postX = 0.42f;
            float signY = 3.2f;
            float plateCenterZ = 0.47f;

            // The support posts, from the top of the gable up to the board, banded in brass, with a frame at
            // each end of the board and a boss at its upper corners.
            foreach (float px in new[] { -1f, 1f })
            {
                float postBottom = 2.1f;
                // The posts run from 2.1 to 3.05, where 3.05 is the board's lower edge (3.2 -
                // 0.15). That gives a centre of 2.575 and a Y scale of 0.475, because the cylinder
                // primitive is 2 units tall.
                float postTop = signY - 0.15f;
                Part("SignPost", PrimitiveType.Cylinder, new Vector3(postX * px, (postBottom + postTop) / 2f, plateCenterZ), new Vector3(0.07f, (postTop - postBottom) / 2f, 0.07f), Vector3.zero, stainedDark);
                for (int i = 1; i <= 3; i++)
                {
                    // The three bands fall at the quarter points of the post: 2.3375, 2.575 and
                    // 2.8125.
                    Part("SignPostBand", PrimitiveType.Cylinder, new Vector3(postX * px, postBottom + (postTop - postBottom) * i / 4f, plateCenterZ), new Vector3(0.085f, 0.012f, 0.085f), Vector3.zero, brass);
                }
                // FrontZ (0.25) is reused here as the frame's depth, making it much deeper than
                // the 0.05 board. The brass therefore stands out on both faces.
                Part("SignFrameSide", PrimitiveType.Cube, new Vector3(0.555f * px, signY, plateCenterZ), new Vector3(0.035f, 0.365f, FrontZ), Vector3.zero, brass);
                Part("SignCorner", PrimitiveType.Sphere, new Vector3(0.555f * px, signY + 0.18f, plateCenterZ), Vector3.one * 0.07f, Vector3.zero, brass);
            }

            // A brass arch between the posts, its crown meeting the board's lower edge.
            float archRadius = 0.42f;
            // archBase is 3.2 - 0.15 - 0.42 = 2.63. At angle π/2 the arch reaches 2.63 + 0.42 =
            // 3.05, the board's lower edge, and its ends at x = ±0.42 meet the two posts.
            float archBase = signY - 0.15f - archRadius;
            Vector3 archFrom = new Vector3(archRadius, archBase, plateCenterZ);
            // A half circle is drawn as 14 straight Link segments, each from the previous endpoint
            // to the point at angle π·i/14. It starts at angle 0 on the +X side and ends at π on
            // the -X side.
            for (int i = 1; i <= 14; i++)
            {
                float angle = Mathf.PI * i / 14f;
                Vector3 archTo = new Vector3(archRadius * Mathf.Cos(angle), archBase + archRadius * Mathf.Sin(angle), plateCenterZ);
                Link("SignArch", archFrom, archTo, 0.035f, brass);
                archFrom = archTo;
            }

            // The crest on top of the board.
            float crestY = signY + 0.21f;
            Part("SignCrestBase", PrimitiveType.Cylinder, new Vector3(0f, crestY, plateCenterZ), new Vector3(0.12f, 0.03f, 0.12f), Vector3.zero, brass);
            Part("SignCrest", PrimitiveType.Sphere, new Vector3(0f, crestY + 0.08f, plateCenterZ), new Vector3(0.11f, 0.13f, 0.11f), Vector3.zero, brass);

            Part("SignBoard", PrimitiveType.Cube, new Vector3(0f, signY, plateCenterZ), new Vector3(1.08f, 0.3f, 0.05f), Vector3.zero, signBack);
            // Gold frame pieces along the board's top and bottom.
            Part("SignFrameTop", PrimitiveType.Cube, new Vector3(0f, signY + 0.165f, plateCenterZ), new Vector3(1.145f, 0.035f, FrontZ), Vector3.zero, brass);
            Part("SignFrameBottom", PrimitiveType.Cube, new Vector3(0f, signY - 0.165f, plateCenterZ), new Vector3(1.145f, 0.035f, FrontZ), Vector3.zero, brass);

            // Front and back sprites are set 0.095 either side of the board's centre, well clear
            // of its 0.025 half-depth.
            float medallionFront = plateCenterZ + 0.095f;
            float medallionBack = plateCenterZ - 0.095f;
            SpriteRenderer medallion = Sprite("JackpotIconFront", sprites.Symbols[4], new Vector3(0f, signY, medallionFront), faceBack, OrderBulbs);
            SpriteRenderer medallionBackRenderer = Sprite("JackpotIconBack", sprites.Symbols[4], new Vector3(0f, signY, medallionBack), Quaternion.identity, OrderBulbs);
            medallion.transform.localScale = medallionBackRenderer.transform.localScale = Vector3.one * 0.82608694f;

            // Ten digit renderers are made per face, named JackpotFront0..9 and JackpotBack0..9.
            // All of them start at the medallion's position showing DigitSprites' first cell.
            for (int i = 0; i < 10; i++)
            {
                SpriteRenderer front = Sprite("JackpotFront" + i, DigitSprites.Instance.Cells[0], new Vector3(0f, signY, medallionFront), faceBack, OrderBulbs);
                SpriteRenderer back = Sprite("JackpotBack" + i, DigitSprites.Instance.Cells[0], new Vector3(0f, signY, medallionBack), Quaternion.identity, OrderBulbs);
            }

            // Twenty bulbs around the edge of each face of the board, to flash with a win.
            float bulbHalfWidth = 0.555f;
            float bulbHalfHeight = 0.165f;
            float bulbDepth = 0.185f;
            List<Vector2> ring = new List<Vector2>();
            // Nine points run along the top edge from x = -0.555 to 0.555 in steps of 0.13875,
            // then the right middle point, the bottom row right to left, and the left middle
            // point. That gives 20 points in order around the rim.
            for (int i = 0; i <= 8; i++)
            {
                ring.Add(new Vector2(-bulbHalfWidth + 2f * bulbHalfWidth * i / 8f, bulbHalfHeight));
            }
            ring.Add(new Vector2(bulbHalfWidth, 0f));
            for (int i = 8; i >= 0; i--)
            {
                ring.Add(new Vector2(-bulbHalfWidth + 2f * bulbHalfWidth * i / 8f, -bulbHalfHeight));
            }
            ring.Add(new Vector2(-bulbHalfWidth, 0f));
            int bulbIndex = 0;
            // The ring is used twice. Bulbs 0..19 are on the +Z face, with X negated as for the
            // other front sprites, and bulbs 20..39 are on the -Z face; each is offset 0.185 from
            // the board's centre plane.
            foreach (float face in new[] { 1f, -1f })
            {
                foreach (Vector2 point in ring)
                {
                    SpriteRenderer bulb = Sprite("SignBulb" + bulbIndex++, sprites.Glow, new Vector3(face > 0f ? -point.x : point.x, signY + point.y, plateCenterZ + face * bulbDepth), face > 0f ? faceBack : Quaternion.identity, OrderBulbs);
                    bulb.transform.localScale = Vector3.one * 0.6f;
                }
            }

            // Both lights use ForcePixel, so they are lit per pixel rather than dropped to vertex
            // lighting. They cast no shadows.
            GameObject glowObject = new GameObject("GlowLight");
            glowObject.layer = pieceLayer;
            glowObject.transform.SetParent(root, false);
            glowObject.transform.localPosition = new Vector3(0f, 1.35f, 0.75f);
            Light glow = glowObject.AddComponent<Light>();
            glow.type = LightType.Point;
            glow.color = new Color(1f, 0.72f, 0.38f);
            glow.range = 6.5f;
            glow.intensity = 1f;
            glow.renderMode = LightRenderMode.ForcePixel;
            glow.shadows = LightShadows.None;

            // A second, warmer glow from above and in front of the machine, lighting the sign and the
            // area where players stand.
            GameObject ambientObject = new GameObject("AmbientLight");
            ambientObject.layer = pieceLayer;
            ambientObject.transform.SetParent(root, false);
            ambientObject.transform.localPosition = new Vector3(0f, 2.5f, 1.3f);
            Light ambient = ambientObject.AddComponent<Light>();
            ambient.type = LightType.Point;
            ambient.color = new Color(1f, 0.78f, 0.5f);
            ambient.range = 7f;
            ambient.intensity = 1.4f;
            ambient.renderMode = LightRenderMode.ForcePixel;
            ambient.shadows = LightShadows.None;

            // One box stands in for all the removed colliders. In root space it spans y 0 to 2.6
            // and 1.32 by 0.92 across, and it is scaled by the root like everything else.
            GameObject colliderObject = new GameObject("Collider");
            colliderObject.layer = pieceLayer;
            colliderObject.transform.SetParent(root, false);
            BoxCollider collider = colliderObject.AddComponent<BoxCollider>();
            collider.center = new Vector3(0f, 1.3f, 0f);
            collider.size = new Vector3(1.32f, 2.6f, 0.92f);

            // These components are added only after every child above has been created and named.
            rootObject.AddComponent<SlotMachineVisuals>();
            rootObject.AddComponent<SlotAmbience>();
            rootObject.AddComponent<JackpotDisplay>();
        }

        /// <summary>
        /// Builds a material from the shader chosen in Build. Smoothness and metallic are set only
        /// when the shader has those properties, since the legacy diffuse shader lacks _Glossiness
        /// and _Metallic.
        /// </summary>
        private static Material Make(Color color, Texture2D texture, float smoothness, float metallic)
        {
            if (shader == null)
            {
                // With no lit shader, the result is a copy of the prefab's first material
                // recoloured, ignoring texture, smoothness and metallic. With no such material
                // either, a plain Sprites/Default material is returned.
                if (fallbackMaterial == null)
                {
                    return new Material(Shader.Find("Sprites/Default"));
                }
                return new Material(fallbackMaterial) { color = color };
            }
            Material material = new Material(shader);
            material.color = color;
            if (texture != null)
            {
                material.mainTexture = texture;
            }
            if (material.HasProperty("_Glossiness"))
            {
                material.SetFloat("_Glossiness", smoothness);
            }
            if (material.HasProperty("_Metallic"))
            {
                material.SetFloat("_Metallic", metallic);
            }
            return material;
        }

        /// <summary>
        /// Makes a 128×128 greyscale texture with mipmaps, showing four vertical planks 32 pixels
        /// wide.
        /// </summary>
        private static Texture2D WoodTexture()
        {
            const int Size = 128;
            Texture2D texture = new Texture2D(Size, Size, TextureFormat.RGBA32, true);
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    // All pixels in a plank share one level between 0.85 and 0.95, taken from
                    // noise keyed by the plank's index. Grain adds up to about 0.30 on top of 0.7,
                    // stretched along y because y is scaled far less than x.
                    int plank = x / 32;
                    float level = 0.9f + 0.1f * Mathf.PerlinNoise(plank * 5.3f, 0.5f) - 0.05f;
                    float grain = Mathf.PerlinNoise(x * 0.1f + plank * 7f, y * 0.012f) * 0.22f
                                + Mathf.PerlinNoise(x * 0.7f, y * 0.035f) * 0.08f;
                    float value = level * (0.7f + grain);
                    // The first and last column of each plank (across 0 and 31) are darkened to
                    // 0.55 of their value to draw the seams. For example, x = 63 is column 31 of
                    // plank 1.
                    int across = x % 32;
                    if (across == 0 || across == 31)
                    {
                        value *= 0.55f;
                    }
                    // PerlinNoise can stray slightly outside 0..1, so the value is clamped before
                    // it is written.
                    value = Mathf.Clamp01(value);
                    texture.SetPixel(x, y, new Color(value, value, value, 1f));
                }
            }
            // Repeat wrapping lets the texture tile on large parts. Apply uploads the SetPixel
            // changes and builds the mipmaps.
            texture.wrapMode = TextureWrapMode.Repeat;
            texture.Apply();
            return texture;
        }

        /// <summary>A cylinder from one point to another, so a length of pipe or moulding can follow any slope.</summary>
        private static GameObject Link(string name, Vector3 a, Vector3 b, float thickness, Material mat, Transform parent = null)
        {
            // The cylinder primitive is 2 units tall along its Y, so a Y scale of half the
            // distance makes it exactly span a to b. For example, the plinth moulding from x -0.62
            // to 0.62 has length 1.24 and Y scale 0.62.
            Vector3 delta = b - a;
            GameObject part = Part(name, PrimitiveType.Cylinder, (a + b) * 0.5f, new Vector3(thickness, delta.magnitude * 0.5f, thickness), Vector3.zero, mat, parent);
            // Part has already applied a zero rotation, so this rotation replaces it, turning the
            // cylinder's axis onto the direction from a to b. Thickness is the diameter, applied
            // on X and Z.
            part.transform.localRotation = Quaternion.FromToRotation(Vector3.up, delta.normalized);
            return part;
        }

        /// <summary>The lever's ball: an unlit sprite-shader material when there is one, otherwise the given fallback.</summary>
        private static Material GlowingGlass(Color color, Material fallback)
        {
            // The material uses the sprite shader, which is unlit, so the ball keeps its colour
            // whatever the scene lighting.
            Shader glow = Shader.Find("Sprites/Default");
            if (glow == null)
            {
                return fallback;
            }
            return new Material(glow) { color = color };
        }

        /// <summary>The coin tray at the foot of the machine, with a pile of coins in it.</summary>
        private static void CoinTray(Material brass, Material gold)
        {
            // The brass and gold names are the parameter names; Build passes in its burnt and
            // brass materials. The floor, a front lip at z 0.53 and two sides at x = ±0.28 enclose
            // a tray centred at z 0.44.
            Part("TrayFloor", PrimitiveType.Cube, new Vector3(0f, 0.105f, 0.44f), new Vector3(0.56f, 0.02f, 0.18f), Vector3.zero, brass);
            Part("TrayLip", PrimitiveType.Cube, new Vector3(0f, 0.125f, 0.53f), new Vector3(0.58f, 0.06f, 0.015f), Vector3.zero, brass);
            foreach (float side in new[] { -1f, 1f })
            {
                Part("TraySide", PrimitiveType.Cube, new Vector3(side * 0.56f / 2f, 0.12f, 0.44f), new Vector3(0.015f, 0.05f, 0.18f), Vector3.zero, brass);
            }
            Link("TrayRim", new Vector3(-0.28f, 0.152f, 0.53f), new Vector3(0.28f, 0.152f, 0.53f), 0.014f, gold);

            // A pile of coins, gathered toward the centre and flattening toward each side, each tilted and
            // turned at random from a fixed seed so the pile looks the same every time.
            System.Random rng = new System.Random(7);
            for (int i = 0; i < 34; i++)
            {
                float across = (float)(rng.NextDouble() * 2.0 - 1.0);
                float along = (float)(rng.NextDouble() * 2.0 - 1.0);
                // Multiplying across by its own absolute value keeps its sign but pulls values
                // toward zero. For example, across 0.5 gives x = 0.06, while ±1 reaches the tray
                // sides at ±0.24.
                float x = across * Mathf.Abs(across) * 0.24f;
                float z = 0.44f + along * 0.055f;
                // Height grows with the coin's index and shrinks to zero at the sides. For
                // example, coin 17 at across 0 sits 0.006 higher than coin 0, so later coins pile
                // up in the middle.
                float height = 0.012f * i / 34f * (1f - Mathf.Abs(across));
                // Each coin is tilted by up to ±12° on X and Z and turned to any angle about Y.
                Part("TrayCoin", PrimitiveType.Cylinder, new Vector3(x, 0.118f + height, z), new Vector3(0.05f, 0.004f, 0.05f), new Vector3((float)rng.NextDouble() * 24f - 12f, (float)rng.NextDouble() * 360f, (float)rng.NextDouble() * 24f - 12f), gold);
            }
        }

        /// <summary>
        /// One of the round shields on the cabinet's sides: a thin coloured face with a rim and a boss at its centre.
        /// <paramref name="side"/> is -1 on the -X side, 1 on +X.
        /// </summary>
        private static void Shield(float side, float y, Material face, Material rim, Material boss)
        {
            // Each disc is a flattened cylinder turned 90° about Z so it faces along X. The body's
            // side face is at x = 0.5, and the rim (0.48 across), face (0.42 across) and boss are
            // stepped outward from it at 0.515, 0.527 and 0.545, so the larger rim shows as a ring
            // behind the face.
            float z = -0.08f;
            Part("ShieldRim", PrimitiveType.Cylinder, new Vector3(0.515f * side, y, z), new Vector3(0.48f, 0.01f, 0.48f), new Vector3(0f, 0f, 90f), rim);
            Part("ShieldFace", PrimitiveType.Cylinder, new Vector3(0.527f * side, y, z), new Vector3(0.42f, 0.01f, 0.42f), new Vector3(0f, 0f, 90f), face);
            Part("ShieldBoss", PrimitiveType.Sphere, new Vector3(0.545f * side, y, z), new Vector3(0.09f, 0.09f, 0.09f), Vector3.zero, boss);
        }

        /// <summary>
        /// One roof slope with its rows of shingles and a bargeboard along each end.
        /// <paramref name="side"/> is -1 for the -X slope, 1 for +X.
        /// </summary>
        private static void RoofSide(float side, Material slab, Material shingle, Material board)
        {
            // along is roughly the unit vector down the slope (cos 38.66°, -sin 38.66°), mirrored
            // by side. across is perpendicular to it, pointing up and out of the roof surface;
            // both match the slab's -38.66°·side turn about Z.
            Vector3 roof = new Vector3(0.269f * side, 2.223f, 0f);
            Vector3 along = new Vector3(0.78f * side, -0.625f, 0f);
            Vector3 across = new Vector3(0.625f * side, 0.78f, 0f);
            Vector3 euler = new Vector3(0f, 0f, -38.66f * side);
            Part("Roof", PrimitiveType.Cube, roof, new Vector3(0.86f, 0.06f, 0.8f), euler, slab);
            // Seven shingles are spaced 0.115 apart along the slope and lifted 0.04 off the slab.
            // (i & 1) is 0 for -2, 0 and 2, which get the shingle material, while -3, -1, 1 and 3
            // get the slab material.
            for (int i = -3; i <= 3; i++)
            {
                Part("Shingle", PrimitiveType.Cube, roof + along * (i * 0.115f) + across * 0.04f, new Vector3(0.075f, 0.025f, 0.8f), euler, (i & 1) == 0 ? shingle : slab);
            }
            foreach (float edge in new[] { -1f, 1f })
            {
                // The bargeboards at z = ±0.41 sit just past the slab's ±0.4 ends.
                Part("Bargeboard", PrimitiveType.Cube, roof + across * 0.015f + new Vector3(0f, 0f, 0.41f * edge), new Vector3(0.92f, 0.085f, 0.045f), euler, board);
            }
        }

        /// <summary>The carved dragon-prow's neck and head: a stack of segments leaning outward off the roof's end, with eyes and horns.</summary>
        private static void Prow(float dir, Material wood, Material gold, Material eye)
        {
            // dir is 1 for the +Z end and -1 for the -Z end. The three neck segments step outward
            // (0.47, 0.54, 0.62) and upward while their tilt about X grows from 15° to 45° to 75°,
            // so the neck curls out toward the head at 0.75.
            Part("ProwNeck1", PrimitiveType.Cylinder, new Vector3(0f, 2.55f, 0.47f * dir), new Vector3(0.075f, 0.075f, 0.075f), new Vector3(15f * dir, 0f, 0f), wood);
            Part("ProwNeck2", PrimitiveType.Cylinder, new Vector3(0f, 2.63f, 0.54f * dir), new Vector3(0.07f, 0.07f, 0.07f), new Vector3(45f * dir, 0f, 0f), wood);
            Part("ProwNeck3", PrimitiveType.Cylinder, new Vector3(0f, 2.68f, 0.62f * dir), new Vector3(0.065f, 0.065f, 0.065f), new Vector3(75f * dir, 0f, 0f), wood);
            Part("ProwHead", PrimitiveType.Sphere, new Vector3(0f, 2.69f, 0.75f * dir), new Vector3(0.11f, 0.1f, 0.22f), Vector3.zero, gold);
            foreach (float side in new[] { -1f, 1f })
            {
                // The eyes and horns are mirrored in X by side. Each horn leans back by 20°
                // against dir and outward by 25° toward its own side.
                Part("ProwEye", PrimitiveType.Sphere, new Vector3(0.05f * side, 2.72f, 0.71f * dir), Vector3.one * 0.028f, Vector3.zero, eye);
                Part("ProwHorn", PrimitiveType.Cylinder, new Vector3(0.05f * side, 2.78f, 0.66f * dir), new Vector3(0.022f, 0.05f, 0.022f), new Vector3(-20f * dir, 0f, -25f * side), gold);
            }
        }

        /// <summary>Adds a piece of the model: a primitive with its collider removed, scaled and placed locally under the model root.</summary>
        private static GameObject Part(string name, PrimitiveType type, Vector3 pos, Vector3 scale, Vector3 euler, Material mat, Transform parent = null)
        {
            // CreatePrimitive attaches a collider, which is destroyed here at once, so the single
            // box collider made in Build is the model's only one. Without a parent the piece goes
            // under root, so Build must create root first.
            GameObject part = GameObject.CreatePrimitive(type);
            part.name = name;
            part.layer = pieceLayer;
            Collider collider = part.GetComponent<Collider>();
            if (collider != null)
            {
                Object.DestroyImmediate(collider);
            }
            // The world position is not kept, so pos, euler and scale are all in the parent's
            // local space: root, or the lever pivot for the lever's pieces.
            part.transform.SetParent(parent != null ? parent : root, false);
            part.transform.localPosition = pos;
            part.transform.localRotation = Quaternion.Euler(euler);
            part.transform.localScale = scale;
            Renderer renderer = part.GetComponent<Renderer>();
            renderer.sharedMaterial = mat;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            return part;
        }

        /// <summary>
        /// Every sprite is a direct child of root. Its scale stays 1 unless the caller changes it
        /// afterwards, as is done for the medallions and sign bulbs.
        /// </summary>
        private static SpriteRenderer Sprite(string name, Sprite sprite, Vector3 pos, Quaternion rot, int order)
        {
            GameObject spriteObject = new GameObject(name);
            spriteObject.layer = pieceLayer;
            spriteObject.transform.SetParent(root, false);
            spriteObject.transform.localPosition = pos;
            spriteObject.transform.localRotation = rot;

            SpriteRenderer renderer = spriteObject.AddComponent<SpriteRenderer>();
            renderer.sprite = sprite;
            // Higher orders draw over lower ones; Build passes the Order constants, for example
            // OrderBulbs over OrderFront.
            renderer.sortingOrder = order;

            // Flat decals neither cast nor receive shadows.
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;

            return renderer;
        }
    }
}
