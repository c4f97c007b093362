using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace NorvaDor
{
    // Keeps grass out of a pavilion's floor: Heightmap.IsCleared answers true
    // over its footprint, plus a margin on each side.
    public partial class PavilionFloor : MonoBehaviour
    {
        /// <summary>
        /// Only floors with a ZDO are listed; Covers checks all of them on every IsCleared call.
        /// </summary>
        static readonly List<PavilionFloor> All = new List<PavilionFloor>();
        const float Margin = 0.75f;

        public float HalfW;
        public float HalfD;

        ZNetView nview;

        void Awake()
        {
            nview = GetComponent<ZNetView>();
            if (nview == null || nview.GetZDO() == null) return;
            // Only a networked instance counts; the placement ghost has none.
            All.Add(this);
        }

        void Start()
        {
            if (All.Contains(this))
            {
                ResetGrass();
            }
        }

        // Heightmap keeps the grass it has already generated, so it is
        // regenerated when a floor comes and when it goes.
        void OnDestroy()
        {
            // Remove is true only for a listed floor, so a placement ghost never resets grass.
            if (All.Remove(this)) ResetGrass();
        }

        void ResetGrass()
        {
            if (ClutterSystem.instance == null) return;
            // The half-diagonal plus 2: a 6 by 3 half-footprint gives about 8.7, wider than the
            // 0.75 margin Covers adds.
            ClutterSystem.instance.ResetGrass(transform.position,
                Mathf.Sqrt(HalfW * HalfW + HalfD * HalfD) + 2f);
        }

        internal static bool Covers(Vector3 worldPos)
        {
            for (int i = 0; i < All.Count; i++)
            {
                var floor = All[i];
                if (floor == null) continue;
                // Tested in the floor's own space, so rotated floors are covered correctly.
                var local = floor.transform.InverseTransformPoint(worldPos);
                if (Mathf.Abs(local.x) <= floor.HalfW + Margin &&
                    Mathf.Abs(local.z) <= floor.HalfD + Margin) return true;
            }
            return false;
        }
    }

    // Heightmap.IsCleared also answers true over every pavilion floor.
    [HarmonyPatch(typeof(Heightmap), "IsCleared")]
    static class PavilionGrassPatch
    {
        static void Postfix(Vector3 worldPos, ref bool __result)
        {
            // Only ever turns false into true; ground that is already cleared stays so.
            if (__result) return;
            if (PavilionFloor.Covers(worldPos)) __result = true;
        }
    }

}
