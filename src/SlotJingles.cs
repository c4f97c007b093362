/*
 * Renders a win jingle into a mono float buffer at 44.1 kHz. Build wraps the index, picks a fixed
 * pattern of notes and sweeps, and adds each one into a Mix; Finish then adds echoes, trims and
 * normalizes the result. Random parts use a generator seeded from the index, so the output for an
 * index is always the same.
 */
using System;

namespace NorvaDor
{
  /// <summary>
  /// The slot machines' win jingles: twelve short snippets, synthesized rather
  /// than shipped. Each index always builds the same samples.
  /// </summary>
  public static class SlotJingles
  {
    public const int SampleRate = 44100;
    public const int Count = 12;

    enum Voice { Bell, Lead, Coin }

    const int C5 = 72, D5 = 74, E5 = 76, F5 = 77, G5 = 79, A5 = 81, B5 = 83,
      C6 = 84, D6 = 86, E6 = 88, G6 = 91, C7 = 96;

    /// <summary>
    /// MIDI note number to frequency, with note 69 at 440 Hz; for example, C5 (72) gives 440 ×
    /// 2^(3/12) ≈ 523.25 Hz.
    /// </summary>
    static double Hz(int midi) { return 440.0 * Math.Pow(2.0, (midi - 69) / 12.0); }

    public static float[] Build(int index)
    {
      // Wraps any int, including negatives, into 0 to 11: -1 gives ((-1 % 12) + 12) % 12 = 11, and
      // 25 gives 1.
      index = ((index % Count) + Count) % Count;
      // A fixed seed for each index keeps the coin shower (case 4) and the shimmer (index 11) the
      // same on every build.
      Random rng = new Random(1000 + index);
      Mix mix = new Mix();
      int[] arp;
      switch (index)
      {
        case 0:   // rising bell arpeggio
          // Notes start one step apart, so the seventh bell starts at 6 × 0.055 = 0.33 s and rings
          // until 0.78 s.
          mix.Run(Voice.Bell, new[] { C5, E5, G5, C6, E6, G6, C7 }, 0.055, 0.45);
          break;
        case 1:   // fanfare
          mix.Run(Voice.Lead, new[] { G5, C6, E6, G6 }, 0.09, 0.14);
          mix.Note(Voice.Lead, Hz(E6), 0.42, 0.12, 1.0);
          mix.Note(Voice.Lead, Hz(G6), 0.54, 0.50, 1.0);
          mix.Note(Voice.Bell, Hz(C7), 0.54, 0.50, 0.5);
          break;
        case 2:   // chirpy trill
          for (int i = 0; i < 10; i++)
            mix.Note(Voice.Lead, Hz(i % 2 == 0 ? C6 : E6), i * 0.06, 0.07, 0.9);
          mix.Note(Voice.Bell, Hz(G6), 0.60, 0.55, 1.0);
          break;
        case 3:   // chimes: one bell, soft and loud in turn
          for (int i = 0; i < 14; i++)
            mix.Note(Voice.Bell, Hz(C7), i * 0.045, 0.20, 0.55 + 0.45 * (i % 2));
          break;
        case 4:   // coin shower
          Coins(mix, rng, 10, 0.75);
          mix.Note(Voice.Bell, Hz(E6), 0.70, 0.45, 0.6);
          break;
        case 5:   // spring up a scale
          mix.Run(Voice.Lead, new[] { C5, D5, E5, F5, G5, A5, B5 }, 0.045, 0.07);
          // 0.315 s is 7 × 0.045, the slot a further note of the run would take, so the bell
          // follows just after the last lead note starts at 0.27 s.
          mix.Note(Voice.Bell, Hz(C6), 0.315, 0.60, 1.0);
          break;
        case 6:   // fast little alarm
          mix.Sweep(500, 2000, 0.00, 0.17, 0.55);
          mix.Sweep(500, 2000, 0.19, 0.17, 0.55);
          mix.Note(Voice.Bell, Hz(E6), 0.38, 0.55, 1.0);
          break;
        case 7:   // three slow bells
          mix.Run(Voice.Bell, new[] { E6, C6, G6 }, 0.16, 0.55);
          break;
        case 8:   // falling bell arpeggio
          mix.Run(Voice.Bell, new[] { C7, G6, E6, C6, G5, E5, C5 }, 0.055, 0.45);
          break;
        case 9:   // two-step run
          mix.Run(Voice.Lead, new[] { C6, E6, G6 }, 0.06, 0.09);
          // The fourth argument delays this run by 0.26 s, after the first run's last note has
          // ended at 0.12 + 0.09 = 0.21 s.
          mix.Run(Voice.Lead, new[] { C6, E6, G6, C7 }, 0.06, 0.09, 0.26);
          mix.Note(Voice.Bell, Hz(C7), 0.44, 0.45, 0.6);
          break;
        case 10:  // staircase
          mix.Run(Voice.Lead, new[] { C6, C6, D6, D6, E6, E6, G6, G6 }, 0.055, 0.06);
          mix.Note(Voice.Bell, Hz(C7), 0.44, 0.50, 1.0);
          break;
        // After the wrap, only index 11 reaches this case.
        default:  // shimmer: random bell arpeggio
          arp = new[] { C6, E6, G6, C7 };
          for (int i = 0; i < 9; i++)
            mix.Note(Voice.Bell, Hz(arp[rng.Next(arp.Length)]), i * 0.040, 0.30, 0.7);
          break;
      }
      return mix.Finish();
    }

