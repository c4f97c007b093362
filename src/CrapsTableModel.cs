/*
 * Builds the craps table's whole look under one root on a given prefab, from materials and meshes
 * made by TableModelKit. A rounded outline from RoundedRect is the base for the felt cap. Copies
 * of it pushed outward give the tub wall, its underside, the brass trims and the leather rail, so
 * all of these follow the same curve. Boxes, cylinders and spheres placed by hand form the legs,
 * shields and lanterns. Build then adds the chip-pile and dice components to the root and closes
 * with one collider box. TopY and ToTexture are also used by CrapsBets and CrapsVisuals, so the
 * chips and dice share the felt height and the same texture conversion.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorvaDor
{
    /// The craps table as a piece: a felt on a timber tub, a leather rail
    /// round the rim, shields along the long sides and a lantern at each end.
    /// The dice and the puck are built by CrapsVisuals.
    public static partial class CrapsTableModel
    {
        public const string RootName = "CrapsVisual";

        /// <summary>
        /// Felt height in root-local space. CrapsBets reports it as its felt height, and
        /// CrapsVisuals rests each die's centre at TopY plus half a die, so changing it moves the
        /// chips and dice with the felt.
        /// </summary>
        internal const float TopY = 0.8f;

        public static void Build(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            var root = TableModelKit.Root(prefab, RootName);

            var tex = TableModelKit.WoodTexture();
            var timber = TableModelKit.Make(new Color(0.62f, 0.45f, 0.3f), tex, 0.15f);
            var timberDark = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), tex, 0.12f);
            var brass = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);
            var shieldRed = TableModelKit.Make(new Color(0.62f, 0.12f, 0.1f), tex, 0.2f);
            var shieldBone = TableModelKit.Make(new Color(0.88f, 0.82f, 0.66f), tex, 0.2f);
            var leather = TableModelKit.Make(new Color(0.34f, 0.13f, 0.1f), TableModelKit.LeatherTexture(), 0.35f);
            var iron = TableModelKit.Make(new Color(0.42f, 0.28f, 0.12f), null, 0.5f, 0.6f);
            var flame = TableModelKit.Glowing(new Color(1f, 0.85f, 0.45f), new Color(2.2f, 1.4f, 0.5f));
            var felt = TableModelKit.Make(Color.white, FeltTexture(), 0.05f);

            // Half the felt's size on X and Z, so the felt is 3.0 by 1.2. The same values also
            // place the shields, the lanterns and the collider.
            float halfLen = 1.5f, halfWd = 0.6f;
            const float rimW = 0.17f;

            // The felt is one cap over the rounded outline.
            var outline = RoundedRect(halfLen, halfWd, 0.25f);
            // The two corners passed to Cap are exactly the outline's extent, from (-1.5, -0.6) to
            // (1.5, 0.6).
            TableModelKit.MeshPart(root, "Felt",
                TableModelKit.Cap(outline, TopY, true, new Vector2(-halfLen, -halfWd), new Vector2(halfLen, halfWd)), felt);

            // The timber tub round the felt, closed underneath, with brass trim
            // at its top and bottom.
            var rim = TableModelKit.Offset(outline, rimW);
            // The rim outline is the felt outline pushed out by rimW (0.17). The band runs from
            // 0.56 up to 0.88, so its top stands 0.08 above the felt at TopY 0.8.
            TableModelKit.MeshPart(root, "Tub", TableModelKit.Band(rim, 0.56f, 0.88f, 1.5f), timberDark);
            // Closes the tub at its bottom height of 0.56. The corners given here reach a metre
            // past the outline on every side, unlike the felt's cap.
            TableModelKit.MeshPart(root, "Underside", TableModelKit.Cap(rim, 0.56f, false, new Vector2(-halfLen - 1f, -halfWd - 1f), new Vector2(halfLen + 1f, halfWd + 1f)), timberDark);
            // The extra 0.002 sets the trims just outside the tub wall. The top trim at 0.87 sits
            // 0.01 under the band's top, and the bottom one at 0.565 sits 0.005 over its base.
            var seam = TableModelKit.Offset(outline, rimW + 0.002f);
            TableModelKit.MeshPart(root, "TubTrimTop", TableModelKit.Tube(seam, 0.87f, 0.01f, 6, 1f), brass);
            TableModelKit.MeshPart(root, "TubTrimBottom", TableModelKit.Tube(seam, 0.565f, 0.01f, 6, 1f), brass);

            // The leather rail riding the rim, with a brass inlay along its top.
            TableModelKit.MeshPart(root, "RailLower", TableModelKit.Tube(TableModelKit.Offset(outline, rimW / 2f), 0.87f, 0.095f, 12, 2.2f), leather);
            // Both rail tubes follow the rim's midline, 0.085 out from the felt edge. The upper
            // tube at 0.99 with radius 0.075 tops out at 1.065, which is the height the lanterns
            // stand on.
            TableModelKit.MeshPart(root, "RailUpper", TableModelKit.Tube(TableModelKit.Offset(outline, rimW / 2f), 0.99f, 0.075f, 12, 2.2f), leather);
            // With its centre at 1.061 and radius 0.008, the inlay reaches 1.069, just above the
            // upper rail's top of 1.065, so only a thin brass line shows.
            TableModelKit.MeshPart(root, "RailInlay", TableModelKit.Tube(TableModelKit.Offset(outline, rimW / 2f), 1.061f, 0.008f, 6, 1f), brass);

            // Two legs at each end, joined by a stretcher; a keel runs between the ends.
            foreach (float sx in new[] { -1.2f, 1.2f })
            {
                // This gives four legs in all, at x ±1.2 and z ±0.42. The foot spans 0 to 0.06 and
                // the leg 0.05 to 0.55, ending just under the tub base at 0.56. The brass band is
                // at 0.46.
                foreach (float sz in new[] { -0.42f, 0.42f })
                {
                    TableModelKit.Part(root, "LegFoot", PrimitiveType.Cube, new Vector3(sx, 0.03f, sz), new Vector3(0.24f, 0.06f, 0.24f), Vector3.zero, timber);
                    TableModelKit.Part(root, "Leg", PrimitiveType.Cube, new Vector3(sx, 0.30f, sz), new Vector3(0.14f, 0.50f, 0.14f), Vector3.zero, timberDark);
                    TableModelKit.Part(root, "LegBand", PrimitiveType.Cube, new Vector3(sx, 0.46f, sz), new Vector3(0.17f, 0.03f, 0.17f), Vector3.zero, brass);
                }
                // Each stretcher is 0.76 long on Z, so it reaches 0.38 out from the centre and
                // runs into the legs, whose inner faces are at 0.35.
                TableModelKit.Part(root, "Stretcher", PrimitiveType.Cube, new Vector3(sx, 0.18f, 0f), new Vector3(0.08f, 0.08f, 0.76f), Vector3.zero, timber);
            }
            // At 2.34 long, the keel reaches x ±1.17, into the stretchers that span 1.16 to 1.24.
            TableModelKit.Part(root, "Keel", PrimitiveType.Cube, new Vector3(0f, 0.18f, 0f), new Vector3(2.34f, 0.07f, 0.08f), Vector3.zero, timber);

            // Three shields along each long side, facing out, red and bone in turn.
            int shieldN = 0;
            // shieldN counts all six shields, and its low bit picks the colour. One side gets red,
            // bone, red (0, 1, 2) and the other gets bone, red, bone (3, 4, 5), so facing shields
            // always differ.
            foreach (float lean in new[] { -1f, 1f })
                foreach (float sx in new[] { -0.9f, 0f, 0.9f })
                {
                    var outward = new Vector3(0f, 0f, lean);
                    // z = ±0.77 is the outer edge of the rim outline. y 0.7 is about halfway up
                    // the tub wall, between 0.56 and 0.88.
                    var at = new Vector3(sx, 0.7f, lean * (halfWd + rimW));
                    // Turns the cylinder's axis to face outward, so the 0.006-thin disc lies flat
                    // against the wall. The disc is pushed out 0.004 and the boss 0.011, so the
                    // boss stands in front of it.
                    var rot = Quaternion.FromToRotation(Vector3.up, outward);
                    TableModelKit.Part(root, "Shield", PrimitiveType.Cylinder, at + outward * 0.004f, new Vector3(0.15f, 0.006f, 0.15f), rot, (shieldN++ & 1) == 0 ? shieldRed : shieldBone);
                    TableModelKit.Part(root, "ShieldBoss", PrimitiveType.Sphere, at + outward * 0.011f, Vector3.one * 0.04f, Quaternion.identity, brass);
                }

            // A lantern on a post at each end of one long side, lit with a
            // flickering light.
            foreach (float sx in new[] { -1f, 1f })
            {
                // headX is ±1.4. postZ2 is 0.685, the rail's midline, and it is only ever
                // positive, so both lanterns stand on one long side. topY is the rail top at
                // 1.065.
                float headX = sx * (halfLen - 0.1f), postZ2 = halfWd + 0.085f, topY = 1.065f;
                // The post is 0.34 tall with its centre at topY + 0.17, so it rises from the rail
                // top to 1.405, under the iron base at topY + 0.345.
                TableModelKit.Part(root, "LanternPost", PrimitiveType.Cube, new Vector3(headX, topY + 0.17f, postZ2), new Vector3(0.025f, 0.34f, 0.025f), Vector3.zero, timberDark);
                TableModelKit.Part(root, "LanternFoot", PrimitiveType.Cube, new Vector3(headX, topY + 0.01f, postZ2), new Vector3(0.1f, 0.02f, 0.1f), Vector3.zero, iron);
                TableModelKit.Part(root, "LanternBase", PrimitiveType.Cube, new Vector3(headX, topY + 0.345f, postZ2), new Vector3(0.12f, 0.02f, 0.12f), Vector3.zero, iron);
                TableModelKit.Part(root, "LanternGlass", PrimitiveType.Cube, new Vector3(headX, topY + 0.41f, postZ2), new Vector3(0.09f, 0.11f, 0.09f), Vector3.zero, flame);
                TableModelKit.Part(root, "LanternRoof", PrimitiveType.Cube, new Vector3(headX, topY + 0.4775f, postZ2), new Vector3(0.14f, 0.025f, 0.14f), Vector3.zero, iron);
                // The light sits at the glass's centre. CandleFlicker goes on the light's own
                // object, not on the root.
                TableModelKit.AddLight(root, "LanternLight", new Vector3(headX, topY + 0.41f, postZ2), new Color(1f, 0.72f, 0.38f), 5.5f, 1.6f).gameObject.AddComponent<CandleFlicker>();
            }

            // The chip piles, and the dice and puck animated by CrapsVisuals on
            // every client.
            root.gameObject.AddComponent<CrapsBets>();
            // Both components are added to the root built here. CrapsVisuals finds its network
            // view by searching upward from it.
            root.gameObject.AddComponent<CrapsVisuals>();

            // One box over the whole table, from the floor to the rail top.
            TableModelKit.AddBox(root, "Collider", new Vector3(0f, 0.53f, 0f), new Vector3(halfLen * 2f + 0.36f, 1.06f, halfWd * 2f + 0.36f));
        }

        /// A rectangle with rounded corners, each corner in cornerSteps
        /// segments. Counter-clockwise starting at the right side.
        static List<Vector2> RoundedRect(float halfW, float halfD, float r, int cornerSteps = 10)
        {
            // Holds the outline's points in order. Each corner adds cornerSteps + 1 points, so the
            // default gives 44 points. The straight sides are the gaps between one corner's last
            // point and the next corner's first.
            var o = new List<Vector2>();
            // The arc centres go top-right, top-left, bottom-left, bottom-right, which matches
            // each corner's quarter-turn in the loop below.
            var centers = new[] { new Vector2(halfW - r, halfD - r), new Vector2(-halfW + r, halfD - r), new Vector2(-halfW + r, -halfD + r), new Vector2(halfW - r, -halfD + r) };
            for (int c = 0; c < 4; c++) for (int s = 0; s <= cornerSteps; s++)
            {
                // Corner c sweeps from c·90° to c·90° + 90°. For corner 0 with halfW 1.5, halfD
                // 0.6 and r 0.25, the first point is (1.5, 0.35) on the right side and the last is
                // (1.25, 0.6) on the top side.
                float a = (c * 90f + 90f * s / cornerSteps) * Mathf.Deg2Rad;
                o.Add(centers[c] + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r);
            }
            return o;
        }

        /// The painted felt cloth, 1200x480.
        static Texture2D FeltTexture()
        {
            return ToTexture(CrapsPainter.PaintFelt(), 1200, 480);
        }

        /// Painted bytes come top-down; Unity's textures are bottom-up.
        /// Internal so the dice can use the same conversion.
        internal static Texture2D ToTexture(byte[] rgba, int w, int h)
        {
            // rgba must hold at least w·h·4 bytes, in rows of w pixels with four bytes each.
            var px = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                // Output row y reads source row h−1−y, so the bottom row of the texture comes from
                // the last painted row.
                int src = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++)
                {
                    // The fourth byte of each pixel is skipped, and alpha is always 255.
                    px[y * w + x] = new Color32(rgba[src], rgba[src + 1], rgba[src + 2], 255);
                    src += 4;
                }
            }
            // The last argument asks for mipmaps, which the trilinear filter below samples.
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, true);
            tex.SetPixels32(px);
            // Clamping keeps edge pixels from blending with the opposite edge.
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Trilinear;
            // The felt is seen at steep angles across the table.
            tex.anisoLevel = 8;
            // Uploads the pixels and rebuilds the mip levels from the new pixels.
            tex.Apply(true);
            return tex;
        }
    }
}
