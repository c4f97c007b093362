/*
 * Builds the roulette table's visuals under a fresh root child of the given prefab, after
 * TableModelKit.Strip has been run on that prefab. Build first makes every material, then traces
 * the deck, apron, trim and rail from one rounded-rectangle outline, and adds legs, seat shields,
 * a wheel group, lanterns and a light. Inside the wheel group, a separate head child carries the
 * painted face and the serpent turret, so rotating that one transform turns them together while
 * the housing and ball track stay put. The wheel, head and ball get fixed names, which
 * RouletteVisuals looks up from the root. The bet and visuals behaviours and two box colliders are
 * added last.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Builds the roulette table: felt deck with rail and apron, legs, seat shields, the wheel
    /// with its spinning head and serpent turret, the ball and a pair of lanterns.
    /// </summary>
    public static class RouletteTableModel
    {
        /// <summary>
        /// Name of the object that holds every part; RouletteBets and RouletteVisuals are added to
        /// this same object, so their child lookups start here.
        /// </summary>
        public const string RootName = "RouletteVisual";

        /// <summary>
        /// Height of the felt: the felt cap, the wheel group's origin and RouletteBets.FeltY all
        /// use it, and the apron band is built to top out just above it, at 0.82.
        /// </summary>
        internal const float TopY = 0.8f;
        /// <summary>
        /// The head sits inside Wheel, which is already at TopY, so the face lies 0.075 above the
        /// felt, clear of the bowl cap at 0.055.
        /// </summary>
        internal const float HeadY = 0.075f;       // rotor height above the deck
        /// <summary>
        /// RouletteVisuals.Awake finds the wheel, head and ball by these exact names; a renamed
        /// part leaves its reference null, and RouletteVisuals then returns early every frame
        /// without animating anything.
        /// </summary>
        internal const string WheelName = "Wheel";
        internal const string HeadName = "WheelHead";
        internal const string BallName = "Ball";

        public static void Build(GameObject prefab)
        {
            TableModelKit.Strip(prefab);
            var root = TableModelKit.Root(prefab, RootName);

            var oak = TableModelKit.WoodTexture();
            var oakVivid = TableModelKit.Make(new Color(0.62f, 0.45f, 0.30f), oak, 0.15f, 0f);
            var darkOak = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), oak, 0.12f, 0f);
            var brass = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);
            var redWood = TableModelKit.Make(new Color(0.62f, 0.12f, 0.10f), oak, 0.2f);
            var ivory = TableModelKit.Make(new Color(0.94f, 0.92f, 0.86f), null, 0.6f, 0f);
            var burgundy = TableModelKit.Make(
                new Color(0.34f, 0.13f, 0.10f), TableModelKit.LeatherTexture(), 0.35f);
            var steel = TableModelKit.Make(new Color(0.42f, 0.28f, 0.12f), null, 0.5f, 0.6f);
            var glowing = TableModelKit.Glowing(new Color(1.0f, 0.85f, 0.45f), new Color(2.2f, 1.4f, 0.5f));
            // The 1200 by 496 felt image has the deck's aspect: 1200 / 496 ≈ 2.42 and 3.0 / 1.24 ≈
            // 2.42, so the painted layout is not stretched over the cap.
            var felt = TableModelKit.Make(Color.white,
                CrapsTableModel.ToTexture(RoulettePainter.PaintFelt(), 1200, 496), 0.05f);
            var faceTex = CrapsTableModel.ToTexture(RoulettePainter.PaintWheel(), 1024, 1024);
            // A negative mip bias makes Unity sample a sharper mip level of the wheel face than it
            // would by default.
            faceTex.mipMapBias = -0.6f;
            var face = TableModelKit.Make(Color.white, faceTex, 0.25f);
            var serpentSkin = TableModelKit.Make(new Color(0.14f, 0.44f, 0.34f),
                TableModelKit.LeatherTexture(), 0.55f, 0.2f);

            // The deck is 3.0 m long and 1.24 m deep; the outline, texture bounds, shield and
            // lantern positions and the main collider are all derived from these two half sizes.
            const float halfW = 1.5f, halfD = 0.62f;

            // Deck
            var deck = RoundedRect(halfW, halfD, 0.22f);
            // The cap's texture bounds equal the deck's bounding box, so the felt image spans the
            // whole top edge to edge.
            TableModelKit.MeshPart(root, "Felt",
                TableModelKit.Cap(deck, TopY, true, new Vector2(-halfW, -halfD), new Vector2(halfW, halfD)), felt);
            // The skirt is the deck outline pushed out 0.10; the apron band runs from 0.62 up to
            // 0.82, and the underside cap at 0.62 closes it from below.
            var skirt = TableModelKit.Offset(deck, 0.10f);
            TableModelKit.MeshPart(root, "Apron", TableModelKit.Band(skirt, 0.62f, 0.82f, 1.5f), darkOak);
            TableModelKit.MeshPart(root, "Underside",
                TableModelKit.Cap(skirt, 0.62f, false,
                    new Vector2(-halfW - 1f, -halfD - 1f), new Vector2(halfW + 1f, halfD + 1f)), darkOak);
            // The trim sits 2 mm outside the apron face, so the two brass tubes at 0.795 and 0.625
            // lie on it, just inside its top (0.82) and bottom (0.62) edges.
            var trim = TableModelKit.Offset(deck, 0.102f);
            TableModelKit.MeshPart(root, "ApronTrimTop",
                TableModelKit.Tube(trim, 0.795f, 0.010f, 6, 1f), brass);
            TableModelKit.MeshPart(root, "ApronTrimBottom",
                TableModelKit.Tube(trim, 0.625f, 0.010f, 6, 1f), brass);
            // The rail tube's centre is at 0.83 with a 0.06 radius, so its top is 0.89; the inlay
            // at 0.886 therefore rides just on top of the rail.
            TableModelKit.MeshPart(root, "Rail",
                TableModelKit.Tube(TableModelKit.Offset(deck, 0.060f), 0.83f, 0.060f, 12, 2.2f), burgundy);
            TableModelKit.MeshPart(root, "RailInlay",
                TableModelKit.Tube(TableModelKit.Offset(deck, 0.060f), 0.886f, 0.008f, 6, 1f), brass);

            // Legs
            float[] legX = { -1.2f, 0f, 1.2f };
            // This loop builds 3 × 2 = 6 legs. Each foot spans 0 to 0.06, and each leg, centred at
            // 0.33 with a height of 0.56, spans 0.05 to 0.61, just under the underside at 0.62.
            foreach (float x in legX)
            {
                foreach (float z in new[] { -0.42f, 0.42f })
                {
                    TableModelKit.Part(root, "LegFoot", PrimitiveType.Cube,
                        new Vector3(x, 0.03f, z), new Vector3(0.22f, 0.06f, 0.22f), Vector3.zero, oakVivid);
                    TableModelKit.Part(root, "Leg", PrimitiveType.Cube,
                        new Vector3(x, 0.33f, z), new Vector3(0.13f, 0.56f, 0.13f), Vector3.zero, darkOak);
                    TableModelKit.Part(root, "LegBand", PrimitiveType.Cube,
                        new Vector3(x, 0.50f, z), new Vector3(0.16f, 0.03f, 0.16f), Vector3.zero, brass);
                }
            }

            // One shield per side seat, on the apron
            int shieldIndex = 0;
            // Seats whose z is within 0.1 of the centre line get no shield. For the others, the
            // sign of z picks the long side. The anchor at z = ±(0.62 + 0.10) = ±0.72 is on the
            // apron face, at y 0.71 near the apron's middle. SeatZ is read with the same index as
            // SeatX.
            for (int i = 0; i < RouletteTable.SeatX.Length; i++)
            {
                if (Mathf.Abs(RouletteTable.SeatZ[i]) < 0.1f) continue;
                float sign = Mathf.Sign(RouletteTable.SeatZ[i]);
                var normal = new Vector3(0f, 0f, sign);
                var anchor = new Vector3(RouletteTable.SeatX[i], 0.71f, sign * (halfD + 0.10f));
                // FromToRotation turns the cylinder's up axis onto the outward normal, so its flat
                // disc lies against the apron. The colour alternates by shieldIndex, which counts
                // only the seats kept, not i.
                var rot = Quaternion.FromToRotation(Vector3.up, normal);
                TableModelKit.Part(root, "Shield", PrimitiveType.Cylinder,
                    anchor + normal * 0.004f,
                    new Vector3(0.14f, 0.006f, 0.14f), rot, (shieldIndex++ & 1) == 0 ? redWood : ivory);
                TableModelKit.Part(root, "ShieldBoss", PrimitiveType.Sphere,
                    anchor + normal * 0.011f,
                    Vector3.one * 0.040f, Quaternion.identity, brass);
            }

            // === The wheel: housing, ball track and bowl, with the spinning head inside ===
            var wheel = new GameObject(WheelName) { layer = TableModelKit.PieceLayer };
            wheel.transform.SetParent(root, false);
            // The wheel group sits at x −0.9 on the felt; the ColliderWheel box below is centred
            // on the same x.
            wheel.transform.localPosition = new Vector3(-0.9f, TopY, 0f);
            var wheelT = wheel.transform;

            TableModelKit.MeshPart(wheelT, "Housing",
                TableModelKit.Sweep(TableModelKit.RoundedSection(0.455f, 0.58f, 0f, 0.15f, 0.03f, 4), 0f, 360f, 72, 1.5f),
                darkOak);
            TableModelKit.MeshPart(wheelT, "HousingRim",
                TableModelKit.Tube(TableModelKit.CircleOutline(0.52f, 72), 0.15f, 0.018f, 8, 1f), brass);
            TableModelKit.MeshPart(wheelT, "BallTrack",
                TableModelKit.Sweep(TableModelKit.RoundedSection(0.43f, 0.47f, 0.06f, 0.1f, 0.01f, 2), 0f, 360f, 72, 1.5f),
                oakVivid);
            TableModelKit.MeshPart(wheelT, "Bowl",
                TableModelKit.Cap(TableModelKit.CircleOutline(0.46f, 72), 0.055f, true,
                    new Vector2(-0.46f, -0.46f), new Vector2(0.46f, 0.46f)), darkOak);

            // Four brass deflectors on the ball track
            for (int d = 0; d < 4; d++)
            {
                // The deflectors sit at 45°, 135°, 225° and 315°, on radius 0.445, the same track
                // radius the ball follows in RouletteVisuals. Rotating a deflector by −angle about
                // y points its local x radially, which lays its 0.04 long side along the track.
                float angle = d * Mathf.PI / 2f + Mathf.PI / 4f;
                TableModelKit.Part(wheelT, "Deflector", PrimitiveType.Cube,
                    new Vector3(Mathf.Cos(angle) * 0.445f, 0.104f, Mathf.Sin(angle) * 0.445f),
                    new Vector3(0.025f, 0.012f, 0.04f), new Vector3(0f, -angle * Mathf.Rad2Deg, 0f), brass);
            }

            // RouletteVisuals overwrites this transform's localRotation every frame. Everything
            // parented to headT (face, edge and serpent) therefore turns together, while the parts
            // on wheelT stay still.
            var head = new GameObject(HeadName) { layer = TableModelKit.PieceLayer };
            head.transform.SetParent(wheelT, false);
            head.transform.localPosition = new Vector3(0f, HeadY, 0f);
            var headT = head.transform;

            const float faceR = 0.4f;
            TableModelKit.MeshPart(headT, "Face",
                TableModelKit.Cap(TableModelKit.CircleOutline(faceR, 96), 0f, true,
                    new Vector2(-faceR, -faceR), new Vector2(faceR, faceR)), face);
            TableModelKit.MeshPart(headT, "FaceEdge",
                TableModelKit.Band(TableModelKit.CircleOutline(faceR, 96), -0.03f, 0f, 2f), brass);
            Serpent(headT, brass, steel, serpentSkin, darkOak);

            // The ball hangs off wheelT, not the head, so it does not inherit the head's rotation.
            // RouletteVisuals sets its local position every frame, so this starting pose only
            // matters until its first Update. Part returns the object, whose renderer then has
            // shadows turned off.
            TableModelKit.Part(wheelT, BallName, PrimitiveType.Sphere,
                new Vector3(0.29f, 0.087f, 0f), Vector3.one * 0.024f, Quaternion.identity, ivory)
                .GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            // A lantern on each corner of the far end
            foreach (float lead in new[] { -1f, 1f })
            {
                // The lanterns go at the end opposite the wheel (x 1.38) and just outside the rail
                // (z ±0.68). baseY 0.89 is the rail top. The pieces stack exactly: post 0.89–1.23,
                // base 1.225–1.245, glass 1.245–1.355, roof 1.355–1.38.
                float lanternX = halfW - 0.12f;
                float lanternZ = lead * (halfD + 0.06f);
                const float baseY = 0.89f;
                TableModelKit.Part(root, "LanternPost", PrimitiveType.Cube,
                    new Vector3(lanternX, baseY + 0.17f, lanternZ), new Vector3(0.025f, 0.34f, 0.025f), Vector3.zero, darkOak);
                TableModelKit.Part(root, "LanternFoot", PrimitiveType.Cube,
                    new Vector3(lanternX, baseY + 0.01f, lanternZ), new Vector3(0.1f, 0.02f, 0.1f), Vector3.zero, steel);
                TableModelKit.Part(root, "LanternBase", PrimitiveType.Cube,
                    new Vector3(lanternX, baseY + 0.345f, lanternZ), new Vector3(0.12f, 0.02f, 0.12f), Vector3.zero, steel);
                TableModelKit.Part(root, "LanternGlass", PrimitiveType.Cube,
                    new Vector3(lanternX, baseY + 0.41f, lanternZ), new Vector3(0.09f, 0.11f, 0.09f), Vector3.zero, glowing);
                TableModelKit.Part(root, "LanternRoof", PrimitiveType.Cube,
                    new Vector3(lanternX, baseY + 0.4775f, lanternZ), new Vector3(0.14f, 0.025f, 0.14f), Vector3.zero, steel);
            }
            // The table light gets a CandleFlicker component attached to it.
            TableModelKit.AddLight(root, "TableLight",
                new Vector3(0.3f, 1.7f, 0f), new Color(1f, 0.74f, 0.42f), 5.5f, 1.6f).gameObject
                .AddComponent<CandleFlicker>();

            // Behaviour
            root.gameObject.AddComponent<RouletteBets>();
            // The wheel, head and ball already exist when this component is added, so its Awake
            // lookups can find them by name whenever Awake runs.
            root.gameObject.AddComponent<RouletteVisuals>();

            // The main box spans y 0 to 0.9 and extends 0.12 past the deck on each side: 3.24 by
            // 1.48.
            TableModelKit.AddBox(root, "Collider", new Vector3(0f, 0.45f, 0f),
                new Vector3(2f * halfW + 0.24f, 0.9f, 2f * halfD + 0.24f));
            // The 1.16 width matches the housing's 0.58 outer radius, and y 0.92 ± 0.12 covers 0.8
            // to 1.04 above the felt.
            TableModelKit.AddBox(root, "ColliderWheel", new Vector3(-0.9f, 0.92f, 0f), new Vector3(1.16f, 0.24f, 1.16f));
        }

        /// <summary>
        /// The turret on the wheel head: a boss with four knobbed arms around a spindle, and a
        /// scaled serpent coiling up the spindle with horned head, jaw, eyes and tongue.
        /// </summary>
        private static void Serpent(Transform head, Material gold, Material bronze, Material scales, Material dark)
        {
            TableModelKit.Part(head, "TurretBoss", PrimitiveType.Cylinder,
                new Vector3(0f, 0.015f, 0f), new Vector3(0.15f, 0.015f, 0.15f), Vector3.zero, gold);
            TableModelKit.Part(head, "Spindle", PrimitiveType.Cylinder,
                new Vector3(0f, 0.12f, 0f), new Vector3(0.022f, 0.1f, 0.022f), Vector3.zero, bronze);

            // The four arms point along +x, +z, −x and −z. Each runs from radius 0.04 out to 0.11,
            // rising slightly, and ends in a knob at 0.115.
            for (int i = 0; i < 4; i++)
            {
                float a = i * Mathf.PI / 2f;
                var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                TableModelKit.Link(head, "TurretArm",
                    dir * 0.04f + Vector3.up * 0.035f, dir * 0.11f + Vector3.up * 0.045f, 0.016f, gold);
                TableModelKit.Part(head, "TurretKnob", PrimitiveType.Sphere,
                    dir * 0.115f + Vector3.up * 0.046f, Vector3.one * 0.026f, Quaternion.identity, gold);
            }

            // Body coiling two and a half turns up the spindle, thickening toward the neck
            const int coilSteps = 30;
            // The loop makes 31 points and 30 segments, with an angle of t · 2.5 · 2π, a radius of
            // 0.046 and a height from 0.045 to 0.19. Girth grows from 0.02 to 0.034. Every third
            // segment gets a gold scale, pushed outward along the horizontal radial vector p − (0,
            // p.y, 0).
            const float coilTurns = 2.5f;
            var prev = Vector3.zero;
            for (int s = 0; s <= coilSteps; s++)
            {
                float t = s / (float)coilSteps;
                float a = t * coilTurns * 2f * Mathf.PI;
                var p = new Vector3(Mathf.Cos(a) * 0.046f, Mathf.Lerp(0.045f, 0.19f, t), Mathf.Sin(a) * 0.046f);
                if (s > 0)
                {
                    float girth = Mathf.Lerp(0.02f, 0.034f, t);
                    TableModelKit.Link(head, "Coil", prev, p, girth, scales);
                    if (s % 3 == 0)
                        TableModelKit.Part(head, "CoilScale", PrimitiveType.Sphere,
                            p + (p - new Vector3(0f, p.y, 0f)).normalized * girth * 0.4f,
                            Vector3.one * girth * 0.55f, Quaternion.identity, gold);
                }
                // After the loop, prev holds the final point (t = 1), where the neck begins.
                prev = p;
            }

            // Neck rising from the end of the coil, then the head looking outward and down
            float endAngle = coilTurns * 2f * Mathf.PI;
            // endAngle equals the coil's last angle, 5π, so outward = (cos 5π, 0, sin 5π) = (−1,
            // 0, 0): the same horizontal direction as the coil's end.
            var outward = new Vector3(Mathf.Cos(endAngle), 0f, Mathf.Sin(endAngle));
            var neckBase = prev;
            var neckMid = outward * 0.02f + Vector3.up * 0.25f;
            var neckTop = outward * 0.07f + Vector3.up * 0.28f;
            TableModelKit.Link(head, "Neck", neckBase, neckMid, 0.032f, scales);
            TableModelKit.Link(head, "Neck", neckMid, neckTop, 0.03f, scales);
            // LookRotation points the head's local z outward and tilted down. Each later look *
            // offset is in the head's own frame: z toward the snout, y up, x sideways.
            var look = Quaternion.LookRotation(outward + Vector3.down * 0.45f);
            var skull = neckTop + outward * 0.035f;
            TableModelKit.Part(head, "Head", PrimitiveType.Sphere,
                skull, new Vector3(0.05f, 0.038f, 0.085f), look, scales);
            TableModelKit.Part(head, "Jaw", PrimitiveType.Sphere,
                skull + look * new Vector3(0f, -0.018f, 0.012f), new Vector3(0.04f, 0.018f, 0.07f), look, dark);
            // lead mirrors eyes and horns to the two sides. The horns run backward (negative z)
            // and upward from the skull.
            foreach (float lead in new[] { -1f, 1f })
            {
                TableModelKit.Part(head, "Eye", PrimitiveType.Sphere,
                    skull + look * new Vector3(lead * 0.02f, 0.01f, 0.012f),
                    Vector3.one * 0.014f, Quaternion.identity, gold);
                TableModelKit.Link(head, "Horn",
                    skull + look * new Vector3(lead * 0.015f, 0.016f, -0.02f),
                    skull + look * new Vector3(lead * 0.03f, 0.045f, -0.06f), 0.01f, gold);
            }
            // The tongue runs forward past the snout; its material is created anew on every call.
            TableModelKit.Link(head, "Tongue",
                skull + look * new Vector3(0f, -0.012f, 0.042f),
                skull + look * new Vector3(0f, -0.022f, 0.07f), 0.006f,
                TableModelKit.Make(new Color(0.62f, 0.12f, 0.10f), null, 0.3f, 0f));
        }

        /// <summary>Outline of a rectangle with rounded corners, counter-clockwise from the +x+z corner.</summary>
        private static List<Vector2> RoundedRect(float halfW, float halfD, float r, int cornerSteps = 10)
        {
            // The corners are arc centres inset by r, which expects r no larger than halfW or
            // halfD. Corner c sweeps c·90° to c·90° + 90°, giving 4 × 11 = 44 points by default,
            // and the straight edges join consecutive arcs. With halfW 1.5, halfD 0.62 and r 0.22,
            // the first point is (1.5, 0.40).
            var points = new List<Vector2>();
            var corners = new[]
            {
                new Vector2(halfW - r, halfD - r),
                new Vector2(-halfW + r, halfD - r),
                new Vector2(-halfW + r, -halfD + r),
                new Vector2(halfW - r, -halfD + r)
            };
            for (int c = 0; c < 4; c++)
            {
                for (int s = 0; s <= cornerSteps; s++)
                {
                    float a = (c * 90f + 90f * s / cornerSteps) * Mathf.Deg2Rad;
                    points.Add(corners[c] + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r);
                }
            }
            return points;
        }
    }
}
