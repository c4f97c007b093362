/*
 * Animates two dice and the puck from values stored on the table's network object. The string
 * under craps_roll holds a count and two faces. Each time the count changes, Land works out a path
 * seeded by that count and Update plays a 1.5-second throw with a rattle. Every client seeds the
 * same way, so all see the same landing. The first reading only places the dice at rest. The puck
 * glides toward the spot CrapsLayout gives for craps_point and changes colour when a point is set.
 * Materials, the die mesh and the audio clip are static and made once for all tables, while each
 * table keeps its own dice, puck and sound source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorvaDor
{
    /// The dice and the puck. Every client reads the roll from the ZDO key
    /// `craps_roll` and animates it the same way: the landing spots, spin and
    /// resting faces are seeded from the roll count.
    public partial class CrapsVisuals : MonoBehaviour
    {
        /// <summary>
        /// Per-die arrays, index 0 and 1, filled by Land: start point, landing point, spin axis,
        /// resting rotation and total spin in degrees.
        /// </summary>
        readonly Transform[] dice = new Transform[2];
        readonly Vector3[] from = new Vector3[2], to = new Vector3[2], axis = new Vector3[2];
        readonly Quaternion[] rest = new Quaternion[2];
        readonly float[] spin = new float[2];
        ZNetView nview;
        Transform puck;
        Renderer puckRenderer;
        /// <summary>
        /// started stays false until the first reading. throwing is true while a throw is playing.
        /// </summary>
        bool started, throwing;
        /// <summary>
        /// The roll count last shown. Any other count starts a throw.
        /// </summary>
        int lastCount;
        float throwStart;

        // Materials, mesh and sound are shared by every table.
        const float DieSize = 0.075f;
        const float ThrowSeconds = 1.5f;
        const float ActiveRange = 40f;
        static Material diceMaterial, puckOn, puckOff;
        static Mesh dieMesh;
        static UnityAudio audio;
        /// <summary>
        /// The clip handle from UnityAudio, built on the first rattle and shared by every table.
        /// </summary>
        static object rattle;
        Component speaker;

        void Awake()
        {
            // Searched for upward, since this component sits on the visual root under the
            // networked piece.
            nview = GetComponentInParent<ZNetView>();
        }

        void Update()
        {
            if (nview == null || !nview.IsValid()) return;
            var zdo = nview.GetZDO();
            if (zdo == null) return;

            // Nothing to do while the local player is far away; the current
            // roll and point are picked up again on return.
            var me = Player.m_localPlayer;
            // Compares squared distances against 1600 (40²). With no local player the check passes
            // and updates go on. A count that changed while the player was away still differs from
            // lastCount, so it plays as a throw on return.
            if (me != null && (me.transform.position - transform.position).sqrMagnitude > ActiveRange * ActiveRange)
                return;

            // Dice and puck are created on the first update near the player.
            if (dice[0] == null) Create();

            // An empty or malformed string gives count 0 and faces 1 and 1.
            ReadRoll(zdo.GetString("craps_roll", ""), out int count, out int d1, out int d2);
            // The first reading sets the dice straight at rest with no sound, so arriving mid-game
            // shows the last result without replaying it.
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
                // A new count during a throw restarts the animation from the start point with the
                // new path.
                throwing = true;
                throwStart = Time.time;
                PlayRattle();
            }

            if (throwing)
            {
                // t runs from 0 to 1 over ThrowSeconds.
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
                        // Ease-out: at t = 0.5, e = 0.75, so the dice cover three quarters of the
                        // path in half the time.
                        float e = 1f - (1f - t) * (1f - t);
                        var p = Vector3.Lerp(from[i], to[i], e);
                        // |sin(2.5πt)| is zero at t = 0, 0.4 and 0.8, giving bounces that shrink
                        // with (1 − t). At t = 0.2 the hop is 0.26 × 1 × 0.8 = 0.208.
                        p.y += 0.26f * Mathf.Abs(Mathf.Sin(t * Mathf.PI * 2.5f)) * (1f - t);
                        // The extra spin falls off quadratically to zero at t = 1, so the die
                        // meets its resting rotation exactly when the throw ends. With spin 900,
                        // it is 225° at t = 0.5.
                        float q = spin[i] * (1f - t) * (1f - t);
                        Pose(i, p, Quaternion.AngleAxis(q, axis[i]) * rest[i]);
                    }
                }
            }

            // 0 means no point is set, and the puck uses the off material.
            int point = zdo.GetInt("craps_point", 0);
            float px, pz;
            CrapsLayout.PuckSpot(point, out px, out pz);
            var target = new Vector3(px, 0.808f, pz);
            // Moves the share 1 − e^(−6·dt) of the remaining gap each frame, about 0.095 at 60
            // fps, so the glide speed does not depend on frame rate.
            puck.localPosition = Vector3.Lerp(puck.localPosition, target, 1f - Mathf.Exp(-Time.deltaTime * 6f));
            var wanted = point != 0 ? puckOn : puckOff;
            // Assigns only on a change, so the renderer is not touched every frame.
            if (puckRenderer.sharedMaterial != wanted) puckRenderer.sharedMaterial = wanted;
        }

        void PlayRattle()
        {
            float volume = CasinoSounds.DiceVolume * CasinoSounds.Volume;
            if (!CasinoSounds.Enabled || volume <= 0f) return;
            if (audio == null) audio = new UnityAudio();
            // When audio is not ready the rattle is skipped. The UnityAudio instance is kept for
            // the next try.
            if (!audio.Ready) return;
            // The clip is built once for all tables; each table gets its own
            // sound source the first time it rattles.
            if (rattle == null) rattle = audio.CreateClip("casino_dice", DiceRattle.Build(), DiceRattle.SampleRate);
            if (speaker == null)
            {
                var amp = new GameObject("DiceSound");
                amp.layer = TableModelKit.PieceLayer;
                amp.transform.SetParent(transform, false);
                // The sound source sits 0.1 above the felt, toward the end where the dice land.
                amp.transform.localPosition = new Vector3(0.4f, CrapsTableModel.TopY + 0.1f, 0f);
                speaker = audio.AddSource(amp, ThrowSeconds, 20f);
                // If no source could be added, speaker stays null and the next rattle tries again.
                if (speaker == null) { Destroy(amp); return; }
            }
            audio.PlayOneShot(speaker, rattle, volume);
        }

        /// <summary>
        /// Reads "count,d1,d2". "12,3,5" gives 12, 3 and 5. A bad count becomes 0, since TryParse
        /// sets 0 on failure. A face that does not parse or lies outside 1..6 becomes 1, so
        /// "12,9,x" gives faces 1 and 1.
        /// </summary>
        static void ReadRoll(string s, out int count, out int d1, out int d2)
        {
            count = 0; d1 = 1; d2 = 1;
            var p = s.Split(',');
            if (p.Length != 3) return;
            int.TryParse(p[0], out count);
            if (!int.TryParse(p[1], out d1) || d1 < 1 || d1 > 6) d1 = 1;
            if (!int.TryParse(p[2], out d2) || d2 < 1 || d2 > 6) d2 = 1;
        }

        void Land(int count, int d1, int d2)
        {
            // The seed depends only on count, so every client draws the same sequence. Count 1
            // gives seed 7932.
            var rng = new System.Random(count * 7919 + 13);
            // 0.8 + 0.0375 = 0.8375, the height at which a die's centre rests on the felt.
            const float felt = CrapsTableModel.TopY + DieSize / 2f;
            for (int i = 0; i < 2; i++)
            {
                float side = i == 0 ? -1f : 1f;
                // Both dice start at x −1.3, 0.22 above rest height, with die 0 on the −z side of
                // the centre line and die 1 on the +z side.
                from[i] = new Vector3(-1.3f, felt + 0.22f, side * 0.07f);
                // Landing x falls in [0.62, 1.02). Each die stays on its own side between 0.07 and
                // 0.23 out, so the two are at least 0.14 apart on Z, more than the 0.075 die size.
                to[i] = new Vector3(0.62f + (float)rng.NextDouble() * 0.4f, felt,
                    side * (0.07f + (float)rng.NextDouble() * 0.16f));
                // The random yaw about world up is applied after FaceUp, so the chosen face stays
                // on top.
                rest[i] = Quaternion.Euler(0f, (float)rng.NextDouble() * 360f, 0f) * FaceUp(i == 0 ? d1 : d2);
                // Each component lies in [−0.5, 0.5) before normalising.
                axis[i] = new Vector3((float)rng.NextDouble() - .5f, (float)rng.NextDouble() - .5f, (float)rng.NextDouble() - .5f).normalized;
                // 900 to 1600 degrees, about 2.5 to 4.4 turns.
                spin[i] = 900f + (float)rng.NextDouble() * 700f;
            }
        }

        void Pose(int i, Vector3 pos, Quaternion rot)
        {
            dice[i].localPosition = pos;
            dice[i].localRotation = rot;
        }

        /// The rotation that carries a die's pip face to world up.
        static Quaternion FaceUp(int value)
        {
            // Any value outside 2..6, including 1, returns the identity, leaving the die's own top
            // face up.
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

        void Create()
        {
            // All four statics are set together here, so checking one shows whether they exist.
            if (diceMaterial == null)
            {
                // The pip sheet is 192 by 128, which is 3 by 2 cells of 64 pixels, matching the
                // cells DieMesh maps.
                diceMaterial = TableModelKit.Make(Color.white, CrapsTableModel.ToTexture(CrapsPainter.PaintDice(), 192, 128), 0.35f);
                puckOn = TableModelKit.Make(new Color(0.93f, 0.9f, 0.8f), null, 0.4f);
                puckOff = TableModelKit.Make(new Color(0.06f, 0.06f, 0.07f), null, 0.4f);
                dieMesh = DieMesh();
            }
            for (int i = 0; i < 2; i++)
            {
                var go = TableModelKit.MeshPart(transform, "Die" + i, dieMesh, diceMaterial);
                // The mesh is a unit cube, so this scale makes each die edge 0.075.
                go.transform.localScale = Vector3.one * DieSize;
                dice[i] = go.transform;
            }
            // The puck starts at the house spot x 1.36, which CrapsBets also uses. Update then
            // eases it toward the layout's spot at 0.808, that is TopY + 0.008.
            var pk = TableModelKit.Part(transform, "Puck", PrimitiveType.Cylinder,
                new Vector3(1.36f, CrapsTableModel.TopY + 0.008f, 0f),
                new Vector3(0.09f, 0.008f, 0.09f), Vector3.zero, puckOff);
            puck = pk.transform;
            puckRenderer = pk.GetComponent<Renderer>();
        }

        /// A unit die cube with hard edges: every face is its own quad and
        /// takes its own cell of the 3x2 pip sheet.
        static Mesh DieMesh()
        {
            var normals = new[] { Vector3.up, Vector3.right, Vector3.forward, Vector3.back, Vector3.left, Vector3.down };
            // Which way is up on each face's pip cell.
            var ups = new[] { Vector3.forward, Vector3.up, Vector3.up, Vector3.up, Vector3.up, Vector3.back };
            var v = new List<Vector3>(); var n = new List<Vector3>();
            var uvs = new List<Vector2>(); var tris = new List<int>();

            for (int f = 0; f < 6; f++)
            {
                var up = ups[f];
                var n_ = normals[f];
                // right is normal × up. Each corner below is (normal ± right ± up) / 2, which
                // lands on the cube's surface at ±0.5.
                var right = Vector3.Cross(n_, up);
                // Face f takes cell (f % 3, f / 3) of the sheet.
                int col = f % 3, row = f / 3;
                // Each cell is 1/3 wide and 1/2 tall. Face 0 (the top) gets u 0..1/3 and v 0.5..1,
                // and face 4 (left) gets u 1/3..2/3 and v 0..0.5.
                float u0 = col / 3f, u1 = (col + 1) / 3f;
                float v1 = 1f - row / 2f, v0 = 1f - (row + 1) / 2f;            // image row 0 is the top

                int b = v.Count;
                v.Add((n_ - right - up) * 0.5f); uvs.Add(new Vector2(u0, v0));
                v.Add((n_ - right + up) * 0.5f); uvs.Add(new Vector2(u0, v1));
                v.Add((n_ + right + up) * 0.5f); uvs.Add(new Vector2(u1, v1));
                v.Add((n_ + right - up) * 0.5f); uvs.Add(new Vector2(u1, v0));
                // Four vertices per face, each with the face normal, gives 24 vertices and 36
                // indices with hard edges.
                for (int i = 0; i < 4; i++) n.Add(n_);

                // Wind toward the outside regardless of the tangent choice.
                if (Vector3.Dot(Vector3.Cross(v[b + 1] - v[b], v[b + 2] - v[b]), n_) < 0f)
                    tris.AddRange(new[] { b, b + 2, b + 1, b, b + 3, b + 2 });
                else
                    tris.AddRange(new[] { b, b + 1, b + 2, b, b + 2, b + 3 });
            }

            var m = new Mesh { name = "Die" };
            // The normals are set explicitly, so only the bounds need recalculating.
            m.SetVertices(v); m.SetNormals(n); m.SetUVs(0, uvs); m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }
    }
}
