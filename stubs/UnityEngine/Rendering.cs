// Stand-in for the Unity engine's graphics types (UnityEngine, UnityEngine.Rendering): meshes,
// materials, shaders, textures, sprites, renderers and lights. Each holds the data set on it
// (vertices, triangles, pixels, colours, properties); nothing is drawn, and Graphics.Blit and
// ReadPixels copy pixels with a bilinear resample.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0];
        private readonly List<int[]> subs = new List<int[]> { new int[0] };
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])value.Clone(); } }
        public int vertexCount => verts.Length;
        public int[] triangles { get => subs.SelectMany(s => s).ToArray(); set { subs.Clear(); subs.Add((int[])value.Clone()); } }
        public int subMeshCount
        {
            get => subs.Count;
            set { while (subs.Count < value) subs.Add(new int[0]); while (subs.Count > value) subs.RemoveAt(subs.Count - 1); }
        }
        public void SetVertices(List<Vector3> v) { verts = v.ToArray(); }
        public void SetNormals(List<Vector3> n) { normals = n.ToArray(); }
        public void SetUVs(int channel, List<Vector2> u) { if (channel == 0) uv = u.ToArray(); else uv2 = u.ToArray(); }
        public void SetTriangles(List<int> t, int sub) => SetTriangles(t.ToArray(), sub);
        public void SetTriangles(int[] t, int sub)
        {
            if (t.Any(i => i < 0 || i >= verts.Length)) throw new ArgumentException("Mesh.SetTriangles: an index is out of the vertex range.");
            // An index at or past subMeshCount grows the count here, unlike Unity, which rejects
            // it with an error and leaves the mesh unchanged.
            subMeshCount = Math.Max(subMeshCount, sub + 1);
            subs[sub] = (int[])t.Clone();
        }
        /// <summary>
        /// uv2 is kept, unlike Unity's Clear, which drops all vertex data.
        /// </summary>
        public void Clear() { verts = new Vector3[0]; subs.Clear(); subs.Add(new int[0]); normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (var s in subs)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    var f = Vector3.Cross(verts[s[i + 1]] - verts[s[i]], verts[s[i + 2]] - verts[s[i]]);
                    n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
                }
            normals = n.Select(v => v.normalized).ToArray();
        }
        internal override void CopyFrom(Object source)
        {
            var m = (Mesh)source;
            verts = m.vertices; subs.Clear(); subs.AddRange(m.subs.Select(s => (int[])s.Clone()));
            normals = m.normals; uv = m.uv; uv2 = m.uv2; colors = m.colors; bounds = m.bounds;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        /// <summary>Every shader name resolves, as the game ships the built-in and its own shaders.</summary>
        public static Shader Find(string name)
        {
            // An unknown name gives a new shader here, unlike Unity, which returns null for a
            // shader it cannot find.
            if (!known.TryGetValue(name, out var s)) known[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> props = new Dictionary<string, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { CopyFrom(source); }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        private T Get<T>(string key, T fallback) => props.TryGetValue(key, out var v) && v is T t ? t : fallback;
        /// <summary>
        /// Always true, unlike Unity, which answers from the material's shader.
        /// </summary>
        public bool HasProperty(string name) => true;
        public void SetFloat(string name, float v) => props[name] = v;
        public void SetColor(string name, Color v) => props[name] = v;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetTexture(string name, Texture t) => props[name] = t;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void EnableKeyword(string k) => keywords.Add(k);
        internal override void CopyFrom(Object source)
        {
            var m = (Material)source;
            shader = m.shader; renderQueue = m.renderQueue; name = m.name;
            foreach (var p in m.props) props[p.Key] = p.Value;
            foreach (var k in m.keywords) keywords.Add(k);
        }
    }
    public enum TextureFormat { RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum FilterMode { Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        internal Color[] pixels = new Color[0];

        internal Color Sample(float u, float v)
        {
            if (width == 0 || height == 0) return Color.clear;
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = Mathf.Clamp(Mathf.FloorToInt(x), 0, width - 1), y0 = Mathf.Clamp(Mathf.FloorToInt(y), 0, height - 1);
            int x1 = Math.Min(x0 + 1, width - 1), y1 = Math.Min(y0 + 1, height - 1);
            float fx = Mathf.Clamp01(x - x0), fy = Mathf.Clamp01(y - y0);
            var top = Color.LerpUnclamped(pixels[y0 * width + x0], pixels[y0 * width + x1], fx);
            var bottom = Color.LerpUnclamped(pixels[y1 * width + x0], pixels[y1 * width + x1], fx);
            return Color.LerpUnclamped(top, bottom, fy);
        }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        public bool mipChain { get; private set; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
        {
            this.width = width; this.height = height; this.format = format; this.mipChain = mipChain;
            pixels = Enumerable.Repeat(new Color(1, 1, 1, 1), width * height).ToArray();
        }

        public void SetPixel(int x, int y, Color c)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
            else { x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1); }
            pixels[y * width + x] = c;
        }
        public void SetPixels32(Color32[] c) { Check(c.Length); pixels = c.Select(p => (Color)p).ToArray(); }
        private void Check(int n) { if (n != width * height) throw new ArgumentException("Texture2D: the array does not match the texture's size."); }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public bool Reinitialize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; return true; }

        /// <summary>Copies from RenderTexture.active, as a GPU read-back does.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            if (src == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < src.width && sy < src.height && dx < width && dy < height)
                        pixels[dy * width + dx] = src.pixels[sy * src.width + sx];
                }
        }
        internal override void CopyFrom(Object source)
        {
            var t = (Texture2D)source;
            width = t.width; height = t.height; format = t.format; pixels = (Color[])t.pixels.Clone();
            filterMode = t.filterMode; wrapMode = t.wrapMode;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; }
        public int depth { get; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
            pixels = new Color[width * height];
        }
        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary does nothing, unlike Unity, which
        /// keeps released temporaries in a pool for reuse.
        /// </summary>
        public static RenderTexture GetTemporary(int w, int h, int depth = 0, RenderTextureFormat format = RenderTextureFormat.Default) => new RenderTexture(w, h, depth, format);
        public static void ReleaseTemporary(RenderTexture t) { }
    }

    public static class Graphics
    {
        /// <summary>Resamples source into dest with bilinear filtering.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            // RenderTexture.active is left as it was, unlike Unity's Blit, which makes dest the
            // active render target.
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.pixels[y * dest.width + x] = source.Sample((x + 0.5f) / dest.width, (y + 0.5f) / dest.height);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };
    }

    public class Renderer : Component
    {
        private Material[] materials = new Material[0];
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public Material sharedMaterial { get => materials.Length > 0 ? materials[0] : null; set => materials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])materials.Clone(); set => materials = (Material[])value.Clone(); }
        /// <summary>Like Unity, the first read gives this renderer its own copy of each material.</summary>
        public Material material
        {
            get { if (!ownMaterials) { materials = materials.Select(m => m == null ? null : new Material(m)).ToArray(); ownMaterials = true; } return sharedMaterial; }
            set { sharedMaterial = value; ownMaterials = true; }
        }
        private bool ownMaterials;
    }

    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public enum LightType { Point }
    public enum LightShadows { None }
    public enum LightRenderMode { ForcePixel }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public LightRenderMode renderMode { get; set; }
    }
}
