using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace NorvaDor;

/// <summary>
/// A piece that tells nearby grass to stop growing.
///
/// Every registered floor resets the grass around it when it appears and when it is removed, and the ground it covers,
/// plus a margin, is reported as cleared.
/// </summary>
public partial class PavilionFloor : MonoBehaviour
{
    /// <summary>
    /// Holds only floors that had a network object when they woke; Start and OnDestroy check this
    /// list so unregistered floors never reset grass.
    /// </summary>
    static readonly List<PavilionFloor> All = new();

    /// <summary>
    /// Extra reach in metres beyond the footprint on every side, so grass does not poke up at the
    /// edges.
    /// </summary>
    const float Margin = 0.75f;

    ZNetView nview;

    /// <summary>Half width and half depth of the footprint, set by the part it belongs to.</summary>
    public float HalfW;
    public float HalfD;

    void Awake()
    {
        nview = GetComponent<ZNetView>();
        if (nview == null || nview.GetZDO() == null) return;
        All.Add(this);
    }

    void Start()
    {
        if (All.Contains(this)) ResetGrass();
    }

    void OnDestroy()
    {
        if (All.Remove(this)) ResetGrass();
    }

    void ResetGrass()
    {
        if (ClutterSystem.instance == null) return;
        // The radius is the footprint's half diagonal plus 2 m, so the whole rotated footprint and
        // its margin are covered.
        ClutterSystem.instance.ResetGrass(transform.position, Mathf.Sqrt(HalfW * HalfW + HalfD * HalfD) + 2f);
    }

    internal static bool Covers(Vector3 worldPos)
    {
        for (int i = 0; i < All.Count; i++)
        {
            PavilionFloor f = All[i];
            // A destroyed floor compares equal to null in Unity and is skipped.
            if (f == null) continue;
            Vector3 local = f.transform.InverseTransformPoint(worldPos);
            // The test is in the floor's own space, so a rotated floor clears a rotated rectangle.
            if (Mathf.Abs(local.x) <= f.HalfW + Margin && Mathf.Abs(local.z) <= f.HalfD + Margin) return true;
        }

        return false;
    }
}

/// <summary>
/// Reports the ground under a pavilion floor as cleared, so no grass grows there.
/// </summary>
[HarmonyPatch(typeof(Heightmap), nameof(Heightmap.IsCleared))]
internal static class PavilionGrassPatch
{
    static void Postfix(Vector3 worldPos, ref bool __result)
    {
        // Only turns uncleared ground cleared; ground already cleared is left as is.
        if (!__result && PavilionFloor.Covers(worldPos)) __result = true;
    }
}
