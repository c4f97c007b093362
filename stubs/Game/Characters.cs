// Stand-in for the game's characters, items and building pieces: Character, Humanoid, Player,
// Inventory, ItemDrop, ObjectDB, Piece, Chair, WearNTear and HitData. The local player's pack
// really holds its items, seats really attach the player, and pieces keep their creator.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
}

public class Character : MonoBehaviour
{
    protected bool dead;
    public bool IsDead() => dead;
    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) { }
}

public class Humanoid : Character
{
    protected readonly Inventory inventory = new Inventory("Inventory", 8, 4);
    public Inventory GetInventory() => inventory;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> players = new List<Player>();
    public static List<Player> GetAllPlayers() => players;

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    private string playerName = "Viking";
    private long playerId;
    private GameObject m_hovering;
    private GameObject m_placementGhost;
    private int m_placeRayMask;
    private Transform attachPoint;
    private string attachAnimation;
    private bool emoteSit;

    private void Awake()
    {
        players.Add(this);
        playerId = ZNet.GetUID();
        m_placeRayMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "terrain", "vehicle");
    }

    private void OnDestroy() { players.Remove(this); if (m_localPlayer == this) m_localPlayer = null; }

    public void SetPlayerName(string name) => playerName = name;
    public string GetPlayerName() => playerName;
    public long GetPlayerID() => playerId;
    /// <summary>
    /// Fixed at 300 here; the game adds carry bonuses from worn items and effects to its base.
    /// </summary>
    public float GetMaxCarryWeight() => 300f;

    public GameObject GetHoverObject() => m_hovering ? m_hovering : null;
    /// <summary>What the crosshair rests on; the game finds it by a ray from the camera.</summary>
    public void SetHoverObject(GameObject go) => m_hovering = go;

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer && MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    public bool IsAttached() => attachPoint;
    public bool IsSitting() => emoteSit || IsAttached() && (attachAnimation ?? "").Contains("chair");

    public void AttachStart(Transform point, GameObject colliderRoot, bool hideWeapons, bool isBed, bool onShip, string attachAnimation, Vector3 detachOffset)
    {
        attachPoint = point;
        this.attachAnimation = attachAnimation;
        emoteSit = false;
        transform.position = point.position;
        transform.rotation = point.rotation;
    }

    public void AttachStop()
    {
        if (!attachPoint) { attachPoint = null; emoteSit = false; return; }
        // Steps the player 0.6 in front of the seat and ignores the detachOffset given to
        // AttachStart, which the game uses when the player gets up.
        transform.position = attachPoint.position + attachPoint.rotation * Vector3.forward * 0.6f;
        attachPoint = null;
    }

    private void LateUpdate()
    {
        if (attachPoint) transform.SetPositionAndRotation(attachPoint.position, attachPoint.rotation);
        else attachPoint = null;
    }

    /// <summary>Moves the placement ghost to where the player aims; building mods adjust it after.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdatePlacementGhost(bool flashGuardStone)
    {
        if (m_placementGhost == null) return;
        var cam = GameCamera.instance != null ? GameCamera.instance.transform : transform;
        if (Physics.Raycast(cam.position, cam.forward, out RaycastHit hit, 50f, m_placeRayMask))
            m_placementGhost.transform.position = hit.point;
        else
        {
            var ahead = transform.position + transform.forward * 3f;
            m_placementGhost.transform.position = new Vector3(ahead.x, 0f, ahead.z);
        }
        m_placementGhost.transform.rotation = Quaternion.LookRotation(-Flat(transform.forward));
    }

    private static Vector3 Flat(Vector3 v) { v.y = 0f; return v.sqrMagnitude < 1e-6f ? Vector3.forward : v.normalized; }

    /// <summary>Places a piece where the player aims, as the hammer does.</summary>
    public GameObject PlacePiece(GameObject prefab)
    {
        ZNetView.m_forceDisableInit = true;
        m_placementGhost = Instantiate(prefab);
        ZNetView.m_forceDisableInit = false;
        m_placementGhost.name = prefab.name;
        foreach (var c in m_placementGhost.GetComponentsInChildren<Collider>(true)) c.enabled = false;
        UpdatePlacementGhost(false);
        var at = m_placementGhost.transform.position;
        var turn = m_placementGhost.transform.rotation;
        DestroyImmediate(m_placementGhost);
        m_placementGhost = null;
        var placed = Instantiate(prefab, at, turn);
        placed.name = prefab.name;
        var piece = placed.GetComponent<Piece>();
        if (piece != null) piece.SetCreator(GetPlayerID());
        return placed;
    }

    /// <summary>Asks before a piece is taken down with the hammer.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CheckCanRemovePiece(Piece piece) => true;

    /// <summary>Takes a piece down with the hammer, if it may be removed.</summary>
    public bool RemovePiece(Piece piece)
    {
        // CheckCanRemovePiece allows every piece in this stub, while the game's check can refuse.
        // Unlike the game's RemovePiece, which takes no argument and removes what the player aims
        // at, this one is given the piece.
        if (piece == null || !CheckCanRemovePiece(piece)) return false;
        ZNetScene.instance.Destroy(piece.gameObject);
        return true;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public GameObject m_dropPrefab;
        public ItemData Clone() => new ItemData { m_shared = m_shared, m_stack = m_stack, m_dropPrefab = m_dropPrefab };
    }

    public class SharedData
    {
        public string m_name = "";
        public int m_maxStackSize = 1;
        public float m_weight = 1f;
    }
}

