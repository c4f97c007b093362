/*
 * Builds the ride-the-bus table's visual model on a prefab, shaped as a longship. Strip is called
 * on the prefab first, then Root returns a named parent that receives every mesh, primitive,
 * light, collider and the card, bet and dealer components. The materials are made once at the top
 * and shared by all parts. Most sizes follow from three numbers: the half-beam hx, the half-length
 * hz and the deck height TopY. The hull band spans 0.60 to 0.78, and the trims, shields, legs and
 * colliders are placed to fit that span.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>The ride-the-bus table modelled as a longship: a low hull with round shields hung along its sides,
    /// a carved bow that rears up into a serpent's head, a curled stern, two lantern posts, and the felt laid in
    /// the open boat.</summary>
    public static partial class RideTheBusTableModel
    {
        /// <summary>
        /// Root gives the parent object this name, and every part below is parented to that object.
        /// </summary>
        public const string RootName = "RideTheBusVisual";
        // Deck height above the floor.
        internal const float TopY = 0.8f;

        /// <summary>
        /// Runs top to bottom in one pass. Sections are independent of each other except through
        /// the shared materials, the hull outlines and the constants hx, hz and TopY.
        /// </summary>
        public static void Build(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Transform root = TableModelKit.Root(prefab, RootName);

            Texture2D wood = TableModelKit.WoodTexture();
            Material oak = TableModelKit.Make(new Color(0.62f, 0.45f, 0.30f), wood, 0.15f);   // gunwale, feet and caps - pale oak
            Material plank = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), wood, 0.12f);  // hull & timber
            Material gold = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);   // gold carving
            Material redPaint = TableModelKit.Make(new Color(0.62f, 0.12f, 0.10f), wood, 0.2f);
            Material bonePaint = TableModelKit.Make(new Color(0.88f, 0.82f, 0.66f), wood, 0.2f);
            Material redHot = TableModelKit.Make(new Color(0.90f, 0.15f, 0.10f), null, 0.4f);
            Material felt = TableModelKit.Make(Color.white, TableModelKit.Png(TableArt.RideBusFelt()), 0.05f);
            Material iron = TableModelKit.Make(new Color(0.42f, 0.28f, 0.12f), null, 0.5f, 0.6f);
            // The second colour has channels above 1, unlike every other colour here.
            Material flame = TableModelKit.Glowing(new Color(1f, 0.85f, 0.45f), new Color(2.2f, 1.4f, 0.5f));

            // Hull cross-section: a north-south pointed ellipse, semi-axes along X (beam) and Z (length).
            const float hx = 0.95f, hz = 1.50f;
            // The felt, hull, trims and gunwale are all Offsets of this one outline, so changing
            // hx or hz reshapes them together. The shield placement below recomputes the side arcs
            // from hx and hz, so it follows too.
            List<Vector2> outer = TableModelKit.VesicaOutline(hx, hz, 40);
            // The hull wall and underside use this ring, so the wall stands 0.10 outside the felt
            // edge. The shields are pushed out by the same 0.10 to sit on it.
            List<Vector2> ring = TableModelKit.Offset(outer, 0.100f);

            // The deck top: a flat vesica disc at deck height, between the gunwales.
            TableModelKit.MeshPart(root, "Felt",
                TableModelKit.Cap(outer, y: TopY, up: true, uvMin: new Vector2(-hx, -hz), uvMax: new Vector2(hx, hz)), felt);

            // The hull: a band from the underside up to just below the deck, closed underneath.
            Mesh hull = TableModelKit.Band(ring, 0.60f, TopY - 0.02f, 1.5f);
            // The band runs from 0.60 up to 0.78, which leaves a 0.02 step below the felt at 0.80.
            TableModelKit.MeshPart(root, "Hull", hull, plank);
            // This cap faces downward at the band's lower edge. Its bounds are padded by 1 on
            // every side, unlike the felt's exact hx and hz bounds.
            TableModelKit.MeshPart(root, "Underside", TableModelKit.Cap(ring, y: 0.60f, up: false,
                uvMin: new Vector2(-hx - 1f, -hz - 1f), uvMax: new Vector2(hx + 1f, hz + 1f)), plank);

            // Gold strakes along the topsides - two horizontal bands set a hairline outside the hull.
            List<Vector2> trim = TableModelKit.Offset(outer, 0.102f);
            // The trim path lies 2 mm outside the hull ring. The two tubes at 0.775 and 0.605 sit
            // just inside the hull's 0.60 to 0.78 span, near its top and bottom edges.
            TableModelKit.MeshPart(root, "HullTrimTop",
                TableModelKit.Tube(trim, 0.775f, 0.01f, 6, 1f), gold);
            TableModelKit.MeshPart(root, "HullTrimBottom",
                TableModelKit.Tube(trim, 0.605f, 0.01f, 6, 1f), gold);

            // Gunwales: rounded rods around the deck edge, riding just up and out from the sheer line.
            List<Vector2> wale = TableModelKit.Offset(outer, 0.07f);
            // This ring lies inside the hull ring (0.07 against 0.10) and at 0.83, above the 0.80
            // deck.
            TableModelKit.MeshPart(root, "Gunwale",
                TableModelKit.Tube(wale, 0.83f, 0.07f, 12, 2.2f), oak);
            // A gold wire laid along the very rim of the gunwale.
            Mesh wire = TableModelKit.Tube(wale, 0.896f, 0.008f, 6, 1f);
            // The wire's height of 0.896 is close to 0.83 + 0.07 = 0.90, the top of the gunwale
            // tube.
            TableModelKit.MeshPart(root, "GunwaleInlay", wire, gold);

            // Shields hung along each side: round painted shields with a gold boss, leaning out from the hull.
            const float radius = (hx * hx + hz * hz) / (2f * hx); // radius of each side arc of the hull
            // The vesica's sides are circular arcs through the beam point (±0.95, 0) and the tips
            // (0, ±1.5). Their radius is (0.9025 + 2.25) / 1.9 ≈ 1.659. Each side arc's centre
            // sits gap ≈ 0.709 across the axis, so the left arc, centred at x = +0.709, reaches x
            // = 0.709 − 1.659 = −0.95.
            const float gap = radius - hx; // offset of each side arc's centre from the hull's axis
            {
                // Five shields per side, alternating red and bone.
                float[] xs = { -0.95f, -0.50f, 0f, 0.50f, 0.95f };
                // Despite their name, the xs values are positions along the length (z). The point
                // built below has z = xs × (radius + 0.10) / radius, so the outer shields land
                // about 6% further fore and aft than listed.
                for (int i = 0; i < xs.Length; i++)
                {
                    // The angle round the side arc. For xs = 0.95 it is asin(0.95 / 1.659) ≈
                    // asin(0.573) ≈ 0.61 rad. Every xs value must stay within ±radius, or Asin
                    // returns NaN.
                    float asn = Mathf.Asin(xs[i] / radius);
                    for (int s = 0; s < 2; s++)
                    {
                        float side = s == 0 ? -1f : 1f;
                        // The outward normal of the side arc at that angle. Its x sign follows
                        // side, so s = 0 gives the −x side.
                        Vector3 n = new Vector3(side * Mathf.Cos(asn), 0f, Mathf.Sin(asn));
                        // Starts at the side arc's centre on the opposite side of the axis and
                        // steps out by radius + 0.10. Because the offset ring is concentric with
                        // the arc, this point lands on the hull wall.
                        Vector3 p = new Vector3(-side * gap, 0f, 0f) + n * (radius + 0.10f);
                        // Turns the primitive cylinder's long Y axis onto the normal, so the
                        // squashed disc faces straight out from the hull.
                        Quaternion lean = Quaternion.FromToRotation(Vector3.up, n);
                        // At i = 0 the +x side gets red and the −x side bone. Each step along the
                        // hull flips both, so neighbours alternate and facing shields differ.
                        Material panel = (i + (side > 0 ? 0 : 1)) % 2 == 0 ? redPaint : bonePaint;
                        // The shield's 0.006 Y scale is half of its thickness, because the Unity
                        // cylinder is 2 tall. Nudging it 0.003 out keeps the back face at the hull
                        // wall. The height 0.69 is the midpoint of the 0.60 to 0.78 band.
                        TableModelKit.Part(root, "Shield", PrimitiveType.Cylinder,
                            p + n * 0.003f + Vector3.up * 0.69f, new Vector3(0.15f, 0.006f, 0.15f), lean, panel);
                        // The disc's front face sits at about 0.009 out from the wall. The boss
                        // centre at 0.01 with a 0.02 radius therefore stands proud of it.
                        TableModelKit.Part(root, "ShieldBoss", PrimitiveType.Sphere,
                            p + n * 0.01f + Vector3.up * 0.69f, Vector3.one * 0.04f, Quaternion.identity, gold);
                    }
                }
            }

            // Keel: a raised spine down the floor of the hull.
            TableModelKit.Part(root, "Keel", PrimitiveType.Cube,
                new Vector3(0f, 0.06f, 0f), new Vector3(0.14f, 0.10f, 2.50f), Vector3.zero, plank);

            // Legs carry the boat above the floor: four posts, each with a gold band and an oak cap,
            //   standing on two cross-feet.
            foreach (float lz in new[] { -0.75f, 0.75f })
            {
                // Cross-foot at the foot of the legs
                TableModelKit.Part(root, "CrossFoot", PrimitiveType.Cube,
                    new Vector3(0f, 0.04f, lz), new Vector3(1f, 0.07f, 0.22f), Vector3.zero, oak);
                // Unity cubes are centred, so the parts stack as follows. Each leg spans 0.06 to
                // 0.58, overlapping the cross-foot's 0.005 to 0.075. The cap spans 0.555 to 0.605,
                // reaching the underside at 0.60.
                foreach (float lx in new[] { -0.45f, 0.45f })
                {
                    TableModelKit.Part(root, "Leg", PrimitiveType.Cube,
                        new Vector3(lx, 0.32f, lz), new Vector3(0.14f, 0.52f, 0.14f), Vector3.zero, plank);
                    TableModelKit.Part(root, "LegBand", PrimitiveType.Cube,
                        new Vector3(lx, 0.5f, lz), new Vector3(0.17f, 0.03f, 0.17f), Vector3.zero, gold);
                    TableModelKit.Part(root, "LegCap", PrimitiveType.Cube,
                        new Vector3(lx, 0.58f, lz), new Vector3(0.2f, 0.05f, 0.2f), Vector3.zero, oak);
                }
            }

            // Prow: a neck rising from the bow to a gold serpent head with a jaw, red eyes and horns.
            {
                // The neck climbs from the deck at the bow tip to 1.36, bowing out to hz + 0.20
                // and back to hz + 0.14. The head at 1.40 therefore sits on top of neck3.
                Vector3 neck0 = new Vector3(0f, TopY, hz + 0.14f), neck1 = new Vector3(0f, 1.00f, hz + 0.20f), neck2 = new Vector3(0f, 1.20f, hz + 0.20f), neck3 = new Vector3(0f, 1.36f, hz + 0.14f);
                // Each segment is thinner than the one below (0.13, 0.12, 0.11).
                TableModelKit.Link(root, "ProwNeck1", neck0, neck1, 0.13f, plank);
                TableModelKit.Link(root, "ProwNeck2", neck1, neck2, 0.12f, plank);
                TableModelKit.Link(root, "ProwNeck3", neck2, neck3, 0.11f, plank);

                TableModelKit.Part(root, "ProwHead", PrimitiveType.Sphere,
                    new Vector3(0f, 1.40f, hz + 0.26f), new Vector3(0.16f, 0.15f, 0.34f), Quaternion.Euler(-12f, 0f, 0f), gold);
                TableModelKit.Part(root, "ProwJaw", PrimitiveType.Sphere,
                    new Vector3(0f, 1.31f, hz + 0.34f), new Vector3(0.10f, 0.07f, 0.24f), Quaternion.Euler(8f, 0f, 0f), plank);
                // The eyes and horns are mirrored in x. Each horn runs up and back from hz + 0.14
                // to hz − 0.04, toward the deck.
                foreach (float side in new[] { -1f, 1f })
                {
                    TableModelKit.Part(root, "ProwEye", PrimitiveType.Sphere,
                        new Vector3(0.08f * side, 1.45f, hz + 0.28f), Vector3.one * 0.04f, Quaternion.identity, redHot);
                    TableModelKit.Link(root, "ProwHorn", new Vector3(0.06f * side, 1.49f, hz + 0.14f),
                        new Vector3(0.12f * side, 1.64f, hz - 0.04f), 0.035f, gold);
                }
            }

            // Stern: a tapering curl rising from the stern and turning back over the deck, capped with a gold finial.
            {
                // The curl reaches out to −hz − 0.22 and then turns back to −hz + 0.12, which lies
                // inside the hull tip. The last two segments therefore hang over the deck.
                Vector3 curl0 = new Vector3(0f, TopY, -hz - 0.14f), curl1 = new Vector3(0f, 1.00f, -hz - 0.22f), curl2 = new Vector3(0f, 1.20f, -hz - 0.18f), curl3 = new Vector3(0f, 1.34f, -hz - 0.04f), curl4 = new Vector3(0f, 1.36f, -hz + 0.12f);
                TableModelKit.Link(root, "SternCurl1", curl0, curl1, 0.12f, plank);
                TableModelKit.Link(root, "SternCurl2", curl1, curl2, 0.10f, plank);
                TableModelKit.Link(root, "SternCurl3", curl2, curl3, 0.085f, plank);
                TableModelKit.Link(root, "SternCurl4", curl3, curl4, 0.07f, plank);
                // The finial sits just past curl4, 0.03 further toward the bow.
                TableModelKit.Part(root, "SternTip", PrimitiveType.Sphere,
                    curl4 + new Vector3(0f, 0.01f, 0.03f), Vector3.one * 0.12f, Quaternion.identity, gold);
            }

            // Two lantern posts on the centre line, one toward each end of the boat.
            foreach (float side in new[] { -1.22f, 1.22f })
            {
                // The loop value is a z position, so the posts stand on the centre line at z =
                // ±1.22.
                float px = 0f, pz = side;
                // Plank post with iron plates at foot, base and roof around a glowing glass.
                TableModelKit.Part(root, "LanternPost", PrimitiveType.Cube,
                    new Vector3(px, 1.00f, pz), new Vector3(0.025f, 0.40f, 0.025f), Vector3.zero, plank);
                // The centred cubes stack without gaps. The post spans 0.80 to 1.20 and the foot
                // 0.80 to 0.82 on the deck. The base spans 1.195 to 1.215, the glass 1.215 to
                // 1.325 and the roof 1.325 to 1.35.
                TableModelKit.Part(root, "LanternFoot", PrimitiveType.Cube,
                    new Vector3(px, 0.81f, pz), new Vector3(0.10f, 0.02f, 0.10f), Vector3.zero, iron);
                TableModelKit.Part(root, "LanternBase", PrimitiveType.Cube,
                    new Vector3(px, 1.205f, pz), new Vector3(0.12f, 0.02f, 0.12f), Vector3.zero, iron);
                TableModelKit.Part(root, "LanternGlass", PrimitiveType.Cube,
                    new Vector3(px, 1.27f, pz), new Vector3(0.09f, 0.11f, 0.09f), Vector3.zero, flame);
                TableModelKit.Part(root, "LanternRoof", PrimitiveType.Cube,
                    new Vector3(px, 1.3375f, pz), new Vector3(0.14f, 0.025f, 0.14f), Vector3.zero, iron);
                // Warm, small candle light with a flicker
                Light lamp = TableModelKit.AddLight(root, "LanternLight", new Vector3(px, 1.27f, pz),
                    new Color(1f, 0.72f, 0.38f), 5f, 1.5f);
                // Each lamp gets its own flicker component on the light's object.
                lamp.gameObject.AddComponent<CandleFlicker>();
            }

            // Cards, bets and dealer.
            root.gameObject.AddComponent<RideTheBusCards>();
            root.gameObject.AddComponent<RideTheBusBets>();
            root.gameObject.AddComponent<RavenDealer>();

            // Interaction colliders.
            TableModelKit.AddBox(root, "ColliderMiddle", new Vector3(0f, 0.45f, 0f), new Vector3(2.10f, 0.9f, 1.40f));
            // The middle box spans the floor to 0.90, the gunwale's top. Its x extent of ±1.05 is
            // the 0.95 beam plus the 0.10 hull ring, and it reaches z ±0.70. The end boxes are
            // centred at ±1.05 with depth TopY = 0.8, so each covers 0.65 to 1.45 and overlaps the
            // middle box.
            TableModelKit.AddBox(root, "ColliderBow", new Vector3(0f, 0.45f, 1.05f), new Vector3(1.20f, 0.9f, TopY));
            TableModelKit.AddBox(root, "ColliderStern", new Vector3(0f, 0.45f, -1.05f), new Vector3(1.20f, 0.9f, TopY));
        }
    }
}
