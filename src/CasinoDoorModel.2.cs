using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// The casino's grand doors: an oak-and-gold portal carved with the house runes, lit by a pair of iron lanterns
    /// on each face and hung with two panelled leaves, flanked by glazed side panels out to the piece's edge.
    ///
    /// The whole piece is built under a child of the piece root. Its colliders are the sides, the portal's posts and
    /// the header, so the doorway itself stays open; each leaf carries its own. Overlap with other pieces is allowed,
    /// and a row of footings along the bottom sets the piece on the ground.
    /// </summary>
    public static partial class CasinoDoorModel
    {
        public const string RootName = "CasinoDoorVisual";
        public const string LeftLeaf = "LeafLeft";
        public const string RightLeaf = "LeafRight";

        public const float Width = 6f;
        /// <summary>
        /// Tall is 4 and Height 3.95: colliders and posts use Height, the header cap tops out at 4.
        /// </summary>
        public const float Tall = 4f;                       // the extent the colliders and the hover anchor describe

        /// <summary>
        /// The bar spans 2.77 to 2.95; the header's collider starts at 2.77, so the leaves' top
        /// rail at 2.66 stays under it.
        /// </summary>
        private const float BarY = 2.86f;
        private const float BarH = 0.18f;
        private const float OuterHalfW = 3f;               // the piece's outer edge, out at the snaps
        /// <summary>
        /// The clear span is 4 m wide, with posts at x = ±1.9 and 1 m glazed sides out to ±3.
        /// </summary>
        private const float HalfW = 2f;
        private const float Height = 3.95f;
        private const float Post = 0.2f;
        private const float Depth = 0.24f;
        /// <summary>
        /// Two leaves of 1.78 hinged at ±1.8 leave a 0.04 m gap where they meet in the middle.
        /// </summary>
        private const float LeafW = 1.78f;
        private const float LeafTop = 2.74f;
        private const float LeafThick = 0.09f;

        public static void Build(GameObject prefab)
        {
            // Strip comes before Root, so a second Build starts from an empty prefab rather than
            // adding to the first model.
            TableModelKit.Strip(prefab);                    // a rebuild can never pile a second model on the first
            Transform root = TableModelKit.Root(prefab, RootName);
            Texture2D wood = TableModelKit.WoodTexture();

            Material oak = TableModelKit.Make(new Color(0.62f, 0.45f, 0.30f), wood, 0.15f, 0f);
            Material oakDark = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), wood, 0.12f, 0f);
            Material gold = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);
            Material iron = TableModelKit.Make(new Color(0.2f, 0.21f, 0.24f), null, 0.45f, 0.6f);
            Material red = TableModelKit.Make(new Color(0.62f, 0.12f, 0.10f), wood, 0.2f, 0f);
            Material redDark = TableModelKit.Make(new Color(0.42f, 0.28f, 0.12f), null, 0.5f, 0.6f);
            Material flame = TableModelKit.Glowing(new Color(1f, 0.85f, 0.45f), new Color(2.2f, 1.4f, 0.50f));
            // Glass can be null when its shader is missing; Glazing then lays only the gold
            // lattice with no pane.
            Material glass = Glass();

            // 2 - 0.1 = 1.9, so each post's inner face sits at 1.8, the same x as the leaf hinges.
            float postX = HalfW - Post / 2f;                // the portal's posts stand just inside the clear span

            // ---- the portal: two vertical posts carrying a two-part horizontal beam
            foreach (float sx in new float[] { -1f, 1f })
            {
                TableModelKit.Part(root, "FramePost", PrimitiveType.Cube,
                    new Vector3(sx * postX, Height / 2f, 0f), new Vector3(Post, Height, Depth),
                    Vector3.zero, oakDark);
                TableModelKit.Part(root, "FramePostFoot", PrimitiveType.Cube,
                    new Vector3(sx * postX, 0.10f, 0f), new Vector3(Post + 0.06f, 0.20f, Depth + 0.08f),
                    Vector3.zero, oak);
                TableModelKit.Part(root, "FramePostBand", PrimitiveType.Cube,
                    new Vector3(sx * postX, 0.23f, 0f), new Vector3(Post + 0.03f, 0.04f, Depth + 0.04f),
                    Vector3.zero, gold);
                TableModelKit.Part(root, "FramePostBand", PrimitiveType.Cube,
                    new Vector3(sx * postX, 2.66f, 0f), new Vector3(Post + 0.03f, 0.04f, Depth + 0.04f),
                    Vector3.zero, gold);
            }

            // The beam is two parts: the oak header on top, and the narrower oak bar under it.
            TableModelKit.Part(root, "FrameHeader", PrimitiveType.Cube,
                new Vector3(0f, 3.86f, 0f), new Vector3(Width, BarH, Depth + 0.04f),
                Vector3.zero, oakDark);
            TableModelKit.Part(root, "FrameBar", PrimitiveType.Cube,
                new Vector3(0f, BarY, 0f), new Vector3(Width - 0.4f, BarH, Depth - 0.04f),
                Vector3.zero, oakDark);
            // A gold reveal along the bar. One part, no collider: the posts and the header carry the bound.
            TableModelKit.Part(root, "FrameBarTrim", PrimitiveType.Cube,
                new Vector3(0f, BarY, 0f), new Vector3(Width - 0.4f, 0.03f, Depth),
                Vector3.zero, gold);

            // The glazing lives in the gap the two members leave, from the bar up to the header.
            Glazing(root, (x, y, z) => new Vector3(x, y, z),
                -(HalfW - 0.2f), HalfW - 0.2f, BarY + BarH / 2f, 3.86f - BarH / 2f,
                glass, gold);

            // The portal's head, on top of the members: a wider oak cap.
            TableModelKit.Part(root, "FrameHeaderCap", PrimitiveType.Cube,
                new Vector3(0f, 3.975f, 0f), new Vector3(Width, 0.05f, Depth + 0.14f),
                Vector3.zero, oak);

            // A worn step across the foot of the threshold.
            TableModelKit.Part(root, "Threshold", PrimitiveType.Cube,
                new Vector3(0f, 0.015f, 0f), new Vector3(3.6f, 0.03f, Depth),
                Vector3.zero, oak);

            // A gold trim along the header and a little plaque at its crown, one on each face, with a short line of
            // the house runes on each plaque.
            float[] faces = { 1f, -1f };
            foreach (float side in faces)
            {
                // 0.142 puts the trim and plaque just beyond the header's half-depth of 0.14, so
                // they show on each face instead of sinking into it.
                float z = side * 0.142f;
                TableModelKit.Part(root, "HeaderTrim", PrimitiveType.Cube,
                    new Vector3(0f, 3.775f, z), new Vector3(Width - 0.1f, 0.025f, 0.02f),
                    Vector3.zero, gold);
                // Local to this face: positive direction 'outward' follows the face, so the two faces' runes mirror.
                System.Func<float, float, Vector3> rune = (x, y) =>
                    new Vector3(-x * side, 3.86f + y, z + side * 0.02f);
                TableModelKit.Part(root, "Plaque", PrimitiveType.Cube,
                    new Vector3(0f, 3.86f, z), new Vector3(0.30f, 0.30f, 0.03f),
                    new Vector3(0f, 0f, 45f), oak);
                TableModelKit.Link(root, "RuneStave", rune(-0.035f, -0.10f), rune(-0.035f, 0.10f), 0.026f, gold);
                TableModelKit.Link(root, "RuneBranch", rune(-0.035f, 0.00f), rune(0.05f, 0.095f), 0.022f, gold);
                TableModelKit.Link(root, "RuneBranch", rune(-0.035f, -0.06f), rune(0.05f, 0.035f), 0.022f, gold);

                // An iron lantern on a short arm at each post, on this face.
                foreach (float sx in new float[] { -1f, 1f })
                {
                    Vector3 p = new Vector3(sx * postX, 2.30f, side * 0.28f);
                    TableModelKit.Part(root, "LanternArm", PrimitiveType.Cube,
                        new Vector3(p.x, p.y + 0.16f, side * 0.20f), new Vector3(0.03f, 0.03f, 0.18f),
                        Vector3.zero, iron);
                    TableModelKit.Part(root, "LanternChain", PrimitiveType.Cube,
                        p + Vector3.up * 0.115f, new Vector3(0.012f, 0.07f, 0.012f), Vector3.zero, iron);
                    TableModelKit.Part(root, "LanternRoof", PrimitiveType.Cube,
                        p + Vector3.up * 0.075f, new Vector3(0.15f, 0.025f, 0.15f), Vector3.zero, redDark);
                    TableModelKit.Part(root, "LanternGlass", PrimitiveType.Cube,
                        p, new Vector3(0.09f, 0.12f, 0.09f), Vector3.zero, flame);
                    TableModelKit.Part(root, "LanternBase", PrimitiveType.Cube,
                        p - Vector3.up * 0.07f, new Vector3(0.12f, 0.02f, 0.12f), Vector3.zero, redDark);
                }

                // One lamp per face, a 5.5 m reach so a night arrival sees the lit doorway carved out of the dark.
                TableModelKit.AddLight(root, "DoorLight", new Vector3(0f, 2.3f, side * 0.85f),
                    new Color(1f, 0.76f, 0.46f), 5.5f, 1.4f).gameObject.AddComponent<CandleFlicker>();
            }

            // ---- the leaves: two tall panelled doors, each on its own hinge
            float leafHinge = HalfW - 0.2f;
            // Names must match LeftLeaf and RightLeaf: CasinoDoor finds the leaves by
            // RootName/name and does nothing if either is missing.
            Leaf(root, LeftLeaf, -leafHinge, 1f,        // hinged on its outer edge, built out towards the middle
                 oak, oakDark, gold, iron, red, glass);
            Leaf(root, RightLeaf, leafHinge, -1f,
                 oak, oakDark, gold, iron, red, glass);

            // The doorway's own sides: from each of the portal's posts out to a post at the piece's edge, a low oak
            // panel and rails with glazing above them, and the same glazing again above the bar.
            float outer = OuterHalfW - Post / 2f;
            foreach (float sx in new float[] { -1f, 1f })
            {
                TableModelKit.Part(root, "OuterPost", PrimitiveType.Cube,
                    new Vector3(sx * outer, Height / 2f, 0f), new Vector3(Post, Height, Depth),
                    Vector3.zero, oakDark);
                TableModelKit.Part(root, "OuterPostFoot", PrimitiveType.Cube,
                    new Vector3(sx * outer, 0.10f, 0f), new Vector3(Post + 0.06f, 0.20f, Depth + 0.08f),
                    Vector3.zero, oak);
                TableModelKit.Part(root, "OuterPostBand", PrimitiveType.Cube,
                    new Vector3(sx * outer, 0.23f, 0f), new Vector3(Post + 0.03f, 0.04f, Depth + 0.04f),
                    Vector3.zero, gold);

                float x0 = HalfW;                          // starts at the portal's post
                // The side panel spans x 2 to 2.8: cx 2.4, width 0.8.
                float x1 = OuterHalfW - Post;              // ends at the face of this piece's own outer post
                float cx = (x0 + x1) / 2f;
                float w = x1 - x0;
                System.Func<float, float, float, Vector3> at = (x, y, z) => new Vector3(sx * x, y, z);

                TableModelKit.Part(root, "SideFoot", PrimitiveType.Cube,
                    at(cx, 0.5f, 0f), new Vector3(w, 0.94f, 0.07f),
                    Vector3.zero, oak);
                TableModelKit.Part(root, "SideRail", PrimitiveType.Cube,
                    at(cx, 1f, 0f), new Vector3(w, 0.14f, LeafThick),
                    Vector3.zero, oakDark);
                TableModelKit.Part(root, "SideRailTop", PrimitiveType.Cube,
                    at(cx, 2.7f, 0f), new Vector3(w, 0.16f, LeafThick),
                    Vector3.zero, oakDark);
                // A gold stud on each face of the low panel.
                foreach (float sz in new float[] { -1f, 1f })
                {
                    TableModelKit.Part(root, "SideStud", PrimitiveType.Sphere,
                        at(cx, 0.52f, sz * 0.04f), Vector3.one * 0.1f,
                        Quaternion.identity, gold);
                }
                Glazing(root, at, x0, x1, 1.07f, 2.62f, glass, gold);
                Glazing(root, at, x0, x1, BarY + BarH / 2f, 3.86f - BarH / 2f, glass, gold);

                // Centred at ±2.5 and 1 m wide, this box covers x 2 to 3, from the portal post's
                // outer face to the piece's edge.
                TableModelKit.AddBox(root, "ColliderSide", new Vector3(sx * 5f / 2f, Height / 2f, 0f),
                    new Vector3(1f, Height, Depth));
            }

            // Colliders: the portal's posts and the header from the bar's underside up, so the doorway stays open.
            TableModelKit.AddBox(root, "ColliderPostL", new Vector3(-postX, Height / 2f, 0f), new Vector3(Post, Height, Depth));
            TableModelKit.AddBox(root, "ColliderPostR", new Vector3(postX, Height / 2f, 0f), new Vector3(Post, Height, Depth));
            // Bottom 2.86 - 0.09 = 2.77; centre (2.77 + 3.95)/2 = 3.36; height 3.95 - 2.77 = 1.18.
            TableModelKit.AddBox(root, "ColliderHeader", new Vector3(0f, (BarY - BarH / 2f + Height) / 2f, 0f),
                new Vector3(Width, Height - (BarY - BarH / 2f), Depth));                  // the whole header: bar and transom

            // Snap points along the bottom and the top edge.
            foreach (float sx in new float[] { -3f, -1f, 0f, 1f, 3f })
            {
                foreach (float sz in new float[] { 0f, 4f })
                {
                    TableModelKit.SnapPoint(prefab, new Vector3(sx, sz, 0f));
                }
            }
            // One more at half height on each outer edge.
            foreach (float y in new float[] { -3f, 3f })
            {
                TableModelKit.SnapPoint(prefab, new Vector3(y, 2f, 0f));
            }
            TableModelKit.AllowOverlap(prefab);
            TableModelKit.NeverFalls(prefab);
            // Footings along the whole width, so the piece touches the ground.
            for (int i = 0; i < 7; i++)
            {
                // Seven footings of 6/7 = 0.857 m each, centred from -2.571 to +2.571 so together
                // they cover -3 to 3 exactly.
                GroundFootings.Add(root, new Vector3(-OuterHalfW + (i + 0.5f) * (2f * OuterHalfW) / 7f, 0f, 0f),
                    (2f * OuterHalfW) / 7f, 0.3f, i == 0 || i == 6 ? oak : oakDark);
            }
            prefab.AddComponent<GroundFootings>();

            // CasinoDoor is added last, so the leaves it looks up in Awake are already under the
            // root.
            prefab.AddComponent<CasinoDoor>();
        }

        // -- glazing: a tinted pane under a gold lattice -------------------------------------

        private static Material glassMaterial;

        /// <summary>
        /// One shared material is cached for every pane; a null from a missing shader is not
        /// cached, so the next call looks for the shader again.
        /// </summary>
        internal static Material Glass()
        {
            if (glassMaterial != null)
            {
                return glassMaterial;
            }
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                return null;
            }
            // The alpha of 0.26 keeps the pane mostly see-through; the Sprites/Default shader
            // blends by vertex colour and alpha.
            glassMaterial = new Material(shader)
            {
                color = new Color(0.86f, 0.60f, 0.24f, 0.26f)
            };
            return glassMaterial;
        }

        /// <summary>
        /// A tinted pane over a grid of diagonal gold members, laid out in the (x, y) space the given mapping
        /// places into the parent, so one glazing serves every panel and both mirrored sides.
        /// <para>Dressing carries no collider.</para>
        /// </summary>
        internal static void Glazing(Transform parent, System.Func<float, float, float, Vector3> at,
            float x0, float x1, float y0, float y1, Material glass, Material gold)
        {
            if (glass != null)
            {
                Vector3 min = at(x0, y0, 0f);
                Vector3 max = at(x1, y1, 0f);
                // The width uses the mapped x, because a mirrored mapping can turn min.x into the
                // larger value; the height is y1 - y0 because no mapping changes y.
                TableModelKit.Part(parent, "Glass", PrimitiveType.Quad, (min + max) / 2f,
                    new Vector3(Mathf.Abs(max.x - min.x), y1 - y0, 1f),
                    Vector3.zero, glass).GetComponent<Renderer>().shadowCastingMode
                    = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            // Two oppositely oriented families of diagonals, each clipped to the pane's rectangle.
            for (float c = y0 - x1; c < y1 - x0; c += 0.42f)
            {
                // The segment's x range is clipped to the rectangle at both y limits; stubs
                // shorter than 0.05 in x are skipped.
                float a = Mathf.Max(x0, y0 - c);
                float b = Mathf.Min(x1, y1 - c);
                if (b - a > 0.05f)
                {
                    TableModelKit.Link(parent, "Lattice", at(a, a + c, 0f), at(b, b + c, 0f), 0.022f, gold);
                }
            }
            // Lines y = s - x, stepped 0.42 apart in s, covering the rectangle from the
            // bottom-left corner to the top-right.
            for (float s = y0 + x0; s < y1 + x1; s += 0.42f)
            {
                float a = Mathf.Max(x0, s - y1);
                float b = Mathf.Min(x1, s - y0);
                if (b - a > 0.05f)
                {
                    TableModelKit.Link(parent, "Lattice", at(a, s - a, 0f), at(b, s - b, 0f), 0.022f, gold);
                }
            }
        }

        // -- a leaf, hung from its hinge edge -------------------------------------------------

        /// <summary>
        /// One door leaf: a root at the jamb with the door built across +x (mirrored by reach), so rotating the root
        /// about local y swings it. Two stiles, three rails with a gold kick plate, a panel with a shield on each face,
        /// a glazed light above, a pull on each face at the meeting stile and three iron hinges.
        /// </summary>
        private static void Leaf(Transform root, string name, float hingeX, float reach,
            Material oak, Material oakDark, Material gold, Material iron, Material red, Material glass)
        {
            GameObject hinge = new GameObject(name) { layer = TableModelKit.PieceLayer };
            hinge.transform.SetParent(root, false);
            hinge.transform.localPosition = new Vector3(hingeX, 0f, 0f);
            Transform a = hinge.transform;

            // Everything below is given the door's own span as x in [0, LeafW] going outward from the hinge stile, and is
            // placed into the leaf here so the numbers are one doorway's and the doorway is made of them.
            System.Func<float, float, float, Vector3> at = (x, y, z) => new Vector3(x * reach, y, z);

            float stileW = 0.14f;
            float innerW = LeafW - 2f * stileW;          // 1.50 between the stiles
            // 0.895 is half of LeafW, so the rails sit centred between the two stiles.
            float railX = 0.895f;                        // the rails' and the panel's centre across the leaf
            // Stiles run from 0.05 up to 2.74, leaving a 5 cm gap above the floor and ending just
            // under the bar at 2.77.
            float stileTop = LeafTop - 0.05f;

            TableModelKit.Part(a, "StileHinge", PrimitiveType.Cube,
                at(0.08f, 0.05f + stileTop / 2f, 0f), new Vector3(stileW, stileTop, LeafThick),
                Vector3.zero, oakDark);
            TableModelKit.Part(a, "StileMeet", PrimitiveType.Cube,
                at(LeafW - 0.06f, 0.05f + stileTop / 2f, 0f), new Vector3(stileW, stileTop, LeafThick),
                Vector3.zero, oakDark);

            TableModelKit.Part(a, "RailBottom", PrimitiveType.Cube, at(railX, 0.15f, 0f), new Vector3(innerW, 0.20f, LeafThick), Vector3.zero, oakDark);
            TableModelKit.Part(a, "RailMiddle", PrimitiveType.Cube, at(railX, 1.00f, 0f), new Vector3(innerW, 0.14f, LeafThick), Vector3.zero, oakDark);
            TableModelKit.Part(a, "RailTop", PrimitiveType.Cube, at(railX, 2.66f, 0f), new Vector3(innerW, 0.16f, LeafThick), Vector3.zero, oakDark);
            // A gold kick plate standing just proud of the bottom rail on both faces.
            TableModelKit.Part(a, "KickPlate", PrimitiveType.Cube, at(railX, 0.15f, 0f), new Vector3(innerW - 0.1f, 0.1f, LeafThick + 0.012f), Vector3.zero, gold);

            // The panel lands on the bottom rail and ends under the middle one.
            float panelB = 0.25f, panelT = 0.93f, panelCy = (panelB + panelT) / 2f;
            TableModelKit.Part(a, "Panel", PrimitiveType.Cube,
                at(railX, panelCy, 0f), new Vector3(innerW, panelT - panelB, 0.05f),
                Vector3.zero, oak);
            // A red shield disc with a gold boss on each face of the panel.
            foreach (float side in new float[] { -1f, 1f })
            {
                TableModelKit.Part(a, "Shield", PrimitiveType.Cylinder, at(railX, panelCy, side * 0.03f),
                    new Vector3(0.44f, 0.006f, 0.44f), new Vector3(90f, 0f, 0f), red);
                TableModelKit.Part(a, "ShieldBoss", PrimitiveType.Sphere, at(railX, panelCy, side * 0.036f),
                    Vector3.one * 0.11f, Quaternion.identity, gold);
            }

            // A glazed light between the middle and top rails, glass over a gold lattice.
            Glazing(a, at, 0.15f, 1.65f, 1.07f, 2.58f, glass, gold);

            // A pull on each face at the meeting stile, tied to the leaf by two standoffs.
            float pullX = LeafW - 0.06f;
            foreach (float pz in new float[] { -1f, 1f })
            {
                // 0.095 reaches past the leaf's half thickness of 0.045, so each pull stands about
                // 5 cm off its face.
                float ppz = pz * 0.095f;
                TableModelKit.Link(a, "Handle", at(pullX, 0.95f, ppz), at(pullX, 1.4f, ppz), 0.04f, gold);
                foreach (float pay in new float[] { 0.98f, 1.37f })
                {
                    TableModelKit.Link(a, "HandleStandoff", at(pullX, pay, pz * LeafThick / 2f),
                        at(pullX, pay, ppz), 0.03f, gold);
                }
            }

            // Hinges at 35 cm, 145 cm and 255 cm on the hinge stile.
            foreach (float hy in new float[] { 0.35f, 1.45f, 2.55f })
            {
                TableModelKit.Part(a, "Hinge", PrimitiveType.Cube, at(0.06f, hy, 0f), new Vector3(0.16f, 0.07f, 0.11f),
                    Vector3.zero, iron);
            }

            // One collider per leaf, the whole leaf's width and the stiles' height.
            GameObject leafCol = new GameObject("ColliderLeaf") { layer = TableModelKit.PieceLayer };
            leafCol.transform.SetParent(a, false);
            BoxCollider box = leafCol.AddComponent<BoxCollider>();
            box.center = at(railX, 0.05f + stileTop / 2f, 0f);
            box.size = new Vector3(LeafW, stileTop, LeafThick);
        }
    }
}
