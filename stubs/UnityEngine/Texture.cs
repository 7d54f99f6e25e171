// Stand-in for UnityEngine.Texture, Texture2D, TextureFormat, FilterMode, TextureWrapMode, Sprite and
// ImageConversion (Unity engine). A Texture2D keeps real pixels (Color[] width*height);
// ImageConversion.LoadImage reads a PNG's width and height from its IHDR header and resizes the
// texture (pixels left blank: the stand-in does not decode image data); it fails on non-PNG bytes.
using System;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public partial class Texture : Object
    {
        public int m_width, m_height;
        public FilterMode m_filterMode = FilterMode.Bilinear;
        public TextureWrapMode m_wrapMode = TextureWrapMode.Repeat;
        public virtual int width { get => m_width; set => m_width = value; }
        public virtual int height { get => m_height; set => m_height = value; }
        public FilterMode filterMode { get => m_filterMode; set => m_filterMode = value; }
        public TextureWrapMode wrapMode { get => m_wrapMode; set => m_wrapMode = value; }
    }

    public sealed partial class Texture2D : Texture
    {
        public Color[] m_pixels;
        public TextureFormat m_format;
        public bool m_mipChain;
        public int m_appliedCount;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = Math.Max(1, width);
            m_height = Math.Max(1, height);
            m_format = textureFormat;
            m_mipChain = mipChain;
            m_pixels = new Color[m_width * m_height];
        }

        public TextureFormat format => m_format;
        public bool isReadable => true;
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
            m_pixels[y * m_width + x] = color;
        }
        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, m_width - 1); y = Mathf.Clamp(y, 0, m_height - 1);
            return m_pixels[y * m_width + x];
        }
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_pixels.Length) throw new ArgumentException("Texture2D.SetPixels: array size does not match the texture.");
            Array.Copy(colors, m_pixels, colors.Length);
        }
        public Color[] GetPixels() => (Color[])m_pixels.Clone();
        public void Apply() => m_appliedCount++;
        public void Apply(bool updateMipmaps) => m_appliedCount++;
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) => m_appliedCount++;
        public bool Reinitialize(int width, int height)
        {
            m_width = Math.Max(1, width); m_height = Math.Max(1, height);
            m_pixels = new Color[m_width * m_height];
            return true;
        }
        public bool Resize(int width, int height) => Reinitialize(width, height);

        internal override Object CloneAsset()
        {
            var t = (Texture2D)base.CloneAsset();
            t.m_pixels = (Color[])m_pixels.Clone();
            return t;
        }
    }

    public sealed partial class Sprite : Object
    {
        public Texture2D m_texture;
        public Rect m_rect;
        public Vector2 m_pivot;
        public float m_pixelsPerUnit = 100f;

        public Texture2D texture => m_texture;
        public Rect rect => m_rect;
        public Vector2 pivot => m_pivot;
        public float pixelsPerUnit => m_pixelsPerUnit;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) return null;
            return new Sprite
            {
                m_texture = texture,
                m_rect = rect,
                m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_pixelsPerUnit = pixelsPerUnit,
                m_name = texture.name,
            };
        }
    }

    public static partial class ImageConversion
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        public static bool LoadImage(Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        /// <summary>Reads the PNG header's width and height into the texture; false for anything else.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null || data.Length < 24) return false;
            for (int i = 0; i < 8; i++) if (data[i] != PngSignature[i]) return false;
            if (data[12] != (byte)'I' || data[13] != (byte)'H' || data[14] != (byte)'D' || data[15] != (byte)'R') return false;
            int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            if (w <= 0 || h <= 0 || w > 16384 || h > 16384) return false;
            tex.Reinitialize(w, h);
            return true;
        }
    }
}
