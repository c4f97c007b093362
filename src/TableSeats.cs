using Jotunn.Managers;
using UnityEngine;

namespace NorvaDor
{
    // Wire chairs so the table really seats someone.
    //
    // Each seat is its own child object. It carries a Chair, the colliders round it and an attach
    // child with its own rotation, so a player can sit at every place round a table. The sitting
    // values (attach point, detach offset, animation, use distance) are copied from a vanilla chair
    // when one can be found. Otherwise the defaults below are used.
    public static class TableSeats
    {
        /// <summary>
        /// Both builders put their seats under a child of this name, fetched or made through
        /// TableModelKit.Root.
        /// </summary>
        public const string RootName = "Seats";

        // Casino seats stand on land, never on a ship.
        const bool ChairInShip = false;

        // Copy the attach child and the way sitting ends off an existing vanilla Chair, so the players
        // sit the way the game expects. Falls back to the defaults below.
        static Sitting Measure(bool throne)
        {
            // These defaults hold whenever no vanilla chair is found, or when the one found has no
            // attach point.
            Vector3 attachPos = Vector3.zero;
            Quaternion attachRot = Quaternion.identity;
            Vector3 detach = new Vector3(0f, 0.5f, 0f);
            string anim = "attach_chair";
            string name = "$piece_chair";
            float useDistance = 2f;

            // How far the attach point sits below the top of the seat. It is measured off the
            // source chair's colliders where possible.
            float sitDrop = 0.4f;
            string provenance = "assumed";

            // A throne asks for the vanilla throne first; if that prefab is missing it falls back
            // to the plain chair.
            string srcName = throne ? "piece_throne01" : "piece_chair02";
            GameObject src = PrefabManager.Instance.GetPrefab(srcName);
            if (src == null && throne)
            {
                srcName = "piece_chair02";
                src = PrefabManager.Instance.GetPrefab(srcName);
            }

            Chair srcChair = src != null ? src.GetComponentInChildren<Chair>(true) : null;
            if (srcChair != null)
            {
                if (srcChair.m_attachPoint != null)
                {
                    // The pose is stored relative to the source prefab's root, so it can be
                    // replayed under each seat's own transform.
                    attachPos = src.transform.InverseTransformPoint(srcChair.m_attachPoint.position);
                    attachRot = Quaternion.Inverse(src.transform.rotation) * srcChair.m_attachPoint.rotation;

                    // The seat top is the lowest top of a wide box collider that lies between
                    // 0.15m and 0.7m above the attach point.
                    float seatTop = float.MaxValue;
                    // Only colliders at least 0.2 wide on both axes and 0.15 to 0.7 above the
                    // attach point count. This skips thin rails, the back and the floor. The
                    // lowest match wins.
                    foreach (BoxCollider box in src.GetComponentsInChildren<BoxCollider>(true))
                    {
                        Vector3 top = src.transform.InverseTransformPoint(box.transform.TransformPoint(box.center + Vector3.up * box.size.y * 0.5f));
                        Vector3 scale = box.transform.lossyScale;
                        if (Mathf.Abs(box.size.x * scale.x) >= 0.2f && Mathf.Abs(box.size.z * scale.z) >= 0.2f
                            && top.y > attachPos.y + 0.15f && top.y < attachPos.y + 0.7f && top.y < seatTop)
                        {
                            seatTop = top.y;
                        }
                    }
                    if (seatTop < float.MaxValue)
                    {
                        // For example, a seat top at 0.55 over an attach point at 0.10 gives a sit
                        // drop of 0.45.
                        sitDrop = seatTop - attachPos.y;
                        provenance = "measured";
                    }
                    CasinoPlugin.Log.LogInfo($"Casino seats: {srcName} pose {srcChair.m_attachAnimation}, attach height {attachPos.y:0.000}, sit drop {sitDrop:0.000} ({provenance}).");
                }
                // The detach offset is copied whenever a chair is found, even if it has no attach
                // point.
                detach = srcChair.m_detachOffset;
                if (!string.IsNullOrEmpty(srcChair.m_attachAnimation)) { anim = srcChair.m_attachAnimation; }
                if (!string.IsNullOrEmpty(srcChair.m_name)) { name = srcChair.m_name; }
                // A zero or negative use distance on the source would make the seat unusable, so
                // it keeps the default of 2 instead.
                if (srcChair.m_useDistance > 0f) { useDistance = srcChair.m_useDistance; }
            }
            else
            {
                CasinoPlugin.Log.LogWarning("Vanilla chair not found; casino seats will use default sitting values.");
            }

            return new Sitting { AttachPos = attachPos, AttachRot = attachRot, Detach = detach,
                                 Animation = anim, Name = name, UseDistance = useDistance,
                                 SitDrop = sitDrop };
        }

