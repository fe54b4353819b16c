// Stand-in for the Unity engine: input as the game reads it. The loop fills it
// from what the Player (or a test) feeds EngineLoop before a frame; the down/up
// flags last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape,
        Space,
        C,
        F5, F6, F7, F8,
    }

    public static class Input
    {
        internal static Vector3 mouse;
        internal static readonly HashSet<string> buttonsDown = new HashSet<string>();
        internal static readonly HashSet<string> buttonsUp = new HashSet<string>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

        /// <summary>Pixel position, origin at the bottom-left of the screen.</summary>
        public static Vector3 mousePosition => mouse;

        public static int touchCount => 0;

        /// <summary>True in the frame the button ("Fire1", "Fire2") went down.</summary>
        public static bool GetButtonDown(string buttonName) => buttonsDown.Contains(buttonName);

        public static bool GetButtonUp(string buttonName) => buttonsUp.Contains(buttonName);

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);

        internal static void ClearFrameFlags()
        {
            buttonsDown.Clear();
            buttonsUp.Clear();
            keysDown.Clear();
            keysUp.Clear();
        }
    }
}
