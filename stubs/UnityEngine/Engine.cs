// Stand-in for the rest of the Unity engine that the mod calls (UnityEngine): logging, input
// keys and the camera. Debug writes to the console; keys pressed are the ones the example host
// presses for one frame through StandIn.Keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogException(Exception e) => StandIn.Screen.Show("[Unity exception] " + e);
    }

    public class UnityException : Exception { }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode k) => StandIn.Keys.Down(k);
        public static bool GetKey(KeyCode k) => StandIn.Keys.Held(k);
    }

    public class Camera : Behaviour
    {
        public static Camera main { get; set; }
    }
}

namespace StandIn
{
    using UnityEngine;

    /// <summary>The keys the example host presses: each is down for the frame after it is pressed.</summary>
    public static class Keys
    {
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static int frame = -1;
        public static void Press(KeyCode k) { down.Add(k); frame = Time.frameCount + 1; }
        internal static bool Down(KeyCode k) { if (Time.frameCount > frame) down.Clear(); return down.Contains(k); }
        internal static bool Held(KeyCode k) => Down(k);
    }
}