        // Invisible seats, one per angle: a box collider plus a Chair. Angles are degrees round the
        // vertical axis, measured from +z.
        public static void BuildPlain(GameObject prefab, float[] angles, float radius, float seatHeight, float width, float depth, string name)
        {
            Sitting s = Measure(false);
            Transform root = TableModelKit.Root(prefab, RootName);
            // An empty angle array builds no seats but still creates the root.
            for (int i = 0; i < angles.Length; i++)
            {
                float a = angles[i] * Mathf.Deg2Rad;
                // The seat stands at this direction from the table centre and faces back towards
                // it. At 90° this is (1, 0, 0), so the seat is at +x and looks along -x.
                Vector3 inward = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));

                GameObject seat = new GameObject("Seat" + i);
                seat.layer = TableModelKit.PieceLayer;
                seat.transform.SetParent(root, false);
                seat.transform.localPosition = inward * radius;
                seat.transform.localRotation = Quaternion.LookRotation(-inward);

                // The box runs from the floor to seatHeight, so its top is the seat surface that
                // the sit drop is measured down from.
                BoxCollider box = seat.AddComponent<BoxCollider>();
                box.center = new Vector3(0f, seatHeight / 2f, 0f);
                box.size = new Vector3(width, seatHeight, depth);

                GameObject attach = new GameObject("AttachPoint");
                attach.layer = TableModelKit.PieceLayer;
                attach.transform.SetParent(seat.transform, false);
                // Only x and z of the vanilla pose are kept. The height is rebuilt from this
                // seat's height, so sitting depth follows the seat and not the source chair.
                attach.transform.localPosition = new Vector3(s.AttachPos.x, seatHeight - s.SitDrop, s.AttachPos.z);
                attach.transform.localRotation = s.AttachRot;

