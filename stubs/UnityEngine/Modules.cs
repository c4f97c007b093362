// Stand-in for the Unity modules the mod finds by name at run time (UnityEngine.AudioModule,
// UnityEngine.AnimationModule, UnityEngine.ImageConversionModule): StandIn.World answers those
// assembly names with this assembly. A clip keeps its samples, PlayOneShot and SetTrigger print
// what they play, and LoadImage decodes a PNG through StbImageSharp.
using System;
using System.Linq;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine
{
    public enum AudioRolloffMode { Linear = 1 }

    public class AudioClip : Object
    {
        internal float[] samples;
        internal int frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = new float[lengthSamples * channels], frequency = frequency };

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, samples, offsetSamples, Math.Min(data.Length, samples.Length - offsetSamples));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;

        public void PlayOneShot(AudioClip clip, float volumeScale) =>
            StandIn.Screen.Show("[sound] " + clip.name + " at " + transform.position + ", volume " + volumeScale.ToString("0.###")
                + ", " + (clip.samples.Length / (float)clip.frequency).ToString("0.##") + " s");
    }

    public class Animator : Behaviour
    {
        public void SetTrigger(string name) => StandIn.Screen.Show("[animation] " + name);
    }

    public static class ImageConversion
    {
        /// <summary>Decodes a PNG into the texture, resizing it to the image; Unity's rows run bottom up.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            tex.Reinitialize(image.Width, image.Height);
            var rows = Enumerable.Range(0, image.Height).Reverse().SelectMany(y => Enumerable.Range(0, image.Width).Select(x => (y * image.Width + x) * 4));
            tex.SetPixels32(rows.Select(i => new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3])).ToArray());
            return true;
        }
    }
}

namespace StandIn
{
    internal static class Modules
    {
        private static readonly string[] Names = { "UnityEngine.AudioModule", "UnityEngine.AnimationModule", "UnityEngine.ImageConversionModule" };

        internal static void Answer() => AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            Names.Contains(new AssemblyName(e.Name).Name) ? typeof(Modules).Assembly : null;
    }
}
