using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// A slow blue-white wisp off a cigar. Puffs are camera-facing soft discs on
    /// Sprites/Default, drawn with no shadows and no collider, animated only while the camera
    /// is near.
    /// </summary>
    public partial class CigarSmoke : MonoBehaviour
    {
        private const int Puffs = 6;
        /// <summary>
        /// Puffs are staggered by Life / 6 = 0.7 s, so one restarts about every 0.7 s.
        /// </summary>
        private const float Life = 4.2f;     // seconds for one puff to rise, fade and be restarted
        private const float Rise = 0.62f;    // metres
        private const float ActiveRange = 25f;

        private readonly Transform[] puffs = new Transform[Puffs];
        private readonly Renderer[] renderers = new Renderer[Puffs];
        private readonly Material[] copies = new Material[Puffs];
        private float phase;

        public static void Build(Transform root, Vector3 at)
        {
            GameObject holder = new GameObject("CigarSmoke");
            holder.layer = TableModelKit.PieceLayer;
            holder.transform.SetParent(root, false);
            holder.transform.localPosition = at;

            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                // The holder is kept even when the shader is missing, but with no puffs and no
                // CigarSmoke component.
                return; // no smoke rather than a failed build
            }
            Texture2D soft = PuffTexture();
            for (int i = 0; i < Puffs; i++)
            {
                GameObject puff = GameObject.CreatePrimitive(PrimitiveType.Quad);
                puff.name = "Puff" + i;
                puff.layer = TableModelKit.PieceLayer;
                // Primitive quads come with a MeshCollider; removing it keeps the smoke from
                // blocking players or hits.
                Collider stray = puff.GetComponent<Collider>();
                if (stray != null)
                {
                    Object.DestroyImmediate(stray);
                }
                puff.transform.SetParent(holder.transform, false);
                // Starting scale only; Update sets scale 0.025 to 0.2 each frame.
                puff.transform.localScale = Vector3.one * 0.03f;
                Material material = new Material(shader);
                material.mainTexture = soft;
                material.color = new Color(0.82f, 0.82f, 0.84f, 0f); // faded until Update takes hold
                Renderer renderer = puff.GetComponent<Renderer>();
                renderer.sharedMaterial = material;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                renderer.receiveShadows = false;
            }
            holder.AddComponent<CigarSmoke>();
        }

        // A white disc that blooms at the centre and feathers to nothing at the rim, built once
        // and shared by all six quads: the fade is in the texture, not per-pixel math each frame.
        private static Texture2D PuffTexture()
        {
            const int size = 32;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color32[] pixels = new Color32[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // u and v map pixel centres to -1..1, so the rim at distance 1 has zero alpha;
                    // squaring the falloff keeps the middle soft rather than a hard cone.
                    float u = (x + 0.5f) / size * 2f - 1f;
                    float v = (y + 0.5f) / size * 2f - 1f;
                    float falloff = Mathf.Clamp01(1f - Mathf.Sqrt(u * u + v * v));
                    pixels[y * size + x] = new Color32(255, 255, 255, (byte)(falloff * falloff * 255f));
                }
            }
            tex.SetPixels32(pixels);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.Apply(false);
            return tex;
        }

        private void Awake()
        {
            for (int i = 0; i < Puffs; i++)
            {
                // Looked up by name, so the puff names set in Build must stay "Puff" + index.
                Transform puff = transform.Find("Puff" + i);
                if (puff == null)
                {
                    continue;
                }
                puffs[i] = puff;
                renderers[i] = puff.GetComponent<Renderer>();
                if (renderers[i] != null)
                {
                    // Each puff gets its own material copy so setting its alpha does not fade the
                    // other puffs.
                    copies[i] = new Material(renderers[i].sharedMaterial);
                    renderers[i].material = copies[i]; // own alpha, shared texture
                }
            }
            phase = Random.value * Life; // each smoke starts at its own point in the cycle
        }

        private void OnDestroy()
        {
            for (int i = 0; i < Puffs; i++)
            {
                if (copies[i] != null)
                {
                    Object.Destroy(copies[i]);
                }
            }
        }

        private void Update()
        {
            Camera camera = Utils.GetMainCamera();
            if (camera == null)
            {
                return;
            }
            // Beyond 25 m the puffs freeze where they are rather than hiding.
            if ((camera.transform.position - transform.position).sqrMagnitude > ActiveRange * ActiveRange)
            {
                return;
            }
            for (int i = 0; i < Puffs; i++)
            {
                if (puffs[i] == null || renderers[i] == null)
                {
                    continue;
                }
                // Each puff is offset by i / 6 of a cycle, so at any time the six are spread
                // evenly up the wisp.
                float cycle = Mathf.Repeat((Time.time + phase) / Life + i / (float)Puffs, 1f);
                float sway = cycle * cycle * 0.1f; // drifts out as it rises, like a real wisp
                Vector3 drift = new Vector3(
                    Mathf.Sin(Time.time * 0.9f + i * 1.7f) * sway,
                    cycle * Rise,
                    Mathf.Cos(Time.time * 0.7f + i * 2.3f) * sway);
                puffs[i].position = transform.position + drift;
                puffs[i].rotation = camera.transform.rotation; // always faces the player
                puffs[i].localScale = Vector3.one * Mathf.Lerp(0.025f, 0.2f, cycle);
                // Alpha rises to full by 12% of the cycle, then falls linearly to 0 at the end;
                // peaks about 0.3 (0.34 * 0.88).
                float alpha = Mathf.Clamp01(cycle / 0.12f) * (1f - cycle) * 0.34f; // fade in fast, fade out slowly
                Color color = renderers[i].sharedMaterial.color;
                color.a = alpha;
                renderers[i].sharedMaterial.color = color;
            }
        }
    }
}
