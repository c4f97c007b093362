/*
 * Builds the casino's decoration prefabs from primitive parts, lights, colliders and behaviour
 * components, all placed through TableModelKit. Each Build method runs the same three steps first:
 * Strip on the prefab, Materials to fill the shared static materials, then Root to get the
 * Transform that every part hangs under. Those shared materials are null until Materials has run.
 * Lantern reads them but never calls Materials, so it must only be called from a builder that
 * already has. Three textures are built in code: the painted cashier board, the bar's mural and
 * the carpet weave. The two painted ones are flipped from top-down byte rows into Unity's
 * bottom-up rows.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace NorvaDor
{
    // Build-menu decorations for the casino: a hanging sign, a lantern post, a rope
    // barrier, a chandelier, the cashier's cage, the bar with its video-poker machines,
    // the cigar lounge and a carpet runner. Every model is made of simple parts.
    public static partial class CasinoDecor
    {
        // Shared materials, made once.
        private static Material oak, oakDark, iron, gold, red, blue, bronze, velvet;

        /// <summary>
        /// Lazily fills the eight shared material fields. All eight are assigned together, so a
        /// non-null oak means the rest are ready too.
        /// </summary>
        private static void Materials()
        {
            // Returning early keeps later builds from making fresh materials, so every prefab
            // shares the same instances.
            if (oak != null) return;
            // One wood texture feeds oak, oakDark, red and blue. Iron, gold and bronze take none
            // and pass an extra argument to Make.
            Texture2D wood = TableModelKit.WoodTexture();
            oak = TableModelKit.Make(new Color(0.62f, 0.45f, 0.30f), wood, 0.15f);
            oakDark = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), wood, 0.12f);
            iron = TableModelKit.Make(new Color(0.20f, 0.21f, 0.24f), null, 0.45f, 0.6f);
            gold = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);
            red = TableModelKit.Make(new Color(0.62f, 0.12f, 0.10f), wood, 0.2f);
            blue = TableModelKit.Make(new Color(0.14f, 0.28f, 0.50f), wood, 0.2f);
            bronze = TableModelKit.Make(new Color(0.42f, 0.28f, 0.12f), null, 0.5f, 0.6f);
            velvet = TableModelKit.Make(new Color(0.50f, 0.08f, 0.10f), TableModelKit.LeatherTexture(), 0.25f);
        }

        // One Victorian lantern at a point, scaled by `size`; a `range` of 0 or less gives
        // a glowing lantern without a light of its own.
        static void Lantern(Transform root, Vector3 centre, float size, float range, float intensity)
        {
            // A new glowing material is made on every call. Lanterns do not share one the way the
            // static materials are shared.
            Material lamp = TableModelKit.Glowing(new Color(1f, 0.85f, 0.45f), new Color(2.2f, 1.4f, 0.5f));
            // Body width and height scale with size. For example, size 1.2 gives a glass 0.12 wide
            // and 0.156 tall.
            float w = 0.1f * size, h = 0.13f * size;
            // The base sits h/2 + 0.01*size below the centre, and half its 0.02*size thickness
            // brings its top exactly to the glass's bottom face.
            TableModelKit.Part(root, "LanternBase", PrimitiveType.Cube,
                centre - new Vector3(0f, h / 2f + 0.01f * size, 0f),
                new Vector3(w * 1.3f, 0.02f * size, w * 1.3f), Vector3.zero, bronze);
            TableModelKit.Part(root, "LanternGlass", PrimitiveType.Cube, centre,
                new Vector3(w, h, w), Vector3.zero, lamp);
            // The roof is offset by h/2 plus half its own 0.025*size thickness, so its underside
            // rests on the glass top.
            TableModelKit.Part(root, "LanternRoof", PrimitiveType.Cube,
                centre + new Vector3(0f, h / 2f + 0.0125f * size, 0f),
                new Vector3(w * 1.6f, 0.025f * size, w * 1.6f), Vector3.zero, bronze);
            // The chandelier's six lanterns and the cage's right-hand lantern pass range 0 and
            // take this branch. With a light, the CandleFlicker goes on the light's own game
            // object instead of an empty holder.
            if (range <= 0f)
            {
                // No light of its own: an empty object still carries the flicker.
                GameObject surface = new GameObject("LanternFlame") { layer = TableModelKit.PieceLayer };
                // Parenting with worldPositionStays false lets the next line's localPosition use
                // the same root-local frame as the parts.
                surface.transform.SetParent(root, false);
                surface.transform.localPosition = centre;
                surface.AddComponent<CandleFlicker>();
            }
            else ((Component)TableModelKit.AddLight(root, "LanternLight", centre,
                new Color(1f, 0.72f, 0.38f), range, intensity)).gameObject.AddComponent<CandleFlicker>();
        }

        /// <summary>
        /// A hanging inn-style sign on a single post. Coordinates are root-local metres with y up
        /// from the floor; the post stands at x -0.8 and the board hangs from the arm at x 0.1.
        /// </summary>
        public static void BuildSign(GameObject prefab)
        {
            // Strip runs before Materials and Root, the same order every builder uses.
            TableModelKit.Strip(prefab);
            Materials();
            Transform v = TableModelKit.Root(prefab, "CasinoSignVisual");

            // The left post on a foot, with a gilt band and cap, and a braced arm.
            TableModelKit.Part(v, "Foot", PrimitiveType.Cube,
                new Vector3(-0.8f, 0.05f, 0f), new Vector3(0.5f, 0.1f, 0.5f), Vector3.zero, oak);
            // The 3-metre post is centred at 1.55, so it reaches from 0.05 to 3.05. The cap sphere
            // at 3.1 sits on its top.
            TableModelKit.Part(v, "Post", PrimitiveType.Cube,
                new Vector3(-0.8f, 1.55f, 0f), new Vector3(0.13f, 3f, 0.13f), Vector3.zero, oakDark);
            TableModelKit.Part(v, "PostBand", PrimitiveType.Cube,
                new Vector3(-0.8f, 0.3f, 0f), new Vector3(0.16f, 0.05f, 0.16f), Vector3.zero, gold);
            TableModelKit.Part(v, "PostCap", PrimitiveType.Sphere,
                new Vector3(-0.8f, 3.1f, 0f), Vector3.one * 0.18f, Quaternion.identity, gold);
            // The arm is centred at x 0.05 and 1.85 long, spanning -0.875 to 0.975. The gilt
            // ArmTip at 0.98 caps its free end, and the lantern hangs below that tip.
            TableModelKit.Part(v, "Arm", PrimitiveType.Cube,
                new Vector3(0.05f, 2.95f, 0f), new Vector3(1.85f, 0.1f, 0.1f), Vector3.zero, oakDark);
            // The brace runs diagonally from the post at 2.45 up to just under the arm at 2.92,
            // about half a metre out from the post.
            TableModelKit.Link(v, "Brace", new Vector3(-0.8f, 2.45f, 0f),
                new Vector3(-0.3f, 2.92f, 0f), 0.07f, oakDark);
            TableModelKit.Part(v, "ArmTip", PrimitiveType.Sphere,
                new Vector3(0.98f, 2.95f, 0f), Vector3.one * 0.14f, Quaternion.identity, gold);

            // The sign itself: two chains and the board in a gilt frame, with a rune and
            // two shields on each face, each face lit by its own light.
            foreach (float ck in new[] {-1f, 1f})
                TableModelKit.Part(v, "Chain", PrimitiveType.Cube,
                    new Vector3(0.1f + 0.45f * ck, 2.95f - 0.31f / 2f, 0f), new Vector3(0.02f, 0.31f, 0.02f),
                    Vector3.zero, iron);
            // The chains above sit at x -0.35 and 0.55, each 0.31 long and centred 0.155 below the
            // arm, so they run from 2.95 down to 2.64. That is exactly the board's top edge, 2.25
            // + 0.78/2.
            TableModelKit.Part(v, "Board", PrimitiveType.Cube,
                new Vector3(0.1f, 2.25f, 0f), new Vector3(1.2f, 0.78f, 0.07f), Vector3.zero, oakDark);
            // The top and bottom frame bars sit on the board's edges and are 0.06 wider than it,
            // so they run over the ends of the side bars.
            TableModelKit.Part(v, "FrameTop", PrimitiveType.Cube,
                new Vector3(0.1f, 2.25f + 0.78f / 2f, 0f),
                new Vector3(1.2f + 0.06f, 0.045f, 0.1f), Vector3.zero, gold);
            TableModelKit.Part(v, "FrameBottom", PrimitiveType.Cube,
                new Vector3(0.1f, 2.25f - 0.78f / 2f, 0f),
                new Vector3(1.2f + 0.06f, 0.045f, 0.1f), Vector3.zero, gold);
            // Side bars sit at 0.1 ± 0.6, exactly half the board's 1.2 width from its centre.
            foreach (float fs in new[] {-1f, 1f})
                TableModelKit.Part(v, "FrameSide", PrimitiveType.Cube,
                    new Vector3(0.1f + fs * 0.6f, 2.25f, 0f),
                    new Vector3(0.045f, 0.78f, 0.1f), Vector3.zero, gold);
            // Both faces alike, in relief: a stave with two branches, and a shield at each end.
            foreach (float face in new[] {1f, -1f})
            {
                // The board is 0.07 thick, so its faces are at ±0.035. Relief at ±0.05 stands
                // 0.015 proud of whichever face it is on.
                float nz = 0.05f * face;
                // A point on the face, by rune-local coordinates: x across the board, y up.
                Func<float, float, Vector3> P = (x, y) => new Vector3(0.1f - x * face, 2.25f + y, nz);
                // P flips x by face, so the back's layout is the front's mirrored. A viewer on
                // either side sees the stave on the same hand and the branches rising the same
                // way.
                TableModelKit.Link(v, "RuneStave", P(-0.09f, -0.27f), P(-0.09f, 0.27f), 0.055f, gold);
                TableModelKit.Link(v, "RuneBranch", P(-0.09f, 0f), P(0.13f, 0.26f), 0.05f, gold);
                TableModelKit.Link(v, "RuneBranch", P(-0.09f, -0.16f), P(0.13f, 0.1f), 0.05f, gold);
                // The shields lie flat against the board.
                Quaternion flat = Quaternion.Euler(90f, 0f, 0f);
                // With the mirroring, on the +z face P(-0.4, 0) lands at x 0.5 and the red shield
                // is there. On the -z face it lands at x -0.3. From either side, red sits to the
                // viewer's left and blue to the right.
                TableModelKit.Part(v, "Shield", PrimitiveType.Cylinder,
                    P(-0.4f, 0f), new Vector3(0.26f, 0.008f, 0.26f), flat, red);
                TableModelKit.Part(v, "ShieldBoss", PrimitiveType.Sphere,
                    P(-0.4f, 0f), Vector3.one * 0.07f, Quaternion.identity, gold);
                TableModelKit.Part(v, "Shield", PrimitiveType.Cylinder,
                    P(0.4f, 0f), new Vector3(0.26f, 0.008f, 0.26f), flat, blue);
                TableModelKit.Part(v, "ShieldBoss", PrimitiveType.Sphere,
                    P(0.4f, 0f), Vector3.one * 0.07f, Quaternion.identity, gold);
                // The loop runs twice, so there are two lights, each 0.75 out in front of its
                // face, 0.1 above the board's centre, with range 2.6.
                TableModelKit.AddLight(v, "SignLight", new Vector3(0.1f, 2.25f + 0.1f, 0.75f * face),
                    new Color(1f, 0.78f, 0.5f), 2.6f, 1.1f);
            }
            // The chain is centred 0.17 below the arm and is 0.22 long, so it spans 2.67 to 2.89.
            // The size-1.2 lantern at 2.58 has its roof top at about 2.69, meeting the chain's
            // lower end.
            TableModelKit.Part(v, "LanternChain", PrimitiveType.Cube,
                new Vector3(0.98f, 2.95f - 0.17f, 0f), new Vector3(0.012f, 0.22f, 0.012f),
                Vector3.zero, iron);
            // This lantern carries its own flickering light: range 6, intensity 1.5.
            Lantern(v, new Vector3(0.98f, 2.58f, 0f), 1.2f, 6f, 1.5f);

            // Colliders for the post, its foot and the board.
            TableModelKit.AddBox(v, "ColliderPost", new Vector3(-0.8f, 1.55f, 0f), new Vector3(0.22f, 3.1f, 0.22f));
            TableModelKit.AddBox(v, "ColliderFoot", new Vector3(-0.8f, 0.05f, 0f), new Vector3(0.5f, 0.1f, 0.5f));
            // The board's collider is 1.26 by 0.83, big enough to take in the gilt frame around
            // the 1.2 by 0.78 board.
            TableModelKit.AddBox(v, "ColliderBoard", new Vector3(0.1f, 2.25f, 0f), new Vector3(1.26f, 0.83f, 0.1f));
        }

        /// <summary>
        /// A standing street lamp: an iron post up to a crossbar at 2.55, with a lantern hanging
        /// from each end of the bar.
        /// </summary>
        public static void BuildLanternPost(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Materials();
            Transform v = TableModelKit.Root(prefab, "CasinoLanternVisual");

            // A cast-iron post with a gilt band and a crossbar, a lantern hanging on a
            // chain from each end.
            TableModelKit.Part(v, "Foot", PrimitiveType.Cylinder,
                new Vector3(0f, 0.04f, 0f), new Vector3(0.5f, 0.04f, 0.5f), Vector3.zero, iron);
            // The foot is 0.08 tall (y scale 0.04 on Unity's two-unit cylinder), so the ring at
            // 0.09 sits just on top of it.
            TableModelKit.Part(v, "FootRing", PrimitiveType.Cylinder,
                new Vector3(0f, 0.09f, 0f), new Vector3(0.3f, 0.02f, 0.3f), Vector3.zero, gold);
            // Centred at 1.275 with y scale 1.275, the post runs from the floor to 2.55, the
            // crossbar's height.
            TableModelKit.Part(v, "Post", PrimitiveType.Cylinder,
                new Vector3(0f, 1.275f, 0f), new Vector3(0.07f, 1.275f, 0.07f), Vector3.zero, iron);
            TableModelKit.Part(v, "PostBand", PrimitiveType.Cylinder,
                new Vector3(0f, 1.2f, 0f), new Vector3(0.1f, 0.03f, 0.1f), Vector3.zero, gold);
            // The crossbar, braced from the post by a scroll on each side.
            TableModelKit.Part(v, "Crossbar", PrimitiveType.Cube,
                new Vector3(0f, 2.55f, 0f), new Vector3(1.2f, 0.06f, 0.06f),
                Vector3.zero, iron);
            // The finial is placed 0.04 + 0.08 above the crossbar's centre, with 0.08 being the
            // sphere's radius, so it perches above the bar.
            TableModelKit.Part(v, "Finial", PrimitiveType.Sphere,
                new Vector3(0f, 2.55f + 0.04f + 0.08f, 0f), Vector3.one * 0.16f,
                Quaternion.identity, gold);
            foreach (float ns in new[] {-1f, 1f})
            {
                // tip is where each lantern hangs, 0.55 out on either side. The gilt BarEnd sits
                // further out at 0.62, past the crossbar's 0.6 half-length.
                float tip = 0.55f * ns;
                // Each scroll is a diagonal from near the post at 2.15 up to 0.75 of the way to
                // the tip, ending just under the crossbar's underside at 2.51.
                TableModelKit.Link(v, "Scroll", new Vector3(0.05f * ns, 2.55f - 0.4f, 0f),
                    new Vector3(tip * 0.75f, 2.55f - 0.04f, 0f), 0.03f, iron);
                TableModelKit.Part(v, "BarEnd", PrimitiveType.Sphere,
                    new Vector3(0.62f * ns, 2.55f, 0f), Vector3.one * 0.09f, Quaternion.identity, gold);
                // The chain spans 2.30 to 2.52 and hangs from the crossbar's underside. The
                // lantern roof below it reaches about 2.33, so the two overlap slightly.
                TableModelKit.Part(v, "LanternChain", PrimitiveType.Cube,
                    new Vector3(tip, 2.55f - 0.14f, 0f), new Vector3(0.012f, 0.22f, 0.012f),
                    Vector3.zero, iron);
                // Size 1.5 makes these the largest lanterns in the file, and range 9 gives each
                // the widest reach of any lantern light here.
                Lantern(v, new Vector3(tip, 2.55f - 0.36f, 0f),
                    1.5f, 9f, 1.7f);
            }

            // The post collider covers the full 2.55 height. The crossbar, scrolls and lanterns
            // have no collider.
            TableModelKit.AddBox(v, "ColliderPost", new Vector3(0f, 1.275f, 0f), new Vector3(0.16f, 2.55f, 0.16f));
            TableModelKit.AddBox(v, "ColliderFoot", new Vector3(0f, 0.05f, 0f), new Vector3(0.45f, 0.1f, 0.45f));
        }

        // The rope barrier: gilt stanchions with capped posts and a velvet rope between
        // them, sagging in the middle - the classic casino queue barrier.
        public static void BuildRope(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Materials();
            Transform v = TableModelKit.Root(prefab, "CasinoRopeVisual");
            // bowSag is how far the rope's middle drops below the collars at 0.9.
            float bowSag = 0.24f;
            foreach (float rs in new[] {-1f, 1f})
            {
                // Stanchions stand at x ±0.75, the same end points the rope curve below starts and
                // finishes at.
                float rx = 0.75f * rs;
                TableModelKit.Part(v, "Foot", PrimitiveType.Cylinder,
                    new Vector3(rx, 0.025f, 0f), new Vector3(0.32f, 0.025f, 0.32f), Vector3.zero, gold);
                TableModelKit.Part(v, "Post", PrimitiveType.Cylinder,
                    new Vector3(rx, 0.5f, 0f), new Vector3(0.06f, 0.5f, 0.06f), Vector3.zero, gold);
                TableModelKit.Part(v, "Collar", PrimitiveType.Cylinder,
                    new Vector3(rx, 0.9f, 0f), new Vector3(0.09f, 0.02f, 0.09f), Vector3.zero, bronze);
                // The cap sphere, 0.13 across, is centred 0.03 above the top of the 1-metre post,
                // so it rests on the post head.
                TableModelKit.Part(v, "Cap", PrimitiveType.Sphere,
                    new Vector3(rx, 1.02f + 0.01f, 0f), Vector3.one * 0.13f, Quaternion.identity, gold);
            }
            // prev only becomes meaningful after the first iteration. The si > 0 guard stops a
            // segment being drawn from the origin.
            Vector3 prev = Vector3.zero;
            for (int si = 0; si <= 10; si++)
            {
                float u = si / 10f;
                // This is a parabola: (2u−1)² is 1 at both ends and 0 in the middle. So u = 0 or 1
                // gives no sag, and u = 0.5 drops the rope to 0.9 − 0.24 = 0.66. At u = 0.2 the
                // square is 0.36, giving a sag of 0.1536 and a height of about 0.746.
                float sag = bowSag * (1f - (2f * u - 1f) * (2f * u - 1f));
                Vector3 cur = new Vector3(-0.75f + 1.5f * u, 0.9f - sag, 0f);
                // Eleven points give ten straight links, each from the previous point to this one.
                // Raising the step count smooths the curve but adds parts.
                if (si > 0) TableModelKit.Link(v, "Rope", prev, cur, 0.05f, velvet);
                prev = cur;
            }
            // One box spans both stanchions and the rope, 1.7 wide and a metre tall.
            TableModelKit.AddBox(v, "Collider", new Vector3(0f, 0.5f, 0f), new Vector3(1.5f + 0.2f, 1f, 0.14f));
        }

        // The grand chandelier: a ceiling rose, a chain down to a gilt hub, an iron ring
        // with a gilt trim hung from the hub, six lanterns round the ring and one
        // flickering light beneath. It is marked never to fall.
        public static void BuildChandelier(GameObject prefab)
        {
            // The chandelier's origin is its ceiling mount: every part hangs below y = 0, so the
            // prefab's pivot is its top.
            TableModelKit.Strip(prefab);
            Materials();
            Transform v = TableModelKit.Root(prefab, "CasinoChandelierVisual");
            // The ceiling rose, the chain and the hub
            TableModelKit.Part(v, "Rose", PrimitiveType.Cylinder,
                new Vector3(0f, 0f - 0.04f / 2f, 0f),
                new Vector3(0.16f + 0.06f, 0.02f, 0.16f + 0.06f), Vector3.zero, iron);
            // The chain is 0.45 long and centred at −0.225, so it runs from the ceiling to the hub
            // at −0.45.
            TableModelKit.Part(v, "Chain", PrimitiveType.Cube,
                new Vector3(0f, 0f - 0.45f / 2f, 0f), new Vector3(0.022f, 0.4f + 0.05f, 0.022f),
                Vector3.zero, iron);
            TableModelKit.Part(v, "Hub", PrimitiveType.Sphere,
                new Vector3(0f, -0.45f, 0f), Vector3.one * 0.1f, Quaternion.identity, gold);
            // The ring and its gilt trim, half a metre below the hub
            float hubY = 0f - 0.45f;
            // The ring and the lantern loop below both use radius 0.55 at height hubY − 0.5 =
            // −0.95. Changing one without the other moves the lanterns off the ring.
            TableModelKit.MeshPart(v, "Ring", TableModelKit.Tube(TableModelKit.CircleOutline(0.55f, 48),
                hubY - 0.5f, 0.028f, 8, 1f), iron);
            TableModelKit.MeshPart(v, "RingTrim", TableModelKit.Tube(TableModelKit.CircleOutline(
                0.55f + 0.03f, 48), hubY - 0.5f, 0.008f, 6, 1f), gold);
            // Six lanterns set around it, every other point chained up to the hub
            for (int li = 0; li < 6; li++)
            {
                // li·π/3 steps 60 degrees at a time: 0, 60, …, 300.
                float a = li * Mathf.PI / 3f;
                Vector3 lantern = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.55f + Vector3.up * (hubY - 0.5f);
                // Only even indices get a chain, the points at 0, 120 and 240 degrees. That gives
                // three chains to the hub, spaced evenly.
                if (li % 2 == 0)
                    TableModelKit.Link(v, "RingChain", new Vector3(0f, hubY, 0f), lantern, 0.014f, iron);
                // This short chain runs from 0.01 to 0.13 below the ring point. The lantern's roof
                // top, at about 0.12 below, meets it.
                TableModelKit.Part(v, "LanternChain", PrimitiveType.Cube,
                    lantern + Vector3.down * 0.07f, new Vector3(0.01f, 0.12f, 0.01f),
                    Vector3.zero, iron);
                // Range and intensity 0 take Lantern's no-light branch. The six lanterns only glow
                // and flicker; the single ChandelierLight below does the lighting.
                Lantern(v, lantern + Vector3.down * 0.23f, 1.2f, 0f, 0f);
            }
            ((Component)TableModelKit.AddLight(v, "ChandelierLight",
                new Vector3(0f, hubY - 0.7f, 0f),
                new Color(1f, 0.74f, 0.42f), 13f, 2.3f)).gameObject.AddComponent<CandleFlicker>();
            // One collider round the ring
            TableModelKit.AddBox(v, "Collider", new Vector3(0f, hubY - 0.55f, 0f),
                new Vector3(1.3f, 0.45f, 1.3f));
            // NeverFalls is given the prefab itself, not the visual root v.
            TableModelKit.NeverFalls(prefab);
        }

        /// <summary>
        /// The cashier's cage. The counter front faces +z, with windows at x ±0.8. Bars stand at z
        /// 0.79, the back wall at −0.81, and the cage is 2.6 tall with a painted sign above.
        /// </summary>
        public static void BuildCage(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Materials();
            Transform v = TableModelKit.Root(prefab, "CasinoCageVisual");
            // windows drives the taller window bars and their sills and shelves, the scale and
            // coin tray, and the lanterns overhead. Index 0 is the left window and index 1 the
            // right.
            float[] windows = { -0.8f, 0.8f };
            // A local material, made anew on each build, used only for the fifth coin stack.
            Material silver = TableModelKit.Make(new Color(0.78f, 0.78f, 0.82f), null, 0.5f, 0.6f);
            // The counter body is centred at z 0.54 and is 0.62 deep, so its front face is at
            // 0.85. The trims, panels and shields stack just outside that face.
            float counterZ = 0.54f;

            // The counter: plinth, body, top and gilt trims along the front.
            TableModelKit.Part(v, "Plinth", PrimitiveType.Cube,
                new Vector3(0f, 0.04f, counterZ), new Vector3(3.26f, 0.08f, 0.68f),
                Vector3.zero, oak);
            // The counter is 0.99 tall and centred at 0.555, so it spans 0.06 to 1.05. The
            // 0.06-thick top then sits from 1.02 to 1.08, and 1.08 is the desk height used later.
            TableModelKit.Part(v, "Counter", PrimitiveType.Cube,
                new Vector3(0f, 0.555f, counterZ), new Vector3(3.2f, 0.99f, 0.62f),
                Vector3.zero, oakDark);
            TableModelKit.Part(v, "CounterTop", PrimitiveType.Cube,
                new Vector3(0f, 1.05f, counterZ + 0.04f), new Vector3(3.3f, 0.06f, 0.78f),
                Vector3.zero, oak);
            // The trims sit 0.012 in front of the counter's face at z 0.85.
            TableModelKit.Part(v, "CounterTrim", PrimitiveType.Cube,
                new Vector3(0f, 1.05f - 0.06f, counterZ + 0.62f / 2f + 0.012f),
                new Vector3(3.2f, 0.03f, 0.02f), Vector3.zero, gold);
            TableModelKit.Part(v, "CounterTrimLow", PrimitiveType.Cube,
                new Vector3(0f, 0.12f, counterZ + 0.62f / 2f + 0.012f),
                new Vector3(3.2f, 0.03f, 0.02f), Vector3.zero, gold);

            // Five panels on the counter's front, each with a red or blue shield.
            for (int pi = 0; pi < 5; pi++)
            {
                // pi − 2 centres the five panels on x = 0: −1.2, −0.6, 0, 0.6, 1.2. Even pi, the
                // two ends and the middle, get red shields; the other two get blue.
                float px = (pi - 2) * 0.6f;
                TableModelKit.Part(v, "Panel", PrimitiveType.Cube,
                    new Vector3(px, 0.58f, 0.858f), new Vector3(0.5f, 0.7f, 0.016f),
                    Vector3.zero, oak);
                // Each layer is slightly further forward than the one before: panel at 0.858,
                // shield at 0.872, boss at 0.88.
                TableModelKit.Part(v, "Shield", PrimitiveType.Cylinder,
                    new Vector3(px, 0.58f, 0.872f),
                    new Vector3(0.3f, 0.006f, 0.3f), new Vector3(90f, 0f, 0f),
                    pi % 2 == 0 ? red : blue);
                TableModelKit.Part(v, "ShieldBoss", PrimitiveType.Sphere,
                    new Vector3(px, 0.58f, 0.88f),
                    Vector3.one * 0.07f, Quaternion.identity, gold);
            }

            // Corner posts and the roof
            float sideX = 1.54f, cageHeight = 2.6f, barZ = 0.79f;
            // Four corner posts at x ±1.54 and z ±0.79, each the full 2.6 height.
            foreach (float bs in new[] {-1f, 1f})
                foreach (float bz in new[] {-0.79f, 0.79f})
                    TableModelKit.Part(v, "Post", PrimitiveType.Cube,
                        new Vector3(bs * sideX, cageHeight / 2f, bz),
                        new Vector3(0.12f, cageHeight, 0.12f), Vector3.zero, oakDark);
            // This middle post stands on the counter top at 1.05 and reaches the roof at 2.6. The
            // bar loop leaves x = 0 clear for it.
            TableModelKit.Part(v, "PostMiddle", PrimitiveType.Cube,
                new Vector3(0f, 1.05f + 1.55f / 2f, barZ), new Vector3(0.12f, 1.55f, 0.12f),
                Vector3.zero, oakDark);
            // The roof's underside is at 2.6. The cap above takes the top to 2.77, below the
            // sign's underside at 2.80.
            TableModelKit.Part(v, "Roof", PrimitiveType.Cube,
                new Vector3(0f, cageHeight + 0.12f / 2f, 0f),
                new Vector3(3.4f, 0.12f, 1.9f), Vector3.zero, oakDark);
            TableModelKit.Part(v, "RoofCap", PrimitiveType.Cube,
                new Vector3(0f, cageHeight + 0.12f + 0.05f / 2f, 0f),
                new Vector3(3.5f, 0.05f, 2f), Vector3.zero, oak);
            // The trim sits at z 0.962, just in front of the roof's front edge at 0.95.
            TableModelKit.Part(v, "RoofTrim", PrimitiveType.Cube,
                new Vector3(0f, 2.62f, 0.962f),
                new Vector3(3.4f, 0.03f, 0.02f), Vector3.zero, gold);
            foreach (float kn in new[] {-1f, 1f})
                TableModelKit.Part(v, "RoofKnob", PrimitiveType.Sphere,
                    new Vector3(kn * 1.72f, 2.8f, 0.97f),
                    Vector3.one * 0.14f, Quaternion.identity, gold);

            // The bars on the counter. Over each window they start higher, leaving a gap
            // above a brass sill, with a shelf for paying across.
            float counterGap = 1.08f;
            // All front bars end at 2.58, just under the roof at 2.6.
            float bartop = 2.58f;
            // barcen is 1.83, the middle of a full-height bar. Both bar rails are set 0.2 above
            // it, at 2.03.
            float barcen = (counterGap + bartop) / 2f;
            const float barstep = 0.14f;
            // The bound is 1.41 so that 1.4 still runs after twenty float additions of 0.14. There
            // are 21 candidates from −1.4 to 1.4; the one at about 0 is skipped for the middle
            // post.
            for (float xs = -1.4f; xs <= 1.41f; xs += barstep)
                if (Mathf.Abs(xs) >= 0.1f)
                {
                    // A bar counts as windowed when it is within 0.25 of either window centre.
                    // Near −0.8 that is −0.98, −0.84, −0.70 and −0.56, and the same four mirrored
                    // near 0.8.
                    bool windowed = false;
                    foreach (float gx in windows)
                        windowed |= Mathf.Abs(xs - gx) < 0.25f;
                    // A plain bar rises from 1.08 to 2.58, centred at 1.83 with a half-length of
                    // 0.75. A windowed bar starts at 1.50, leaving a 0.42 gap, so it is centred at
                    // 2.04 with a half-length of 0.54.
                    float rise = windowed ? counterGap + 0.42f : counterGap;
                    TableModelKit.Part(v, "Bar", PrimitiveType.Cylinder,
                        new Vector3(xs, (rise + bartop) / 2f, barZ), new Vector3(0.024f, (bartop - rise) / 2f, 0.024f),
                        Vector3.zero, iron);
                }
            // The rail is 2.96 long, reaching from −1.48 to 1.48 across the outermost bars at
            // ±1.4.
            TableModelKit.Part(v, "BarRail", PrimitiveType.Cube,
                new Vector3(0f, barcen + 0.2f, barZ), new Vector3(2.96f, 0.035f, 0.035f),
                Vector3.zero, iron);
            foreach (float gx in windows)
            {
                // The sill sits exactly at the raised bar start, 1.08 + 0.42, and is 0.56 wide to
                // span the four windowed bars, which run 0.42 centre to centre.
                TableModelKit.Part(v, "WindowSill", PrimitiveType.Cube,
                    new Vector3(gx, counterGap + 0.42f, barZ), new Vector3(0.56f, 0.035f, 0.05f),
                    Vector3.zero, gold);
                // The shelf sits at 1.09, just above the counter top. At z 0.83 it reaches across
                // the bar line at 0.79.
                TableModelKit.Part(v, "WindowShelf", PrimitiveType.Cube,
                    new Vector3(gx, 1.09f, 0.83f),
                    new Vector3(0.5f, 0.02f, 0.22f), Vector3.zero, oak);
            }

            // The sides: a low panel with a rail, bars above it.
            foreach (float sd in new[] {-1f, 1f})
            {
                // Each side's panel, rail and bars share the corner posts' x.
                float sx = sd * sideX;
                TableModelKit.Part(v, "SidePanel", PrimitiveType.Cube,
                    new Vector3(sx, 0.525f, 0f),
                    new Vector3(0.06f, 1.05f, 1.58f), Vector3.zero, oak);
                TableModelKit.Part(v, "SideRail", PrimitiveType.Cube,
                    new Vector3(sx, 1.05f, 0f),
                    new Vector3(0.1f, 0.05f, 1.58f), Vector3.zero, oakDark);
                // by runs from −0.65 by 0.14 steps while it stays at or under 0.66. That is ten
                // bars, the last at 0.61, each standing from the side rail at 1.05 up to 2.58.
                for (float by = -0.65f; by <= 0.66f; by += 0.14f)
                    TableModelKit.Part(v, "SideBar", PrimitiveType.Cylinder,
                        new Vector3(sx, (1.05f + bartop) / 2f, by),
                        new Vector3(0.024f, (bartop - 1.05f) / 2f, 0.024f),
                        Vector3.zero, iron);
                TableModelKit.Part(v, "SideBarRail", PrimitiveType.Cube,
                    new Vector3(sx, barcen + 0.2f, 0f), new Vector3(0.035f, 0.035f, 1.46f),
                    Vector3.zero, iron);
            }

            // The back wall, the door post and lintel, and the wall's shield.
            float wallL = -1.48f, wallR = 0.53f;
            // The wall spans x −1.48 to 0.53, so it is 2.01 wide and centred at −0.475. The
            // stretch from 0.53 to the right corner post is left as a doorway.
            TableModelKit.Part(v, "BackWall", PrimitiveType.Cube,
                new Vector3((wallL + wallR) / 2f, cageHeight / 2f, -0.81f),
                new Vector3(wallR - wallL, cageHeight, 0.06f), Vector3.zero, oak);
            // The door post stands just right of the wall's end, at 0.58.
            TableModelKit.Part(v, "DoorPost", PrimitiveType.Cube,
                new Vector3(wallR + 0.05f, cageHeight / 2f, -0.79f),
                new Vector3(0.1f, cageHeight, 0.12f), Vector3.zero, oakDark);
            // The lintel is centred at 0.58 + 0.475 = 1.055 and is 0.99 wide, covering x 0.56 to
            // 1.55. It hangs from 2.15 to 2.6, so the doorway is open below 2.15.
            TableModelKit.Part(v, "DoorLintel", PrimitiveType.Cube,
                new Vector3(wallR + 0.05f + 0.475f, 2.375f, -0.81f),
                new Vector3(0.99f, 0.45f, 0.08f), Vector3.zero, oakDark);
            TableModelKit.Part(v, "BackShield", PrimitiveType.Cylinder,
                new Vector3((wallL + wallR) / 2f, 1.75f, -0.775f),
                new Vector3(0.6f, 0.008f, 0.6f), new Vector3(90f, 0f, 0f), red);
            TableModelKit.Part(v, "BackShieldBoss", PrimitiveType.Sphere,
                new Vector3((wallL + wallR) / 2f, 1.75f, -0.765f),
                Vector3.one * 0.14f, Quaternion.identity, gold);

            // The sign over the cage: the painted cashier board in a gilt frame, on two posts.
            float signY = 3.06f;
            // 540 by 126 pixels has the same 4.29 aspect as the 1.8 by 0.42 sign quad, so the
            // painting is not stretched. PaintCashier's array must hold 540·126·4 bytes.
            Texture2D board = PaintedTexture(BoardPainter.PaintCashier(), 540, 126);
            TableModelKit.Part(v, "SignBack", PrimitiveType.Cube,
                new Vector3(0f, signY, 0.88f), new Vector3(1.9f, 0.52f, 0.06f),
                Vector3.zero, oakDark);
            // A Unity quad shows its face toward −z. The 180-degree yaw turns it to face out over
            // the counter, and shadows are turned off for the flat painted sheet.
            TableModelKit.Part(v, "Sign", PrimitiveType.Quad,
                new Vector3(0f, signY, 0.97f),
                new Vector3(1.8f, 0.42f, 1f), new Vector3(0f, 180f, 0f),
                TableModelKit.Make(Color.white, board, 0.08f)).GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
            // The top and bottom frame bars sit at ±0.235, just outside the sign quad's
            // half-height of 0.21.
            foreach (float gs in new[] {-1f, 1f})
                TableModelKit.Part(v, "SignFrame", PrimitiveType.Cube,
                    new Vector3(0f, signY + gs * 0.235f, 0.94f),
                    new Vector3(1.9f, 0.05f, 0.08f), Vector3.zero, gold);
            foreach (float hs in new[] {-1f, 1f})
                TableModelKit.Part(v, "SignFrame", PrimitiveType.Cube,
                    new Vector3(hs * 0.925f, signY, 0.94f),
                    new Vector3(0.05f, 0.42f, 0.08f), Vector3.zero, gold);
            // The sign posts span 2.73 to 2.87, from the roof cap's top to the sign back's
            // underside at 3.06 − 0.26 = 2.80.
            foreach (float xs in new[] {-0.6f, 0.6f})
                TableModelKit.Part(v, "SignPost", PrimitiveType.Cube,
                    new Vector3(xs, 2.8f, 0.88f),
                    new Vector3(0.06f, 0.14f, 0.06f), Vector3.zero, iron);

            // On the counter: a balance scale at the left window, a tray of coin stacks
            // at the right one, and the ledger between them.
            float deskY = 1.08f, deskZ = 0.45f;
            // deskY 1.08 is the top face of the counter top. deskZ 0.45 puts the desk items behind
            // the bars, inside the cage.
            Vector3 post = new Vector3(windows[0], deskY, deskZ);
            TableModelKit.Part(v, "ScaleFoot", PrimitiveType.Cylinder, post + new Vector3(0f, 0.012f, 0f),
                new Vector3(0.14f, 0.012f, 0.14f), Vector3.zero, bronze);
            TableModelKit.Part(v, "ScalePost", PrimitiveType.Cylinder, post + new Vector3(0f, 0.17f, 0f),
                new Vector3(0.022f, 0.16f, 0.022f), Vector3.zero, bronze);
            // The beam's left end is higher (0.34) than its right (0.30), so the scale reads as
            // tipped toward the right pan.
            TableModelKit.Link(v, "ScaleBeam", post + new Vector3(-0.17f, 0.34f, 0f),
                post + new Vector3(0.17f, 0.3f, 0f), 0.016f, bronze);
            foreach (float es in new[] {-1f, 1f})
            {
                // To match the tipped beam, the left pan hangs at 0.18 and the right, lower one at
                // 0.13. Each chain joins its beam end to its pan.
                float pan = es < 0f ? 0.18f : 0.13f;
                Vector3 hang = post + new Vector3(es * 0.17f, es < 0f ? 0.34f : 0.3f, 0f);
                TableModelKit.Link(v, "ScaleChain", hang, post + new Vector3(es * 0.17f, pan, 0f), 0.006f, iron);
                TableModelKit.Part(v, "ScalePan", PrimitiveType.Cylinder, post + new Vector3(es * 0.17f, pan, 0f),
                    new Vector3(0.13f, 0.006f, 0.13f), Vector3.zero, bronze);
            }
            // The coins sit at 0.155, just above the lower right pan at 0.13.
            TableModelKit.Part(v, "ScaleCoins", PrimitiveType.Cylinder, post + new Vector3(0.17f, 0.155f, 0f),
                new Vector3(0.06f, 0.02f, 0.06f), Vector3.zero, gold);
            // The tray goes at the right window, index 1, on the same desk line as the scale.
            Vector3 tray = new Vector3(windows[1], deskY, deskZ);
            TableModelKit.Part(v, "Tray", PrimitiveType.Cube, tray + new Vector3(0f, 0.008f, 0f),
                new Vector3(0.48f, 0.016f, 0.24f), Vector3.zero, oakDark);
            // stacks holds the heights. Each stack stands on the tray top at 0.016 with y scale
            // half its height, so all bottoms line up. Offsets (si − 2)·0.085 give x positions
            // −0.17 to 0.17. The last stack, si 4, is silver.
            float[] stacks = { 0.05f, 0.08f, 0.04f, 0.07f, 0.03f };
            for (int si = 0; si < stacks.Length; si++)
                TableModelKit.Part(v, "CoinStack", PrimitiveType.Cylinder,
                    tray + new Vector3((si - 2) * 0.085f, 0.016f + stacks[si] / 2f, 0f),
                    new Vector3(0.062f, stacks[si] / 2f, 0.062f), Vector3.zero, si == 4 ? silver : gold);
            // The ledger and its pages share a centre and a 12-degree yaw. The pages are slightly
            // smaller in every direction, so the cover shows around them.
            TableModelKit.Part(v, "Ledger", PrimitiveType.Cube,
                new Vector3(0f, deskY + 0.02f, deskZ),
                new Vector3(0.3f, 0.04f, 0.22f), new Vector3(0f, 12f, 0f),
                red);
            TableModelKit.Part(v, "LedgerPages", PrimitiveType.Cube,
                new Vector3(0f, deskY + 0.02f, deskZ),
                new Vector3(0.28f, 0.032f, 0.205f),
                new Vector3(0f, 12f, 0f), TableModelKit.Make(new Color(0.88f, 0.82f, 0.66f), null, 0.1f));

            // A lantern on a chain over each window; only the left one casts light.
            foreach (float cs in windows)
            {
                // The chain spans 2.37 to 2.59 and hangs from under the roof at 2.6.
                TableModelKit.Part(v, "LanternChain", PrimitiveType.Cube, new Vector3(cs, 2.48f, deskZ),
                    new Vector3(0.012f, 0.22f, 0.012f), Vector3.zero, iron);
                // Only x < 0 gets range 6, so only the left lantern casts light. The right one
                // passes 0 and only glows and flickers.
                Lantern(v, new Vector3(cs, 2.26f, deskZ), 1.2f,
                    cs < 0f ? 6f : 0f, 1.4f);
            }

            // A light in front of the sign.
            ((Component)TableModelKit.AddLight(v, "SignLight", new Vector3(0f, 2.7f, 1.75f), new Color(1f, 0.78f, 0.5f), 4f,
                1.1f)).gameObject.AddComponent<CandleFlicker>();

            // Colliders
            TableModelKit.AddBox(v, "ColliderCounter", new Vector3(0f, 0.525f, counterZ + 0.04f),
                new Vector3(3.3f, 1.11f, 0.78f));
            // This box runs from 1.05 to 2.6 across the whole front, including over the window
            // gaps.
            TableModelKit.AddBox(v, "ColliderBars", new Vector3(0f, 1.825f, barZ),
                new Vector3(3.2f, 1.55f, 0.1f));
            foreach (float cs in new[] {-1f, 1f})
                TableModelKit.AddBox(v, "ColliderSide", new Vector3(cs * sideX, cageHeight / 2f, 0f),
                    new Vector3(0.14f, cageHeight, 1.7f));
            // The back collider is 0.1 wider than the wall. The doorway beside it is left free of
            // any collider except the lintel box.
            TableModelKit.AddBox(v, "ColliderBack", new Vector3((wallL + wallR) / 2f, cageHeight / 2f, -0.81f),
                new Vector3(wallR - wallL + 0.1f, cageHeight, 0.1f));
            TableModelKit.AddBox(v, "ColliderLintel", new Vector3(wallR + 0.05f + 0.475f, 2.375f, -0.81f),
                new Vector3(0.95f, 0.45f, 0.1f));
            TableModelKit.AddBox(v, "ColliderRoof", new Vector3(0f, 2.68f, 0f),
                new Vector3(3.5f, 0.16f, 2f));

            // The CashierCage behaviour goes on the prefab itself, after all visuals and colliders
            // are in place.
            prefab.AddComponent<CashierCage>();
        }

        // A painted RGBA page, rows stored top-down, as a texture.
        static Texture2D PaintedTexture(byte[] rgba, int w, int h)
        {
            // The source is w·h RGBA bytes with rows stored top-down. A shorter array throws an
            // index error in the loop.
            Color32[] pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                // Unity textures store rows bottom-up, so texture row y reads source row h − 1 −
                // y. Texture row 0 therefore takes the painting's last row.
                int src = (h - 1 - y) * w * 4;
                // Each pixel advances src by 4 bytes. The source alpha byte is skipped and alpha
                // is forced to 255.
                for (int x = 0; x < w; x++, src += 4)
                    pixels[y * w + x] = new Color32(rgba[src], rgba[src + 1], rgba[src + 2], 255);
            }
            // The last argument asks for a mipmap chain. Together with trilinear filtering and
            // anisotropy 8 below, this keeps the lettering steady when seen at a slant.
            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, true);
            tex.SetPixels32(pixels);
            // Clamp stops edge texels bleeding in from the opposite side at the quad's borders.
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 8;
            // Apply uploads the pixels and builds the mipmaps. Without it the texture stays blank
            // on the GPU.
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// The bar counter: the counter runs from x −1.3 to 4.0 with its front facing +z. The rack
        /// and shelves stand behind it at z around −0.62, and the video-poker machines sit on the
        /// counter top.
        /// </summary>
        public static void BuildBar(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            Materials();
            Transform v = TableModelKit.Root(prefab, "CasinoBarVisual");
            // The machine x positions are listed right to left. The collider tiling at the end
            // relies on this descending order.
            float[] machines = { 3.45f, 2.25f };
            // counterMaterial and hornMaterial are made fresh on each build, each with its own
            // call to WoodTexture.
            Material counterMaterial = TableModelKit.Make(new Color(0.80f, 0.60f, 0.40f),
                TableModelKit.WoodTexture(), 0.18f);
            Material hornMaterial = TableModelKit.Make(new Color(0.88f, 0.82f, 0.66f),
                TableModelKit.WoodTexture(), 0.2f);
            // frontZ 0.775 is the counter body's front face, 0.5 + 0.55/2.
            float frontZ = 0.775f;

            // The counter, from floor to bar-top, with gilt trims along its front.
            TableModelKit.Part(v, "CounterBody", PrimitiveType.Cube,
                new Vector3(1.35f, 0.54f, 0.5f), new Vector3(5.3f, 1.08f, 0.55f),
                Vector3.zero, oakDark);
            // The top is 0.07 thick and centred at 1.11, so its surface is at 1.145, the value
            // later stored in stand.
            TableModelKit.Part(v, "CounterTop", PrimitiveType.Cube,
                new Vector3(1.35f, 1.11f, 0.54f), new Vector3(5.44f, 0.07f, 0.75f),
                Vector3.zero, counterMaterial);
            TableModelKit.Part(v, "CounterTrimTop", PrimitiveType.Cube,
                new Vector3(1.35f, 1.01f, frontZ + 0.012f),
                new Vector3(5.3f, 0.03f, 0.02f), Vector3.zero, gold);
            TableModelKit.Part(v, "CounterTrimBottom", PrimitiveType.Cube,
                new Vector3(1.35f, 0.1f, frontZ + 0.012f),
                new Vector3(5.3f, 0.03f, 0.02f), Vector3.zero, gold);

            // Ten panels on the front, their shields alternating red and blue.
            for (int pi = 0; pi < 10; pi++)
            {
                // (pi − 2)·0.52 gives the ten panels x positions from −1.04 to 3.64, inside the
                // counter's −1.3 to 4.0 span.
                float panelX = (pi - 2) * 0.52f;
                TableModelKit.Part(v, "Panel", PrimitiveType.Cube,
                    new Vector3(panelX, 0.55f, frontZ + 0.008f), new Vector3(0.44f, 0.66f, 0.016f),
                    Vector3.zero, oak);
                TableModelKit.Part(v, "Shield", PrimitiveType.Cylinder,
                    new Vector3(panelX, 0.58f, frontZ + 0.022f), new Vector3(0.26f, 0.006f, 0.26f),
                    new Vector3(90f, 0f, 0f),
                    pi % 2 == 0 ? red : blue);
                TableModelKit.Part(v, "ShieldBoss", PrimitiveType.Sphere,
                    new Vector3(panelX, 0.58f, frontZ + 0.03f), Vector3.one * 0.06f, Quaternion.identity, gold);
            }

            // The foot-rail: a brass rod along the front on bronze brackets.
            TableModelKit.Link(v, "FootRail", new Vector3(-1.25f, 0.2f, frontZ + 0.16f),
                new Vector3(3.95f, 0.2f, frontZ + 0.16f), 0.045f, gold);
            // Each bracket is a short link from the counter face at frontZ out 0.16 to the rail,
            // at six x positions along the rail's −1.25 to 3.95 length.
            foreach (float bracket in new[] { -1f, 0f, 1f, 1.9f, 2.85f, 3.9f })
                TableModelKit.Link(v, "RailBracket", new Vector3(bracket, 0.2f, frontZ),
                    new Vector3(bracket, 0.2f, frontZ + 0.16f), 0.03f, bronze);

            // Tankards and a drinking horn on the bar-top.
            float stand = 1.145f;
            // stand is the counter-top surface. Each tankard is 0.14 tall, so its centre sits 0.07
            // above it.
            foreach (float wx in new[] { -0.85f, -0.55f, 0.35f, 1.25f, 1.52f })
            {
                TableModelKit.Part(v, "Tankard", PrimitiveType.Cylinder,
                    new Vector3(wx, stand + 0.07f, 0.58f), new Vector3(0.1f, 0.07f, 0.1f), Vector3.zero,
                    oak);
                TableModelKit.Part(v, "TankardBand", PrimitiveType.Cylinder,
                    new Vector3(wx, stand + 0.1f, 0.58f),
                    new Vector3(0.106f, 0.012f, 0.106f), Vector3.zero, iron);
                TableModelKit.Part(v, "TankardHandle", PrimitiveType.Cube,
                    new Vector3(wx + 0.065f, stand + 0.07f, 0.58f), new Vector3(0.02f, 0.08f, 0.025f),
                    Vector3.zero, oak);
            }
            // at is the base point of the horn group on the bar-top.
            Vector3 at = new Vector3(0.8f, stand, 0.55f);
            TableModelKit.Part(v, "HornStand", PrimitiveType.Cube,
                at + new Vector3(0f, 0.03f, 0f), new Vector3(0.16f, 0.06f, 0.08f),
                Vector3.zero, oakDark);
            // The three links get thinner toward the tip: radius 0.075, then 0.055, then 0.03.
            // Each starts where the last ended, so the horn reads as one curved, tapering piece
            // with the gilt rim on its wide end.
            TableModelKit.Link(v, "Horn1", at + new Vector3(-0.12f, 0.1f, 0f),
                at + new Vector3(0.02f, 0.09f, 0f), 0.075f, hornMaterial);
            TableModelKit.Link(v, "Horn2", at + new Vector3(0.02f, 0.09f, 0f),
                at + new Vector3(0.12f, 0.14f, 0f), 0.055f, hornMaterial);
            TableModelKit.Link(v, "Horn3", at + new Vector3(0.12f, 0.14f, 0f),
                at + new Vector3(0.17f, 0.22f, 0f), 0.03f, hornMaterial);
            TableModelKit.Part(v, "HornRim", PrimitiveType.Sphere,
                at + new Vector3(-0.12f, 0.1f, 0f), Vector3.one * 0.085f, Quaternion.identity, gold);

            // A lantern on a post at the counter's west end.
            Vector3 post = new Vector3(-1.15f, stand, 0.5f);
            // The post is 0.28 tall and centred 0.14 up, so the lantern at +0.37 sits on its top.
            // The size-1 lantern's base is about 0.075 below the lantern centre.
            TableModelKit.Part(v, "LanternPost", PrimitiveType.Cube,
                post + new Vector3(0f, 0.14f, 0f), new Vector3(0.025f, 0.28f, 0.025f), Vector3.zero, oakDark);
            TableModelKit.Part(v, "LanternFoot", PrimitiveType.Cube,
                post + new Vector3(0f, 0.01f, 0f), new Vector3(0.1f, 0.02f, 0.1f), Vector3.zero, bronze);
            // This one is a lit lantern, range 6.
            Lantern(v, post + new Vector3(0f, 0.37f, 0f), 1f, 6f, 1.5f);

            // The rack behind the bar: two sides, a back, a top with a gilt trim, and two shelves.
            foreach (float ws in new[] { -1f, 1f })
                TableModelKit.Part(v, "RackSide", PrimitiveType.Cube,
                    new Vector3(1.35f + ws * 2.61f, 1.2f, -0.62f),
                    new Vector3(0.08f, 2.4f, 0.42f), Vector3.zero, oakDark);
            // The rack's back is at z −0.81, 0.04 thick. The sides at 1.35 ± 2.61 close its ends.
            TableModelKit.Part(v, "RackBack", PrimitiveType.Cube,
                new Vector3(1.35f, 1.2f, -0.81f), new Vector3(5.22f,
                    2.4f, 0.04f), Vector3.zero, oak);
            TableModelKit.Part(v, "RackTop", PrimitiveType.Cube,
                new Vector3(1.35f, 2.4f, -0.62f), new Vector3(5.38f, 0.08f, 0.5f),
                Vector3.zero, oakDark);
            TableModelKit.Part(v, "RackTopTrim", PrimitiveType.Cube,
                new Vector3(1.35f, 2.35f, -0.398f),
                new Vector3(5.3f, 0.025f, 0.02f), Vector3.zero, gold);
            // Shelf tops are at 0.445 and 1.345. The barrels rest on the lower one, and the upper
            // one's top is the value top below.
            foreach (float shelf in new[] { 0.42f, 1.32f })
                TableModelKit.Part(v, "Shelf", PrimitiveType.Cube,
                    new Vector3(1.35f, shelf, -0.62f), new Vector3(5.14f,
                        0.05f, 0.42f), Vector3.zero, counterMaterial);

            // The barrels on the lower shelf, lying on their sides.
            foreach (float ks in new[] { -0.8f, 0f, 0.8f, 1.6f, 2.4f, 3.2f }) {
                // Barrels are centred at 0.745. With a 0.58 diameter the lowest point is 0.455,
                // just above the lower shelf's surface at 0.445.
                Vector3 kp = new Vector3(ks, 0.745f, -0.62f);
                // A 90-degree turn about x lays the cylinder's axis along z, so each barrel's end
                // faces the room.
                Vector3 barrelS = new Vector3(90f, 0f, 0f);
                // The y scale of 0.19 is half the barrel's length along z, so its ends are at
                // ±0.19 from kp.
                TableModelKit.Part(v, "Barrel", PrimitiveType.Cylinder, kp, new Vector3(0.58f, 0.19f, 0.58f),
                    barrelS, oak);
                TableModelKit.Part(v, "BarrelBelly", PrimitiveType.Cylinder, kp, new Vector3(0.62f, 0.1f, 0.62f),
                    barrelS, oak);
                // Hoops sit 0.13 along the axis either side of centre, inside the 0.19
                // half-length.
                foreach (float hs in new[]{-0.13f, 0.13f}) {
                    TableModelKit.Part(v, "BarrelHoop", PrimitiveType.Cylinder, kp + new Vector3(0f, 0f, hs),
                        new Vector3(0.605f, 0.012f, 0.605f), barrelS, iron);
                }
                // The tap sits 0.21 along z, just beyond the barrel's front end at 0.19, and low
                // on the face.
                TableModelKit.Part(v, "BarrelTap", PrimitiveType.Cylinder, kp + new Vector3(0f, -0.14f, 0.21f),
                    new Vector3(0.03f, 0.04f, 0.03f), barrelS, bronze);
                // The chock's top is at 0.5, under the barrel's curve, so the barrel looks wedged
                // rather than floating.
                TableModelKit.Part(v, "BarrelChock", PrimitiveType.Cube, kp + new Vector3(0f, -0.27f, 0f),
                    new Vector3(0.4f, 0.05f, 0.3f), Vector3.zero, oakDark);
            }

            // The bottles, jugs, goblets, kegs, horns, cups and tankards on the upper shelf.
            Material green = TableModelKit.Make(new Color(0.13f, 0.34f, 0.19f), null, 0.75f, 0.1f);
            // The glass materials share high smoothness and differ only in colour.
            Material blueGlass = TableModelKit.Make(new Color(0.13f, 0.24f, 0.46f), null, 0.75f, 0.1f);
            Material amber = TableModelKit.Make(new Color(0.70f, 0.40f, 0.10f), null, 0.75f, 0.1f);
            Material wax = TableModelKit.Make(new Color(0.60f, 0.34f, 0.22f), TableModelKit.LeatherTexture(), 0.1f);
            Material cork = TableModelKit.Make(new Color(0.74f, 0.62f, 0.44f), null, 0.05f);
            // top is the upper shelf's surface. z is the shelf's front-to-back middle, slightly
            // toward the front of its −0.83 to −0.41 depth.
            float top = 1.345f, z = -0.6f;
            // element stands an upright cylinder of diameter d and height h with its base at ey.
            // The y scale h/2 sets the height, because Unity's cylinder is two units tall. The
            // items below stack pieces by adding each height to ey.
            Action<string, float, float, float, float, Material> element = (n, ex, ey, d, h, M) => {
                TableModelKit.Part(v, n, PrimitiveType.Cylinder, new Vector3(ex, ey + h / 2f, z), new Vector3(d, h / 2f, d),
                    Vector3.zero, M);
            };
            // One character per slot across the upper shelf. The loop below maps each character to
            // an item, and characters no branch names leave their slot empty.
            const string bottom = "BjGkAcHbJgtBkGaCjHb";
            // 'B' is green glass and 'b' blue; 'A' and 'a' are amber. 'B' and 'A' are the tall
            // form.
            Action<float, float, char> BOTTLE = (ex, ey, c) => {
                bool large = (c == 'B' || c == 'A'); Material M = c == 'B' ? green : c == 'b' ? blueGlass : amber;
                // The tall form is 0.085 wide and 0.2 tall with a 0.085 neck. Otherwise a bottle
                // is 0.11 wide, 0.13 tall ('a' is 0.1), with a 0.05 neck. Traced for 'B': body
                // 1.345 to 1.545, shoulder to 1.57, neck to 1.655, cork to 1.673.
                float d = large ? 0.085f : 0.11f, h = large ? 0.2f : (c == 'a' ? 0.1f : 0.13f);
                float neck = large ? 0.085f : 0.05f;
                element("Bottle", ex, ey, d, h, M);
                element("BottleShoulder", ex, ey + h, d * 0.62f, 0.025f, M);
                element("BottleNeck", ex, ey + h + 0.025f, 0.034f, neck, M);
                element("Cork", ex, ey + h + 0.025f + neck, 0.03f, 0.018f, cork);
            };
            // 'j' takes the leather-textured wax material; any other character that reaches here
            // ('J') takes bronze.
            Action<float, float, char> JUG = (ex, ey, c) => {
                Material M = c == 'j' ? wax : bronze;
                element("Jug", ex, ey, 0.13f, 0.17f, M);
                element("JugNeck", ex, ey + 0.17f, 0.075f, 0.05f, M);
                element("JugLip", ex, ey + 0.22f, 0.095f, 0.014f, M);
                // The handle is a cube offset 0.078 to −x, just outside the 0.13-wide body.
                TableModelKit.Part(v, "JugHandle", PrimitiveType.Cube, new Vector3(ex - 0.078f, ey + 0.13f, z),
                    new Vector3(0.02f, 0.12f, 0.025f), Vector3.zero, M);
            };
            // 'G' is one gold goblet at full size. Anything else ('g') is a pair of iron goblets
            // at 0.75 scale.
            Action<float, float, char> GOBLET = (ex, ey, c) => {
                Material M = c == 'G' ? gold : iron;
                float s = c == 'G' ? 1f : 0.75f;
                // new float[1] holds a single 0, so 'G' builds one goblet at ex. The other case
                // builds two, 0.05 either side.
                foreach (float off in c == 'G' ? new float[1] : new[] { -0.05f, 0.05f }) {
                    element("GobletFoot", ex + off, ey, 0.07f * s, 0.01f, M);
                    element("GobletStem", ex + off, ey + 0.01f, 0.018f * s, 0.07f * s, M);
                    element("GobletBowl", ex + off, ey + 0.01f + 0.07f * s, 0.085f * s, 0.075f * s, M);
                }
            };
            // Unlike the barrels below, the keg stands upright. Its belly and hoops are stacked
            // with element from its base.
            Action<float, float, char> KEG = (ex, ey, c) => {
                element("Keg", ex, ey, 0.17f, 0.22f, oak);
                element("KegBelly", ex, ey + 0.055f, 0.185f, 0.11f, oak);
                element("KegHoop", ex, ey + 0.035f, 0.18f, 0.014f, iron);
                element("KegHoop", ex, ey + 0.17f, 0.18f, 0.014f, iron);
                // The tap is turned 90 degrees about x to point along z, 0.1 forward of the keg's
                // centre line.
                TableModelKit.Part(v, "KegTap", PrimitiveType.Cylinder,
                    new Vector3(ex, ey + 0.06f, z + 0.1f), new Vector3(0.022f, 0.03f, 0.022f),
                    new Vector3(90f, 0f, 0f), bronze);
            };
            // A smaller copy of the bar-top horn: same three tapering links and gilt rim, set on
            // its own stand.
            Action<float, float, char> HORN = (ex, ey, c) => {
                Vector3 shome = new Vector3(ex, ey, z);
                TableModelKit.Part(v, "HornStand", PrimitiveType.Cube,
                    shome + new Vector3(0f, 0.05f / 2f, 0f), new Vector3(0.12f, 0.05f, 0.07f),
                    Vector3.zero, oakDark);
                TableModelKit.Link(v, "Horn1", shome + new Vector3(-0.09f, 0.085f, 0f),
                    shome + new Vector3(0.02f, 0.075f, 0f), 0.06f, hornMaterial);
                TableModelKit.Link(v, "Horn2", shome + new Vector3(0.02f, 0.075f, 0f),
                    shome + new Vector3(0.09f, 0.12f, 0f), 0.042f, hornMaterial);
                TableModelKit.Link(v, "Horn3", shome + new Vector3(0.09f, 0.12f, 0f),
                    shome + new Vector3(0.12f, 0.18f, 0f), 0.022f, hornMaterial);
                TableModelKit.Part(v, "HornRim", PrimitiveType.Sphere,
                    shome + new Vector3(-0.09f, 0.085f, 0f), Vector3.one * 0.068f,
                    Quaternion.identity, gold);
            };
            // 'c' stacks three cups. Each is raised 0.045 while 0.055 tall, so they overlap by
            // 0.01, and each is 0.006 narrower than the one below; the middle cup uses
            // counterMaterial. Any other character ('C') gives two horn cups side by side.
            Action<float, float, char> CUPS = (ex, ey, c) => {
                if (c == 'c')
                    for (int si = 0; si < 3; si++)
                        element("Cup", ex, ey + si * 0.045f, 0.085f - si * 0.006f, 0.055f, si == 1 ? counterMaterial : oak);
                else
                    foreach (float nx in new[] { -0.05f, 0.05f })
                        element("Cup", ex + nx, ey, 0.075f, 0.085f, hornMaterial);
            };
            // This shelf tankard matches the bar-top one, but its band is taller (0.024).
            Action<float, float, char> TANKARD = (ex, ey, c) => {
                element("Tankard", ex, ey, 0.1f, 0.14f, oak);
                element("TankardBand", ex, ey + 0.09f, 0.106f, 0.024f, iron);
                TableModelKit.Part(v, "TankardHandle", PrimitiveType.Cube,
                    new Vector3(ex + 0.065f, ey + 0.07f, z), new Vector3(0.02f, 0.08f, 0.025f),
                    Vector3.zero, oak);
            };

            // Nineteen characters make nineteen slots, 0.26 apart from x −1.04 to 3.64, inside the
            // rack's sides at −1.26 and 3.96.
            for (int slot = 0; slot < bottom.Length; slot++)
            {
                char c = bottom[slot];
                // For example, slot 0 ('B') is at −1.04, and slot 18 ('b') is at −1.04 + 18·0.26 =
                // 3.64.
                float ex = -1.04f + slot * 0.26f;
                // These characters are named only to be skipped. They leave a gap, the same as a
                // character no branch names.
                if (c == 'D' || c == 'E' || c == 'F' || c == 'I' || c == 'd' || c == 'e' || c == 'f' || c == 'h' || c == 'i')
                    continue;
                else if (c == 'A' || c == 'B' || c == 'a' || c == 'b')
                    BOTTLE(ex, top, c);
                else if (c == 'J' || c == 'j')
                    JUG(ex, top, c);
                else if (c == 'G' || c == 'g')
                    GOBLET(ex, top, c);
                else if (c == 'k')
                    KEG(ex, top, c);
                else if (c == 'H')
                    HORN(ex, top, c);
                else if (c == 'C' || c == 'c')
                    CUPS(ex, top, c);
                else if (c == 't')
                    TANKARD(ex, top, c);
            }

            // The mural across the rack's back, above the upper shelf, in a gilt frame.
            {
                // muralZ is 0.06 in front of the rack back. The mural spans 1.7375 to 2.3175,
                // between the upper shelf and the rack top's underside at 2.36.
                float back = -0.79f, muralY = 2.0275f, muralZ = back + 0.06f;
                // The 2008 by 232 mural texture has an aspect of about 8.66, matching the quad's
                // 5.02 by 0.58, so the painting is not stretched.
                Material paint = TableModelKit.Make(Color.white, MuralTexture(), 0.05f);
                // The quad is turned 180 degrees like the cage sign, so its face points out toward
                // the counter. It casts no shadow.
                TableModelKit.Part(v, "Mural", PrimitiveType.Quad,
                    new Vector3(1.35f, muralY, muralZ),
                    new Vector3(5.02f, 0.58f, 1f), new Vector3(0f, 180f, 0f), paint)
                    .GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
                // The top and bottom bars are offset ±0.302, just past the mural's 0.29
                // half-height. The side bars below are offset ±2.522, just past its 2.51
                // half-width.
                foreach (float es in new[] {-1f, 1f})
                    TableModelKit.Part(v, "MuralFrame", PrimitiveType.Cube,
                        new Vector3(1.35f, muralY + es * 0.302f, back + 0.035f),
                        new Vector3(5.07f, 0.025f, 0.07f), Vector3.zero, gold);
                foreach (float es in new[] {-1f, 1f})
                    TableModelKit.Part(v, "MuralFrame", PrimitiveType.Cube,
                        new Vector3(1.35f + es * 2.522f, muralY, back + 0.035f),
                        new Vector3(0.025f, 0.58f, 0.07f), Vector3.zero, gold);
            }

            // The video-poker machines on the bar-top, a seat in front of each.
            Vector3[] seats = new Vector3[machines.Length];
            // mi is passed to BuildMachine with each machine's x. seats[mi] keeps the same order,
            // so seat and machine indices match.
            for (int mi = 0; mi < machines.Length; mi++)
            {
                VideoPokerModel.BuildMachine(v, mi, machines[mi], stand, 0.6f, oak, oakDark, gold, bronze);
                // Each seat is on the floor, 0.65 in front of the counter's face.
                seats[mi] = new Vector3(machines[mi], 0f, frontZ + 0.65f);
            }
            // Every seat is built in one call, with the seat positions collected above.
            TableSeats.Build(prefab, null, 0f, new Color(0.5f, 0.08f, 0.1f), true, null, seats, 0f, null);

            // A lantern on a post between the machines.
            {
                // This lantern post stands halfway between the two machines, at x 2.85.
                Vector3 bcenter = new Vector3((machines[0] + machines[1]) / 2f, stand, 0.5f);
                TableModelKit.Part(v, "LanternPost", PrimitiveType.Cube,
                    bcenter + new Vector3(0f, 0.14f, 0f), new Vector3(0.025f, 0.28f, 0.025f),
                    Vector3.zero, oakDark);
                TableModelKit.Part(v, "LanternFoot", PrimitiveType.Cube,
                    bcenter + new Vector3(0f, 0.01f, 0f), new Vector3(0.1f, 0.02f, 0.1f),
                    Vector3.zero, bronze);
                Lantern(v, bcenter + new Vector3(0f, 0.37f, 0f), 1f, 6f, 1.5f);
            }

            // Colliders: the open counter, one box per machine, and the rack.
            float counterEnd = machines[machines.Length - 1] - 0.45f, counterHeight = 1.15f;
            // counterEnd is the last (leftmost) machine's x minus 0.45, which is 1.8. The counter
            // box spans x −1.37 to 1.8: centre 0.215, width 3.17. Its 1.15 height reaches the
            // counter-top surface.
            TableModelKit.AddBox(v, "ColliderCounter", new Vector3((-1.37f + counterEnd) / 2f, counterHeight / 2f, 0.54f),
                new Vector3(counterEnd + 1.3f + 0.07f, counterHeight, 0.75f));
            // The machine boxes tile the rest of the counter without gaps. Box p runs from the
            // midpoint with its left neighbour, or counterEnd for the last, to the midpoint with
            // its right neighbour, or 4.07 for the first. For {3.45, 2.25} that gives 2.85–4.07
            // and 1.8–2.85.
            for (int p = 0; p < machines.Length; p++) {
                // This midpoint arithmetic only tiles correctly while machines stays in descending
                // x order.
                float lo = p == machines.Length - 1 ? counterEnd : (machines[p] + machines[p + 1]) / 2f;
                float hi = p == 0 ? 4.07f : (machines[p] + machines[p - 1]) / 2f;
                TableModelKit.AddBox(v, "PokerMachine" + p,
                    new Vector3((lo + hi) / 2f, (counterHeight + 0.82f) / 2f, 0.57f),
                    new Vector3(hi - lo, counterHeight + 0.82f, 0.81f));
            }
            // One box covers the rack's full 5.38 width and 2.48 height, shelves and contents
            // included.
            TableModelKit.AddBox(v, "ColliderRack", new Vector3(1.35f, 1.2f, -0.62f),
                new Vector3(5.38f, 2.48f, 0.46f));
            // Both behaviours go on the prefab root, after seats and colliders exist.
            prefab.AddComponent<VideoPokerBar>();
            prefab.AddComponent<VideoPokerVisuals>();
        }

        // The lounge: a curved leather banquette round a pedestal table holding a humidor,
        // an ashtray with a smoking cigar, loose cigars, a cutter, two cups and a lantern.
        public static void BuildLounge(GameObject prefab) {
            // The cigar lounge, centred on the table at the origin. Angles follow (sin, 0, cos),
            // so 0 degrees points along +z.
            TableModelKit.Strip(prefab);
            Materials();
            Transform v = TableModelKit.Root(prefab, "CasinoLoungeVisual");
            // These lounge materials are created on each build, not shared through Materials.
            Material leather = TableModelKit.Make(new Color(0.36f, 0.12f, 0.09f), TableModelKit.LeatherTexture(), 0.38f);
            Material seam = TableModelKit.Make(new Color(0.24f, 0.08f, 0.06f), TableModelKit.LeatherTexture(), 0.34f);
            Material tobacco = TableModelKit.Make(new Color(0.34f, 0.2f, 0.1f), TableModelKit.LeatherTexture(), 0.12f);
            // The ember uses the same glowing maker as the lanterns, with an HDR colour above 1
            // for its glow.
            Material ember = TableModelKit.Glowing(new Color(1f, 0.5f, 0.2f), new Color(2.2f, 0.9f, 0.3f));
            Material white = TableModelKit.Make(new Color(0.62f, 0.6f, 0.58f), null, 0.05f);
            // Every swept band runs from 45 to 315 degrees, a 270-degree curve. That leaves a
            // 90-degree opening centred on +z as the way in to the table.
            TableModelKit.MeshPart(v, "Plinth", TableModelKit.Sweep(TableModelKit.RoundedSection(
                0.98f, 1.73f, 0f, 0.14f, 0.02f, 2), 45f, 315f, 54, 1.2f), oakDark);
            TableModelKit.MeshPart(v, "Seat", TableModelKit.Sweep(TableModelKit.RoundedSection(
                0.93f, 1.58f, 0.12f, 0.46f, 0.08f, 4), 45f, 315f, 54, 1.6f), leather);
            TableModelKit.MeshPart(v, "Back", TableModelKit.Sweep(TableModelKit.RoundedSection(
                1.48f, 1.76f, 0.16f, 1f, 0.12f, 4), 45f, 315f, 54, 1.6f), seam);
            TableModelKit.MeshPart(v, "PlinthTrim", TableModelKit.Sweep(TableModelKit.RoundedSection(
                1.725f, 1.745f, 0.12f, 0.15f, 0.008f, 2), 45f, 315f, 54, 1f), gold);
            // Arms sit at both ends of the sweep, 45 and 315 degrees, to close off the opening's
            // sides.
            foreach (float ds in new[] { 45f, 315f }) {
                float deg = ds * Mathf.Deg2Rad;
                // dv is the radial direction at that angle, so distances along it are radii from
                // the table's centre.
                Vector3 dv = new Vector3(Mathf.Sin(deg), 0f, Mathf.Cos(deg));
                TableModelKit.Link(v, "Arm", dv * 0.95f + Vector3.up * 0.59f,
                    dv * 1.72f + Vector3.up * 0.59f,
                    0.22f, seam);
                TableModelKit.Part(v, "ArmBoss", PrimitiveType.Sphere,
                    dv * 0.92f + Vector3.up * 0.59f,
                    Vector3.one * 0.11f, Quaternion.identity, gold);
                // A short upright at radius 1.03 holds each arm up from 0.1 to 0.56.
                TableModelKit.Link(v, "ArmPost",
                    dv * 1.03f + Vector3.up * 0.1f,
                    dv * 1.03f + Vector3.up * 0.56f,
                    0.16f, seam);
            }
            // Two rows of gilt buttons on the back.
            for (float a = 54f; a < 311f; a += 13.5f)
            {
                // a runs from 54 by 13.5-degree steps while under 311, giving twenty columns, the
                // last at 310.5. That stays 9 degrees inside the arms at 45 and 315.
                float rad = a * Mathf.Deg2Rad;
                Vector3 oLocal = new Vector3(Mathf.Sin(rad), 0f, Mathf.Cos(rad));
                // The upper row, at 0.84, is set 0.012 further out than the lower one, at radius
                // 1.498 instead of 1.486.
                foreach (float by in new[] { 0.64f, 0.84f })
                    TableModelKit.Part(v, "Button", PrimitiveType.Sphere,
                        oLocal * (1.486f + (by > 0.8f ? 0.012f : 0f)) + Vector3.up * by,
                        Vector3.one * 0.035f,
                        Quaternion.identity, gold);
            }
            TableModelKit.Part(v, "TableFoot", PrimitiveType.Cylinder,
                new Vector3(0f, 0.03f, 0f), new Vector3(0.62f, 0.03f, 0.62f),
                Vector3.zero, oakDark);
            TableModelKit.Part(v, "TableStem", PrimitiveType.Cylinder,
                new Vector3(0f, 0.22f, 0f), new Vector3(0.2f, 0.19f, 0.2f),
                Vector3.zero, oak);
            TableModelKit.Part(v, "TableStemBand", PrimitiveType.Cylinder,
                new Vector3(0f, 0.22f, 0f), new Vector3(0.23f, 0.02f, 0.23f),
                Vector3.zero, gold);
            // The top is 0.05 thick at 0.415, so its surface is at 0.44. The humidor, ashtray and
            // cups all rest at that height.
            TableModelKit.Part(v, "TableTop", PrimitiveType.Cylinder,
                new Vector3(0f, 0.415f, 0f), new Vector3(1f, 0.025f, 1f),
                Vector3.zero, oakDark);
            TableModelKit.Part(v, "TableRim", PrimitiveType.Cylinder,
                new Vector3(0f, 0.41f, 0f), new Vector3(1.03f, 0.012f, 1.03f),
                Vector3.zero, gold);
            // Lays one cigar at a point, turned by yaw and raised by tilt. Only a lit cigar gets
            // ash and an ember.
            Action<Vector3, float, float, bool> cigar = (at, yaw, tilt, lit) => {
                // Rolling by 90 − tilt about z turns the cylinder's axis from vertical to
                // horizontal when tilt is 0. A positive tilt lifts the far end. The yaw is applied
                // after the roll and turns it about the vertical.
                Quaternion o = Quaternion.Euler(0f, yaw, 0f) * Quaternion.Euler(0f, 0f, 90f - tilt);
                // dir is the cigar's axis in root space. The band sits 0.022 back from centre
                // along it, the ash 0.071 forward, just past the 0.065 half-length, and the ember
                // 0.062 forward, just inside it.
                Vector3 dir = o * Vector3.up;
                TableModelKit.Part(v, "Cigar", PrimitiveType.Cylinder,
                    at, new Vector3(0.022f, 0.065f, 0.022f), o, tobacco);
                TableModelKit.Part(v, "CigarBand", PrimitiveType.Cylinder,
                    at - dir * 0.022f, new Vector3(0.0235f, 0.008f, 0.0235f),
                    o, gold);
                // Unlit cigars stop here, with only body and band.
                if (!lit) return;
                TableModelKit.Part(v, "CigarAsh", PrimitiveType.Cylinder,
                    at + dir * 0.071f, new Vector3(0.021f, 0.007f, 0.021f),
                    o, white);
                TableModelKit.Part(v, "CigarEmber", PrimitiveType.Sphere,
                    at + dir * 0.062f, Vector3.one * 0.026f,
                    Quaternion.identity, ember);
            };
            // box is the humidor's base point on the table top, and bx its 20-degree yaw.
            Vector3 box = new Vector3(-0.1f, 0.44f, -0.08f);
            Quaternion bx = Quaternion.Euler(0f, 20f, 0f);
            // BX takes a point in the humidor's own frame, yaws it with bx and adds box. So every
            // humidor part turns with the box as one piece.
            Func<Vector3, Vector3> BX = (v0) => box + bx * v0;
            TableModelKit.Part(v, "HumidorBase", PrimitiveType.Cube,
                BX(new Vector3(0f, 0.035f, 0f)), new Vector3(0.34f, 0.07f, 0.22f), bx, oak);
            TableModelKit.Part(v, "HumidorLining", PrimitiveType.Cube,
                BX(new Vector3(0f, 0.066f, 0f)), new Vector3(0.31f, 0.012f, 0.19f), bx, red);
            // The lid is at the box's back edge (local z −0.145, behind the base's 0.11
            // half-depth) and is leaned back 18 degrees to stand open.
            TableModelKit.Part(v, "HumidorLid", PrimitiveType.Cube,
                BX(new Vector3(0f, 0.155f, -0.145f)), new Vector3(0.34f, 0.2f, 0.02f),
                bx * Quaternion.Euler(-18f, 0f, 0f)
                , oak);
            TableModelKit.Part(v, "HumidorLidLining", PrimitiveType.Cube,
                BX(new Vector3(0f, 0.155f, -0.132f)), new Vector3(0.3f, 0.16f, 0.006f),
                bx * Quaternion.Euler(-18f, 0f, 0f)
                , red);
            TableModelKit.Part(v, "HumidorClasp", PrimitiveType.Cube,
                BX(new Vector3(0f, 0.045f, 0.113f)), new Vector3(0.05f, 0.03f, 0.01f),
                bx, gold);
            // Nine cigars 0.029 apart, local x −0.115 to 0.117, fill the lining's 0.31 width.
            for (int ci = 0; ci < 9; ci++)
            {
                Vector3 p = BX(new Vector3(-0.115f + ci * 0.029f, 0.083f, 0f));
                // A 90-degree turn about x, after the box's yaw, lays each cigar along the box's
                // depth. The band is offset 0.03 toward the front along that axis.
                Quaternion rx = bx * Quaternion.Euler(90f, 0f, 0f);
                TableModelKit.Part(v, "Cigar", PrimitiveType.Cylinder,
                    p, new Vector3(0.024f, 0.075f, 0.024f), rx, tobacco);
                TableModelKit.Part(v, "CigarBand", PrimitiveType.Cylinder,
                    p + bx * new Vector3(0f, 0f, 0.03f),
                    new Vector3(0.0255f, 0.008f, 0.0255f), rx, gold);
            }
            // ash is the ashtray's base on the table surface. The tray, rim and well are stacked
            // 0.008, 0.02 and 0.024 above it.
            Vector3 ash = new Vector3(0.24f, 0.44f, 0.14f);
            TableModelKit.Part(v, "Ashtray", PrimitiveType.Cylinder,
                ash + Vector3.up * 0.008f, new Vector3(0.17f, 0.008f, 0.17f),
                Vector3.zero, bronze);
            TableModelKit.Part(v, "AshtrayRim", PrimitiveType.Cylinder,
                ash + Vector3.up * 0.02f, new Vector3(0.19f, 0.006f, 0.19f),
                Vector3.zero, bronze);
            TableModelKit.Part(v, "AshtrayWell", PrimitiveType.Cylinder,
                ash + Vector3.up * 0.024f, new Vector3(0.14f, 0.004f, 0.14f),
                Vector3.zero, white);
            // The lit cigar rests on the ashtray rim, yawed 35 degrees and tilted up 12.
            Vector3 smoker = ash + new Vector3(-0.045f, 0.045f, 0.02f);
            cigar(smoker, 35f, 12f, true);
            // The rotation repeats the cigar's own: 35-degree yaw, and a 78-degree roll, which is
            // 90 − 12. So the smoke starts 0.075 out along the cigar's axis, just beyond its ash.
            // Changing the cigar's yaw or tilt needs the same change here.
            CigarSmoke.Build(v, smoker + Quaternion.Euler(0f, 35f, 0f) * Quaternion.Euler(0f, 0f, 78f) * Vector3.up * 0.075f);
            // Two unlit cigars lie flat on the table (tilt 0). Their centres are at 0.452, one
            // cigar radius above the surface.
            cigar(new Vector3(-0.22f, 0.452f, 0.24f), -25f, 0f, false);
            cigar(new Vector3(-0.15f, 0.452f, 0.28f), -40f, 0f, false);
            TableModelKit.Part(v, "Cutter", PrimitiveType.Cube,
                new Vector3(0.05f, 0.446f, 0.3f), new Vector3(0.07f, 0.008f, 0.04f), new Vector3(0f, 30f, 0f), iron);
            foreach (float vs in new[] { -1f, 1f }) {
                // vs −1 places a cup at (−0.22, 0.44, −0.36) and vs 1 at (0.34, 0.44, −0.16).
                Vector3 cupAt = new Vector3(0.28f * vs + 0.06f, 0.44f, -0.26f + 0.1f * vs);
                TableModelKit.Part(v, "Cup", PrimitiveType.Cylinder,
                    cupAt + Vector3.up * 0.045f, new Vector3(0.075f, 0.045f, 0.075f)
                    , Vector3.zero, gold);
            }
            // This table lantern is lit, range 6.
            Lantern(v, new Vector3(0.06f, 0.56f, 0f),
                1.0f, 6f, 1.4f);
            // Six seat angles, 45 degrees apart, each 22.5 degrees in from the arms at 45 and 315.
            float[] bm = new float[] { 67.5f, 112.5f, 157.5f, 202.5f, 247.5f, 292.5f };
            TableSeats.BuildPlain(prefab, bm, 1.255f, 0.46f, 0.98f, 0.65f, "Cigar Lounge");
            // Colliders along the banquette's back.
            for (float ja = 60f; ja < 315f; ja += 30f) {
                // ja runs 60, 90, … 300: nine boxes around the banquette's back.
                float rad = ja * Mathf.Deg2Rad;
                Vector3 towards = new Vector3(Mathf.Sin(rad), 0f, Mathf.Cos(rad));
                // AddBox is called everywhere with only a position and a size, so these rotated
                // boxes are made by hand on the same PieceLayer.
                GameObject back = new GameObject("ColliderBack") { layer = TableModelKit.PieceLayer };
                back.transform.SetParent(v, false);
                back.transform.localPosition = towards * 1.62f + Vector3.up * 0.5f;
                // LookRotation points each box's local z outward, so its 0.28 depth lies across
                // the back and its 0.95 width runs along it.
                back.transform.localRotation = Quaternion.LookRotation(towards);
                // At radius 1.62, neighbouring boxes 30 degrees apart are 2·1.62·sin 15° ≈ 0.84
                // apart. That is less than the 0.95 width, so they overlap and leave no gaps.
                back.AddComponent<BoxCollider>().size = new Vector3(0.95f, 1f, 0.28f);
            }
            // The table box reaches the 0.44 surface but is 0.72 across, narrower than the 1-unit
            // top.
            TableModelKit.AddBox(v, "ColliderTable",
                new Vector3(0f, 0.22f, 0f),
                new Vector3(0.72f, 0.44f, 0.72f));
        }

        // The mural painting as a texture.
        static Texture2D MuralTexture()
        {
            // Paint must return 2008·232·4 bytes, in top-down rows like PaintedTexture's input.
            // The loop below does the same flip.
            byte[] rgba = MuralPainter.Paint();
            // These sizes must match what MuralPainter.Paint fills. A shorter array throws an
            // index error in the loop.
            int w = 2008, h = 232;
            Color32[] pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                // s points at the source row mirrored top to bottom, because Unity's texture rows
                // run bottom-up.
                int s = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++, s += 4)
                    pixels[y * w + x] = new Color32(rgba[s], rgba[s + 1], rgba[s + 2], 255);
            }
            // Mipmaps, trilinear filtering and anisotropy 8 keep the long mural steady when seen
            // from an angle along the bar.
            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, true);
            tex.SetPixels32(pixels);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 8;
            tex.Apply();
            return tex;
        }

        // A carpet runner, 1.5 by 3 metres, lying flat on the floor.
        public static void BuildCarpet(GameObject prefab)
        {
            // The carpet is a flat prefab, so it has no lights and no behaviour component.
            TableModelKit.Strip(prefab);
            Materials();
            Transform v = TableModelKit.Root(prefab, "CasinoCarpetVisual");
            // A new carpet texture, and a new material around it, is generated on every build.
            Material fabric = TableModelKit.Make(Color.white, CarpetTexture(), 0.05f);
            // The slab is 0.02 thick, with its top at 0.02. It casts no shadow, since it lies flat
            // on the floor.
            TableModelKit.Part(v, "Carpet", PrimitiveType.Cube,
                new Vector3(0f, 0.01f, 0f), new Vector3(1.5f,
                    0.02f, 3f), Vector3.zero, fabric)
                .GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
            // The collider matches the slab exactly.
            TableModelKit.AddBox(v, "Collider", new Vector3(0f, 0.01f, 0f),
                new Vector3(1.5f, 0.02f, 3f));
        }

        // The runner's weave: crimson with dark and gold border bands and a row of diamond
        // medallions down the middle, lightly mottled with noise.
        static Texture2D CarpetTexture() {
            // The texture is 128 by 256, the same 1:2 ratio as the 1.5 by 3 runner, so the pattern
            // is not stretched.
            const int w = 128, h = 256;
            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, true);
            Color crimson = new Color(0.46f, 0.07f, 0.08f), dark = new Color(0.30f, 0.04f, 0.05f),
                  gold = new Color(0.86f, 0.64f, 0.24f);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) {
                    // edge is the pixel's distance in pixels to the nearest border. All the bands
                    // and the medallion field are chosen by it.
                    int edge = Mathf.Min(Mathf.Min(x, w - 1 - x), Mathf.Min(y, h - 1 - y));
                    Color c = crimson;
                    // Going inward: 0–3 dark, 4–7 crimson, 8–10 gold, 11–16 dark, 17–18 gold,
                    // 19–25 crimson. From 26 on is the medallion field, x 26–101 and y 26–229.
                    if (edge < 4) c = dark; // the edge
                    else if (edge >= 8 && edge < 11) c = gold; // the outer gold band
                    else if (edge >= 11 && edge < 17) c = dark; // the dark band
                    else if (edge >= 17 && edge < 19) c = gold; // the inner gold band
                    else if (edge >= 26) {
                        // Each medallion is a diamond: dx + dy < 1, centred on x 64, 15 pixels
                        // half-wide and 13 rows half-tall. It repeats every 32 rows, centred where
                        // y mod 32 is 16.
                        float dx = Mathf.Abs(x - w / 2) / 15f, dy = Mathf.Abs(y % 32 - 16f) / 13f, d = dx + dy;
                        // Traced at y ≡ 16: x 64 gives d 0 and a dark core. x 76 gives d 0.8, a
                        // gold ring pixel. x 80 gives d ≈ 1.07, plain crimson.
                        if (d < 1f && d > 0.72f) c = gold;
                        else if (d <= 0.72f) c = dark;
                    }
                    // Two noise layers, one fine and one broad, scale the colour by roughly 0.90
                    // to 1.09, so the weave mottles without changing hue.
                    float weave = 0.90f + 0.14f * Mathf.PerlinNoise(x * 0.9f, y * 0.9f)
                        + 0.05f * Mathf.PerlinNoise(x * 0.11f, y * 0.11f);
                    // Alpha is fixed at 1 whatever the weave factor.
                    tex.SetPixel(x, y, new Color(c.r * weave, c.g * weave, c.b * weave, 1f));
                }
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 8;
            // Apply uploads all the SetPixel writes at once and builds the mipmaps asked for in
            // the constructor.
            tex.Apply();
            return tex;
        }
    }
}
