using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorvaDor.Tests
{
    /// <summary>The plug-in loaded once per run through the example's loader, and the moves a
    /// person makes in the example: build, look, use, sit, press keys, type, wait.</summary>
    public static class Play
    {
        /// <summary>
        /// Static state is shared by every test in the run, which is why the assembly turns off
        /// parallel test execution.
        /// </summary>
        static bool started;
        /// <summary>
        /// Fresh adds 200 on each call and Goto adds it to x, so the first test stands at x=200 and
        /// the second at x=400, away from the first test's pieces.
        /// </summary>
        static float nextX;
        /// <summary>
        /// Holds every screen message and log line since the last Fresh; tests also clear it to
        /// look only at later output.
        /// </summary>
        public static readonly List<string> Shown = new List<string>();
        /// <summary>
        /// Pieces placed through Build, destroyed by the next Fresh.
        /// </summary>
        static readonly List<GameObject> built = new List<GameObject>();

        public static Player Player => Player.m_localPlayer;

        /// <summary>Starts the plug-in once, stands the player up at a fresh spot far from earlier
        /// tests' pieces with this many coins in the pack, and forgets what was shown.</summary>
        public static void Fresh(int coins = 1000)
        {
            if (!started)
            {
                started = true;
                // Subscribing only inside the first call keeps each message from being added twice
                // on later calls.
                StandIn.Screen.Shown += Shown.Add;
                BepInEx.Logging.ManualLogSource.Logged += Shown.Add;
                // A new random folder under the temp path gives each run its own data location.
                NorvaDor.Example.Host.Load(Path.Combine(Path.GetTempPath(), "norvador-tests", Path.GetRandomFileName()));
            }
            // Gets the player out of any seat left from the previous test before moving.
            Player.AttachStop();
            built.ForEach(Object.Destroy);
            built.Clear();
            Player.m_customData.Clear();
            SetCoins(coins);
            nextX += 200f;
            Goto(0f, 0f);
            Shown.Clear();
        }

        public static int Coins => Player.GetInventory().CountItems("$item_coins");

        public static void SetCoins(int coins)
        {
            // Removes the current count first, so the pack ends with exactly the given amount.
            Player.GetInventory().RemoveItem("$item_coins", Coins);
            Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Coins"), coins);
        }

        /// <summary>
        /// x is relative to this test's offset; height is always 0.
        /// </summary>
        public static void Goto(float x, float z) { Player.transform.position = new Vector3(nextX + x, 0f, z); Step(); }

        public static GameObject Build(string name)
        {
            // First throws if nothing matches, and either the prefab name or the piece's display
            // name is accepted, e.g. "Coin Flip Table".
            var piece = PieceManager.Instance.Pieces.First(p => p.PiecePrefab.name == name || p.Piece.m_name == name);
            var go = Player.PlacePiece(piece.PiecePrefab);
            built.Add(go);
            Step();
            return go;
        }

        public static string Look(GameObject go) { Player.SetHoverObject(go); Step(); return StandIn.HoverHud.Text; }
        /// <summary>
        /// Acts on the Interactable on whatever Look last hovered, or on one of its parents; alt
        /// selects the alternate action.
        /// </summary>
        public static void Use(bool alt = false) { Player.GetHoverObject().GetComponentInParent<Interactable>().Interact(Player, false, alt); Step(); }
        public static void Sit() { NorvaDor.Example.Host.SeatNear(Player.GetHoverObject()).Interact(Player, false, false); Step(); }
        public static void Key(KeyCode key) { StandIn.Keys.Press(key); Step(); }
        /// <summary>
        /// Joins labels with " | ", e.g. "Red | Black | Close".
        /// </summary>
        public static string Buttons() => string.Join(" | ", StandIn.Ui.Buttons().Select(StandIn.Ui.LabelOf));
        public static void Type(string text) { TextInput.instance.Answer(text); Step(); }
        public static void Console(string command) { global::Console.instance.TryRunCommand(command); Step(); }
        public static void Wait(float seconds) => StandIn.Frames.Run(seconds);
        public static void Step() => StandIn.Frames.Step(0.02f);
        /// <summary>
        /// Substring match over every captured line.
        /// </summary>
        public static bool Saw(string text) => Shown.Any(s => s.Contains(text));
    }
}
