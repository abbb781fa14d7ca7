// Part of the Unity engine stand-in: Input, fed frame by frame from the console (key, drag, pinch); the mouse follows the first touch, as on a phone.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Menu = 319
    }

    public static class Input
    {
        // What the console has queued: one entry per frame.
        internal class Frame
        {
            public KeyCode key;
            public Touch[] touches = new Touch[0];
        }

        internal static readonly Queue<Frame> pending = new Queue<Frame>();
        static Frame current = new Frame();
        static Vector3 mouse;

        internal static void NextFrame()
        {
            current = pending.Count > 0 ? pending.Dequeue() : new Frame();
            if (current.touches.Length > 0) mouse = current.touches[0].position;
        }

        public static Vector3 mousePosition { get { return mouse; } }
        public static int touchCount { get { return current.touches.Length; } }
        public static Touch GetTouch(int index) { return current.touches[index]; }
        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && current.key == key; }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && current.touches.Length > 0 && current.touches[0].phase != TouchPhase.Ended && current.touches[0].phase != TouchPhase.Canceled;
        }

        public static bool GetMouseButtonDown(int button) { return button == 0 && current.touches.Length > 0 && current.touches[0].phase == TouchPhase.Began; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && current.touches.Length > 0 && current.touches[0].phase == TouchPhase.Ended; }

        // A phone has no wheel or joystick: every axis reads 0.
        public static float GetAxis(string axisName) { return 0; }
    }
}
