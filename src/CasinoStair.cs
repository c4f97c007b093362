using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace NorvaDor
{
    // The spiral staircase piece: keeps track of every live staircase and of where its landing is.
    public class CasinoStair : MonoBehaviour
    {
        // The child that marks the staircase's landing
        public const string LandingName = "StairLanding";

        private Transform landing;
        private ZNetView nview;

        /// <summary>
        /// This is null when no child is named LandingName; with several, the last one found wins.
        /// </summary>
        internal Vector3? LandingPoint => landing != null ? landing.position : null;

        private void Awake()
        {
            nview = GetComponent<ZNetView>();
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name == LandingName)
                {
                    landing = t;
                }
            }
            // Only pieces with a Zdo are listed. OnDestroy's Remove does nothing for pieces that
            // never were.
            if (nview != null && nview.GetZDO() != null)
            {
                All.Add(this);
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        internal static readonly List<CasinoStair> All = new List<CasinoStair>();
    }

    // While a staircase is being placed, its ghost snaps to the nearest corner of any pavilion near the aim.
    // The corner already held is kept unless another is clearly nearer, and with nothing near the ghost
    // stays where the game put it.
    [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
    internal static class StairPlacement
    {
        private static readonly AccessTools.FieldRef<Player, GameObject> Ghost = AccessTools.FieldRefAccess<Player, GameObject>("m_placementGhost");
        private static readonly AccessTools.FieldRef<Player, int> RayMask = AccessTools.FieldRefAccess<Player, int>("m_placeRayMask");

        // A pavilion's four corners and the turn the staircase takes at each
        private static readonly float[] CornerX = { 1f, -1f, 1f, -1f };
        /// <summary>
        /// Corner i lies at local (6 × CornerX, 0, 3 × CornerZ), so corner 0 is at (6, 0, 3) and
        /// turned 0 degrees.
        /// </summary>
        private static readonly float[] CornerZ = { 1f, -1f, -1f, 1f };
        private static readonly float[] CornerTurn = { 0f, 180f, 90f, 270f };

        // A new corner is taken only within this distance of the aim
        private const float Reach = 4f;

        // How far above a corner's floor the aim may be
        private const float Height = 2.5f;

        // And how far below it
        private const float Below = 0.5f;

        // How much further than Reach the corner already held may be and still be kept
        private const float Hold = 1f;

        // Corners lower than the highest one in reach by more than this are skipped
        private const float SameFloor = 0.5f;

        // The staircase's foot, measured from its corner in the corner's turn
        private static readonly Vector3 PoleFromCorner = new Vector3(-1.65f, 0f, 1.7f);

        // The pavilion the ghost is snapped to
        private static Component held;

        // And which of its corners
        private static int heldSide;

        // Whether a point lies on another pavilion's floor
        private static bool InsideAnother(Vector3 point, Component self)
        {
            foreach (PavilionJoins deck in PavilionJoins.All)
            {
                if (deck != null && deck != self)
                {
                    Vector3 d = deck.transform.InverseTransformPoint(point);
                    // The box is the 12 by 6 floor grown by 0.2 each way, and reaches 1 up and 1
                    // down.
                    if (Mathf.Abs(d.y) < 1f && Mathf.Abs(d.x) < 6.2f && Mathf.Abs(d.z) < 3.2f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static int said;
        private static void Said(string what)
        {
            // Only the first 60 corner changes are logged for the life of the game.
            if (said++ < 60)
            {
                CasinoPlugin.Log.LogInfo($"Spiral Staircase placing: {what}");
            }
        }

        private static void Postfix(Player __instance)
        {
            GameObject ghost = Ghost(__instance);
            if (ghost == null || !ghost.activeSelf || ghost.GetComponent<CasinoStair>() == null)
            {
                // Dropping the held corner here means the next staircase placement starts fresh.
                held = null;
                return;
            }

            // The aim: where the camera looks, else the ghost's own spot
            Vector3 aim = ghost.transform.position;
            // The ray reaches 50 m and hits only what the player can place on.
            if (GameCamera.instance != null && Physics.Raycast(GameCamera.instance.transform.position, GameCamera.instance.transform.forward, out RaycastHit hit, 50f, RayMask(__instance)))
            {
                aim = hit.point;
            }

            // Every corner of every pavilion near the aim whose staircase foot doesn't land on another pavilion
            var fits = new List<Fit>();
            foreach (PavilionJoins deck in PavilionJoins.All)
            {
                if (!deck)
                {
                    continue;
                }
                Transform t = deck.transform;
                for (int i = 0; i < 4; i++)
                {
                    Quaternion turn = t.rotation * Quaternion.Euler(0f, CornerTurn[i], 0f);
                    // For corner 0 of an unrotated, unscaled pavilion, the corner is at local (6,
                    // 0, 3) and the foot at (4.35, 0, 4.7).
                    Vector3 at = t.TransformPoint(new Vector3(CornerX[i] * 6f, 0f, CornerZ[i] * 6f / 2f));
                    float dy = aim.y - at.y;
                    if (dy < -Below || dy > Height)
                    {
                        continue;
                    }
                    Vector3 foot = at + turn * PoleFromCorner;
                    if (InsideAnother(foot, deck))
                    {
                        continue;
                    }
                    // Whichever of the corner or the foot is nearer counts, ignoring height. Fits
                    // are kept up to Reach + Hold = 5, so a held corner can outlast Reach.
                    float distance = Mathf.Min(Flat(aim - at), Flat(aim - foot));
                    if (distance < Reach + Hold)
                    {
                        fits.Add(new Fit { Pavilion = deck, Side = i, At = at, Turn = turn, Distance = distance });
                    }
                }
            }

            if (fits.Count == 0)
            {
                held = null;
                return;
            }
            // Only the highest floor among the corners found counts
            float level = float.MinValue;
            foreach (Fit fit in fits)
            {
                // The level is taken over every fit, including those only a held corner may use.
                level = Mathf.Max(level, fit.At.y);
            }
            Fit? reachable = null;
            Fit? standing = null;
            foreach (Fit fit in fits)
            {
                if (fit.At.y < level - SameFloor)
                {
                    continue;
                }
                if (fit.Pavilion == held && fit.Side == heldSide)
                {
                    standing = fit;
                }
                // Only corners closer than Reach, 4, may be newly taken.
                if (fit.Distance < Reach && (reachable == null || fit.Distance < reachable.Value.Distance))
                {
                    reachable = fit;
                }
            }
            // The held corner stays unless the nearest one is nearer by at least Switch
            Fit? chosen = standing != null && (reachable == null || reachable.Value.Distance > standing.Value.Distance - Switch) ? standing : reachable;
            if (chosen == null)
            {
                held = null;
                return;
            }
            if (chosen.Value.Pavilion != held || chosen.Value.Side != heldSide)
            {
                Said($"fits corner {chosen.Value.Side} of the pavilion at {chosen.Value.Pavilion.transform.position} (aim {aim}, {fits.Count} corners in reach)");
            }
            held = chosen.Value.Pavilion;
            heldSide = chosen.Value.Side;
            // The staircase's origin goes on the corner itself, not on its foot.
            ghost.transform.position = chosen.Value.At;
            ghost.transform.rotation = chosen.Value.Turn;
        }

        private static float Flat(Vector3 v) => new Vector2(v.x, v.z).magnitude;

        private struct Fit
        {
            public Component Pavilion;
            public int Side;
            public Vector3 At;
            public Quaternion Turn;
            public float Distance;
        }

        // How much nearer another corner must be before it takes over from the held one
        private const float Switch = 1f;
    }
}
