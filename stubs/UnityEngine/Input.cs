// Unity engine stand-in: Input. The host sets the mouse, buttons, keys and wheel; Down/Up flags last one frame,
// and the mouse axes come from the mouse motion of the frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static Vector3 s_LastMouse;
        private static Vector3 s_MouseDelta;
        private static float s_Scroll;

        public static Vector3 mousePosition { get; private set; }

        public static Vector2 mouseScrollDelta => new Vector2(0, s_Scroll);

        public static bool anyKey => s_Held.Count > 0;

        public static bool anyKeyDown => s_Down.Count > 0;

        public static string inputString { get; private set; } = "";

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return s_MouseDelta.x * 0.1f;
                case "Mouse Y": return s_MouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return s_Scroll * 0.1f;
                case "Horizontal": return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
                default: return 0f;
            }
        }

        private static float Pair(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;

        /// <summary>Host: moves the mouse to a screen position (pixels, origin bottom left).</summary>
        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        /// <summary>Host: presses or releases a key or mouse button (KeyCode.Mouse0 + n).</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && s_Held.Add(key)) s_Down.Add(key);
            if (!pressed && s_Held.Remove(key)) s_Up.Add(key);
        }

        /// <summary>Host: turns the wheel by a number of notches (positive away from the user).</summary>
        public static void Scroll(float notches) => s_Scroll += notches;

        /// <summary>Host: text typed this frame.</summary>
        public static void Type(string text) => inputString += text;

        internal static void BeginFrame()
        {
            s_MouseDelta = mousePosition - s_LastMouse;
            s_LastMouse = mousePosition;
        }

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            s_Scroll = 0f;
            inputString = "";
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }
}
