using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// The display wall: an oak frame in two finishes.
    ///
    /// GLAZED — three bays between the posts, each glazed below and above a cross bar.
    /// TAPESTRY — the same frame closed with a wall and a woven tapestry on each face, painted by
    /// <see cref="TapestryPainter"/>, hung from a rod along its top.
    ///
    /// Built from primitives, with a box collider over the whole frame.
    /// </summary>
    public static partial class CasinoWallModel
    {
        // Local prefab metres, the width along X and the thickness along Z.
        private const float W = 6f;          // total width
        private const float Tall = 4f;       // full height, where the top snap points sit
        /// <summary>
        /// W / 2: the frame spans -3 to +3 in X, so the end snap points at ±3 sit on its outer
        /// faces.
        /// </summary>
        private const float HalfW = 3f;      // W / 2
        private const float Height = 3.95f;  // height of the posts and the header cap
        private const float Post = 0.2f;     // 200 mm square in plan
        private const float Depth = 0.24f;   // through piece, in Z
        private const float FootTop = 0.93f; // the foot's height
        private const float RailY = 1f;      // the rail over the foot, and the glazing's low edge
        private const float BarY = 2.86f;    // the cross bar's centre
        private const float BarH = 0.18f;

        // Shared by both finishes, built on first use.
        private static Material oak, oakDark, gold, red, blue;
        private static Texture2D texture;

        /// <summary>
        /// Builds the five materials once; oak doubles as the built flag, so it must stay the
        /// last-checked and be set in the same call as the rest.
        /// </summary>
        private static void Materials()
        {
            if (oak != null)
            {
                return;
            }
            // One wood texture under four tints, so oak, dark oak, red and blue differ only in
            // colour and gloss.
            Texture2D wood = TableModelKit.WoodTexture();
            oak = TableModelKit.Make(new Color(0.62f, 0.45f, 0.30f), wood, 0.15f);
            oakDark = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), wood, 0.12f);
            gold = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);
            red = TableModelKit.Make(new Color(0.62f, 0.12f, 0.10f), wood, 0.2f);
            blue = TableModelKit.Make(new Color(0.14f, 0.28f, 0.50f), wood, 0.2f);
        }

        // ------------------------------------------------------------------ the frame

        // What both finishes have in common: posts, header, foot, shields, collider, snap points
        // and footings.
        private static Transform Frame(GameObject prefab, string rootName, float[] bayEdges)
        {
            TableModelKit.Strip(prefab);
            Materials();
            Transform visual = TableModelKit.Root(prefab, rootName);

            // Two 200 mm square posts, each on a wider foot with a brass band.
            float outer = HalfW - Post * 0.5f;  // post centres, ±2.9
            foreach (float side in new float[] { -1f, 1f })
            {
                TableModelKit.Part(visual, "Post", PrimitiveType.Cube, new Vector3(side * outer, Height * 0.5f, 0f),
                    new Vector3(Post, Height, Depth), Vector3.zero, oakDark);
                TableModelKit.Part(visual, "PostFoot", PrimitiveType.Cube, new Vector3(side * outer, 0.1f, 0f),
                    new Vector3(Post + 0.06f, 0.2f, Depth + 0.08f), Vector3.zero, oak);
                TableModelKit.Part(visual, "PostBand", PrimitiveType.Cube, new Vector3(side * outer, 0.23f, 0f),
                    new Vector3(Post + 0.03f, 0.04f, Depth + 0.04f), Vector3.zero, gold);
            }
            // The header with its cap and a brass trim on each face.
            TableModelKit.Part(visual, "Header", PrimitiveType.Cube, new Vector3(0f, Height - BarH / 2f, 0f),
                new Vector3(W, BarH, Depth + 0.04f), Vector3.zero, oakDark);
            TableModelKit.Part(visual, "HeaderCap", PrimitiveType.Cube, new Vector3(0f, Height + 0.025f, 0f),
                new Vector3(W, 0.05f, Depth + 0.14f), Vector3.zero, oak);
            foreach (float side in new float[] { -1f, 1f })
            {
                // 3.775 sits just under the header, whose centre is 3.95 - 0.09 = 3.86, and Z of
                // 0.12 + 0.022 puts the trim just proud of each face.
                TableModelKit.Part(visual, "HeaderTrim", PrimitiveType.Cube,
                    new Vector3(0f, 3.775f, side * (Depth * 0.5f + 0.022f)), new Vector3(W - 0.1f, 0.025f, 0.02f),
                    Vector3.zero, gold);
            }
            // Between the posts: the foot, the rail over it and a brass kick plate.
            float span = W - 2f * Post;
            // Centre 0.485 with height 0.93 runs from about 0.02 to 0.95, up to FootTop under the
            // rail at 1.
            TableModelKit.Part(visual, "Foot", PrimitiveType.Cube, new Vector3(0f, 0.485f, 0f),
                new Vector3(span, FootTop, 0.07f), Vector3.zero, oak);
            TableModelKit.Part(visual, "FootRail", PrimitiveType.Cube, new Vector3(0f, RailY, 0f),
                new Vector3(span, 0.14f, 0.11f), Vector3.zero, oakDark);
            TableModelKit.Part(visual, "KickPlate", PrimitiveType.Cube, new Vector3(0f, 0.11f, 0f),
                new Vector3(span - 0.1f, 0.1f, 0.085f), Vector3.zero, gold);

            // A shield on each face at the middle of every bay, red and blue in turn.
            for (int i = 0; i + 1 < bayEdges.Length; i++)
            {
                // The bay's middle in X, e.g. edges -2.8 and -1 give -1.9.
                float end = (bayEdges[i] + bayEdges[i + 1]) / 2f;
                foreach (float side in new float[] { -1f, 1f })
                {
                    // A flattened cylinder turned 90° on X stands as a 0.44 m disc facing along Z.
                    TableModelKit.Part(visual, "Shield", PrimitiveType.Cylinder,
                        new Vector3(end, 0.54f, side * 0.04f),
                        new Vector3(0.44f, 0.006f, 0.44f), new Vector3(90f, 0f, 0f), (i & 1) == 0 ? red : blue);
                    TableModelKit.Part(visual, "ShieldBoss", PrimitiveType.Sphere,
                        new Vector3(end, 0.54f, side * 0.046f),
                        Vector3.one * 0.11f, Quaternion.identity, gold);
                }
            }

            // One box for the whole 6 x 3.95 x 0.24 frame; the shields, trims and rod sticking out
            // past 0.24 are not part of it.
            TableModelKit.AddBox(visual, "Collider", new Vector3(0f, Height / 2f, 0f), new Vector3(W, Height, Depth));

            TableModelKit.AllowOverlap(prefab);
            TableModelKit.NeverFalls(prefab);
            // Snap points at both ends, the middle and ±1 along the base (y 0) and top (y 4),
            // matching the mullion lines, so walls line up bay to bay and stack.
            foreach (float x in new float[] { -3f, -1f, 0f, 1f, 3f })
            {
                foreach (float y in new float[] { 0f, 4f })
                {
                    TableModelKit.SnapPoint(prefab, new Vector3(x, y, 0f));
                }
            }
            // Mid-height points at the ends only, at y 2, halfway up the 4 m Tall.
            foreach (float x in new float[] { -3f, 3f })
            {
                TableModelKit.SnapPoint(prefab, new Vector3(x, 2f, 0f));
            }

            // Seven footings along the base, oak at the two ends.
            for (int i = 0; i < 7; i++)
            {
                GroundFootings.Add(
                    visual,
                    new Vector3(-3f + (i + 0.5f) * 6f / 7f, 0f, 0f),
                    0.857142845f,
                    0.3f,
                    i == 0 || i == 6 ? oak : oakDark);
            }
            prefab.AddComponent<GroundFootings>();

            return visual;
        }

        // ------------------------------------------------------------------ glazed

        public static void BuildGlazed(GameObject prefab)
        {
            // Three bays between the posts.
            float[] bayEdges = { -2.8f, -1f, 1f, 2.8f };
            Transform visual = Frame(prefab, "CasinoGlazedWallVisual", bayEdges);
            Material glass = CasinoDoorModel.Glass();

            // Two mullions between the bays, from the rail up to the header.
            float[] vertices = { -1f, 1f };
            foreach (float x in vertices)
            {
                TableModelKit.Part(visual, "Mullion", PrimitiveType.Cube, new Vector3(x, (RailY + Height) / 2f, 0f),
                    new Vector3(0.14f, Height - RailY, Depth - 0.06f), Vector3.zero, oakDark);
            }
            // The cross bar, with a brass strip through it.
            TableModelKit.Part(visual, "Bar", PrimitiveType.Cube, new Vector3(0f, BarY, 0f),
                new Vector3(W - 2f * Post, BarH, Depth - 0.04f), Vector3.zero, oakDark);
            TableModelKit.Part(visual, "BarTrim", PrimitiveType.Cube, new Vector3(0f, BarY, 0f),
                new Vector3(W - 2f * Post, 0.03f, Depth), Vector3.zero, gold);

            System.Func<float, float, float, Vector3> at = (x, y, z) => new Vector3(x, y, z);
            for (int i = 0; i + 1 < bayEdges.Length; i++)
            {
                // An inner bay edge is moved 0.07 in, half the 0.14 mullion, so the glass stops at
                // the mullion's face; the outer edges already meet the posts.
                float outer = bayEdges[i] + (i == 0 ? 0f : 0.07f);
                float centre = bayEdges[i + 1] - (i == bayEdges.Length - 2 ? 0f : 0.07f);
                // Lower pane from just above the rail up to the bar's underside; upper pane from
                // the bar's top to the header's underside.
                CasinoDoorModel.Glazing(visual, at, outer, centre, RailY + 0.07f, BarY - BarH / 2f, glass, gold);
                CasinoDoorModel.Glazing(visual, at, outer, centre, BarY + BarH / 2f, Height - BarH, glass, gold);
            }
        }

        // ------------------------------------------------------------------ tapestry

        public static void BuildTapestry(GameObject prefab)
        {
            // The same edges as the glazed wall so the shields line up when both finishes stand
            // side by side.
            float[] bayEdges = { -2.8f, -1f, 1f, 2.8f };
            Transform visual = Frame(prefab, "CasinoTapestryWallVisual", bayEdges);

            // top is the lower bound (1.07) and bottom the upper (3.77) despite the names; the
            // wall fills the gap between rail and header.
            float top = RailY + 0.07f;
            float bottom = Height - BarH;
            TableModelKit.Part(visual, "Wall", PrimitiveType.Cube, new Vector3(0f, (top + bottom) / 2f, 0f),
                new Vector3(W - 2f * Post, bottom - top, Depth - 0.14f), Vector3.zero, oakDark);

            // A weaving on each face with a brass frame around it, casting no shadow.
            Material cloth = TableModelKit.Make(Color.white, Texture(), 0.05f);
            float center = (top + bottom) / 2f;
            float width = W - 2f * Post - 0.2f;
            float space = bottom - top - 0.3f;
            // 0.11 from the centre: just inside the 0.12 face, so the cloth does not poke through
            // the collider's box.
            float zFace = Depth * 0.5f - 0.01f;

            foreach (float zSide in new float[] { 1f, -1f })
            {
                GameObject panel = TableModelKit.Part(visual, "Tapestry", PrimitiveType.Quad,
                    new Vector3(0f, center, zSide * zFace), new Vector3(width, space, 1f),
                    new Vector3(0f, zSide > 0f ? 180f : 0f, 0f), cloth);
                panel.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                float frameZ = zSide * (zFace - 0.025f);
                foreach (float y in new float[] { -1f, 1f })
                {
                    // Top and bottom bars sit 0.015 outside the cloth, half their 0.03 thickness,
                    // so they border it without covering it.
                    TableModelKit.Part(visual, "TapestryFrame", PrimitiveType.Cube, new Vector3(0f, center + y * (space * 0.5f + 0.015f), frameZ),
                        new Vector3(width + 0.06f, 0.03f, 0.07f), Vector3.zero, gold);
                }
                foreach (float x in new float[] { -1f, 1f })
                {
                    TableModelKit.Part(visual, "TapestryFrame", PrimitiveType.Cube, new Vector3(x * (width * 0.5f + 0.015f), center, frameZ),
                        new Vector3(0.03f, space, 0.07f), Vector3.zero, gold);
                }

                // A rod above the frame, with brass knobs at its ends.
                float railC = center + space * 0.5f + 0.07f;
                // Runs from post face to post face, ±2.8.
                TableModelKit.Link(visual, "TapestryRod", new Vector3(-W * 0.5f + Post, railC, frameZ), new Vector3(W * 0.5f - Post, railC, frameZ), 0.035f, oak);
                foreach (float x in new float[] { -1f, 1f })
                {
                    TableModelKit.Part(visual, "TapestryRodEnd", PrimitiveType.Sphere, new Vector3(x * (W * 0.5f - Post + 0.01f), railC, frameZ),
                        Vector3.one * 0.07f, Quaternion.identity, gold);
                }
            }
        }

        // One 1620x720 texture for both faces, painted once. The paint returns RGBA rows top
        // first; Texture2D fills bottom-up, so the rows are flipped.
        private static Texture2D Texture()
        {
            if (texture != null)
            {
                return texture;
            }
            byte[] pixels = TapestryPainter.Paint();
            int width = 1620;
            int height = 720;
            Color32[] map = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                // Reads the painted rows in reverse: texture row 0 (the bottom) takes the last
                // painted row, since the paint runs top first.
                int src = (height - 1 - y) * width * 4;
                for (int x = 0; x < width; x++, src += 4)
                {
                    // Paint's alpha is dropped; the cloth is always opaque.
                    map[y * width + x] = new Color32(pixels[src], pixels[src + 1], pixels[src + 2], 255);
                }
            }
            // Mipmapped, and Apply(true) builds them, so trilinear and 8x anisotropy have levels
            // to blend when the wall is seen at an angle.
            texture = new Texture2D(width, height, TextureFormat.RGBA32, true);
            texture.SetPixels32(map);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Trilinear;
            texture.anisoLevel = 8;
            texture.Apply(true);
            return texture;
        }
    }
}
