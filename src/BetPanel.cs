using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace NorvaDor
{
    // The betting box: a Jotunn woodpanel under GUIManager.CustomGUIFront
    // with one button per cell of the board's layout, plus a status line and
    // the footer buttons. Game input is blocked while it is open.
    public class BetPanel : MonoBehaviour
    {
        /// <summary>
        /// Grid units in pixels: a cell is 52 wide and a row 44 tall. A 10-wide, 4-tall grid gives
        /// a panel of 10*52+44 = 564 by 46+30+4*44+56+44 = 352.
        /// </summary>
        private const float Unit = 52f, RowUnit = 44f;
        private const float Margin = 22f, TitleH = 46f, StatusH = 30f, FooterH = 56f;
        /// <summary>
        /// The one panel on screen. Open closes the previous one first, so there is never more than
        /// one.
        /// </summary>
        private static BetPanel open;

        // What the board owns and the panel only asks about: each click goes
        // to the host, and the buttons re-read it on every refresh.
        public interface IHost
        {
            string Title { get; }
            string Status();
            int Chips(int id);
            void Add(int id);
            bool Available(int id);
            bool CanTakeBack { get; }
            void ClearMine();
            bool StillOpen();
        }

        public sealed class Cell
        {
            public int Id;
            public string Label;
            public float X, Y;                 // grid cell
            public float W = 1, H = 1;         // and how many it covers
            public Color Tint = Color.white;
        }

        private readonly List<Cell> cells = new List<Cell>();
        private readonly List<GameObject> buttons = new List<GameObject>();
        private IHost host;
        private Text status;
        private float nextRefresh = 0f;
        private bool closeNextFrame;
        public static bool IsOpen { get { return open != null; } }

        // The board gives the layout: each cell's label, grid position and id.
        // The panel sizes the woodpanel from it and asks the host for
        // everything else.
        public static void Open(IHost host, IList<Cell> layout, float gridW, float gridH)
        {
            // Closes any panel already showing, so its input block is lifted before this one sets
            // its own.
            Close();
            // No GUI to attach to, so no panel opens and input stays unblocked.
            if (GUIManager.Instance == null || GUIManager.CustomGUIFront == null) return;
            float panelW = gridW * Unit + RowUnit;
            float panelH = TitleH + StatusH + gridH * RowUnit + FooterH + RowUnit;

            GameObject go = GUIManager.Instance.CreateWoodpanel(
                GUIManager.CustomGUIFront.transform,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0, -40),
                panelW, panelH, false);
            go.name = "CasinoBetPanel";
            BetPanel panel = go.AddComponent<BetPanel>();
            panel.host = host;
            open = panel;

            panel.Label(host.Title, new Vector2(0, -45), panelW - RowUnit, TitleH, 30, GUIManager.Instance.ValheimOrange);
            panel.status = panel.Label("", new Vector2(0, -83), panelW - RowUnit, StatusH, 18, new Color(0.92f, 0.88f, 0.78f));

            float gridTop = TitleH + StatusH + Margin;
            foreach (Cell cell in layout)
            {
                // Buttons are anchored to the top left, so the position is the cell's centre:
                // Margin plus half its span in x, and downward (negative y) below the title and
                // status in y. A cell at X=2 with W=2 sits at 22+3*52 = 178.
                Vector2 pos = new Vector2(
                    Margin + (cell.X + cell.W / 2f) * Unit,
                    -(gridTop + (cell.Y + cell.H / 2f) * RowUnit));
                // Four pixels less on each side than the span leaves a gap between neighbouring
                // buttons.
                GameObject button = GUIManager.Instance.CreateButton(cell.Label, go.transform,
                    new Vector2(0, 1), new Vector2(0, 1), pos, cell.W * Unit - 4f, cell.H * RowUnit - 4f);
                Image composite = button.GetComponent<Image>();
                if (composite != null) composite.color = cell.Tint;
                // The id is copied to a local so each listener keeps its own cell's id.
                int id = cell.Id;
                button.GetComponent<Button>().onClick.AddListener(() => panel.host.Add(id));
                panel.cells.Add(cell);
                panel.buttons.Add(button);
            }

            // The footer row sits 22+28 pixels above the panel's bottom edge.
            float footerY = -(panelH - Margin - 28);
            if (host.CanTakeBack)
            {
                GameObject back = GUIManager.Instance.CreateButton("Take my bets back", go.transform,
                    new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(-110, footerY), 200f, 40f);
                back.GetComponent<Button>().onClick.AddListener(() => panel.host.ClearMine());
            }
            GameObject close = GUIManager.Instance.CreateButton("Close", go.transform,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(host.CanTakeBack ? 110 : 0, footerY), 200f, 40f);
            close.GetComponent<Button>().onClick.AddListener(Close);

            GUIManager.BlockInput(true);       // no game input behind it
            panel.Refresh();
        }

        private Text Label(string text, Vector2 pos, float width, float height, int size, Color colour)
        {
            Text result = GUIManager.Instance.CreateText(text, transform,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), pos,
                GUIManager.Instance.AveriaSerifBold, size, colour, true, Color.black,
                width, height, false).GetComponent<Text>();
            if (result != null) result.alignment = TextAnchor.MiddleCenter;
            return result;
        }

        public static void Close()
        {
            if (open == null) return;
            // open is cleared before Destroy, so OnDestroy does not unblock input a second time.
            GameObject go = open.gameObject;
            open = null;
            GUIManager.BlockInput(false);
            Destroy(go);
        }

        private void Update()
        {
            // Closes when the host is gone, the table no longer takes bets, or the game menu is
            // open.
            if (host == null || !host.StillOpen() || Menu.IsVisible() || closeNextFrame)
            {
                Close();
                return;
            }
            // Escape, the pad's menu button or B closes it on the next frame.
            if (ZInput.GetKeyDown(KeyCode.Escape, false) || ZInput.GetButtonDown("JoyMenu") || ZInput.GetButtonDown("JoyButtonB"))
            {
                // The close is put off to the next frame instead of happening now.
                closeNextFrame = true;
                return;
            }
            // Refreshes at most every 0.15 s, because each refresh asks the host about every cell.
            if (Time.time < nextRefresh) return;
            nextRefresh = Time.time + 0.15f;
            Refresh();
        }

        private void Refresh()
        {
            if (status != null) status.text = host.Status();
            // cells and buttons are filled together in Open, so index i refers to the same cell in
            // both.
            for (int i = 0; i < cells.Count; i++)
            {
                int chips = host.Chips(cells[i].Id);
                // The chip count is added as rich text in gold. With no chips the button shows the
                // bare label.
                SetText(buttons[i], chips > 0 ? cells[i].Label + "  <color=#FFD54A>x" + chips + "</color>" : cells[i].Label);
                Button b = buttons[i].GetComponent<Button>();
                if (b != null) b.interactable = host.Available(cells[i].Id);
            }
        }

        // The button's label may be TextMeshPro; fall back to UI Text when it
        // is not. Rich text is switched on either way for the chip count.
        private static void SetText(GameObject button, string text)
        {
            TMPro.TMP_Text tmp = button.GetComponentInChildren<TMPro.TMP_Text>(true);
            if (tmp != null)
            {
                tmp.richText = true;
                tmp.text = text;
                return;
            }
            Text plain = button.GetComponentInChildren<Text>(true);
            if (plain != null)
            {
                plain.supportRichText = true;
                plain.text = text;
            }
        }

        private void OnDestroy()
        {
            // Covers a panel destroyed by something other than Close: it clears the static and
            // unblocks input only if this panel is the open one.
            if (open == this)
            {
                open = null;
                GUIManager.BlockInput(false);
            }
        }
    }
}
