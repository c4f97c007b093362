// Stand-in for the Unity engine's physics (UnityEngine): colliders, layers, ray casts and
// overlap tests, answered from each collider's world-space bounding box.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.one);
        public Bounds bounds => StandIn.Space.WorldBounds(transform, LocalBounds);
        /// <summary>
        /// Clamps into the world box, so for spheres, capsules and meshes it can return a box
        /// corner off the surface, unlike Unity, which gives the nearest point on the collider's
        /// own shape.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 p) { var b = bounds; return Vector3.Max(b.min, Vector3.Min(b.max, p)); }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * radius * 2);
    }
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override Bounds LocalBounds => new Bounds(center, new Vector3(radius * 2, height, radius * 2));
    }
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        /// <summary>
        /// With no mesh the box collapses to a point at the object's position, which ray casts and
        /// OverlapSphere can still reach, unlike Unity, where a mesh collider without a mesh
        /// touches nothing.
        /// </summary>
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public struct LayerMask
    {
        // The layers the mod and the stand-in name; layer 2 is the one DefaultRaycastLayers leaves out.
        private static readonly string[] names = { "Default", "character", "Ignore Raycast", "piece", "piece_nonsolid", "static_solid", "Default_small", "terrain", "vehicle" };
        public int value;
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
        public static int GetMask(params string[] layers) => layers.Select(NameToLayer).Where(i => i >= 0).Aggregate(0, (m, i) => m | 1 << i);
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        private static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction q) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (mask & (1 << c.gameObject.layer)) != 0 && !(q == QueryTriggerInteraction.Ignore && c.isTrigger));

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            var dir = direction.normalized;
            foreach (var c in Colliders(layerMask, q))
                if (Slab(c.bounds, origin, dir, out float t, out var n) && t <= maxDistance)
                    hits.Add(new RaycastHit { point = origin + dir * t, normal = n, distance = t, collider = c });
            return hits.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var all = RaycastAll(origin, direction, maxDistance, layerMask, q);
            hit = all.OrderBy(h => h.distance).FirstOrDefault();
            return all.Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, q);

        public static Collider[] OverlapSphere(Vector3 p, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Colliders(layerMask, q).Where(c => (c.ClosestPoint(p) - p).sqrMagnitude <= radius * radius).ToArray();

        private static bool Slab(Bounds b, Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            // tmin starts at 0, so a ray whose origin lies inside a box hits it at distance 0 with
            // the up normal, unlike Unity, where a ray cast from inside a collider does not hit
            // that collider.
            float tmin = 0f, tmax = float.PositiveInfinity; normal = Vector3.up; t = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f) { if (o[i] < b.min[i] || o[i] > b.max[i]) return false; continue; }
                float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
                float sign = -1;
                if (t1 > t2) { var s = t1; t1 = t2; t2 = s; sign = 1; }
                if (t1 > tmin) { tmin = t1; normal = Vector3.zero; var n = normal; n[i] = sign; normal = n; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            t = tmin;
            return true;
        }
    }
}

namespace StandIn
{
    using UnityEngine;

    /// <summary>World-space boxes and the engine's built-in primitive meshes.</summary>
    public static class Space
    {
        public static Bounds WorldBounds(Transform t, Bounds local)
        {
            var b = new Bounds(t.TransformPoint(local.center), Vector3.zero);
            var e = local.extents;
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }
    }

    public static class Primitives
    {
        public static Mesh Make(PrimitiveType type)
        {
            var verts = new List<Vector3>(); var tris = new List<int>();
            void Quad(Vector3 c, Vector3 u, Vector3 v)
            {
                int s = verts.Count;
                verts.Add(c - u - v); verts.Add(c - u + v); verts.Add(c + u + v); verts.Add(c + u - v);
                tris.AddRange(new[] { s, s + 1, s + 2, s, s + 2, s + 3 });
            }
            void Ring(float radius, float half, int sides, bool round)
            {
                for (int i = 0; i < sides; i++)
                {
                    float a0 = i * Mathf.PI * 2 / sides, a1 = (i + 1) * Mathf.PI * 2 / sides;
                    var p0 = new Vector3(Mathf.Cos(a0), 0, Mathf.Sin(a0)) * radius; var p1 = new Vector3(Mathf.Cos(a1), 0, Mathf.Sin(a1)) * radius;
                    int s = verts.Count;
                    verts.Add(p0 + Vector3.down * half); verts.Add(p0 + Vector3.up * half); verts.Add(p1 + Vector3.up * half); verts.Add(p1 + Vector3.down * half);
                    verts.Add(Vector3.up * (round ? half + radius : half)); verts.Add(Vector3.down * (round ? half + radius : half));
                    tris.AddRange(new[] { s, s + 2, s + 1, s, s + 3, s + 2, s + 1, s + 2, s + 4, s, s + 5, s + 3 });
                }
            }
            switch (type)
            {
                case PrimitiveType.Cube:
                    foreach (var n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                    {
                        var u = Math.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up; var v = Vector3.Cross(n, u);
                        Quad(n * 0.5f, u * 0.5f, v * 0.5f);
                    }
                    break;
                case PrimitiveType.Quad: Quad(Vector3.zero, Vector3.right * 0.5f, Vector3.up * 0.5f); break;
                case PrimitiveType.Plane: Quad(Vector3.zero, Vector3.right * 5f, Vector3.forward * 5f); break;
                case PrimitiveType.Cylinder: Ring(0.5f, 1f, 20, false); break;
                case PrimitiveType.Capsule: Ring(0.5f, 0.5f, 20, true); break;
                default: Ring(0.5f, 0f, 20, true); break;
            }
            var mesh = new Mesh { name = type.ToString() };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
