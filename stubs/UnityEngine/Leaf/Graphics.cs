// Stand-in for Unity's textures, sprites, cameras and renderers (pixels kept in memory, nothing drawn).
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        // Row 0 is the bottom row, as in Unity.
        internal Color32[] pixels;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Resize(width, height, textureFormat);

        internal void Resize(int w, int h, TextureFormat f)
        {
            width = w;
            height = h;
            format = f;
            pixels = new Color32[w * h];
        }

        // Coordinates wrap, as with the default Repeat wrap mode.
        public Color GetPixel(int x, int y)
        {
            Color32 c = pixels[Wrap(y, height) * width + Wrap(x, width)];
            if (format == TextureFormat.RGB24)
                c.a = 255;
            return c;
        }

        static int Wrap(int v, int n) => ((v % n) + n) % n;

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                pixels[y * width + x] = color;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != pixels.Length)
                throw new System.ArgumentException("SetPixels32 called with invalid number of pixels in the array");
            colors.CopyTo(pixels, 0);
        }

        // The pixels live on the CPU side only; nothing to upload.
        public void Apply() { }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool rgb = tex.format == TextureFormat.RGB24;
            int n = rgb ? 3 : 4, w = tex.width, h = tex.height;
            var data = new byte[w * h * n];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color32 c = tex.pixels[(h - 1 - y) * w + x];
                    int i = (y * w + x) * n;
                    data[i] = c.r; data[i + 1] = c.g; data[i + 2] = c.b;
                    if (!rgb)
                        data[i + 3] = c.a;
                }
            // PNG: 8-bit RGB or RGBA rows, each with filter 0, deflated as one IDAT chunk.
            var rows = new MemoryStream();
            using (var z = new ZLibStream(rows, CompressionLevel.Fastest, true))
                for (int y = 0; y < h; y++)
                {
                    z.WriteByte(0);
                    z.Write(data, y * w * n, w * n);
                }
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, w);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), h);
            header[8] = 8;
            header[9] = (byte)(rgb ? 2 : 6);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", rows.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var body = new byte[4 + data.Length + 4];
            Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
            data.CopyTo(body, 4);
            uint crc = 0xFFFFFFFF;
            for (int i = 0; i < 4 + data.Length; i++)
            {
                crc ^= body[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            BinaryPrimitives.WriteUInt32BigEndian(body.AsSpan(4 + data.Length), ~crc);
            var length = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(length, data.Length);
            png.Write(length);
            png.Write(body);
        }

        // Replaces the texture's size and pixels with the image's: PNG as ARGB32, JPG as RGB24.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            ImageResult img;
            try
            {
                img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch
            {
                return false;
            }
            bool jpg = data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8;
            int w = img.Width, h = img.Height;
            tex.Resize(w, h, jpg ? TextureFormat.RGB24 : TextureFormat.ARGB32);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = (y * w + x) * 4;
                    tex.pixels[(h - 1 - y) * w + x] = new Color32(img.Data[i], img.Data[i + 1], img.Data[i + 2], img.Data[i + 3]);
                }
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect and pivot are ignored here, while Unity builds the sprite from that part of the
        /// texture around that pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        /// <summary>
        /// The depth argument is ignored here; Unity uses it for the depth buffer's bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        public float orthographicSize { get; set; } = 5;

        // The first active, enabled camera tagged MainCamera, else the first active, enabled camera.
        public static Camera main
        {
            get
            {
                // Unity gives null when no enabled camera is tagged MainCamera; this stub falls
                // back instead.
                Camera first = null;
                foreach (var cam in FindObjectsOfType<Camera>())
                {
                    if (!cam.isActiveAndEnabled)
                        continue;
                    if (cam.CompareTag("MainCamera"))
                        return cam;
                    if (first == null)
                        first = cam;
                }
                return first;
            }
        }

        // Nothing is drawn.
        public void Render() { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }
}
