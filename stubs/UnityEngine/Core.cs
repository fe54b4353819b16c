// Stand-in for the Unity engine: objects, components, the camera and the
// application-level statics (Application, Screen, Time, SystemInfo, Debug).
// Only the members the game calls, written from its call sites; the values
// come from EngineLoop, which the Player and the tests drive.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        WindowsEditor,
        IPhonePlayer,
        Android,
        LinuxPlayer,
        LinuxEditor,
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop,
    }

    /// <summary>Base of every engine object; carries a name.</summary>
    public class Object
    {
        public string name { get; set; }
    }

    /// <summary>A part attached to a GameObject.</summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get; internal set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>
    /// A script component. The loop sends it Start once, then Update and OnPostRender
    /// every frame, calling those methods by name (they may be private).
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();

        public Transform transform { get; }

        public GameObject()
        {
            name = "GameObject";
            transform = new Transform { name = name };
            transform.gameObject = this;
            transform.transform = transform;
            components.Add(transform);
        }

        /// <summary>
        /// Creates the component on this object. MonoBehaviours join the loop (Start on
        /// the next frame); a Camera becomes Camera.current.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.name = name;
            component.gameObject = this;
            component.transform = transform;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                EngineLoop.Register(behaviour);
            }
            if (component is Camera camera)
            {
                Camera.current = camera;
            }
            return component;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>The camera that renders; the last Camera component added.</summary>
        public static Camera current { get; internal set; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
        public static float dpi { get; internal set; } = 96f;

        internal static bool hasPending;
        internal static int pendingWidth;
        internal static int pendingHeight;

        /// <summary>Takes effect at the start of the next frame.</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            hasPending = true;
            pendingWidth = width;
            pendingHeight = height;
        }
    }

    public static class SystemInfo
    {
        public static DeviceType deviceType => EngineLoop.Device;
        public static int graphicsMemorySize => EngineLoop.GraphicsMemorySize;
    }

    public static class Application
    {
        public static RuntimePlatform platform => EngineLoop.Platform;

        /// <summary>The save folder (EngineLoop.PersistentDataPath); created if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(EngineLoop.PersistentDataPath);
                return EngineLoop.PersistentDataPath;
            }
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("[url] " + url);
        }

        /// <summary>Ends the run: the loop reports EngineLoop.QuitRequested.</summary>
        public static void Quit()
        {
            Console.WriteLine("[quit]");
            EngineLoop.QuitRequested = true;
        }

        /// <summary>Writes a blank PNG of the screen size at that path.</summary>
        public static void CaptureScreenshot(string filename)
        {
            int w = Math.Max(1, Screen.width);
            int h = Math.Max(1, Screen.height);
            var directory = Path.GetDirectoryName(Path.GetFullPath(filename));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            var pixels = new byte[w * h * 4];
            for (int i = 3; i < pixels.Length; i += 4)
            {
                pixels[i] = 255;
            }
            using (var stream = File.Create(filename))
            {
                new StbImageWriteSharp.ImageWriter().WritePng(pixels, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            }
            Console.WriteLine("[screenshot] " + filename);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine("[log] " + message);
        }
    }
}
