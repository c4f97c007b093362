using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Decodes the slot machine artwork once and shares the sprites between all machines.
    /// Every sheet is filtered trilinearly and carries mipmaps.
    /// </summary>
    public sealed class SlotSprites
    {
        private static SlotSprites instance;

        public readonly Sprite Front;
        public readonly Sprite Gable;
        public readonly Sprite ReelBack;
        public readonly Sprite Glow;

        /// <summary>
        /// The five reel symbols; index 4 is also shown on the jackpot sign.
        /// </summary>
        public readonly Sprite[] Symbols;

        public static SlotSprites Instance
        {
            // Built on first use and kept for the life of the process; not guarded for access from
            // several threads.
            get { return instance ?? (instance = new SlotSprites()); }
        }

        private SlotSprites()
        {
            Front    = FromPng(SlotArt.Front(), 400f);
            Gable    = FromPng(SlotArt.Gable(), 400f);
            ReelBack = FromPng(SlotArt.ReelBack(), 400f);

            // Reel symbols use a higher density than the 400 of the large sheets, so a tile comes
            // out smaller in metres than a sheet of the same pixel size.
            float tilePixelsPerUnit = 556.5217f;
            Symbols = new[] { FromPng(SlotArt.Symbol_stag(), tilePixelsPerUnit), FromPng(SlotArt.Symbol_raven(), tilePixelsPerUnit),
                              FromPng(SlotArt.Symbol_axe(), tilePixelsPerUnit), FromPng(SlotArt.Symbol_rune(), tilePixelsPerUnit),
                              FromPng(SlotArt.Symbol_odin(), tilePixelsPerUnit) };

            Glow = MakeGlow(64, 0.07f);
        }

        private static Sprite FromPng(byte[] png, float pixelsPerUnit)
        {
            // The 2x2 size is a placeholder; LoadImage resizes the texture to the PNG. If no
            // decoder is found it stays 2x2 and blank.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            PngLoader.Load(tex, png);
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 4;
            // Clamp, not repeat: the transparent borders come from the art itself.
            tex.wrapMode = TextureWrapMode.Clamp;
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f), pixelsPerUnit);
        }

        /// <summary>
        /// Round white glow whose alpha falls off with a smoothstep to zero at the edge,
        /// sized so the sprite is the given diameter in metres.
        /// </summary>
        private static Sprite MakeGlow(int size, float diameterMetres)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            // Measuring from (size - 1) / 2 centres the falloff between pixels, so d reaches 1 at
            // the middle of each edge and corners stay fully transparent.
            float half = (size - 1) / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float d = Mathf.Sqrt((x - half) * (x - half) + (y - half) * (y - half)) / half;
                    float t = Mathf.Clamp01(1f - d);
                    t = t * t * (3f - 2f * t);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, t));
                }
            }
            tex.Apply();
            tex.wrapMode = TextureWrapMode.Clamp;
            return Sprite.Create(tex, new Rect(0, 0, size, size),
                new Vector2(0.5f, 0.5f), size / diameterMetres);
        }
    }
}
