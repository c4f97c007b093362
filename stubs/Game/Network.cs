// Stand-in for the game's networking (ZNet, ZNetPeer, ZDO, ZNetView, ZRoutedRpc, ZNetScene): one
// peer that is also the server, with no connections to others. ZDO values are stored and read
// back, and RPCs are delivered in-process to the registered handlers with this peer as the sender.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    private static readonly long uid = DateTime.UtcNow.Ticks & 0x7fffffffffffL;
    /// <summary>The world's name, as the host started it.</summary>
    public static string WorldName = "Midgard";
    public static long GetUID() => uid;
    public bool IsServer() => true;
    public double GetTimeSeconds() => Time.time;
    public string GetWorldName() => WorldName;
    /// <summary>The connection to another peer; this one has none.</summary>
    public ZNetPeer GetPeer(long uid) => null;
    /// <summary>No admin list is kept, as nobody connects.</summary>
    public bool IsAdmin(string hostName) => false;
}

public interface ISocket
{
    string GetHostName();
}

public class ZNetPeer
{
    public ISocket m_socket;
}

public struct ZDOID
{
    public ZDOID(long user, uint id) { UserID = user; ID = id; }
    public long UserID { get; }
    public uint ID { get; }
    public override string ToString() => UserID + ":" + ID;
}

/// <summary>A networked object's shared state: named values and an owner.</summary>
public class ZDO
{
    private static uint next;
    private readonly Dictionary<string, object> values = new Dictionary<string, object>();
    private long owner;
    public ZDOID m_uid;

    public ZDO(long owner) { this.owner = owner; m_uid = new ZDOID(owner, ++next); }

    public long GetOwner() => owner;
    public void SetOwner(long peer) => owner = peer;
    public bool IsOwner() => owner == ZNet.GetUID();

    private T Get<T>(string name, T fallback) => values.TryGetValue(name, out var v) && v is T t ? t : fallback;
    public int GetInt(string name, int defaultValue = 0) => Get(name, defaultValue);
    public long GetLong(string name, long defaultValue = 0) => Get(name, defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => Get(name, defaultValue);
    public string GetString(string name, string defaultValue = "") => Get(name, defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => values.TryGetValue(name, out var v) && v is int i ? i != 0 : defaultValue;

    public void Set(string name, int value) => values[name] = value;
    public void Set(string name, long value) => values[name] = value;
    public void Set(string name, float value) => values[name] = value;
    public void Set(string name, string value) => values[name] = value;
    public void Set(string name, bool value) => values[name] = value ? 1 : 0;
}

/// <summary>Named handlers that take the sender's id and the call's values.</summary>
public class RpcTable
{
    private readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();
    public void Add(string name, Delegate handler) => handlers[name] = handler;

    public void Deliver(string name, object[] args)
    {
        if (!handlers.TryGetValue(name, out var handler)) return;
        var types = handler.Method.GetParameters().Select(p => p.ParameterType).ToArray();
        // The first parameter of bound delegates is the sender; a closed delegate's target is hidden.
        int skip = types.Length - (args.Length + 1);
        var call = new object[args.Length + 1];
        call[0] = ZNet.GetUID();
        for (int i = 0; i < args.Length; i++)
        {
            var type = types[skip + i + 1];
            call[i + 1] = args[i] == null || type.IsInstanceOfType(args[i]) ? args[i] : Convert.ChangeType(args[i], type);
        }
        handler.DynamicInvoke(call);
    }
}

public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;
    private readonly RpcTable rpcs = new RpcTable();

    public void Register(string name, Action<long> f) => rpcs.Add(name, f);
    public void Register<T>(string name, Action<long, T> f) => rpcs.Add(name, f);
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => rpcs.Add(name, f);

    /// <summary>Sends to the server, which is this peer.</summary>
    public void InvokeRoutedRPC(string name, params object[] args) => InvokeRoutedRPC(ZNet.GetUID(), name, args);

    public void InvokeRoutedRPC(long target, string name, params object[] args)
    {
        if (target == Everybody || target == ZNet.GetUID()) rpcs.Deliver(name, args);
    }
}

/// <summary>Joins a placed object to its ZDO and its RPCs.</summary>
public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;
    public static bool m_forceDisableInit;
    private ZDO zdo;
    private readonly RpcTable rpcs = new RpcTable();

    private void Awake()
    {
        if (m_forceDisableInit || ZNetScene.instance == null) return;
        zdo = new ZDO(ZNet.GetUID());
    }

    private void OnDestroy() { zdo = null; }

    public ZDO GetZDO() => zdo;
    public bool IsValid() => zdo != null;
    public bool IsOwner() => zdo != null && zdo.IsOwner();
    public void ClaimOwnership() { if (zdo != null) zdo.SetOwner(ZNet.GetUID()); }

    public void Register(string name, Action<long> f) => rpcs.Add(name, f);
    public void Register<T>(string name, Action<long, T> f) => rpcs.Add(name, f);
    public void Register<T, U>(string name, Action<long, T, U> f) => rpcs.Add(name, f);
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => rpcs.Add(name, f);
    public void Register<T, U, V, W>(string name, Action<long, T, U, V, W> f) => rpcs.Add(name, f);

    /// <summary>Sends to the object's owner.</summary>
    public void InvokeRPC(string name, params object[] args) { if (zdo != null) InvokeRPC(zdo.GetOwner(), name, args); }

    public void InvokeRPC(long target, string name, params object[] args)
    {
        if (zdo != null && (target == Everybody || target == ZNet.GetUID())) rpcs.Deliver(name, args);
    }
}

/// <summary>The prefabs the world is built from.</summary>
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

    public void AddPrefab(GameObject prefab) => prefabs[prefab.name] = prefab;
    public GameObject GetPrefab(string name) => prefabs.TryGetValue(name, out var p) ? p : null;
    public List<string> GetPrefabNames() => prefabs.Keys.ToList();

    public void Destroy(GameObject go)
    {
        var view = go.GetComponent<ZNetView>();
        if (view != null && view.IsValid() && !view.IsOwner()) return;
        UnityEngine.Object.Destroy(go);
    }
}
