using UnityEngine;
using UnityEngine.Rendering;

namespace NorvaDor
{
    // The casino's front doors: a six-metre oak frame with gold trim and lanterns, two glazed leaves that
    // meet in the middle, and a fixed glazed section on either side of them
    public static partial class CasinoDoorModel
    {
        /// <summary>
        /// CasinoDoor finds the leaves by this name joined with LeftLeaf or RightLeaf, so renaming
        /// any of them stops the swing.
        /// </summary>
        public const string RootName = "CasinoDoorVisual";

        // The two leaves, for CasinoDoor to swing open
        public const string LeftLeaf = "LeafLeft";

        public const string RightLeaf = "LeafRight";

        /// <summary>
        /// Width is twice OuterHalfW. Tall is where the header cap ends (Height 3.95 plus the 0.05
        /// cap), and the top snap points sit there.
        /// </summary>
        public const float Width = 6f;
        public const float Tall = 4f;

        // The bar across the frame above the leaves, with glazing between it and the header
        private const float BarY = 2.86f;

        /// <summary>
        /// The bar spans 2.77 to 2.95, just above the leaves' top at 2.74.
        /// </summary>
        private const float BarH = 0.18f;

        // Half the width of the whole frame, and of the doorway between the inner posts
        private const float OuterHalfW = 3.0f;

        private const float HalfW = 2.0f;
        private const float Height = 3.95f;
        private const float Post = 0.2f;
        private const float Depth = 0.24f;
        /// <summary>
        /// Each leaf runs 1.78 from its hinge at 1.8, leaving 0.02 either side of the centre where
        /// the two meet.
        /// </summary>
        private const float LeafW = 1.78f;
        private const float LeafTop = 2.74f;
        private const float LeafThick = 0.09f;

        // The panes' glass, made once and shared by every glazed bit of the doors
        private static Material glassMaterial;

