/*
 * Builds the blackjack table's visible model under a named child of the prefab and attaches the
 * game components to it. Build strips the prefab, gets the root and makes the materials. The felt,
 * apron, inlay rings and rail are all laid out from one D-shaped outline or offsets of it, so
 * changing H, K or D reshapes them together. Legs, shields, trays, lanterns and the shoe are
 * primitives at fixed local positions, and two box colliders are added last. Heights are local,
 * measured from the floor at y = 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// The blackjack table mesh (a tavern gaming table: felt top, leather rail, turned legs,
    /// shield frieze, lanterns, coin trays and the card shoe) plus the components that run the game.
    /// The felt centre is the table pivot; scene y = 0 is the floor under the pivot.
    /// </summary>
    public static class BlackjackTableModel
    {
        /// <summary>Name of the visual root under the table prefab.</summary>
        public const string RootName = "BlackjackVisual";
        /// <summary>
        /// The trays, coin stacks, lantern feet and shoe below are placed from the literal 0.800,
        /// not from this constant, so moving the top means moving them as well.
        /// </summary>
        internal const float TopY = 0.8f;        // the felt top: cards/chips sit here, table pivot y=0

        public static void Build(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Transform root = TableModelKit.Root(prefab, RootName);
            Texture2D wood = TableModelKit.WoodTexture();
            var oak = TableModelKit.Make(new Color(0.62f, 0.45f, 0.30f), wood, 0.15f);
            var oakDark = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), wood, 0.12f);
            var gold = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, metallic: 0.5f);
            var steel = TableModelKit.Make(new Color(0.78f, 0.78f, 0.82f), null, 0.5f, metallic: 0.6f);
            var shieldRed = TableModelKit.Make(new Color(0.62f, 0.12f, 0.10f), wood, 0.2f);
            var shieldBlue = TableModelKit.Make(new Color(0.14f, 0.28f, 0.50f), wood, 0.2f);
            var red = TableModelKit.Make(new Color(0.34f, 0.13f, 0.10f), TableModelKit.LeatherTexture(), 0.35f);
            var feltTex = TableModelKit.Png(TableArt.BlackjackFelt());
            var felt = TableModelKit.Make(Color.white, feltTex, 0.05f);                 // painted baize as the albedo
            var iron = TableModelKit.Make(new Color(0.42f, 0.28f, 0.12f), null, 0.5f, metallic: 0.6f);
            var lampGlow = TableModelKit.Glowing(new Color(1f, 0.85f, 0.45f), new Color(2.2f, 1.4f, 0.5f));

            // ---- the table top outline ----
            const float H = 1.2f, K = 0.45f, D = 0.14f;     // outer semi-axes, overhang depth
            List<Vector2> outer = TableModelKit.DOutline(H, K, D, 72, 10);

            var felts = TableModelKit.Cap(outer, TopY, up: true,
                new Vector2(-H, -H), new Vector2(H, K));
            TableModelKit.MeshPart(root, "Felt", felts, felt);

            // Apron
            List<Vector2> apronE = TableModelKit.Offset(outer, 0.1f);
            // The apron band spans y 0.66 to 0.78 along the outline pushed out by 0.1.
            var apron = TableModelKit.Band(apronE, 0.66f, 0.78f, 1.5f);
            TableModelKit.MeshPart(root, "Apron", apron, oakDark);
            // Closes the bottom of the apron at its lower edge, 0.66, facing down. Its bounds are
            // one unit wider on every side than the felt's.
            var under = TableModelKit.Cap(apronE, 0.66f, up: false,
                new Vector2(-(H + 1f), -(H + 1f)), new Vector2(H + 1f, K + 1f));
            TableModelKit.MeshPart(root, "Underside", under, oakDark);

            // Apron inlay: brass ring above and below the wood
            List<Vector2> inlay = TableModelKit.Offset(outer, 0.102f);
            // At 0.102 the ring lies 2 mm outside the apron at 0.1, so the brass stands proud of
            // the wood. Its heights, 0.775 and 0.665, are 5 mm inside the band's top (0.78) and
            // bottom (0.66).
            var inlayA = TableModelKit.Tube(inlay, 0.775f, 0.010f, 6, 1f);
            var inlayB = TableModelKit.Tube(inlay, 0.665f, 0.010f, 6, 1f);
            TableModelKit.MeshPart(root, "ApronTrimTop", inlayA, gold);
            TableModelKit.MeshPart(root, "ApronTrimBottom", inlayB, gold);

            // Rail: leather-wrapped torus with a gold inlay band on top
            List<Vector2> proj = TableModelKit.Offset(outer, 0.07f);
            const float railR = 0.070f, railY = 0.83f, railUOuter = 2.2f;
            var railOuter = TableModelKit.Tube(proj, railY, railR, 12, railUOuter);
            // Centred 4 mm below the rail's top (0.83 + 0.07 - 0.004 = 0.896), so the gold band
            // rests on the leather.
            var tri = TableModelKit.Tube(proj, railY + railR - 0.004f, 0.008f, 6, 1f);
            TableModelKit.MeshPart(root, "Rail", railOuter, red);
            TableModelKit.MeshPart(root, "RailInlay", tri, gold);

            // ---- four turned legs: foot, shaft, gold band and cap ----
            float[,] legC = { { -0.8f, -0.45f }, { 0.8f, -0.45f }, { -1.02f, 0.26f }, { 1.02f, 0.26f } };
            for (int i = 0; i < 4; i++)
            {
                // Four stacked cubes per leg: the foot spans 0 to 0.06, the shaft 0.06 to 0.62
                // with a band at 0.52, and the cap 0.615 to 0.665, which reaches the underside at
                // 0.66.
                float x = legC[i, 0], z = legC[i, 1];
                TableModelKit.Part(root, "LegFoot", PrimitiveType.Cube, new Vector3(x, 0.03f, z),
                    new Vector3(0.24f, 0.06f, 0.24f), Vector3.zero, oak);
                TableModelKit.Part(root, "Leg", PrimitiveType.Cube, new Vector3(x, 0.34f, z),
                    new Vector3(0.14f, 0.56f, 0.14f), Vector3.zero, oakDark);
                TableModelKit.Part(root, "LegBand", PrimitiveType.Cube, new Vector3(x, 0.52f, z),
                    new Vector3(0.17f, 0.03f, 0.17f), Vector3.zero, gold);
                TableModelKit.Part(root, "LegCap", PrimitiveType.Cube, new Vector3(x, 0.64f, z),
                    new Vector3(0.2f, 0.05f, 0.2f), Vector3.zero, oak);
            }

            // ---- shield frieze: five shields on the apron, alternating red and blue ----
            float[] shieldAng = { 100, 140, 180, 220, 260 };
            for (int k = 0; k < shieldAng.Length; k++)
            {
                // The angle is measured from +z towards +x, so 180° gives radial (0, 0, -1) and
                // the shields spread over the -z side, where the players' collider is.
                float th = shieldAng[k] * Mathf.Deg2Rad;
                Vector3 radial = new Vector3(Mathf.Sin(th), 0f, Mathf.Cos(th));
                var q = Quaternion.FromToRotation(Vector3.up, radial);  // round face out
                // H + 0.1 adds the apron offset, and the extra 3 mm keeps the thin disc in front
                // of the wood. The boss sits 5 mm further out. Even k gives red, so there are
                // three red shields and two blue.
                TableModelKit.Part(root, "Shield", PrimitiveType.Cylinder,
                    radial * (H + 0.1f + 0.003f) + Vector3.up * 0.72f,
                    new Vector3(0.10f, 0.006f, 0.10f), q, (k & 1) == 0 ? shieldRed : shieldBlue);
                TableModelKit.Part(root, "ShieldBoss", PrimitiveType.Sphere,
                    radial * (H + 0.1f + 0.008f) + Vector3.up * 0.72f,
                    Vector3.one * 0.03f, Quaternion.identity, gold);
            }

            // ---- coin trays with gold and silver stacks, and a lantern post at each side (x = ±1.02, z = 0.3) ----
            foreach (float sx in new[] { -1f, 1f })
            {
                // A 0.012 slab centred at 0.806 rests on the felt at 0.8, and its top at 0.812 is
                // where the stacks start.
                TableModelKit.Part(root, "Tray", PrimitiveType.Cube, new Vector3(sx * 0.8f, 0.800f + 0.006f, 0.28f),
                    new Vector3(0.34f, 0.012f, 0.14f), Vector3.zero, oakDark);
                float[] heights = { 0.036f, 0.054f, 0.030f };
                for (int i = 0; i < heights.Length; i++)
                {
                    float h = heights[i];
                    // Unity's cylinder primitive is two units tall, so a y scale of h/2 gives
                    // height h. Centring at 0.812 + h/2 rests each stack on the tray, and i - 1
                    // spreads the stacks to -0.075, 0 and +0.075.
                    TableModelKit.Part(root, "CoinStack", PrimitiveType.Cylinder,
                        new Vector3(sx * 0.8f + (i - 1) * 0.075f, 0.800f + 0.012f + h / 2f, 0.28f),
                        new Vector3(0.064f, h / 2f, 0.064f), Vector3.zero, gold);
                }
                TableModelKit.Part(root, "CoinStackSilver", PrimitiveType.Cylinder,
                    new Vector3(sx * 0.8f + 0.15f * sx, 0.800f + 0.012f + 0.020f, 0.28f),
                    new Vector3(0.064f, 0.02f, 0.064f), Vector3.zero, steel);

                float bx = sx * 1.02f, bz = 0.3f;
                // The lantern parts stack without gaps: post 0.8 to 1.2, base 1.195 to 1.215,
                // glass 1.215 to 1.325, roof 1.325 to 1.35.
                TableModelKit.Part(root, "LanternPost", PrimitiveType.Cube, new Vector3(bx, 1.000f, bz),
                    new Vector3(0.025f, 0.400f, 0.025f), Vector3.zero, oakDark);
                TableModelKit.Part(root, "LanternFoot", PrimitiveType.Cube,
                    new Vector3(bx, 0.800f + 0.010f, bz), new Vector3(0.10f, 0.02f, 0.10f), Vector3.zero, iron);
                TableModelKit.Part(root, "LanternBase", PrimitiveType.Cube,
                    new Vector3(bx, 1.205f, bz), new Vector3(0.12f, 0.02f, 0.12f), Vector3.zero, iron);
                TableModelKit.Part(root, "LanternGlass", PrimitiveType.Cube,
                    new Vector3(bx, 1.270f, bz), new Vector3(0.075f * 1.2f, 0.11f, 0.075f * 1.2f), Vector3.zero, lampGlow);
                TableModelKit.Part(root, "LanternRoof", PrimitiveType.Cube,
                    new Vector3(bx, 1.270f + 0.055f + 0.0125f, bz), new Vector3(0.14f, 0.025f, 0.14f), Vector3.zero, iron);
                TableModelKit.AddLight(root, "LanternLight", new Vector3(bx, 1.270f, bz), new Color(1f, 0.72f, 0.38f), 5f, 1.5f)
                    .gameObject.AddComponent<CandleFlicker>();
            }

            // ---- the shoe, with the face-down pile of the next cards on top ----
            TableModelKit.Part(root, "Deck", PrimitiveType.Cube, new Vector3(DeckPosition.x, 0.816f, DeckPosition.z),
                new Vector3(0.100f, 0.030f, 0.145f), Vector3.zero, shieldRed);   // the shoe
            // The pile is placed just above the shoe's top at 0.831 (0.816 + 0.015) and scaled to
            // the shoe's footprint. Only DeckPosition's x and z are used here.
            var shoePile = CardDeck.Create(root, "DeckTop");
            CardDeck.Show(shoePile, -1);
            shoePile.transform.localPosition = new Vector3(DeckPosition.x, 0.833f, DeckPosition.z);
            shoePile.transform.localScale = new Vector3(0.100f, 1f, 0.145f);

            // ---- behaviour + colliders ----
            root.gameObject.AddComponent<BlackjackCards>();
            root.gameObject.AddComponent<BlackjackBets>();
            root.gameObject.AddComponent<RavenDealer>();
            // Colliders: one over the dealer's half, one over the players' half.

            TableModelKit.AddBox(root, "ColliderDealer", new Vector3(0f, 0.45f, 0.175f), new Vector3(2.68f, 0.9f, 0.75f));
            TableModelKit.AddBox(root, "ColliderPlayers", new Vector3(0f, 0.45f, -0.7f), new Vector3(2f, 0.9f, 1f));
        }

        internal static readonly Vector3 DeckPosition = new Vector3(0.57f, 0.845f, 0.32f);
    }
}
