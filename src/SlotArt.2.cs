/*
 * Each accessor decodes one Base64 field of the class on every call, so every caller gets a fresh
 * byte array; the two tables hold layout numbers for the reels and bulbs.
 */
using System;
using BepInEx;
using UnityEngine;

namespace NorvaDor
{
  public static partial class SlotArt
  {
    public static byte[] Front() { return Convert.FromBase64String(Data_Front); }
    public static byte[] Gable() { return Convert.FromBase64String(Data_Gable); }
    public static byte[] ReelBack() { return Convert.FromBase64String(Data_ReelBack); }
    public static byte[] Symbol_stag() { return Convert.FromBase64String(Data_Symbol_stag); }
    public static byte[] Symbol_raven() { return Convert.FromBase64String(Data_Symbol_raven); }
    public static byte[] Symbol_axe() { return Convert.FromBase64String(Data_Symbol_axe); }
    public static byte[] Symbol_rune() { return Convert.FromBase64String(Data_Symbol_rune); }
    public static byte[] Symbol_odin() { return Convert.FromBase64String(Data_Symbol_odin); }

    /// <summary>
    /// One x offset per reel: the middle reel at zero, the outer two 0.26 either side.
    /// </summary>
    public static readonly float[] ReelX = { -0.26f, 0f, 0.26f };
    /// <summary>
    /// Sixteen x,y pairs, pair k at [2k] and [2k+1], going round a loop: along the top at y 1.62,
    /// down the right at x 0.425, back along the bottom at y 1.10, then up the left.
    /// </summary>
    public static readonly float[] BulbXY = { -0.340f, 1.62f, -0.170f, 1.62f,
        0.000f, 1.62f, 0.170f, 1.62f, 0.340f, 1.62f, 0.425f, 1.5f, 0.425f, 1.36f,
        0.425f, 1.22f, 0.340f, 1.1f, 0.170f, 1.10f, 0.000f, 1.10f, -0.170f, 1.10f,
        -0.340f, 1.10f, -0.425f, 1.22f, -0.425f, 1.36f, -0.425f, 1.5f };
  }
}
