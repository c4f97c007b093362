using BepInEx;
using UnityEngine;

namespace NorvaDor
{
  /// <summary>
  /// The shared pot on a cabinet's sign, beside the jackpot icon, on the front
  /// and mirrored on the back: whole coins at full size, the hundredths smaller.
  /// </summary>
  public class JackpotDisplay : MonoBehaviour
  {
    public const int MaxWhole = 7;
    public const int MaxChars = 10;
    public const float SignY = 3.2f;
    public const float SignZ = 0.47f;
    public const float SpriteGap = 0.095f;

    const float BigScale = 0.9f, SmallScale = 0.56f;
    const float DigitStep = 0.098f, CommaStep = 0.046f;
    const float DotStep = 0.03f, SmallStep = 0.061f;
    const float IconSize = 0.19f, IconGap = 0.035f;
    const float ActiveRange = 40f;

    static float Step(string text, int i, bool small)
    {
      if (small) return text[i] == '.' ? DotStep : SmallStep;
      return text[i] == ',' ? CommaStep : DigitStep;
    }

    SlotMachine machine;
    ZNetView nview;
    readonly SpriteRenderer[] front = new SpriteRenderer[MaxChars];
    readonly SpriteRenderer[] back = new SpriteRenderer[MaxChars];
    Transform iconFront, iconBack;
    long shown = -1L;
    float nextCheck;

    void Awake()
    {
      machine = GetComponentInParent<SlotMachine>();
      nview = GetComponentInParent<ZNetView>();
      for (int i = 0; i < MaxChars; i++)
      {
        Transform f = transform.Find("JackpotFront" + i);
        Transform b = transform.Find("JackpotBack" + i);
        if (f != null) front[i] = f.GetComponent<SpriteRenderer>();
        if (b != null) back[i] = b.GetComponent<SpriteRenderer>();
      }
      iconFront = transform.Find("JackpotIconFront");
      iconBack = transform.Find("JackpotIconBack");
      Show(0L);
    }

    void Update()
    {
      if (machine == null || nview == null || !nview.IsValid()) return;
      if (Time.time < nextCheck) return;
      nextCheck = Time.time + 0.5f;
      // Only cabinets near the local player refresh their read-out.
      Player near = Player.m_localPlayer;
      if (near != null && (near.transform.position - transform.position).sqrMagnitude > ActiveRange * ActiveRange)
        return;
      long fee = machine.JackpotOnSign;
      if (fee != shown) Show(fee);
    }

    /// <summary>Lays the pot out across the sign, centred: the icon first, then
    /// the whole coins, then the smaller hundredths.</summary>
    void Show(long pot)
    {
      shown = pot;
      string shownText = DigitPainter.Format(pot, MaxWhole);
      int dot = shownText.IndexOf('.');
      if (dot < 0) dot = shownText.Length;
      float width = IconSize + IconGap;
      for (int i = 0; i < shownText.Length; i++) width += Step(shownText, i, i >= dot);
      float left = -width / 2f;
      Place(iconFront, iconBack, left + SpriteGap, 0f, 0f);
      left += IconSize + IconGap;
      for (int i = 0; i < MaxChars; i++)
      {
        bool lit = i < shownText.Length;
        if (front[i] != null) front[i].enabled = lit;
        if (back[i] != null) back[i].enabled = lit;
        if (!lit) continue;
        bool small = i >= dot;
        float step = Step(shownText, i, small);
        float scale = small ? SmallScale : BigScale;
        float drop = small ? -0.020808f : 0f;
        Sprite sprite = DigitSprites.Instance.For(shownText[i]);
        if (front[i] != null) front[i].sprite = sprite;
        if (back[i] != null) back[i].sprite = sprite;
        Place(front[i] != null ? front[i].transform : null,
              back[i] != null ? back[i].transform : null, left + step / 2f, drop, scale);
        left += step;
      }
    }

    /// <summary>Both faces at a reader's x, the far side reflected; a scale of
    /// zero or less leaves their size alone.</summary>
    static void Place(Transform frontSide, Transform backSide, float readerX, float drop, float scale)
    {
      if (frontSide != null) frontSide.localPosition = new Vector3(-readerX, SignY + drop, 0.565f);
      if (backSide != null) backSide.localPosition = new Vector3(readerX, SignY + drop, 0.375f);
      if (scale <= 0f) return;
      if (frontSide != null) frontSide.localScale = Vector3.one * scale;
      if (backSide != null) backSide.localScale = Vector3.one * scale;
    }
  }
}
