// The host's part: loads the plug-in as BepInEx would, then starts the game's world so the
// plug-in's vanilla-prefab handlers run. The tests load the plug-in the same way.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;

namespace NorvaDor.Example
{
    public static class Host
    {
        /// <summary>Finds the [BepInPlugin] class in the mod's assembly and adds it to a game
        /// object, which runs its Awake; then starts the world and spawns the player.</summary>
        public static BaseUnityPlugin Load(string configDir, string playerName = "Viking", int coins = 1000)
        {
            Paths.ConfigPath = configDir;
            Directory.CreateDirectory(configDir);
            var type = typeof(CasinoPlugin).Assembly.GetTypes()
                .First(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(BepInPlugin), false).Any());
            var holder = new GameObject("BepInEx_Manager");
            var plugin = (BaseUnityPlugin)holder.AddComponent(type);
            StandIn.World.Start();
            StandIn.World.SpawnPlayer(playerName, coins);
            return plugin;
        }

        /// <summary>The seat of the looked-at piece nearest to the part looked at, or null.</summary>
        public static Chair SeatNear(GameObject looked)
        {
            if (!looked) return null;
            return (looked.GetComponentInParent<Piece>() ?? (Component)looked.transform).GetComponentsInChildren<Chair>()
                .OrderBy(c => Vector3.Distance(c.transform.position, looked.transform.position)).FirstOrDefault();
        }
    }
}
