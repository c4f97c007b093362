// Stand-in for the running game around the mod: it starts the world (network, scene, item
// database, HUD, camera, the vanilla prefabs the mod clones), spawns the local player, and runs
// the HUD's hover check every frame. StandIn.Screen collects what the game would show.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace StandIn
{
    /// <summary>Everything shown on screen, in order: messages, console lines, prompts, log lines.</summary>
    public static class Screen
    {
        public static event Action<string> Shown = line => System.Console.WriteLine(line);
        public static void Show(string line) => Shown?.Invoke(line);
    }

    /// <summary>The HUD's per-frame look at what the crosshair rests on.</summary>
    public class HoverHud : MonoBehaviour
    {
        public static string Text = "";
        private void Update()
        {
            var hover = Player.m_localPlayer != null ? Player.m_localPlayer.GetHoverObject() : null;
            var h = hover != null ? hover.GetComponentInParent<Hoverable>() : null;
            Text = h != null ? Localization.instance.Localize(h.GetHoverText()) : "";
        }
    }

    public static class World
    {
        public static GameObject Root { get; private set; }

        /// <summary>Starts the world and hands the game's prefabs to the mods.</summary>
        public static void Start()
        {
            if (Root) return;
            Modules.Answer();
            Root = new GameObject("_GameMain");
            ZNet.instance = Root.AddComponent<ZNet>();
            ZRoutedRpc.instance = new ZRoutedRpc();
            ZNetScene.instance = Root.AddComponent<ZNetScene>();
            ObjectDB.instance = Root.AddComponent<ObjectDB>();
            MessageHud.instance = Root.AddComponent<MessageHud>();
            Chat.instance = Root.AddComponent<Chat>();
            global::Console.instance = Root.AddComponent<global::Console>();
            TextInput.instance = Root.AddComponent<TextInput>();
            EnvMan.instance = Root.AddComponent<EnvMan>();
            ClutterSystem.instance = Root.AddComponent<ClutterSystem>();
            Root.AddComponent<HoverHud>();
            var cam = new GameObject("GameCamera");
            GameCamera.instance = cam.AddComponent<GameCamera>();
            Camera.main = cam.AddComponent<Camera>();

            var shelf = new GameObject("VanillaPrefabs");
            shelf.SetActive(false);
            Item(shelf, "Coins", "$item_coins", 999, 0.1f);
            Item(shelf, "Wood", "$item_wood", 50, 2f);
            TableRound(shelf);
            Seat(shelf, "piece_chair02", "$piece_chair", "attach_chair", 0.45f);
            Seat(shelf, "piece_throne01", "$piece_throne", "attach_throne", 0.55f);
            foreach (var sfx in new[] { "sfx_build_hammer_wood", "sfx_chest_open", "sfx_coins_pile_placed", "sfx_coins_placed", "sfx_door_close", "sfx_door_open",
                                        "sfx_gui_button", "sfx_gui_moveitem", "sfx_gui_select", "sfx_levelup", "sfx_lever", "sfx_secretfound", "sfx_wood_blocked" })
                Prefab(shelf, sfx).AddComponent<ZSFX>();
            var raven = Prefab(shelf, "Hugin");
            var visual = new GameObject("visual");
            visual.transform.SetParent(raven.transform, false);
            visual.AddComponent<Animator>();
            raven.AddComponent<Raven>().m_visual = visual;
            var tutorial = Root.AddComponent<Tutorial>();
            tutorial.m_ravenPrefab = raven;
            Tutorial.instance = tutorial;

            Game.instance = Root.AddComponent<Game>();
            Jotunn.Managers.PrefabManager.VanillaPrefabsAvailable();
        }

        private static GameObject Prefab(GameObject shelf, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(shelf.transform, false);
            ZNetScene.instance.AddPrefab(go);
            return go;
        }

        private static void Item(GameObject shelf, string name, string token, int stack, float weight)
        {
            var go = Prefab(shelf, name);
            var drop = go.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared = new ItemDrop.SharedData { m_name = token, m_maxStackSize = stack, m_weight = weight };
            ObjectDB.instance.m_items.Add(go);
        }

        private static void TableRound(GameObject shelf)
        {
            var go = Prefab(shelf, "piece_table_round");
            go.layer = LayerMask.NameToLayer("piece");
            go.AddComponent<ZNetView>();
            go.AddComponent<Piece>().m_name = "$piece_table_round";
            var wear = go.AddComponent<WearNTear>();
            wear.m_noSupportWear = true;
            wear.m_supports = true;
            var top = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            top.name = "top";
            top.layer = go.layer;
            top.transform.SetParent(go.transform, false);
            top.transform.localPosition = new Vector3(0f, 0.4f, 0f);
            top.transform.localScale = new Vector3(1.6f, 0.4f, 1.6f);
            top.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Custom/Piece"));
            foreach (var at in new[] { new Vector3(0.8f, 0f, 0f), new Vector3(-0.8f, 0f, 0f), new Vector3(0f, 0f, 0.8f), new Vector3(0f, 0f, -0.8f) })
            {
                var snap = new GameObject("_snappoint") { tag = "snappoint" };
                snap.transform.SetParent(go.transform, false);
                snap.transform.localPosition = at;
            }
        }

        private static void Seat(GameObject shelf, string name, string label, string animation, float height)
        {
            var go = Prefab(shelf, name);
            go.AddComponent<ZNetView>();
            go.AddComponent<Piece>().m_name = label;
            var chair = go.AddComponent<Chair>();
            chair.m_name = label;
            chair.m_attachAnimation = animation;
            chair.m_useDistance = 2f;
            chair.m_detachOffset = new Vector3(0f, 0.5f, 0.5f);
            var point = new GameObject("attachpoint");
            point.transform.SetParent(go.transform, false);
            point.transform.localPosition = new Vector3(0f, height, 0f);
            chair.m_attachPoint = point.transform;
        }

        /// <summary>Spawns the local player at the origin with coins in the pack.</summary>
        public static Player SpawnPlayer(string name, int coins)
        {
            var go = new GameObject("Player");
            go.layer = LayerMask.NameToLayer("character");
            go.AddComponent<ZNetView>();
            var player = go.AddComponent<Player>();
            player.SetPlayerName(name);
            Player.m_localPlayer = player;
            if (coins > 0) player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Coins"), coins);
            Frames.Step(0.02f);
            return player;
        }
    }
}

