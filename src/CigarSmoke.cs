using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Thin smoke drifting up off a lit cigar - a few soft, camera-facing puffs, each
    /// spreading and fading as it climbs. The sprite is drawn once at build into a white
    /// radial blob, so every puff is the same texture and only their colour/scale move.
    /// </summary>
    public partial class CigarSmoke : MonoBehaviour
    {
        const int Puffs = 6;
        const float Life = 4.2f;        // seconds from newborn to gone
        const float Rise = 0.62f;       // metres climbed over a puff's life
        const float ActiveRange = 25f;

        readonly Transform[] puffs = new Transform[Puffs];
        readonly Renderer[] renderers = new Renderer[Puffs];
        readonly Material[] copies = new Material[Puffs];
        float phase;

        /// <summary>Adds puffs under a new "CigarSmoke" child of the root at the given local position.</summary>
        public static void Build(Transform root, Vector3 at)
        {
            var go = new GameObject("CigarSmoke");
            go.layer = TableModelKit.PieceLayer;
            go.transform.SetParent(root, false);
            go.transform.localPosition = at;

            // Without the shader the child stays empty and gets no CigarSmoke component.
            var shader = Shader.Find("Sprites/Default");
            if (shader == null) return;
            var texture = PuffTexture();
            for (int i = 0; i < Puffs; i++)
            {
                var puff = GameObject.CreatePrimitive(PrimitiveType.Quad);
                puff.name = "Puff" + i;
                puff.layer = TableModelKit.PieceLayer;
                var col = puff.GetComponent<Collider>();
                // Immediate removal, since Destroy would leave the collider in place until frame
                // end.
                if (col != null) Object.DestroyImmediate(col);
                puff.transform.SetParent(go.transform, false);
                puff.transform.localScale = Vector3.one * 0.03f;
                var m = new Material(shader);
                m.mainTexture = texture;
                // Alpha 0 keeps each puff invisible until Update first runs.
                m.color = new Color(0.82f, 0.82f, 0.84f, 0f);
                var r = puff.GetComponent<Renderer>();
                r.sharedMaterial = m;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
            go.AddComponent<CigarSmoke>();
        }

        /// <summary>32x32 white blob - bright towards the centre, gone by the rim.</summary>
        static Texture2D PuffTexture()
        {
            const int S = 32;
            var texture = new Texture2D(S, S, TextureFormat.RGBA32, false);
            var pixels = new Color32[S * S];
            for (int y = 0; y < S; y++)
                for (int x = 0; x < S; x++)
                {
                    // Pixel centres mapped to -1..1; squaring 1 - distance softens the rim, e.g.
                    // the centre pixel gets alpha 232 and corners 0.
                    float dx = (x + 0.5f) / S * 2f - 1f, dy = (y + 0.5f) / S * 2f - 1f;
                    float a = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                    pixels[y * S + x] = new Color32(255, 255, 255, (byte)(a * a * 255f));
                }
            texture.SetPixels32(pixels);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.Apply(false);
            return texture;
        }

        void Awake()
        {
            for (int i = 0; i < Puffs; i++)
            {
                // Finds puffs by the names Build gave them; any missing is skipped every frame.
                var t = transform.Find("Puff" + i);
                if (t == null) continue;
                puffs[i] = t;
                renderers[i] = t.GetComponent<Renderer>();
                // A per-instance copy, so fading one cigar leaves the shared material untouched.
                if (renderers[i] != null) renderers[i].material = copies[i] = new Material(renderers[i].sharedMaterial);
            }
            // A random start keeps separate cigars out of step.
            phase = Random.value * Life;
        }

        void OnDestroy()
        {
            foreach (var copy in copies)
                if (copy != null) Destroy(copy);
        }

        void Update()
        {
            var cam = Utils.GetMainCamera();
            if (cam == null) return;
            // Beyond 25 m puffs freeze in their last pose and opacity.
            if ((cam.transform.position - transform.position).sqrMagnitude > ActiveRange * ActiveRange) return;

            for (int i = 0; i < Puffs; i++)
            {
                if (puffs[i] == null || renderers[i] == null) continue;
                // Staggered by index, so the puffs don't all share one age.
                float t = Mathf.Repeat((Time.time + phase) / Life + i / (float)Puffs, 1f);
                // Sideways sway grows with the square of age, up to 0.1 m at the top.
                float spread = t * t * 0.1f;
                // Rocking side to side on the way up, so they don't stack into one column.
                Vector3 drift = new Vector3(Mathf.Sin(Time.time * 0.9f + i * 1.7f) * spread, t * Rise, Mathf.Cos(Time.time * 0.7f + i * 2.3f) * spread);
                puffs[i].position = transform.position + drift;
                // Copying the camera's rotation keeps each quad facing it.
                puffs[i].rotation = cam.transform.rotation;
                puffs[i].localScale = Vector3.one * Mathf.Lerp(0.025f, 0.20f, t);

                // In quickly, out slowly, gone by 1.
                float alpha = Mathf.Clamp01(t / 0.12f) * (1f - t) * 0.34f;
                var c = renderers[i].sharedMaterial.color;
                c.a = alpha;
                renderers[i].sharedMaterial.color = c;
            }
        }
    }
}
