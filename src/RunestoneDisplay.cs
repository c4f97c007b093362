/*
 * Shows the world-wide jackpot, divided by 100 and labelled in coins, as a row of sprite digits on
 * a runestone. Update checks once a second, only while the local player is within range or absent,
 * and redraws only when the value has changed. Show formats the number, adds up the character
 * widths to centre the row, and places each digit sprite, hiding the unused slots.
 */
using UnityEngine;

namespace NorvaDor
{
    // What the running jackpot is, on a runestone.
    public class RunestoneDisplay : MonoBehaviour, Hoverable
    {
        readonly SpriteRenderer[] digits = new SpriteRenderer[MaxChars];
        /// <summary>
        /// Update compares against this, so Show runs only on a change; Awake's Show(0) replaces
        /// the -1 at once.
        /// </summary>
        long shown = -1;
        ZNetView nview;
        float nextCheck;

        internal const int MaxChars = 9;
        internal const float Scale = 0.68f;
        // The digit art's advance step on the stone, and the comma's.
        const float DigitStep = 0.07404444f;
        const float CommaStep = 0.034755558f;
        const float ActiveRange = 40f;

        void Awake()
        {
            nview = GetComponent<ZNetView>();
            for (int i = 0; i < MaxChars; i++)
            {
                var tr = transform.Find("RunestoneVisual/Digit" + i);
                if (tr != null) digits[i] = tr.GetComponent<SpriteRenderer>();
            }
            Show(0);
        }

        void Update()
        {
            if (nview == null || !nview.IsValid() || Time.time < nextCheck) return;
            nextCheck = Time.time + 1f;
            var player = Player.m_localPlayer;
            // nextCheck has already moved on, so a distant stone is still checked again after one
            // second.
            if (player != null && (player.transform.position - transform.position).sqrMagnitude > ActiveRange * ActiveRange) return;
            long coins = GlobalJackpot.Value / 100L;
            if (coins != shown) Show(coins);
        }

        void Show(long pot)
        {
            shown = pot;
            var text = DigitPainter.Format(pot, MaxChars);
            // The row's total width getting the digits placed on one midline.
            float width = 0f;
            foreach (var c in text) width += c == ',' ? CommaStep : DigitStep;
            // x walks from the row's left edge. For "1,234", four digits and one comma give a
            // width of about 0.3309, so x starts at about -0.1654.
            float x = -width / 2f;
            for (int i = 0; i < MaxChars; i++)
            {
                if (digits[i] == null) continue;
                bool on = i < text.Length;
                digits[i].enabled = on;
                if (on)
                {
                    float step = text[i] == ',' ? CommaStep : DigitStep;
                    digits[i].sprite = DigitSprites.Instance.For(text[i]);
                    var t = digits[i].transform;
                    var p = t.localPosition;
                    // Each slot's x is set to the negated centre of its character, so the row
                    // advances along the parent's -x direction. The slot's own y and z are kept.
                    t.localPosition = new Vector3(-(x + step / 2f), p.y, p.z);
                    x += step;
                }
            }
        }

        public string GetHoverName() => "Jackpot Runestone";
        public float GetHoverOffset() => 0f;
        public string GetHoverText() =>
            $"Jackpot Runestone\nThe world-wide slot jackpot: {GlobalJackpot.Value / 100L:N0} coins\n" +
            $"<color=#c0c0c0>Three Odins wins it at any slot machine on infinite coins</color>";
    }
}
