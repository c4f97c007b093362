/*
 * Builds the rattle sample buffer: 1.75 s at 44100 Hz, or 77175 mono samples. The fixed seed 77
 * makes every build identical. For each of three knock times, Click adds a main tone and a quieter
 * upper one 10 ms later. The summed buffer is then scaled so its loudest sample reaches 0.6 and
 * returned as floats. Click adds 100 ms, or 4410 samples, of tone, thump and filtered noise, and
 * stops early at the buffer's end.
 */
using System;

namespace NorvaDor
{
    /// The dice rattle played when a roll lands.
    ///
    /// Three knocks, each a struck tone at about 980 Hz with a weaker one at
    /// 1180 Hz, a low thump and a short burst of smoothed noise, all dying
    /// within 100 ms.
    public static partial class DiceRattle
    {
        public const int SampleRate = 44100;

        /// Knock times in seconds and their relative loudness.
        static readonly double[] Hits = { 0.6, 1.2, 1.5 };
        static readonly double[] Loudness = { 1.0, 0.62, 0.38 };

        public static float[] Build()
        {
            const double dur = 1.75;
            var s = new double[(int)(dur * SampleRate)];
            var rng = new Random(77);

            for (int i = 0; i < Hits.Length; i++)
            {
                Click(s, rng, Hits[i], 980.0, Loudness[i]);
                // A touch of the upper mode, quieter.
                Click(s, rng, Hits[i] + 0.01, 1180.0, Loudness[i] * 0.4);
            }

            double peak = 0;
            foreach (double x in s) peak = Math.Max(peak, Math.Abs(x));
            // An all-silent buffer gets scale 0 instead of dividing by zero.
            double scale = peak > 0 ? 0.6 / peak : 0;
            var f = new float[s.Length];
            for (int i = 0; i < s.Length; i++) f[i] = (float)(s[i] * scale);
            return f;
        }

        static void Click(double[] buffer, Random rng, double at, double hz, double gain)
        {
            int start = (int)(at * SampleRate);
            int n = (int)(0.1 * SampleRate);
            double noise = 0;
            for (int i = 0; i < n && start + i < buffer.Length; i++)
            {
                double t = (double)i / SampleRate;
                double atk = Math.Min(1.0, t / 0.0006);       // 0.6ms
                // Fades in over 0.6 ms and fades out linearly over the last 12 ms. rel stays 1
                // until t = 0.088 and reaches 0 at 0.1.
                double rel = Math.Min(1.0, (0.1 - t) / 0.012);
                // The tone and a partial just under its octave, each with its
                // own decay.
                double body = Math.Sin(2 * Math.PI * hz * t) * Math.Exp(-t * 150)
                            + 0.5 * Math.Sin(2 * Math.PI * hz * 1.9 * t) * Math.Exp(-t * 260);
                // A low thump under it.
                double snap = 0.75 * Math.Sin(2 * Math.PI * 205 * t) * Math.Exp(-t * 95);
                // Smoothed white noise for the scrape.
                noise += (rng.NextDouble() * 2 - 1 - noise) * 0.22;
                double scrape = noise * Math.Exp(-t * 420) * 1.1;
                buffer[start + i] += (body + snap + scrape) * atk * rel * gain;
            }
        }
    }
}
