// Stand-in for the Unity engine's Input: the host sets the mouse, touches, keys and axes; the
// "Down"/"Up" states last for the frame in which they changed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
        public int tapCount;
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, KeypadEnter, LeftShift, RightShift, LeftControl, RightControl,
        LeftAlt, RightAlt, UpArrow, DownArrow, LeftArrow, RightArrow, A, D, S, W, Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        private static readonly bool[] buttons = new bool[3];
        private static readonly bool[] buttonsDown = new bool[3];
        private static readonly bool[] buttonsUp = new bool[3];
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly List<Touch> touchList = new List<Touch>();

        public static Vector3 mousePosition { get; private set; }
        public static bool multiTouchEnabled { get; set; }
        public static int touchCount { get { return touchList.Count; } }
        public static Touch[] touches { get { return touchList.ToArray(); } }
        public static Touch GetTouch(int index) { return touchList[index]; }
        /// <summary>
        /// This stub fixes the value at false, whereas Unity reports whether the device supports
        /// touch; touches passed to SetTouches still show in touchCount.
        /// </summary>
        public static bool touchSupported { get { return false; } }

        public static bool GetMouseButton(int button) { return buttons[button]; }
        public static bool GetMouseButtonDown(int button) { return buttonsDown[button]; }
        public static bool GetMouseButtonUp(int button) { return buttonsUp[button]; }
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
        public static bool GetKey(string name) { return GetKey(Parse(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(Parse(name)); }
        /// <summary>
        /// The name is parsed as a KeyCode, whereas Unity looks it up among the Input Manager's
        /// virtual buttons and throws for an unknown one.
        /// </summary>
        public static bool GetButtonDown(string name) { return keysDown.Contains(Parse(name)); }
        /// <summary>
        /// An axis that was never set reads 0 in this stub, whereas Unity throws an
        /// ArgumentException for an axis name not defined in its Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
        public static float GetAxisRaw(string axisName) { return Mathf.Sign(GetAxis(axisName)) * (GetAxis(axisName) == 0f ? 0f : 1f); }
        public static bool anyKey { get { return keys.Count > 0 || buttons[0] || buttons[1] || buttons[2]; } }
        public static bool anyKeyDown { get { return keysDown.Count > 0 || buttonsDown[0] || buttonsDown[1] || buttonsDown[2]; } }

        private static KeyCode Parse(string name)
        {
            return Enum.TryParse(name.Replace(" ", ""), true, out KeyCode key) ? key : KeyCode.None;
        }

        // ---------------------------------------------------------------- set by the host
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }
        public static void SetMouseButton(int button, bool pressed)
        {
            if (buttons[button] == pressed) return;
            buttons[button] = pressed;
            if (pressed) buttonsDown[button] = true; else buttonsUp[button] = true;
        }
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed ? keys.Add(key) : keys.Remove(key)) (pressed ? keysDown : keysUp).Add(key);
        }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void SetTouches(params Touch[] current) { touchList.Clear(); touchList.AddRange(current); }

        internal static void EndFrame()
        {
            Array.Clear(buttonsDown, 0, 3); Array.Clear(buttonsUp, 0, 3);
            keysDown.Clear(); keysUp.Clear();
        }
        internal static void Reset()
        {
            EndFrame(); Array.Clear(buttons, 0, 3); keys.Clear(); axes.Clear(); touchList.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
