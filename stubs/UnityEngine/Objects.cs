// Stand-in for the Unity engine's object model (UnityEngine): Object, GameObject, Component,
// Transform, Behaviour and MonoBehaviour. Hierarchies, components, activation, cloning and
// destruction work for real; MonoBehaviour messages (Awake, OnEnable, Start, Update, LateUpdate,
// OnDestroy) are sent by the in-process frame loop in StandIn.Frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId = 1;
        private readonly int id = nextId++;
        internal bool destroyed;
        public virtual string name { get; set; } = "";

        public static implicit operator bool(Object o) => o is object && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x ? this == x : o is null && destroyed;
        public override int GetHashCode() => id;
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object o) { if (o) StandIn.Frames.DestroyLater(o); }
        public static void Destroy(Object o, float t) { if (o) StandIn.Frames.DestroyLater(o, t); }
        public static void DestroyImmediate(Object o) { if (o) StandIn.Frames.DestroyNow(o); }

        public static T Instantiate<T>(T original) where T : Object => (T)StandIn.Cloner.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)StandIn.Cloner.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)StandIn.Cloner.Clone(original, null, position, rotation);
        /// <summary>
        /// Only components on active objects are collected, so asking for GameObject, Mesh,
        /// Material or any other type that is not a component gives an empty array, unlike Unity,
        /// which finds those objects too.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            StandIn.Frames.Roots.Where(g => g.activeSelf).SelectMany(g => g.GetComponentsInChildren<Component>()).OfType<T>().ToArray();
        internal virtual void CopyFrom(Object source) { }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            var t = Array.IndexOf(types, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            t.gameObjectRef = this;
            components.Add(t);
            StandIn.Frames.Roots.Add(this);
            foreach (var type in types) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy) StandIn.Frames.Activate(this);
            else if (was && !activeInHierarchy) StandIn.Frames.Deactivate(this);
        }

        public Component AddComponent(Type type)
        {
            if (type.IsInstanceOfType(transform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectRef = this;
            components.Add(c);
            if (activeInHierarchy) StandIn.Frames.Awaken(c);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => (T)(object)components.FirstOrDefault(c => !c.destroyed && c is T);
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive) => transform.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive) => transform.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => transform.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = StandIn.Primitives.Make(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                // A Cylinder also lands here and gets a MeshCollider over its mesh, unlike Unity,
                // which gives a cylinder primitive a CapsuleCollider.
                default: go.AddComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh; break;
            }
            return go;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

    public class Component : Object
    {
        internal GameObject gameObjectRef;
        public GameObject gameObject => gameObjectRef;
        public override string name { get => gameObjectRef != null ? gameObjectRef.name : base.name; set { if (gameObjectRef != null) gameObjectRef.name = value; else base.name = value; } }
        public Transform transform => gameObjectRef?.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => transform.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            transform.Walk(includeInactive).SelectMany(t => t.gameObject.components).FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponentsInChildren<T>() => transform.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public bool CompareTag(string t) => gameObject.tag == t;
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (gameObject != null && gameObject.activeInHierarchy) StandIn.Frames.Call(this, value ? "OnEnable" : "OnDisable", null);
            }
        }
        public bool isActiveAndEnabled => enabledValue && gameObject != null && gameObject.activeInHierarchy;
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { public readonly float Seconds; public WaitForSeconds(float s) { Seconds = s; } }
    public sealed class Coroutine : YieldInstruction { internal IEnumerator Routine; internal float WakeAt; }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> coroutines = new List<Coroutine>();
        /// <summary>
        /// The routine starts whether or not the object is active, unlike Unity, which logs an
        /// error and does not start a coroutine on an inactive object.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { Routine = routine };
            coroutines.Add(c);
            StandIn.Frames.StepCoroutine(this, c);
            return c;
        }
        public void Invoke(string method, float delay) => StandIn.Frames.After(delay, () => StandIn.Frames.Call(this, method, null));
    }

    public class Transform : Component, IEnumerable
    {
        private Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentRef; set => SetParent(value, true); }
        public Transform root => parentRef == null ? this : parentRef.root;
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            if (parentRef != null) parentRef.children.Remove(this);
            else StandIn.Frames.Roots.Remove(gameObject);
            parentRef = p;
            if (p != null) p.children.Add(this); else StandIn.Frames.Roots.Add(gameObject);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool now = gameObject.activeInHierarchy;
            if (!was && now) StandIn.Frames.Activate(gameObject);
            else if (was && !now) StandIn.Frames.Deactivate(gameObject);
        }
        private static float Div(float a, float b) => Math.Abs(b) < 1e-8f ? a : a / b;

        public Vector3 position
        {
            get => parentRef == null ? localPosition : parentRef.TransformPoint(localPosition);
            set => localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentRef == null ? localRotation : parentRef.rotation * localRotation;
            set => localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value;
        }
        public Vector3 lossyScale => parentRef == null ? localScale : Vector3.Scale(parentRef.lossyScale, localScale);
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        /// <summary>
        /// Applies lossyScale before rotating, so under a rotated parent with non-uniform scale the
        /// result can differ from Unity, which applies each level's full matrix.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentRef) if (t == p) return true; return false; }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        internal IEnumerable<Transform> Walk(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeSelf) yield break;
            yield return this;
            foreach (var c in children.ToList()) foreach (var t in c.Walk(includeInactive)) yield return t;
        }
        public new T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public new T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public new T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Walk(includeInactive).SelectMany(t => t.gameObject.components).Where(c => !c.destroyed).OfType<T>().ToArray();
        /// <summary>
        /// Inactive objects, this one included, are searched too, unlike Unity's overload without
        /// includeInactive, which looks only at active objects.
        /// </summary>
        public new T GetComponentInParent<T>()
        {
            for (var t = this; t != null; t = t.parentRef) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
    }
}
