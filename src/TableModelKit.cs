using System.Collections.Generic;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Everything needed to remodel a game table piece in place: stripping
    /// the Jotunn clone down to bare transforms, a layer so the renderers
    /// are picked up by placement, and the small vocabulary of hand-built
    /// shapes (primitives, outlines, swept and extruded meshes).
    /// </summary>
    internal static class TableModelKit
    {
        internal static int PieceLayer;

        /// <summary>Shader used for every made material, found on first use.</summary>
        private static Shader shader;

        private static Material fallbackMaterial;
        private static bool prepared;
        private static bool saidPlacement;

        /// <summary>
        /// Hides every renderer beneath the clone and destroys its colliders,
        /// keeping the first material found as a fallback. The shader is
        /// looked up once.
        /// </summary>
        internal static void Strip(GameObject prefab)
        {
            // The layer is read again on every call. It falls back to Default (0) if the game
            // defines no "piece" layer. Parts made before Strip ever runs get layer 0.
            PieceLayer = LayerMask.NameToLayer("piece");
            if (PieceLayer < 0)
            {
                PieceLayer = 0;
            }

            Material captured = null;
            // Passing true includes inactive children, so hidden LOD and variant renderers are
            // also disabled and cannot show.
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                if (captured == null && renderer.sharedMaterial != null)
                {
                    captured = renderer.sharedMaterial;
                }
                renderer.enabled = false;
            }
            foreach (Collider collider in prefab.GetComponentsInChildren<Collider>(true))
            {
                // DestroyImmediate is used because this runs on a prefab before it is
                // instantiated. A deferred Destroy would leave the old colliders in place for the
                // current frame's setup.
                Object.DestroyImmediate(collider);
            }

            // The shader and fallback material are set only from the first prefab stripped. Later
            // prefabs do not change the fallback.
            if (!prepared)
            {
                prepared = true;
                shader = Shader.Find("Standard");
                if (shader == null)
                {
                    shader = Shader.Find("Legacy Shaders/Diffuse");
                }
                if (shader == null)
                {
                    CasinoPlugin.Log.LogWarning("Casino tables: no Standard shader found, falling back to the table's own material.");
                }
                fallbackMaterial = captured;
            }
        }

        internal static Transform Root(GameObject prefab, string name)
        {
            GameObject go = new GameObject(name) { layer = PieceLayer };
            go.transform.SetParent(prefab.transform, false);
            return go.transform;
        }

        internal static Transform Group(Transform parent, string name)
        {
            GameObject go = new GameObject(name) { layer = PieceLayer };
            go.transform.SetParent(parent, false);
            return go.transform;
        }

        /// <summary>
        /// A lit material with the given tint, texture, smoothness and
        /// metallic values, or a tinted copy of the table's own material if
        /// no shader was found.
        /// </summary>
        internal static Material Make(Color color, Texture2D texture, float smoothness, float metallic = 0f)
        {
            if (shader == null)
            {
                // Without a shader, texture, smoothness and metallic are ignored. If there is also
                // no fallback material, even the colour is lost.
                return fallbackMaterial != null
                    ? new Material(fallbackMaterial) { color = color }
                    : new Material(Shader.Find("Sprites/Default"));
            }
            Material material = new Material(shader);
            material.color = color;
            if (texture != null)
            {
                material.mainTexture = texture;
            }
            // Legacy Diffuse has no _Glossiness or _Metallic, so these values only take effect
            // under Standard.
            if (material.HasProperty("_Glossiness"))
            {
                material.SetFloat("_Glossiness", smoothness);
            }
            if (material.HasProperty("_Metallic"))
            {
                material.SetFloat("_Metallic", metallic);
            }
            return material;
        }

        /// <summary>
        /// An unshaded panel: the game's Sprites/Default shader ignores scene
        /// lighting, which is exactly what signage, glass and screens want
        /// indoors — they read as emissive without needing an emissive map or
        /// an extra light. Falls back to a lit material if the shader is absent.
        /// </summary>
        internal static Material Unlit(Texture texture)
        {
            Shader sprites = Shader.Find("Sprites/Default");
            if (sprites == null)
            {
                // This fallback only receives the texture when it is a Texture2D. Other texture
                // types pass null.
                return Make(Color.white, texture as Texture2D, 0.05f, 0f);
            }
            return new Material(sprites)
            {
                color = Color.white,
                mainTexture = texture,
            };
        }

        /// <summary>
        /// A material that stays bright in a dark room. Uses Sprites/Default
        /// (unshaded), which reads as self-illuminated without needing an
        /// emissive keyword; otherwise an emissive lit material.
        /// </summary>
        internal static Material Glowing(Color color, Color emission)
        {
            Shader sprites = Shader.Find("Sprites/Default");
            if (sprites != null)
            {
                Material mat = new Material(sprites);
                // With the unshaded shader, only color is used and emission is ignored. Only the
                // lit fallback respects emission.
                mat.color = color;
                return mat;
            }
            Material material = Make(color, null, 0.3f, 0f);
            if (material.HasProperty("_EmissionColor"))
            {
                // The Standard shader applies _EmissionColor only when the _EMISSION keyword is
                // on.
                material.EnableKeyword("_EMISSION");
                material.SetColor("_EmissionColor", emission);
            }
            return material;
        }

        internal static Texture2D Png(byte[] png)
        {
            // The 2×2 size is a placeholder. Image loading normally resizes the texture to the
            // image's own size. mipmaps are enabled so trilinear filtering has levels to blend.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            PngLoader.Load(texture, png);
            texture.wrapMode = TextureWrapMode.Repeat;
            texture.filterMode = FilterMode.Trilinear;
            texture.anisoLevel = 8;
            return texture;
        }

        /// <summary>A tileable oak grain: vertical plank lines over a figured wood tone.</summary>
        internal static Texture2D WoodTexture()
        {
            Texture2D texture = new Texture2D(128, 128, TextureFormat.RGBA32, true);
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    // The texture holds four planks of 32 px each. Every plank gets one tone from
                    // noise keyed on its index, so the tone is constant across the plank.
                    int plank = x / 32;
                    float plankTone = 0.85f + 0.10f * Mathf.PerlinNoise(plank * 5.3f, 0.5f);
                    float grain = Mathf.PerlinNoise(x * 0.10f + plank * 7.0f, y * 0.012f) * 0.22f
                                + Mathf.PerlinNoise(x * 0.7f, y * 0.035f) * 0.08f;
                    float value = plankTone * (0.7f + grain);
                    int across = x % 32;
                    // The first and last column of each plank are darkened to draw the joints.
                    // Because 128 is a multiple of 32, the joint falls on the texture edge too.
                    if (across == 0 || across == 31)
                    {
                        value *= 0.55f;
                    }
                    value = Mathf.Clamp01(value);
                    texture.SetPixel(x, y, new Color(value, value, value, 1f));
                }
            }
            // Repeat keeps the tiling that the pattern is built for, so UVs outside 0..1
            // repeat the pattern rather than stretch the edge pixels.
            texture.wrapMode = TextureWrapMode.Repeat;
            // Apply uploads the SetPixel writes and builds mipmaps. Without it, the texture shows
            // its initial contents.
            texture.Apply();
            return texture;
        }

        /// <summary>Low-frequency mottling for leather: reads as soft, never noisy up close.</summary>
        internal static Texture2D LeatherTexture()
        {
            Texture2D texture = new Texture2D(64, 64, TextureFormat.RGBA32, true);
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    float value = 0.78f
                                + 0.16f * Mathf.PerlinNoise(x * 0.22f, y * 0.22f)
                                + 0.06f * Mathf.PerlinNoise(x * 0.9f, y * 0.9f);
                    texture.SetPixel(x, y, new Color(value, value, value, 1f));
                }
            }
            texture.wrapMode = TextureWrapMode.Repeat;
            texture.Apply();
            return texture;
        }

        /// <summary>Long vertical fur streaks with darker tufts where the fine noise peaks.</summary>
        internal static Texture2D FurTexture()
        {
            Texture2D texture = new Texture2D(128, 128, TextureFormat.RGBA32, true);
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    float streak = Mathf.PerlinNoise(x * 0.05f, y * 0.75f);
                    float tuft = Mathf.PerlinNoise(x * 0.9f + 40f, y * 0.9f + 11f);
                    float value = 0.62f + 0.28f * streak + 0.14f * (tuft - 0.5f);
                    // Only the highest tuft noise is darkened further, giving sparse dark clumps
                    // instead of an even shift.
                    if (tuft > 0.78f)
                    {
                        value *= 0.7f;
                    }
                    value = Mathf.Clamp01(value);
                    texture.SetPixel(x, y, new Color(value, value, value, 1f));
                }
            }
            texture.wrapMode = TextureWrapMode.Repeat;
            texture.Apply();
            return texture;
        }

        internal static GameObject Part(Transform parent, string name, PrimitiveType type, Vector3 pos, Vector3 scale, Vector3 euler, Material mat)
        {
            return Part(parent, name, type, pos, scale, Quaternion.Euler(euler), mat);
        }

        internal static GameObject Part(Transform parent, string name, PrimitiveType type, Vector3 pos, Vector3 scale, Quaternion rot, Material mat)
        {
            GameObject p = GameObject.CreatePrimitive(type);
            p.name = name;
            p.layer = PieceLayer;
            // The primitive's own collider is removed, so pieces are not solid from their visuals.
            // Solid volumes come only from AddBox.
            Collider collider = p.GetComponent<Collider>();
            if (collider != null)
            {
                Object.DestroyImmediate(collider);
            }
            p.transform.SetParent(parent, false);
            p.transform.localPosition = pos;
            p.transform.localRotation = rot;
            p.transform.localScale = scale;
            Renderer renderer = p.GetComponent<Renderer>();
            renderer.sharedMaterial = mat;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            return p;
        }

        /// <summary>A renderer with no collider, for geometry whose mesh the caller already built.</summary>
        internal static GameObject MeshPart(Transform parent, string name, Mesh mesh, Material mat)
        {
            GameObject p = new GameObject(name) { layer = PieceLayer };
            p.transform.SetParent(parent, false);
            p.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer renderer = p.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = mat;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            return p;
        }

        /// <summary>
        /// A D-shaped outline: a 180 degree arc of radius <paramref name="R"/>,
        /// closed by two rounded corners of radius <paramref name="rc"/> at
        /// <paramref name="depth"/>.
        /// </summary>
        internal static List<Vector2> DOutline(float R, float depth, float rc, int arcSteps = 72, int cornerSteps = 10)
        {
            List<Vector2> outline = new List<Vector2>();
            for (int i = 0; i <= arcSteps; i++)
            {
                // The negative angle sweeps the half below y = 0, from (R, 0) through (0, -R) to
                // (-R, 0), so the flat side lies at y = depth. depth is expected to be positive,
                // and rc no larger than depth or R.
                float angle = -Mathf.PI * i / arcSteps;
                outline.Add(new Vector2(R * Mathf.Cos(angle), R * Mathf.Sin(angle)));
            }
            for (int i = 0; i <= cornerSteps; i++)
            {
                float angle = Mathf.PI - Mathf.PI / 2f * i / cornerSteps;
                // Each corner starts where the previous piece ended, so the joint points appear
                // twice. The loop is implicitly closed from the last corner back to the arc start
                // at (R, 0), which forms the straight side at x = R.
                outline.Add(new Vector2(-R + rc + rc * Mathf.Cos(angle), depth - rc + rc * Mathf.Sin(angle)));
            }
            for (int i = 0; i <= cornerSteps; i++)
            {
                float angle = Mathf.PI / 2f - Mathf.PI / 2f * i / cornerSteps;
                outline.Add(new Vector2(R - rc + rc * Mathf.Cos(angle), depth - rc + rc * Mathf.Sin(angle)));
            }
            return outline;
        }

        /// <summary>
        /// A vesica piscis outline: two equal circular arcs meeting at the
        /// ends, <paramref name="halfWidth"/> across and
        /// <paramref name="halfLength"/> along.
        /// </summary>
        internal static List<Vector2> VesicaOutline(float halfWidth, float halfLength, int stepsPerArc = 40)
        {
            // This is the circle through the points (±halfWidth, 0) and (0, ±halfLength), centred
            // on the x axis. For example, halfWidth 1 and halfLength 2 give radius (1 + 4) / 2 =
            // 2.5 and centre 1.5. halfWidth must be non-zero, and halfLength must not exceed the
            // radius, or Asin returns NaN.
            float radius = (halfWidth * halfWidth + halfLength * halfLength) / (2f * halfWidth);
            float centre = radius - halfWidth;
            float halfAngle = Mathf.Asin(halfLength / radius);
            List<Vector2> outline = new List<Vector2>();
            for (int i = 0; i < stepsPerArc; i++)
            {
                // Each arc runs over stepsPerArc samples and excludes its last angle. The next arc
                // starts where this one would have ended, so the tips appear once each and the
                // loop closes without a duplicate point.
                float angle = -halfAngle + 2f * halfAngle * i / stepsPerArc;
                outline.Add(new Vector2(-centre + radius * Mathf.Cos(angle), radius * Mathf.Sin(angle)));
            }
            for (int i = 0; i < stepsPerArc; i++)
            {
                float angle = halfAngle - 2f * halfAngle * i / stepsPerArc;
                outline.Add(new Vector2(centre - radius * Mathf.Cos(angle), radius * Mathf.Sin(angle)));
            }
            return outline;
        }

        /// <summary>A straight rod between two points: a cylinder stretched and turned to span them.</summary>
        internal static GameObject Link(Transform parent, string name, Vector3 a, Vector3 b, float thickness, Material mat)
        {
            Vector3 delta = b - a;
            // Unity's cylinder is 2 units tall, so a Y scale of half the length spans a to b
            // exactly. If a equals b, the direction is zero and the rotation falls back to an
            // identity-like result.
            return Part(parent, name, PrimitiveType.Cylinder, (a + b) * 0.5f, new Vector3(thickness, delta.magnitude * 0.5f, thickness), Quaternion.FromToRotation(Vector3.up, delta.normalized), mat);
        }

        /// <summary>Samples a circle as a section outline, vertices ordered anticlockwise.</summary>
        internal static List<Vector2> CircleOutline(float R, int steps = 96)
        {
            List<Vector2> outline = new List<Vector2>();
            for (int i = 0; i < steps; i++)
            {
                float angle = 2f * Mathf.PI * i / steps;
                outline.Add(new Vector2(R * Mathf.Cos(angle), R * Mathf.Sin(angle)));
            }
            return outline;
        }

        private static Vector2 Centroid(List<Vector2> outline)
        {
            Vector2 sum = Vector2.zero;
            foreach (Vector2 point in outline)
            {
                sum += point;
            }
            // Dividing by Count means an empty outline gives NaN, so every outline passed in needs
            // at least one point, and in practice three.
            return sum / outline.Count;
        }

        /// <summary>Per-vertex outward normals: the bisector of the two adjoining edge normals.</summary>
        private static Vector2[] VertexNormals(List<Vector2> outline)
        {
            int count = outline.Count;
            Vector2 centroid = Centroid(outline);
            Vector2[] outward = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                Vector2 a = outline[i];
                Vector2 b = outline[(i + 1) % count];
                Vector2 edge = b - a;
                Vector2 normal = new Vector2(edge.y, -edge.x).normalized;
                // Edge normals are oriented by comparing against the centroid, not by winding
                // order. This makes either orientation of outline work, but assumes the outline is
                // roughly convex around its centroid.
                if (Vector2.Dot(normal, (a + b) * 0.5f - centroid) < 0f)
                {
                    normal = -normal;
                }
                outward[i] = normal;
            }
            Vector2[] bisectors = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                // The vertex normal is the average of the incoming and outgoing edge normals.
                // Where two adjacent edges point exactly opposite, the sum is zero and the normal
                // is zero.
                bisectors[i] = (outward[(i + count - 1) % count] + outward[i]).normalized;
            }
            return bisectors;
        }

        /// <summary>
        /// Moves each point of <paramref name="outline"/> by <paramref name="d"/>
        /// along its vertex's bisector, which is exactly right for regular
        /// polygons and close enough for anything else circle-derived.
        /// </summary>
        internal static List<Vector2> Offset(List<Vector2> outline, float d)
        {
            Vector2[] bisectors = VertexNormals(outline);
            List<Vector2> result = new List<Vector2>(outline.Count);
            for (int i = 0; i < outline.Count; i++)
            {
                result.Add(outline[i] + bisectors[i] * d);
            }
            return result;
        }

        /// <summary>Filled face of a horizontal section, for tops, lids and bowl soles.</summary>
        internal static Mesh Cap(List<Vector2> outline, float y, bool up, Vector2 uvMin, Vector2 uvMax)
        {
            MeshBuilder builder = new MeshBuilder();
            Vector3 normal = up ? Vector3.up : Vector3.down;
            Vector2 centroid = Centroid(outline);
            Vector3 center = new Vector3(centroid.x, y, centroid.y);
            Vector2 centerUv = Uv(centroid, uvMin, uvMax);
            for (int i = 0; i < outline.Count; i++)
            {
                Vector2 a = outline[i];
                Vector2 b = outline[(i + 1) % outline.Count];
                builder.Tri(center, new Vector3(a.x, y, a.y), new Vector3(b.x, y, b.y),
                    centerUv, Uv(a, uvMin, uvMax), Uv(b, uvMin, uvMax), normal, normal, normal);
            }
            // The cap is a fan from the centroid, so it covers the outline correctly only when
            // every edge is visible from the centroid, which holds for convex or star-shaped
            // outlines.
            return builder.ToMesh("Cap");
        }

        private static Vector2 Uv(Vector2 p, Vector2 min, Vector2 max)
        {
            // UVs map the given rectangle onto 0..1. If min equals max on an axis, that axis
            // divides by zero.
            return new Vector2((p.x - min.x) / (max.x - min.x), (p.y - min.y) / (max.y - min.y));
        }

        /// <summary>
        /// Wall of a closed outline between two heights, one U repeat per
        /// <paramref name="uScale"/> metres, for flared bowls and risers.
        /// </summary>
        internal static Mesh Band(List<Vector2> outline, float y0, float y1, float uScale)
        {
            MeshBuilder builder = new MeshBuilder();
            Vector2[] normals = VertexNormals(outline);
            int count = outline.Count;
            float along = 0f;
            for (int i = 0; i < count; i++)
            {
                int j = (i + 1) % count;
                Vector2 a = outline[i];
                Vector2 b = outline[j];
                float length = Vector2.Distance(a, b);
                Vector3 na = new Vector3(normals[i].x, 0f, normals[i].y);
                Vector3 nb = new Vector3(normals[j].x, 0f, normals[j].y);
                Vector3 p0 = new Vector3(a.x, y0, a.y);
                Vector3 p1 = new Vector3(a.x, y1, a.y);
                Vector3 q0 = new Vector3(b.x, y0, b.y);
                Vector3 q1 = new Vector3(b.x, y1, b.y);
                // U is the running arc length times uScale, so texture density stays even along
                // uneven edge lengths. For example, with uScale 2, a 0.5 m edge covers U 0 to 1.
                // The seam where the loop closes is not blended.
                float u0 = along * uScale;
                float u1 = (along + length) * uScale;
                // The two triangles form the quad p0, q0, q1, p1. Tri fixes the winding from the
                // supplied normals.
                builder.Tri(p0, q0, q1, new Vector2(u0, 0f), new Vector2(u1, 0f), new Vector2(u1, 1f), na, nb, nb);
                builder.Tri(p0, q1, p1, new Vector2(u0, 0f), new Vector2(u1, 1f), new Vector2(u0, 1f), na, nb, na);
                along += length;
            }
            return builder.ToMesh("Band");
        }

        /// <summary>
        /// A rail running along a closed outline at height <paramref name="y"/>.
        /// Each vertex's section is a <paramref name="sides"/>-gon centred on
        /// the outline point, facing that vertex's outward normal; the loop is
        /// wrapped end to end, so the rail closes on itself like <see cref="Band"/>.
        /// </summary>
        internal static Mesh Tube(List<Vector2> outline, float y, float radius, int sides, float uScale = 1f)
        {
            MeshBuilder builder = new MeshBuilder();
            Vector2[] normals = VertexNormals(outline);
            int count = outline.Count;
            float along = 0f;
            for (int i = 0; i < count; i++)
            {
                int j = (i + 1) % count;
                float length = Vector2.Distance(outline[i], outline[j]);
                float u0 = along * uScale;
                float u1 = (along + length) * uScale;
                for (int k = 0; k < sides; k++)
                {
                    // k + 1 is used without wrapping because RingDir at k = sides gives the same
                    // direction as k = 0. The V coordinate can then reach 1 at the seam instead of
                    // jumping back to 0.
                    int kn = k + 1;
                    Vector3 di = RingDir(normals[i], k, sides);
                    Vector3 dn = RingDir(normals[i], kn, sides);
                    Vector3 dj = RingDir(normals[j], k, sides);
                    Vector3 dm = RingDir(normals[j], kn, sides);
                    // Successive segments share outline points, so the tube stays continuous even
                    // though each segment is built on its own.
                    Vector3 a = new Vector3(outline[i].x, y, outline[i].y);
                    Vector3 b = new Vector3(outline[j].x, y, outline[j].y);
                    Vector2 uvA = new Vector2(u0, (float)k / sides);
                    Vector2 uvB = new Vector2(u1, (float)k / sides);
                    Vector2 uvC = new Vector2(u1, (float)kn / sides);
                    Vector2 uvD = new Vector2(u0, (float)kn / sides);
                    builder.Tri(a + di * radius, b + dj * radius, b + dm * radius, uvA, uvB, uvC, di, dj, dm);
                    builder.Tri(a + di * radius, b + dm * radius, a + dn * radius, uvA, uvC, uvD, di, dm, dn);
                }
                along += length;
            }
            return builder.ToMesh("Tube");
        }

        /// <summary>A rounded-rectangle profile for frames, rims and skirts (+x outward).</summary>
        internal static List<Vector2> RoundedSection(float r0, float r1, float y0, float y1, float corner, int stepsPerCorner = 4)
        {
            List<Vector2> section = new List<Vector2>();
            Vector2[] centers =
            {
                new Vector2(r1 - corner, y1 - corner), new Vector2(r0 + corner, y1 - corner),
                new Vector2(r0 + corner, y0 + corner), new Vector2(r1 - corner, y0 + corner),
            };
            for (int c = 0; c < 4; c++)
            {
                for (int s = 0; s <= stepsPerCorner; s++)
                {
                    // Corner c covers angles c·90° to (c+1)·90°. Corner 0 is at top-right, running
                    // from +x to +y, and the corners then go anticlockwise, so the section is a
                    // closed loop. corner must be no more than half of both r1 − r0 and y1 − y0,
                    // or the corner centres cross.
                    float angle = (c + (float)s / stepsPerCorner) * Mathf.PI / 2f;
                    section.Add(centers[c] + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * corner);
                }
            }
            return section;
        }

        /// <summary>
        /// Spins a section (x outward from the axis, y up) about the local Y
        /// axis, <paramref name="fromDeg"/> to <paramref name="toDeg"/>,
        /// closing both ends with the end's own centroid cap.
        /// </summary>
        internal static Mesh Sweep(List<Vector2> section, float fromDeg, float toDeg, int steps, float uScale)
        {
            MeshBuilder builder = new MeshBuilder();
            Vector2[] normals = VertexNormals(section);
            int count = section.Count;
            Vector2 centroid = Centroid(section);
            float circumference = 0f;
            for (int i = 0; i < count; i++)
            {
                circumference += Vector2.Distance(section[i], section[(i + 1) % count]);
            }
            // The section's x becomes the distance from the axis. Angle 0 lies along +z and 90°
            // along +x. The same mapping turns the 2D normals, since they are directions with y
            // kept as vertical.
            System.Func<float, Vector2, Vector3> place = (angle, p) =>
                new Vector3(Mathf.Sin(angle) * p.x, p.y, Mathf.Cos(angle) * p.x);
            for (int s = 0; s < steps; s++)
            {
                float a0 = Mathf.Deg2Rad * Mathf.Lerp(fromDeg, toDeg, (float)s / steps);
                float a1 = Mathf.Deg2Rad * Mathf.Lerp(fromDeg, toDeg, (float)(s + 1) / steps);
                // U follows the arc length at the section's centroid radius (angle × radius). For
                // example, 90° at centroid x = 0.4 with uScale 1 gives U ≈ 0.63. The inner and
                // outer edges share this U, so texels stretch with distance from the axis.
                float uStart = a0 * centroid.x * uScale;
                float uEnd = a1 * centroid.x * uScale;
                float along = 0f;
                for (int i = 0; i < count; i++)
                {
                    int j = (i + 1) % count;
                    // V is the fraction of the section perimeter walked so far, so one texture
                    // tile wraps the profile once.
                    float vStart = along / circumference;
                    float vEnd = (along + Vector2.Distance(section[i], section[j])) / circumference;
                    along += Vector2.Distance(section[i], section[j]);
                    Vector3 a = place(a0, section[i]);
                    Vector3 b = place(a0, section[j]);
                    Vector3 c = place(a1, section[i]);
                    Vector3 d = place(a1, section[j]);
                    Vector3 na = place(a0, normals[i]);
                    Vector3 nb = place(a0, normals[j]);
                    Vector3 nc = place(a1, normals[i]);
                    Vector3 nd = place(a1, normals[j]);
                    builder.Tri(a, c, d, new Vector2(uStart, vStart), new Vector2(uEnd, vStart), new Vector2(uEnd, vEnd), na, nc, nd);
                    builder.Tri(a, d, b, new Vector2(uStart, vStart), new Vector2(uEnd, vEnd), new Vector2(uStart, vEnd), na, nd, nb);
                }
            }
            bool[] ends = { false, true };
            foreach (bool end in ends)
            {
                float angle = Mathf.Deg2Rad * (end ? toDeg : fromDeg);
                // Each end cap faces away from the swept interior.
                Vector3 outward = new Vector3(Mathf.Cos(angle), 0f, -Mathf.Sin(angle)) * (end == (toDeg > fromDeg) ? 1f : -1f);
                Vector3 center = place(angle, centroid);
                for (int i = 0; i < count; i++)
                {
                    int j = (i + 1) % count;
                    // End caps use fixed placeholder UVs, so every cap triangle samples the same
                    // small part of the texture.
                    builder.Tri(center, place(angle, section[i]), place(angle, section[j]),
                        new Vector2(0.5f, 0.5f), new Vector2(0f, 0f), new Vector2(1f, 0f), outward, outward, outward);
                }
            }
            return builder.ToMesh("Sweep");
        }

        /// <summary>
        /// Two-sided flat quads, four corners each (a triangle when the last
        /// two coincide), with UVs projected from X and Z.
        /// </summary>
        internal static Mesh Sheets(Vector3[] corners, float uvScale)
        {
            MeshBuilder builder = new MeshBuilder();
            // Corners are read in fours, and any leftover one to three corners at the end are
            // ignored.
            for (int f = 0; f + 3 < corners.Length; f += 4)
            {
                Vector3 a = corners[f];
                Vector3 b = corners[f + 1];
                Vector3 c = corners[f + 2];
                Vector3 d = corners[f + 3];
                // The normal comes from the first three corners only. A fourth corner that is out
                // of plane still gets this normal.
                Vector3 normal = Vector3.Cross(b - a, c - a).normalized;
                Vector2 uvA = new Vector2(a.x, a.z) * uvScale;
                Vector2 uvB = new Vector2(b.x, b.z) * uvScale;
                Vector2 uvC = new Vector2(c.x, c.z) * uvScale;
                Vector2 uvD = new Vector2(d.x, d.z) * uvScale;
                // Every face is added twice with opposite normals, so Tri winds one copy each way
                // and the sheet shows from both sides without a double-sided shader.
                float[] sides = { 1f, -1f };
                foreach (float side in sides)
                {
                    Vector3 n = normal * side;
                    builder.Tri(a, b, c, uvA, uvB, uvC, n, n, n);
                    // When d coincides with c, the second triangle would have zero area, so it is
                    // skipped and the quad becomes a triangle.
                    if ((d - c).sqrMagnitude > 1e-6f)
                    {
                        builder.Tri(a, c, d, uvA, uvC, uvD, n, n, n);
                    }
                }
            }
            return builder.ToMesh("Sheets");
        }

        /// <summary>One point around a cross-section, with the winding signs Tri expects.</summary>
        private static Vector3 RingDir(Vector2 outward, int k, int sides)
        {
            float theta = 2f * Mathf.PI * k / sides;
            float cos = Mathf.Cos(theta);
            float sin = Mathf.Sin(theta);
            // The cross-section circle lies in the plane spanned by the horizontal outward normal
            // and world up. At k = 0 the point is outward, and at a quarter turn it is straight
            // up.
            return new Vector3(outward.x * cos, sin, outward.y * cos);
        }

        /// <summary>
        /// A collider child carrying no renderer, for volumes whose shape the
        /// mesh underneath doesn't share. Inherits the piece layer.
        /// </summary>
        internal static void AddBox(Transform parent, string name, Vector3 center, Vector3 size)
        {
            GameObject go = new GameObject(name) { layer = PieceLayer };
            go.transform.SetParent(parent, false);
            BoxCollider collider = go.AddComponent<BoxCollider>();
            collider.center = center;
            collider.size = size;
        }

        /// <summary>
        /// Clears the placement restrictions the clone inherited from the
        /// round table, logging the inherited values once.
        /// </summary>
        internal static void AllowOverlap(GameObject prefab)
        {
            Piece piece = prefab.GetComponent<Piece>();
            if (piece == null)
            {
                return;
            }
            // Each of these logs fires once per session, on the first prefab, so later tables do
            // not repeat the inherited values.
            if (!saidPlacement)
            {
                saidPlacement = true;
                CasinoPlugin.Log.LogInfo("Placement rules inherited from the round table: noClipping " + piece.m_noClipping + ", notOnTiltingSurface " + piece.m_notOnTiltingSurface + ", notOnWood " + piece.m_notOnWood + ", notOnFloor " + piece.m_notOnFloor + ", inCeilingOnly " + piece.m_inCeilingOnly + ", groundOnly " + piece.m_groundOnly + ", groundPiece " + piece.m_groundPiece + ", clipGround " + piece.m_clipGround + ", clipEverything " + piece.m_clipEverything + ", noInWater " + piece.m_noInWater + ", allowedInDungeons " + piece.m_allowedInDungeons + ".");
            }
            // Only these seven flags are cleared. The clipping, water and dungeon flags that were
            // logged keep their inherited values.
            piece.m_noClipping = false;
            piece.m_notOnTiltingSurface = false;
            piece.m_notOnWood = false;
            piece.m_notOnFloor = false;
            piece.m_inCeilingOnly = false;
            piece.m_groundOnly = false;
            piece.m_groundPiece = false;
        }

        private static bool saidSupport;

        /// <summary>
        /// Sets the support-wear flag on the clone's WearNTear, logging the
        /// inherited support values once.
        /// </summary>
        internal static void NeverFalls(GameObject prefab)
        {
            WearNTear wearNTear = prefab.GetComponent<WearNTear>();
            if (wearNTear == null)
            {
                return;
            }
            if (!saidSupport)
            {
                saidSupport = true;
                CasinoPlugin.Log.LogInfo("Support rule inherited from the round table: noSupportWear " + wearNTear.m_noSupportWear + ", supports " + wearNTear.m_supports + ", material " + wearNTear.m_materialType + ".");
            }
            // This sets noSupportWear to false regardless of its inherited value.
            wearNTear.m_noSupportWear = false;
        }

        /// <summary>Removes every snap point child and returns how many there were.</summary>
        internal static int RemoveSnapPoints(GameObject prefab)
        {
            int count = 0;
            foreach (Transform child in prefab.GetComponentsInChildren<Transform>(true))
            {
                if (child.name != "_snappoint" && !child.CompareTag("snappoint")) continue;
                Object.DestroyImmediate(child.gameObject);
                count++;
            }
            return count;
        }

        /// <summary>Adds a snap point child at <paramref name="at"/>.</summary>
        internal static void SnapPoint(GameObject prefab, Vector3 at)
        {
            GameObject point = new GameObject("_snappoint");
            point.layer = PieceLayer;
            point.transform.SetParent(prefab.transform, false);
            point.transform.localPosition = at;
            try
            {
                // Assigning a tag throws UnityException when the tag is not defined in the
                // project. The snap point is then kept but left untagged.
                point.tag = "snappoint";
            }
            catch (UnityException exception)
            {
                CasinoPlugin.Log.LogWarning("Could not mark a snap point: " + exception.Message);
            }
        }

        /// <summary>
        /// A warm pool of light over a table game: a shadowless, per-pixel
        /// point light.
        /// </summary>
        internal static Light AddLight(Transform parent, string name, Vector3 pos, Color color, float range, float intensity)
        {
            GameObject host = new GameObject(name) { layer = PieceLayer };
            host.transform.SetParent(parent, false);
            host.transform.localPosition = pos;
            Light light = host.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = color;
            light.range = range;
            light.intensity = intensity;
            // No shadows and forced per-pixel lighting keep the lighting smooth on the table
            // without the cost of shadow maps.
            light.shadows = LightShadows.None;
            light.renderMode = LightRenderMode.ForcePixel;
            return light;
        }

        private sealed class MeshBuilder
        {
            private readonly List<Vector3> v = new List<Vector3>();
            private readonly List<Vector3> n = new List<Vector3>();
            private readonly List<Vector2> uv = new List<Vector2>();
            private readonly List<int> t = new List<int>();

            /// <summary>
            /// Triangle with its winding fixed so it agrees with the
            /// supplied normals; callers describe shape once and let the
            /// orientation follow the geometry.
            /// </summary>
            public void Tri(Vector3 a, Vector3 b, Vector3 c, Vector2 ua, Vector2 ub, Vector2 uc, Vector3 na, Vector3 nb, Vector3 nc)
            {
                // Unity treats clockwise winding, seen from the viewer, as the front face. If the
                // geometric normal points away from the summed vertex normals, swapping b and c
                // flips the winding so the lit side faces the same way as the shading normals. A
                // zero-area triangle gives a zero dot product and is kept as given.
                if (Vector3.Dot(Vector3.Cross(b - a, c - a), na + nb + nc) < 0f)
                {
                    // b and c are swapped together with their UVs and normals, so each vertex
                    // keeps its own attributes after the flip.
                    Vector3 tv = b; b = c; c = tv;
                    Vector2 tu = ub; ub = uc; uc = tu;
                    Vector3 tn = nb; nb = nc; nc = tn;
                }
                // No vertices are shared between triangles. Each triangle adds three fresh
                // vertices, which keeps hard edges and per-face UV seams at the cost of a larger
                // vertex count.
                int i = v.Count;
                v.Add(a); v.Add(b); v.Add(c);
                n.Add(na); n.Add(nb); n.Add(nc);
                uv.Add(ua); uv.Add(ub); uv.Add(uc);
                t.Add(i); t.Add(i + 1); t.Add(i + 2);
            }

            public Mesh ToMesh(string name)
            {
                Mesh mesh = new Mesh();
                mesh.name = name;
                mesh.SetVertices(v);
                mesh.SetNormals(n);
                mesh.SetUVs(0, uv);
                mesh.SetTriangles(t, 0);
                // Normals come from the callers and are not recalculated. Only the bounds are
                // rebuilt so culling matches the new vertices.
                mesh.RecalculateBounds();
                return mesh;
            }
        }
    }
}
