using System;

namespace NorvaDor
{
    /// <summary>
    /// Craps dice rattle, synthesised as mono PCM: a few short struck-wood impacts, each a sine
    /// pair over a noise burst, with the later hits quieter as the dice settle.
    /// </summary>
    public static partial class DiceRattle
    {
        public const int SampleRate = 44100;

        // Seconds at which the dice hit, and how loud each hit is.
        private static readonly double[] Hits = { 0.6, 1.2, 1.5 };
        private static readonly double[] Loudness = { 1.0, 0.62, 0.38 };

        public static float[] Build()
        {
            const double total = 1.75;
            // A 1.75 s buffer at 44100 Hz is 77175 samples, so the last hit at 1.5 s has room for
            // its full 0.1 s.
            var buffer = new double[(int)(total * SampleRate)];
            // One shared rng for all hits.
            var rng = new Random(77);

            for (int i = 0; i < Hits.Length; i++)
            {
                Click(buffer, rng, Hits[i], 980, Loudness[i]);
                // A second, quieter and higher click 10 ms after each hit is the other die
                // landing.
                Click(buffer, rng, Hits[i] + 0.010, 1180, Loudness[i] * 0.4);
            }

            double peak = 0;
            foreach (double s in buffer) peak = Math.Max(peak, Math.Abs(s));
            // The mix is normalised to a peak of 0.6, whatever the sum of overlapping hits; a
            // silent buffer stays silent.
            double gain = peak > 0 ? 0.6 / peak : 0;
            var samples = new float[buffer.Length];
            for (int i = 0; i < buffer.Length; i++) samples[i] = (float)(buffer[i] * gain);
            return samples;
        }

        /// <summary>A hard impact: a decaying sine plus an overtone, a low wooden tone, and a
        /// lowpassed noise "thunk" that falls off before the tone does.</summary>
        private static void Click(double[] buffer, Random rng, double at, double hz, double gain)
        {
            int start = (int)(at * SampleRate);
            int total = 4410;                                       // ~0.10s per hit
            double last = 0;                                         // lowpassed noise state
            for (int i = 0; i < total && start + i < buffer.Length; i++)
            {
                double tau = i / (double)SampleRate;
                double attack = Math.Min(1.0, tau / 0.0006);
                // The fade reaches zero exactly at 0.10 s (4410 samples), so the hit does not end
                // on a click.
                double fade = Math.Min(1.0, (0.10 - tau) / 0.012);   // hard cut at the end
                double tone = Math.Sin(2 * Math.PI * hz * tau) * Math.Exp(-tau * 150)
                            + 0.5 * Math.Sin(2 * Math.PI * hz * 1.9 * tau) * Math.Exp(-tau * 260);
                double wood = 0.75 * Math.Sin(2 * Math.PI * 205 * tau) * Math.Exp(-tau * 95);
                // Each new noise sample moves the state 22% of the way, which darkens the noise.
                last += ((rng.NextDouble() * 2 - 1) - last) * 0.22;  // one-pole lowpass: a body, not a hiss
                double thunk = last * Math.Exp(-tau * 420) * 1.1;
                buffer[start + i] += (tone + wood + thunk) * attack * fade * gain;
            }
        }
    }
}
