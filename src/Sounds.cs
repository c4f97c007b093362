using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Sounds for the casino tables, taken from the game.
    /// Each cue is pointed at one of the game's own sound prefabs, so it sounds like
    /// Valheim, and re-pointing a cue is a config line rather than a code change.
    ///
    /// The prefab does the playing: its ZSFX applies the game's own volume settings.
    /// Sounds further than the range from the local player are skipped, and each
    /// played sound removes itself when done.
    /// </summary>
    public static class CasinoSounds
    {
        private const float Range = 25f;
        private const float Lifetime = 12f;

        private static ConfigEntry<bool> enabled;
        private static ConfigEntry<float> volume;
        private static ConfigEntry<float> slotVolume;
        private static ConfigEntry<float> diceVolume;
        private static readonly Dictionary<CasinoSound, ConfigEntry<string>> prefabs
            = new Dictionary<CasinoSound, ConfigEntry<string>>();
        private static readonly HashSet<string> missing = new HashSet<string>();

        /// <summary>
        /// Cues played quieter than the rest.
        /// </summary>
        private static readonly Dictionary<CasinoSound, float> levels = new Dictionary<CasinoSound, float>
        {
            { CasinoSound.ReelStop, 0.35f }
        };

        public static bool Enabled => enabled != null && enabled.Value;
        public static float Volume => volume != null ? Mathf.Clamp(volume.Value, 0f, 4f) : 1f;

        /// <summary>Extra loudness for everything the slot machines play, over Sounds.Volume.</summary>
        public static float SlotVolume => slotVolume != null ? Mathf.Clamp(slotVolume.Value, 0f, 4f) : 1f;

        /// <summary>Loudness of the dice tumbling down the craps table, over the game's effects volume.</summary>
        public static float DiceVolume => diceVolume != null ? Mathf.Clamp01(diceVolume.Value) : 0.3f;

        public static void Bind(ConfigFile config)
        {
            enabled = config.Bind("Sounds", "Enabled", true, "Play sounds at the casino tables.");
            volume = config.Bind("Sounds", "Volume", 1f,
                "Loudness of the casino sounds, on top of the game's own effects volume. 1 = as the game plays them, 0.5 = half.");
            slotVolume = config.Bind("Sounds", "SlotMachineVolume", 1f,
                "Loudness of everything the slot machines play (lever, reels, wins and idle jingles), " +
                "on top of Sounds.Volume. 1 = normal, 0.5 = half, 0 = silent.");

            Add(config, CasinoSound.Bet, "sfx_coins_placed", "Coins put down to join a hand.");
            Add(config, CasinoSound.Card, "sfx_gui_moveitem", "A card dealt or turned over.");
            Add(config, CasinoSound.Select, "sfx_gui_select", "Changing the bet or moving to the next option (only you hear this).");
            Add(config, CasinoSound.LockIn, "sfx_gui_button", "Locking in a pick (only you hear this).");
            Add(config, CasinoSound.Win, "sfx_coins_pile_placed", "You won (only you hear this, except at the slot machine).");
            Add(config, CasinoSound.BigWin, "sfx_secretfound", "A big win: a natural blackjack or a payout of five times the bet or more (only you hear this).");
            Add(config, CasinoSound.Lose, "sfx_wood_blocked", "You lost (only you hear this).");
            Add(config, CasinoSound.CoinToss, "sfx_coins_placed", "The coin being thrown.");
            Add(config, CasinoSound.CoinLand, "sfx_coins_placed", "The coin landing.");
            Add(config, CasinoSound.Lever, "sfx_lever", "The slot machine's lever being pulled.");
            Add(config, CasinoSound.ReelStop, "sfx_build_hammer_wood", "Each slot machine reel stopping.");
            Add(config, CasinoSound.Jackpot, "sfx_levelup", "Three Odins on the slot machine.");

            diceVolume = config.Bind("Sounds", "DiceVolume", 0.3f,
                "Loudness of the dice tumbling down the craps table (0 to 1), on top of Sounds.Volume " +
                "and the game's effects volume. 0 = silent.");
        }

        private static void Add(ConfigFile config, CasinoSound cue, string prefab, string what)
        {
            prefabs[cue] = config.Bind("Sounds", cue.ToString(), prefab,
                what + " The name of a vanilla sound prefab; empty = silent. Use the casino_sounds and casino_sound console commands to find and try others.");
        }

        /// <summary>Play a cue somewhere. Only a local player close enough hears it.</summary>
        public static void Play(CasinoSound cue, Vector3 position, float scale = 1f)
        {
            if (enabled == null || !enabled.Value
                || !prefabs.TryGetValue(cue, out ConfigEntry<string> name))
            {
                return;
            }
            float level = levels.TryGetValue(cue, out float configured) ? configured : 1f;
            PlayPrefab(name.Value, position, level * scale);
        }

        /// <summary>
        /// Play any prefab by name. Returns false only if it can't be found (so a test command
        /// can report an unknown name).
        /// </summary>
        public static bool PlayPrefab(string prefabName, Vector3 position, float level = 1f)
        {
            prefabName = (prefabName ?? "").Trim();
            if (prefabName.Length == 0)
            {
                return true;
            }
            Player local = Player.m_localPlayer;
            if (local == null || ZNetScene.instance == null)
            {
                return true;
            }
            if ((local.transform.position - position).sqrMagnitude > Range * Range)
            {
                return true;
            }
            GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
            if (prefab == null)
            {
                prefab = PrefabManager.Cache.GetPrefab<GameObject>(prefabName);
            }
            if (prefab == null)
            {
                if (missing.Add(prefabName))
                {
                    CasinoPlugin.Log.LogWarning("Sound prefab not found: " + prefabName);
                }
                return false;
            }

            try
            {
                // Keep any ZNetView on the prefab from setting itself up on the network;
                // this is a local copy only.
                bool old = ZNetView.m_forceDisableInit;
                ZNetView.m_forceDisableInit = true;
                GameObject instance;
                try
                {
                    instance = Object.Instantiate(prefab, position, Quaternion.identity);
                }
                finally
                {
                    ZNetView.m_forceDisableInit = old;
                }

                float final = Mathf.Clamp(volume.Value, 0f, 4f) * level;
                foreach (ZSFX sfx in instance.GetComponentsInChildren<ZSFX>(true))
                {
                    // ZSFX is the game's own sound component; this only turns the sound up or
                    // down on top of it.
                    sfx.SetVolumeModifier(final);
                }
                // Remove the object after the sound has finished.
                Object.Destroy(instance, Lifetime);
            }
            catch (System.Exception e)
            {
                if (missing.Add(prefabName))
                {
                    CasinoPlugin.Log.LogWarning("Could not play sound " + prefabName + ": " + e.Message);
                }
            }
            return true;
        }

        /// <summary>Sound prefabs whose name contains the filter (used by the test command).</summary>
        public static List<string> PrefabNames(string filter)
        {
            if (ZNetScene.instance == null)
            {
                return new List<string>();
            }
            return new List<string>(ZNetScene.instance.GetPrefabNames()
                .Where(n => n.StartsWith("sfx_", System.StringComparison.OrdinalIgnoreCase))
                .Where(n => string.IsNullOrEmpty(filter)
                    || n.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(n => n, System.StringComparer.OrdinalIgnoreCase));
        }
    }

    /// <summary>List the game's sound prefabs (the ones you can point a casino sound at).</summary>
    public class ListSoundsCommand : ConsoleCommand
    {
        public override string Name => "casino_sounds";
        public override string Help => "[filter] - list the game's sound prefabs, e.g. casino_sounds coin";

        public override void Run(string[] args)
        {
            List<string> names = CasinoSounds.PrefabNames(args.Length > 0 ? args[0] : "");
            if (names.Count == 0)
            {
                Console.instance.Print("No sound prefabs found (load into a world first).");
                return;
            }
            Console.instance.Print(string.Join(", ", names.ToArray()));
            Console.instance.Print(names.Count + " sounds. Try one with: casino_sound <name>");
        }
    }

    /// <summary>Give the next slot machine spin (yours) the big one, or add to a jackpot.</summary>
    public class JackpotCommand : ConsoleCommand
    {
        public override string Name => "casino_jackpot";
        public override string Help => "[add <coins>] - force the next slot spin to hit the jackpot, or add coins to the pot";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            if (args.Length >= 2 && args[0].ToLowerInvariant() == "add")
            {
                if (!long.TryParse(args[1], out long bet) || bet <= 0)
                {
                    Console.instance.Print("Usage: casino_jackpot add <coins>");
                    return;
                }
                // Pointed at a machine, this adds to that machine's own jackpot; anywhere
                // else it goes in the world-wide one.
                GameObject h = Player.m_localPlayer != null
                    ? Player.m_localPlayer.GetHoverObject() : null;
                SlotMachine machine = h != null ? h.GetComponentInParent<SlotMachine>() : null;
                if (machine != null)
                {
                    machine.AddToJackpot(bet * 100);
                }
                else
                {
                    GlobalJackpot.Add(bet * 100);
                }
                Console.instance.Print("Added " + bet + " coins to " + (machine != null
                    ? "that machine's jackpot."
                    : "the world-wide jackpot (look at a machine to add to its own pot)."));
                return;
            }
            SlotMachine.ForceJackpot = true;
            Console.instance.Print("The next slot machine spin you deal will land on three Odins.");
        }
    }

    /// <summary>Play a game sound by name, to preview one before settling on it.</summary>
    public class PlaySoundCommand : ConsoleCommand
    {
        public override string Name => "casino_sound";
        public override string Help => "<name> - play one of the game's sound prefabs where you stand";

        public override void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            if (args.Length == 0 || player == null)
            {
                Console.instance.Print("Usage: casino_sound <name> (while in a world)");
                return;
            }
            if (!CasinoSounds.PlayPrefab(args[0], player.transform.position))
            {
                Console.instance.Print("No prefab called " + args[0]);
            }
        }
    }
}