    /// <summary>
    /// Each coin gets a random pitch from 3000 to 4600 Hz, a start time within the span, and a gain
    /// from 0.6 to 1.0.
    /// </summary>
    static void Coins(Mix mix, Random rng, int count, double span)
    {
      for (int i = 0; i < count; i++)
        mix.Note(Voice.Coin, 3000 + rng.NextDouble() * 1600.0,
          rng.NextDouble() * span, 0.12, 0.6 + rng.NextDouble() * 0.4);
    }

    /// <summary>An additive-synthesis sum buffer with a tail for echoes.</summary>
    sealed class Mix
    {
      /// <summary>
      /// Starts at half a second (22050 samples); Reserve grows it when a note runs past the end.
      /// </summary>
      double[] buffer = new double[SampleRate / 2];

      public void Run(Voice voice, int[] notes, double step, double length,
        double start = 0)
      {
        for (int i = 0; i < notes.Length; i++)
          Note(voice, Hz(notes[i]), start + i * step, length, 1.0);
      }

      public void Note(Voice voice, double freq, double start, double length, double gain)
      {
        // Seconds become sample counts, truncated: a start of 0.055 s gives sample 2425.
        int at = (int)(start * SampleRate), n = (int)(length * SampleRate);
        Reserve(at + n);
        for (int i = 0; i < n; i++)
        {
          double t = (double)i / SampleRate;
          // Linear 3 ms attack and 10 ms release before the note's end, so a 0.07 s note begins
          // fading at 0.06 s.
          double env = Math.Min(1.0, t / 0.003) * Math.Min(1.0, (length - t) / 0.01);
          buffer[at + i] += Sample(voice, freq, t) * env * gain;
        }
      }

      static double Sample(Voice voice, double f, double t)
      {
        double w = 2 * Math.PI * f * t;
        switch (voice)
        {
          case Voice.Bell:
            // FM bell: a 3.5x modulator fading out, doubled by a copy 0.4% sharp.
            double mod = 2.6 * Math.Exp(-t * 11.0);
            return (Math.Sin(w + mod * Math.Sin(w * 3.5)) +
                    0.6 * Math.Sin(w * 1.004 + mod * Math.Sin(w * 1.004 * 3.5))) *
              Math.Exp(-t * 7.0) * 0.6;
          case Voice.Lead:
            // Odd partials (harmonic 1, 3, 5, 7) with a little 7 Hz vibrato.
            double v = w + 0.004 * f / 7.0 * Math.Sin(2 * Math.PI * 7 * t);
            return (Math.Sin(v) + Math.Sin(v * 3) / 3 + Math.Sin(v * 5) / 5 + Math.Sin(v * 7) / 7) *
              Math.Exp(-t * 5.0) * 0.7;
          default:
            // A coin: three inharmonic partials dying away fast.
            return (Math.Sin(w) + 0.6 * Math.Sin(w * 2.76) + 0.3 * Math.Sin(w * 5.4)) *
              Math.Exp(-t * 45.0) * 0.7;
        }
      }

      public void Sweep(double fromHz, double toHz, double start, double length, double gain)
      {
        int at = (int)(start * SampleRate), n = (int)(length * SampleRate);
        Reserve(at + n);
        double phase = 0;
        for (int i = 0; i < n; i++)
        {
          double u = (double)i / n;
          // Exponential glide: halfway through, a 500 to 2000 Hz sweep sits at 1000 Hz.
          double f = fromHz * Math.Pow(toHz / fromHz, u);
          // Phase is accumulated sample by sample rather than taken as 2πft, so the changing
          // frequency never makes the waveform jump.
          phase += 2 * Math.PI * f / SampleRate;
          // Short fade in and out, with one extra partial to get some grit.
          double env = Math.Min(1.0, u / 0.05) * Math.Min(1.0, (1 - u) / 0.1);
          buffer[at + i] += (Math.Sin(phase) + Math.Sin(phase * 3) / 3) * env * gain;
        }
      }

      void Reserve(int samples)
      {
        if (samples <= buffer.Length) return;
        // Growth at least doubles the buffer, so repeated notes resize rarely; the new samples
        // start at zero.
        Array.Resize(ref buffer, Math.Max(samples, buffer.Length * 2));
      }

      /// <summary>Adds two echoes, trims the silent tail, scales the peak to 0.8
      /// and fades the last few milliseconds.</summary>
      public float[] Finish()
      {
        int n = buffer.Length;
        while (n > 1 && Math.Abs(buffer[n - 1]) < 0.002) n--;
        // 4851 and 9702 samples.
        int delay1 = SampleRate * 110 / 1000, delay2 = SampleRate * 220 / 1000;
        // The extra delay2 samples give the last echo room to sound.
        double[] sum = new double[n + delay2];
        for (int i = 0; i < n; i++)
        {
          sum[i] += buffer[i];                  // dry
          sum[i + delay1] += buffer[i] * 0.26;  // slap
          sum[i + delay2] += buffer[i] * 0.10;  // tail
        }
        int length = sum.Length;
        while (length > 1 && Math.Abs(sum[length - 1]) < 0.002) length--;
        double peak = 0;
        for (int i = 0; i < length; i++) peak = Math.Max(peak, Math.Abs(sum[i]));
        // An all-silent buffer gives a scale of 0 and stays silent.
        double scale = peak > 0 ? 0.8 / peak : 0;
        // 220 samples (5 ms), or the whole clip if it is shorter; the last sample is scaled by
        // 1/220.
        int fade = Math.Min(length, SampleRate / 200);
        float[] clip = new float[length];
        for (int i = 0; i < length; i++)
        {
          double taper = i >= length - fade ? (length - i) / (double)fade : 1.0;
          clip[i] = (float)(sum[i] * scale * taper);
        }
        return clip;
      }
    }
  }
}