/// <summary>Stand-in for the game's wards: an active ward denies players it does not permit
/// inside its radius.</summary>
public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> All = new List<PrivateArea>();
    public float m_radius = 10f;
    public bool m_enabled = true;
    public readonly List<long> m_permitted = new List<long>();
    private void Awake() => All.Add(this);
    private void OnDestroy() => All.Remove(this);

    /// <summary>
    /// The flash and wardCheck arguments are ignored here, where the game makes a denying ward
    /// flash. The game also always lets a ward's creator in, while this stub passes only ids in
    /// m_permitted. With no local player the id checked is 0.
    /// </summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long me = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerID() : 0L;
        return !All.Any(a => a.m_enabled && Vector3.Distance(a.transform.position, point) <= a.m_radius + radius && !a.m_permitted.Contains(me));
    }
}

/// <summary>Stand-in for the grass system: it keeps the areas whose grass was asked to regrow.</summary>
public class ClutterSystem : MonoBehaviour
{
    public static ClutterSystem instance;
    public readonly List<KeyValuePair<Vector3, float>> Resets = new List<KeyValuePair<Vector3, float>>();
    /// <summary>
    /// This stub only appends each call to Resets and regrows nothing, whereas the game rebuilds
    /// the grass inside that circle.
    /// </summary>
    public void ResetGrass(Vector3 center, float radius) => Resets.Add(new KeyValuePair<Vector3, float>(center, radius));
}
