// Stand-in for the engine's legacy input (UnityEngine): axes, buttons and keys read state that the host sets
// between frames; Down/Up hold only in the frame after the change (the next frame to run).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { UpArrow = 273, DownArrow = 274 }

    public static class Input
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly Dictionary<object, (bool down, int frame)> buttons = new Dictionary<object, (bool, int)>();

        // Host-facing setters.
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void SetButton(string buttonName, bool down) { Set(buttonName, down); }
        public static void SetKey(KeyCode key, bool down) { Set(key, down); }

        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
        public static bool GetButtonDown(string buttonName) { return Changed(buttonName, true); }
        public static bool GetButtonUp(string buttonName) { return Changed(buttonName, false); }
        public static bool GetKey(KeyCode key) { return State(key).down; }

        private static void Set(object id, bool down)
        {
            if (State(id).down != down)
                buttons[id] = (down, Time.frameCount + 1);
        }

        private static (bool down, int frame) State(object id) { return buttons.TryGetValue(id, out var s) ? s : (false, -1); }

        private static bool Changed(object id, bool down)
        {
            var s = State(id);
            return s.down == down && s.frame == Time.frameCount;
        }

        internal static void ResetState()
        {
            axes.Clear();
            buttons.Clear();
        }
    }
}
