/*
 * Builds the visuals, lights and colliders of the casino's decorative pieces onto prefabs that the
 * caller passes in, with one public Build method per piece. Every builder keeps the same order:
 * TableModelKit.Strip on the prefab, Materials() to fill the shared material fields,
 * TableModelKit.Root for a named visual root, then parts, lights and box colliders under that
 * root, and last any extra components. The static material fields are shared by all builders and
 * are created once. The stained glass has its own lazy cache. Small helpers lay out lanterns, turn
 * byte arrays into textures, place rotated colliders and sprites, and give wall-mounted pieces
 * their common placement settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rendering = UnityEngine.Rendering;

namespace NorvaDor
{
    /// <summary>
    /// The casino's decorative build pieces, styled as wood, iron and gold so
    /// they sit inside a medieval town.
    /// </summary>
    public static partial class CasinoDecor
    {
        /// <summary>
        /// Shared materials, filled once by Materials() and then reused by every builder and by
        /// Lantern. They stay null until some builder has called Materials().
        /// </summary>
        private static Material oak;
        private static Material oakDark;
        private static Material iron;
        private static Material gold;
        private static Material red;
        private static Material blue;
        private static Material bronze;
        private static Material velvet;
        private static Material stainedGlass;

        /// <summary>
        /// Name given to the runestone's visual root by BuildRunestone. It is internal, so the same
        /// string can be used elsewhere in the assembly.
        /// </summary>
        internal const string RunestoneRoot = "RunestoneVisual";

        /// <summary>
        /// Every public builder calls this after Strip and before placing parts. Lantern reads
        /// bronze, so a lantern must only be built after this has run.
        /// </summary>
        private static void Materials()
        {
            // oak doubles as the guard: once it is set, all eight fields are taken as set. A new
            // shared material is only created if it is assigned inside this same block.
            if (oak != null) return;
            Texture2D wood = TableModelKit.WoodTexture();
            // The wood-like materials reuse one wood texture. The metals pass no texture and a
            // fourth argument that the woods leave out.
            oak = TableModelKit.Make(new Color(0.62f, 0.45f, 0.30f), wood, 0.15f);
            oakDark = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), wood, 0.12f);
            iron = TableModelKit.Make(new Color(0.20f, 0.21f, 0.24f), null, 0.45f, 0.6f);
            gold = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);
            red = TableModelKit.Make(new Color(0.62f, 0.12f, 0.10f), wood, 0.2f);
            blue = TableModelKit.Make(new Color(0.14f, 0.28f, 0.50f), wood, 0.2f);
            bronze = TableModelKit.Make(new Color(0.42f, 0.28f, 0.12f), null, 0.5f, 0.6f);
            // Velvet takes the leather texture rather than the wood one. It is the material of the
            // rope's sagging segments.
            velvet = TableModelKit.Make(new Color(0.50f, 0.08f, 0.10f), TableModelKit.LeatherTexture(), 0.25f);
        }

        /// <summary>
        /// A hanging lantern centred on `centre`: glowing glass between a bronze
        /// base and roof. `range` of zero or less adds only a flickering flame,
        /// for pieces (the chandelier) that carry one real light for several
        /// lanterns rather than one each.
        /// </summary>
        private static void Lantern(
            Transform root, Vector3 centre, float size, float range, float intensity)
        {
            Material glowing = TableModelKit.Glowing(
                new Color(1f, 0.85f, 0.45f), new Color(2.2f, 1.4f, 0.5f));
            // All lantern dimensions scale with size. At size 1.2 the glass is 0.12 wide and 0.156
            // tall.
            float glass = 0.10f * size;
            float height = 0.13f * size;

            // The base sits below the glass by half the glass height plus half its own 0.02*size
            // thickness, so its top meets the bottom of the glass. The roof above uses the same
            // rule with its 0.025*size thickness.
            TableModelKit.Part(root, "LanternBase", PrimitiveType.Cube,
                centre - new Vector3(0f, height / 2f + 0.01f * size, 0f),
                new Vector3(glass * 1.3f, 0.02f * size, glass * 1.3f),
                Vector3.zero, bronze);

            TableModelKit.Part(root, "LanternGlass", PrimitiveType.Cube,
                centre, new Vector3(glass, height, glass),
                Vector3.zero, glowing);

            TableModelKit.Part(root, "LanternRoof", PrimitiveType.Cube,
                centre + new Vector3(0f, height / 2f + 0.0125f * size, 0f),
                new Vector3(glass * 1.6f, 0.025f * size, glass * 1.6f),
                Vector3.zero, bronze);

            // A zero or negative range skips the Light entirely. The flicker component then goes
            // on an empty object at the lantern centre, so callers that want real light must pass
            // a positive range. Intensity is not read on this path.
            if (range <= 0)
            {
                GameObject glow = new GameObject("LanternFlame") { layer = TableModelKit.PieceLayer };
                glow.transform.SetParent(root, false);
                glow.transform.localPosition = centre;
                glow.AddComponent<CandleFlicker>();
                return;
            }

            // A lit lantern gets a real light at the glass centre with the caller's range and
            // intensity, and the flicker component sits on the light's own object.
            Light light = TableModelKit.AddLight(
                root, "LanternLight", centre,
                new Color(1f, 0.72f, 0.38f), range, intensity);
            light.gameObject.AddComponent<CandleFlicker>();
        }

        // -----------------------------------------------------------------
        //  Casino sign
        // -----------------------------------------------------------------

        public static void BuildSign(GameObject prefab)
        {
            // Strip comes first, then Materials so the shared fields exist, then the named root
            // that every part below hangs from.
            TableModelKit.Strip(prefab);
            Materials();
            Transform root = TableModelKit.Root(prefab, "CasinoSignVisual");

            // The post stands at x = -0.8 and the arm reaches out to the right. Parts are placed
            // by their centre, so the 3.0 tall post centred at 1.55 runs from 0.05, the top of the
            // 0.1 foot, up to 3.05.
            TableModelKit.Part(root, "Foot", PrimitiveType.Cube, new Vector3(-0.8f, 0.05f, 0f),
                new Vector3(0.5f, 0.1f, 0.5f), Vector3.zero, oak);
            TableModelKit.Part(root, "Post", PrimitiveType.Cube, new Vector3(-0.8f, 1.55f, 0f),
                new Vector3(0.13f, 3.0f, 0.13f), Vector3.zero, oakDark);
            TableModelKit.Part(root, "PostBand", PrimitiveType.Cube, new Vector3(-0.8f, 0.3f, 0f),
                new Vector3(0.16f, 0.05f, 0.16f), Vector3.zero, gold);
            TableModelKit.Part(root, "PostCap", PrimitiveType.Sphere, new Vector3(-0.8f, 3.1f, 0f),
                Vector3.one * 0.18f, Quaternion.identity, gold);

            TableModelKit.Part(root, "Arm", PrimitiveType.Cube, new Vector3(0.05f, 2.95f, 0f),
                new Vector3(1.85f, 0.1f, 0.1f), Vector3.zero, oakDark);
            // Link joins two points with a bar of the given thickness. Here it runs diagonally
            // from the post up to the underside of the arm.
            TableModelKit.Link(root, "Brace", new Vector3(-0.8f, 2.45f, 0f),
                new Vector3(-0.3f, 2.92f, 0f), 0.07f, oakDark);
            TableModelKit.Part(root, "ArmTip", PrimitiveType.Sphere, new Vector3(0.98f, 2.95f, 0f),
                Vector3.one * 0.14f, Quaternion.identity, gold);

            // The two chains that hold the board from the arm.
            foreach (float side in new[] { -1f, 1f })
            {
                // The chains sit at x = -0.35 and 0.55. Each is 0.31 long and centred at 2.795, so
                // it spans 2.64 to 2.95: from the top of the frame up to the arm.
                TableModelKit.Part(root, "Chain", PrimitiveType.Cube,
                    new Vector3(0.1f + 0.45f * side, 2.795f, 0f),
                    new Vector3(0.02f, 0.31f, 0.02f), Vector3.zero, iron);
            }

            // The board itself, framed in gold.
            TableModelKit.Part(root, "Board", PrimitiveType.Cube, new Vector3(0.1f, 2.25f, 0f),
                new Vector3(1.2f, 0.78f, 0.07f), Vector3.zero, oakDark);
            // The top and bottom rails sit at 2.25 ± 0.39, half the board height. The side rails
            // sit at 0.1 ± 0.6, half the board width. Together they wrap the board's edges.
            TableModelKit.Part(root, "FrameTop", PrimitiveType.Cube, new Vector3(0.1f, 2.64f, 0f),
                new Vector3(1.26f, 0.045f, 0.1f), Vector3.zero, gold);
            TableModelKit.Part(root, "FrameBottom", PrimitiveType.Cube, new Vector3(0.1f, 1.86f, 0f),
                new Vector3(1.26f, 0.045f, 0.1f), Vector3.zero, gold);
            foreach (float side in new[] { -1f, 1f })
            {
                TableModelKit.Part(root, "FrameSide", PrimitiveType.Cube,
                    new Vector3(0.1f + 0.6f * side, 2.25f, 0f),
                    new Vector3(0.045f, 0.78f, 0.1f), Vector3.zero, gold);
            }

            // A gold rune between two shields on both faces of the board, each
            // face lit from its own side.
            foreach (float side in new[] { 1f, -1f })
            {
                // z = ±0.05 puts the decoration just outside the board's half depth of 0.035, on
                // each face.
                float z = 0.05f * side;

                // P maps a point drawn for the front face onto the current face by mirroring x by
                // side, so each face's layout mirrors the other and reads the same from its own
                // side. Example: P(-0.4, 0) is x = 0.5 when side is 1 and x = -0.3 when side is
                // -1.
                Vector3 P(float x, float y)
                {
                    return new Vector3(0.1f - x * side, 2.25f + y, z);
                }

                TableModelKit.Link(root, "RuneStave", P(-0.09f, -0.27f), P(-0.09f, 0.27f),
                    0.055f, gold);
                TableModelKit.Link(root, "RuneBranch", P(-0.09f, 0f), P(0.13f, 0.26f),
                    0.05f, gold);
                TableModelKit.Link(root, "RuneBranch", P(-0.09f, -0.16f), P(0.13f, 0.1f),
                    0.05f, gold);

                // A 90 degree turn about X stands the cylinders' flat ends facing out of the
                // board, making thin discs. The 0.008 Y scale becomes the disc's thickness.
                Quaternion flat = Quaternion.Euler(90f, 0f, 0f);
                TableModelKit.Part(root, "Shield", PrimitiveType.Cylinder, P(-0.4f, 0f),
                    new Vector3(0.26f, 0.008f, 0.26f), flat, red);
                TableModelKit.Part(root, "ShieldBoss", PrimitiveType.Sphere, P(-0.4f, 0f),
                    Vector3.one * 0.07f, Quaternion.identity, gold);
                TableModelKit.Part(root, "Shield", PrimitiveType.Cylinder, P(0.4f, 0f),
                    new Vector3(0.26f, 0.008f, 0.26f), flat, blue);
                TableModelKit.Part(root, "ShieldBoss", PrimitiveType.Sphere, P(0.4f, 0f),
                    Vector3.one * 0.07f, Quaternion.identity, gold);

                // One light per face, placed 0.75 in front of it.
                TableModelKit.AddLight(root, "SignLight", new Vector3(0.1f, 2.35f, 0.75f * side),
                    new Color(1f, 0.78f, 0.5f), 2.6f, 1.1f);
            }

            // A lantern hanging from the arm tip.
            TableModelKit.Part(root, "LanternChain", PrimitiveType.Cube,
                new Vector3(0.98f, 2.78f, 0f), new Vector3(0.012f, 0.22f, 0.012f),
                Vector3.zero, iron);
            // The chain hangs from 2.89 down to 2.67. A size 1.2 lantern centred at 2.58 has its
            // roof top at about 2.688, so the chain runs into the roof.
            Lantern(root, new Vector3(0.98f, 2.58f, 0f), 1.2f, 6f, 1.5f);

            // Three boxes roughly follow the post, foot and board. The arm, chains and lantern
            // have no collider.
            TableModelKit.AddBox(root, "ColliderPost", new Vector3(-0.8f, 1.55f, 0f), new Vector3(0.22f, 3.1f, 0.22f));
            TableModelKit.AddBox(root, "ColliderFoot", new Vector3(-0.8f, 0.05f, 0f), new Vector3(0.5f, 0.1f, 0.5f));
            TableModelKit.AddBox(root, "ColliderBoard", new Vector3(0.1f, 2.25f, 0f), new Vector3(1.26f, 0.83f, 0.1f));
        }

        // -----------------------------------------------------------------
        //  Lantern post
        // -----------------------------------------------------------------

        public static void BuildLanternPost(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Materials();
            Transform root = TableModelKit.Root(prefab, "CasinoLanternVisual");

            // An iron post on a round foot, banded in gold.
            TableModelKit.Part(root, "Foot", PrimitiveType.Cylinder, new Vector3(0f, 0.04f, 0f),
                new Vector3(0.5f, 0.04f, 0.5f), Vector3.zero, iron);
            TableModelKit.Part(root, "FootRing", PrimitiveType.Cylinder, new Vector3(0f, 0.09f, 0f),
                new Vector3(0.3f, 0.02f, 0.3f), Vector3.zero, gold);
            // Unity's cylinder primitive is two units tall. A Y scale of 1.275 centred at 1.275
            // therefore makes a post from the ground to 2.55, where the crossbar sits, and the
            // post collider below has the same 2.55 height.
            TableModelKit.Part(root, "Post", PrimitiveType.Cylinder, new Vector3(0f, 1.275f, 0f),
                new Vector3(0.07f, 1.275f, 0.07f), Vector3.zero, iron);
            TableModelKit.Part(root, "PostBand", PrimitiveType.Cylinder, new Vector3(0f, 1.2f, 0f),
                new Vector3(0.1f, 0.03f, 0.1f), Vector3.zero, gold);

            TableModelKit.Part(root, "Crossbar", PrimitiveType.Cube, new Vector3(0f, 2.55f, 0f),
                new Vector3(1.2f, 0.06f, 0.06f), Vector3.zero, iron);
            TableModelKit.Part(root, "Finial", PrimitiveType.Sphere, new Vector3(0f, 2.67f, 0f),
                Vector3.one * 0.16f, Quaternion.identity, gold);
            foreach (float side in new[] { -1f, 1f })
            {
                // The scrolls brace the crossbar from near the post at 2.15 out to x = ±0.4125
                // (0.55 × 0.75), just under the bar.
                TableModelKit.Link(root, "Scroll", new Vector3(0.05f * side, 2.15f, 0f),
                    new Vector3(0.55f * side * 0.75f, 2.51f, 0f), 0.03f, iron);
                TableModelKit.Part(root, "BarEnd", PrimitiveType.Sphere,
                    new Vector3(0.62f * side, 2.55f, 0f), Vector3.one * 0.09f, Quaternion.identity, gold);
                // The chains at x = ±0.55 hang from 2.52 down to 2.30. A size 1.5 lantern at 2.19
                // reaches up to about 2.325, so each chain meets its lantern's roof.
                TableModelKit.Part(root, "LanternChain", PrimitiveType.Cube,
                    new Vector3(0.55f * side, 2.41f, 0f), new Vector3(0.012f, 0.22f, 0.012f),
                    Vector3.zero, iron);
                // Each of the two lanterns carries its own real light of range 9, so the post
                // casts two lights.
                Lantern(root, new Vector3(0.55f * side, 2.19f, 0f), 1.5f, 9f, 1.7f);
            }

            TableModelKit.AddBox(root, "ColliderPost", new Vector3(0f, 1.275f, 0f), new Vector3(0.16f, 2.55f, 0.16f));
            TableModelKit.AddBox(root, "ColliderFoot", new Vector3(0f, 0.05f, 0f), new Vector3(0.45f, 0.1f, 0.45f));
        }

        // -----------------------------------------------------------------
        //  Velvet rope
        // -----------------------------------------------------------------

        public static void BuildRope(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Materials();
            Transform root = TableModelKit.Root(prefab, "CasinoRopeVisual");

            // span is the distance between the two stanchions, hang is the sag at mid-span, and
            // postHeight is the collar height where the rope attaches.
            const float span = 1.5f;
            const float hang = 0.24f;
            const float postHeight = 0.9f;

            // Gold stanchions on round feet, with a bronze collar where the rope hangs.
            foreach (float side in new[] { -1f, 1f })
            {
                // The stanchions stand at x = ±0.75.
                float x = 0.5f * span * side;
                TableModelKit.Part(root, "Foot", PrimitiveType.Cylinder, new Vector3(x, 0.025f, 0f),
                    new Vector3(0.32f, 0.025f, 0.32f), Vector3.zero, gold);
                // The post cylinder is centred at 0.5 with a Y scale of 0.5, so it runs from 0 to
                // 1.0 and the collar at 0.9 sits just below its top.
                TableModelKit.Part(root, "Post", PrimitiveType.Cylinder, new Vector3(x, 0.5f, 0f),
                    new Vector3(0.06f, 0.5f, 0.06f), Vector3.zero, gold);
                TableModelKit.Part(root, "Collar", PrimitiveType.Cylinder,
                    new Vector3(x, postHeight, 0f), new Vector3(0.09f, 0.02f, 0.09f),
                    Vector3.zero, bronze);
                TableModelKit.Part(root, "Cap", PrimitiveType.Sphere,
                    new Vector3(x, postHeight + 0.13f, 0f), Vector3.one * 0.13f,
                    Quaternion.identity, gold);
            }

            // The rope sags along a parabola, drawn as ten straight segments.
            Vector3 prev = Vector3.zero;
            // Eleven stations give ten segments. A segment is drawn only once a previous station
            // exists, so station 0 just seeds prev.
            for (int i = 0; i <= 10; i++)
            {
                float t = (float)i / 10;
                // sag = hang × (1 − (2t − 1)²) is zero at both posts and equals hang at the
                // middle. Example: t = 0.5 gives 0.24, so the lowest point is at 0.66. t = 0.2
                // gives 0.24 × 0.64 ≈ 0.154.
                float sag = hang * (1f - (2f * t - 1f) * (2f * t - 1f));
                // x runs evenly from -0.75 to 0.75 while y drops by the sag, so the rope ends
                // exactly at the two collars.
                Vector3 station = new Vector3(-0.5f * span + span * t,
                    postHeight - sag, 0f);
                if (i > 0)
                {
                    TableModelKit.Link(root, "Rope", prev, station, 0.05f, velvet);
                }
                prev = station;
            }

            // One box covers both stanchions and the rope. It is 1.7 wide and 1.0 tall, centred at
            // 0.5 so it rests on the ground.
            TableModelKit.AddBox(root, "Collider",
                new Vector3(0f, (postHeight + 0.1f) / 2f, 0f),
                new Vector3(span + 0.2f, postHeight + 0.1f, 0.14f));
        }

        // -----------------------------------------------------------------
        //  Chandelier
        // -----------------------------------------------------------------

        public static void BuildChandelier(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Materials();
            Transform root = TableModelKit.Root(prefab, "CasinoChandelierVisual");

            // The piece is built downward from its origin: the rose at the top, the chain to the
            // hub at -0.45, the ring at -0.95 and the lanterns below that. The origin is therefore
            // the mount point on the ceiling.
            TableModelKit.Part(root, "Rose", PrimitiveType.Cylinder, new Vector3(0f, -0.02f, 0f),
                new Vector3(0.22f, 0.02f, 0.22f), Vector3.zero, iron);
            TableModelKit.Part(root, "Chain", PrimitiveType.Cube, new Vector3(0f, -0.225f, 0f),
                new Vector3(0.022f, 0.45f, 0.022f), Vector3.zero, iron);
            TableModelKit.Part(root, "Hub", PrimitiveType.Sphere, new Vector3(0f, -0.45f, 0f),
                Vector3.one * 0.10f, Quaternion.identity, gold);

            // Tube draws the ring from a 48-point circle outline of radius 0.55 at height -0.95.
            // The gold trim uses a slightly larger 0.58 circle and a thinner tube.
            TableModelKit.MeshPart(root, "Ring", TableModelKit.Tube(
                TableModelKit.CircleOutline(0.55f, 48), -0.95f, 0.028f, 8), iron);
            TableModelKit.MeshPart(root, "RingTrim", TableModelKit.Tube(
                TableModelKit.CircleOutline(0.58f, 48), -0.95f, 0.008f, 6), gold);

            const int lanterns = 6;
            for (int i = 0; i < lanterns; i++)
            {
                // The angle steps by 60 degrees. Each ring point is that direction scaled to 0.55
                // and lowered to -0.95.
                float angle = i * 2f * Mathf.PI / lanterns;
                Vector3 ring = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 0.55f
                               + Vector3.up * -0.95f;
                // Only even indices 0, 2 and 4 get a chain, so three chains 120 degrees apart
                // carry the ring.
                if (i % 2 == 0)
                {
                    // Every other lantern position also carries a chain up to the hub.
                    TableModelKit.Link(root, "RingChain", new Vector3(0f, -0.45f, 0f),
                        ring, 0.014f, iron);
                }
                TableModelKit.Part(root, "LanternChain", PrimitiveType.Cube,
                    ring + Vector3.down * 0.07f, new Vector3(0.01f, 0.12f, 0.01f),
                    Vector3.zero, iron);
                // Range 0 makes each lantern a flame only. The light comes from the single light
                // added below.
                Lantern(root, ring + Vector3.down * 0.23f, 1.2f, 0f, 0f);
            }

            // One real light for all six lanterns.
            Light glow = TableModelKit.AddLight(
                root, "ChandelierLight", new Vector3(0f, -1.15f, 0f),
                new Color(1f, 0.74f, 0.42f), 13f, 2.3f);
            // The flicker sits on this one central light: range 13, placed at -1.15, just under
            // the ring.
            glow.gameObject.AddComponent<CandleFlicker>();

            // The collider covers only the ring and lanterns, from about -1.225 to -0.775, and not
            // the chain above.
            TableModelKit.AddBox(root, "Collider", new Vector3(0f, -1f, 0f),
                new Vector3(1.3f, 0.45f, 1.3f));

            // NeverFalls, AllowOverlap and m_clipEverything let the fixture hang from a ceiling
            // without support. The Piece check skips the last setting when the prefab has no
            // Piece.
            TableModelKit.NeverFalls(prefab);
            TableModelKit.AllowOverlap(prefab);
            Piece piece = prefab.GetComponent<Piece>();
            if (piece != null)
            {
                piece.m_clipEverything = true;
            }
        }

        // -----------------------------------------------------------------
        //  Cashier's cage
        // -----------------------------------------------------------------

        public static void BuildCage(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Materials();
            Transform root = TableModelKit.Root(prefab, "CasinoCageVisual");

            // Two teller windows, one each side of the doorway.
            float[] deskXs = { -0.8f, 0.8f };

            // Made on each call rather than cached with the shared materials, and used only for
            // the fifth coin stack. deskXs sets the raised bars, sills and shelves, and deskXs[0]
            // and deskXs[1] also place the scale, the tray and the two lanterns.
            Material steel = TableModelKit.Make(new Color(0.78f, 0.78f, 0.82f), null, 0.5f, 0.6f);

            // --- Counter, with carved panels and shields along its front.
            float counterZ = 0.54f;
            // The counter runs along the front at z = 0.54. With a half depth of 0.31 its front
            // face is at 0.85, so the trim, panels and shields below sit just beyond it, at 0.858
            // to 0.88.
            TableModelKit.Part(root, "Plinth", PrimitiveType.Cube,
                new Vector3(0f, 0.04f, counterZ), new Vector3(3.26f, 0.08f, 0.68f),
                Vector3.zero, oak);
            TableModelKit.Part(root, "Counter", PrimitiveType.Cube,
                new Vector3(0f, 0.555f, counterZ), new Vector3(3.2f, 0.99f, 0.62f),
                Vector3.zero, oakDark);
            TableModelKit.Part(root, "CounterTop", PrimitiveType.Cube,
                new Vector3(0f, 1.05f, counterZ + 0.04f), new Vector3(3.3f, 0.06f, 0.78f),
                Vector3.zero, oak);
            TableModelKit.Part(root, "CounterTrim", PrimitiveType.Cube,
                new Vector3(0f, 0.99f, 0.862f), new Vector3(3.2f, 0.03f, 0.02f),
                Vector3.zero, gold);
            TableModelKit.Part(root, "CounterTrimLow", PrimitiveType.Cube,
                new Vector3(0f, 0.12f, 0.862f), new Vector3(3.2f, 0.03f, 0.02f),
                Vector3.zero, gold);

            // (i − 2) × 0.6 places five panels at x = -1.2, -0.6, 0, 0.6 and 1.2. The shields are
            // red on even i and blue on odd i.
            for (int i = 0; i < 5; i++)
            {
                float x = (i - 2) * 0.6f;
                TableModelKit.Part(root, "Panel", PrimitiveType.Cube,
                    new Vector3(x, 0.58f, 0.858f),
                    new Vector3(0.5f, 0.7f, 0.016f),
                    Vector3.zero, oak);
                TableModelKit.Part(root, "Shield", PrimitiveType.Cylinder,
                    new Vector3(x, 0.58f, 0.872f),
                    new Vector3(0.3f, 0.006f, 0.3f),
                    new Vector3(90f, 0f, 0f),
                    i % 2 == 0 ? red : blue);
                TableModelKit.Part(root, "ShieldBoss", PrimitiveType.Sphere,
                    new Vector3(x, 0.58f, 0.88f), Vector3.one * 0.07f,
                    Quaternion.identity, gold);
            }

            // --- Corner posts, a middle post and the roof.
            foreach (float side in new[] { -1f, 1f })
            {
                // The four corner posts stand at x = ±1.54 and z = ±0.79 and are 2.6 tall from the
                // ground.
                foreach (float brace in new[] { -0.79f, 0.79f })
                {
                    TableModelKit.Part(root, "Post", PrimitiveType.Cube,
                        new Vector3(side * 1.54f, 1.3f, brace),
                        new Vector3(0.12f, 2.6f, 0.12f), Vector3.zero, oakDark);
                }
            }
            // The middle post stands on the counter. It is 1.55 tall and centred at 1.825, so it
            // runs from 1.05 to 2.6.
            TableModelKit.Part(root, "PostMiddle", PrimitiveType.Cube,
                new Vector3(0f, 1.825f, 0.79f), new Vector3(0.12f, 1.55f, 0.12f), Vector3.zero, oakDark);
            TableModelKit.Part(root, "Roof", PrimitiveType.Cube,
                new Vector3(0f, 2.66f, 0f), new Vector3(3.4f, 0.12f, 1.9f), Vector3.zero, oakDark);
            TableModelKit.Part(root, "RoofCap", PrimitiveType.Cube,
                new Vector3(0f, 2.745f, 0f), new Vector3(3.5f, 0.05f, 2.0f), Vector3.zero, oak);
            TableModelKit.Part(root, "RoofTrim", PrimitiveType.Cube,
                new Vector3(0f, 2.62f, 0.962f), new Vector3(3.4f, 0.03f, 0.02f), Vector3.zero, gold);
            foreach (float side in new[] { -1f, 1f })
            {
                TableModelKit.Part(root, "RoofKnob", PrimitiveType.Sphere,
                    new Vector3(side * 1.72f, 2.8f, 0.97f), Vector3.one * 0.14f,
                    Quaternion.identity, gold);
            }

            // --- Bars along the front, starting higher behind the teller windows.
            float barBase = 1.08f;
            // Bars run from just above the counter at 1.08 up to 2.58, under the roof at 2.6.
            // barsCentreY is 1.83, and the rails sit 0.2 above it at 2.03.
            float barTop = 2.58f;
            float barsCentreY = (barBase + barTop) / 2f;
            float barZ = 0.79f;
            // Bars are placed every 0.14 from -1.40. The bound of 1.41 rather than 1.40 leaves
            // room for rounding in the repeated float addition, so the bar at 1.40 is still drawn.
            for (float x = -1.40f; x <= 1.41f; x += 0.14f)
            {
                // After ten steps x lands near zero but not exactly on it, so an absolute-value
                // test is what leaves the doorway gap.
                if (Mathf.Abs(x) < 0.1f) continue; // leave a doorway in the middle

                bool nearDesk = false;
                foreach (float deskX in deskXs)
                {
                    // A bar within 0.25 of a window centre is raised. For the window at -0.8 these
                    // are the bars near -0.98, -0.84, -0.70 and -0.56. The bar at -1.12 is 0.32
                    // away and keeps its full height.
                    if (Mathf.Abs(x - deskX) < 0.25f) nearDesk = true;
                }
                // Raised bars start at 1.50, the sill height, which leaves an opening 0.42 tall
                // above the counter at each window.
                float rootY = nearDesk ? barBase + 0.42f : barBase;
                // Each bar is a cylinder centred between rootY and barTop, with a Y scale of half
                // that gap, so its length is exactly barTop − rootY.
                TableModelKit.Part(root, "Bar", PrimitiveType.Cylinder,
                    new Vector3(x, (rootY + barTop) / 2f, barZ),
                    new Vector3(0.024f, (barTop - rootY) / 2f, 0.024f),
                    Vector3.zero, iron);
            }
            // The 2.96 wide rail spans x = -1.48 to 1.48, which reaches the outermost bars.
            TableModelKit.Part(root, "BarRail", PrimitiveType.Cube,
                new Vector3(0f, barsCentreY + 0.2f, barZ),
                new Vector3(2.96f, 0.035f, 0.035f), Vector3.zero, iron);

            // --- Teller windows: a gold sill in the bars and a shelf below it.
            foreach (float deskX in deskXs)
            {
                // The sill sits at 1.50, the same height at which the raised bars start, so those
                // bars rest on it.
                TableModelKit.Part(root, "WindowSill", PrimitiveType.Cube,
                    new Vector3(deskX, barBase + 0.42f, barZ), new Vector3(0.56f, 0.035f, 0.05f),
                    Vector3.zero, gold);
                TableModelKit.Part(root, "WindowShelf", PrimitiveType.Cube,
                    new Vector3(deskX, 1.09f, 0.83f),
                    new Vector3(0.5f, 0.02f, 0.22f), Vector3.zero, oak);
            }

            // --- Side walls: a low panel with bars above it.
            foreach (float side in new[] { -1f, 1f })
            {
                float x = side * 1.54f;
                TableModelKit.Part(root, "SidePanel", PrimitiveType.Cube,
                    new Vector3(x, 0.525f, 0f),
                    new Vector3(0.06f, 1.05f, 1.58f), Vector3.zero, oak);
                TableModelKit.Part(root, "SideRail", PrimitiveType.Cube,
                    new Vector3(x, 1.05f, 0f),
                    new Vector3(0.1f, 0.05f, 1.58f), Vector3.zero, oakDark);
                // Ten side bars stand at z = -0.65 to 0.61 in steps of 0.14. They run from the
                // side rail at 1.05 up to barTop.
                for (float sz = -0.65f; sz <= 0.66f; sz += 0.14f)
                {
                    TableModelKit.Part(root, "SideBar", PrimitiveType.Cylinder,
                        new Vector3(x, (1.05f + barTop) / 2f, sz),
                        new Vector3(0.024f, (barTop - 1.05f) / 2f, 0.024f),
                        Vector3.zero, iron);
                }
                TableModelKit.Part(root, "SideBarRail", PrimitiveType.Cube,
                    new Vector3(x, barsCentreY + 0.2f, 0f),
                    new Vector3(0.035f, 0.035f, 1.46f), Vector3.zero, iron);
            }

            // --- Back wall with a door at one end and a shield on it.
            float backLeft = -1.48f;
            // The back wall runs from x = -1.48 to 0.53, so it is 2.01 wide and centred at -0.475.
            // The rest of the back, up to the corner post at 1.54, is left open as a door.
            float backRight = 0.53f;
            TableModelKit.Part(root, "BackWall", PrimitiveType.Cube,
                new Vector3((backLeft + backRight) / 2f, 1.3f, -0.81f),
                new Vector3(backRight - backLeft, 2.6f, 0.06f), Vector3.zero, oak);
            TableModelKit.Part(root, "DoorPost", PrimitiveType.Cube,
                new Vector3(backRight + 0.05f, 1.3f, -0.79f),
                new Vector3(0.1f, 2.6f, 0.12f), Vector3.zero, oakDark);
            // The lintel is centred 0.475 to the right of the door post and is 0.99 wide, so it
            // spans roughly from the door post to the corner post. At 0.45 tall and centred at
            // 2.375 it fills 2.15 to 2.6, leaving the doorway open below it.
            TableModelKit.Part(root, "DoorLintel", PrimitiveType.Cube,
                new Vector3(backRight + 0.05f + 0.475f, 2.375f, -0.81f),
                new Vector3(0.99f, 0.45f, 0.08f), Vector3.zero, oakDark);
            TableModelKit.Part(root, "BackShield", PrimitiveType.Cylinder,
                new Vector3((backLeft + backRight) / 2f, 1.75f, -0.775f), new Vector3(0.6f, 0.008f, 0.6f),
                new Vector3(90f, 0f, 0f), red);
            TableModelKit.Part(root, "BackShieldBoss", PrimitiveType.Sphere,
                new Vector3((backLeft + backRight) / 2f, 1.75f, -0.765f), Vector3.one * 0.14f,
                Quaternion.identity, gold);

            // --- Painted cashier sign above the front, framed in gold.
            float signY = 3.06f;
            // PaintedTexture reads width × height × 4 bytes, so 540 by 126 must match the array
            // that BoardPainter.PaintCashier returns.
            Texture2D signArt = PaintedTexture(BoardPainter.PaintCashier(), 540, 126);
            TableModelKit.Part(root, "SignBack", PrimitiveType.Cube,
                new Vector3(0f, signY, 0.88f),
                new Vector3(1.9f, 0.52f, 0.06f), Vector3.zero, oakDark);
            // Turned 180 degrees about Y so its visible side faces +Z, out over the counter, and
            // set to cast no shadow. It sits at 0.97, in front of the backing, whose front face is
            // at 0.91.
            TableModelKit.Part(root, "Sign", PrimitiveType.Quad,
                new Vector3(0f, signY, 0.97f),
                new Vector3(1.8f, 0.42f, 1f),
                new Vector3(0f, 180f, 0f),
                TableModelKit.Make(Color.white, signArt, 0.08f))
                .GetComponent<Renderer>().shadowCastingMode = Rendering.ShadowCastingMode.Off;
            foreach (float side in new[] { -1f, 1f })
            {
                // The top and bottom bars sit at signY ± 0.235, just outside the quad's 0.42
                // height. The side bars at x = ±0.925 sit just outside its 1.8 width.
                TableModelKit.Part(root, "SignFrame", PrimitiveType.Cube,
                    new Vector3(0f, signY + side * 0.235f, 0.94f),
                    new Vector3(1.9f, 0.05f, 0.08f), Vector3.zero, gold);
            }
            foreach (float edge in new[] { -1f, 1f })
            {
                TableModelKit.Part(root, "SignFrame", PrimitiveType.Cube,
                    new Vector3(edge * 0.925f, signY, 0.94f),
                    new Vector3(0.05f, 0.42f, 0.08f), Vector3.zero, gold);
            }
            foreach (float x in new[] { -0.6f, 0.6f })
            {
                // Two short iron posts from 2.73 to 2.87 join the roof cap to the bottom of the
                // sign backing at 2.8.
                TableModelKit.Part(root, "SignPost", PrimitiveType.Cube,
                    new Vector3(x, 2.8f, 0.88f), new Vector3(0.06f, 0.14f, 0.06f),
                    Vector3.zero, iron);
            }

            // --- A balance scale at the left window, coins in the right pan.
            float counterTopY = 1.08f;
            float deskZ = 0.45f;
            // The scale stands at the left window on the counter top at 1.08, and every scale part
            // is offset from this point.
            Vector3 post = new Vector3(deskXs[0], counterTopY, deskZ);
            TableModelKit.Part(root, "ScaleFoot", PrimitiveType.Cylinder,
                post + new Vector3(0f, 0.012f, 0f), new Vector3(0.14f, 0.012f, 0.14f),
                Vector3.zero, bronze);
            TableModelKit.Part(root, "ScalePost", PrimitiveType.Cylinder,
                post + new Vector3(0f, 0.17f, 0f), new Vector3(0.022f, 0.16f, 0.022f),
                Vector3.zero, bronze);
            // The beam dips to the right, at 0.34 on the left end and 0.30 on the right, so the
            // coin pan reads as the heavier one.
            TableModelKit.Link(root, "ScaleBeam", post + new Vector3(-0.17f, 0.34f, 0f),
                post + new Vector3(0.17f, 0.3f, 0f), 0.016f, bronze);
            foreach (float side in new[] { -1f, 1f })
            {
                // Each chain hangs from its beam end down to its pan. The right pan hangs lower,
                // at 0.13 against 0.18, matching the beam's tilt.
                float chain = side < 0f ? 0.18f : 0.13f;
                Vector3 bearing = post + new Vector3(side * 0.17f, side < 0f ? 0.34f : 0.3f, 0f);
                TableModelKit.Link(root, "ScaleChain", bearing, post + new Vector3(side * 0.17f, chain, 0f),
                    0.006f, iron);
                TableModelKit.Part(root, "ScalePan", PrimitiveType.Cylinder,
                    post + new Vector3(side * 0.17f, chain, 0f), new Vector3(0.13f, 0.006f, 0.13f),
                    Vector3.zero, bronze);
            }
            // The coins rest on the right pan: 0.13 plus the pan's half thickness plus the stack's
            // 0.02 half height is about 0.155.
            TableModelKit.Part(root, "ScaleCoins", PrimitiveType.Cylinder,
                post + new Vector3(0.17f, 0.155f, 0f), new Vector3(0.06f, 0.02f, 0.06f),
                Vector3.zero, gold);

            // --- Coin stacks on a tray at the right window, and a ledger between.
            Vector3 rack = new Vector3(deskXs[1], counterTopY, deskZ);
            TableModelKit.Part(root, "Tray", PrimitiveType.Cube,
                rack + new Vector3(0f, 0.008f, 0f), new Vector3(0.48f, 0.016f, 0.24f), Vector3.zero, oakDark);
            // Each value is a stack's height. The cylinder is centred at half that height above
            // the 0.016 tray top, so every base sits on the tray. The stacks run from x = -0.17 to
            // 0.17 round the right window.
            float[] stacks = { 0.05f, 0.08f, 0.04f, 0.07f, 0.03f };
            for (int i = 0; i < stacks.Length; i++)
            {
                TableModelKit.Part(root, "CoinStack", PrimitiveType.Cylinder,
                    rack + new Vector3((i - 2) * 0.085f, 0.016f + stacks[i] / 2f, 0f),
                    new Vector3(0.062f, stacks[i] / 2f, 0.062f), Vector3.zero,
                    i == 4 ? steel : gold);
            }
            // The ledger lies centred between the windows at x = 0 and is turned 12 degrees. Its
            // pages are slightly smaller, so the red cover shows round them.
            TableModelKit.Part(root, "Ledger", PrimitiveType.Cube,
                new Vector3(0f, counterTopY + 0.02f, deskZ), new Vector3(0.3f, 0.04f, 0.22f),
                new Vector3(0f, 12f, 0f), red);
            TableModelKit.Part(root, "LedgerPages", PrimitiveType.Cube,
                new Vector3(0f, counterTopY + 0.02f, deskZ), new Vector3(0.28f, 0.032f, 0.205f),
                new Vector3(0f, 12f, 0f), TableModelKit.Make(new Color(0.88f, 0.82f, 0.66f), null, 0.1f));

            // --- A lantern over each window; only the left one casts light.
            foreach (float deskX in deskXs)
            {
                TableModelKit.Part(root, "LanternChain", PrimitiveType.Cube,
                    new Vector3(deskX, 2.48f, deskZ), new Vector3(0.012f, 0.22f, 0.012f),
                    Vector3.zero, iron);
                // Only the left window's lantern gets range 6. The right one gets 0, so it has a
                // flame only and its 1.4 intensity goes unused.
                Lantern(root, new Vector3(deskX, 2.26f, deskZ), 1.2f, deskX < 0f ? 6f : 0f, 1.4f);
            }
            // A second real light shines on the painted sign from 1.75 in front of the cage.
            Light signLight = TableModelKit.AddLight(root, "SignLight", new Vector3(0f, 2.7f, 1.75f), new Color(1f, 0.78f, 0.5f), 4.0f, 1.1f);
            signLight.gameObject.AddComponent<CandleFlicker>();

            // The counter box and ColliderBars span the whole front, so the front doorway is
            // blocked. At the back, ColliderBack ends at about 0.58 and the lintel box only covers
            // 2.15 to 2.6, which leaves the back door walkable below it.
            TableModelKit.AddBox(root, "ColliderCounter", new Vector3(0f, 0.525f, counterZ + 0.04f), new Vector3(3.3f, 1.11f, 0.78f));
            TableModelKit.AddBox(root, "ColliderBars", new Vector3(0f, 1.825f, barZ), new Vector3(3.2f, 1.55f, 0.1f));
            foreach (float side in new[] { -1f, 1f })
            {
                TableModelKit.AddBox(root, "ColliderSide", new Vector3(side * 1.54f, 1.3f, 0f), new Vector3(0.14f, 2.6f, 1.7f));
            }
            TableModelKit.AddBox(root, "ColliderBack", new Vector3((backLeft + backRight) / 2f, 1.3f, -0.81f), new Vector3(backRight - backLeft + 0.1f, 2.6f, 0.1f));
            TableModelKit.AddBox(root, "ColliderLintel", new Vector3(backRight + 0.05f + 0.475f, 2.375f, -0.81f), new Vector3(0.95f, 0.45f, 0.1f));
            TableModelKit.AddBox(root, "ColliderRoof", new Vector3(0f, 2.68f, 0f), new Vector3(3.5f, 0.16f, 2f));
            // CashierCage is added last, once every part and collider exists.
            prefab.AddComponent<CashierCage>();
        }

        /// <summary>Builds a clamped, mipmapped texture from RGBA bytes stored top row first.</summary>
        private static Texture2D PaintedTexture(byte[] rgba, int width, int height)
        {
            // Unity stores texture rows bottom first, so destination row y is filled from source
            // row height − 1 − y. Example: for 540 × 126, y = 0 reads from byte 125 × 540 × 4.
            // rgba must hold at least width × height × 4 bytes.
            Color32[] colors = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                int src = (height - 1 - y) * width * 4;
                for (int x = 0; x < width; x++, src += 4)
                {
                    // Only the red, green and blue bytes are used. Alpha is forced to 255, so
                    // painted art is always opaque.
                    colors[y * width + x] = new Color32(rgba[src], rgba[src + 1], rgba[src + 2], 255);
                }
            }
            // The final true gives the texture mipmaps, which Apply fills. Clamp stops the edge
            // pixels from sampling the opposite side.
            Texture2D wall = new Texture2D(width, height, TextureFormat.RGBA32, true);
            wall.SetPixels32(colors);
            wall.wrapMode = TextureWrapMode.Clamp;
            wall.filterMode = FilterMode.Trilinear;
            wall.anisoLevel = 8;
            wall.Apply();
            return wall;
        }

        // -----------------------------------------------------------------
        //  Bar with video poker machines
        // -----------------------------------------------------------------

        public static void BuildBar(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Materials();
            Transform root = TableModelKit.Root(prefab, "CasinoBarVisual");

            // The machine positions are listed right to left. The collider code below treats the
            // first entry as the rightmost machine and the last as the leftmost.
            float[] machineXs = { 3.45f, 2.25f };
            // These bar-only materials are made on each call rather than cached with the shared
            // fields.
            Material topWood = TableModelKit.Make(new Color(0.8f, 0.6f, 0.4f), TableModelKit.WoodTexture(), 0.18f);
            Material horn = TableModelKit.Make(new Color(0.88f, 0.82f, 0.66f), TableModelKit.WoodTexture(), 0.2f);
            // frontZ is the counter's front face: the body is centred at z = 0.5 with a depth of
            // 0.55, so it ends at 0.775.
            float frontZ = 0.775f;

            // --- Counter.
            TableModelKit.Part(root, "CounterBody", PrimitiveType.Cube,
                new Vector3(1.35f, 0.54f, 0.5f), new Vector3(5.3f, 1.08f, 0.55f), Vector3.zero, oakDark);
            TableModelKit.Part(root, "CounterTop", PrimitiveType.Cube,
                new Vector3(1.35f, 1.11f, 0.54f), new Vector3(5.44f, 0.07f, 0.75f), Vector3.zero, topWood);
            TableModelKit.Part(root, "CounterTrimTop", PrimitiveType.Cube,
                new Vector3(1.35f, 1.01f, frontZ + 0.012f), new Vector3(5.3f, 0.03f, 0.02f), Vector3.zero, gold);
            TableModelKit.Part(root, "CounterTrimBottom", PrimitiveType.Cube,
                new Vector3(1.35f, 0.1f, frontZ + 0.012f), new Vector3(5.3f, 0.03f, 0.02f), Vector3.zero, gold);

            // Ten panels at x = (i − 2) × 0.52 run from -1.04 to 3.64, with alternating red and
            // blue shields.
            for (int i = 0; i < 10; i++)
            {
                float x = (i - 2) * 0.52f;
                TableModelKit.Part(root, "Panel", PrimitiveType.Cube,
                    new Vector3(x, 0.55f, frontZ + 0.008f), new Vector3(0.44f, 0.66f, 0.016f),
                    Vector3.zero, oak);
                TableModelKit.Part(root, "Shield", PrimitiveType.Cylinder,
                    new Vector3(x, 0.58f, frontZ + 0.022f), new Vector3(0.26f, 0.006f, 0.26f),
                    new Vector3(90f, 0f, 0f), i % 2 == 0 ? red : blue);
                TableModelKit.Part(root, "ShieldBoss", PrimitiveType.Sphere,
                    new Vector3(x, 0.58f, frontZ + 0.03f), Vector3.one * 0.06f,
                    Quaternion.identity, gold);
            }

            // --- Foot rail on brackets.
            TableModelKit.Link(root, "FootRail", new Vector3(-1.25f, 0.2f, frontZ + 0.16f),
                new Vector3(3.95f, 0.2f, frontZ + 0.16f), 0.045f, gold);
            // Six brackets tie the rail back to the counter face along its length, from x = -1 to
            // 3.9.
            foreach (float x in new[] { -1f, 0f, 1f, 1.9f, 2.85f, 3.9f })
            {
                TableModelKit.Link(root, "RailBracket", new Vector3(x, 0.2f, frontZ),
                    new Vector3(x, 0.2f, frontZ + 0.16f), 0.03f, bronze);
            }

            // --- Tankards, a drinking horn and a lantern on the counter.
            float topY = 1.145f;
            // The counter top is at 1.145. A cylinder centred 0.07 above it with a Y scale of 0.07
            // is 0.14 tall, so each tankard stands on the top.
            foreach (float x in new[] { -0.85f, -0.55f, 0.35f, 1.25f, 1.52f })
            {
                TableModelKit.Part(root, "Tankard", PrimitiveType.Cylinder,
                    new Vector3(x, topY + 0.07f, 0.58f), new Vector3(0.1f, 0.07f, 0.1f), Vector3.zero, oak);
                TableModelKit.Part(root, "TankardBand", PrimitiveType.Cylinder,
                    new Vector3(x, topY + 0.1f, 0.58f), new Vector3(0.106f, 0.012f, 0.106f), Vector3.zero, iron);
                TableModelKit.Part(root, "TankardHandle", PrimitiveType.Cube,
                    new Vector3(x + 0.065f, topY + 0.07f, 0.58f), new Vector3(0.02f, 0.08f, 0.025f), Vector3.zero, oak);
            }

            // The horn is three tapering links joined end to end, each starting where the previous
            // one ends, with a gold sphere at the wide mouth.
            Vector3 hornAt = new Vector3(0.8f, topY, 0.55f);
            TableModelKit.Part(root, "HornStand", PrimitiveType.Cube,
                hornAt + new Vector3(0f, 0.03f, 0f), new Vector3(0.16f, 0.06f, 0.08f), Vector3.zero, oakDark);
            TableModelKit.Link(root, "Horn1", hornAt + new Vector3(-0.12f, 0.1f, 0f), hornAt + new Vector3(0.02f, 0.09f, 0f), 0.075f, horn);
            TableModelKit.Link(root, "Horn2", hornAt + new Vector3(0.02f, 0.09f, 0f), hornAt + new Vector3(0.12f, 0.14f, 0f), 0.055f, horn);
            TableModelKit.Link(root, "Horn3", hornAt + new Vector3(0.12f, 0.14f, 0f), hornAt + new Vector3(0.17f, 0.22f, 0f), 0.03f, horn);
            TableModelKit.Part(root, "HornRim", PrimitiveType.Sphere,
                hornAt + new Vector3(-0.12f, 0.1f, 0f), Vector3.one * 0.085f, Quaternion.identity, gold);

            // A table lantern stands at the left end on a 0.28 post. The size 1 lantern 0.37 above
            // the top has its base just over the post.
            Vector3 lampAt = new Vector3(-1.15f, topY, 0.5f);
            TableModelKit.Part(root, "LanternPost", PrimitiveType.Cube,
                lampAt + new Vector3(0f, 0.14f, 0f), new Vector3(0.025f, 0.28f, 0.025f), Vector3.zero, oakDark);
            TableModelKit.Part(root, "LanternFoot", PrimitiveType.Cube,
                lampAt + new Vector3(0f, 0.01f, 0f), new Vector3(0.1f, 0.02f, 0.1f), Vector3.zero, bronze);
            Lantern(root, lampAt + new Vector3(0f, 0.37f, 0f), 1f, 6f, 1.5f);

            // --- The back rack with two shelves.
            foreach (float side in new[] { -1f, 1f })
            {
                // The rack sides at x = -1.26 and 3.96 bound the back rack, which is 2.4 tall and
                // stands at z = -0.62.
                TableModelKit.Part(root, "RackSide", PrimitiveType.Cube,
                    new Vector3(1.35f + side * 2.61f, 1.2f, -0.62f), new Vector3(0.08f, 2.4f, 0.42f),
                    Vector3.zero, oakDark);
            }
            TableModelKit.Part(root, "RackBack", PrimitiveType.Cube,
                new Vector3(1.35f, 1.2f, -0.81f), new Vector3(5.22f, 2.4f, 0.04f), Vector3.zero, oak);
            TableModelKit.Part(root, "RackTop", PrimitiveType.Cube,
                new Vector3(1.35f, 2.4f, -0.62f), new Vector3(5.38f, 0.08f, 0.5f), Vector3.zero, oakDark);
            TableModelKit.Part(root, "RackTopTrim", PrimitiveType.Cube,
                new Vector3(1.35f, 2.35f, -0.398f), new Vector3(5.3f, 0.025f, 0.02f), Vector3.zero, gold);
            // Two shelves: the lower one at 0.42 holds the barrels and the upper one at 1.32 holds
            // the small items.
            foreach (float y in new[] { 0.42f, 1.32f })
            {
                TableModelKit.Part(root, "Shelf", PrimitiveType.Cube,
                    new Vector3(1.35f, y, -0.62f), new Vector3(5.14f, 0.05f, 0.42f), Vector3.zero, topWood);
            }

            // --- Barrels lying on chocks on the lower shelf.
            foreach (float x in new[] { -0.8f, 0f, 0.8f, 1.6f, 2.4f, 3.2f })
            {
                // The barrel centre is at 0.745. With a radius of 0.29 its underside is at 0.455,
                // just above the lower shelf top at 0.445, and the chock spans 0.45 to 0.5 beneath
                // it.
                Vector3 barrel = new Vector3(x, 0.745f, -0.62f);
                // A 90 degree turn about X lays the cylinder along Z, front to back. That is why
                // the hoops are offset by dz along Z and the tap sits on the front end at +0.21.
                Vector3 lying = new Vector3(90f, 0f, 0f);
                TableModelKit.Part(root, "Barrel", PrimitiveType.Cylinder,
                    barrel, new Vector3(0.58f, 0.19f, 0.58f), lying, oak);
                TableModelKit.Part(root, "BarrelBelly", PrimitiveType.Cylinder,
                    barrel, new Vector3(0.62f, 0.1f, 0.62f), lying, oak);
                foreach (float dz in new[] { -0.13f, 0.13f })
                {
                    TableModelKit.Part(root, "BarrelHoop", PrimitiveType.Cylinder,
                        barrel + new Vector3(0f, 0f, dz), new Vector3(0.605f, 0.012f, 0.605f), lying, iron);
                }
                TableModelKit.Part(root, "BarrelTap", PrimitiveType.Cylinder,
                    barrel + new Vector3(0f, -0.14f, 0.21f), new Vector3(0.03f, 0.04f, 0.03f), lying, bronze);
                TableModelKit.Part(root, "BarrelChock", PrimitiveType.Cube,
                    barrel + new Vector3(0f, -0.27f, 0f), new Vector3(0.4f, 0.05f, 0.3f), Vector3.zero, oakDark);
            }

            // --- Bottles, jugs, goblets, kegs, horns, cups and tankards on the
            // upper shelf, one character of the layout per slot.
            Material green = TableModelKit.Make(new Color(0.13f, 0.34f, 0.19f), null, 0.75f, 0.1f);
            Material blueGlass = TableModelKit.Make(new Color(0.13f, 0.24f, 0.46f), null, 0.75f, 0.1f);
            Material amber = TableModelKit.Make(new Color(0.7f, 0.4f, 0.1f), null, 0.75f, 0.1f);
            Material clay = TableModelKit.Make(new Color(0.6f, 0.34f, 0.22f), TableModelKit.LeatherTexture(), 0.1f);
            Material cork = TableModelKit.Make(new Color(0.74f, 0.62f, 0.44f), null, 0.05f);
            float shelfY = 1.345f;
            float shelfZ = -0.6f;
            // turned stands a cylinder on base height y at shelf depth. The centre is raised by
            // half the height, and the Y scale is half the height because the primitive is two
            // units tall. width is the diameter.
            Action<string, float, float, float, float, Material> turned = (name, x, y, width, height, mat) =>
                TableModelKit.Part(root, name, PrimitiveType.Cylinder,
                    new Vector3(x, y + height / 2f, shelfZ), new Vector3(width, height / 2f, width),
                    Vector3.zero, mat);

            // Each character picks one case of the switch below for one slot, left to right.
            // Nineteen slots at 0.26 spacing cover x = -1.04 to 3.64, the same span as the front
            // panels.
            const string layout = "BjGkAcHbJgtBkGaCjHb";
            for (int i = 0; i < layout.Length; i++)
            {
                float x = -1.04f + i * 0.26f;
                char code = layout[i];
                switch (code)
                {
                    case 'A':
                    case 'B':
                    case 'a':
                    case 'b':
                    {
                        // Upper-case A and B are tall, slim bottles and lower-case a and b are
                        // short, wide ones. B is green, b is blue, and A and a are amber.
                        bool tall = code == 'B' || code == 'A';
                        Material glass = code == 'B' ? green : code == 'b' ? blueGlass : amber;
                        float width = tall ? 0.085f : 0.11f;
                        // The parts stack upward from the shelf: the body, a 0.025 shoulder, the
                        // neck, then a 0.018 cork. Example for B: the body reaches 1.545, the
                        // shoulder 1.57, the neck 1.655, and the cork top 1.673.
                        float height = tall ? 0.2f : code == 'a' ? 0.1f : 0.13f;
                        float neck = tall ? 0.085f : 0.05f;
                        turned("Bottle", x, shelfY, width, height, glass);
                        turned("BottleShoulder", x, shelfY + height, width * 0.62f, 0.025f, glass);
                        turned("BottleNeck", x, shelfY + height + 0.025f, 0.034f, neck, glass);
                        turned("Cork", x, shelfY + height + 0.025f + neck, 0.03f, 0.018f, cork);
                        break;
                    }
                    case 'J':
                    case 'j':
                    {
                        // J is a bronze jug and j a clay one. The handle cube sits on the jug's
                        // left side, at -0.078.
                        Material jug = code == 'j' ? clay : bronze;
                        turned("Jug", x, shelfY, 0.13f, 0.17f, jug);
                        turned("JugNeck", x, shelfY + 0.17f, 0.075f, 0.05f, jug);
                        turned("JugLip", x, shelfY + 0.22f, 0.095f, 0.014f, jug);
                        TableModelKit.Part(root, "JugHandle", PrimitiveType.Cube,
                            new Vector3(x - 0.078f, shelfY + 0.13f, shelfZ), new Vector3(0.02f, 0.12f, 0.025f),
                            Vector3.zero, jug);
                        break;
                    }
                    case 'G':
                    case 'g':
                    {
                        // G is one full-size gold goblet. g is a pair of iron goblets at
                        // three-quarter scale, set 0.05 either side of the slot centre.
                        Material metal = code == 'G' ? gold : iron;
                        float scale = code == 'G' ? 1f : 0.75f;
                        foreach (float offset in code == 'G' ? new[] { 0f } : new[] { -0.05f, 0.05f })
                        {
                            turned("GobletFoot", x + offset, shelfY, 0.07f * scale, 0.01f, metal);
                            turned("GobletStem", x + offset, shelfY + 0.01f, 0.018f * scale, 0.07f * scale, metal);
                            turned("GobletBowl", x + offset, shelfY + 0.01f + 0.07f * scale, 0.085f * scale, 0.075f * scale, metal);
                        }
                        break;
                    }
                    // k is a small keg with a bulge and two hoops. Its tap is turned to lie along
                    // Z and pushed 0.1 towards the front.
                    case 'k':
                        turned("Keg", x, shelfY, 0.17f, 0.22f, oak);
                        turned("KegBelly", x, shelfY + 0.055f, 0.185f, 0.11f, oak);
                        turned("KegHoop", x, shelfY + 0.035f, 0.18f, 0.014f, iron);
                        turned("KegHoop", x, shelfY + 0.17f, 0.18f, 0.014f, iron);
                        TableModelKit.Part(root, "KegTap", PrimitiveType.Cylinder,
                            new Vector3(x, shelfY + 0.06f, shelfZ + 0.1f), new Vector3(0.022f, 0.03f, 0.022f),
                            new Vector3(90f, 0f, 0f), bronze);
                        break;
                    case 'H':
                    {
                        // H repeats the counter's drinking horn at a smaller size on its own
                        // stand.
                        Vector3 stand = new Vector3(x, shelfY, shelfZ);
                        TableModelKit.Part(root, "HornStand", PrimitiveType.Cube,
                            stand + new Vector3(0f, 0.025f, 0f), new Vector3(0.12f, 0.05f, 0.07f), Vector3.zero, oakDark);
                        TableModelKit.Link(root, "Horn1", stand + new Vector3(-0.09f, 0.085f, 0f), stand + new Vector3(0.02f, 0.075f, 0f), 0.06f, horn);
                        TableModelKit.Link(root, "Horn2", stand + new Vector3(0.02f, 0.075f, 0f), stand + new Vector3(0.09f, 0.12f, 0f), 0.042f, horn);
                        TableModelKit.Link(root, "Horn3", stand + new Vector3(0.09f, 0.12f, 0f), stand + new Vector3(0.12f, 0.18f, 0f), 0.022f, horn);
                        TableModelKit.Part(root, "HornRim", PrimitiveType.Sphere,
                            stand + new Vector3(-0.09f, 0.085f, 0f), Vector3.one * 0.068f, Quaternion.identity, gold);
                        break;
                    }
                    case 'C':
                    case 'c':
                        // c is a stack of three cups, each 0.006 narrower and 0.045 higher than
                        // the one below, with the middle one in lighter wood. C is a pair of horn
                        // cups side by side.
                        if (code == 'c')
                        {
                            for (int n = 0; n < 3; n++)
                            {
                                turned("Cup", x, shelfY + n * 0.045f, 0.085f - n * 0.006f, 0.055f, n == 1 ? topWood : oak);
                            }
                            break;
                        }
                        foreach (float offset in new[] { -0.05f, 0.05f })
                        {
                            turned("Cup", x + offset, shelfY, 0.075f, 0.085f, horn);
                        }
                        break;
                    case 't':
                        // t is a single tankard built like the ones on the counter.
                        turned("Tankard", x, shelfY, 0.1f, 0.14f, oak);
                        turned("TankardBand", x, shelfY + 0.09f, 0.106f, 0.024f, iron);
                        TableModelKit.Part(root, "TankardHandle", PrimitiveType.Cube,
                            new Vector3(x + 0.065f, shelfY + 0.07f, shelfZ), new Vector3(0.02f, 0.08f, 0.025f),
                            Vector3.zero, oak);
                        break;
                }
            }

            // --- The mural along the top of the rack, framed in gold.
            float wallZ = -0.79f;
            // The rack back's front face is at -0.79, and muralZ = -0.73 keeps the mural clear of
            // it.
            float muralY = 2.0275f;
            float muralZ = wallZ + 0.06f;
            // MuralTexture paints a new 2008 by 232 texture on every call.
            Material mural = TableModelKit.Make(Color.white, MuralTexture(), 0.05f);
            // Turned 180 degrees about Y so its visible side faces +Z, towards the customers, and
            // set to cast no shadow.
            TableModelKit.Part(root, "Mural", PrimitiveType.Quad,
                new Vector3(1.35f, muralY, muralZ), new Vector3(5.02f, 0.58f, 1f),
                new Vector3(0f, 180f, 0f), mural)
                .GetComponent<Renderer>().shadowCastingMode = Rendering.ShadowCastingMode.Off;
            foreach (float side in new[] { -1f, 1f })
            {
                // The frame bars at ±0.302 and ±2.522 sit half their own 0.025 thickness outside
                // the mural's edges: 0.29 + 0.0125 and 2.51 + 0.0125.
                TableModelKit.Part(root, "MuralFrame", PrimitiveType.Cube,
                    new Vector3(1.35f, muralY + side * 0.302f, wallZ + 0.035f), new Vector3(5.07f, 0.025f, 0.07f),
                    Vector3.zero, gold);
            }
            foreach (float side in new[] { -1f, 1f })
            {
                TableModelKit.Part(root, "MuralFrame", PrimitiveType.Cube,
                    new Vector3(1.35f + side * 2.522f, muralY, wallZ + 0.035f), new Vector3(0.025f, 0.58f, 0.07f),
                    Vector3.zero, gold);
            }

            // --- Video poker machines on the counter, a stool in front of each.
            float machineDepth = 0.6f;
            // seats holds one stool position per machine, in the same order as machineXs, 0.65 in
            // front of the counter face at z = 1.425.
            Vector3[] seats = new Vector3[machineXs.Length];
            for (int i = 0; i < machineXs.Length; i++)
            {
                // Each machine is given index i, so machine i, seat i and the collider
                // PokerMachine + i all belong to the same station.
                VideoPokerModel.BuildMachine(root, i, machineXs[i], topY, machineDepth, oak, oakDark, gold, bronze);
                seats[i] = new Vector3(machineXs[i], 0f, frontZ + 0.65f);
            }
            // All seats are built in one call, after the loop has filled the array.
            TableSeats.Build(prefab, null, 0f, new Color(0.5f, 0.08f, 0.1f), true, null, seats, 0f, null);

            // The middle lamp stands halfway between the two machines, at x = 2.85.
            Vector3 middleLamp = new Vector3((machineXs[0] + machineXs[1]) / 2f, topY, 0.5f);
            TableModelKit.Part(root, "LanternPost", PrimitiveType.Cube,
                middleLamp + new Vector3(0f, 0.14f, 0f), new Vector3(0.025f, 0.28f, 0.025f), Vector3.zero, oakDark);
            TableModelKit.Part(root, "LanternFoot", PrimitiveType.Cube,
                middleLamp + new Vector3(0f, 0.01f, 0f), new Vector3(0.1f, 0.02f, 0.1f), Vector3.zero, bronze);
            Lantern(root, middleLamp + new Vector3(0f, 0.37f, 0f), 1f, 6f, 1.5f);

            // The counter's collider stops where the machines begin; each machine
            // gets its own box, reaching halfway to its neighbour.
            float counterEnd = machineXs[machineXs.Length - 1] - 0.45f;
            // counterEnd lies 0.45 to the left of the leftmost machine: 2.25 − 0.45 = 1.80. The
            // counter box runs from -1.37 to 1.80, so its centre is 0.215 and its width 3.17.
            float colliderTop = 1.15f;
            TableModelKit.AddBox(root, "ColliderCounter",
                new Vector3((-1.37f + counterEnd) / 2f, colliderTop / 2f, 0.54f),
                new Vector3(counterEnd + 1.37f, colliderTop, 0.75f));
            for (int i = 0; i < machineXs.Length; i++)
            {
                // Each machine box reaches from the midpoint with its left neighbour, or
                // counterEnd for the leftmost, to the midpoint with its right neighbour, or 4.07
                // for the rightmost. With 3.45 and 2.25, machine 0 spans 2.85 to 4.07 and machine
                // 1 spans 1.80 to 2.85, so the boxes meet with no gap or overlap. This only holds
                // while machineXs runs from right to left.
                float low = i == machineXs.Length - 1 ? counterEnd : (machineXs[i] + machineXs[i + 1]) / 2f;
                float high = i == 0 ? 4.07f : (machineXs[i] + machineXs[i - 1]) / 2f;
                // Machine boxes stand 0.82 above the counter's 1.15 collider top, so they are 1.97
                // tall from the ground and slightly deeper than the counter box.
                TableModelKit.AddBox(root, "PokerMachine" + i,
                    new Vector3((low + high) / 2f, (colliderTop + 0.82f) / 2f, 0.57f),
                    new Vector3(high - low, colliderTop + 0.82f, 0.81f));
            }
            // The rack box covers the rack sides, back, top and shelves in one piece.
            TableModelKit.AddBox(root, "ColliderRack", new Vector3(1.35f, 1.2f, -0.62f), new Vector3(5.38f, 2.48f, 0.46f));
            // These components are added last, once all parts, seats and colliders exist.
            prefab.AddComponent<VideoPokerBar>();
            prefab.AddComponent<VideoPokerVisuals>();
        }

        // -----------------------------------------------------------------
        //  Cigar lounge
        // -----------------------------------------------------------------

        public static void BuildLounge(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Materials();
            Transform root = TableModelKit.Root(prefab, "CasinoLoungeVisual");
            // The couch, its seats and its back colliders come first from LoungeCouch, with "Cigar
            // Lounge" passed as the seat name.
            LoungeCouch(prefab, root, "Cigar Lounge");

            // These lounge materials are made on each call. The ember uses the glowing material,
            // so the lit tips stand out.
            Material tobacco = TableModelKit.Make(new Color(0.34f, 0.2f, 0.1f), TableModelKit.LeatherTexture(), 0.12f);
            Material ember = TableModelKit.Glowing(new Color(1f, 0.5f, 0.2f), new Color(2.2f, 0.9f, 0.3f));
            Material ash = TableModelKit.Make(new Color(0.62f, 0.6f, 0.58f), null, 0.05f);

            // --- A round pedestal table in the middle of the couch.
            TableModelKit.Part(root, "TableFoot", PrimitiveType.Cylinder,
                new Vector3(0f, 0.03f, 0f), new Vector3(0.62f, 0.03f, 0.62f), Vector3.zero, oakDark);
            // The table is stacked cylinders: a foot, a stem with a gold band, then a top 1.0 wide
            // from 0.39 to 0.44, with a slightly wider gold rim round its edge.
            TableModelKit.Part(root, "TableStem", PrimitiveType.Cylinder,
                new Vector3(0f, 0.22f, 0f), new Vector3(0.2f, 0.19f, 0.2f), Vector3.zero, oak);
            TableModelKit.Part(root, "TableStemBand", PrimitiveType.Cylinder,
                new Vector3(0f, 0.22f, 0f), new Vector3(0.23f, 0.02f, 0.23f), Vector3.zero, gold);
            TableModelKit.Part(root, "TableTop", PrimitiveType.Cylinder,
                new Vector3(0f, 0.415f, 0f), new Vector3(1f, 0.025f, 1f), Vector3.zero, oakDark);
            TableModelKit.Part(root, "TableRim", PrimitiveType.Cylinder,
                new Vector3(0f, 0.41f, 0f), new Vector3(1.03f, 0.012f, 1.03f), Vector3.zero, gold);

            // cigar places one cigar at `at`. yaw turns it about Y, and tilt raises its tip above
            // horizontal. A lit cigar also gets ash and an ember at its tip.
            Action<Vector3, float, float, bool> cigar = (at, yaw, tilt, lit) =>
            {
                // A 90 degree roll about Z lays the cylinder flat, and subtracting tilt lifts its
                // tip. With tilt 0 the cigar lies level. With tilt 12 the roll is 78 degrees and
                // the tip rises.
                Quaternion turn = Quaternion.Euler(0f, yaw, 0f) * Quaternion.Euler(0f, 0f, 90f - tilt);
                // axis is the cigar's long direction. The band sits 0.022 behind the centre, the
                // ash 0.071 ahead (just past the 0.065 half length), and the ember 0.062 ahead,
                // inside the ash.
                Vector3 axis = turn * Vector3.up;
                TableModelKit.Part(root, "Cigar", PrimitiveType.Cylinder,
                    at, new Vector3(0.022f, 0.065f, 0.022f), turn, tobacco);
                TableModelKit.Part(root, "CigarBand", PrimitiveType.Cylinder,
                    at - axis * 0.022f, new Vector3(0.0235f, 0.008f, 0.0235f), turn, gold);
                if (!lit) return;
                TableModelKit.Part(root, "CigarAsh", PrimitiveType.Cylinder,
                    at + axis * 0.071f, new Vector3(0.021f, 0.007f, 0.021f), turn, ash);
                TableModelKit.Part(root, "CigarEmber", PrimitiveType.Sphere,
                    at + axis * 0.062f, Vector3.one * 0.026f, Quaternion.identity, ember);
            };

            // --- An open humidor with a row of cigars.
            Vector3 box = new Vector3(-0.1f, 0.44f, -0.08f);
            Quaternion boxTurn = Quaternion.Euler(0f, 20f, 0f);
            // inBox turns a point given in the humidor's own frame by 20 degrees and moves it to
            // the humidor's spot on the table top at 0.44.
            Func<Vector3, Vector3> inBox = v => box + boxTurn * v;
            TableModelKit.Part(root, "HumidorBase", PrimitiveType.Cube,
                inBox(new Vector3(0f, 0.035f, 0f)), new Vector3(0.34f, 0.07f, 0.22f), boxTurn, oak);
            TableModelKit.Part(root, "HumidorLining", PrimitiveType.Cube,
                inBox(new Vector3(0f, 0.066f, 0f)), new Vector3(0.31f, 0.012f, 0.19f), boxTurn, red);
            // The lid stands at the back edge of the box, tilted 18 degrees back so the box reads
            // as open.
            TableModelKit.Part(root, "HumidorLid", PrimitiveType.Cube,
                inBox(new Vector3(0f, 0.155f, -0.145f)), new Vector3(0.34f, 0.2f, 0.02f),
                boxTurn * Quaternion.Euler(-18f, 0f, 0f), oak);
            TableModelKit.Part(root, "HumidorLidLining", PrimitiveType.Cube,
                inBox(new Vector3(0f, 0.155f, -0.132f)), new Vector3(0.3f, 0.16f, 0.006f),
                boxTurn * Quaternion.Euler(-18f, 0f, 0f), red);
            TableModelKit.Part(root, "HumidorClasp", PrimitiveType.Cube,
                inBox(new Vector3(0f, 0.045f, 0.113f)), new Vector3(0.05f, 0.03f, 0.01f), boxTurn, gold);
            for (int i = 0; i < 9; i++)
            {
                // Nine cigars lie 0.029 apart, from -0.115 to 0.117, along the box's depth. Each
                // band sits 0.03 along that same direction from its cigar's centre.
                Vector3 at = inBox(new Vector3(-0.115f + i * 0.029f, 0.083f, 0f));
                Quaternion lying = boxTurn * Quaternion.Euler(90f, 0f, 0f);
                TableModelKit.Part(root, "Cigar", PrimitiveType.Cylinder,
                    at, new Vector3(0.024f, 0.075f, 0.024f), lying, tobacco);
                TableModelKit.Part(root, "CigarBand", PrimitiveType.Cylinder,
                    at + boxTurn * new Vector3(0f, 0f, 0.03f), new Vector3(0.0255f, 0.008f, 0.0255f), lying, gold);
            }

            // --- An ashtray with a lit cigar resting on it, and two more on the table.
            Vector3 tray = new Vector3(0.24f, 0.44f, 0.14f);
            TableModelKit.Part(root, "Ashtray", PrimitiveType.Cylinder,
                tray + Vector3.up * 0.008f, new Vector3(0.17f, 0.008f, 0.17f), Vector3.zero, bronze);
            TableModelKit.Part(root, "AshtrayRim", PrimitiveType.Cylinder,
                tray + Vector3.up * 0.02f, new Vector3(0.19f, 0.006f, 0.19f), Vector3.zero, bronze);
            TableModelKit.Part(root, "AshtrayWell", PrimitiveType.Cylinder,
                tray + Vector3.up * 0.024f, new Vector3(0.14f, 0.004f, 0.14f), Vector3.zero, ash);
            Vector3 resting = tray + new Vector3(-0.045f, 0.045f, 0.02f);
            // The resting cigar: yaw 35, tilt 12, lit.
            cigar(resting, 35f, 12f, true);
            // The smoke starts 0.075 along the resting cigar's axis, computed from the same 35
            // degree yaw and the same 90 − 12 = 78 degree roll. A change to that cigar's yaw or
            // tilt needs the same change here.
            CigarSmoke.Build(root, resting
                + Quaternion.Euler(0f, 35f, 0f) * Quaternion.Euler(0f, 0f, 78f) * Vector3.up * 0.075f);
            // Two unlit cigars lie flat on the table top at 0.452.
            cigar(new Vector3(-0.22f, 0.452f, 0.24f), -25f, 0f, false);
            cigar(new Vector3(-0.15f, 0.452f, 0.28f), -40f, 0f, false);
            TableModelKit.Part(root, "Cutter", PrimitiveType.Cube,
                new Vector3(0.05f, 0.446f, 0.3f), new Vector3(0.07f, 0.008f, 0.04f),
                new Vector3(0f, 30f, 0f), iron);

            foreach (float side in new[] { -1f, 1f })
            {
                // The two gold cups stand at (0.34, -0.16) and (-0.22, -0.36) on the table top.
                Vector3 cupAt = new Vector3(0.28f * side + 0.06f, 0.44f, -0.26f + 0.1f * side);
                TableModelKit.Part(root, "Cup", PrimitiveType.Cylinder,
                    cupAt + Vector3.up * 0.045f, new Vector3(0.075f, 0.045f, 0.075f), Vector3.zero, gold);
            }

            // A size 1 lantern stands at the table centre with its own light.
            Lantern(root, new Vector3(0.06f, 0.56f, 0f), 1f, 6f, 1.4f);
            // Only the table gets a collider here. The couch's colliders come from LoungeCouch.
            TableModelKit.AddBox(root, "ColliderTable", new Vector3(0f, 0.22f, 0f), new Vector3(0.72f, 0.44f, 0.72f));
        }

        /// <summary>
        /// A curved leather couch sweeping from 45 to 315 degrees round the
        /// piece's centre, with button tufting, arms and six seats.
        /// </summary>
        private static void LoungeCouch(GameObject prefab, Transform root, string seatName)
        {
            // Seat and back share the leather texture in two shades.
            Material seat = TableModelKit.Make(new Color(0.36f, 0.12f, 0.09f), TableModelKit.LeatherTexture(), 0.38f);
            Material back = TableModelKit.Make(new Color(0.24f, 0.08f, 0.06f), TableModelKit.LeatherTexture(), 0.34f);

            // Each part is a cross-section swept round from 45 to 315 degrees in 54 steps. The
            // arms and buttons below use direction (sin, cos) of the same angles, so the opening
            // faces +Z. The first two section numbers act as inner and outer radius: the seats sit
            // at 1.255, midway across the seat's 0.93 to 1.58, and the buttons at 1.486, on the
            // back's 1.48 inner face.
            TableModelKit.MeshPart(root, "Plinth", TableModelKit.Sweep(
                TableModelKit.RoundedSection(0.98f, 1.73f, 0f, 0.14f, 0.02f, 2), 45f, 315f, 54, 1.2f), oakDark);
            TableModelKit.MeshPart(root, "Seat", TableModelKit.Sweep(
                TableModelKit.RoundedSection(0.93f, 1.58f, 0.12f, 0.46f, 0.08f, 4), 45f, 315f, 54, 1.6f), seat);
            TableModelKit.MeshPart(root, "Back", TableModelKit.Sweep(
                TableModelKit.RoundedSection(1.48f, 1.76f, 0.16f, 1f, 0.12f, 4), 45f, 315f, 54, 1.6f), back);
            TableModelKit.MeshPart(root, "PlinthTrim", TableModelKit.Sweep(
                TableModelKit.RoundedSection(1.725f, 1.745f, 0.12f, 0.15f, 0.008f, 2), 45f, 315f, 54, 1f), gold);

            // An arm closes each end of the sweep: a thick bar from radius 0.95 to 1.72 at height
            // 0.59, a gold boss at its inner end and a post under it.
            foreach (float degrees in new[] { 45f, 315f })
            {
                float rad = degrees * Mathf.Deg2Rad;
                Vector3 dir = new Vector3(Mathf.Sin(rad), 0f, Mathf.Cos(rad));
                TableModelKit.Link(root, "Arm", dir * 0.95f + Vector3.up * 0.59f,
                    dir * 1.72f + Vector3.up * 0.59f, 0.22f, back);
                TableModelKit.Part(root, "ArmBoss", PrimitiveType.Sphere,
                    dir * 0.92f + Vector3.up * 0.59f, Vector3.one * 0.11f, Quaternion.identity, gold);
                TableModelKit.Link(root, "ArmPost", dir * 1.03f + Vector3.up * 0.1f,
                    dir * 1.03f + Vector3.up * 0.56f, 0.16f, back);
            }

            // Button columns sit every 13.5 degrees from 54 to 310.5, giving twenty columns in two
            // rows, 40 buttons in all. The bound of 311 rather than 310.5 leaves room for float
            // drift.
            for (float degrees = 54f; degrees < 311f; degrees += 13.5f)
            {
                float rad = degrees * Mathf.Deg2Rad;
                Vector3 dir = new Vector3(Mathf.Sin(rad), 0f, Mathf.Cos(rad));
                foreach (float y in new[] { 0.64f, 0.84f })
                {
                    // The upper row sits 0.012 further out than the lower one.
                    TableModelKit.Part(root, "Button", PrimitiveType.Sphere,
                        dir * (1.486f + (y > 0.8f ? 0.012f : 0f)) + Vector3.up * y,
                        Vector3.one * 0.035f, Quaternion.identity, gold);
                }
            }

            // Six seats sit every 45 degrees between the arms. 67.5 is 22.5 past the 45 degree
            // arm, and 292.5 is 22.5 short of the 315 degree arm.
            float[] seatAngles = { 67.5f, 112.5f, 157.5f, 202.5f, 247.5f, 292.5f };
            // Seats go on the prefab, not under root, at radius 1.255. The other numbers are
            // passed through to TableSeats as they stand.
            TableSeats.BuildPlain(prefab, seatAngles, 1.255f, 0.46f, 0.98f, 0.65f, seatName);

            // Nine back colliders sit at 60, 90 … 300 degrees, radius 1.62. LookRotation(dir)
            // turns each so its 0.28 depth runs outward and its 0.95 width runs along the curve.
            // They are built by hand because they need a rotation, which the AddBox calls here
            // never pass.
            for (float degrees = 60f; degrees < 315f; degrees += 30f)
            {
                float rad = degrees * Mathf.Deg2Rad;
                Vector3 dir = new Vector3(Mathf.Sin(rad), 0f, Mathf.Cos(rad));
                GameObject collider = new GameObject("ColliderBack") { layer = TableModelKit.PieceLayer };
                collider.transform.SetParent(root, false);
                collider.transform.localPosition = dir * 1.62f + Vector3.up * 0.5f;
                collider.transform.localRotation = Quaternion.LookRotation(dir);
                collider.AddComponent<BoxCollider>().size = new Vector3(0.95f, 1f, 0.28f);
            }
        }

        private static Texture2D MuralTexture()
        {
            // 2008 by 232 must match the byte array that MuralPainter.Paint returns.
            return PaintedTexture(MuralPainter.Paint(), 2008, 232);
        }

        // -----------------------------------------------------------------
        //  Carpet
        // -----------------------------------------------------------------

        public static void BuildCarpet(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Materials();
            Transform root = TableModelKit.Root(prefab, "CasinoCarpetVisual");
            // The carpet texture is painted anew on every call.
            Material carpet = TableModelKit.Make(Color.white, CarpetTexture(), 0.05f);
            // A slab 1.5 by 3 and 0.02 thick, resting on the floor and casting no shadow.
            TableModelKit.Part(root, "Carpet", PrimitiveType.Cube,
                new Vector3(0f, 0.01f, 0f), new Vector3(1.5f, 0.02f, 3f), Vector3.zero, carpet)
                .GetComponent<Renderer>().shadowCastingMode = Rendering.ShadowCastingMode.Off;
            // The collider has exactly the slab's size and position.
            TableModelKit.AddBox(root, "Collider", new Vector3(0f, 0.01f, 0f), new Vector3(1.5f, 0.02f, 3f));
        }

        /// <summary>A red runner with gold and dark borders and a row of diamonds down its middle.</summary>
        private static Texture2D CarpetTexture()
        {
            // 128 by 256 keeps the slab's 1.5 by 3 proportions.
            Texture2D texture = new Texture2D(128, 256, TextureFormat.RGBA32, true);
            Color baseRed = new Color(0.46f, 0.07f, 0.08f);
            Color darkRed = new Color(0.30f, 0.04f, 0.05f);
            Color goldThread = new Color(0.86f, 0.64f, 0.24f);
            for (int y = 0; y < 256; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    // edge is the pixel's distance to the nearest border. The bands by distance
                    // are 0–3 dark red, 4–7 base red, 8–10 gold, 11–16 dark red, 17–18 gold, 19–25
                    // base red, and the diamond pattern from 26 inward.
                    int edge = Mathf.Min(Mathf.Min(x, 127 - x), Mathf.Min(y, 255 - y));
                    Color color = baseRed;
                    if (edge < 4)
                    {
                        color = darkRed;
                    }
                    else if (edge >= 8 && edge < 11)
                    {
                        color = goldThread;
                    }
                    else if (edge >= 11 && edge < 17)
                    {
                        color = darkRed;
                    }
                    else if (edge >= 17 && edge < 19)
                    {
                        color = goldThread;
                    }
                    else if (edge >= 26)
                    {
                        // dx and dy are scaled distances to the nearest diamond centre, at x = 64
                        // and every 32 rows where y % 32 is 16. dx + dy < 1 falls inside a diamond
                        // 15 pixels half-wide and 13 half-tall.
                        float dx = Mathf.Abs(x - 64f) / 15f;
                        float dy = Mathf.Abs(y % 32 - 16f) / 13f;
                        float diamond = dx + dy;
                        // Values from 0.72 to 1 form a gold outline, and the core below 0.72 is
                        // dark red. Example on a centre row: x = 74 gives 0.67 (dark), x = 76
                        // gives 0.8 (gold), and x = 80 gives 1.07 (base red).
                        if (diamond < 1f && diamond > 0.72f)
                        {
                            color = goldThread;
                        }
                        else if (diamond <= 0.72f)
                        {
                            color = darkRed;
                        }
                    }
                    // shade multiplies each colour by roughly 0.9 to 1.09, from a fine Perlin
                    // grain plus a slow wash, so the weave does not look flat.
                    float shade = 0.9f + 0.14f * Mathf.PerlinNoise(x * 0.9f, y * 0.9f)
                                  + 0.05f * Mathf.PerlinNoise(x * 0.11f, y * 0.11f);
                    texture.SetPixel(x, y, new Color(color.r * shade, color.g * shade, color.b * shade, 1f));
                }
            }
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Trilinear;
            texture.anisoLevel = 8;
            // Apply(true) rebuilds the mipmaps from the pixels set above.
            texture.Apply(true);
            return texture;
        }

        // -----------------------------------------------------------------
        //  Spiral staircase
        // -----------------------------------------------------------------

        /// <summary>The stair's full rise: one storey plus 2.4 cm.</summary>
        private static float StairHeight => PavilionJoins.Storey + 0.024f;

        /// <summary>
        /// A spiral stair of twenty treads round a central pole, walled in
        /// stained glass with a gold handrail, ending on a glazed landing.
        /// Walking is carried by sloped ramp colliders under the treads.
        /// </summary>
        public static void BuildStairs(GameObject prefab)
        {
            // The round table's snap points are removed, and their count is logged.
            TableModelKit.Strip(prefab);
            CasinoPlugin.Log.LogInfo("Spiral Staircase: removed " + TableModelKit.RemoveSnapPoints(prefab) + " snap points inherited from the round table.");
            Materials();
            Transform root = TableModelKit.Root(prefab, "CasinoStairVisual");

            // The pole stands off the prefab origin at (-1.65, 1.7). Every stair position is taken
            // round this centre through at().
            Vector3 centre = new Vector3(-1.65f, 0f, 1.7f);
            float height = StairHeight;
            // The height is split into 21 rises: twenty treads, the first at one rise and the last
            // at 20/21 of the height, then the landing at the full height.
            float rise = height / 21f;
            // start is the angle of the landing end. Tread i sits at start − (20 − i) × 20, so i =
            // 0 is at -490 and i = 19 at -110, climbing 20 degrees per step and 400 degrees in
            // all.
            float start = -90f;

            // at returns the point at the given angle in degrees and radius round the centre,
            // measured in the XZ plane from +X towards +Z, at height y.
            Func<float, float, float, Vector3> at = (angle, radius, y) =>
                centre + new Vector3(
                    Mathf.Cos(angle * Mathf.Deg2Rad) * radius, y,
                    Mathf.Sin(angle * Mathf.Deg2Rad) * radius);

            Material glass = StainedGlass();

            // The pole runs from the ground to one metre above the landing, height + 1, where the
            // cap sits.
            TableModelKit.Part(root, "StairPole", PrimitiveType.Cylinder,
                centre + Vector3.up * (height + 1f) / 2f,
                new Vector3(0.22f, (height + 1f) / 2f, 0.22f),
                Vector3.zero, oakDark);
            TableModelKit.Part(root, "StairPoleFoot", PrimitiveType.Cylinder,
                centre + Vector3.up * 0.08f, new Vector3(0.38f, 0.08f, 0.38f),
                Vector3.zero, oak);
            TableModelKit.Part(root, "StairPoleCap", PrimitiveType.Sphere,
                centre + Vector3.up * (height + 1.05f),
                Vector3.one * 0.26f, Quaternion.identity, gold);

            // Each tread is an inner and an outer board split at `split`, each
            // as wide as the 20 degree wedge at its outer end; every tread also
            // carries a glass pane, a mullion and a length of handrail.
            float split = 0.8f;
            Vector3 prevRail = Vector3.zero;
            for (int i = 0; i < 20; i++)
            {
                float angle = start - (20 - i) * 20f;
                float treadY = (i + 1) * rise;
                // Rotating by −angle about Y points the cube's X axis along the radial direction
                // (cos a, 0, sin a). Tread length therefore runs outward and width runs along the
                // turn.
                Quaternion turn = Quaternion.Euler(0f, -angle, 0f);
                // The widths are the chord of a 20 degree wedge, 2r × sin 10°, plus 0.04 of
                // overlap. That is about 0.318 at the split radius 0.8 and 0.561 at the outer
                // radius 1.5, the same for every tread.
                float innerWidth = 2f * split * Mathf.Sin(10f * Mathf.Deg2Rad) + 0.04f;
                float outerWidth = 3f * Mathf.Sin(10f * Mathf.Deg2Rad) + 0.04f;

                // The inner board spans radius 0.15 to 0.8 and the outer one 0.8 to 1.5. Both are
                // 0.06 thick with their top at treadY.
                TableModelKit.Part(root, "StairTread", PrimitiveType.Cube,
                    at(angle, (0.15f + split) / 2f, treadY - 0.03f),
                    new Vector3(split - 0.15f, 0.06f, innerWidth), turn, oak);
                TableModelKit.Part(root, "StairTread", PrimitiveType.Cube,
                    at(angle, (split + 1.5f) / 2f, treadY - 0.03f),
                    new Vector3(1.5f - split, 0.06f, outerWidth), turn, oak);
                // The riser fills the full rise under the edge at angle − 10, between this tread
                // and the one below, across radius 0.15 to 1.5.
                TableModelKit.Part(root, "StairRiser", PrimitiveType.Cube,
                    at(angle - 10f, 0.825f, treadY - rise / 2f),
                    new Vector3(1.35f, rise, 0.03f),
                    Quaternion.Euler(0f, -(angle - 10f), 0f), oakDark);
                // The gold nosing runs along the tread's other edge at angle + 9.6, just short of
                // the next riser at angle + 10.
                TableModelKit.Part(root, "StairNosing", PrimitiveType.Cube,
                    at(angle + 9.6f, 0.825f, treadY - 0.005f),
                    new Vector3(1.35f, 0.02f, 0.025f),
                    Quaternion.Euler(0f, -(angle + 9.6f), 0f), gold);

                // The pane stands at the outer wall radius of 1.46, 1 tall from the tread upward,
                // facing outward.
                Vector3 pane = at(angle, 1.46f, treadY + 0.5f);
                Vector3 outward = (at(angle, 1f, 0f) - centre).normalized;
                TableModelKit.Part(root, "StairGlass", PrimitiveType.Quad,
                    pane, new Vector3(outerWidth - 0.04f, 1f, 1f),
                    Quaternion.LookRotation(outward, Vector3.up), glass)
                    .GetComponent<Renderer>().shadowCastingMode = Rendering.ShadowCastingMode.Off;
                // A mullion stands on each boundary between panes, at angle + 10.
                Vector3 mullion = at(angle + 10f, 1.46f, treadY);
                TableModelKit.Link(root, "StairMullion", mullion, mullion + Vector3.up * 1f, 0.022f, gold);

                // Rail points sit 1 above each tread on the wall radius. A link is drawn from the
                // second tread on, so there are 19 rail lengths.
                Vector3 rail = at(angle, 1.46f, treadY + 1f);
                if (i > 0)
                {
                    TableModelKit.Link(root, "StairRail", prevRail, rail, 0.035f, gold);
                }
                prevRail = rail;

                // Each pane gets a collider 1.1 tall just outside it, at radius 1.48 and 0.55
                // above the tread, so the glass wall is solid.
                RampBox(prefab.transform, "ColliderStairGlass", at(angle, 1.48f, treadY + 0.55f),
                    new Vector3(outerWidth, 1.1f, 0.06f), Quaternion.LookRotation(outward, Vector3.up));
            }

            // --- Landing at the top, glazed on its two open sides.
            float nearZ = 0.06f;
            // The landing spans z 0.06 to 1.52 and x -1.85 to -0.55, so it is 1.3 by 1.46. Its
            // floor top is at the full stair height.
            float farZ = centre.z - 0.18f;
            float xs = centre.x - 0.2f;
            float xe = centre.x + 1.10f;
            float xc = (xs + xe) / 2f;
            float len = xe - xs;
            float wid = farZ - nearZ;
            Vector3 landing = new Vector3(xc, height - 0.03f, (farZ + nearZ) / 2f);
            TableModelKit.Part(root, "StairLandingFloor", PrimitiveType.Cube,
                landing, new Vector3(len, 0.06f, wid), Vector3.zero, oak);
            TableModelKit.Part(root, "StairLandingTrim", PrimitiveType.Cube,
                landing + Vector3.down * 0.045f,
                new Vector3(len + 0.04f, 0.03f, wid + 0.04f), Vector3.zero, gold);

            // The side pane on the +X edge is 1.16 wide and covers z 0.36 to 1.52. The 0.3 nearest
            // the front edge stays open.
            Vector3 sidePane = new Vector3(xe - 0.03f, height + 0.5f, (farZ + nearZ + 0.3f) / 2f);
            TableModelKit.Part(root, "StairGlass", PrimitiveType.Quad,
                sidePane, new Vector3(wid - 0.3f, 1f, 1f),
                Quaternion.LookRotation(Vector3.right, Vector3.up), glass);
            // Its collider keeps identity rotation and puts its thin 0.06 side along X to match
            // the pane.
            RampBox(prefab.transform, "ColliderStairGlass", sidePane,
                new Vector3(0.06f, 1.1f, wid - 0.3f), Quaternion.identity);

            // The back pane on the far edge runs from x = -1.3, 0.35 right of the pole, to -0.55,
            // so it is 0.75 wide. The stretch from -1.85 to -1.3 gets no pane here.
            float backStart = centre.x + 0.35f;
            Vector3 backPane = new Vector3((backStart + xe) / 2f, height + 0.5f, farZ - 0.03f);
            TableModelKit.Part(root, "StairGlass", PrimitiveType.Quad,
                backPane, new Vector3(xe - backStart, 1f, 1f),
                Quaternion.LookRotation(Vector3.forward, Vector3.up), glass);
            RampBox(prefab.transform, "ColliderStairGlass", backPane,
                new Vector3(xe - backStart, 1.1f, 0.06f), Quaternion.identity);

            // Rails run along the tops of both landing panes and meet at the corner. Mullions
            // stand at the corner and at each free end.
            Vector3 corner = new Vector3(xe - 0.03f, height + 1f, farZ - 0.03f);
            Vector3 sideEnd = corner + new Vector3(0f, 0f, -(wid - 0.3f));
            Vector3 backEnd = new Vector3(backStart, height + 1f, farZ - 0.03f);
            TableModelKit.Link(root, "StairRail", sideEnd, corner, 0.035f, gold);
            TableModelKit.Link(root, "StairRail", corner, backEnd, 0.035f, gold);
            foreach (Vector3 top in new[] { corner, sideEnd, backEnd })
            {
                TableModelKit.Link(root, "StairMullion", top + Vector3.down * 1f, top, 0.03f, gold);
            }

            // An empty marker at full height, centred on the landing's near edge, parented to the
            // prefab rather than to the visual root.
            GameObject landingMarker = new GameObject("StairLanding") { layer = TableModelKit.PieceLayer };
            landingMarker.transform.SetParent(prefab.transform, false);
            landingMarker.transform.localPosition = new Vector3(xc, height, nearZ);

            // A size 1.5 lantern hangs 0.3 above the top of the pole, with its own light.
            Lantern(root, centre + Vector3.up * (height + 1.3f), 1.5f, 7f, 1.3f);

            // --- Walking surface: one sloped box per step, from the foot of the
            // flight to the landing, along the 0.85 m walking line.
            float rampWidth = 1.35f;
            // The walking line starts one step before the first tread, at angle start − 420 and at
            // ground level, so the first ramp climbs onto tread 0.
            Vector3 prev = at(start - 420f, 0.85f, 0f);
            for (int i = 0; i <= 20; i++)
            {
                // Steps 0 to 19 end on their tread. Step 20 ends on the landing, at angle start
                // and the full height.
                float angle = i < 20 ? start - (20 - i) * 20f : start;
                Vector3 next = at(angle, 0.85f, i < 20 ? (i + 1) * rise : height);
                Vector3 run = next - prev;
                Vector3 mid = (prev + next) / 2f;
                // outward is the horizontal direction from the pole to the segment's midpoint.
                Vector3 outward = (new Vector3(mid.x, 0f, mid.z) - new Vector3(centre.x, 0f, centre.z)).normalized;
                // The box is pulled 0.025 inward, so its 1.35 width is centred near radius 0.82
                // and covers roughly 0.15 to 1.5, like the treads. It is also lowered by half its
                // 0.06 thickness, so its top surface passes through the chord.
                Vector3 boxCentre = mid + outward * -0.025f + Vector3.down * 0.03f;
                // The chord at radius 0.85 is stretched by 1.5 / 0.85 ≈ 1.76, so the straight box
                // still reaches across the wider wedge at radius 1.5. Example: a 20 degree step
                // has a horizontal chord of 2 × 0.85 × sin 10° ≈ 0.295 on the walking line, about
                // 0.52 after stretching.
                float length = run.magnitude * 1.5f / 0.85f;
                // LookRotation aims the box's length along the climb, so its surface takes the
                // step's slope.
                RampBox(prefab.transform, "ColliderStair", boxCentre,
                    new Vector3(rampWidth, 0.06f, length),
                    Quaternion.LookRotation(run.normalized, Vector3.up));
                prev = next;
            }

            // Like the ramps and glass boxes, these colliders go under the prefab transform rather
            // than under root.
            TableModelKit.AddBox(prefab.transform, "ColliderLanding", landing,
                new Vector3(len, 0.06f, wid));
            TableModelKit.AddBox(prefab.transform, "ColliderPole",
                centre + Vector3.up * (height + 1f) / 2f, new Vector3(0.24f, height + 1f, 0.24f));

            // GroundFootings is first called with the visual root and the pole centre, then added
            // to the prefab as a component.
            GroundFootings.Add(root, centre, 0.32f, 0.32f, oakDark);
            prefab.AddComponent<GroundFootings>();
            TableModelKit.AllowOverlap(prefab);
            Piece piece = prefab.GetComponent<Piece>();
            if (piece != null)
            {
                piece.m_clipEverything = true;
            }
            TableModelKit.NeverFalls(prefab);
            prefab.AddComponent<CasinoStair>();
        }

        /// <summary>
        /// Built once and cached in stainedGlass, so every later call returns the same material.
        /// </summary>
        private static Material StainedGlass()
        {
            if (stainedGlass != null) return stainedGlass;

            byte[] rgba = StainedGlassPainter.Paint();
            int width = 128;
            int height = 256;
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, true)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Trilinear,
                anisoLevel = 4
            };
            // The same row flip as PaintedTexture, except that the alpha byte is kept from the
            // source instead of being forced to 255.
            Color32[] colors = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                int src = (height - 1 - y) * width * 4;
                for (int x = 0; x < width; x++, src += 4)
                {
                    colors[y * width + x] = new Color32(rgba[src], rgba[src + 1], rgba[src + 2], rgba[src + 3]);
                }
            }
            texture.SetPixels32(colors);
            texture.Apply(true);

            // The material comes from TableModelKit.Unlit and is tinted to 0.92 grey.
            stainedGlass = TableModelKit.Unlit(texture);
            stainedGlass.color = new Color(0.92f, 0.92f, 0.92f, 1f);
            return stainedGlass;
        }

        /// <summary>
        /// Adds a bare BoxCollider on its own child, at a local position and with a rotation. It is
        /// used for the stair ramps and the glass wall colliders.
        /// </summary>
        private static void RampBox(Transform parent, string name, Vector3 centre, Vector3 size, Quaternion rotation)
        {
            GameObject box = new GameObject(name) { layer = TableModelKit.PieceLayer };
            box.transform.SetParent(parent, false);
            box.transform.localPosition = centre;
            box.transform.localRotation = rotation;
            box.AddComponent<BoxCollider>().size = size;
        }

        // -----------------------------------------------------------------
        //  Gaming pavilion
        // -----------------------------------------------------------------

        /// <summary>
        /// A red canopy on six posts over a 12 by 6 plank floor. The parts PavilionJoins looks
        /// for carry its names: six bays, each a beam with its valance, two plaques, the roof
        /// parts and the storey deck, which starts hidden.
        /// </summary>
        public static void BuildPavilion(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            TableModelKit.RemoveSnapPoints(prefab);
            Materials();
            Transform root = TableModelKit.Root(prefab, "PavilionVisual");
            const float halfW = 6.06f, halfD = 3.06f, rise = 1.35f;
            float storey = PavilionJoins.Storey;
            Vector3 floor = new Vector3(2f * halfW, 0.06f, 2f * halfD);

            TableModelKit.Part(root, "Floor", PrimitiveType.Cube, new Vector3(0f, 0.03f, 0f), floor, Vector3.zero, oak);
            TableModelKit.AddBox(root, "ColliderFloor", new Vector3(0f, 0.03f, 0f), floor);

            // The posts stand at the corners and halfway along the long sides, where the doors
            // and walls snap, at the foot and at door height.
            foreach (float x in new[] { -6f, 0f, 6f })
            {
                foreach (float z in new[] { -3f, 3f })
                {
                    Vector3 post = new Vector3(0.24f, storey, 0.24f);
                    TableModelKit.Part(root, "Post", PrimitiveType.Cube, new Vector3(x, storey / 2f, z), post, Vector3.zero, oakDark);
                    TableModelKit.Part(root, "PostCap", PrimitiveType.Sphere, new Vector3(x, storey + 0.1f, z), Vector3.one * 0.3f, Quaternion.identity, gold);
                    TableModelKit.AddBox(root, "ColliderPost", new Vector3(x, storey / 2f, z), post);
                    GroundFootings.Add(root, new Vector3(x, 0f, z), 0.3f, 0.3f, oakDark);
                    TableModelKit.SnapPoint(prefab, new Vector3(x, 0f, z));
                    TableModelKit.SnapPoint(prefab, new Vector3(x, CasinoDoorModel.Tall, z));
                }
            }

            // Bays 0 to 3 run along the long sides, 4 and 5 across the ends.
            Vector3[] middles =
            {
                new Vector3(-3f, 0f, 3f), new Vector3(3f, 0f, 3f),
                new Vector3(-3f, 0f, -3f), new Vector3(3f, 0f, -3f),
                new Vector3(-6f, 0f, 0f), new Vector3(6f, 0f, 0f)
            };
            for (int i = 0; i < PavilionJoins.Bays; i++)
            {
                bool alongX = i < 4;
                Transform bay = TableModelKit.Group(root, PavilionJoins.BayName + i);
                bay.localPosition = middles[i];
                TableModelKit.Part(bay, "Beam", PrimitiveType.Cube, new Vector3(0f, storey - PavilionJoins.BeamDepth / 2f, 0f),
                    alongX ? new Vector3(6f, PavilionJoins.BeamDepth, 0.2f) : new Vector3(0.2f, PavilionJoins.BeamDepth, 6f), Vector3.zero, oakDark);
                TableModelKit.Part(bay, "Valance", PrimitiveType.Cube, new Vector3(0f, storey - PavilionJoins.BeamDepth - 0.2f, 0f),
                    alongX ? new Vector3(5.76f, 0.4f, 0.04f) : new Vector3(0.04f, 0.4f, 5.76f), Vector3.zero, velvet);
            }
            // Plaque 0 over the front bays, plaque 1 over the back.
            for (int i = 0; i < 2; i++)
            {
                TableModelKit.Part(root, PavilionJoins.PlaqueName + i, PrimitiveType.Cube,
                    new Vector3(0f, storey + 0.35f, i == 0 ? halfD : -halfD), new Vector3(1.6f, 0.5f, 0.06f), Vector3.zero, gold);
            }

            // The canopy: two slopes from the eaves up to a ridge pole along the length.
            float slope = Mathf.Atan2(rise, halfD) * Mathf.Rad2Deg;
            float run = Mathf.Sqrt(halfD * halfD + rise * rise);
            foreach (float side in new[] { -1f, 1f })
            {
                TableModelKit.Part(root, "Canopy", PrimitiveType.Cube, new Vector3(0f, storey + rise / 2f, side * halfD / 2f),
                    new Vector3(2f * halfW + 0.3f, 0.04f, run), new Vector3(side * slope, 0f, 0f), red);
                TableModelKit.Part(root, "RidgeEnd", PrimitiveType.Sphere, new Vector3(side * (halfW + 0.15f), storey + rise, 0f),
                    Vector3.one * 0.22f, Quaternion.identity, gold);
            }
            TableModelKit.Part(root, "RidgePole", PrimitiveType.Cylinder, new Vector3(0f, storey + rise, 0f),
                new Vector3(0.12f, halfW + 0.15f, 0.12f), new Vector3(0f, 0f, 90f), oakDark);
            TableModelKit.AddBox(root, "ColliderCanopy", new Vector3(0f, storey + rise / 2f, 0f), new Vector3(2f * halfW, rise, 2f * halfD));

            Transform deck = TableModelKit.Group(root, PavilionJoins.DeckName);
            TableModelKit.Part(deck, "DeckBoards", PrimitiveType.Cube, new Vector3(0f, storey - 0.03f, 0f), floor, Vector3.zero, oak);
            TableModelKit.AddBox(deck, "ColliderDeck", new Vector3(0f, storey - 0.03f, 0f), floor);
            deck.gameObject.SetActive(false);

            // Velvet drapes hang from the long edges of the floor to the ground below.
            foreach (float z in new[] { -halfD, halfD })
            {
                GroundFootings.AddDrape(root, new Vector3(0f, 0f, z), 2f * halfW, true, velvet);
            }
            PavilionFloor grass = prefab.AddComponent<PavilionFloor>();
            grass.HalfW = halfW;
            grass.HalfD = halfD;
            prefab.AddComponent<GroundFootings>();
            TableModelKit.AllowOverlap(prefab);
            TableModelKit.NeverFalls(prefab);
            prefab.AddComponent<PavilionJoins>();
        }

        // -----------------------------------------------------------------
        //  Wall shield
        // -----------------------------------------------------------------

        public static void BuildShield(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Materials();
            Transform root = TableModelKit.Root(prefab, "ShieldVisual");

            // r is the plate radius. The collider below is 2r square.
            const float r = 0.5f;

            // Two crossed axes behind the plate.
            foreach (float side in new[] { -1f, 1f })
            {
                // Each axe runs from a pommel at a lower corner to its blade end at the opposite
                // upper corner. side mirrors the two, so they cross behind the plate.
                Vector3 pommel = new Vector3(-0.5f * side, -0.5f, 0.018f);
                Vector3 blade = new Vector3(0.56f * side, 0.56f, 0.018f);
                TableModelKit.Link(root, "AxeHaft", pommel, blade, 0.038f, oakDark);
                TableModelKit.Part(root, "AxePommel", PrimitiveType.Sphere,
                    pommel, Vector3.one * 0.06f, Quaternion.identity, gold);
                TableModelKit.Part(root, "AxeBand", PrimitiveType.Cylinder,
                    blade - (blade - pommel).normalized * 0.10f, new Vector3(0.048f, 0.012f, 0.048f),
                    Quaternion.FromToRotation(Vector3.up, (blade - pommel).normalized), gold);
                // along is the haft direction. reach is along turned a quarter turn in the XY
                // plane and flipped by side, so the two heads mirror each other.
                Vector3 along = (blade - pommel).normalized;
                Vector3 reach = new Vector3(along.y, -along.x, 0f) * side;
                // LookRotation(forward, along) keeps the head's Z facing out of the wall and aims
                // its Y along the haft.
                Quaternion turn = Quaternion.LookRotation(Vector3.forward, along);
                // eye sits 0.05 back from the blade end and 0.10 to the side. The gold edge sits a
                // further 0.09 out.
                Vector3 eye = blade - along * 0.05f + reach * 0.10f;
                TableModelKit.Part(root, "AxeHead", PrimitiveType.Cube, eye,
                    new Vector3(0.17f, 0.20f, 0.022f), turn, iron);
                TableModelKit.Part(root, "AxeEdge", PrimitiveType.Cube,
                    eye + reach * 0.09f, new Vector3(0.020f, 0.25f, 0.026f),
                    turn, gold);
            }

            // The painted round plate, with an iron edge, an oak back and a gold boss.
            Texture2D art = CrapsTableModel.ToTexture(WallArtPainter.PaintShield(), 1024, 1024);
            // The plate art is painted at 1024 by 1024 and drawn on the face cap.
            Material face = TableModelKit.Make(Color.white, art, 0.18f);

            // A 96-point circle outline, shared by the face, the edge band and the back.
            var rim = TableModelKit.CircleOutline(r, 96);
            // Meshes built in the XY plane go under FaceSpace, so they stand upright against the
            // wall.
            Transform plane = FaceSpace(root, "ShieldFace");
            // The face cap passes false and UV corners from (r, −r) to (−r, r). The back passes
            // true and corners from (−r, −r) to (r, r). The two caps therefore face opposite ways
            // with their texture mirrored in x.
            TableModelKit.MeshPart(plane, "Face", TableModelKit.Cap(rim, -0.075f, false,
                new Vector2(r, -r), new Vector2(-r, r)), face);
            // The iron band closes the rim between the face at -0.075 and the back at -0.035.
            TableModelKit.MeshPart(plane, "Edge", TableModelKit.Band(rim, -0.075f, -0.035f, 2f), iron);
            TableModelKit.MeshPart(plane, "Back", TableModelKit.Cap(rim, -0.035f, true,
                new Vector2(-r, -r), new Vector2(r, r)), oakDark);
            // The boss is a flattened sphere standing 0.075 out, with a bronze ring turned flat
            // against the plate round it.
            TableModelKit.Part(root, "Boss", PrimitiveType.Sphere,
                new Vector3(0f, 0f, 0.075f), new Vector3(0.17f, 0.17f, 0.11f),
                Quaternion.identity, gold);
            TableModelKit.Part(root, "BossRim", PrimitiveType.Cylinder,
                new Vector3(0f, 0f, 0.079f), new Vector3(0.2f, 0.006f, 0.2f),
                Quaternion.Euler(90f, 0f, 0f), bronze);

            // The collider is 1 by 1 by 0.075, with its back face at 0, against the wall.
            TableModelKit.AddBox(root, "Collider", new Vector3(0f, 0f, 0.0375f), new Vector3(2f * r, 2f * r, 0.075f));
            // The wall settings and WallMount come last, after all parts and the collider.
            WallPiece(prefab);
        }

        // -----------------------------------------------------------------
        //  Royal flush picture
        // -----------------------------------------------------------------

        public static void BuildRoyalFlush(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Materials();
            Transform root = TableModelKit.Root(prefab, "RoyalFlushVisual");

            // hw and hh are the picture's full width and height: the quad is scaled to hw by hh,
            // and the rails sit at ±hh/2.
            const float hw = 1.0f;
            const float hh = 0.62f;

            // The painted picture on a dark oak backing.
            TableModelKit.Part(root, "Backing", PrimitiveType.Cube,
                new Vector3(0f, 0f, 0.015f), new Vector3(hw + 0.02f, hh + 0.02f, 0.03f),
                Vector3.zero, oakDark);

            // 600 by 372 must match the painted byte array.
            Texture2D banner = CrapsTableModel.ToTexture(WallArtPainter.PaintRoyalFlush(), 600, 372);
            // The picture sits 0.09 out, in front of the backing's face at 0.03. It is turned 180
            // degrees so its visible side faces away from the wall.
            TableModelKit.Part(root, "Picture", PrimitiveType.Quad,
                new Vector3(0f, 0f, 0.09f), new Vector3(hw, hh, 1f),
                new Vector3(0f, 180f, 0f),
                TableModelKit.Make(Color.white, banner, 0.1f))
                .GetComponent<Renderer>().shadowCastingMode = Rendering.ShadowCastingMode.Off;

            // Top and bottom rails, then the stiles: oak with a gold fillet.
            foreach (float side in new[] { -1f, 1f })
            {
                // The rails sit at ±(hh/2 + 0.035), just outside the picture, and span hw + 0.14
                // so they cover the stiles' ends. The fillets sit 0.004 inside the picture edge,
                // on the front at 0.102.
                TableModelKit.Part(root, "Frame", PrimitiveType.Cube,
                    new Vector3(0f, side * (hh / 2f + 0.035f), 0.06f),
                    new Vector3(hw + 0.14f, 0.07f, 0.12f), Vector3.zero, oak);
                TableModelKit.Part(root, "Fillet", PrimitiveType.Cube,
                    new Vector3(0f, side * (hh / 2f - 0.004f), 0.102f),
                    new Vector3(hw, 0.016f, 0.02f), Vector3.zero, gold);
            }
            foreach (float side in new[] { -1f, 1f })
            {
                TableModelKit.Part(root, "Frame", PrimitiveType.Cube,
                    new Vector3(side * (hw / 2f + 0.035f), 0f, 0.06f),
                    new Vector3(0.07f, hh, 0.12f), Vector3.zero, oak);
                TableModelKit.Part(root, "Fillet", PrimitiveType.Cube,
                    new Vector3(side * (hw / 2f - 0.004f), 0f, 0.102f),
                    new Vector3(0.016f, hh, 0.02f), Vector3.zero, gold);
            }

            // Gold studs in the four corners.
            foreach (float sx in new[] { -1f, 1f })
            {
                foreach (float sy in new[] { -1f, 1f })
                {
                    // The corner studs sit where the rail and stile centre lines cross, 0.12 out
                    // on the frame front.
                    TableModelKit.Part(root, "Corner", PrimitiveType.Sphere,
                        new Vector3(sx * (hw / 2f + 0.035f), sy * (hh / 2f + 0.035f), 0.12f),
                        Vector3.one * 0.05f, Quaternion.identity, gold);
                }
            }

            // The collider is the whole frame: 1.14 by 0.76 by 0.12.
            TableModelKit.AddBox(root, "Collider", new Vector3(0f, 0f, 0.06f),
                new Vector3(hw + 0.14f, hh + 0.14f, 0.12f));
            WallPiece(prefab);
        }

        // -----------------------------------------------------------------
        //  Runestone
        // -----------------------------------------------------------------

        /// <summary>
        /// A carved stone slab for the wall, with a painted face, a symbol
        /// sprite for its eye and a row of digit sprites that the display
        /// component fills in.
        /// </summary>
        public static void BuildRunestone(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Materials();
            Transform root = TableModelKit.Root(prefab, RunestoneRoot);

            float width = 0.9f;
            float height = 1.35f;
            // The outline from StoneOutline is moved down by half the height, which centres the
            // slab vertically on the origin.
            List<Vector2> outline = new List<Vector2>();
            foreach (float[] point in WallArtPainter.StoneOutline(24))
            {
                outline.Add(new Vector2(point[0], point[1] - height / 2f));
            }

            // The art is painted at 360 by 540, the same 2:3 ratio as the 0.9 by 1.35 slab.
            Texture2D art = CrapsTableModel.ToTexture(WallArtPainter.PaintRunestone(), 360, 540);
            Material stone = TableModelKit.Make(new Color(0.42f, 0.45f, 0.5f), TableModelKit.LeatherTexture(), 0.1f);
            // The face cap lies at -0.12 with UV corners spanning the slab. The stone band runs
            // from there back to 0.
            Transform face = FaceSpace(root, "StoneFace");
            TableModelKit.MeshPart(face, "Face", TableModelKit.Cap(outline, -0.12f, false,
                new Vector2(width / 2f, -height / 2f), new Vector2(-width / 2f, height / 2f)),
                TableModelKit.Make(Color.white, art, 0.12f));
            TableModelKit.MeshPart(face, "Sides", TableModelKit.Band(outline, -0.12f, 0f, 1.5f), stone);

            Quaternion facing = Quaternion.Euler(0f, 180f, 0f);
            // eyeY is 0.055 and digitY is -0.165, both measured down from the slab's top at 0.675.
            float eyeY = height / 2f - 0.62f;
            float digitY = height / 2f - 0.84f;
            // The sprites sit 0.18 out and are turned 180 degrees about Y, like the painted quads.
            // The eye starts with symbol index 4.
            Sprite(root, "Eye", SlotSprites.Instance.Symbols[4], new Vector3(0f, eyeY, 0.18f), facing)
                .transform.localScale = Vector3.one * 0.9565217f;
            // All nine digit sprites are made at the same spot with the first cell. Nothing here
            // spaces them apart or changes their cell.
            for (int i = 0; i < 9; i++)
            {
                Sprite(root, "Digit" + i, DigitSprites.Instance.Cells[0], new Vector3(0f, digitY, 0.18f), facing)
                    .transform.localScale = Vector3.one * 0.68f;
            }

            // A glow light sits 0.7 in front, 0.15 above the digits.
            TableModelKit.AddLight(root, "GlowLight", new Vector3(0f, digitY + 0.15f, 0.7f),
                new Color(1f, 0.78f, 0.45f), 3f, 0.9f);
            // The collider is 0.9 by 1.35 by 0.12, with its back at 0.
            TableModelKit.AddBox(root, "Collider", new Vector3(0f, 0f, 0.06f), new Vector3(width, height, 0.12f));
            WallPiece(prefab);
            prefab.AddComponent<RunestoneDisplay>();
        }

        /// <summary>A child turned so that meshes built in the XY plane face out of the wall.</summary>
        private static Transform FaceSpace(Transform root, string name)
        {
            GameObject space = new GameObject(name) { layer = TableModelKit.PieceLayer };
            space.transform.SetParent(root, false);
            // A −90 degree turn about X stands the mesh plane upright against the wall.
            space.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            return space.transform;
        }

        private static SpriteRenderer Sprite(Transform parent, string name, UnityEngine.Sprite sprite, Vector3 pos, Quaternion rot)
        {
            GameObject holder = new GameObject(name) { layer = TableModelKit.PieceLayer };
            holder.transform.SetParent(parent, false);
            holder.transform.localPosition = pos;
            holder.transform.localRotation = rot;
            SpriteRenderer renderer = holder.AddComponent<SpriteRenderer>();
            renderer.sprite = sprite;
            // The sprite neither casts nor receives shadows, so the symbol and digits stay
            // unshaded.
            renderer.shadowCastingMode = Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return renderer;
        }

        /// <summary>
        /// Wall pieces drop the snap points inherited from the table prefab,
        /// may overlap and clip into anything, never fall, and mount to walls.
        /// </summary>
        private static void WallPiece(GameObject prefab)
        {
            // Snap points are removed first. The Piece check means that a prefab without a Piece
            // still gets every other setting and WallMount.
            TableModelKit.RemoveSnapPoints(prefab);
            TableModelKit.AllowOverlap(prefab);
            Piece piece = prefab.GetComponent<Piece>();
            if (piece != null)
                piece.m_clipEverything = true;
            TableModelKit.NeverFalls(prefab);
            prefab.AddComponent<WallMount>();
        }
    }
}
