/*
 * Animates the craps dice and puck from two values on the parent ZNetView's ZDO. Each frame within
 * 40 m, Update parses "craps_roll" into a count and two faces. The first read shows the dice at
 * rest, and any later change of count runs a 1.5 s throw from poses that Land derives from the
 * count, with one rattle. "craps_point" picks the puck's target spot and material. Create builds
 * the dice, the shared mesh and materials, and the puck on the first active frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// The craps table's own life: the two dice, rolled when the count goes up, and the puck marker
    /// that moves to the point's box when a point is set. Dice are generated cubes textured from
    /// one three-by-two pip atlas, one cell per face.
    /// </summary>
    public partial class CrapsVisuals : MonoBehaviour
    {
        private const float DieSize = 0.075f;
        private const float ThrowSeconds = 1.5f;
        private const float ActiveRange = 40f;

        /// <summary>
        /// Static, so every table shares one dice material, the two puck materials and one die
        /// mesh, all built by the first Create.
        /// </summary>
        private static Material diceMaterial, puckOn, puckOff;
        private static Mesh dieMesh;

        /// <summary>
        /// Per-die state for index 0 and 1: throw start and end, tumble axis, resting rotation and
        /// total spin in degrees.
        /// </summary>
        private readonly Transform[] dice = new Transform[2];
        private readonly Vector3[] from = new Vector3[2], to = new Vector3[2], axis = new Vector3[2];
        private readonly Quaternion[] rest = new Quaternion[2];
        private readonly float[] spin = new float[2];
        private ZNetView nview;
        private Transform puck;
        private Renderer puckRenderer;
        private bool started, throwing;
        /// <summary>
        /// The roll count last acted on; a different count read from the ZDO starts a throw.
        /// </summary>
        private int lastCount;
        private float throwStart;

        private static UnityAudio audio;
        private static object rattle;
        private Component speaker;

        private void Awake()
        {
            nview = GetComponentInParent<ZNetView>();
        }

        private void Update()
        {
            if (nview == null || !nview.IsValid()) return;

            ZDO zdo = nview.GetZDO();
            if (zdo == null) return;

            Player local = Player.m_localPlayer;
            // Tables farther than 40 m from the local player skip all work, including dice setup;
            // with no local player, Update carries on.
            if (local != null && (local.transform.position - transform.position).sqrMagnitude > ActiveRange * ActiveRange) return;

            if (dice[0] == null) Create();

            int count;
            int d1, d2;
            ReadRoll(zdo.GetString("craps_roll", ""), out count, out d1, out d2);

            // On the first read the stored roll is shown already landed, with no throw or rattle,
            // so a table coming into range does not replay an old roll.
            if (!started)
            {
                started = true;
                lastCount = count;
                Land(count, d1, d2);
                for (int i = 0; i < 2; i++) Pose(i, to[i], rest[i]);
            }
            else if (count != lastCount)
            {
                lastCount = count;
                Land(count, d1, d2);
                throwing = true;
                throwStart = Time.time;
                PlayRattle();
            }

            if (throwing)
            {
                float t = (Time.time - throwStart) / ThrowSeconds;
                if (t >= 1f)
                {
                    throwing = false;
                    for (int i = 0; i < 2; i++) Pose(i, to[i], rest[i]);
                }
                else
                {
                    for (int i = 0; i < 2; i++)
                    {
                        // Ease-out: e = 1 - (1 - t)^2, so at t 0.5 the dice have covered 75% of
                        // the way and are slowing towards the landing spot.
                        float e = 1f - (1f - t) * (1f - t);
                        Vector3 p = Vector3.Lerp(from[i], to[i], e);
                        // The bounce height |sin(2.5πt)| touches the felt at t 0, 0.4 and 0.8 and
                        // peaks at 0.2 and 0.6; it is scaled by 0.26 m and fades as (1 - t).
                        p.y += 0.26f * Mathf.Abs(Mathf.Sin(t * 3.14159265f * 2.5f)) * (1f - t);
                        // The leftover spin falls as (1 - t)^2 to zero at t 1, so the tumble ends
                        // exactly on rest and matches the snap once t passes 1.
                        float angle = spin[i] * (1f - t) * (1f - t);
                        Pose(i, p, Quaternion.AngleAxis(angle, axis[i]) * rest[i]);
                    }
                }
            }

            int point = zdo.GetInt("craps_point", 0);
            float px, pz;
            CrapsLayout.PuckSpot(point, out px, out pz);
            Vector3 target = new Vector3(px, CrapsTableModel.TopY + 0.008f, pz);
            // 1 - exp(-6·dt) eases the puck toward its spot at the same rate at any frame rate; at
            // 60 fps, each frame closes about 9.5% of the gap.
            puck.localPosition = Vector3.Lerp(puck.localPosition, target, 1f - Mathf.Exp(-Time.deltaTime * 6f));
            // A point of 0 leaves the puck dark, and the material is assigned only when it
            // changes.
            Material want = point != 0 ? puckOn : puckOff;
            if (puckRenderer.sharedMaterial != want) puckRenderer.sharedMaterial = want;
        }

        /// <summary>One rattle per roll, the dice's own voice (CasinoSounds.DiceVolume).</summary>
        private void PlayRattle()
        {
            // The audio helper and clip are static and built on first use; if the helper is not
            // Ready, or AddSource yields nothing, this roll is silent and the next roll tries
            // again.
            float volume = CasinoSounds.DiceVolume * CasinoSounds.Volume;
            if (!CasinoSounds.Enabled || volume <= 0f) return;
            if (audio == null) audio = new UnityAudio();
            if (!audio.Ready) return;
            if (rattle == null) rattle = audio.CreateClip("casino_dice", DiceRattle.Build(), DiceRattle.SampleRate);
            if (speaker == null)
            {
                var go = new GameObject("DiceSound");
                go.layer = TableModelKit.PieceLayer;
                go.transform.SetParent(transform, false);
                go.transform.localPosition = new Vector3(0.4f, CrapsTableModel.TopY + 0.1f, 0f);
                speaker = audio.AddSource(go, spatialBlend: 1.5f, maxDistance: 20f);
                if (speaker == null) { Destroy(go); return; }
            }
            audio.PlayOneShot(speaker, rattle, volume);
        }

        /// <summary>
        /// Reads "count,d1,d2". Anything but three comma parts keeps count 0 and both faces 1, and
        /// an unparsable or out-of-range face becomes 1. For example, "12,3,5" gives 12, 3 and 5,
        /// and "" gives 0, 1 and 1.
        /// </summary>
        private static void ReadRoll(string text, out int count, out int d1, out int d2)
        {
            count = 0; d1 = 1; d2 = 1;
            string[] parts = text.Split(',');
            if (parts.Length != 3) return;
            int.TryParse(parts[0], out count);
            if (!int.TryParse(parts[1], out d1) || d1 < 1 || d1 > 6) d1 = 1;
            if (!int.TryParse(parts[2], out d2) || d2 < 1 || d2 > 6) d2 = 1;
        }

        /// <summary>Start and end poses for this roll, seeded by the roll count.</summary>
        private void Land(int count, int d1, int d2)
        {
            // Seeded from the count alone, so the same count yields the same poses; the order of
            // the NextDouble calls decides which value goes where, so reordering them moves every
            // landing.
            var random = new System.Random(count * 7919 + 13);
            float top = CrapsTableModel.TopY + 0.0375f;   // half a die above the felt
            for (int i = 0; i < 2; i++)
            {
                float side = i == 0 ? -1f : 1f;
                from[i] = new Vector3(-1.30f, top + 0.22f, side * 0.07f);
                // Both dice start above x -1.30 at z ±0.07 and land within x 0.62 to 1.02 and |z|
                // 0.07 to 0.23 m, one on each side.
                to[i] = new Vector3(0.62f + (float)random.NextDouble() * 0.40f, top, side * (0.07f + (float)random.NextDouble() * 0.16f));
                // The random yaw is applied after FaceUp as a turn about the vertical, so the
                // chosen face stays on top.
                rest[i] = Quaternion.Euler(0f, (float)random.NextDouble() * 360f, 0f) * FaceUp(i == 0 ? d1 : d2);
                axis[i] = new Vector3((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f).normalized;
                // Each die gets 900 to 1600 degrees of tumble.
                spin[i] = 900f + (float)random.NextDouble() * 700f;
            }
        }

        private void Pose(int i, Vector3 pos, Quaternion rot)
        {
            dice[i].localPosition = pos;
            dice[i].localRotation = rot;
        }

        /// <summary>The rotation that puts a given face value up.</summary>
        private static Quaternion FaceUp(int value)
        {
            // Each case turns one cube face to +Y: value v raises the face built from normals[v -
            // 1], which shows atlas cell v - 1. A value of 1, or any value outside 2 to 6, keeps
            // the up face on top.
            switch (value)
            {
                case 2: return Quaternion.Euler(0f, 0f, 90f);
                case 3: return Quaternion.Euler(-90f, 0f, 0f);
                case 4: return Quaternion.Euler(90f, 0f, 0f);
                case 5: return Quaternion.Euler(0f, 0f, -90f);
                case 6: return Quaternion.Euler(180f, 0f, 0f);
                default: return Quaternion.identity;
            }
        }

        private void Create()
        {
            if (diceMaterial == null)
            {
                diceMaterial = TableModelKit.Make(Color.white, CrapsTableModel.ToTexture(CrapsPainter.PaintDice(), 192, 128), smoothness: 0.35f);
                puckOn = TableModelKit.Make(new Color(0.93f, 0.90f, 0.80f), null, 0.4f);
                puckOff = TableModelKit.Make(new Color(0.06f, 0.06f, 0.07f), null, 0.4f);
                dieMesh = DieMesh();
            }

            for (int i = 0; i < 2; i++)
            {
                GameObject die = TableModelKit.MeshPart(transform, "Die" + i, dieMesh, diceMaterial);
                die.transform.localScale = Vector3.one * DieSize;
                dice[i] = die.transform;
            }

            GameObject puckGo = TableModelKit.Part(transform, "Puck", PrimitiveType.Cylinder, new Vector3(1.36f, CrapsTableModel.TopY + 0.008f, 0f), new Vector3(0.09f, 0.008f, 0.09f), Vector3.zero, puckOff);
            puck = puckGo.transform;
            puckRenderer = puckGo.GetComponent<Renderer>();
        }

        /// <summary>A flat-shaded cube with each face mapped to its own cell of the three-by-two
        /// pip atlas.</summary>
        private static Mesh DieMesh()
        {
            Vector3[] normals = { Vector3.up, Vector3.right, Vector3.forward, Vector3.back, Vector3.left, Vector3.down };
            Vector3[] rights = { Vector3.forward, Vector3.up, Vector3.up, Vector3.up, Vector3.up, Vector3.back };

            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var indices = new List<int>();

            for (int face = 0; face < 6; face++)
            {
                Vector3 n = normals[face];
                Vector3 r = rights[face];
                Vector3 u = Vector3.Cross(n, r);
                // Faces fill the atlas left to right, top row first: face 4 takes column 1 and row
                // 1, so u runs 1/3 to 2/3 and v runs 0 to 0.5.
                int column = face % 3;
                int row = face / 3;
                float u0 = column / 3f;
                float u1 = (column + 1) / 3f;
                float v1 = 1f - row / 2f;
                float v0 = 1f - (row + 1) / 2f;

                int start = verts.Count;
                verts.Add((n - u - r) * 0.5f);
                uvs.Add(new Vector2(u0, v0));
                verts.Add((n - u + r) * 0.5f);
                uvs.Add(new Vector2(u0, v1));
                verts.Add((n + u + r) * 0.5f);
                uvs.Add(new Vector2(u1, v1));
                verts.Add((n + u - r) * 0.5f);
                uvs.Add(new Vector2(u1, v0));
                for (int i = 0; i < 4; i++) norms.Add(n);

                // The sign test picks the index order for each face so that every face's triangles
                // wind the same way relative to its normal, whatever direction its right vector
                // gives.
                bool outward = Vector3.Dot(Vector3.Cross(verts[start + 1] - verts[start], verts[start + 2] - verts[start]), n) < 0f;
                if (outward)
                {
                    indices.AddRange(new[] { start, start + 2, start + 1, start, start + 3, start + 2 });
                }
                else
                {
                    indices.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
                }
            }

            var mesh = new Mesh { name = "Die" };
            mesh.SetVertices(verts);
            mesh.SetNormals(norms);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(indices, 0);
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