        public static void Build(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Transform root = TableModelKit.Root(prefab, RootName);
            Texture2D grain = TableModelKit.WoodTexture();
            var oak = TableModelKit.Make(new Color(0.62f, 0.45f, 0.30f), grain, 0.15f, 0f);
            var oakDark = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), grain, 0.12f, 0f);
            var gold = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, metallic: 0.55f, smoothness: 0.5f);
            var iron = TableModelKit.Make(new Color(0.2f, 0.21f, 0.24f), null, metallic: 0.45f, smoothness: 0.6f);
            var red = TableModelKit.Make(new Color(0.62f, 0.12f, 0.10f), grain, 0.2f, 0f);
            var copper = TableModelKit.Make(new Color(0.42f, 0.28f, 0.12f), null, metallic: 0.5f, smoothness: 0.6f);
            var flame = TableModelKit.Glowing(new Color(1f, 0.85f, 0.45f), new Color(2.2f, 1.4f, 0.5f));
            var glass = Glass();

            // The frame: two posts with feet and gold bands, the header on top and the bar above the leaves
            float frameX = HalfW - Post / 2f;
            // frameX is 1.9, so the inner posts span 1.8 to 2.0 either side of the centre.
            foreach (float side in new[] { -1f, 1f })
            {
                TableModelKit.Part(root, "FramePost", PrimitiveType.Cube, new Vector3(side * frameX, Height / 2f, 0f), new Vector3(Post, Height, Depth), Vector3.zero, oakDark);
                TableModelKit.Part(root, "FramePostFoot", PrimitiveType.Cube, new Vector3(side * frameX, 0.10f, 0f), new Vector3(0.26f, 0.2f, 0.32f), Vector3.zero, oak);
                TableModelKit.Part(root, "FramePostBand", PrimitiveType.Cube, new Vector3(side * frameX, 0.23f, 0f), new Vector3(0.23f, 0.04f, 0.28f), Vector3.zero, gold);
                TableModelKit.Part(root, "FramePostBand", PrimitiveType.Cube, new Vector3(side * frameX, 2.66f, 0f), new Vector3(0.23f, 0.04f, 0.28f), Vector3.zero, gold);
            }
            // The header spans 3.77 to 3.95, so its top meets Height and its underside is the top
            // of the transom.
            TableModelKit.Part(root, "FrameHeader", PrimitiveType.Cube, new Vector3(0f, 3.86f, 0f), new Vector3(Width, BarH, Depth + 0.04f), Vector3.zero, oakDark);
            // At 5.6 wide, the bar runs between the inner faces of the outer posts at 2.8.
            TableModelKit.Part(root, "FrameBar", PrimitiveType.Cube, new Vector3(0f, BarY, 0f), new Vector3(Width - 2f * Post, BarH, Depth - 0.04f), Vector3.zero, oakDark);
            TableModelKit.Part(root, "FrameBarTrim", PrimitiveType.Cube, new Vector3(0f, BarY, 0f), new Vector3(Width - 2f * Post, 0.03f, Depth), Vector3.zero, gold);

            // The transom glazing between the bar and the header
            Glazing(root, (x, y, z) => new Vector3(x, y, z), x0: -(frameX - Post / 2f), x1: frameX - Post / 2f, y0: BarY + BarH / 2f, y1: Height - BarH, glass, gold);
            // The cap sits on the header, from 3.95 up to Tall.
            TableModelKit.Part(root, "FrameHeaderCap", PrimitiveType.Cube, new Vector3(0f, Height + 0.05f / 2f, 0f), new Vector3(Width, 0.05f, Depth + 0.14f), Vector3.zero, oak);
            // At 3.6 wide, the threshold fills the doorway between the inner posts' faces.
            TableModelKit.Part(root, "Threshold", PrimitiveType.Cube, new Vector3(0f, 0.015f, 0f), new Vector3(HalfW * 2f - 0.4f, 0.03f, Depth), Vector3.zero, oak);

            // On each face: a gold trim along the header, an oak plaque with a gold rune on it, and a
            // lantern by each post, lit by a flickering light
            foreach (float side in new[] { 1f, -1f })
            {
                // This puts the trim just off each face of the 0.24-deep frame.
                float z = side * (Depth / 2f + 0.022f);
                TableModelKit.Part(root, "HeaderTrim", PrimitiveType.Cube, new Vector3(0f, 3.775f, z), new Vector3(Width - 0.1f, 0.025f, 0.02f), Vector3.zero, gold);
                // x flips with the face, so the rune reads the same way round from either side.
                Vector3 At(float x, float y) => new Vector3(-x * side, 3.86f + y, z + side * 0.02f);
                // Turned 45 degrees about Z, the square plaque stands as a diamond.
                TableModelKit.Part(root, "Plaque", PrimitiveType.Cube, new Vector3(0f, 3.86f, z), new Vector3(0.3f, 0.3f, 0.03f), new Vector3(0f, 0f, 45f), oak);
                TableModelKit.Link(root, "RuneStave", At(-0.035f, -0.1f), At(-0.035f, 0.1f), 0.026f, gold);
                TableModelKit.Link(root, "RuneBranch", At(-0.035f, 0f), At(0.05f, 0.095f), 0.022f, gold);
                TableModelKit.Link(root, "RuneBranch", At(-0.035f, -0.06f), At(0.05f, 0.035f), 0.022f, gold);
                foreach (float ax in new[] { -1f, 1f })
                {
                    // Each lantern hangs from an iron arm: a copper roof over the glowing glass
                    Vector3 pos = new Vector3(ax * frameX, 2.3f, side * 0.28f);
                    TableModelKit.Part(root, "LanternArm", PrimitiveType.Cube, new Vector3(pos.x, pos.y + 0.16f, side * 0.2f), new Vector3(0.03f, 0.03f, 0.18f), Vector3.zero, iron);
                    TableModelKit.Part(root, "LanternChain", PrimitiveType.Cube, pos + Vector3.up * 0.115f, new Vector3(0.012f, 0.07f, 0.012f), Vector3.zero, iron);
                    TableModelKit.Part(root, "LanternRoof", PrimitiveType.Cube, pos + Vector3.up * 0.075f, new Vector3(0.15f, 0.025f, 0.15f), Vector3.zero, copper);
                    TableModelKit.Part(root, "LanternGlass", PrimitiveType.Cube, pos, new Vector3(LeafThick, 0.12f, LeafThick), Vector3.zero, flame);
                    TableModelKit.Part(root, "LanternBase", PrimitiveType.Cube, pos - Vector3.up * 0.07f, new Vector3(0.12f, 0.02f, 0.12f), Vector3.zero, copper);
                }
                // One light per face, centred and 0.85 out from the frame.
                TableModelKit.AddLight(root, "DoorLight", new Vector3(0f, 2.3f, side * 0.85f), new Color(1f, 0.76f, 0.46f), range: 5.5f, intensity: 1.4f).gameObject.AddComponent<CandleFlicker>();
            }

            // The two leaves, hinged on the inner faces of the posts
            float hingeX = HalfW - Post;
            // Both hinges sit at 1.8, on the inner posts' inner faces; reach turns each leaf
            // towards the centre.
            Leaf(root, LeftLeaf, -hingeX, +1f, oak, oakDark, gold, iron, red, glass);
            Leaf(root, RightLeaf, +hingeX, -1f, oak, oakDark, gold, iron, red, glass);

            // The fixed sections on either side, out to the outer posts: a lower panel, rails and two panes
            float wallX = OuterHalfW - Post / 2f;
            foreach (float sx in new[] { -1f, 1f })
            {
                TableModelKit.Part(root, "OuterPost", PrimitiveType.Cube, new Vector3(sx * wallX, Height / 2f, 0f), new Vector3(Post, Height, Depth), Vector3.zero, oakDark);
                TableModelKit.Part(root, "OuterPostFoot", PrimitiveType.Cube, new Vector3(sx * wallX, 0.10f, 0f), new Vector3(0.26f, 0.2f, 0.32f), Vector3.zero, oak);
                TableModelKit.Part(root, "OuterPostBand", PrimitiveType.Cube, new Vector3(sx * wallX, 0.23f, 0f), new Vector3(0.23f, 0.04f, 0.28f), Vector3.zero, gold);

                // The side section runs from the inner post's outer face at 2.0 to the outer
                // post's inner face at 2.8, so it is 0.8 wide and centred at 2.4.
                float sideX0 = HalfW;
                float sideX1 = wallX - Post / 2f;
                float sideMid = (sideX0 + sideX1) / 2f;
                float sideW = sideX1 - sideX0;

                Vector3 At(float x, float y, float z) => new Vector3(sx * x, y, z);

                // Lower panel, mid rail and top rail, with gold studs on the panel
                TableModelKit.Part(root, "SideFoot", PrimitiveType.Cube, At(sideMid, 0.5f, 0f), new Vector3(sideW, 0.94f, 0.07f), Vector3.zero, oak);
                TableModelKit.Part(root, "SideRail", PrimitiveType.Cube, At(sideMid, 1.0f, 0f), new Vector3(sideW, 0.14f, LeafThick), Vector3.zero, oakDark);
                TableModelKit.Part(root, "SideRailTop", PrimitiveType.Cube, At(sideMid, 2.7f, 0f), new Vector3(sideW, 0.16f, LeafThick), Vector3.zero, oakDark);
                foreach (float zio in new[] { -1f, 1f })
                {
                    TableModelKit.Part(root, "SideStud", PrimitiveType.Sphere, At(sideMid, 0.52f, zio * 0.04f), Vector3.one * 0.1f, Quaternion.identity, gold);
                }
                // The lower pane fills 1.07 to 2.62, exactly between the mid rail's top and the
                // top rail's underside; the upper pane repeats the transom band.
                Glazing(root, At, sideX0, sideX1, 1.07f, 2.62f, glass, gold);
                Glazing(root, At, sideX0, sideX1, BarY + BarH / 2f, Height - BarH, glass, gold);

                // One box covers 2.0 to 3.0, the side section and the outer post together.
                TableModelKit.AddBox(root, "ColliderSide", new Vector3(sx * (HalfW + (OuterHalfW - HalfW) / 2f), Height / 2f, 0f), new Vector3(OuterHalfW - HalfW, Height, Depth));
            }

            // Colliders for the inner posts and the part of the frame above the leaves
            TableModelKit.AddBox(root, "ColliderPostL", new Vector3(-frameX, Height / 2f, 0f), new Vector3(Post, Height, Depth));
            TableModelKit.AddBox(root, "ColliderPostR", new Vector3(frameX, Height / 2f, 0f), new Vector3(Post, Height, Depth));
            // This spans 2.77 to 3.95 across the full width. Below it the doorway is blocked only
            // by the leaves' own colliders, which turn with them.
            TableModelKit.AddBox(root, "ColliderHeader", new Vector3(0f, (BarY - BarH / 2f + Height) / 2f, 0f), new Vector3(Width, Height - (BarY - BarH / 2f), Depth));

            // Snap points along the bottom and the top
            foreach (float lateral in new[] { -3f, -1f, 0f, 1f, 3f })
            {
                foreach (float headHeight in new[] { 0f, Tall })
                {
                    // Ten points: five across the bottom and five at Tall, the outer ones at the
                    // frame's ends.
                    TableModelKit.SnapPoint(prefab, new Vector3(lateral, headHeight, 0f));
                }
            }
            // Snap points halfway up both ends
            foreach (float x in new[] { -3f, 3f })
            {
                TableModelKit.SnapPoint(prefab, new Vector3(x, 2f, 0f));
            }
            TableModelKit.AllowOverlap(prefab);
            TableModelKit.NeverFalls(prefab);

            // Footings along the whole width, the end ones in the lighter oak
            for (int i = 0; i < 7; i++)
            {
                // Seven footings, each 6/7 (about 0.857) wide and centred from -2.571 to 2.571,
                // together cover the full six metres.
                GroundFootings.Add(root, new Vector3(-3f + (i + 0.5f) * (OuterHalfW * 2f) / 7f, 0f, 0f), OuterHalfW * 2f / 7f, 0.3f, i == 0 || i == 6 ? oak : oakDark);
            }
            prefab.AddComponent<GroundFootings>();
            prefab.AddComponent<CasinoDoor>();
        }

        internal static Material Glass()
        {
            // The material is cached once made. A missing shader caches nothing, so the next call
            // tries again.
            if (glassMaterial != null)
            {
                return glassMaterial;
            }
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                // With no material, Glazing leaves the pane out and draws only the lattice.
                return null;
            }
            glassMaterial = new Material(shader);
            glassMaterial.color = new Color(0.86f, 0.6f, 0.24f, 0.26f);
            return glassMaterial;
        }

        // A pane of glass with gold lattice over it. `at` maps a point in the pane's own plane onto the
        // parent's space, so the same code glazes the sides, the transom and the leaves.
        internal static void Glazing(Transform parent, System.Func<float, float, float, Vector3> at, float x0, float x1, float y0, float y1, Material glass, Material gold)
        {
            if (glass != null)
            {
                Vector3 lo = at(x0, y0, 0f);
                Vector3 hi = at(x1, y1, 0f);
                // Abs is needed because `at` may mirror X, which would give a negative width. A
                // quad is flat, so its Z scale of 1 changes nothing; shadows are off so the pane
                // throws none.
                TableModelKit.Part(parent, "Glass", PrimitiveType.Quad, (lo + hi) / 2f, new Vector3(Mathf.Abs(hi.x - lo.x), y1 - y0, 1f), Vector3.zero, glass).GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
            }
            // Diagonal gold lattice bars, both ways across the pane
            for (float x = y0 - x1; x < y1 - x0; x += 0.42f)
            {
                // Each bar is the line y = x + c, with c stepping by 0.42, clipped to the pane
                // where it crosses its edges. For the transom, c runs from 1.15 to 5.57, giving
                // eleven bars.
                float cx0 = Mathf.Max(x0, y0 - x);
                float cx1 = Mathf.Min(x1, y1 - x);
                // Slivers under 0.05 across at the corners are skipped.
                if (cx1 - cx0 > 0.05f)
                {
                    TableModelKit.Link(parent, "Lattice", at(cx0, cx0 + x, 0f), at(cx1, cx1 + x, 0f), 0.022f, gold);
                }
            }
            for (float x = y0 + x0; x < y1 + x1; x += 0.42f)
            {
                // The other way the bars are y = c - x, with c from x0 + y0 to x1 + y1.
                float cx0 = Mathf.Max(x0, x - y1);
                float cx1 = Mathf.Min(x1, x - y0);
                if (cx1 - cx0 > 0.05f)
                {
                    TableModelKit.Link(parent, "Lattice", at(cx0, x - cx0, 0f), at(cx1, x - cx1, 0f), 0.022f, gold);
                }
            }
        }

        // One of the doors, hinged at hingeX. `reach` is +1 for the left leaf, which runs towards +X,
        // and -1 for the right one.
        private static void Leaf(Transform root, string name, float hingeX, float reach, Material oak, Material oakDark, Material gold, Material iron, Material red, Material glass)
        {
            var go = new GameObject(name) { layer = TableModelKit.PieceLayer };
            go.transform.SetParent(root, false);
            // The leaf's origin is its hinge, so CasinoDoor's rotation turns it about the post's
            // face.
            go.transform.localPosition = new Vector3(hingeX, 0f, 0f);
            Transform leaf = go.transform;

            // Along X: 0 at the hinge, growing towards the meeting stile
            float thick = LeafThick;
            Vector3 At(float x, float y, float z) => new Vector3(x * reach, y, z);

            // Stiles either side and rails at the bottom, middle and top, with a gold kick plate
            float stileSize = 0.14f;
            // The leaf starts 0.05 up, clear of the 0.03 threshold, and ends at LeafTop, so it is
            // 2.69 tall.
            float leafH = LeafTop - 0.05f;
            TableModelKit.Part(leaf, "StileHinge", PrimitiveType.Cube, At(0.08f, 0.05f + leafH / 2f, 0f), new Vector3(stileSize, leafH, thick), Vector3.zero, oakDark);
            // The meeting stile spans 1.65 to 1.79, inside LeafW.
            TableModelKit.Part(leaf, "StileMeet", PrimitiveType.Cube, At(1.72f, 0.05f + leafH / 2f, 0f), new Vector3(stileSize, leafH, thick), Vector3.zero, oakDark);
            float railW = 1.5f;
            // The rails and panel centre at 0.895 and span 0.145 to 1.645, between the stiles.
            float railX = 0.895f;
            TableModelKit.Part(leaf, "RailBottom", PrimitiveType.Cube, At(railX, 0.15f, 0f), new Vector3(railW, 0.2f, thick), Vector3.zero, oakDark);
            TableModelKit.Part(leaf, "RailMiddle", PrimitiveType.Cube, At(railX, 1.0f, 0f), new Vector3(railW, 0.14f, thick), Vector3.zero, oakDark);
            TableModelKit.Part(leaf, "RailTop", PrimitiveType.Cube, At(railX, LeafTop - 0.08f, 0f), new Vector3(railW, 0.16f, thick), Vector3.zero, oakDark);
            TableModelKit.Part(leaf, "KickPlate", PrimitiveType.Cube, At(railX, 0.15f, 0f), new Vector3(railW - 0.1f, 0.1f, thick + 0.012f), Vector3.zero, gold);

            // One plain panel between the bottom and middle rails, with a red shield and gold boss in its
            // middle on both faces
            float top = 0.93f;
            // The panel fills 0.25 to 0.93, from the bottom rail's top to the middle rail's
            // underside.
            float panelBottom = 0.25f;
            float panelH = top - panelBottom;
            TableModelKit.Part(leaf, "Panel", PrimitiveType.Cube, At(railX, panelBottom + panelH / 2f, 0f), new Vector3(railW, panelH, 0.05f), Vector3.zero, oak);
            foreach (float zSide in new[] { -1f, 1f })
            {
                TableModelKit.Part(leaf, "Shield", PrimitiveType.Cylinder, At(railX, panelBottom + panelH / 2f, zSide * 0.03f), new Vector3(0.44f, 0.006f, 0.44f), new Vector3(90f, 0f, 0f), red);
                TableModelKit.Part(leaf, "ShieldBoss", PrimitiveType.Sphere, At(railX, panelBottom + panelH / 2f, zSide * 0.036f), Vector3.one * 0.11f, Quaternion.identity, gold);
            }

            // The glazed upper part, between the middle and top rails
            float glazeX0 = 0.15f;
            // The pane fills its opening exactly: 0.15 to 1.65 between the stiles, and 1.07 to
            // 2.58 between the middle rail's top and the top rail's underside.
            float glazeX1 = 1.65f;
            float glazeY0 = 1.07f;
            float glazeY1 = 2.58f;
            Glazing(leaf, At, glazeX0, glazeX1, glazeY0, glazeY1, glass, gold);

            // A gold pull handle on each face of the meeting stile, held off it by two standoffs
            float handleX = 1.72f;
            foreach (float zSide in new[] { -1f, 1f })
            {
                float z = zSide * 0.095f;
                TableModelKit.Link(leaf, "Handle", At(handleX, 0.95f, z), At(handleX, 1.4f, z), 0.04f, gold);
                foreach (float height in new[] { 0.98f, 1.37f })
                {
                    // Each standoff bridges from the leaf's face at 0.045 out to the handle at
                    // 0.095.
                    TableModelKit.Link(leaf, "HandleStandoff", At(handleX, height, zSide * thick / 2f), At(handleX, height, z), 0.03f, gold);
                }
            }

            // Three hinges down the hanging side, iron plates on the post
            foreach (float height in new[] { 0.35f, 1.45f, 2.55f })
            {
                TableModelKit.Part(leaf, "Hinge", PrimitiveType.Cube, At(0.06f, height, 0f), new Vector3(0.16f, 0.07f, 0.11f), Vector3.zero, iron);
            }

            // Parented to the leaf, the collider turns with it and spans 0.005 to 1.785 from the
            // hinge.
            var col = new GameObject("ColliderLeaf") { layer = TableModelKit.PieceLayer };
            col.transform.SetParent(leaf, false);
            BoxCollider collider = col.AddComponent<BoxCollider>();
            collider.center = At(railX, 0.05f + leafH / 2f, 0f);
            collider.size = new Vector3(LeafW, leafH, LeafThick);
        }
    }
}
