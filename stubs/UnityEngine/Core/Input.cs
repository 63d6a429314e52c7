// Stand-in for Unity's Input, written for this project: no device is read; a test or robot sets
// the keys, mouse buttons, axes and typed text through the public setters below, and the
// "down"/"up" states last for the next frame that EngineLoop runs.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Key codes (Unity's numbering) of the keys the game reads.</summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand,
        Mouse0 = 323, Mouse1, Mouse2
    }

    /// <summary>
    /// Keyboard, mouse and axis state. Held keys stay held until released; the down/up events
    /// and the typed text set between frames are seen during the next frame only.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_NextDown = new HashSet<KeyCode>(), s_NextUp = new HashSet<KeyCode>();
        static HashSet<string> s_Buttons = new HashSet<string>(), s_NextButtons = new HashSet<string>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static string s_InputString = "", s_NextInputString = "";

        /// <summary>The pointer position in pixels (no pointer moves here: the origin).</summary>
        public static Vector3 mousePosition { get; }

        public static bool mousePresent { get; set; } = true;
        public static bool multiTouchEnabled { get; set; } = true;

        /// <summary>Text typed during this frame (set with <see cref="TypeText"/>).</summary>
        public static string inputString { get { return s_InputString; } }

        public static bool anyKey { get { return s_Held.Count > 0; } }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        /// <summary>True during the frame after <see cref="SetButtonDown"/> named the button.</summary>
        public static bool GetButtonDown(string buttonName) { return s_Buttons.Contains(buttonName); }

        public static float GetAxis(string axisName) { return s_Axes.TryGetValue(axisName, out float v) ? v : 0f; }

        /// <summary>The text after this frame's typing: backspace removes the last character, line ends are left out.</summary>
        internal static string Typed(string text)
        {
            foreach (char c in s_InputString)
            {
                if (c == '\b') text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
                else if (c != '\n' && c != '\r') text += c;
            }
            return text;
        }

        /// <summary>Enter (the Return key or the Submit button) pressed in this frame: a focused text field ends its edit.</summary>
        internal static bool EnterPressed { get { return GetKeyDown(KeyCode.Return) || GetButtonDown("Submit"); } }

        /// <summary>Releases every key and button and zeroes the axes.</summary>
        public static void ResetInputAxes()
        {
            s_Held.Clear();
            s_Down.Clear(); s_Up.Clear(); s_NextDown.Clear(); s_NextUp.Clear();
            s_Buttons.Clear(); s_NextButtons.Clear();
            s_Axes.Clear();
            s_InputString = s_NextInputString = "";
        }

        // ---- Setters for tests and robots ----

        /// <summary>Presses the key: held from now, GetKeyDown true during the next frame.</summary>
        public static void SetKeyDown(KeyCode key)
        {
            if (s_Held.Add(key)) s_NextDown.Add(key);
        }

        /// <summary>Releases the key: GetKeyUp true during the next frame.</summary>
        public static void SetKeyUp(KeyCode key)
        {
            if (s_Held.Remove(key)) s_NextUp.Add(key);
        }

        /// <summary>GetButtonDown(name) is true during the next frame.</summary>
        public static void SetButtonDown(string buttonName) { s_NextButtons.Add(buttonName); }

        /// <summary>Text that <see cref="inputString"/> gives during the next frame.</summary>
        public static void TypeText(string text) { s_NextInputString += text; }

        /// <summary>Moves the pending down/up events into the frame that starts.</summary>
        internal static void BeginFrame()
        {
            s_Down = s_NextDown; s_NextDown = new HashSet<KeyCode>();
            s_Up = s_NextUp; s_NextUp = new HashSet<KeyCode>();
            s_Buttons = s_NextButtons; s_NextButtons = new HashSet<string>();
            s_InputString = s_NextInputString; s_NextInputString = "";
        }
    }
}
