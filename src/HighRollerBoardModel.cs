/*
 * Builds the board's look on a prefab from primitive parts: two posts, a framed page, shields, a
 * pitched roof, lanterns with a light, and box colliders. It then adds the HighRollerBoard that
 * later repaints the page. Positions are worked from FaceY and the page's 1.9 by 1.3 size, so
 * moving the page moves the frame, roof and lanterns with it. NewTexture and Fill are shared with
 * the board; both use 760 by 520 pixels, and the bytes from BoardPainter are expected at that
 * size, top row first.
 */
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// The board's build, hung on two posts with a pitched roof over it.
    /// </summary>
    public static class HighRollerBoardModel
    {
        /// <summary>
        /// The board finds its page by the path RootName/FaceName, so renaming either here stops
        /// its repaint.
        /// </summary>
        public const string RootName = "HighRollerBoardVisual";
        public const string FaceName = "BoardFace";
        private const float FaceY = 1.55f;
        private const float FaceZ = 0.05f;
        private const float BackingZ = -0.02f;

        public static void Build(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Transform root = TableModelKit.Root(prefab, RootName);

            Texture2D weave = TableModelKit.WoodTexture();
            Material wood = TableModelKit.Make(new Color(0.62f, 0.45f, 0.3f), weave, 0.15f, 0f);
            Material dark = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), weave, 0.12f, 0f);
            Material gold = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);
            Material red = TableModelKit.Make(new Color(0.62f, 0.12f, 0.1f), weave, 0.2f, 0f);
            Material blue = TableModelKit.Make(new Color(0.14f, 0.28f, 0.5f), weave, 0.2f, 0f);
            Material iron = TableModelKit.Make(new Color(0.42f, 0.28f, 0.12f), null, 0.5f, 0.6f);
            Material flame = TableModelKit.Glowing(new Color(1f, 0.85f, 0.45f), new Color(2.2f, 1.4f, 0.5f));

            // With FaceY 1.55 this gives roofY 2.2 and standY 0.9, the page's top and bottom
            // edges, and posts at x ±1.05, 0.1 outside the page's half width.
            float width = 1.9f, height = 1.3f;
            float postX = width / 2 + 0.1f;
            float roofY = FaceY + height / 2;
            float standY = FaceY - height / 2;

            // The two stands it hangs between, carried to the ground so it is complete from every side.
            foreach (float sign in new[] { -1f, 1f })
            {
                float x = postX * sign;
                TableModelKit.Part(root, "Foot", PrimitiveType.Cube, new Vector3(x, FaceZ, 0f), new Vector3(0.3f, 0.1f, 0.6f), Vector3.zero, wood);
                // The post runs from the ground to 0.3 above the page: 2.5 high, centred at half
                // that.
                TableModelKit.Part(root, "Post", PrimitiveType.Cube, new Vector3(x, (roofY + 0.3f) / 2, 0f), new Vector3(0.14f, roofY + 0.3f, 0.14f), Vector3.zero, dark);
                TableModelKit.Part(root, "PostBand", PrimitiveType.Cube, new Vector3(x, 0.32f, 0f), new Vector3(0.17f, FaceZ, 0.17f), Vector3.zero, gold);
                TableModelKit.Link(root, "Brace", new Vector3(x, 0.1f, 0.26f), new Vector3(x, 0.55f, 0.04f), 0.07f, dark);
                TableModelKit.Link(root, "Brace", new Vector3(x, 0.1f, -0.26f), new Vector3(x, 0.55f, -0.04f), 0.07f, dark);
            }

            // A backing behind the face, so the pictures read against the timber instead of against the sky
            TableModelKit.Part(root, "Backing", PrimitiveType.Cube, new Vector3(0f, FaceY, BackingZ - 0.03f), new Vector3(width + 0.06f, height + 0.06f, 0.06f), Vector3.zero, dark);

            // The frame: close at hand the page is a thin quad, and against the sky it reads as nothing at all
            TableModelKit.Part(root, "FrameTop", PrimitiveType.Cube, new Vector3(0f, roofY + 0.025f, 0.02f), new Vector3(width + 0.1f, FaceZ, 0.12f), Vector3.zero, gold);
            // Top and bottom strips are centred 0.025 outside the page edges, so at 0.05 thick
            // they butt against the page rather than cover it; the side strips do the same at
            // ±0.975.
            TableModelKit.Part(root, "FrameBottom", PrimitiveType.Cube, new Vector3(0f, standY - 0.025f, 0.02f), new Vector3(width + 0.1f, FaceZ, 0.12f), Vector3.zero, gold);
            foreach (float sign in new[] { -1f, 1f })
            {
                TableModelKit.Part(root, "FrameSide", PrimitiveType.Cube, new Vector3((width / 2 + 0.025f) * sign, FaceY, 0.02f), new Vector3(FaceZ, height, 0.12f), Vector3.zero, gold);
            }

            // The page.
            Texture2D page = NewTexture();
            // Painted from a null list so the prefab has a page before any placed board paints its
            // own.
            Fill(page, BoardPainter.Paint(null));
            Material paper = TableModelKit.Make(Color.white, page, 0.08f, 0f);
            // The quad is turned half round on Y so its visible side faces +Z, the front, at 0.05,
            // clear of the backing, which spans -0.08 to -0.02.
            GameObject face = TableModelKit.Part(root, FaceName, PrimitiveType.Quad, new Vector3(0f, FaceY, FaceZ), new Vector3(width, height, 1f), new Vector3(0f, 180f, 0f), paper);
            face.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            // A shield either side, so the roof is clearly over a board and not over a doorway
            Quaternion flat = Quaternion.Euler(90f, 0f, 0f);
            // Flattened discs, stood upright by the 90° turn about X, sit at z -0.085, just behind
            // the backing's rear face at -0.08, so the shields show on the back of the board.
            TableModelKit.Part(root, "Shield", PrimitiveType.Cylinder, new Vector3(-0.35f, FaceY, BackingZ - 0.065f), new Vector3(0.5f, 0.008f, 0.5f), flat, red);
            TableModelKit.Part(root, "ShieldBoss", PrimitiveType.Sphere, new Vector3(-0.35f, FaceY, -0.09f), Vector3.one * 0.12f, Quaternion.identity, gold);
            TableModelKit.Part(root, "Shield", PrimitiveType.Cylinder, new Vector3(0.35f, FaceY, BackingZ - 0.065f), new Vector3(0.5f, 0.008f, 0.5f), flat, blue);
            TableModelKit.Part(root, "ShieldBoss", PrimitiveType.Sphere, new Vector3(0.35f, FaceY, -0.09f), Vector3.one * 0.12f, Quaternion.identity, gold);

            // A pitched roof over it: a lintel alone reads as a ceiling
            float roofHigh = roofY + 0.22f;
            // Two slabs tilted 28° each way around X lean together at roofHigh, 0.22 above the
            // page top, and overhang the page by 0.3 at each end; the ridge caps where they meet.
            TableModelKit.Part(root, "RoofFront", PrimitiveType.Cube, new Vector3(0f, roofHigh, 0.19f), new Vector3(width + 0.6f, FaceZ, 0.46f), new Vector3(28f, 0f, 0f), wood);
            TableModelKit.Part(root, "RoofBack", PrimitiveType.Cube, new Vector3(0f, roofHigh, -0.19f), new Vector3(width + 0.6f, FaceZ, 0.46f), new Vector3(-28f, 0f, 0f), wood);
            TableModelKit.Part(root, "Ridge", PrimitiveType.Cube, new Vector3(0f, roofHigh + 0.115f, 0f), new Vector3(width + 0.64f, FaceZ, 0.07f), Vector3.zero, gold);
            foreach (float sign in new[] { -1f, 1f })
            {
                TableModelKit.Part(root, "RidgeEnd", PrimitiveType.Sphere, new Vector3((width / 2 + 0.34f) * sign, roofHigh + 0.12f, 0f), Vector3.one * 0.12f, Quaternion.identity, gold);
            }

            // A lantern each side, with a shining light in front
            foreach (float sign in new[] { -1f, 1f })
            {
                // Each lantern hangs at x ±1.22, just outside its post and near the page's top;
                // the chain, roof, glass and base stack on that point.
                Vector3 lantern = new Vector3((postX + 0.17f) * sign, roofY - 0.02f, 0.1f);
                TableModelKit.Part(root, "LanternChain", PrimitiveType.Cube, lantern + new Vector3(0f, 0.13f, 0f), new Vector3(0.012f, 0.12f, 0.012f), Vector3.zero, iron);
                TableModelKit.Part(root, "LanternRoof", PrimitiveType.Cube, lantern + new Vector3(0f, 0.065f, 0f), new Vector3(0.15f, 0.025f, 0.15f), Vector3.zero, iron);
                TableModelKit.Part(root, "LanternGlass", PrimitiveType.Cube, lantern, new Vector3(0.09f, 0.11f, 0.09f), Vector3.zero, flame);
                TableModelKit.Part(root, "LanternBase", PrimitiveType.Cube, lantern - new Vector3(0f, 0.065f, 0f), new Vector3(0.12f, 0.02f, 0.12f), Vector3.zero, iron);
            }
            // One light serves both lanterns, centred and 0.85 in front of the page, and
            // CandleFlicker drives it.
            Light lantern2 = TableModelKit.AddLight(root, "LanternLight", new Vector3(0f, 1.8f, 0.85f), new Color(1f, 0.78f, 0.5f), 4.5f, 1.5f);
            lantern2.gameObject.AddComponent<CandleFlicker>();

            // Walk into, not it: a board to read from across the room
            TableModelKit.AddBox(root, "ColliderBoard", new Vector3(0f, FaceY, 0f), new Vector3(width + 0.1f, height + 0.1f, 0.14f));
            foreach (float sign in new[] { -1f, 1f })
            {
                // The boxes follow the board, posts and feet, with the post box 0.16 wide against
                // the visible 0.14.
                TableModelKit.AddBox(root, "ColliderPost", new Vector3(postX * sign, (roofY + 0.3f) / 2, 0f), new Vector3(0.16f, roofY + 0.3f, 0.16f));
                TableModelKit.AddBox(root, "ColliderFoot", new Vector3(postX * sign, FaceZ, 0f), new Vector3(0.3f, 0.1f, 0.6f));
            }

            // Added after the parts that the board looks up by name in Awake.
            prefab.AddComponent<HighRollerBoard>();
        }

        internal static Texture2D NewTexture()
        {
            // Mipmapped, with trilinear filtering, so the page holds up when seen from across the
            // room; clamped so its edges do not wrap.
            Texture2D texture = new Texture2D(760, 520, TextureFormat.RGBA32, true);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Trilinear;
            return texture;
        }

        /// <summary>
        /// The painter counts rows downward, a texture counts upward
        /// </summary>
        internal static void Fill(Texture2D texture, byte[] rgba)
        {
            // Must match NewTexture's size; rgba must hold at least 760 × 520 × 4 bytes.
            int w = 760, h = 520;
            Color32[] pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                // Texture row y takes painter row h-1-y: row 0, the bottom of the texture, starts
                // at byte 519 × 760 × 4 = 1,577,760, the painter's last row.
                int from = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++, from += 4)
                {
                    // The fourth byte of each pixel is skipped and alpha is set to 255, so the
                    // page is always opaque.
                    pixels[y * w + x] = new Color32(rgba[from], rgba[from + 1], rgba[from + 2], 255);
                }
            }
            texture.SetPixels32(pixels);
            // Apply uploads the pixels and, since the texture has mipmaps, rebuilds them too.
            texture.Apply();
        }
    }
}
