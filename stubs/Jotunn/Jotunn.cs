// Stand-in for Jotunn, the modding library: custom pieces cloned from vanilla prefabs, the piece,
// prefab, command, render, GUI and sync managers, as far as the mod calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Tag on a config entry: IsAdminOnly entries are synced from the server.</summary>
public class ConfigurationManagerAttributes { public bool? IsAdminOnly; }

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }
    public enum VersionStrictness { Minor }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        { EnforceModOnClients = enforceModOnClients; EnforceSameVersion = enforceSameVersion; }
        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
    }
}

namespace Jotunn.Extensions
{
    // The mod imports this namespace and calls none of its extensions.
    public static class GameObjectExtensions { }
}

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
        { Item = item; Amount = amount; AmountPerLevel = amountPerLevel; Recover = recover; }
        public string Item;
        public int Amount;
        public int AmountPerLevel;
        public bool Recover;
    }

    public class PieceConfig
    {
        public string Name;
        public string Description;
        public string PieceTable;
        public string Category;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
    }
}

namespace Jotunn.Entities
{
    /// <summary>A piece cloned from a vanilla prefab, named and priced from its config.</summary>
    public class CustomPiece
    {
        public CustomPiece(string name, string baseName, PieceConfig config)
        {
            var vanilla = Managers.PrefabManager.Instance.GetPrefab(baseName);
            if (vanilla == null) throw new ArgumentException("No vanilla prefab called " + baseName);
            PiecePrefab = Managers.PrefabManager.Instance.CreateClonedPrefab(name, vanilla);
            Piece = PiecePrefab.GetComponent<Piece>();
            Piece.m_name = config.Name;
            Piece.m_description = config.Description;
            // AmountPerLevel from the config is dropped here, while Jotunn copies it into
            // m_amountPerLevel. An item name that ObjectDB does not know, or no ObjectDB at all,
            // leaves m_resItem null.
            Piece.m_resources = config.Requirements.Select(r => new Piece.Requirement
            {
                m_resItem = ObjectDB.instance?.GetItemPrefab(r.Item)?.GetComponent<ItemDrop>(),
                m_amount = r.Amount,
                m_recover = r.Recover,
            }).ToArray();
            PieceTable = config.PieceTable;
            Category = config.Category;
        }
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public string PieceTable { get; }
        public string Category { get; }
    }

    /// <summary>A console command: typed as its Name followed by arguments.</summary>
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public virtual bool IsCheat => false;
        public abstract void Run(string[] args);
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        /// <summary>Fired once the game's own prefabs are loaded.</summary>
        public static event Action OnVanillaPrefabsAvailable;
        /// <summary>Called by the game stand-in when its prefabs are ready.</summary>
        public static void VanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private static GameObject container;

        public GameObject GetPrefab(string name)
        {
            if (prefabs.TryGetValue(name, out var p) && p) return p;
            return ZNetScene.instance?.GetPrefab(name);
        }

        /// <summary>Copies a prefab under an inactive holder, so the copy's scripts don't wake.</summary>
        public GameObject CreateClonedPrefab(string name, GameObject original)
        {
            if (!container) { container = new GameObject("JotunnPrefabs"); container.SetActive(false); }
            var clone = UnityEngine.Object.Instantiate(original, container.transform);
            clone.name = name;
            prefabs[name] = clone;
            return clone;
        }

        public static class Cache
        {
            public static T GetPrefab<T>(string name) where T : UnityEngine.Object
                => Instance.GetPrefab(name) as T ?? UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(o => o.name == name);
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();
        public readonly List<CustomPiece> Pieces = new List<CustomPiece>();

        public bool AddPiece(CustomPiece piece)
        {
            if (Pieces.Any(p => p.PiecePrefab.name == piece.PiecePrefab.name)) return false;
            Pieces.Add(piece);
            ZNetScene.instance?.AddPrefab(piece.PiecePrefab);
            return true;
        }
    }

    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();
        public readonly List<ConsoleCommand> CustomCommands = new List<ConsoleCommand>();

