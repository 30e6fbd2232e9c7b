// Stand-in for UnityEngine.Input and touches: input state fed by the host frame by frame, written for this project's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static Touch[] s_Touches = new Touch[0];
        static Touch[] s_NextTouches;
        static readonly HashSet<KeyCode> s_PressedNext = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();
        static Vector2 s_MousePosition;
        static bool s_MouseDown, s_MouseNext, s_MouseWasDown;

        public static bool multiTouchEnabled { get; set; } = true;

        public static int touchCount => s_Touches.Length;

        public static Touch[] touches => (Touch[])s_Touches.Clone();

        public static Touch GetTouch(int index) => s_Touches[index];

        public static Vector3 mousePosition => new Vector3(s_MousePosition.x, s_MousePosition.y, 0f);

        /// <summary>
        /// True only in the frame after Host.PressKey; no real keyboard is read, unlike Unity.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) => s_Pressed.Contains(key);

        /// <summary>
        /// Only button 0 is tracked, so other buttons always answer false, unlike Unity, which
        /// reports the right and middle buttons too.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && s_MouseDown;

        public static bool GetMouseButtonDown(int button) => button == 0 && s_MouseDown && !s_MouseWasDown;

        public static bool GetMouseButtonUp(int button) => button == 0 && !s_MouseDown && s_MouseWasDown;

        internal static void SetTouches(Touch[] touches) => s_NextTouches = touches ?? new Touch[0];

        internal static void PressKey(KeyCode key) => s_PressedNext.Add(key);

        internal static void SetMouse(Vector2 position, bool down)
        {
            s_MousePosition = position;
            s_MouseNext = down;
        }

        internal static void BeginFrame()
        {
            if (s_NextTouches != null)
            {
                s_Touches = s_NextTouches;
                s_NextTouches = null;
            }
            s_MouseWasDown = s_MouseDown;
            s_MouseDown = s_MouseNext;
            s_Pressed.UnionWith(s_PressedNext);
            s_PressedNext.Clear();
        }

        internal static void EndFrame()
        {
            s_Pressed.Clear();
            if (s_Touches.Length == 0)
            {
                return;
            }
            // A touch that began or moved is stationary next frame unless the host says otherwise; an ended one is gone.
            var next = new List<Touch>();
            foreach (Touch t in s_Touches)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    continue;
                }
                Touch held = t;
                held.phase = TouchPhase.Stationary;
                held.deltaPosition = Vector2.zero;
                next.Add(held);
            }
            s_Touches = next.ToArray();
        }

        internal static void Reset()
        {
            s_Touches = new Touch[0];
            s_NextTouches = null;
            s_Pressed.Clear();
            s_PressedNext.Clear();
            s_MousePosition = Vector2.zero;
            s_MouseDown = s_MouseNext = s_MouseWasDown = false;
            multiTouchEnabled = true;
        }
    }
}
