using HarmonyLib;
using UnityEngine;

namespace NorvaDor
{
    // A mounted piece turns to face the wall behind it while it's being
    // placed, instead of the camera facing — which, with the camera turned
    // along the wall, left the panels hanging off its face sideways.
    public class WallMount : MonoBehaviour { }

    // Rotated after the game's own placing code has settled on a position,
    // so nothing of Valheim's own behaviour was changed.
    [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
    static class WallMountPlacement
    {
        /// <summary>
        /// Private fields of Player, read through field references.
        /// </summary>
        static readonly AccessTools.FieldRef<Player, GameObject> Ghost =
            AccessTools.FieldRefAccess<Player, GameObject>("m_placementGhost");
        static readonly AccessTools.FieldRef<Player, int> RayMask =
            AccessTools.FieldRefAccess<Player, int>("m_placeRayMask");

        static void Postfix(Player __instance)
        {
            var ghost = Ghost(__instance);
            // Only ghosts carrying WallMount are turned.
            if (ghost == null || !ghost.activeSelf
                || ghost.GetComponent<WallMount>() == null || GameCamera.instance == null)
                return;
            var cam = GameCamera.instance.transform;
            // The same mask the game uses for placement, so the wall found is the one the ghost is
            // set against.
            if (!Physics.Raycast(cam.position, cam.forward, out var hit, 50f,
                RayMask(__instance))) return;
            var normal = hit.normal;
            if (Mathf.Abs(normal.y) > 0.5f) return; // a floor or roof isn't a wall
            // Flattened so the piece stays upright; its forward axis then points straight out of
            // the wall.
            normal.y = 0f;
            ghost.transform.rotation = Quaternion.LookRotation(normal.normalized, Vector3.up);
        }
    }
}
