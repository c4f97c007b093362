using UnityEngine;
namespace NorvaDor
{
    public static partial class RideTheBusTableModel
    {
        // The ride-the-bus table as a longship: a vesica-shaped oak hull with a felt top,
        // brass trim lines, a capped gunwale, crest shields along both sides, a keel on
        // two cross-feet with legs, a dragon prow and a curled stern, two lanterns, the
        // game components and the colliders.
        public const string RootName = "RideTheBusVisual";
        internal const float TopY = 0.8f;           // felt level
 
        public static void Build(GameObject prefab)
        {
            // The kit builds every part below under this root, so all positions are relative to
            // it.
            TableModelKit.Strip(prefab);
            Transform root = TableModelKit.Root(prefab, RootName);
 
            Texture2D oak = TableModelKit.WoodTexture();
            Material woodWarm = TableModelKit.Make(new Color(0.62f, 0.45f, 0.30f), oak, 0.15f);
            Material woodDark = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), oak, 0.12f);
            Material brass    = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.50f);
            Material burgundy = TableModelKit.Make(new Color(0.62f, 0.12f, 0.10f), oak, 0.2f);
            Material cream    = TableModelKit.Make(new Color(0.88f, 0.82f, 0.66f), oak, 0.2f);
            Material redEye   = TableModelKit.Make(new Color(0.90f, 0.15f, 0.10f), null, 0.4f);
            // White tint so the painted felt shows in its own colours. The cap below maps the
            // outline's own bounds, so the texture spans the whole top.
            Material felt     = TableModelKit.Make(Color.white, TableModelKit.Png(TableArt.RideBusFelt()), 0.05f);
            Material iron     = TableModelKit.Make(new Color(0.42f, 0.28f, 0.12f), null, 0.5f, 0.6f);
            Material glowMetal= TableModelKit.Glowing(new Color(1f, 0.85f, 0.45f), new Color(2.2f, 1.4f, 0.5f));
            const float hL = 0.95f;     // half length
            const float hw = 1.50f;     // half beam
            // With 40 points per outline. Every ring below is an offset of this one outline, so
            // the shapes stay concentric: felt at 0, gunwale 0.07, hull 0.10, brass trim 0.102.
            var outline = TableModelKit.VesicaOutline(hL, hw, 40);   // vesica piscis — harder points than an ellipse
 
            // -- FELT: top-facing cap --
            TableModelKit.MeshPart(root, "Felt", TableModelKit.Cap(outline, TopY, true, new Vector2(-hL, -hw), new Vector2(hL, hw)), felt);
 
            // -- HULL: oak wall and underside --
            var outline2 = TableModelKit.Offset(outline, 0.10f);
            // The wall runs from 0.60 up to 0.02 below the felt, so the felt cap closes its top
            // edge.
            TableModelKit.MeshPart(root, "Hull", TableModelKit.Band(outline2, 0.60f, TopY - 0.02f, 1.5f), woodDark);
            // The UV rectangle is 1 m wider on every side than the outline.
            TableModelKit.MeshPart(root, "Underside", TableModelKit.Cap(outline2, 0.60f, false, new Vector2(-hL - 1f, -hw - 1f), new Vector2(hL + 1f, hw + 1f)), woodDark);
            // Brass trim lining the hull: two thin horizontal rings.
            const float liningH = 0.01f;                        // thin inlay, away from the gunwale so no clipping
            var outline3 = TableModelKit.Offset(outline, 0.102f);  // sit just proud of the hull (0.10) so vertical faces don't interpenetrate
            // Two rings at 0.775 and 0.605, both below the gunwale, which starts at TopY + 0.03.
            TableModelKit.MeshPart(root, "HullTrimTop",    TableModelKit.Tube(outline3, 0.595f + 0.18f, liningH, 6, 1.0f), brass);
            TableModelKit.MeshPart(root, "HullTrimBottom", TableModelKit.Tube(outline3, 0.595f + 0.01f, liningH, 6, 1.0f), brass);
 
            // -- GUNWALE + INLAY --
            var outline4 = TableModelKit.Offset(outline, 0.070f);
            TableModelKit.MeshPart(root, "Gunwale", TableModelKit.Tube(outline4, TopY + 0.03f, 0.07f, 12, 2.2f), woodWarm);
            // The inlay sits on the gunwale's top, at its height plus its 0.07 thickness.
            TableModelKit.MeshPart(root, "GunwaleInlay", TableModelKit.Tube(outline4, TopY + 0.026f + 0.07f, liningH * 0.8f, 6, 1.0f), brass);
 
            // -- CREST SHIELDS, port and starboard (colours alternate by parity) --
            float arcRadius = (hL * hL + hw * hw) / (2f * hL);              // circle through the bow/stern tips
            // The arc's centre sits at x = -side * xc ≈ ∓0.709, so each side's arc is drawn from
            // the opposite side of the middle.
            float xc = arcRadius - hL;
            // These are z positions along the hull: asin(t / R) gives an angle whose R * sin lands
            // back on z = t.
            float[] shieldT = { -0.95f, -0.5f, 0f, 0.5f, 0.95f };
            for (int i = 0; i < shieldT.Length; i++)
            {
                // |t| must stay at or below R (≈1.659), or Asin returns NaN.
                float ang = Mathf.Asin(shieldT[i] / arcRadius);
                foreach (float side in new[] { -1f, +1f })
                {
                    Vector3 outward = new Vector3(side * Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                    // 0.10 out from the arc, matching the hull offset, so each shield lies on the
                    // hull wall.
                    Vector3 faceCenter = new Vector3(-side * xc, 0f, 0f) + outward * (arcRadius + 0.10f);
                    Quaternion rot = Quaternion.FromToRotation(Vector3.up, outward);    // local up -> radial outward
                    // + binds before &, so this is (i + k) & 1. Colours alternate along each side,
                    // and the two shields facing each other across the hull differ.
                    Material mChar = (i + ((side > 0f) ? 0 : 1) & 1) == 0 ? burgundy : cream;
                    TableModelKit.Part(root, "Shield", PrimitiveType.Cylinder,
                        faceCenter + outward * 0.003f + Vector3.up * (TopY - 0.11f), new Vector3(0.15f, 0.006f, 0.15f), rot, mChar);
                    TableModelKit.Part(root, "ShieldBoss", PrimitiveType.Sphere,
                        faceCenter + outward * 0.010f + Vector3.up * (TopY - 0.11f), Vector3.one * 0.04f, Quaternion.identity, brass);
                }
            }
 
            // -- KEEL + two CROSS-FEET with legs --
            TableModelKit.Part(root, "Keel", PrimitiveType.Cube, new Vector3(0f, 0.06f, 0f), new Vector3(0.14f, 0.1f, 2.5f), Vector3.zero, woodDark);
            foreach (float f in new[] { -0.75f, 0.75f })
            {
                TableModelKit.Part(root, "CrossFoot", PrimitiveType.Cube, new Vector3(0f, 0.04f, f), new Vector3(1.0f, 0.07f, 0.22f), Vector3.zero, woodWarm);
                foreach (float x in new[] { -0.45f, 0.45f })
                {
                    // Each leg runs from 0.06 to 0.58, from the foot up to the cap. Cap tops reach
                    // 0.605, touching the underside at 0.60.
                    TableModelKit.Part(root, "Leg", PrimitiveType.Cube, new Vector3(x, 0.32f, f), new Vector3(0.14f, 0.52f, 0.14f), Vector3.zero, woodDark);
                    TableModelKit.Part(root, "LegBand", PrimitiveType.Cube, new Vector3(x, 0.50f, f), new Vector3(0.17f, 0.03f, 0.17f), Vector3.zero, brass);
                    TableModelKit.Part(root, "LegCap", PrimitiveType.Cube, new Vector3(x, 0.58f, f), new Vector3(0.20f, 0.05f, 0.20f), Vector3.zero, woodWarm);
                }
            }
 
            // -- PROW: a dragon's head on a neck that rises out of the hull --
            Vector3 prow0 = new Vector3(0f, TopY, hw + 0.14f);
            Vector3 prowA = new Vector3(0f, 1.00f, hw + 0.20f);
            Vector3 prowB = new Vector3(0f, 1.20f, hw + 0.20f);
            Vector3 prowN = new Vector3(0f, 1.36f, hw + 0.14f);
            TableModelKit.Link(root, "ProwNeck1", prow0, prowA, 0.13f, woodDark);
            TableModelKit.Link(root, "ProwNeck2", prowA, prowB, 0.12f, woodDark);
            TableModelKit.Link(root, "ProwNeck3", prowB, prowN, 0.11f, woodDark);
            TableModelKit.Part(root, "ProwHead", PrimitiveType.Sphere, new Vector3(0f, 1.40f, hw + 0.26f), new Vector3(0.16f, 0.15f, 0.34f), Quaternion.Euler(-12f, 0f, 0f), brass);
            TableModelKit.Part(root, "ProwJaw", PrimitiveType.Sphere, new Vector3(0f, 1.31f, hw + 0.34f), new Vector3(0.10f, 0.07f, 0.24f), Quaternion.Euler(8f, 0f, 0f), woodDark);
            foreach (float side in new[] { -1f, +1f })
            {
                // The eyes and horns are mirrored in x by side.
                TableModelKit.Part(root, "ProwEye", PrimitiveType.Sphere, new Vector3(0.08f * side, 1.45f, hw + 0.28f), Vector3.one * 0.04f, Quaternion.identity, redEye);
                TableModelKit.Link(root, "ProwHorn", new Vector3(0.06f * side, 1.49f, hw + 0.14f), new Vector3(0.12f * side, 1.64f, hw - 0.04f), 0.035f, brass);
            }
 
            // -- STERN: the tail curls up from the hull in four curved links
            // to a brass bulb at its tip. --
            Vector3 stern0 = new Vector3(0f, TopY, -hw - 0.14f);
            Vector3 sterA  = new Vector3(0f, 1.00f, -hw - 0.22f);   // up off the hull
            Vector3 sterB  = new Vector3(0f, 1.20f, -hw - 0.18f);   // the arch of the curl
            Vector3 sterC  = new Vector3(0f, 1.34f, -hw - 0.04f);   // over the crest
            Vector3 sterTip = new Vector3(0f, 1.36f, -hw + 0.12f);  // back down, ending in the bulb
            // Link radii shrink from 0.12 to 0.07 towards the tip, so the curl tapers.
            TableModelKit.Link(root, "SternCurl1", stern0, sterA,   0.12f, woodDark);
            TableModelKit.Link(root, "SternCurl2", sterA,  sterB,   0.10f, woodDark);
            TableModelKit.Link(root, "SternCurl3", sterB,  sterC,   0.085f, woodDark);
            TableModelKit.Link(root, "SternCurl4", sterC,  sterTip, 0.07f, woodDark);
            // The bulb is nudged slightly up and inward so it covers the last link's end.
            TableModelKit.Part(root, "SternTip", PrimitiveType.Sphere, sterTip + new Vector3(0f, 0.01f, 0.03f), Vector3.one * 0.12f, Quaternion.identity, brass);
 
            // -- LANTERNS: a candle under a glass hood on a post, one towards each
            // end of the felt, each with a flickering light. --
            foreach (float sideZ in new[] { -1.22f, +1.22f })
            {
                // The lanterns stand on the centre line at z = ±1.22, inside the hull's ends.
                float lx = 0f, lz = sideZ;
                // The post spans 0.80 to 1.20 and the foot rests on the felt at 0.81. Base, glass
                // and roof stack without gaps: the glass spans 1.215 to 1.325 and the roof spans
                // 1.325 to 1.35.
                TableModelKit.Part(root, "LanternPost", PrimitiveType.Cube,
                    new Vector3(lx, 1.0f, lz), new Vector3(0.025f, 0.40f, 0.025f), Vector3.zero, woodDark);
                TableModelKit.Part(root, "LanternFoot", PrimitiveType.Cube,
                    new Vector3(lx, 0.81f, lz), new Vector3(0.10f, 0.02f, 0.10f), Vector3.zero, iron);
                TableModelKit.Part(root, "LanternBase", PrimitiveType.Cube,
                    new Vector3(lx, 1.205f, lz), new Vector3(0.120f, 0.020f, 0.120f), Vector3.zero, iron);
                TableModelKit.Part(root, "LanternGlass", PrimitiveType.Cube,
                    new Vector3(lx, 1.270f, lz), new Vector3(0.090f, 0.110f, 0.090f), Vector3.zero, glowMetal);
                TableModelKit.Part(root, "LanternRoof", PrimitiveType.Cube,
                    new Vector3(lx, 1.3375f, lz), new Vector3(0.14f, 0.025f, 0.14f), Vector3.zero, iron);
                // The light sits at the glass centre, so the glowing hood and the light coincide.
                var li = TableModelKit.AddLight(root, "LanternLight", new Vector3(lx, 1.270f, lz),
                    new Color(1f, 0.72f, 0.38f), 5f, 1.5f);
                li.gameObject.AddComponent<CandleFlicker>();
            }
 
            // Game components: the cards, the bets and the raven dealer.
            root.gameObject.AddComponent<RideTheBusCards>();
            root.gameObject.AddComponent<RideTheBusBets>();
            root.gameObject.AddComponent<RavenDealer>();
            // Three collider boxes: amidships, bow and stern.
            TableModelKit.AddBox(root, "ColliderMiddle", new Vector3(0f, 0.45f, 0f), new Vector3(2.1f, 0.9f, 1.4f));
            TableModelKit.AddBox(root, "ColliderBow", new Vector3(0f, 0.45f, hL + 0.10f), new Vector3(1.2f, 0.9f, 0.8f));
            TableModelKit.AddBox(root, "ColliderStern", new Vector3(0f, 0.45f, -hL - 0.10f), new Vector3(1.2f, 0.9f, 0.8f));
        }
    }
}
