// Stand-in for Unity's UI and text components (UnityEngine.UI, UnityEngine.EventSystems,
// TMPro): buttons hold their listeners, texts hold their strings. StandIn.Ui lets the example
// host press a visible button by its label or number, with a left or right click.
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
    }
    public class Canvas : Behaviour { }
    /// <summary>
    /// Only MiddleCenter is defined here, so its value is 0; in Unity it is the fifth of nine
    /// anchors, value 4.
    /// </summary>
    public enum TextAnchor { MiddleCenter }
    public enum HorizontalWrapMode { Wrap }
    public enum VerticalWrapMode { Truncate }
    public class Font : Object { }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action a) => listeners.Add(a);
        public void Invoke() { foreach (var a in listeners.ToList()) a(); }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unity's PointerEventData is constructed from an EventSystem; this stub's parameterless
    /// constructor lets it be made without one.
    /// </summary>
    public class PointerEventData
    {
        /// <summary>
        /// Only Right exists here, with Unity's value 1; Unity's InputButton also has Left (0) and
        /// Middle (2).
        /// </summary>
        public enum InputButton { Right = 1 }
        public InputButton button { get; set; }
    }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }
    public class Image : Graphic { }
    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public Font font { get; set; }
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
    }
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}

namespace TMPro
{
    using UnityEngine;
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
        public bool richText { get; set; } = true;
    }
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
