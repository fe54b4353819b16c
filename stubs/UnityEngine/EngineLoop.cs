// Stand-in for the Unity engine: the player loop. Not an engine API; it is the
// handle the Player and the tests use to set up the device (screen, platform,
// device type, save folder), feed input for the next frame, run frames, and read
// back what was drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>One textured quad drawn through GL: top-left origin, pixels.</summary>
        public sealed class Quad
        {
            public readonly string Texture;
            public readonly float X;
            public readonly float Y;
            public readonly float Width;
            public readonly float Height;
            public readonly float Alpha;

            public Quad(string texture, float x, float y, float width, float height, float alpha)
            {
                Texture = texture;
                X = x;
                Y = y;
                Width = width;
                Height = height;
                Alpha = alpha;
            }
        }

        /// <summary>Seconds per frame (Time.deltaTime).</summary>
        public const float FrameTime = 1f / 30f;

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static List<Quad> lastFrameQuads = new List<Quad>();

        /// <summary>Frames run so far.</summary>
        public static int FrameCount { get; private set; }

        /// <summary>Set by Application.Quit; the run should end.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Application.platform (default WindowsPlayer).</summary>
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.WindowsPlayer;

        /// <summary>SystemInfo.deviceType (default Desktop).</summary>
        public static DeviceType Device { get; set; } = DeviceType.Desktop;

        /// <summary>SystemInfo.graphicsMemorySize in MB (default 1024).</summary>
        public static int GraphicsMemorySize { get; set; } = 1024;

        /// <summary>Application.persistentDataPath (default "./save", created when read).</summary>
        public static string PersistentDataPath { get; set; } = "./save";

        /// <summary>Where Resources.Load looks: &lt;program folder&gt;/Resources.</summary>
        public static string ResourcesRoot { get; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The quads drawn in the last completed frame, in drawing order.</summary>
        public static IReadOnlyList<Quad> LastFrameQuads => lastFrameQuads;

        /// <summary>Sets Screen.width/height/dpi now.</summary>
        public static void SetScreen(int width, int height, float dpi = 96f)
        {
            Screen.width = width;
            Screen.height = height;
            Screen.dpi = dpi;
            Screen.hasPending = false;
        }

        /// <summary>Input.mousePosition in engine coordinates (origin bottom-left).</summary>
        public static void SetMousePosition(float x, float y)
        {
            Input.mouse = new Vector3(x, y, 0f);
        }

        /// <summary>The button ("Fire1", "Fire2") goes down in the next frame.</summary>
        public static void PressButton(string buttonName)
        {
            Input.buttonsDown.Add(buttonName);
        }

        /// <summary>The button goes up in the next frame.</summary>
        public static void ReleaseButton(string buttonName)
        {
            Input.buttonsUp.Add(buttonName);
        }

        /// <summary>The key goes down in the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.keysDown.Add(key);
        }

        /// <summary>The key goes up in the next frame.</summary>
        public static void ReleaseKey(KeyCode key)
        {
            Input.keysUp.Add(key);
        }

        /// <summary>
        /// One frame: sets Time, applies a pending Screen.SetResolution, clears the draw
        /// record, sends Start (first frame only), Update and OnPostRender to every enabled
        /// MonoBehaviour, keeps the quads drawn as LastFrameQuads, clears the one-frame input.
        /// An exception thrown by a message is passed on unchanged.
        /// </summary>
        public static void RunFrame()
        {
            FrameCount++;
            Time.deltaTime = FrameTime;
            Time.time = FrameCount * FrameTime;

            if (Screen.hasPending)
            {
                Screen.hasPending = false;
                // A window cannot be 0x0: a size that is not positive is ignored.
                if (Screen.pendingWidth > 0 && Screen.pendingHeight > 0)
                {
                    Screen.width = Screen.pendingWidth;
                    Screen.height = Screen.pendingHeight;
                }
            }

            GL.ResetState();
            GL.frameQuads = new List<Quad>();

            try
            {
                var current = behaviours.ToArray();
                foreach (var behaviour in current)
                {
                    if (behaviour.enabled && !behaviour.started)
                    {
                        behaviour.started = true;
                        Send(behaviour, "Start");
                    }
                }
                foreach (var behaviour in current)
                {
                    if (behaviour.enabled && behaviour.started)
                    {
                        Send(behaviour, "Update");
                    }
                }
                foreach (var behaviour in current)
                {
                    if (behaviour.enabled && behaviour.started)
                    {
                        Send(behaviour, "OnPostRender");
                    }
                }
            }
            finally
            {
                lastFrameQuads = GL.frameQuads;
                Input.ClearFrameFlags();
            }
        }

        internal static void Register(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
        }

        /// <summary>Calls the parameterless method of that name, public or not, if there is one.</summary>
        static void Send(MonoBehaviour behaviour, string message)
        {
            var type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
