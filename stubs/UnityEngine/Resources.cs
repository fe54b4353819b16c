// Stand-in for the Unity engine: loading assets by path from the Resources
// folder beside the program (EngineLoop.ResourcesRoot). Text files give a
// TextAsset, PNG files a Texture2D with real pixels, WAV/OGG files an AudioClip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset(string name, byte[] data)
        {
            this.name = name;
            this.data = data;
        }

        /// <summary>The file's bytes as stored.</summary>
        public byte[] bytes => data;

        public string text => Encoding.UTF8.GetString(data);
    }

    public static class Resources
    {
        static readonly string[] extensions = { ".png", ".xml", ".xaml", ".txt", ".bytes", ".wav", ".ogg" };
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>
        /// The asset at Resources/&lt;path&gt;.&lt;extension&gt; (path without extension,
        /// '/' separated), or null when there is none. The same path gives the same object.
        /// </summary>
        public static Object Load(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            if (loaded.TryGetValue(path, out var cached))
            {
                return cached;
            }
            var file = Find(path);
            if (file == null)
            {
                return null;
            }
            var name = Path.GetFileNameWithoutExtension(file);
            Object asset;
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png":
                    var image = StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(file), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                    asset = new Texture2D(name, image.Width, image.Height, image.Data);
                    break;
                case ".wav":
                case ".ogg":
                    asset = new AudioClip { name = name };
                    break;
                default:
                    asset = new TextAsset(name, File.ReadAllBytes(file));
                    break;
            }
            loaded[path] = asset;
            return asset;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        /// <summary>
        /// The file Resources/&lt;path&gt;.&lt;extension&gt; with one of the known extensions
        /// (the first in the list when several exist), or null.
        /// </summary>
        static string Find(string path)
        {
            var full = Path.Combine(EngineLoop.ResourcesRoot, path.Replace('\\', '/').TrimStart('/'));
            var directory = Path.GetDirectoryName(full);
            var name = Path.GetFileName(full);
            if (string.IsNullOrEmpty(name) || !Directory.Exists(directory))
            {
                return null;
            }
            foreach (var extension in extensions)
            {
                var candidate = Path.Combine(directory, name + extension);
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
            return null;
        }
    }
}
