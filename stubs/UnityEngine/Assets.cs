// Stand-in for UnityEngine's asset types: Texture, Texture2D (a real RGBA pixel buffer),
// Sprite, Material, Shader, TextAsset, AudioClip. They hold data; nothing is drawn or played.
using System;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Holds textures, sprites, materials, shaders, text and clips as plain data. A Texture2D keeps
    /// a row-major color buffer, bottom row first, that SetPixel fills and EncodeToPNG writes out
    /// when no loaded bytes exist.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;
        public TextureFormat format { get; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; format = textureFormat;
            _pixels = new Color[width * height];
        }
        /// <summary>
        /// Out-of-range coordinates are dropped here, whereas Unity clamps or repeats them by wrap
        /// mode.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = c; }
        public Color[] GetPixels() => (Color[])_pixels.Clone();
        public void Apply() { }
        /// <summary>Fills the texture from a rectangle of the (blank) screen.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // Writes black rather than reading the active render target as Unity does.
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.black);
        }
        /// <summary>Stores the encoded image bytes; sizes are read from a PNG header when present.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            // Unlike Unity, which decodes the image into pixels, any non-empty bytes succeed here
            // and the pixels stay blank.
            EncodedData = data;
            if (data.Length > 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
                _pixels = new Color[width * height];
            }
            return true;
        }
        /// <summary>The bytes this texture was loaded from, if any.</summary>
        public byte[] EncodedData { get; private set; }
        /// <summary>The loaded bytes, or else an RGBA PNG of the pixel buffer (a captured screen).</summary>
        public byte[] EncodeToPNG() => EncodedData ?? (width > 0 && height > 0 ? Png() : new byte[0]);

        byte[] Png()
        {
            var raw = new System.IO.MemoryStream();
            for (int y = height - 1; y >= 0; y--)   // the buffer counts rows from the bottom, a PNG from the top
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                    foreach (float f in new[] { _pixels[y * width + x].r, _pixels[y * width + x].g, _pixels[y * width + x].b, _pixels[y * width + x].a })
                        raw.WriteByte((byte)Math.Clamp((int)Math.Round(f * 255), 0, 255));
            }
            var z = new System.IO.MemoryStream();
            using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new System.IO.MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            void Int(int v) => png.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
            void Chunk(string type, byte[] data)
            {
                Int(data.Length);
                var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                png.Write(body);
                uint crc = 0xFFFFFFFF;
                foreach (byte b in body) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1)); }
                Int((int)~crc);
            }
            Chunk("IHDR", new[] { (byte)(width >> 24), (byte)(width >> 16), (byte)(width >> 8), (byte)width, (byte)(height >> 24), (byte)(height >> 16), (byte)(height >> 8), (byte)height, (byte)8, (byte)6, (byte)0, (byte)0, (byte)0 });
            Chunk("IDAT", z.ToArray());
            Chunk("IEND", new byte[0]);
            return png.ToArray();
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, name = texture?.name ?? "" };
        /// <summary>A blank placeholder sprite of the given name (missing art).</summary>
        public static Sprite Blank(string name) => new Sprite { name = name, rect = new Rect(0, 0, 100, 100) };
    }

    public class Shader : Object
    {
        /// <summary>
        /// Never gives null here, whereas Unity returns null for an unknown shader.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source?.shader; name = source?.name ?? ""; }
        private Material() { }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public byte[] bytes => Encoding.UTF8.GetBytes(text);
        public override string ToString() => text;
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        /// <summary>A blank clip named after its file.</summary>
        public static AudioClip Blank(string name, float length = 1f) => new AudioClip { name = name, length = length };
    }
}
