using System;
using System.Reflection;
using UnityEngine;

namespace NorvaDor;

/// <summary>
/// A raven that keeps the local player company at a casino table.
///
/// He arrives at the player's seat once they have a hand in play, follows them to another seat, turns to face them,
/// and croaks when they start winning and now and then besides. The croak is the game's own raven animation.
/// He leaves when the player walks away, stands up after sitting without a hand in play, or has had no hand for a while.
/// Under a roof he appears and vanishes in a puff; in the open he flies in and away.
///
/// The model is the tutorial raven's.
/// </summary>
public class RavenDealer : MonoBehaviour
{
    const float ActiveRange = 30f;
    const float Size = 0.55f; // the tutorial raven's model, scaled down for the table
    const float LeaveSeconds = 4f; // how long the fly-away or vanish clip is given before he is removed
    const float IdleSeconds = 60f; // with no hand in play for this long, he takes off
    const float StayRange = 6f; // the player walking further away sends him off at once
    const float StandGrace = 10f; // once the player has been seen seated, standing this long without a hand sends him off

    /// <summary>
    /// Shared by every table; the raven prefab is looked up once per session.
    /// </summary>
    static GameObject visualPrefab;
    static bool lookedForPrefab;
    static Type animatorType;
    static MethodInfo setTrigger;
    /// <summary>
    /// The facing decision is logged only once per session.
    /// </summary>
    static bool saidFacing;

    ZNetView nview;
    CasinoTableBase table;
    TableBets bets;
    GameObject bird;
    Component animator;
    int perchedAt = -1;
    bool poofs;
    float removeAt = -1f;
    bool sawSeated;
    float lastSeated;
    bool wasWinning;
    float lastInHand;
    float nextCroak;

    void Awake()
    {
        nview = GetComponentInParent<ZNetView>();
        table = GetComponentInParent<CasinoTableBase>();
        bets = GetComponent<TableBets>();
    }

    void Update()
    {
        // Without a network object, table or bets the raven does nothing, and a bird already out
        // is left in place.
        if (nview == null || !nview.IsValid() || table == null || bets == null) return;

        // Removes the bird once its leaving clip has had LeaveSeconds to play.
        if (removeAt > 0f && Time.time >= removeAt)
        {
            if (bird != null) Destroy(bird);
            bird = null;
            animator = null;
            removeAt = -1f;
        }

        Player local = Player.m_localPlayer;
        bool nearby = local != null && (local.transform.position - transform.position).sqrMagnitude < ActiveRange * ActiveRange;
        int seat = -1;
        bool inHand = false;
        bool winning = false;
        // Only the local player's own seat counts; a slot below zero means no seat.
        if (nearby && CasinoPlugin.ShowRaven.Value && table.LocalSeat(out SeatInfo me) && me.Slot >= 0)
        {
            seat = me.Slot;
            foreach (BetPile p in bets.Current)
            {
                if (p.Slot != me.Slot) continue;
                // 'P' and 'S' count as in the hand, 'W' as winning; if a slot has several piles,
                // the last one decides.
                inHand = p.State == 'P' || p.State == 'S';
                winning = p.State == 'W';
            }
        }

        if (inHand) lastInHand = Time.time;

        if (perchedAt < 0)
        {
            if (inHand)
            {
                // Arrive can fail to make a bird when no prefab was found; perchedAt is still set,
                // and the check below stops any further work.
                Arrive(seat);
                perchedAt = seat;
                sawSeated = false;
                lastSeated = Time.time;
                wasWinning = false;
            }
        }
        else
        {
            bool seated = local != null && (local.IsSitting() || local.IsAttached());
            if (seated)
            {
                sawSeated = true;
                lastSeated = Time.time;
            }

            float dist = local != null ? Vector3.Distance(local.transform.position, transform.position) : float.MaxValue;
            // He leaves when the setting is off, the player is over 6 m away, the player has stood
            // for more than 10 s with no hand after being seen seated, or there has been no hand
            // for 60 s.
            if (!CasinoPlugin.ShowRaven.Value || dist > StayRange
                || (!inHand && sawSeated && !seated && Time.time - lastSeated > StandGrace)
                || Time.time - lastInHand > IdleSeconds)
            {
                Leave();
                perchedAt = -1;
            }
            else if (inHand && seat != perchedAt && bird != null)
            {
                bird.transform.position = bets.PerchWorld(seat);
                perchedAt = seat;
            }
        }

        if (bird == null || perchedAt < 0) return;

        if (local != null)
        {
            Vector3 toMe = local.transform.position - bird.transform.position;
            toMe.y = 0f;
            // Turns at most 120 degrees a second, and never when the player is almost straight
            // above or below.
            if (toMe.sqrMagnitude > 0.01f)
                bird.transform.rotation = Quaternion.RotateTowards(bird.transform.rotation, Quaternion.LookRotation(toMe.normalized), 120f * Time.deltaTime);
        }

        // Croaks as soon as a win begins, then waits 25 to 45 s before the next croak.
        if (winning && !wasWinning)
        {
            Trigger("talk");
            nextCroak = Time.time + UnityEngine.Random.Range(25f, 45f);
        }
        else if (Time.time >= nextCroak)
        {
            Trigger("talk");
            nextCroak = Time.time + UnityEngine.Random.Range(25f, 45f);
        }
        wasWinning = winning;
    }

