using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace NorvaDor
{
    // The cabinet's mechanism, run by every peer from the net view's data. The reels
    // tumble and stop in order, and the lever tips down and back. The bulbs chase
    // around the outline, the decals dim at night, and on a win the bulbs flash and
    // the light swells.
    public class SlotMachineVisuals : MonoBehaviour
    {
        /// <summary>
        /// Degrees about the pivot's local x axis. The lever rests here and the stroke lerps from
        /// here to LeverPulledAngle and back.
        /// </summary>
        public const float LeverRestAngle = -30f;
        private const float LeverPulledAngle = 60f;
        private const float LeverSeconds = 0.9f;

        /// <summary>
        /// Faces on a reel. ParseReels rejects indices outside [0, Symbols) and Show clamps into
        /// that range, so this must match the length of SlotSprites.Instance.Symbols.
        /// </summary>
        private const int Symbols = 5;
        private const int OdinIndex = 4;
        /// <summary>
        /// Beyond this many metres from the local player the whole update is skipped, so distant
        /// cabinets cost nothing but also freeze mid-pose until approached.
        /// </summary>
        private const float ActiveRange = 40f;

        private ZNetView nview;
        private readonly SpriteRenderer[] reels = new SpriteRenderer[3];
        private readonly Vector3[] reelHome = new Vector3[3];
        private SpriteRenderer[] bulbs;
        private SpriteRenderer[] decals;
        private Transform lever;
        private Light glow;

        private bool shownInitial;
        private bool spinning;
        private float spinStart;
        private float spinDuration;
        private int[] target;
        private float celebrateUntil;
        private float celebrateLength;
        private bool jackpot;

        // Fraction of the spin's duration at which each reel lands.
        private static readonly float[] StopAt = { 0.52f, 0.76f, 1f };

        // Per-reel state: whether the reel has landed, when its blur next changes
        // face, and how far its landing bounce has run.
        private readonly bool[] stopped = new bool[3];
        private readonly float[] nextFlip = new float[3];
        /// <summary>
        /// 99 marks a bounce or lever stroke as long finished. Anything at or above 1 counts as
        /// done, so a fresh object starts at rest.
        /// </summary>
        private readonly float[] bounce = { 99f, 99f, 99f };
        private float leverT = 99f;

        private float brightness = 1f;

        private void Awake()
        {
            // Looked up in the parents because this component sits on a child of the networked
            // piece. Update does nothing while it is missing or invalid.
            nview = GetComponentInParent<ZNetView>();

            for (int r = 0; r < 3; r++)
            {
                var reel = transform.Find("Reel" + r);
                if (reel != null)
                {
                    reels[r] = reel.GetComponent<SpriteRenderer>();
                    reelHome[r] = reel.localPosition;
                }
            }
            var bulbList = new List<SpriteRenderer>();
            // Bulbs are found by consecutive names from Bulb0 up. A gap in the numbering ends the
            // list, so any bulbs after the gap are never lit.
            for (int b = 0; ; b++)
            {
                var bulb = transform.Find("Bulb" + b);
                if (bulb == null)
                    break;
                bulbList.Add(bulb.GetComponent<SpriteRenderer>());
            }
            bulbs = bulbList.ToArray();
            var decalList = new List<SpriteRenderer>();
            foreach (var name in new[] { "FrontDecal", "GableDecal", "GableDecalBack" })
            {
                var d = transform.Find(name);
                if (d != null)
                    decalList.Add(d.GetComponent<SpriteRenderer>());
            }
            decals = decalList.ToArray();
            var pivot = transform.Find("LeverPivot");
            lever = pivot;
            var lite = transform.Find("GlowLight");
            if (lite != null)
                glow = lite.GetComponent<Light>();
        }

        private void Update()
        {
            if (nview == null || !nview.IsValid())
                return;
            var player = Player.m_localPlayer;
            // With no local player the check is skipped and the cabinet always animates.
            if (player != null && (player.transform.position - transform.position).sqrMagnitude > ActiveRange *
                ActiveRange)
            {
                shownInitial = false;
                return;
            }

            var zdo = nview.GetZDO();
            // A state of 1 means a spin is running. Every other value, including an absent key,
            // reads as idle. Each peer compares this against its own flag to find the edges of a
            // spin.
            bool spinningNow = zdo.GetInt("slots_state", 0) == 1;

            // Only the edges start and end a spin, so a peer that arrives mid-spin starts the
            // animation from its own clock. Before the first spin, and after coming back into
            // range, an idle machine is posed once from the stored result.
            if (spinningNow && !spinning)
                BeginSpin(zdo);
            else if (!spinningNow && spinning)
                EndSpin(zdo);
            else if (!spinningNow && !shownInitial)
                ShowFinal(zdo, false);

            UpdateReels();
            UpdateLever();
            UpdateLights();
            UpdateBrightness();
        }

        private void BeginSpin(ZDO zdo)
        {
            spinning = true;
            shownInitial = true;
            spinStart = Time.time;
            // The stored duration is floored at 0.6 seconds so the staggered stops keep some
            // spacing. For example, at 3 s the reels land at 1.56 s, 2.28 s and 3 s.
            spinDuration = Mathf.Max(0.6f, zdo.GetFloat("slots_dur", 3f));
            // A missing or malformed target yields null. The reels then blur until the spin ends,
            // and ShowFinal lands them.
            target = ParseReels(zdo.GetString("slots_target", ""));
            for (int r = 0; r < 3; r++)
            {
                stopped[r] = false;
                nextFlip[r] = 0f;
                bounce[r] = 99f;
            }
            leverT = 0f;
            celebrateUntil = 0f;
            CasinoSounds.Play(CasinoSound.Lever, transform.position, CasinoSounds.SlotVolume);
        }

        private void EndSpin(ZDO zdo)
        {
            spinning = false;
            ShowFinal(zdo, true);
            string last = zdo.GetString("slots_last", "");
            int[] reels = ParseReels(zdo.GetString("slots_reels", ""));
            // A jackpot is three Odin faces. It lengthens the celebration and switches it to the
            // faster, redder flash.
            jackpot = reels != null && reels[0] == reels[1] && reels[1] == reels[2] && reels[0] == OdinIndex;
            // The win is read from the text of the last result, not recomputed from the reels.
            if (last.Contains("WIN"))
            {
                celebrateLength = jackpot ? 7f : 2.5f;
                celebrateUntil = Time.time + celebrateLength;
                CasinoSounds.Play(jackpot ? CasinoSound.Jackpot : CasinoSound.Win, transform.position,
                    CasinoSounds.SlotVolume);
            }
        }

        // Pose the reels at the result. With bounceIn, a reel that was still running
        // or showed another face settles in with a bounce.
        private void ShowFinal(ZDO zdo, bool bounceIn)
        {
            shownInitial = true;
            int[] reels = ParseReels(zdo.GetString("slots_reels", ""));
            if (reels == null)
                reels = new[] { 0, 2, 4 };
            for (int r = 0; r < 3; r++)
            {
                if (this.reels[r] == null)
                    continue;
                // A reel needs to settle if it had not landed yet or is showing a different face
                // than the result. Reels that landed on target during the spin do not bounce a
                // second time.
                bool pending = !stopped[r] || this.reels[r].sprite !=
                    SlotSprites.Instance.Symbols[reels[r]];
                Show(r, reels[r]);
                stopped[r] = true;
                if (bounceIn && pending)
                    bounce[r] = 0f;
            }
        }

        private void UpdateReels()
        {
            float now = Time.time;
            float dt = Time.deltaTime;
            for (int r = 0; r < 3; r++)
            {
                var picture = reels[r];
                if (picture == null)
                    continue;

                if (spinning)
                {
                    float elapsed = now - spinStart;
                    // The stops run in StopAt order against this peer's clock. The stop sound
                    // plays once per reel because stopped latches true.
                    if (!stopped[r] && target != null && elapsed >= spinDuration * StopAt[r])
                    {
                        stopped[r] = true;
                        Show(r, target[r]);
                        bounce[r] = 0f;
                        CasinoSounds.Play(CasinoSound.ReelStop, transform.position,
                            CasinoSounds.SlotVolume);
                    }

                    if (!stopped[r])
                    {
                        // Still running: new symbols cycle through as a blur, the
                        // picture dips and stretches, and it is dimmed.
                        if (now >= nextFlip[r])
                        {
                            Show(r, UnityEngine.Random.Range(0, Symbols));
                            // The face changes about every 55 ms, roughly 18 times a second,
                            // independent of the frame rate.
                            nextFlip[r] = now + 0.055f;
                        }
                        float wave = Mathf.Sin(now * 38f + r * 1.7f);
                        picture.transform.localPosition = reelHome[r] +
                            new Vector3(0f, wave * 0.035f, 0f);
                        picture.transform.localScale = new Vector3(1f, 1.12f + 0.18f * Mathf.Abs(wave), 1f);
                        picture.color = new Color(0.82f, 0.82f, 0.82f, 1f);
                        continue;
                    }
                }

                // Landed: the picture dips out of square and rocks back a few times,
                // settling rather than stopping dead.
                if (bounce[r] < 1f)
                {
                    // The bounce runs 0.45 seconds. The exponential damping shrinks the dip to
                    // about e^-6 (0.25%) of its start by the end.
                    bounce[r] += dt / 0.45f;
                    float t = Mathf.Clamp01(bounce[r]);
                    float damping = Mathf.Exp(-6f * t);
                    float wave = Mathf.Sin(t * 22f);
                    picture.transform.localPosition = reelHome[r] +
                        new Vector3(0f, -0.05f * damping * wave, 0f);
                    float squash = 1f + 0.16f * damping * Mathf.Abs(wave);
                    picture.transform.localScale = new Vector3(squash, squash, 1f);
                }
                else
                {
                    picture.transform.localPosition = reelHome[r];
                    picture.transform.localScale = Vector3.one;
                }

                // On a win the symbols lift a little and pulse with the lights.
                float lift = 1f;
                if (now < celebrateUntil)
                    lift = 1f + 0.12f * Mathf.Abs(Mathf.Sin(now * 9f));
                // The win pulse waits until the bounce has finished, so the two never fight over
                // the scale.
                if (lift > 1f && bounce[r] >= 1f)
                    picture.transform.localScale = new Vector3(lift, lift, 1f);

                picture.color = Color.white;
            }
        }

        // The lever swings to its pulled angle over the first third of the stroke
        // and eases back to rest over the remainder.
        private void UpdateLever()
        {
            if (lever == null)
                return;
            float angle = LeverRestAngle;
            if (leverT < 1f)
            {
                leverT += Time.deltaTime / LeverSeconds;
                float t = Mathf.Clamp01(leverT);
                // The swing eases out to the pulled angle at t = 0.3 (0.27 s of the 0.9 s stroke).
                // The cosine then brings it back to rest by t = 1, so e runs 0, 1, 0.
                float e = t < 0.3f
                    ? Mathf.Sin(t / 0.3f * Mathf.PI / 2f)
                    : Mathf.Cos((t - 0.3f) / 0.7f * Mathf.PI / 2f);
                angle = Mathf.Lerp(LeverRestAngle, LeverPulledAngle, e);
            }
            lever.localRotation = Quaternion.Euler(angle, 0f, 0f);
        }

        // Bulbs flash on a win, chase during a spin and pulse slowly when idle; the
        // glow light follows the same state.
        private void UpdateLights()
        {
            float now = Time.time;
            bool win = now < celebrateUntil;
            int count = bulbs.Length;
            for (int i = 0; i < count; i++)
            {
                var bulb = bulbs[i];
                if (bulb == null)
                    continue;
                Color c;
                float a;
                if (win)
                {
                    // Neighbouring bulbs alternate, and the pattern flips 6 times a second, or 9
                    // on a jackpot.
                    bool on = ((int)(now * (jackpot ? 9f : 6f)) + i) % 2 == 0;
                    c = on
                        ? new Color(1f, 0.85f, 0.3f)
                        : (jackpot ? new Color(1f, 0.25f, 0.15f) : new Color(1f, 1f, 0.9f));
                    a = on ? 1f : 0.45f;
                }
                else if (spinning)
                {
                    // A chase of bright bulbs running around the outline.
                    float lead = now * 14f % count;
                    // This is the distance behind the moving head, wrapped around the ring. The
                    // five bulbs trailing the head fade linearly, and the rest stay at 0.12.
                    float behind = (i - lead + count) % count;
                    a = behind < 5f ? 1f - behind / 5f : 0.12f;
                    c = new Color(1f, 0.78f, 0.32f);
                    // Without bulbs, count is 0 and the modulo gives NaN, but the loop never runs.
                    a = Mathf.Max(0.12f, a);
                }
                else
                {
                    // Idle: a slow pulse that drifts around the outline, warm amber.
                    float pulse = 0.4f + 0.35f * Mathf.Sin(now * 1.8f + i * 0.8f);
                    c = new Color(1f, 0.7f, 0.28f);
                    a = pulse;
                }
                bulb.color = new Color(c.r, c.g, c.b, a);
            }

            if (glow != null)
            {
                float target = 1.1f;
                if (spinning)
                    target = 1.5f + 0.2f * Mathf.Sin(now * 25f);
                if (win)
                    target = (jackpot ? 2.8f : 2.1f) + 0.5f * Mathf.Sin(now * 12f);
                // Intensity eases towards its target at a rate of 8 per second rather than
                // jumping, so state changes fade over roughly an eighth of a second.
                glow.intensity = Mathf.Lerp(glow.intensity, target, Time.deltaTime * 8f);
                glow.color = win ? new Color(1f, 0.82f, 0.4f) : new Color(1f, 0.72f, 0.38f);
            }
        }

        private void UpdateBrightness()
        {
            // The decals dim at night.
            float target = EnvMan.instance != null && EnvMan.IsNight() ? 0.6f : 1f;
            // The dimming eases in at a rate of 1.5 per second, so dusk and dawn fade over about a
            // second.
            brightness = Mathf.Lerp(brightness, target, Time.deltaTime * 1.5f);
            var color = new Color(brightness, brightness, brightness, 1f);
            foreach (var decal in decals)
            {
                if (decal != null)
                    decal.color = color;
            }
        }

        private void Show(int reel, int symbol)
        {
            var picture = reels[reel];
            if (picture == null)
                return;
            picture.sprite = SlotSprites.Instance.Symbols[Mathf.Clamp(symbol, 0, Symbols - 1)];
        }

        /// <summary>
        /// Returns null unless the text is exactly three comma-separated integers each in [0,
        /// Symbols). Callers treat null as no result.
        /// </summary>
        private static int[] ParseReels(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            string[] parts = text.Split(',');
            if (parts.Length != 3)
                return null;
            int[] reels = new int[3];
            for (int i = 0; i < 3; i++)
            {
                if (!int.TryParse(parts[i], out int n) || n < 0 || n >= Symbols)
                    return null;
                reels[i] = n;
            }
            return reels;
        }
    }

    // The cabinet's odds and payouts, kept free of Unity.
    public static class SlotRules
    {
        // One name per symbol, indexed like the payout table below.
        public static readonly string[] Symbols = { "Stag", "Raven", "Axe", "Rune", "Odin" };

        // How many stops on a reel carry each symbol: the rarer the face, the fewer
        // stops carry it. The weights add to 32.
        public static readonly int[] ReelWeights = { 11, 9, 6, 4, 2 };
        /// <summary>
        /// The total number of reel stops (32), which is the exclusive bound for a roll.
        /// </summary>
        public static readonly int ReelStops = ReelWeights.Sum();

        // What a line of three pays as a multiple of the stake, indexed by symbol.
        public static readonly int[] TripleMultipliers = { 4, 6, 15, 25, 250 };
        /// <summary>
        /// Pays only when exactly two reels show Stag (index 0). Three Stags take the triple
        /// multiplier instead.
        /// </summary>
        public const int TwoStagMultiplier = 2;

        // Maps a roll in [0, ReelStops) to the symbol whose stops it falls on.
        public static int ReelForRoll(int roll)
        {
            for (int i = 0; i < ReelWeights.Length; i++)
            {
                roll -= ReelWeights[i];
                if (roll < 0)
                    return i;
            }
            return ReelWeights.Length - 1;
        }

        // One reel's stop, from any roll source.
        public static int SpinReel(System.Random rng)
        {
            return ReelForRoll(rng.Next(ReelStops));
        }

        // The stake multiplier a settled result pays back: three alike pay their
        // triple multiplier, exactly two Stags pay TwoStagMultiplier, anything else
        // pays nothing.
        public static int PayoutMultiplier(int[] reels)
        {
            // Expects exactly three indices, each a valid index into TripleMultipliers.
            if (reels[0] == reels[1] && reels[1] == reels[2])
                return TripleMultipliers[reels[0]];
            if (reels.Count(r => r == 0) == 2)
                return TwoStagMultiplier;
            return 0;
        }
    }
}
