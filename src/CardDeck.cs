using System.Collections.Generic;
using UnityEngine;
using Jotunn.Utils;

namespace NorvaDor
{
    /// <summary>
    /// The cards the tables deal. Each is a thin two-sided mesh cut from one painted atlas, with its face on top
    /// and the card back underneath.
    /// </summary>
    internal static class CardDeck
    {
        private const float HalfThickness = 0.001f;
        private static readonly Dictionary<int, Mesh> meshes = new Dictionary<int, Mesh>();
        private static readonly Dictionary<int, Mesh> screenMeshes = new Dictionary<int, Mesh>();
        private static Material material;
        private static Material screenMaterial;

        private static Material Material
        {
            get
            {
                if (material != null)
                {
                    return material;
                }

                // The atlas comes back as 1024×1260 RGBA bytes, four per texel; the loop reads
                // rgba[p], rgba[p+1], rgba[p+2] straight into r, g, b and forces alpha to 255, so
                // the card faces are always opaque.
                byte[] rgba = CardPainter.PaintAtlas();
                // The atlas's rows run top-down and Unity's run bottom-up, so the rows are flipped while copying.
                int width = CardPainter.Width;
                int height = CardPainter.Height;
                Color32[] pixels = new Color32[width * height];
                for (int y = 0; y < height; y++)
                {
                    // Row y of the texture takes atlas row height-1-y, so texture row 0 is atlas
                    // row 1259; p advances by 4 per texel along that row.
                    int p = (height - 1 - y) * width * 4;
                    for (int x = 0; x < width; x++)
                    {
                        pixels[y * width + x] = new Color32(rgba[p], rgba[p + 1], rgba[p + 2], 255);
                        p += 4;
                    }
                }

                // Mipmaps are on so cards seen from across the room stay steady;
                // Apply(updateMipmaps: true) below builds them from these pixels.
                Texture2D sheet = new Texture2D(width, height, TextureFormat.RGBA32, true);
                sheet.SetPixels32(pixels);
                sheet.wrapMode = TextureWrapMode.Clamp;
                sheet.filterMode = FilterMode.Trilinear;
                sheet.anisoLevel = 8;
                sheet.Apply(updateMipmaps: true);
                material = TableModelKit.Make(Color.white, sheet, 0.2f, 0f);
                return material;
            }
        }

        /// <summary>
        /// Any value outside 0..51 maps to index 52, the card back, so a hidden card and a bad
        /// value both show the back and share one cached mesh.
        /// </summary>
        private static Mesh MeshFor(int card)
        {
            if (card < 0 || card >= CardPainter.Back)
            {
                card = CardPainter.Back;
            }

            Mesh mesh;
            // The cached mesh is rebuilt if Unity has already destroyed it, which the null check
            // catches through Unity's overloaded equality.
            if (meshes.TryGetValue(card, out mesh) && mesh != null)
            {
                return mesh;
            }

            Rect uv = Cell(card);
            Rect backUv = Cell(CardPainter.Back);
            // Face and back sit 0.002 apart, so neither fights the other in the depth buffer and
            // the back is seen from below.
            float y = HalfThickness;
            mesh = new Mesh { name = "Card" + card };
            mesh.vertices = new[]
            {
                new Vector3(-0.5f, y, -0.5f), new Vector3(-0.5f, y, 0.5f),
                new Vector3(0.5f, y, 0.5f), new Vector3(0.5f, y, -0.5f),
                new Vector3(-0.5f, -y, -0.5f), new Vector3(0.5f, -y, -0.5f),
                new Vector3(0.5f, -y, 0.5f), new Vector3(-0.5f, -y, 0.5f)
            };
            mesh.normals = new[]
            {
                Vector3.up, Vector3.up, Vector3.up, Vector3.up,
                Vector3.down, Vector3.down, Vector3.down, Vector3.down
            };
            // The back quad's winding is reversed against the face's, so each side faces outward
            // and only one shows from any angle.
            mesh.uv = new[]
            {
                new Vector2(uv.xMin, uv.yMin), new Vector2(uv.xMin, uv.yMax),
                new Vector2(uv.xMax, uv.yMax), new Vector2(uv.xMax, uv.yMin),
                new Vector2(backUv.xMin, backUv.yMin), new Vector2(backUv.xMax, backUv.yMin),
                new Vector2(backUv.xMax, backUv.yMax), new Vector2(backUv.xMin, backUv.yMax)
            };
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7 };
            mesh.RecalculateBounds();
            meshes[card] = mesh;
            return mesh;
        }