    void Arrive(int slot)
    {
        if (!FindPrefab()) return;
        // Any bird still leaving is replaced, and the pending removal cancelled.
        if (bird != null) Destroy(bird);
        removeAt = -1f;

        Vector3 perch = bets.PerchWorld(slot);
        bird = new GameObject("CasinoRaven");
        bird.transform.position = perch;

        GameObject model = Instantiate(visualPrefab, bird.transform);
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = visualPrefab.transform.localRotation;
        model.transform.localScale = visualPrefab.transform.localScale * Size;
        model.SetActive(true);
        FaceForward(model.transform);

        // Sets the bird to the table's layer and strips colliders so it cannot block players or
        // pieces.
        foreach (Transform t in bird.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = TableModelKit.PieceLayer;
        foreach (Collider c in bird.GetComponentsInChildren<Collider>(true)) Destroy(c);

        Player local = Player.m_localPlayer;
        if (local != null)
        {
            Vector3 toMe = local.transform.position - perch;
            toMe.y = 0f;
            if (toMe.sqrMagnitude > 0.01f) bird.transform.rotation = Quaternion.LookRotation(toMe.normalized);
        }

        animator = bird.GetComponentInChildren(animatorType, true);
        // Anything solid above the perch, within 30 m, counts as a roof, so he teleports instead
        // of flying.
        poofs = Physics.Raycast(perch + Vector3.up * 0.3f, Vector3.up, ActiveRange, LayerMask.GetMask("Default", "piece", "static_solid"));
        Trigger(poofs ? "teleportin" : "flyin");

        nextCroak = Time.time + UnityEngine.Random.Range(25f, 45f);
        lastInHand = Time.time;
    }

    /// <summary>
    /// Turns the model round when its head bone sits behind its feet; without a head bone, a model with no turn of its own
    /// is turned round.
    /// </summary>
    void FaceForward(Transform model)
    {
        Transform head = null;
        foreach (Transform t in model.GetComponentsInChildren<Transform>(true))
        {
            string n = t.name.ToLowerInvariant();
            if (n.Contains("head") || n.Contains("beak")) { head = t; break; }
        }

        bool turned;
        string by;
        if (head != null)
        {
            // Measured in the bird root's space, where +z is forward.
            float z = bird.transform.InverseTransformPoint(head.position).z;
            turned = z < 0f;
            by = "head '" + head.name + "' is " + z.ToString("0.000") + " m ahead of his feet";
        }
        else
        {
            // Turns the model round only when it has no turn of its own, within 1 degree.
            turned = Quaternion.Angle(model.localRotation, Quaternion.identity) < 1f;
            by = "no head bone found";
        }

        if (turned) model.localRotation = Quaternion.Euler(0f, 180f, 0f) * model.localRotation;

        if (!saidFacing)
        {
            saidFacing = true;
            CasinoPlugin.Log.LogInfo("Casino raven facing: " + by + "; model turn in the game's raven " + visualPrefab.transform.localEulerAngles + (turned ? "; turned round" : "; left as is"));
        }
    }

    void Leave()
    {
        if (bird == null) return;

        // The same style as the arrival is used, teleport or flight.
        Trigger(poofs ? "poff" : "flyaway");
        removeAt = Time.time + LeaveSeconds;
    }

    void Trigger(string name)
    {
        if (animator == null || setTrigger == null) return;
        // Called through reflection; the first failure clears the animator, so later triggers are
        // skipped.
        try { setTrigger.Invoke(animator, new object[] { name }); }
        catch (Exception e)
        {
            CasinoPlugin.Log.LogWarning("Raven animation '" + name + "' failed: " + e.Message);
            animator = null;
        }
    }

    void OnDestroy()
    {
        if (bird != null) Destroy(bird);
    }

    static bool FindPrefab()
    {
        if (visualPrefab != null) return true;
        // Finding nothing is remembered, so the search is not repeated every arrival.
        if (lookedForPrefab) return false;
        lookedForPrefab = true;

        try
        {
            // Type.GetType returns null if the module is absent, and setTrigger then stays null.
            animatorType = Type.GetType("UnityEngine.Animator, UnityEngine.AnimationModule");
            setTrigger = animatorType?.GetMethod("SetTrigger", new[] { typeof(string) });

            GameObject ravenPrefab = Tutorial.instance != null ? Tutorial.instance.m_ravenPrefab : null;
            if (ravenPrefab != null && setTrigger != null)
            {
                // prefer a raven that isn't Munin
                Raven raven = null;
                foreach (Raven r in ravenPrefab.GetComponentsInChildren<Raven>(true))
                    if (raven == null || !r.m_isMunin) raven = r;
                if (raven != null) visualPrefab = raven.m_visual;
            }
        }
        catch (Exception e) { CasinoPlugin.Log.LogWarning("Could not find the tutorial raven: " + e.Message); }

        if (visualPrefab == null) CasinoPlugin.Log.LogWarning("The tutorial raven wasn't found, so no raven will visit the card tables.");
        else CasinoPlugin.Log.LogInfo("Casino raven ready (using the tutorial raven's model).");

        return visualPrefab != null;
    }
}
