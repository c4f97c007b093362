/*
 * Holds the high-roller list for the current session and moves it between server and clients over
 * four routed RPCs. SetUp registers them once per ZRoutedRpc instance, so a new session starts
 * from an empty list; the server then loads its saved copy from a per-world file. Wins and wipes
 * go to the server, which judges them, bumps Version, saves and broadcasts the encoded list.
 * Clients replace their copy from that broadcast, or from an answer to the request the List getter
 * sends at most once a minute.
 */
using System;
using System.IO;
using BepInEx;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Who has won a lot, the server's copy and the copy each game is showing.
    /// </summary>
    public static class HighRollers
    {
        private static HighRollerList list = new HighRollerList();
        /// <summary>
        /// Starts far in the past so the first List read on a client asks at once.
        /// </summary>
        private static float askedAt = -1000f;
        /// <summary>
        /// The RPC object the handlers were registered on; a different one means a new session and
        /// a fresh setup.
        /// </summary>
        private static ZRoutedRpc setUpOn;

        /// <summary>
        /// Goes up on every change, the boards watch it
        /// </summary>
        public static int Version { get; private set; }

        public static HighRollerList List
        {
            get
            {
                SetUp();
                // Only clients ask; the server's list is the one it loaded and keeps.
                if (isSetUp && ZNet.instance != null && !ZNet.instance.IsServer() && Time.time - askedAt > 60f)
                {
                    askedAt = Time.time;
                    ZRoutedRpc.instance.InvokeRoutedRPC("Casino_RollerAsk");
                }
                return list;
            }
        }

        private static bool isSetUp => setUpOn != null && setUpOn == ZRoutedRpc.instance;

        /// <summary>
        /// A player has won this much at a game. Only asks for the board when it is big enough to be on it.<para/>
        /// The server judges again, since the claim comes from another computer.
        /// </summary>
        public static void Report(string name, long coins, string game)
        {
            SetUp();
            if (!isSetUp || coins <= 0 || string.IsNullOrEmpty(name))
            {
                return;
            }
            // Lowest is 0 until the list holds Max wins, so until then any positive win is sent;
            // after that, only one beating tenth place.
            if (coins <= list.Lowest)
            {
                return;
            }
            ZRoutedRpc.instance.InvokeRoutedRPC("Casino_RollerWin", name, coins, game ?? "");
        }

        public static void Clear()
        {
            SetUp();
            if (isSetUp)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC("Casino_RollerClear");
            }
        }

        internal static void SetUp()
        {
            if (isSetUp || ZRoutedRpc.instance == null || ZNet.instance == null)
            {
                return;
            }

            // A list shown in an earlier session is dropped, and Version rises so boards repaint.
            list = new HighRollerList();
            Version++;
            askedAt = -1000f;

            ZRoutedRpc.instance.Register<string, long, string>("Casino_RollerWin", RPC_Win);
            ZRoutedRpc.instance.Register<string>("Casino_RollerList", RPC_List);
            ZRoutedRpc.instance.Register("Casino_RollerAsk", RPC_Ask);
            ZRoutedRpc.instance.Register("Casino_RollerClear", RPC_Clear);
            setUpOn = ZRoutedRpc.instance;

            if (ZNet.instance.IsServer())
            {
                list = Load();
                CasinoPlugin.Log.LogInfo("High rollers ready: " + list.Entries.Count + " win(s) on the board.");
            }
        }

        private static void RPC_Win(long sender, string name, long coins, string game)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer())
            {
                return;
            }
            // Offer cleans the name and game, keeps only a name's best win, and returns false when
            // nothing changes, so nothing is saved or sent then.
            if (!list.Offer(name, coins, game))
            {
                return;
            }
            Changed();
        }

        private static void RPC_Clear(long sender)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer())
            {
                return;
            }
            // The server's own player may wipe the board, as may anyone the server lists as an
            // admin.
            if (sender != ZNet.GetUID() && !CasinoAccess.PeerIsAdmin(sender))
            {
                return;
            }
            list.Clear();
            Changed();
        }

        private static void Changed()
        {
            Version++;
            Save(list);
            // Sent to everybody; RPC_List ignores it on the server.
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "Casino_RollerList", list.Encode());
        }

        private static void RPC_Ask(long sender)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer())
            {
                return;
            }
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, "Casino_RollerList", list.Encode());
        }

        private static void RPC_List(long sender, string text)
        {
            // The server owns the list, so a list arriving there is ignored.
            if (ZNet.instance != null && ZNet.instance.IsServer())
            {
                return;
            }
            HighRollerList fresh = HighRollerList.Decode(text);
            // Comparing the encoded text skips a copy identical to the one held, so Version, and
            // the boards' repaint, only move on a real change.
            if (fresh.Encode() == list.Encode())
            {
                return;
            }
            list = fresh;
            Version++;
        }

        private static string FilePath()
        {
            string world = ZNet.instance != null ? ZNet.instance.GetWorldName() : "world";
            foreach (char bad in Path.GetInvalidFileNameChars())
            {
                // A world named a/b gives a_b, so the world name works as part of a file name.
                world = world.Replace(bad, '_');
            }
            return Path.Combine(Paths.ConfigPath, "com.vellezo.norvador.highrollers." + world + ".txt");
        }

        private static HighRollerList Load()
        {
            try
            {
                string path = FilePath();
                if (File.Exists(path))
                {
                    // A missing file, or any error while reading, gives an empty list.
                    return HighRollerList.Decode(File.ReadAllText(path));
                }
            }
            catch (Exception ex)
            {
                CasinoPlugin.Log.LogWarning("Could not read the high rollers: " + ex.Message);
            }
            return new HighRollerList();
        }

        private static void Save(HighRollerList rollers)
        {
            try
            {
                // A failed write is only logged; the list in memory has already changed and is
                // still sent.
                File.WriteAllText(FilePath(), rollers.Encode());
            }
            catch (Exception ex)
            {
                CasinoPlugin.Log.LogWarning("Could not save the high rollers: " + ex.Message);
            }
        }
    }
}