        /// <summary>A card's cell in the atlas, inset by a texel and a half so trilinear filtering never leaks in from a neighbour.</summary>
        private static Rect Cell(int card)
        {
            // Eight cells per row of 128×180 texels: card 10 is column 2, row 1, so x runs from
            // 257.5 to 382.5 texels out of 1024.
            int col = card % CardPainter.Cols;
            int row = card / CardPainter.Cols;
            float x0 = (col * CardPainter.CellW + 1.5f) / CardPainter.Width;
            float x1 = ((col + 1) * CardPainter.CellW - 1.5f) / CardPainter.Width;
            // V is flipped because atlas rows count top-down; row 0 ends at the top, where y1 = 1
            // - 1.5/1260.
            float y1 = 1f - (row * CardPainter.CellH + 1.5f) / CardPainter.Height;
            float y0 = 1f - ((row + 1) * CardPainter.CellH - 1.5f) / CardPainter.Height;
            return Rect.MinMaxRect(x0, y0, x1, y1);
        }

        /// <summary>One card piece; <see cref="Show"/> sets its face.</summary>
        public static MeshFilter Create(Transform parent, string name)
        {
            GameObject go = new GameObject(name) { layer = TableModelKit.PieceLayer };
            go.transform.SetParent(parent, false);
            MeshFilter filter = go.AddComponent<MeshFilter>();
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            // Every card piece shares one material, so the atlas texture is built once, on first
            // use.
            renderer.sharedMaterial = Material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return filter;
        }

        /// <summary>Which card a piece shows; anything that is not a card shows the back.</summary>
        public static void Show(MeshFilter filter, int card) => filter.sharedMesh = MeshFor(card);

        /// <summary>
        /// The same card as <see cref="MeshFor"/>'s, but flat and single-sided, for a screen.
        /// </summary>
        private static Mesh ScreenMeshFor(int card)
        {
            if (card < 0 || card >= CardPainter.Back)
            {
                card = CardPainter.Back;
            }

            Mesh mesh;
            if (screenMeshes.TryGetValue(card, out mesh) && mesh != null)
            {
                return mesh;
            }

            Rect uv = Cell(card);
            mesh = new Mesh { name = "ScreenCard" + card };
            mesh.vertices = new[]
            {
                new Vector3(-0.5f, 0f, -0.5f), new Vector3(-0.5f, 0f, 0.5f),
                new Vector3(0.5f, 0f, 0.5f), new Vector3(0.5f, 0f, -0.5f)
            };
            mesh.normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
            mesh.uv = new[]
            {
                new Vector2(uv.xMin, uv.yMin), new Vector2(uv.xMin, uv.yMax),
                new Vector2(uv.xMax, uv.yMax), new Vector2(uv.xMax, uv.yMin)
            };
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            mesh.RecalculateBounds();
            screenMeshes[card] = mesh;
            return mesh;
        }

        /// <summary>The unlit counterpart to <see cref="Material"/>, for the same reason the screen's text is: it would go dark with the room.</summary>
        public static Material ScreenMaterial => screenMaterial ?? (screenMaterial = TableModelKit.Unlit(Material.mainTexture));

        /// <summary>One card piece meant for a screen: unlit.</summary>
        public static MeshFilter CreateOnScreen(Transform parent, string name)
        {
            MeshFilter filter = Create(parent, name);
            // Swapping the material keeps every other setting Create gives the piece.
            filter.GetComponent<MeshRenderer>().sharedMaterial = ScreenMaterial;
            return filter;
        }

        /// <summary>Shows a card on a screen piece, using <see cref="ScreenMeshFor"/>'s mesh.</summary>
        public static void ShowOnScreen(MeshFilter filter, int card) => filter.sharedMesh = ScreenMeshFor(card);
    }
}
