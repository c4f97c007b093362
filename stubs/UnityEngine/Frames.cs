// Stand-in for the Unity engine's player loop (UnityEngine.Time and the message calls): the
// frame loop that the example host drives. StandIn.Frames sends Awake/OnEnable/Start/Update/
// LateUpdate/OnDisable/OnDestroy, runs coroutines and Invoke timers, and destroys objects at the
// end of a frame; StandIn.Cloner copies a hierarchy as Instantiate does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 0.02f;
        /// <summary>
        /// Equal to deltaTime because this stub has no time scale; in Unity, unscaledDeltaTime
        /// ignores Time.timeScale while deltaTime follows it.
        /// </summary>
        public static float unscaledDeltaTime => deltaTime;
        public static int frameCount { get; internal set; }
    }
}

namespace StandIn
{
    public static class Frames
    {
        public static readonly List<GameObject> Roots = new List<GameObject>();
        private static readonly HashSet<Component> awake = new HashSet<Component>();
        private static readonly HashSet<Component> started = new HashSet<Component>();
        private static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        private static readonly List<(float at, Action act)> timers = new List<(float, Action)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Step(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            var live = Live().ToList();
            foreach (var c in live) if (Alive(c) && !started.Contains(c)) { started.Add(c); Call(c, "Start", null); }
            foreach (var c in live) if (Alive(c)) Call(c, "Update", null);
            foreach (var c in live) if (Alive(c)) Call(c, "LateUpdate", null);
            // Coroutines resume here, after LateUpdate. Unity resumes yield-null and
            // WaitForSeconds coroutines after Update and before LateUpdate, so code that depends
            // on that order can behave differently here.
            foreach (var mb in live.OfType<MonoBehaviour>().Where(Alive).ToList())
                foreach (var co in mb.coroutines.ToList()) if (Time.time >= co.WakeAt) StepCoroutine(mb, co);
            foreach (var t in timers.Where(t => t.at <= Time.time).ToList()) { timers.Remove(t); t.act(); }
            foreach (var d in doomed.Where(d => d.at <= Time.time).ToList()) { doomed.Remove(d); DestroyNow(d.obj); }
        }

        /// <summary>Runs frames of at most 0.05 s until the given seconds have passed.</summary>
        public static void Run(float seconds)
        {
            while (seconds > 1e-4f) { float dt = Math.Min(0.05f, seconds); Step(dt); seconds -= dt; }
        }

        private static bool Alive(Component c) => c && c.gameObject && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

        private static IEnumerable<Component> Live() =>
            Roots.ToList().Where(g => g.activeSelf).SelectMany(g => g.transform.Walk(false))
                .SelectMany(t => t.gameObject.components.ToList()).Where(c => c is MonoBehaviour && awake.Contains(c));

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour) || awake.Contains(c)) return;
            awake.Add(c);
            Call(c, "Awake", null);
            if (Alive(c)) Call(c, "OnEnable", null);
        }

        internal static void Activate(GameObject go)
        {
            foreach (var t in go.transform.Walk(false).ToList())
                foreach (var c in t.gameObject.components.ToList())
                    if (!awake.Contains(c)) Awaken(c);
                    else if (Alive(c)) Call(c, "OnEnable", null);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var t in go.transform.Walk(true).ToList())
                foreach (var c in t.gameObject.components.ToList())
                    if (awake.Contains(c) && (!(c is Behaviour b) || b.enabled)) Call(c, "OnDisable", null);
        }

        internal static void DestroyLater(Object o, float delay = 0f) { doomed.Add((o, Time.time + delay)); }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (var t in go.transform.Walk(true).Reverse().ToList())
                {
                    foreach (var c in t.gameObject.components.ToList()) Finish(c);
                    t.gameObject.destroyed = true;
                }
                var p = go.transform.parent;
                if (p != null) p.children.Remove(go.transform); else Roots.Remove(go);
            }
            else if (o is Transform tr) DestroyNow(tr.gameObject);
            else if (o is Component c) { Finish(c); c.gameObject.components.Remove(c); }
            else o.destroyed = true;
        }

        private static void Finish(Component c)
        {
            if (awake.Contains(c))
            {
                if (Alive(c)) Call(c, "OnDisable", null);
                Call(c, "OnDestroy", null);
            }
            awake.Remove(c); started.Remove(c);
            c.destroyed = true;
        }

        internal static void After(float delay, Action act) { timers.Add((Time.time + delay, act)); }

        internal static void StepCoroutine(MonoBehaviour mb, Coroutine co)
        {
            if (!co.Routine.MoveNext()) { mb.coroutines.Remove(co); return; }
            // Only WaitForSeconds delays a coroutine. Any other yielded value, including a nested
            // IEnumerator or a Coroutine, resumes on the next frame here, whereas Unity waits for
            // a yielded coroutine to finish.
            co.WakeAt = co.Routine.Current is WaitForSeconds w ? Time.time + w.Seconds : Time.time;
        }

        /// <summary>Sends a message as Unity does: any method of that name, public or not.</summary>
        public static object Call(object target, string name, object arg)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, name), out var m))
            {
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                methods[(type, name)] = m;
            }
            if (m == null) return null;
            try
            {
                var result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
                return result;
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); return null; }
        }
    }

    /// <summary>Copies a GameObject hierarchy as Instantiate does: engine components whole,
    /// scripts by their serialized fields, and references into the copied hierarchy re-pointed.</summary>
    public static class Cloner
    {
        public static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                copy.CopyFrom(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var root = Copy(source.transform, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            var rt = root.transform;
            if (parent != null) rt.SetParent(parent, false);
            if (position.HasValue) rt.position = position.Value;
            if (rotation.HasValue) rt.rotation = rotation.Value;
            foreach (var pair in map) if (pair.Key is GameObject g && g.activeSelf) SetActiveQuiet((GameObject)pair.Value);
            if (root.activeInHierarchy) Frames.Activate(root);
            return original is GameObject ? root : map[original];
        }

        private static readonly FieldInfo activeField = typeof(GameObject).GetField("active", BindingFlags.Instance | BindingFlags.NonPublic);
        private static void SetActiveQuiet(GameObject g) => activeField.SetValue(g, true);

        private static GameObject Copy(Transform src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.gameObject.name);
            activeField.SetValue(go, false);
            go.layer = src.gameObject.layer; go.tag = src.gameObject.tag;
            go.transform.localPosition = src.localPosition; go.transform.localRotation = src.localRotation; go.transform.localScale = src.localScale;
            map[src.gameObject] = go; map[src] = go.transform;
            foreach (var c in src.gameObject.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObjectRef = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.children) Copy(child, map).transform.SetParent(go.transform, false);
            return go;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                // Engine components are copied whole; the game's and the mod's scripts by the
                // fields Unity serializes.
                bool engine = t.Namespace == typeof(Object).Namespace;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !engine) continue;
                    if (f.Name == "coroutines") continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    // Values other than engine objects, arrays and generic lists are copied by
                    // reference, so a script field holding a [Serializable] class instance or a
                    // dictionary is shared with the original. Unity copies serializable classes by
                    // value and leaves fields of unserializable types at their initial value in
                    // the clone.
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (value is Array a && !(value is string))
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }
    }
}
