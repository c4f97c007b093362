/*
 * Plays short random jingles from each slot machine while the local player is nearby and the
 * machine's ZDO does not report slots_state 1. Bind loads four config entries once; until it runs,
 * Update does nothing. Each SlotAmbience keeps its own schedule and lazily made audio source. It
 * shares one static UnityAudio wrapper and one static set of twelve synthesized clips, both
 * created on the first jingle. UnityAudio reaches AudioSource and AudioClip only through
 * reflection and reports through Ready whether those calls can be made; any later failure clears
 * Ready, which stops jingles on every machine.
 */
using System;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Short random jingles from a slot machine while nobody is spinning it. The clips are
    /// synthesized on first use and played through an AudioSource that borrows the game's
    /// effects mixer group when one can be found.
    /// </summary>
    public class SlotAmbience : MonoBehaviour
    {
        /// <summary>
        /// Beyond this distance Update returns at once; HearingRange is the source's max distance.
        /// </summary>
        private const float ActiveRange = 30f;   // simulate (and so jingle) only near the machine
        private const float HearingRange = 18f;

        /// <summary>
        /// These stay null until Bind runs; Update treats a null jingles entry as switched off.
        /// </summary>
        private static ConfigEntry<bool> jingles;
        private static ConfigEntry<float> interval;
        private static ConfigEntry<float> jitter;
        private static ConfigEntry<float> volume;

        /// <summary>
        /// Static, so all machines share one wrapper and one clip set.
        /// </summary>
        private static UnityAudio audio;
        private static object[] clips;

        private ZNetView nview;
        private Component source;
        /// <summary>
        /// −1 means no jingle is scheduled yet; last = −1 means no clip has played yet.
        /// </summary>
        private float next = -1f;
        private int last = -1;

        public static void Bind(ConfigFile config)
        {
            jingles = config.Bind("Sounds", "SlotAmbience", true,
                "Slot machines play a short random jingle every few seconds while nobody is spinning them.");
            interval = config.Bind("Sounds", "SlotJingleInterval", 9f,
                "Average seconds between one machine's jingles.");
            jitter = config.Bind("Sounds", "SlotJingleJitter", 3f,
                "Each gap is the interval plus or minus up to this many seconds, so machines never fall into step.");
            volume = config.Bind("Sounds", "SlotJingleVolume", 0.08f,
                "Loudness of the jingles (0 to 1), on top of Sounds.Volume, Sounds.SlotMachineVolume and the game's effects volume.");
        }

        private void Awake()
        {
            nview = GetComponentInParent<ZNetView>();
        }

        private void Update()
        {
            if (nview == null || !nview.IsValid() || jingles == null || !jingles.Value || !CasinoSounds.Enabled)
                return;
            var local = Player.m_localPlayer;
            if (local == null) return;
            if ((local.transform.position - transform.position).sqrMagnitude > ActiveRange * ActiveRange) return;

            float now = Time.time;
            float span = Mathf.Max(1f, interval.Value);
            // When nothing is scheduled, or the time is more than 1 s overdue (as after time out
            // of range), a new time within one span is picked instead of firing at once. With
            // interval 9, the first jingle comes 0–9 s later.
            if (next < 0f || now - next > 1f) next = now + UnityEngine.Random.Range(0f, span);

            if (nview.GetZDO().GetInt("slots_state", 0) == 1)
            {
                // While the state reads 1, the jingle is pushed to at least 3 s ahead, 3 to 3 +
                // span.
                if (next < now + 3f) next = now + UnityEngine.Random.Range(3f, 3f + span);
                return;
            }
            if (now < next) return;
            // Each gap is span ± jitter, floored at 1 s: 9 ± 3 gives 6–12 s, and a jitter above 8
            // can hit the floor.
            next = now + Mathf.Max(1f, span + UnityEngine.Random.Range(-jitter.Value, jitter.Value));
            Play();
        }

        private void Play()
        {
            // The wrapper is built once; if it is not Ready, every later call returns here.
            if (audio == null) audio = new UnityAudio();
            if (!audio.Ready) return;

            if (clips == null) clips = BuildClips();

            if (source == null)
            {
                // Raised above the cabinet base.
                var go = new GameObject("Ambience");
                go.transform.SetParent(transform, false);
                go.transform.localPosition = new Vector3(0f, 1.3f, 0f);
                source = audio.AddSource(go, 1.5f, HearingRange);
                // If the source cannot be made, the empty child object is removed and this jingle
                // is skipped.
                if (source == null) { Destroy(go); return; }
            }

            int pick = UnityEngine.Random.Range(0, clips.Length);
            // A repeat of the last clip moves on to the next index, wrapping: with 12 clips, pick
            // 11 becomes 0.
            if (pick == last) pick = (pick + 1) % clips.Length;
            last = pick;
            audio.PlayOneShot(source, clips[pick],
                           Mathf.Clamp01(volume.Value) * CasinoSounds.Volume * CasinoSounds.SlotVolume);
        }

        private static object[] BuildClips()
        {
            // Twelve mono clips at 44100 Hz from SlotJingles.Build(i); this count sets
            // clips.Length.
            var tunes = new object[12];
            for (int i = 0; i < tunes.Length; i++)
                tunes[i] = audio.CreateClip("casino_jingle_" + i, SlotJingles.Build(i), 44100);
            return tunes;
        }
    }

    /// <summary>
    /// Thin reflection wrapper over Unity's audio module, which the plugin does not reference
    /// at compile time: creates clips from samples, adds 3D sources and plays one-shots.
    /// </summary>
    internal sealed class UnityAudio
    {
        private readonly Type sourceType, clipType;
        private readonly MethodInfo createClip, setData, playOneShot;
        private object mixer;

        public bool Ready { get; private set; }

        /// <summary>
        /// Type.GetType with assembly-qualified names yields null when the audio module is absent.
        /// Ready requires all three methods, and the mixer is looked up only once they are found.
        /// </summary>
        public UnityAudio()
        {
            try
            {
                sourceType = Type.GetType("UnityEngine.AudioSource, UnityEngine.AudioModule");
                clipType = Type.GetType("UnityEngine.AudioClip, UnityEngine.AudioModule");
                if (sourceType != null && clipType != null)
                {
                    createClip = clipType.GetMethod("Create", new[]
                        { typeof(string), typeof(int), typeof(int), typeof(int), typeof(bool) });
                    setData = clipType.GetMethod("SetData", new[] { typeof(float[]), typeof(int) });
                    playOneShot = sourceType.GetMethod("PlayOneShot", new[] { clipType, typeof(float) });
                }
                Ready = createClip != null && setData != null && playOneShot != null;
                if (Ready) mixer = EffectsMixer();
            }
            catch (Exception e)
            {
                CasinoPlugin.Log.LogWarning("Audio setup failed: " + e.Message);
                Ready = false;
            }
            if (!Ready)
                CasinoPlugin.Log.LogWarning("Unity audio not available; slot machines will not play jingles.");
        }

        public object CreateClip(string name, float[] samples, int sampleRate)
        {
            // A single channel, a length of samples.Length and a non-streamed clip; SetData then
            // writes the samples from offset 0.
            var clip = createClip.Invoke(null, new object[] { name, samples.Length, 1, sampleRate, false });
            setData.Invoke(clip, new object[] { samples, 0 });
            return clip;
        }

        public Component AddSource(GameObject go, float near, float far)
        {
            try
            {
                var src = go.AddComponent(sourceType);
                Set(src, "playOnAwake", false);
                Set(src, "spatialBlend", 1f);                  // fully 3D
                // In Unity's AudioRolloffMode, value 1 is Linear.
                Set(src, "rolloffMode", Enum.ToObject(sourceType.GetProperty("rolloffMode").PropertyType, 1));
                Set(src, "minDistance", near);
                Set(src, "maxDistance", far);
                Set(src, "dopplerLevel", 0f);
                if (mixer != null) Set(src, "outputAudioMixerGroup", mixer);
                return src;
            }
            catch (Exception e)
            {
                CasinoPlugin.Log.LogWarning("Could not create an audio source: " + e.Message);
                // Clearing Ready here stops Play on every machine, since the wrapper is shared.
                Ready = false;
                return null;
            }
        }

        public void PlayOneShot(Component source, object clip, float volume)
        {
            try { playOneShot.Invoke(source, new[] { clip, volume }); }
            catch (Exception e)
            {
                CasinoPlugin.Log.LogWarning("Could not play a jingle: " + e.Message);
                Ready = false;
            }
        }

        private void Set(Component src, string property, object value)
        {
            // GetProperty returns null for an unknown name; the resulting exception is caught in
            // AddSource.
            sourceType.GetProperty(property).SetValue(src, value, null);
        }

        /// <summary>Borrow the Effects mixer group from any game sound that ships one.</summary>
        private object EffectsMixer()
        {
            // The three prefabs are tried in order, and the first one whose AudioSource has a
            // group wins. Equals(null) also rejects destroyed Unity objects, which compare equal
            // to null.
            var prop = sourceType.GetProperty("outputAudioMixerGroup");
            foreach (var name in new[] { "sfx_lever", "sfx_coins_placed", "sfx_chest_open" })
            {
                var proto = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
                var src = proto != null ? proto.GetComponentInChildren(sourceType, true) : null;
                var group = src != null ? prop.GetValue(src, null) : null;
                if (group != null && !group.Equals(null)) return group;
            }
            CasinoPlugin.Log.LogWarning("Effects mixer not found; slot jingles will ignore the effects volume setting.");
            return null;
        }
    }
}
