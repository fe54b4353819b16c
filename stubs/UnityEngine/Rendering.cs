// Stand-in for the Unity engine: textures, materials, meshes and immediate-mode
// GL. Nothing is drawn; every textured quad sent through GL is recorded for the
// frame (texture name, screen rectangle, alpha) so EngineLoop.LastFrameQuads can
// report what was on screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>
    /// An RGBA image. Pixels are kept as stored in the file (8 bits per channel, not
    /// premultiplied), top row first.
    /// </summary>
    public class Texture2D : Texture
    {
        readonly byte[] rgba;

        /// <summary>A new texture, all pixels opaque white.</summary>
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            rgba = new byte[width * height * 4];
            for (int i = 0; i < rgba.Length; i++)
            {
                rgba[i] = 255;
            }
        }

        /// <summary>A texture over decoded RGBA bytes, top row first.</summary>
        internal Texture2D(string name, int width, int height, byte[] rgba)
        {
            this.name = name;
            this.width = width;
            this.height = height;
            this.rgba = rgba;
        }

        /// <summary>
        /// The block's pixels row by row, x to the right and y upward: row 0 is the
        /// bottom row of the image. Channels are the stored bytes divided by 255.
        /// </summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 ||
                x + blockWidth > width || y + blockHeight > height)
            {
                throw new ArgumentException("GetPixels: block outside the texture");
            }
            var result = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
            {
                int imageRow = height - 1 - (y + row);
                for (int column = 0; column < blockWidth; column++)
                {
                    int i = (imageRow * width + x + column) * 4;
                    result[row * blockWidth + column] = new Color(
                        rgba[i] / 255f, rgba[i + 1] / 255f, rgba[i + 2] / 255f, rgba[i + 3] / 255f);
                }
            }
            return result;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }

        public void SetTexture(string propertyName, Texture texture)
        {
            if (propertyName == "_MainTex")
            {
                mainTexture = texture;
            }
        }

        public void SetColor(string propertyName, Color color)
        {
        }

        /// <summary>Makes this material the one GL draws with (its texture is recorded).</summary>
        public bool SetPass(int pass)
        {
            GL.passTexture = mainTexture == null ? "(none)" : (mainTexture.name ?? "(unnamed)");
            return true;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Vector2[] uv { get; set; }
        public Color[] colors { get; set; }
        int[] triangles;

        public void Clear()
        {
            vertices = null;
            uv = null;
            colors = null;
            triangles = null;
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            this.triangles = triangles;
        }
    }

    public static class Graphics
    {
        /// <summary>Draws nothing and records nothing.</summary>
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation, int materialIndex)
        {
        }
    }

    /// <summary>
    /// Immediate-mode drawing in pixel coordinates (origin bottom-left). Each group of
    /// four Vertex3 calls between Begin and End is recorded as one quad.
    /// </summary>
    public static class GL
    {
        public const int QUADS = 7;

        internal static string passTexture;
        static bool open;
        static Color color = UnityEngine.Color.white;
        static int count;
        static readonly float[] xs = new float[4];
        static readonly float[] ys = new float[4];

        internal static List<EngineLoop.Quad> frameQuads = new List<EngineLoop.Quad>();

        public static void LoadPixelMatrix()
        {
        }

        public static void Begin(int mode)
        {
            open = true;
            count = 0;
        }

        public static void End()
        {
            open = false;
            count = 0;
        }

        public static void Color(Color c)
        {
            color = c;
        }

        public static void TexCoord2(float x, float y)
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
            if (!open)
            {
                return;
            }
            xs[count] = x;
            ys[count] = y;
            count++;
            if (count < 4)
            {
                return;
            }
            count = 0;
            float minX = Math.Min(Math.Min(xs[0], xs[1]), Math.Min(xs[2], xs[3]));
            float maxX = Math.Max(Math.Max(xs[0], xs[1]), Math.Max(xs[2], xs[3]));
            float minY = Math.Min(Math.Min(ys[0], ys[1]), Math.Min(ys[2], ys[3]));
            float maxY = Math.Max(Math.Max(ys[0], ys[1]), Math.Max(ys[2], ys[3]));
            frameQuads.Add(new EngineLoop.Quad(
                passTexture ?? "(none)",
                minX, Screen.height - maxY, maxX - minX, maxY - minY,
                color.a));
        }

        /// <summary>Forgets the open batch, colour and pass (start of a frame).</summary>
        internal static void ResetState()
        {
            open = false;
            count = 0;
            color = UnityEngine.Color.white;
            passTexture = null;
        }
    }
}
