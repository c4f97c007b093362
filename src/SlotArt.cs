/*
 * Decodes Base64-embedded art into new byte arrays and holds fixed layout offsets for the reels
 * and bulbs.
 */
using System;

namespace NorvaDor
{
    /// <summary>
    /// Base64 art assets for the slot machine.
    /// </summary>
    public static partial class SlotArt
    {
        /// <summary>
        /// Each accessor decodes again on every call, so callers wanting reuse should keep the
        /// result; malformed text throws FormatException.
        /// </summary>
        public static byte[] Front() => Convert.FromBase64String(Data_Front);
        public static byte[] Gable() => Convert.FromBase64String(Data_Gable);
        public static byte[] ReelBack() => Convert.FromBase64String(Data_ReelBack);

        public static byte[] Symbol_stag() => Convert.FromBase64String(Data_Symbol_stag);
        public static byte[] Symbol_raven() => Convert.FromBase64String(Data_Symbol_raven);
        public static byte[] Symbol_axe() => Convert.FromBase64String(Data_Symbol_axe);
        public static byte[] Symbol_rune() => Convert.FromBase64String(Data_Symbol_rune);
        public static byte[] Symbol_odin() => Convert.FromBase64String(Data_Symbol_odin);

        /// <summary>
        /// Three reel offsets, symmetric about zero.
        /// </summary>
        public static readonly float[] ReelX = { -0.26f, 0f, 0.26f };
        /// <summary>
        /// Sixteen x,y pairs read two floats at a time, ordered around a rectangle: top row left to
        /// right, right edge down, bottom row back, left edge up.
        /// </summary>
        public static readonly float[] BulbXY =
        {
            -0.34f, 1.62f, -0.17f, 1.62f, 0f, 1.62f, 0.17f, 1.62f, 0.34f, 1.62f,
            0.425f, 1.50f, 0.425f, 1.36f, 0.425f, 1.22f,
            0.34f, 1.10f, 0.17f, 1.10f, 0f, 1.10f, -0.17f, 1.10f, -0.34f, 1.10f,
            -0.425f, 1.22f, -0.425f, 1.36f, -0.425f, 1.50f
        };
    }
}