/// <summary>A grid of slots, each holding a stack of one item.</summary>
public class Inventory
{
    /// <summary>
    /// A flat list with a slot count: items have no grid positions here, unlike the game's
    /// inventory, and width and height only set the number of slots.
    /// </summary>
    private readonly List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>();
    private readonly int slots;

    public Inventory(string name, int width, int height) { slots = width * height; }
    public float GetTotalWeight() => items.Sum(i => i.m_shared.m_weight * i.m_stack);

    /// <summary>
    /// Quality and world-level arguments are ignored in this stub; the game counts only items of
    /// the matching quality when one is given.
    /// </summary>
    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
        => items.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);

    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (var item in items.Where(i => i.m_shared.m_name == name).OrderBy(i => i.m_stack).ToList())
        {
            if (amount <= 0) break;
            int take = Math.Min(amount, item.m_stack);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0) items.Remove(item);
        }
    }

    private int Room(ItemDrop.ItemData data)
    {
        int inStacks = items.Where(i => i.m_shared.m_name == data.m_shared.m_name).Sum(i => data.m_shared.m_maxStackSize - i.m_stack);
        return inStacks + (slots - items.Count) * data.m_shared.m_maxStackSize;
    }

    public bool CanAddItem(GameObject prefab, int stack = -1)
    {
        var data = prefab.GetComponent<ItemDrop>().m_itemData;
        return Room(data) >= (stack < 0 ? data.m_stack : stack);
    }

    public bool AddItem(GameObject prefab, int amount)
    {
        var data = prefab.GetComponent<ItemDrop>().m_itemData;
        if (Room(data) < amount) return false;
        foreach (var item in items.Where(i => i.m_shared.m_name == data.m_shared.m_name))
        {
            int put = Math.Min(amount, data.m_shared.m_maxStackSize - item.m_stack);
            item.m_stack += put;
            amount -= put;
        }
        while (amount > 0)
        {
            var item = data.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = Math.Min(amount, data.m_shared.m_maxStackSize);
            amount -= item.m_stack;
            items.Add(item);
        }
        return true;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i && i.name == name);
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public Requirement[] m_resources = new Requirement[0];
    public bool m_groundPiece, m_groundOnly, m_clipGround, m_clipEverything, m_noClipping, m_noInWater,
        m_notOnWood, m_notOnTiltingSurface, m_notOnFloor, m_inCeilingOnly, m_allowedInDungeons;
    private ZNetView nview;
    private long creator;

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }

    private void Awake() { nview = GetComponent<ZNetView>(); }

    public void SetCreator(long uid)
    {
        creator = uid;
        if (nview != null && nview.IsValid()) nview.GetZDO().Set("creator", uid);
    }

    public long GetCreator() => nview != null && nview.IsValid() ? nview.GetZDO().GetLong("creator", creator) : creator;
    public bool IsCreator() => Player.m_localPlayer != null && GetCreator() == Player.m_localPlayer.GetPlayerID();
}

/// <summary>A seat: using it attaches the player at its attach point.</summary>
public class Chair : MonoBehaviour, Hoverable, Interactable
{
    public string m_name = "Chair";
    public float m_useDistance = 2f;
    public Transform m_attachPoint;
    public Vector3 m_detachOffset = new Vector3(0f, 0.5f, 0f);
    public string m_attachAnimation = "attach_chair";
    public bool m_inShip;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_use");

    public bool Interact(Humanoid human, bool hold, bool alt)
    {
        if (hold || !(human is Player player) || m_attachPoint == null) return false;
        if (Vector3.Distance(player.transform.position, m_attachPoint.position) > m_useDistance + 3f)
        {
            player.Message(MessageHud.MessageType.Center, "$msg_toofar");
            return false;
        }
        player.AttachStart(m_attachPoint, null, true, false, m_inShip, m_attachAnimation, m_detachOffset);
        return false;
    }
}

public class WearNTear : MonoBehaviour
{
    public enum MaterialType { Wood }
    public bool m_noRoofWear = true;
    public bool m_noSupportWear = true;
    public bool m_supports = true;
    public MaterialType m_materialType;
    public HitData.DamageModifiers m_damages;
}

public class HitData
{
    public enum DamageModifier { Immune }
    public struct DamageModifiers
    {
        public DamageModifier m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;
    }
}
