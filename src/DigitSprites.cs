/*
 * Lazily builds one shared set of digit sprites: the painter's raw RGBA bytes are copied into a
 * Unity texture, the sheet is sliced into equal cells, and For maps a read-out character to its
 * cell.
 */
using System.IO;
using BepInEx;
using UnityEngine;

namespace NorvaDor
{
  /// <summary>
  /// The seven-segment digit sprites the cabinets' jackpot read-out uses: one
  /// 576x72 sheet painted by DigitPainter, cut into twelve 48x72 cells (0-9,
  /// comma at 10, dot at 11), each sprite DigitHeight tall.
  /// </summary>
  public sealed class DigitSprites
  {
    public const float DigitHeight = 0.17f;
    static DigitSprites instance;
    public static DigitSprites Instance
    {
      get { return instance ?? (instance = new DigitSprites()); }
    }

    public readonly Sprite[] Cells = new Sprite[12];

    DigitSprites()
    {
      byte[] raw = DigitPainter.Paint();
      const int width = 48 * 12, height = 72;
      Color32[] pixels = new Color32[width * height];
      for (int row = 0; row < height; row++)
      {
        // The raw bytes run top row first, four per pixel, but Unity fills a texture from the
        // bottom row up, so output row 0 reads source row 71.
        int png = (height - 1 - row) * width * 4;
        for (int x = 0; x < width; x++, png += 4)
          pixels[row * width + x] = new Color32(raw[png], raw[png + 1], raw[png + 2], raw[png + 3]);
      }
      Texture2D sheet = new Texture2D(width, height, TextureFormat.RGBA32, true);
      sheet.SetPixels32(pixels);
      sheet.wrapMode = TextureWrapMode.Clamp;
      sheet.filterMode = FilterMode.Trilinear;
      sheet.Apply(true);
      // About 423.5 pixels per unit, so each 72-pixel cell is DigitHeight world units tall.
      const float ppu = height / DigitHeight;
      for (int i = 0; i < Cells.Length; i++)
        Cells[i] = Sprite.Create(sheet, new Rect(48 * i, 0, 48, height),
          new Vector2(0.5f, 0.5f), ppu);
    }

    public Sprite For(char cell)
    {
      if (cell == '.') return Cells[11];
      if (cell == ',') return Cells[10];
      // Any other character is clamped into 0 to 9: a space (32 - 48 = -16) shows 0, and 'A' (65 -
      // 48 = 17) shows 9.
      return Cells[Mathf.Clamp(cell - '0', 0, 9)];
    }
  }
}
