// Stand-in for Unity's UI and text components (UnityEngine.UI, UnityEngine.EventSystems,
// TMPro): buttons hold their listeners, texts hold their strings. StandIn.Ui lets the example
// host press a visible button by its label, as a click would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public class Font : Object { }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action a) => listeners.Add(a);
        public void RemoveListener(Action a) => listeners.Remove(a);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var a in listeners.ToList()) a(); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button { get; set; }
    }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public Material material { get; set; }
    }
    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
    }
    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public Font font { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; }
        public int resizeTextMaxSize { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }
    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
    }
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
    public class Outline : Behaviour { public Color effectColor { get; set; } public Vector2 effectDistance { get; set; } }
}

namespace TMPro
{
    using UnityEngine;
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
        public bool richText { get; set; } = true;
        public float fontSize { get; set; } = 14;
    }
    public class TextMeshProUGUI : TMP_Text { }
}

namespace StandIn
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>What a person sees and clicks on screen.</summary>
    public static class Ui
    {
        public static string LabelOf(Button b)
        {
            var t = b.GetComponentInChildren<Text>(true);
            if (t != null) return t.text;
            return b.GetComponentInChildren<TMPro.TMP_Text>(true)?.text ?? b.gameObject.name;
        }

        public static IEnumerable<Button> Buttons() => Object.FindObjectsOfType<Button>().Where(b => b.isActiveAndEnabled);

        /// <summary>Presses the visible, interactable button whose label is text (case and
        /// rich-text tags ignored; a unique prefix will do), or the one numbered #N in Buttons();
        /// a right click goes to the button's pointer-click handlers, as the event system sends it.</summary>
        public static string Click(string text, bool right = false)
        {
            string Plain(string s) => System.Text.RegularExpressions.Regex.Replace(s ?? "", "<[^>]*>", "").Trim();
            var all = Buttons().ToList();
            var hit = text.StartsWith("#") && int.TryParse(text.Substring(1), out int n) ? all.ElementAtOrDefault(n)
                : all.FirstOrDefault(b => string.Equals(Plain(LabelOf(b)), text, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(b => Plain(LabelOf(b)).StartsWith(text, StringComparison.OrdinalIgnoreCase));
            if (hit == null) return "No button labelled '" + text + "'. On screen: " + string.Join(" | ", all.Select(b => Plain(LabelOf(b))));
            if (right)
            {
                var click = new UnityEngine.EventSystems.PointerEventData { button = UnityEngine.EventSystems.PointerEventData.InputButton.Right };
                foreach (var handler in hit.GetComponents<UnityEngine.EventSystems.IPointerClickHandler>()) handler.OnPointerClick(click);
                return null;
            }
            if (!hit.interactable) return "The button '" + Plain(LabelOf(hit)) + "' can't be pressed now.";
            hit.onClick.Invoke();
            return null;
        }
    }
}
