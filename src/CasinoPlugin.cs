/*
 * Registers the casino mod with BepInEx and Jotunn. Awake binds every setting, applies Harmony
 * patches, binds sound settings, adds console commands, and then waits for the vanilla prefabs to
 * exist. Entries bound through Synced are flagged admin-only, which Jotunn uses to push the
 * server's values to clients; entries made with plain Config.Bind stay per player. Once vanilla
 * prefabs are available, AddTables clones the vanilla round table for each casino piece. For each
 * one it attaches a game component and a model, renders an icon, adds seats where needed and
 * registers the piece with the Hammer. The static config entries are the shared state that other
 * classes read at runtime.
 */
using System;
using System.Globalization;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Jotunn refuses a connection unless both sides run this mod at the same major and minor
    /// version; the patch number may differ.
    /// </summary>
    [BepInPlugin(Guid, ModName, Version)]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class CasinoPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Guid doubles as the BepInEx plugin id and as the Harmony instance id in Awake.
        /// </summary>
        public const string Guid = "com.vellezo.norvador";
        public const string ModName = "NorvaDor";
        public const string Version = "0.10.0";

        /// <summary>
        /// Set at the very start of Awake, and static so the static FilterDown can log through it;
        /// it is null until Awake runs.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;

        /// <summary>
        /// Static so game components can read settings directly. Entries created through Synced
        /// carry the admin-only flag, while those from Config.Bind belong to each player.
        /// </summary>
        public static ConfigEntry<int> LobbySeconds;
        public static ConfigEntry<int> MaxPlayers;
        public static ConfigEntry<bool> RequireSeated;
        public static ConfigEntry<bool> SpawnChairs;
        public static ConfigEntry<bool> RenderIcons;
        public static ConfigEntry<string> IconRotation;
        public static ConfigEntry<int> IconSize;
        public static ConfigEntry<float> ChairRadius;
        public static ConfigEntry<float> BankRadius;
        public static ConfigEntry<KeyboardShortcut> HouseKey;
        public static ConfigEntry<KeyboardShortcut> CollectKey;
        public static ConfigEntry<bool> ShowRaven;

        public static ConfigEntry<int> BetPerHand;
        public static ConfigEntry<float> PayoutMultiplier;

        public static ConfigEntry<int> BlackjackBet;
        public static ConfigEntry<float> BlackjackPayout;
        public static ConfigEntry<int> TurnSeconds;
        public static ConfigEntry<KeyboardShortcut> DoubleKey;
        public static ConfigEntry<KeyboardShortcut> SplitKey;

        /// <summary>
        /// Bet and payout lists are kept as raw strings here; nothing in this class parses them.
        /// </summary>
        public static ConfigEntry<string> SlotsBets;
        public static ConfigEntry<float> SlotsSeatDistance;
        public static ConfigEntry<int> SlotsHoverDrop;
        public static ConfigEntry<int> SpinSeconds;
        public static ConfigEntry<int> SlotsJackpotPerSpin;
        public static ConfigEntry<int> RouletteChip;
        public static ConfigEntry<int> RouletteMaxChips;
        public static ConfigEntry<int> RouletteBetSeconds;

        public static ConfigEntry<string> PokerBets;
        public static ConfigEntry<string> PokerPayouts;
        public static ConfigEntry<int> PokerIdleSeconds;
        public static ConfigEntry<int> PokerHoverDrop;

        public static ConfigEntry<int> CrapsBet;
        public static ConfigEntry<int> CrapsMaxChips;

        public static ConfigEntry<int> RideBusBet;
        public static ConfigEntry<int> PickSeconds;
        public static ConfigEntry<string> RideBusPayouts;

        private void Awake()
        {
            // Assigned before anything else so that the warnings logged further down already have
            // a logger.
            Log = Logger;

            LobbySeconds = Synced("Shared", "LobbySeconds", 10, "Seconds a table waits for more players after the first bet.");
            MaxPlayers = Synced("Shared", "MaxPlayers", 8, "Maximum players in one hand.");
            RequireSeated = Synced("Shared", "RequireSeated", true, "Players must be sitting (sit emote or chair) to play.");
            SpawnChairs = Synced("Shared", "SpawnChairs", true, "Tables and slot machines come with their own seats. Off = no seats; bring your own chairs.");
            // RenderIcons, IconSize, IconRotation and ChairRadius use plain Config.Bind, so each
            // player's own value applies and the server does not override it.
            RenderIcons = Config.Bind("Shared", "RenderIcons", true, "Draw the build-menu icons from the actual slot machine and table models. Off = use the vanilla table icon.");
            IconSize = Config.Bind("Shared", "IconSize", 128, "Size in pixels of the build-menu icons. They are drawn at four times this size and filtered down, which keeps them smooth.");
            // With the empty default, SetIcon gets a single part after splitting and keeps
            // Jotunn's isometric rotation.
            IconRotation = Config.Bind("Shared", "IconRotation", "", "Optional view angle for the build-menu icons as three comma-separated Euler angles, e.g. \"20,200,0\". Empty = Jotunn's standard isometric view.");
            ChairRadius = Config.Bind("Shared", "ChairRadius", 1.6f, "Distance in metres from a table's centre to its seats. Takes effect the next time the game starts.");

            BetPerHand = Synced("CoinFlip", "BetPerHand", 50, "Coins each player stakes per flip (set when a table is built).");
            PayoutMultiplier = Synced("CoinFlip", "PayoutMultiplier", 1.9f, "Total coins returned on a win, as a multiple of the bet.");

            // This uses the same key as the coin flip bet but a different section, so the config
            // file holds them as separate entries; RideBusBet works the same way.
            BlackjackBet = Synced("Blackjack", "BetPerHand", 100, "Coins each player stakes per hand (set when a table is built).");
            BlackjackPayout = Synced("Blackjack", "BlackjackPayout", 2.5f, "Total coins returned for a natural blackjack, as a multiple of the bet.");
            TurnSeconds = Synced("Blackjack", "TurnSeconds", 20, "Seconds players have to hit/stand before everyone left is forced to stand.");
            // Key bindings are never synced, so each player chooses their own.
            DoubleKey = Config.Bind("Blackjack", "DoubleKey", new KeyboardShortcut(UnityEngine.KeyCode.K), "Double down: on your first two cards, put up a second stake, take one more card and stand.");
            SplitKey = Config.Bind("Blackjack", "SplitKey", new KeyboardShortcut(UnityEngine.KeyCode.L), "Split: with a pair, put up a second stake and play the two cards as two hands.");

            SlotsBets = Synced("Slots", "BetOptions", "10,50,100,500", "Comma-separated bet sizes in coins (set when a machine is built).");
            SpinSeconds = Synced("Slots", "SpinSeconds", 3, "Seconds the reels spin before the result is shown.");
            SlotsJackpotPerSpin = Synced("Slots", "JackpotPerSpin", 1, "Coins added to the progressive jackpot by every spin, whatever the bet. They come from nowhere, not from the player or a bank. Three Odins wins the jackpot on top of the usual prize: all of it at the machine's largest bet, a share in proportion at smaller bets. 0 = no jackpot.");
            SlotsSeatDistance = Config.Bind("Slots", "SeatDistance", 1.4f, "Distance in metres from a slot machine to its seat. Takes effect the next time the game starts.");
            SlotsHoverDrop = Config.Bind("Slots", "HoverTextDrop", 8, "Blank lines put above the hover text so it sits below the reel window instead of over it. 0 = right at the crosshair.");
            RouletteChip = Synced("Roulette", "ChipSize", 10, "Coins in one roulette chip: every click on the betting panel puts one chip on a bet (set when a table is built).");
            RouletteMaxChips = Synced("Roulette", "MaxChips", 20, "The most chips one player may have on any one roulette bet.");
            RouletteBetSeconds = Synced("Roulette", "BetSeconds", 10, "Seconds bets stay open after the first chip of a round, before the wheel is spun.");
            // A saved value of exactly 20 is written back as 10 on every start, so 20 cannot be
            // kept; any other value, 19 or 21 included, stays as set.
            if (RouletteBetSeconds.Value == 20) RouletteBetSeconds.Value = 10;

            PokerBets = Synced("VideoPoker", "BetOptions", "10,50,100,500", "Comma-separated bet sizes in coins for the video poker machines on a Mead Bar (set when a bar is built).");
            PokerPayouts = Synced("VideoPoker", "Payouts", "250,50,25,9,6,4,3,2,1", "What each hand returns as a multiple of the bet, stake included: royal flush, straight flush, four of a kind, full house, flush, straight, three of a kind, two pair, jacks or better. Nine whole numbers. The machines' paytables are repainted to match.");
            PokerIdleSeconds = Synced("VideoPoker", "IdleSeconds", 90, "A hand left waiting this many seconds is drawn for the player, keeping the cards the machine suggests, so a machine is never stuck.");
            PokerHoverDrop = Config.Bind("VideoPoker", "HoverTextDrop", 7, "Blank lines put above the hover text so it sits below the cards instead of over them. 0 = right at the crosshair.");

            CrapsBet = Synced("Craps", "ChipSize", 25, "Coins in one chip at a craps table: every press puts one chip on a bet (set when a table is built).");
            CrapsMaxChips = Synced("Craps", "MaxChips", 10, "The most chips a player may have on any one craps bet. Odds are limited separately, to three times the line bet.");

            RideBusBet = Synced("RideTheBus", "BetPerHand", 100, "Coins each player stakes per hand (set when a table is built).");
            PickSeconds = Synced("RideTheBus", "PickSeconds", 15, "Seconds players have to lock in a pick each round. Anyone who hasn't cashes out.");
            RideBusPayouts = Synced("RideTheBus", "Payouts", "2,2.5,3.5,12", "Total return as a multiple of the bet after clearing round 1, 2, 3 and 4. Four comma-separated numbers, each at least 1 and not decreasing.");

            // Synced, so every client uses the server's radius.
            BankRadius = Synced("Bank", "Radius", 20f, "How close (in metres) a House Bank must be to a table or slot machine for it to play against that bank.");
            HouseKey = Config.Bind("Bank", "HouseKey", new KeyboardShortcut(UnityEngine.KeyCode.H), "While looking at a table or slot machine you built: switch its house between infinite coins and your House Bank.");
            ShowRaven = Config.Bind("Shared", "Raven", true, "Hugin, the raven from the tutorial, lands by your cards while you are in a hand of blackjack or Ride the Bus. Only you see your own raven.");
            CollectKey = Config.Bind("Shared", "CollectWinningsKey", new KeyboardShortcut(UnityEngine.KeyCode.J), "While looking at any casino table or slot machine: collect winnings that didn't fit in your pack.");

            // PatchAll applies every Harmony patch class in this assembly under the plugin's Guid.
            // If patching throws, only a warning is logged and loading carries on, so the pieces
            // are still added without the patched behaviour.
            try { new HarmonyLib.Harmony(Guid).PatchAll(); }
            catch (Exception ex) { Log.LogWarning("Could not protect House Banks from being removed by other players: " + ex.Message); }

            // Sound settings are bound on the same config file before any piece exists.
            CasinoSounds.Bind(Config);
            SlotAmbience.Bind(Config);
            // Console commands are registered once here and do not depend on the prefab event
            // below.
            CommandManager.Instance.AddConsoleCommand(new ListSoundsCommand());
            CommandManager.Instance.AddConsoleCommand(new PlaySoundCommand());
            CommandManager.Instance.AddConsoleCommand(new JackpotCommand());
            CommandManager.Instance.AddConsoleCommand(new HighRollersCommand());
            CommandManager.Instance.AddConsoleCommand(new PokerCommand());
            // Pieces can only be cloned once the vanilla prefabs exist, so their creation waits
            // for this event; AddTables unsubscribes itself on its first call.
            PrefabManager.OnVanillaPrefabsAvailable += AddTables;
        }

        /// <summary>
        /// Appends " Set by the server." to the description and sets IsAdminOnly, which Jotunn uses
        /// to sync the entry from the server and lock it for non-admins. For example, "Maximum
        /// players in one hand." is shown as "Maximum players in one hand. Set by the server."
        /// </summary>
        private ConfigEntry<T> Synced<T>(string section, string key, T value, string description)
        {
            return Config.Bind(section, key, value,
                new ConfigDescription(description + " Set by the server.",
                    null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
        }

        private void SetIcon(CustomPiece piece)
        {
            // With icons turned off, the piece keeps the icon it inherited from the cloned round
            // table.
            if (!RenderIcons.Value) return;
            try
            {
                var rotation = RenderManager.IsometricRotation;
                var parts = (IconRotation.Value ?? "").Split(',');
                // The default view is replaced only when the setting parses as exactly three
                // numbers. "20,200,0" gives Euler(20, 200, 0), while "20,200" or "a,b,c" keep the
                // isometric view. Invariant culture makes a dot the decimal mark on every system
                // locale.
                if (parts.Length == 3
                    && float.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                    && float.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var y)
                    && float.TryParse(parts[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var z))
                    rotation = Quaternion.Euler(x, y, z);

                // Clamped to 32–256 and then rendered at four times that size. A setting of 128
                // renders 512×512 and is filtered down to 128, while 500 becomes 256 and renders
                // 1024×1024.
                int size = Mathf.Clamp(IconSize.Value, 32, 256);
                var request = new RenderManager.RenderRequest(piece.PiecePrefab)
                {
                    Width = size * 4,
                    Height = size * 4,
                    Rotation = rotation,
                };
                // Downsampling in halves is what keeps the icons smooth. A single
                // filtered draw at the final size turns out soft, and even a
                // plain 1024 -> 256 GPU Blit comes out far softer than the same
                // reduction done half a step at a time.
                var icon = FilterDown(RenderManager.Instance.Render(request), size);

                // The icon is written onto the prefab's Piece, so every copy built later shows it.
                // If rendering returned null, the inherited icon stays.
                var w = piece.PiecePrefab.GetComponent<Piece>();
                if (icon != null && w != null) w.m_icon = icon;
                else Log.LogWarning("Could not render an icon for " + piece.PiecePrefab.name + "; keeping the default.");
            }
            catch (Exception ex)
            {
                // Any render failure is caught and logged, so a bad icon never stops AddTables or
                // AddDecor from registering the piece.
                Log.LogWarning("Icon render failed for " + piece.PiecePrefab.name + ": " + ex.Message);
            }
        }

        // The RenderManager camera is Linear; RGBA16f would re-apply gamma.
        private static Sprite FilterDown(Sprite source, int size)
        {
            // Only the width is read, because SetIcon always requests equal width and height.
            if (source == null) return null;
            try
            {
                Texture current = source.texture;
                RenderTexture step = null;
                int w = current.width;
                // Each pass halves the width but never drops below size. For size 128 it goes 512
                // → 256 → 128, and for size 33 it goes 132 → 66 → 33. Every pass blits the
                // previous texture into a fresh bilinear temporary.
                while (w > size)
                {
                    w = Mathf.Max(size, w / 2);
                    var next = RenderTexture.GetTemporary(w, w, 0, RenderTextureFormat.ARGB32);
                    next.filterMode = FilterMode.Bilinear;
                    Graphics.Blit(current, next);
                    // The previous temporary is released only after it has been blitted from. The
                    // first pass reads the sprite's own texture, which is not a temporary and is
                    // never released here.
                    if (step != null) RenderTexture.ReleaseTemporary(step);
                    step = next;
                    current = next;
                }
                // No pass ran because the render was already at or below the target width, so the
                // original sprite is returned untouched.
                if (step == null) return source;

                // ReadPixels copies from whatever RenderTexture is active, so the last step is
                // made active and the earlier active texture is restored afterwards.
                var previous = RenderTexture.active;
                RenderTexture.active = step;
                // No mipmaps are created; Apply uploads the pixels just read into the texture.
                var tex = new Texture2D(w, w, TextureFormat.RGBA32, false);
                tex.ReadPixels(new Rect(0, 0, w, w), 0, 0);
                tex.Apply();
                tex.filterMode = FilterMode.Bilinear;
                RenderTexture.active = previous;
                // The last temporary can go once its pixels live in the Texture2D.
                RenderTexture.ReleaseTemporary(step);
                // The pivot sits at the centre with 100 pixels per unit, and the sprite is square
                // at the final width.
                return Sprite.Create(tex, new Rect(0, 0, w, w), new Vector2(0.5f, 0.5f), 100f);
            }
            catch (Exception ex)
            {
                // The unfiltered render is still a usable icon, only at four times the requested
                // size.
                Log.LogWarning("Icon filtering failed, using the unfiltered icon: " + ex.Message);
                return source;
            }
        }

        private void AddSeats(CustomPiece piece, Color cushion, bool tall)
        {
            // Seat layout comes from a CasinoTableBase on the prefab, so the game component must
            // already be attached. A prefab without one throws inside the try, and the piece is
            // only logged and left without seats.
            var table = piece.PiecePrefab.GetComponent<CasinoTableBase>();
            // The cushion colour is passed through to the seats, and tall is true only for the
            // slot machine.
            try { TableSeats.Build(piece.PiecePrefab, table.SeatLayout, table.SeatDistance, cushion, tall, table.SeatDistances, table.SeatPlaces, 0f, table.SeatTurns); }
            catch (Exception ex) { Log.LogWarning("Could not add seats to " + piece.PiecePrefab.name + ": " + ex.Message); }
        }

        /// <summary>
        /// The other item defaults to "Coins", and with that default the recipe is wood alone. Any
        /// other item adds a second requirement of coins units of it, as with the Gaming Pavilion
        /// at 60 Wood and 30 Stone.
        /// </summary>
        private void AddDecor(string prefabName, string name, string description, int wood, int coins, Action<GameObject> build, string other = "Coins")
        {
            // The try covers the whole piece, so a failure is logged and skips only that piece;
            // the decor pieces after it are still added.
            try
            {
                // Every decor piece is cloned from the vanilla round table and placed in the
                // Hammer's Furniture category. Each requirement is refundable when the piece is
                // deconstructed.
                var piece = new CustomPiece(prefabName, "piece_table_round", new PieceConfig
                {
                    Name = name,
                    Description = description,
                    PieceTable = "Hammer",
                    Category = "Furniture",
                    Requirements = other == "Coins"
                        ? new[] { new RequirementConfig("Wood", wood, 0, true) }
                        : new[] { new RequirementConfig("Wood", wood, 0, true), new RequirementConfig(other, coins, 0, true) },
                });
                // The model is built before SetIcon so the rendered icon shows it, and both happen
                // before AddPiece so Jotunn registers the finished prefab.
                build(piece.PiecePrefab);
                SetIcon(piece);
                PieceManager.Instance.AddPiece(piece);
            }
            catch (Exception ex) { Log.LogWarning("Could not add " + name + ": " + ex.Message); }
        }

        private void AddTables()
        {
            // Unsubscribing first means any later raise of the event does not clone and register
            // the pieces a second time.
            PrefabManager.OnVanillaPrefabsAvailable -= AddTables;

            // RequirementConfig("Wood", 10, 0, true) means ten wood, no extra amount per level,
            // refunded on deconstruction. These table steps sit outside any try, so an exception
            // outside SetIcon and AddSeats ends AddTables before the later pieces are registered.
            var coinFlip = new CustomPiece("piece_casino_table", "piece_table_round", new PieceConfig
            {
                Name = "Coin Flip Table",
                Description = "Sit down, bet on heads or tails, and let the coin decide.",
                PieceTable = "Hammer",
                Category = "Furniture",
                Requirements = new[] { new RequirementConfig("Wood", 10, 0, true) },
            });
            // Every table follows the same order: game component, model, icon, seats,
            // registration. Because the icon is rendered before AddSeats runs, it shows the table
            // without its chairs.
            coinFlip.PiecePrefab.AddComponent<CoinFlipTable>();
            CoinFlipTableModel.Build(coinFlip.PiecePrefab);
            SetIcon(coinFlip);
            AddSeats(coinFlip, new Color(0.13f, 0.22f, 0.46f), false);
            PieceManager.Instance.AddPiece(coinFlip);

            var blackjack = new CustomPiece("piece_casino_blackjack", "piece_table_round", new PieceConfig
            {
                Name = "Blackjack Table",
                Description = "Hit or stand against the house. Chairs fill the half of the table behind you.",
                PieceTable = "Hammer",
                Category = "Furniture",
                Requirements = new[] { new RequirementConfig("Wood", 10, 0, true) },
            });
            blackjack.PiecePrefab.AddComponent<BlackjackTable>();
            BlackjackTableModel.Build(blackjack.PiecePrefab);
            SetIcon(blackjack);
            AddSeats(blackjack, new Color(0.1f, 0.36f, 0.24f), false);
            PieceManager.Instance.AddPiece(blackjack);

            var slots = new CustomPiece("piece_casino_slots", "piece_table_round", new PieceConfig
            {
                Name = "Slot Machine",
                Description = "Pull the lever. Three of a kind pays big, a pair returns your bet.",
                PieceTable = "Hammer",
                Category = "Furniture",
                Requirements = new[] { new RequirementConfig("Wood", 10, 0, true) },
            });
            slots.PiecePrefab.AddComponent<SlotMachine>();
            SlotMachineModel.Build(slots.PiecePrefab);
            SetIcon(slots);
            // The slot machine is the only piece given tall seats; every other table passes false.
            AddSeats(slots, new Color(0.45f, 0.11f, 0.1f), true);
            PieceManager.Instance.AddPiece(slots);

            var busTable = new CustomPiece("piece_casino_ridethebus", "piece_table_round", new PieceConfig
            {
                Name = "Ride the Bus Table",
                Description = "Red or black, higher or lower, inside or outside, then the suit. Cash out any time from round two.",
                PieceTable = "Hammer",
                Category = "Furniture",
                Requirements = new[] { new RequirementConfig("Wood", 10, 0, true) },
            });
            busTable.PiecePrefab.AddComponent<RideTheBusTable>();
            RideTheBusTableModel.Build(busTable.PiecePrefab);
            SetIcon(busTable);
            AddSeats(busTable, new Color(0.42f, 0.10f, 0.13f), false);
            PieceManager.Instance.AddPiece(busTable);

            var craps = new CustomPiece("piece_casino_craps", "piece_table_round", new PieceConfig
            {
                Name = "Craps Table",
                Description = "Bet the Pass Line and throw the dice. One shooter rolls for the whole table.",
                PieceTable = "Hammer",
                Category = "Furniture",
                Requirements = new[] { new RequirementConfig("Wood", 15, 0, true) },
            });
            // Craps and roulette cost 15 wood, while the other tables cost 10.
            craps.PiecePrefab.AddComponent<CrapsTable>();
            CrapsTableModel.Build(craps.PiecePrefab);
            SetIcon(craps);
            AddSeats(craps, new Color(0.06f, 0.30f, 0.32f), false);
            PieceManager.Instance.AddPiece(craps);

            var roulette = new CustomPiece("piece_casino_roulette", "piece_table_round", new PieceConfig
            {
                Name = "Roulette Table",
                Description = "Place your bets and watch the ball fall. The World Serpent keeps the wheel.",
                PieceTable = "Hammer",
                Category = "Furniture",
                Requirements = new[] { new RequirementConfig("Wood", 15, 0, true) },
            });
            roulette.PiecePrefab.AddComponent<RouletteTable>();
            RouletteTableModel.Build(roulette.PiecePrefab);
            SetIcon(roulette);
            AddSeats(roulette, new Color(0.30f, 0.08f, 0.08f), false);
            PieceManager.Instance.AddPiece(roulette);

            var bank = new CustomPiece("piece_casino_bank", "piece_table_round", new PieceConfig
            {
                Name = "House Bank",
                Description = "A strongbox for the coins your tables and slot machines take in and pay out. Only you can open it.",
                PieceTable = "Hammer",
                Category = "Furniture",
                Requirements = new[] { new RequirementConfig("Wood", 10, 0, true) },
            });
            // The bank gets only its component and model, with no seats.
            bank.PiecePrefab.AddComponent<HouseBank>();
            HouseBankModel.Build(bank.PiecePrefab);
            SetIcon(bank);
            PieceManager.Instance.AddPiece(bank);

            // Decor goes through AddDecor, so a failure in one of these pieces leaves the others
            // in place.
            AddDecor("piece_casino_sign", "Casino Sign", "A carved sign on a post, with Fehu, the rune of wealth, in gold. Lit by its own lantern.", 15, 50, CasinoDecor.BuildSign);
            AddDecor("piece_casino_lantern", "Hall Lantern", "A tall iron stand with two hanging lanterns, bright enough to light a table.", 5, 30, CasinoDecor.BuildLanternPost);
            AddDecor("piece_casino_rope", "Velvet Rope", "Two gold posts and a red rope. Place them end to end to keep the queue in line.", 4, 20, CasinoDecor.BuildRope);
            AddDecor("piece_casino_chandelier", "Hall Chandelier", "An iron ring of six lanterns on chains. Fix it to a beam or ceiling and it hangs below, lighting the whole room.", 6, 60, CasinoDecor.BuildChandelier);
            AddDecor("piece_casino_cage", "Cashier's Cage", "A teller's booth behind iron bars, with two windows. Collect any winnings that didn't fit in your pack here. Walk in at the back: a fitting home for a House Bank.", 30, 100, CasinoDecor.BuildCage);
            AddDecor("piece_casino_bar", "Mead Bar", "A long counter with a foot rail, tankards and a mead horn, a rack of barrels behind, and two video poker machines at one end.", 30, 60, CasinoDecor.BuildBar);
            // The board takes its builder from HighRollerBoardModel rather than CasinoDecor;
            // AddDecor accepts any method that builds onto the prefab.
            AddDecor("piece_casino_board", "High Rollers' Board", "A notice board that names the five biggest wins in this world. Who will be carved at the top?", 20, 100, HighRollerBoardModel.Build);
            AddDecor("piece_casino_lounge", "Cigar Lounge", "A big round leather couch for six, with a table of cigars in the middle. Somewhere to sit between games.", 30, 100, CasinoDecor.BuildLounge);
            // Passing "Stone" gives a two-item recipe of 60 Wood and 30 Stone.
            AddDecor("piece_casino_pavilion", "Gaming Pavilion", "A cloth canopy on six carved posts, big enough to stand over two tables and all their chairs. At home inside a hall or out in the open.", 60, 30, CasinoDecor.BuildPavilion, "Stone");
            // The doors and both wall pieces also use Stone as the second item, costing 12 Stone
            // each along with their wood.
            AddDecor("piece_casino_door", "Casino Doors", "A pair of tall doors in their own frame, glazed with amber glass behind a gold lattice so the hall shows through, with a fixed glazed panel either side. Six metres wide and four tall: they snap between the posts of a Gaming Pavilion.", 30, 12, CasinoDoorModel.Build, "Stone");
            AddDecor("piece_casino_wall_glass", "Glazed Wall", "A fixed wall of amber glass behind a gold lattice, the same size as a set of Casino Doors. For closing in a Gaming Pavilion, or a hall, where no door is wanted.", 24, 12, CasinoWallModel.BuildGlazed, "Stone");
            AddDecor("piece_casino_wall_tapestry", "Tapestry Wall", "A solid wall the size of a set of Casino Doors, hung on both faces with a night tapestry: a wolf, a longship and the World Serpent under the northern lights.", 24, 12, CasinoWallModel.BuildTapestry, "Stone");
            AddDecor("piece_casino_carpet", "Hall Runner", "A long red carpet with a gold border, to lead the way to the tables.", 2, 20, CasinoDecor.BuildCarpet);
        }
    }
}