        public void AddConsoleCommand(ConsoleCommand command)
        {
            if (CustomCommands.Any(c => c.Name == command.Name)) return;
            CustomCommands.Add(command);
        }
    }

    /// <summary>Renders a prefab into an icon sprite. Nothing is drawn: the stand-in has no
    /// renderer, so the sprite is a blank texture of the asked size.</summary>
    public class RenderManager
    {
        public static RenderManager Instance { get; } = new RenderManager();
        public static readonly Quaternion IsometricRotation = Quaternion.Euler(23f, 51f, 25.8f);

        public class RenderRequest
        {
            public RenderRequest(GameObject target) { Target = target; }
            public GameObject Target { get; }
            public int Width = 128;
            public int Height = 128;
            public Quaternion Rotation = IsometricRotation;
        }

        public Sprite Render(RenderRequest request)
        {
            if (request.Target == null) return null;
            var tex = new Texture2D(request.Width, request.Height, TextureFormat.RGBA32, false);
            return Sprite.Create(tex, new Rect(0, 0, request.Width, request.Height), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    public class SynchronizationManager
    {
        public static SynchronizationManager Instance { get; } = new SynchronizationManager();
        /// <summary>The local player is an admin on this server; a server host always is.</summary>
        public bool PlayerIsAdmin => ZNet.instance != null && ZNet.instance.IsServer();
    }

    /// <summary>Builds on-screen panels, buttons and texts on a front canvas.</summary>
    public class GUIManager
    {
        public static GUIManager Instance { get; } = new GUIManager();
        private static GameObject front;
        public static GameObject CustomGUIFront
        {
            get
            {
                if (!front) { front = new GameObject("CustomGUIFront", typeof(RectTransform)); front.AddComponent<Canvas>(); }
                return front;
            }
        }
        public static bool InputBlocked { get; private set; }
        /// <summary>
        /// This stub only stores the flag, whereas Jotunn also frees the cursor and stops the
        /// game's own input while it is set.
        /// </summary>
        public static void BlockInput(bool block) => InputBlocked = block;

        public Font AveriaSerifBold { get; } = new Font { name = "AveriaSerifLibre-Bold" };
        public Color ValheimOrange { get; } = new Color(1f, 0.631f, 0.235f, 1f);

        private static GameObject Place(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = anchorMin; rt.anchorMax = anchorMax; rt.anchoredPosition = position;
            rt.sizeDelta = new Vector2(width, height);
            return go;
        }

        /// <summary>
        /// draggable is ignored and the panel is a bare Image, whereas Jotunn gives it the wood
        /// panel sprite and, when draggable is true, a handler that lets the player drag it.
        /// </summary>
        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width = 0f, float height = 0f, bool draggable = true)
        {
            var go = Place("Woodpanel", parent, anchorMin, anchorMax, position, width, height);
            go.AddComponent<Image>();
            return go;
        }

        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width = 160f, float height = 30f)
        {
            var go = Place(text, parent, anchorMin, anchorMax, position, width, height);
            go.AddComponent<Image>();
            go.AddComponent<Button>();
            var label = Place("Text", go.transform, Vector2.zero, Vector2.one, Vector2.zero, width, height).AddComponent<Text>();
            label.text = text;
            return go;
        }

        /// <summary>
        /// outline, outlineColor and addContentSizeFitter are ignored here, while Jotunn adds an
        /// Outline component in outlineColor and a ContentSizeFitter when they are asked for.
        /// </summary>
        public GameObject CreateText(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Font font, int fontSize, Color color, bool outline, Color outlineColor, float width, float height, bool addContentSizeFitter)
        {
            var go = Place("Text", parent, anchorMin, anchorMax, position, width, height);
            var t = go.AddComponent<Text>();
            t.text = text; t.font = font; t.fontSize = fontSize; t.color = color;
            return go;
        }
    }
}
