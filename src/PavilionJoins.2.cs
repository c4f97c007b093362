using System.Collections.Generic;
using UnityEngine;

namespace NorvaDor;

/// <summary>
/// Hides the seams wherever one pavilion meets the next.
///
/// A bay is hidden when another pavilion nearby already has a bay in the same place, and a plaque is hidden when either of
/// its two bays is, so pavilions set side by side share their bays rather than doubling them up.
///
/// This is checked once a second, so it follows pieces being placed or removed.
/// </summary>
public partial class PavilionJoins : MonoBehaviour
{
    static readonly List<PavilionJoins> All = new();

    /// <summary>Middles of the bays, in the piece's own space.</summary>
    static readonly Vector3[] Middles =
    {
        new(-3f, 0f, 3f), new(3f, 0f, 3f),
        new(-3f, 0f, -3f), new(3f, 0f, -3f),
        new(-6f, 0f, 0f), new(6f, 0f, 0f),
    };

    /// <summary>
    /// Must match the length of Middles; bays are named Bay0 to Bay5 and plaques Plaque0 and
    /// Plaque1.
    /// </summary>
    public const int Bays = 6;
    public const string BayName = "Bay";
    public const string PlaqueName = "Plaque";

    /// <summary>
    /// Two bay middles closer than 0.5 m count as the same bay.
    /// </summary>
    const float Close = 0.5f;
    const float CheckSeconds = 1f;

    ZNetView nview;
    readonly GameObject[] bays = new GameObject[Bays];
    readonly GameObject[] plaques = new GameObject[2];
    readonly bool[] joined = new bool[Bays];
    float nextCheck;

    void Awake()
    {
        nview = GetComponent<ZNetView>();

        // Children are found by name, including inactive ones, since hidden bays are inactive.
        foreach (Transform t in GetComponentsInChildren<Transform>(true))
        {
            for (int i = 0; i < Bays; i++) if (t.name == BayName + i) bays[i] = t.gameObject;
            for (int i = 0; i < plaques.Length; i++) if (t.name == PlaqueName + i) plaques[i] = t.gameObject;
        }

        // Only pieces with a network object join the shared list, but child lookups above still
        // run.
        if (nview == null || nview.GetZDO() == null) return;
        All.Add(this);
        // A random start spreads the once-a-second checks of many pieces over different frames.
        nextCheck = Time.time + UnityEngine.Random.value * CheckSeconds;
    }

    void OnDestroy() => All.Remove(this);

    void Update()
    {
        if (nview == null || !nview.IsValid()) return;
        if (Time.time < nextCheck) return;
        nextCheck = Time.time + CheckSeconds;

        for (int i = 0; i < Bays; i++)
        {
            joined[i] = HasNeighbour(transform.TransformPoint(Middles[i]));
            // SetActive is only called when the state actually changes.
            if (bays[i] != null && bays[i].activeSelf == joined[i]) bays[i].SetActive(!joined[i]);
        }

        for (int p = 0; p < plaques.Length; p++)
        {
            // Plaque p belongs to bays 2p and 2p + 1, so plaque 0 follows bays 0 and 1 and plaque
            // 1 follows bays 2 and 3.
            bool shown = joined[p * 2] || joined[p * 2 + 1];
            if (plaques[p] != null && plaques[p].activeSelf == shown) plaques[p].SetActive(!shown);
        }
    }

    bool HasNeighbour(Vector3 bayMiddle)
    {
        foreach (PavilionJoins other in All)
        {
            if (other == null || other == this || other.GetInstanceID() > GetInstanceID()) continue;
            // Pieces more than 20 m apart are skipped before any bay is compared; bays are at most
            // 6 m from the centre.
            if ((other.transform.position - transform.position).sqrMagnitude > 20f * 20f) continue;

            for (int j = 0; j < Bays; j++)
            {
                // Compares squared distances, so no square root is taken.
                if ((other.transform.TransformPoint(Middles[j]) - bayMiddle).sqrMagnitude < Close * Close) return true;
            }
        }

        return false;
    }
}
