// Stand-in for UnityEngine.Input (Unity engine): a player with no keyboard, mouse or touch: nothing is ever pressed, no axis moves, the pointer rests at (0, 0).
namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27, Space = 32, C = 99 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get { return Vector3.zero; } }

        public static int touchCount { get { return 0; } }

        public static Touch[] touches { get { return new Touch[0]; } }

        public static float GetAxis(string axisName) { return 0f; }

        public static bool GetMouseButton(int button) { return false; }

        public static bool GetMouseButtonDown(int button) { return false; }

        public static bool GetKey(KeyCode key) { return false; }

        public static bool GetKeyDown(KeyCode key) { return false; }
    }
}
