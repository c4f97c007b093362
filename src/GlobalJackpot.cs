using System;
using System.Globalization;
using System.IO;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace NorvaDor
{
  /// <summary>
  /// The slot cabinets' jackpot is one pot for the whole world, in hundredths.
  ///
  /// The server holds it, keeps it per world in a small file in the BepInEx
  /// config folder, and answers two routed calls: a pay that saves and tells
  /// everybody the new value, and a plain value query. Clients keep the copy the
  /// server tells them and ask again at most once a minute.
  /// </summary>
  public static class GlobalJackpot
  {
    static long value;
    static float askedAt = -1000f;
    static ZRoutedRpc setUpOn;

    static bool isSetUp { get { return setUpOn != null && setUpOn == ZRoutedRpc.instance; } }

    /// <summary>The shared pot, in hundredths.</summary>
    public static long Value
    {
      get
      {
        SetUp();
        if (isSetUp && ZNet.instance != null && !ZNet.instance.IsServer() &&
            Time.time - askedAt > 60f)
        {
          askedAt = Time.time;
          ZRoutedRpc.instance.InvokeRoutedRPC("Casino_PotAsk");
        }
        return value;
      }
    }

    /// <summary>Pays into the pot, or takes out of it with a negative amount.</summary>
    public static void Add(long delta)
    {
      SetUp();
      if (!isSetUp || delta == 0L || ZNet.instance == null) return;
      // A client moves its own copy at once; the server answers with the real value.
      if (!ZNet.instance.IsServer()) value = Math.Max(0L, value + delta);
      ZRoutedRpc.instance.InvokeRoutedRPC("Casino_PotAdd", delta);
    }

    /// <summary>
    /// Registers the routed RPCs against the current ZRoutedRpc instance, once per
    /// instance; the server then loads the saved pot.
    /// </summary>
    internal static void SetUp()
    {
      if (isSetUp || ZRoutedRpc.instance == null || ZNet.instance == null) return;
      value = 0L;
      askedAt = -1000f;
      ZRoutedRpc.instance.Register<long>("Casino_PotAdd", RPC_Add);
      ZRoutedRpc.instance.Register<long>("Casino_PotValue", RPC_Value);
      ZRoutedRpc.instance.Register("Casino_PotAsk", RPC_Ask);
      setUpOn = ZRoutedRpc.instance;
      if (ZNet.instance.IsServer()) value = Load();
      CasinoPlugin.Log.LogInfo("Shared slot jackpot ready" +
        (ZNet.instance.IsServer() ? ": " + (value / 100L) + " coins in the world-wide pot." : "."));
    }

    static void RPC_Add(long sender, long delta)
    {
      if (ZNet.instance == null || !ZNet.instance.IsServer()) return;
      value = Math.Max(0L, value + delta);
      Save(value);
      ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "Casino_PotValue", value);
    }

    static void RPC_Ask(long sender)
    {
      if (ZNet.instance == null || !ZNet.instance.IsServer()) return;
      ZRoutedRpc.instance.InvokeRoutedRPC(sender, "Casino_PotValue", value);
    }

    static void RPC_Value(long sender, long total)
    {
      // The server's own value is the one that counts.
      if (ZNet.instance != null && ZNet.instance.IsServer()) return;
      value = Math.Max(0L, total);
    }

    static string FilePath()
    {
      string world = ZNet.instance != null ? ZNet.instance.GetWorldName() : "world";
      foreach (char bad in Path.GetInvalidFileNameChars()) world = world.Replace(bad, '_');
      return Path.Combine(Paths.ConfigPath,
        "com.vellezo.norvador.jackpot-hundredths." + world + ".txt");
    }

    static long Load()
    {
      try
      {
        string path = FilePath();
        long total;
        if (File.Exists(path) &&
            long.TryParse(File.ReadAllText(path).Trim(), NumberStyles.Integer,
                          CultureInfo.InvariantCulture, out total)) return Math.Max(0L, total);
      }
      catch (Exception e) { CasinoPlugin.Log.LogWarning("Could not read the slot jackpot: " + e.Message); }
      return 0L;
    }

    static void Save(long total)
    {
      try { File.WriteAllText(FilePath(), total.ToString(CultureInfo.InvariantCulture)); }
      catch (Exception e) { CasinoPlugin.Log.LogWarning("Could not save the slot jackpot: " + e.Message); }
    }
  }

  [HarmonyPatch(typeof(Game), "Start")]
  internal static class JackpotSetUpPatch
  {
    static void Postfix()
    {
      try { GlobalJackpot.SetUp(); }
      catch (Exception e) { CasinoPlugin.Log.LogWarning("Could not set up the shared slot jackpot: " + e.Message); }
      try { HighRollers.SetUp(); }
      catch (Exception e) { CasinoPlugin.Log.LogWarning("Could not set up the high rollers: " + e.Message); }
    }
  }
}
