/*
 * Stands in for Unity's input (UnityEngine.Input, KeyCode), not Unity's code. There is no device
 * here: the host presses a key for one frame or holds the mouse button at a screen point.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        P = 112,
        S = 115
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_pressed = new();
        private static readonly HashSet<KeyCode> s_down = new();
        private static bool s_mouseHeld;

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>True during the one frame after the host pressed the key.</summary>
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);

        public static bool GetMouseButton(int button) => button == 0 && s_mouseHeld;

        internal static void Press(KeyCode key) => s_pressed.Add(key);

        internal static void SetMouse(Vector3 position, bool held)
        {
            mousePosition = position;
            s_mouseHeld = held;
        }

        internal static void BeginFrame()
        {
            s_down.Clear();
            s_down.UnionWith(s_pressed);
            s_pressed.Clear();
        }

        internal static void EndFrame() => s_down.Clear();

        internal static void Reset()
        {
            s_pressed.Clear();
            s_down.Clear();
            SetMouse(Vector3.zero, false);
        }
    }
}
