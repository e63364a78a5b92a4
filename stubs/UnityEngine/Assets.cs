// Stand-in for UnityEngine's asset types: Texture, Texture2D (a real RGBA pixel buffer),
// Sprite, Material, Shader, TextAsset, AudioClip. They hold data; nothing is drawn or played.
using System;
using System.Text;

namespace UnityEngine
{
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
        public Color GetPixel(int x, int y) => _pixels[y * width + x];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = c; }
        public Color[] GetPixels() => (Color[])_pixels.Clone();
        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();
        public void Apply() { }
        /// <summary>Fills the texture from a rectangle of the (blank) screen.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.black);
        }
        /// <summary>Stores the encoded image bytes; sizes are read from a PNG header when present.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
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
        public byte[] EncodeToPNG() => EncodedData ?? new byte[0];
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public Vector4 border { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
        /// <summary>A blank placeholder sprite of the given name (missing art).</summary>
        public static Sprite Blank(string name) => new Sprite { name = name, rect = new Rect(0, 0, 100, 100), pivot = new Vector2(50, 50) };
    }

    public class Shader : Object
    {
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
