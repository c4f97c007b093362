// Stand-in for the rest of the Unity engine that the mod calls (UnityEngine): logging, input
// keys, cameras, the cursor and the screen. Debug writes to the console; keys pressed are the ones
// the example host presses for one frame through StandIn.Keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object m) => StandIn.Screen.Show("[Unity] " + m);
        public static void LogWarning(object m) => StandIn.Screen.Show("[Unity warning] " + m);
        public static void LogError(object m) => StandIn.Screen.Show("[Unity error] " + m);
        public static void LogException(Exception e) => StandIn.Screen.Show("[Unity exception] " + e);
    }

    public class UnityException : Exception { public UnityException(string message) : base(message) { } }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isBatchMode => false;
        public static string persistentDataPath => System.IO.Path.GetTempPath();
        public static string version => "stand-in";
    }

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
        public static bool GetKeyUp(KeyCode k) => false;
        public static bool GetMouseButtonDown(int b) => false;
        public static Vector3 mousePosition => Vector3.zero;
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible { get; set; }
        public static CursorLockMode lockState { get; set; }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Camera : Behaviour
    {
        public static Camera main { get; set; }
        public float fieldOfView { get; set; } = 65f;
        public float nearClipPlane { get; set; } = 0.1f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var local = transform.InverseTransformPoint(p);
            float f = Screen.height / 2f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            return local.z <= 0 ? new Vector3(-1, -1, local.z) : new Vector3(Screen.width / 2f + local.x / local.z * f, Screen.height / 2f + local.y / local.z * f, local.z);
        }
    }
}

namespace StandIn
{
    using UnityEngine;

    /// <summary>The keys the example host presses: each is down for the frame after it is pressed.</summary>
    public static class Keys
    {
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static int frame = -1;
        public static void Press(KeyCode k) { down.Add(k); frame = Time.frameCount + 1; }
        public static void Hold(KeyCode k, bool on) { if (on) held.Add(k); else held.Remove(k); }
        internal static bool Down(KeyCode k) { if (Time.frameCount > frame) down.Clear(); return down.Contains(k); }
        internal static bool Held(KeyCode k) => held.Contains(k) || Down(k);
    }
}