                Chair chair = seat.AddComponent<Chair>();
                chair.m_name = name;
                chair.m_useDistance = s.UseDistance;
                chair.m_attachPoint = attach.transform;
                chair.m_detachOffset = s.Detach;
                chair.m_attachAnimation = s.Animation;
                // Writes the same sitting values as Build; change both together.
                chair.m_inShip = ChairInShip;
            }
        }

        // Modelled stools or thrones, one per angle or per given place. Each has legs, a board and a
        // cushion, a back with posts and shields, and arms on the throne. The stool and the throne
        // share this one routine.
        public static void Build(GameObject prefab, float[] angles, float radius, Color cushionColour, bool throne, float[] radii = null, Vector3[] places = null, float seatHeight = 0f, float[] yaws = null)
        {
            Sitting s = Measure(throne);
            Vector3 attachPos = s.AttachPos;
            Quaternion attachRot = s.AttachRot;
            Vector3 detach = s.Detach;
            string anim = s.Animation;
            string name = s.Name;
            float useDistance = s.UseDistance;
            float sitDrop = s.SitDrop;

            // Wood for the board and the legs, gold for the trim, and the player's colour for the
            // cushion and the shields.
            Texture2D wood = TableModelKit.WoodTexture();
            UnityEngine.Material boardMat = TableModelKit.Make(new Color(0.62f, 0.45f, 0.3f), wood, 0.15f, 0f);
            UnityEngine.Material legMat = TableModelKit.Make(new Color(0.36f, 0.24f, 0.16f), wood, 0.12f, 0f);
            UnityEngine.Material beadMat = TableModelKit.Make(new Color(0.95f, 0.72f, 0.26f), null, 0.55f, 0.5f);
            UnityEngine.Material clothMat = TableModelKit.Make(cushionColour, TableModelKit.LeatherTexture(), 0.3f, 0f);

            // Seat width and depth.
            float seatW = throne ? 0.95f : 0.64f, seatD = throne ? 0.8f : 0.6f;
            // Zero or a negative value means "use the default": 0.5 for the throne, 0.48 for the
            // stool.
            seatHeight = seatHeight > 0f ? seatHeight : (throne ? 0.5f : 0.48f);
            float backHeight = throne ? 1.75f : 0.4f;
            float backSize = throne ? 0.12f : 0.07f;
            float legSize = throne ? 0.12f : 0.08f;
            Transform root = TableModelKit.Root(prefab, RootName);

            // Given places take over from angles entirely, and angles may then be null.
            int n = places != null ? places.Length : angles.Length;
            for (int i = 0; i < n; i++)
            {
                // With places, the angle is forced to 0. Unless yaws are given, every such seat
                // faces -z.
                float a = places != null ? 0f : angles[i] * Mathf.Deg2Rad;
                Vector3 inward = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));

                GameObject seat = new GameObject("Seat" + i);
                seat.layer = TableModelKit.PieceLayer;
                Transform t = seat.transform;
                t.SetParent(root, false);
                // A radii array shorter than the seat count falls back to radius for the remaining
                // seats.
                t.localPosition = places != null ? places[i] : inward * (radii != null && i < radii.Length ? radii[i] : radius);
                // A yaw, when given, replaces the face-the-centre rotation.
                t.localRotation = yaws != null && i < yaws.Length ? Quaternion.Euler(0f, yaws[i], 0f) : Quaternion.LookRotation(-inward);

                // This insets the legs 0.02 from the board edge. For a stool, 0.64/2 - 0.08/2 -
                // 0.02 = 0.26.
                float legOut = seatW / 2f - legSize / 2f - 0.02f, legAcross = seatD / 2f - legSize / 2f - 0.02f;
                // Four legs, two wide by two deep, up to just under the board.
                foreach (float lx in new[] { -legOut, legOut })
                {
                    foreach (float lz in new[] { -legAcross, legAcross })
                        TableModelKit.Part(t, "Leg", PrimitiveType.Cube, new Vector3(lx, (seatHeight - 0.09f) / 2f, lz),
                            new Vector3(legSize, seatHeight - 0.09f, legSize), Vector3.zero, legMat);
                }
                // One cross rail along the width, about a third of the way up.
                TableModelKit.Part(t, "Stretcher", PrimitiveType.Cube, new Vector3(0f, seatHeight * 0.35f, 0f),
                    new Vector3(legOut * 2f, 0.04f, 0.04f), Vector3.zero, legMat);
                // The board spans seatHeight-0.10 to seatHeight-0.04. The legs stop at
                // seatHeight-0.09, just inside it.
                TableModelKit.Part(t, "Board", PrimitiveType.Cube, new Vector3(0f, seatHeight - 0.07f, 0f),
                    new Vector3(seatW, 0.06f, seatD), Vector3.zero, boardMat);
                // The cushion top is at about seatHeight+0.005, so it covers the board. It is
                // shifted 0.02 towards +z, away from the back.
                TableModelKit.Part(t, "Cushion", PrimitiveType.Cube, new Vector3(0f, seatHeight - 0.02f, 0.02f),
                    new Vector3(seatW - 0.1f, 0.05f, seatD - 0.12f), Vector3.zero, clothMat);
                // The back: two posts with gold finials, a panel between them and a top rail.
                float backZ = -(seatD / 2f - backSize / 2f), postTop = seatHeight + backHeight;
                float outZ = seatW / 2f - backSize / 2f;
                foreach (float bx in new[] { -outZ, outZ })
                {
                    // Each post starts at the board top, seatHeight-0.04, and ends at postTop.
                    // Both the centre and the height are derived from those two ends.
                    TableModelKit.Part(t, "BackPost", PrimitiveType.Cube, new Vector3(bx, (seatHeight - 0.04f + postTop) / 2f, backZ),
                        new Vector3(backSize, postTop - seatHeight + 0.04f, backSize), Vector3.zero, legMat);
                    TableModelKit.Part(t, "Finial", PrimitiveType.Sphere, new Vector3(bx, postTop + backSize * 0.3f, backZ),
                        UnityEngine.Vector3.one * backSize * 1.5f, UnityEngine.Quaternion.identity, beadMat);
                }
                // The throne's panel starts at the seat so its tall back is closed. The stool's
                // panel starts 0.12 above the seat, leaving a gap over the cushion.
                float railBottom = throne ? seatHeight - 0.02f : seatHeight + 0.12f, railTop = postTop - 0.06f;
                float panelY = (railBottom + railTop) / 2f;
                TableModelKit.Part(t, "BackPanel", PrimitiveType.Cube, new Vector3(0f, panelY, backZ),
                    new Vector3(seatW - backSize, railTop - railBottom, backSize * 0.5f), Vector3.zero, boardMat);
                TableModelKit.Part(t, "TopRail", PrimitiveType.Cube, new Vector3(0f, postTop - 0.04f, backZ),
                    new Vector3(seatW + 0.03f, 0.07f, backSize + 0.01f), Vector3.zero, legMat);

                // Two round shields on the back, one on either face of the panel, each with a
                // gold boss. They are painted in the cushion's colour.
                float prongZ = backZ;
                // The stool's shield is centred on its panel. The throne's shield sits at 68% of
                // its taller back.
                float shieldCentre = throne ? seatHeight + backHeight * 0.68f : panelY;
                float shieldSize = throne ? 0.42f : 0.2f;
                // The panel is backSize*0.5 deep, so its faces lie at ±backSize*0.25. Each shield
                // sits a further 0.004 out so that it does not share a plane with the panel.
                foreach (float sz in new[] { prongZ - backSize * 0.25f - 0.004f, prongZ + backSize * 0.25f + 0.004f })
                {
                    // A cylinder's axis is its local y; turning it 90° about x lays the disc flat
                    // against the back.
                    TableModelKit.Part(t, "Shield", PrimitiveType.Cylinder, new Vector3(0f, shieldCentre, sz),
                        new Vector3(shieldSize, 0.004f, shieldSize), Quaternion.Euler(90f, 0f, 0f), clothMat);
                    TableModelKit.Part(t, "ShieldBoss", PrimitiveType.Sphere, new Vector3(0f, shieldCentre, sz),
                        UnityEngine.Vector3.one * shieldSize * 0.26f, UnityEngine.Quaternion.identity, beadMat);
                }

                // Throne only: arms with gold knobs, a crest with gold trim, and a gold band across the back.
                if (throne)
                {
                    foreach (float ax in new[] { -outZ, outZ })
                    {
                        TableModelKit.Part(t, "Arm", PrimitiveType.Cube, new Vector3(ax, seatHeight + 0.24f, 0.02f),
                            new Vector3(backSize, 0.07f, seatD - 0.04f), Vector3.zero, legMat);
                        TableModelKit.Part(t, "ArmPost", PrimitiveType.Cube, new Vector3(ax, seatHeight + 0.1f, seatD / 2f - backSize / 2f - 0.02f),
                            new Vector3(backSize * 0.8f, 0.24f, backSize * 0.8f), Vector3.zero, legMat);
                        TableModelKit.Part(t, "ArmKnob", PrimitiveType.Sphere, new Vector3(ax, seatHeight + 0.29f, seatD / 2f - backSize / 2f - 0.02f),
                            UnityEngine.Vector3.one * backSize * 1.1f, UnityEngine.Quaternion.identity, beadMat);
                    }

                    TableModelKit.Part(t, "Crest", PrimitiveType.Cube, new Vector3(0f, postTop + 0.06f, backZ),
                        new Vector3(seatW * 0.55f, 0.14f, backSize * 0.7f), Vector3.zero, boardMat);
                    TableModelKit.Part(t, "CrestTrim", PrimitiveType.Cube, new Vector3(0f, postTop + 0.14f, backZ),
                        new Vector3(seatW * 0.6f, 0.025f, backSize * 0.8f), Vector3.zero, beadMat);
                    TableModelKit.Part(t, "BackBand", PrimitiveType.Cube, new Vector3(0f, seatHeight + backHeight * 0.4f, backZ),
                        new Vector3(seatW - backSize, 0.03f, backSize * 0.5f + 0.01f), Vector3.zero, beadMat);
                }

                // One collider for the seat body from the floor to the seat top, and one for the back.
                BoxCollider col = seat.AddComponent<BoxCollider>();
                // One collider spans the floor to the seat top. A second starts at the seat top
                // and is as tall as the back, so the decorations above postTop add no collision.
                col.center = new Vector3(0f, seatHeight / 2f, 0f);
                col.size = new Vector3(seatW, seatHeight, seatD);
                BoxCollider backCol = seat.AddComponent<BoxCollider>();
                backCol.center = new Vector3(0f, seatHeight + backHeight / 2f, backZ);
                backCol.size = new Vector3(seatW, backHeight, backSize);

                // The attach point sits the measured sit drop below the seat top.
                GameObject attach = new GameObject("AttachPoint");
                attach.layer = TableModelKit.PieceLayer;
                attach.transform.SetParent(seat.transform, false);
                // Only x and z are taken from the vanilla pose. The height is this seat's height
                // less the sit drop, as in BuildPlain.
                attach.transform.localPosition = new Vector3(attachPos.x, seatHeight - sitDrop, attachPos.z);
                attach.transform.localRotation = attachRot;

                Chair chair = seat.AddComponent<Chair>();
                chair.m_name = name;
                chair.m_useDistance = useDistance;
                chair.m_attachPoint = attach.transform;
                chair.m_detachOffset = detach;
                chair.m_attachAnimation = anim;
                chair.m_inShip = ChairInShip;
            }
        }

        /// <summary>
        /// Sitting values measured once per build call and shared by every seat it makes.
        /// </summary>
        sealed class Sitting
        {
            public Vector3 AttachPos, Detach;
            public Quaternion AttachRot;
            public string Animation, Name;
            public float UseDistance, SitDrop;
        }
    }
}
