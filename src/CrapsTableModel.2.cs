/*
 * Builds the craps table in code under one named child of a prefab. It makes the materials, then
 * lays an oval felt at TopY. A tub, trims and rail follow, all made from outward offsets of one
 * rounded-rectangle ring, then the legs, shields, lanterns, the bet and visuals components and a
 * box collider. ToTexture turns painted top-row-first RGBA bytes into textures, here for the felt
 * and from CrapsVisuals for the dice. TopY is the felt height that those components also use for
 * chips, dice and the puck.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// The craps table 3D model: one oval hand-made mesh, with the felt's rim lifted into
    /// a raised leather tub around the playfield, the way craps is played. Generated in code.
    /// </summary>
    public static partial class CrapsTableModel
    {
        /// <summary>Fixed child name of the table's visual root.</summary>
        public const string RootName = "CrapsVisual";

        /// <summary>Height of the felt, in metres.</summary>
        internal const float TopY = 0.8f;

        /// <summary>
        /// Every part is parented to the root that Root returns after Strip, so the whole table
        /// sits under the RootName child.
        /// </summary>
        public static void Build(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Transform root = TableModelKit.Root(prefab, RootName);

            Texture2D wood = TableModelKit.WoodTexture();
            Material woodMat = TableModelKit.Make(new Color(0.62f, 0.45f, 0.30f), wood, 0.15f);
            Material woodDarkMat = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), wood, 0.12f);
            Material trimMat = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, smoothness: 0.55f, metallic: 0.5f);
            Material shieldRed = TableModelKit.Make(new Color(0.62f, 0.12f, 0.10f), wood, 0.2f);
            Material shieldOff = TableModelKit.Make(new Color(0.88f, 0.82f, 0.66f), wood, 0.2f);
            Material leather = TableModelKit.Make(new Color(0.34f, 0.13f, 0.10f), TableModelKit.LeatherTexture(), 0.35f);
            Material ironMat = TableModelKit.Make(new Color(0.42f, 0.28f, 0.12f), null, smoothness: 0.5f, metallic: 0.6f);
            Material flameMat = TableModelKit.Glowing(new Color(1f, 0.85f, 0.45f), new Color(2.2f, 1.4f, 0.5f));
            Material feltMat = TableModelKit.Make(Color.white, FeltTexture(), 0.05f);

            // The felt ring, shields, lanterns and collider are derived from these half extents;
            // the legs, stretchers and keel use fixed numbers and would need moving by hand.
            const float halfW = 1.5f;
            const float halfD = 0.6f;

            // Felt: oval, top at TopY, full flat UVs.
            List<Vector2> outer = RoundedRect(halfW, halfD, 0.25f);
            // The UV bounds equal the felt's own half extents, while the underside's bounds are
            // widened by a metre each way.
            TableModelKit.MeshPart(root, "Felt", TableModelKit.Cap(outer, TopY, up: true, uvMin: new Vector2(-halfW, -halfD), uvMax: new Vector2(halfW, halfD)), feltMat);

            // The tub: a wooden band around the felt, 17cm out, with a gold brim.
            List<Vector2> inner = TableModelKit.Offset(outer, 0.17f);
            // The band runs from 0.56 to 0.88 m on a ring 17 cm out, so it stands 8 cm above the
            // 0.8 m felt.
            TableModelKit.MeshPart(root, "Tub", TableModelKit.Band(inner, 0.56f, 0.88f, tiles: 1.5f), woodDarkMat);
            TableModelKit.MeshPart(root, "Underside", TableModelKit.Cap(inner, 0.56f, up: false, uvMin: new Vector2(-halfW - 1f, -halfD - 1f), uvMax: new Vector2(halfW + 1f, halfD + 1f)), woodDarkMat);
            // The gold strips stand proud of the tub.
            List<Vector2> brimRim = TableModelKit.Offset(outer, 0.172f);
            // brimRim lies 2 mm beyond the band's ring, and the trims at 0.87 and 0.565 m sit just
            // inside the band's 0.88 and 0.56 m edges.
            TableModelKit.MeshPart(root, "TubTrimTop", TableModelKit.Tube(brimRim, 0.87f, 0.010f, 6, tiles: 1f), trimMat);
            TableModelKit.MeshPart(root, "TubTrimBottom", TableModelKit.Tube(brimRim, 0.565f, 0.010f, 6, tiles: 1f), trimMat);

            // The leather rail round the tub, with a gold inlay on top.
            TableModelKit.MeshPart(root, "RailLower", TableModelKit.Tube(TableModelKit.Offset(outer, 0.085f), 0.87f, 0.095f, 12, tiles: 2.2f), leather);
            // The rail follows a ring 8.5 cm out, midway across the tub; 0.99 plus 0.075 gives the
            // 1.065 m that the inlay just under it and the lanterns build on.
            TableModelKit.MeshPart(root, "RailUpper", TableModelKit.Tube(TableModelKit.Offset(outer, 0.085f), 0.99f, 0.075f, 12, tiles: 2.2f), leather);
            TableModelKit.MeshPart(root, "RailInlay", TableModelKit.Tube(TableModelKit.Offset(outer, 0.085f), 1.061f, 0.008f, 6, tiles: 1f), trimMat);

            // Four banded legs, a stretcher at each end and a keel between them.
            foreach (float x in new[] { -1.2f, 1.2f })
            {
                // Legs span 0.05 to 0.55 m, just under the tub's 0.56 m bottom, and the keel's
                // 2.34 m length reaches the legs at x ±1.2.
                foreach (float z in new[] { -0.42f, 0.42f })
                {
                    TableModelKit.Part(root, "LegFoot", PrimitiveType.Cube, new Vector3(x, 0.03f, z), new Vector3(0.24f, 0.06f, 0.24f), Vector3.zero, woodMat);
                    TableModelKit.Part(root, "Leg", PrimitiveType.Cube, new Vector3(x, 0.30f, z), new Vector3(0.14f, 0.50f, 0.14f), Vector3.zero, woodDarkMat);
                    TableModelKit.Part(root, "LegBand", PrimitiveType.Cube, new Vector3(x, 0.46f, z), new Vector3(0.17f, 0.03f, 0.17f), Vector3.zero, trimMat);
                }
                TableModelKit.Part(root, "Stretcher", PrimitiveType.Cube, new Vector3(x, 0.18f, 0f), new Vector3(0.08f, 0.08f, 0.76f), Vector3.zero, woodMat);
            }
            TableModelKit.Part(root, "Keel", PrimitiveType.Cube, new Vector3(0f, 0.18f, 0f), new Vector3(2.34f, 0.07f, 0.08f), Vector3.zero, woodMat);

            // Shields on the long sides: red and cream alternating, facing out, each with a gold boss.
            int shieldIx = 0;
            // shieldIx keeps counting across both sides, so the -z side reads red, cream, red and
            // the +z side cream, red, cream.
            foreach (float side in new[] { -1f, 1f })
            {
                foreach (float across in new[] { -0.9f, 0f, 0.9f })
                {
                    Vector3 out_ = new Vector3(0f, 0f, side);
                    Vector3 centre = new Vector3(across, 0.7f, side * (halfD + 0.17f));
                    // FromToRotation turns the cylinder's up axis outward, so the 6 mm disc lies
                    // flat on the tub face at z ±0.77 m, which is halfD plus 17 cm.
                    Quaternion lean = Quaternion.FromToRotation(Vector3.up, out_);
                    TableModelKit.Part(root, "Shield", PrimitiveType.Cylinder, centre + out_ * 0.004f, new Vector3(0.15f, 0.006f, 0.15f), lean, shieldIx++ % 2 == 0 ? shieldRed : shieldOff);
                    TableModelKit.Part(root, "ShieldBoss", PrimitiveType.Sphere, centre + out_ * 0.011f, Vector3.one * 0.04f, Quaternion.identity, trimMat);
                }
            }

            // Lanterns at the two long ends, each with the same flicker as the candles.
            foreach (float side in new[] { -1f, 1f })
            {
                // Both lanterns stand on the +z rail at x ±1.4, and baseY 1.065 matches the rail
                // top above.
                float x = side * (halfW - 0.1f);
                float z = halfD + 0.085f;
                float baseY = 1.065f;
                TableModelKit.Part(root, "LanternPost", PrimitiveType.Cube, new Vector3(x, baseY + 0.17f, z), new Vector3(0.025f, 0.34f, 0.025f), Vector3.zero, woodDarkMat);
                TableModelKit.Part(root, "LanternFoot", PrimitiveType.Cube, new Vector3(x, baseY + 0.01f, z), new Vector3(0.10f, 0.02f, 0.10f), Vector3.zero, ironMat);
                TableModelKit.Part(root, "LanternBase", PrimitiveType.Cube, new Vector3(x, baseY + 0.345f, z), new Vector3(0.12f, 0.02f, 0.12f), Vector3.zero, ironMat);
                TableModelKit.Part(root, "LanternGlass", PrimitiveType.Cube, new Vector3(x, baseY + 0.41f, z), new Vector3(0.09f, 0.11f, 0.09f), Vector3.zero, flameMat);
                TableModelKit.Part(root, "LanternRoof", PrimitiveType.Cube, new Vector3(x, baseY + 0.4775f, z), new Vector3(0.14f, 0.025f, 0.14f), Vector3.zero, ironMat);
                TableModelKit.AddLight(root, "LanternLight", new Vector3(x, baseY + 0.41f, z), new Color(1f, 0.72f, 0.38f), range: 5.5f, intensity: 1.6f)
                    .gameObject.AddComponent<CandleFlicker>();
            }

            root.gameObject.AddComponent<CrapsBets>();
            root.gameObject.AddComponent<CrapsVisuals>();
            // Centred at 0.53 m with a height of 1.06 m, the box runs up from the floor and
            // reaches 18 cm past the felt on each side.
            TableModelKit.AddBox(root, "Collider", new Vector3(0f, 0.53f, 0f), new Vector3(2f * halfW + 0.36f, 1.06f, 2f * halfD + 0.36f));
        }

        /// <summary>A rectangle with its corners rounded to radius r — the classic craps shape.</summary>
        private static List<Vector2> RoundedRect(float halfW, float halfD, float r, int cornerSteps = 10)
        {
            var ring = new List<Vector2>();
            Vector2[] centres =
            {
                new Vector2(halfW - r, halfD - r), new Vector2(-halfW + r, halfD - r),
                new Vector2(-halfW + r, -halfD + r), new Vector2(halfW - r, -halfD + r),
            };
            for (int c = 0; c < 4; c++)
            {
                for (int s = 0; s <= cornerSteps; s++)
                {
                    // Each corner sweeps its own quarter turn in cornerSteps + 1 points. With 1.5,
                    // 0.6 and 0.25, corner 0 runs from (1.5, 0.35) to (1.25, 0.6), and corner 1
                    // starts at (-1.25, 0.6).
                    float angle = (c * 90f + 90f * s / cornerSteps) * Mathf.Deg2Rad;
                    ring.Add(centres[c] + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * r);
                }
            }
            return ring;
        }

        /// <summary>The painted craps layout cloth.</summary>
        private static Texture2D FeltTexture()
        {
            return ToTexture(CrapsPainter.PaintFelt(), 1200, 480);
        }

        /// <summary>
        /// rgba must hold w*h*4 bytes, top row first; its alpha is ignored and set to 255.
        /// </summary>
        internal static Texture2D ToTexture(byte[] rgba, int w, int h)
        {
            var colors = new Color32[w * h];
            for (int row = 0; row < h; row++)
            {
                // Unity's pixel array starts at the bottom row, so destination row r reads source
                // row h-1-r; for h 480, row 0 reads from byte 479*w*4.
                int s = (h - 1 - row) * w * 4, i = 0;
                while (i < w)
                {
                    colors[row * w + i] = new Color32(rgba[s], rgba[s + 1], rgba[s + 2], 255);
                    i++; s += 4;
                }
            }
            var texture = new Texture2D(w, h, TextureFormat.RGBA32, true);
            texture.SetPixels32(colors);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Trilinear;
            texture.anisoLevel = 8;
            texture.Apply(updateMipmaps: true);
            return texture;
        }
    }
}
