/*
 * Builds two full-height partition wall prefabs, one glazed and one with a tapestry, out of
 * primitive parts placed through TableModelKit. Each public builder first calls Frame, which
 * clears the prefab, creates the shared materials on first use, and lays the posts, header, foot
 * rail, bay shields, collider, snap points and footings. Frame returns the visual root, and the
 * builder then adds its own infill under that root. The five materials and the tapestry texture
 * are static fields that are made once and reused by every later build.
 */
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Partition walls between the bays: full height, an oak frame on posts, and a clan
    /// shield in each bay on both faces.
    ///
    /// Two variants ship: plain glazing, and a tapestry behind gold frames. The tapestry
    /// texture is painted once and shared by every tapestry wall.
    /// </summary>
    public static partial class CasinoWallModel
    {
        /// <summary>
        /// W is the full width in metres, so the wall ends sit at x = ±HalfW = ±3. Height is 0.05
        /// below Tall so that the 0.05-thick header cap ends exactly at Tall: 3.95 + 0.05 = 4.0.
        /// </summary>
        const float W = 6.0f, Tall = 4.0f, HalfW = W / 2f;
        const float Height = Tall - 0.05f, Post = 0.20f, Depth = 0.24f, FootTop = 0.93f, RailY = 1.00f;
        const float BarY = 2.86f, BarH = 0.18f;

        /// <summary>
        /// Null until Materials runs. After that they are shared by every wall built in this
        /// session.
        /// </summary>
        static UnityEngine.Material oak, oakDark, gold, red, blue;
        static Texture2D texture;

        static void Materials()
        {
            // All five materials are assigned together, so checking oak alone shows whether the
            // set already exists.
            if (oak != null) return;
            var wood = TableModelKit.WoodTexture();
            oak = TableModelKit.Make(new Color(0.62f, 0.45f, 0.30f), wood, 0.15f, 0.00f);
            oakDark = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), wood, 0.12f, 0.00f);
            gold = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.50f);
            red = TableModelKit.Make(new Color(0.62f, 0.12f, 0.10f), wood, Post, 0.00f);
            blue = TableModelKit.Make(new Color(0.14f, 0.28f, 0.50f), wood, Post, 0.00f);
        }

        /// <summary>Shared oak frame, clan shields, collider, snap points and footings. Returns the visual root.</summary>
        static Transform Frame(GameObject prefab, string rootName, float[] bayEdges)
        {
            // Clears the prefab and makes the materials before Root is called, because every later
            // part is parented under that root and uses those materials.
            TableModelKit.Strip(prefab);
            Materials();
            var root = TableModelKit.Root(prefab, rootName);

            // A post is 0.20 wide, so with its centre at ±2.9 its outer face lands at ±3.0, flush
            // with the wall end.
            const float S = 2.9f;
            foreach (float sx in new[] { -1f, 1f })
            {
                TableModelKit.Part(root, "Post", PrimitiveType.Cube, new Vector3(sx * S, Height / 2f, 0f), new Vector3(Post, Height, Depth), Vector3.zero, oakDark);
                TableModelKit.Part(root, "PostFoot", PrimitiveType.Cube, new Vector3(sx * S, Post / 2f, 0f), new Vector3(0.26f, Post, 0.32f), Vector3.zero, oak);
                TableModelKit.Part(root, "PostBand", PrimitiveType.Cube, new Vector3(sx * S, 0.23f, 0f), new Vector3(Post + 0.03f, 0.04f, 0.28f), Vector3.zero, gold);
            }

            // Heavy header across the top.
            TableModelKit.Part(root, "Header", PrimitiveType.Cube, new Vector3(0f, Height - BarH / 2f, 0f), new Vector3(W, BarH, Depth + 0.04f), Vector3.zero, oakDark);
            // Cap centre is Height + 0.025 and its thickness is 0.05, so its top is Tall.
            TableModelKit.Part(root, "HeaderCap", PrimitiveType.Cube, new Vector3(0f, Height + 0.05f / 2f, 0f), new Vector3(W, 0.05f, 0.38f), Vector3.zero, oak);
            // The header is 0.28 deep, so its faces are at ±0.14. The trim sits at ±0.142, just
            // proud of each face, at y 3.775, along the header's lower edge at 3.77.
            foreach (float sz in new[] { -1f, 1f })
                TableModelKit.Part(root, "HeaderTrim", PrimitiveType.Cube, new Vector3(0f, Height - BarH / 2f - 0.085f, sz * (0.28f / 2f + 0.002f)), new Vector3(W - 0.10f, 0.025f, 0.02f), Vector3.zero, gold);

            // This is used as the full x size of 5.6 m, so the foot and rail span -2.8 to 2.8, the
            // outer bay edges.
            const float railHalf = W - 0.40f;
            // The foot runs from 0.02 to 0.95. The rail at RailY covers 0.93 to 1.07, and 1.07 is
            // where the infill panels start.
            TableModelKit.Part(root, "Foot", PrimitiveType.Cube, new Vector3(0f, FootTop / 2f + 0.02f, 0f), new Vector3(railHalf, FootTop, 0.07f), Vector3.zero, oak);
            TableModelKit.Part(root, "FootRail", PrimitiveType.Cube, new Vector3(0f, RailY, 0f), new Vector3(railHalf, 0.14f, 0.11f), Vector3.zero, oakDark);
            TableModelKit.Part(root, "KickPlate", PrimitiveType.Cube, new Vector3(0f, 0.11f, 0f), new Vector3(railHalf - 0.10f, 0.10f, 0.085f), Vector3.zero, gold);

            // Each consecutive pair of edges is one bay. Four edges give three bays with shields
            // at x -1.9, 0 and 1.9, coloured red, blue, red by index parity.
            for (int i = 0; i + 1 < bayEdges.Length; i++)
            {
                float shieldX = (bayEdges[i] + bayEdges[i + 1]) / 2f;
                foreach (float sz in new[] { -1f, 1f })
                {
                    // The flattened cylinder is turned 90° about x so its face points along z. It
                    // sits at ±0.04, just outside the 0.07-deep foot, and its boss sits 0.006
                    // further out.
                    TableModelKit.Part(root, "Shield", PrimitiveType.Cylinder, new Vector3(shieldX, 0.89f - 0.35f, sz * 0.04f), new Vector3(0.44f, 0.006f, 0.44f), new Vector3(90f, 0, 0), (i & 1) == 0 ? red : blue);
                    TableModelKit.Part(root, "ShieldBoss", PrimitiveType.Sphere, new Vector3(shieldX, 0.89f - 0.35f, sz * (0.04f + 0.006f)), Vector3.one * 0.11f, Quaternion.identity, gold);
                }
            }

            // A single box covers the whole wall, so the posts and trim add no colliders of their
            // own.
            TableModelKit.AddBox(root, "Collider", new Vector3(0f, Height / 2f, 0f), new Vector3(W, Height, Depth));
            TableModelKit.AllowOverlap(prefab);
            TableModelKit.NeverFalls(prefab);

            // Snap points along the bottom and top edges, and halfway up each end.
            foreach (float sx in new[] { -HalfW, -1f, 0f, 1f, HalfW })
                foreach (float sy in new[] { 0f, Tall })
                    TableModelKit.SnapPoint(prefab, new Vector3(sx, sy, 0f));
            // Together with the ten points along the bottom and top edges, this makes twelve snap
            // points.
            foreach (float sx in new[] { -HalfW, HalfW })
                TableModelKit.SnapPoint(prefab, new Vector3(sx, Tall / 2f, 0f));

            // Footings along the base, the end ones in light oak.
            const int Footings = 7;
            // Seven equal footings tile the 6 m base. Footing i is centred at -3 + (i + 0.5)·6/7,
            // so i = 0 gives -2.571 with a width of 0.857.
            for (int i = 0; i < Footings; i++)
                GroundFootings.Add(root, new Vector3(-HalfW + (i + 0.5f) * W / Footings, 0f, 0f), W / Footings, Depth + 0.06f, i == 0 || i == Footings - 1 ? oak : oakDark);
            prefab.AddComponent<GroundFootings>();
            return root;
        }

        /// <summary>
        /// Adds two mullions, a bar at BarY, and two panes per bay, one below the bar and one above
        /// it.
        /// </summary>
        public static void BuildGlazed(GameObject prefab)
        {
            float[] edges = { -2.8f, -1f, 1f, 2.8f };
            var root = Frame(prefab, "CasinoGlazedWallVisual", edges);

            // Mullions parallel to the posts, dividing the wall into the three bays.
            var glass = CasinoDoorModel.Glass();
            // The mullions at ±1 match the inner bay edges. Centred at 2.475 with a height of
            // 2.95, each runs from RailY up to Height.
            foreach (float dx in new[] { -1f, 1f })
                TableModelKit.Part(root, "Mullion", PrimitiveType.Cube, new Vector3(dx, RailY + 2.95f / 2f, 0f), new Vector3(0.14f, 2.95f, Depth - 0.06f), Vector3.zero, oakDark);

            // Gold-trimmed bar, and the panes below and above it.
            TableModelKit.Part(root, "Bar", PrimitiveType.Cube, new Vector3(0f, BarY, 0f), new Vector3(W - 0.40f, BarH, Depth - 0.04f), Vector3.zero, oakDark);
            TableModelKit.Part(root, "BarTrim", PrimitiveType.Cube, new Vector3(0f, BarY, 0f), new Vector3(W - 0.40f, 0.03f, Depth), Vector3.zero, gold);
            // Maps (x, y, z) straight to a Vector3, so pane coordinates are given in the wall
            // root's own space.
            System.Func<float, float, float, Vector3> at = (x, y, z) => new Vector3(x, y, z);
            for (int i = 0; i + 1 < edges.Length; i++)
            {
                // Only the inner edges are inset by 0.07, half a mullion's 0.14 width, so panes
                // stop at the mullion faces. The outer bays reach ±2.8.
                float l = edges[i] + (i == 0 ? 0.00f : 0.07f);
                float r = edges[i + 1] - (i == edges.Length - 2 ? 0.00f : 0.07f);
                // The lower pane runs from the top of the foot rail (1.07) to the underside of the
                // bar (2.77). The upper pane runs from 2.95 to the underside of the header (3.77).
                const float gl = 1.07f, gr = BarY - BarH / 2f;
                CasinoDoorModel.Glazing(root, at, l, r, gl, gr, glass, gold);
                const float tl = BarY + BarH / 2f;
                const float tr = Height - BarH;
                CasinoDoorModel.Glazing(root, at, l, r, tl, tr, glass, gold);
            }
        }

        public static void BuildTapestry(GameObject prefab)
        {
            float[] edges = { -2.8f, -1f, 1f, 2.8f };
            var root = Frame(prefab, "CasinoTapestryWallVisual", edges);

            // The backing slab fills 1.07 to 3.77, centred at 2.42 with a height of 2.70, and is
            // 0.10 deep.
            const float gl = 1.07f, gr = Height - BarH;
            TableModelKit.Part(root, "Wall", PrimitiveType.Cube, new Vector3(0f, (gl + gr) / 2f, 0f), new Vector3(W - 0.40f, gr - gl, Depth - 0.14f), Vector3.zero, oakDark);

            // A new cloth material is made on each call, but every one of them uses the single
            // cached texture.
            var cloth = TableModelKit.Make(Color.white, Texture(), 0.05f, 0.00f);

            // A tapestry on each face, each with its own gold frame and rod.
            foreach (float side in new[] { 1f, -1f })
            {
                // The quad is 5.4 by 2.40 and sits at z ±0.11. The +z copy is turned 180° so that
                // each face looks outward.
                var tapestry = TableModelKit.Part(root, "Tapestry", PrimitiveType.Quad, new Vector3(0f, (gl + gr) / 2f, side * 0.11f), new Vector3(W - 0.60f, gr - gl - 0.30f, 1f), new Vector3(0, side > 0 ? 180f : 0f, 0f), cloth);
                tapestry.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                // The frame bars sit at ±0.085, between the slab face at 0.05 and the quad at
                // 0.11.
                float z = side * 0.085f;
                // Offsets of 1.215 and 2.715 are the quad's half-size (1.20 and 2.70) plus half a
                // 0.03 bar, so the frame borders the cloth edge.
                foreach (float sy in new[] { -1f, 1f })
                    TableModelKit.Part(root, "TapestryFrame", PrimitiveType.Cube, new Vector3(0f, (gl + gr) / 2f + sy * 1.215f, z), new Vector3(W - 0.54f, 0.03f, 0.07f), Vector3.zero, gold);
                foreach (float sx in new[] { -1f, 1f })
                    TableModelKit.Part(root, "TapestryFrame", PrimitiveType.Cube, new Vector3(sx * 2.715f, (gl + gr) / 2f, z), new Vector3(0.03f, gr - gl - 0.30f, 0.07f), Vector3.zero, gold);

                // Rod across the top, tip to tip.
                TableModelKit.Link(root, "TapestryRod", new Vector3(-2.8f, (gl + gr) / 2f + (gr - gl - 0.30f) / 2f + 0.07f, z), new Vector3(2.8f, (gl + gr) / 2f + (gr - gl - 0.30f) / 2f + 0.07f, z), 0.035f, oak);
                // The rod is at y 2.42 + 1.20 + 0.07 = 3.69, and each end ball sits just past a
                // rod tip, at ±2.81.
                foreach (float sx in new[] { -1f, 1f })
                    TableModelKit.Part(root, "TapestryRodEnd", PrimitiveType.Sphere, new Vector3(sx * 2.81f, (gl + gr) / 2f + (gr - gl - 0.30f) / 2f + 0.07f, z), Vector3.one * 0.07f, Quaternion.identity, gold);
            }
        }

        /// <summary>Painted once and shared by every tapestry wall.</summary>
        static Texture2D Texture()
        {
            // Paints and uploads only once; every later call returns the same texture.
            if (texture != null) return texture;
            // These local sizes shadow the class-level W, and the buffer read from Paint must hold
            // 1620 × 720 × 4 bytes.
            const int W = 1620, H = 720;
            var rgba = TapestryPainter.Paint();
            var pixels = new Color32[W * H];
            // PNG rows run top-down, Texture2D rows run bottom-up.
            for (int y = 0; y < H; y++)
            {
                // Flips rows: texture row y = 0 reads source row 719, which starts at byte 719 ·
                // 1620 · 4.
                int src = (H - 1 - y) * W * 4;
                for (int x = 0; x < W; x++, src += 4)
                    pixels[y * W + x] = new Color32(rgba[src], rgba[src + 1], rgba[src + 2], 255);
            }
            // Mipmaps are requested here and rebuilt by Apply(true), which trilinear filtering
            // needs.
            texture = new Texture2D(W, H, TextureFormat.RGBA32, true);
            texture.SetPixels32(pixels);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Trilinear;
            texture.anisoLevel = 8;
            texture.Apply(true);
            return texture;
        }
    }
}
