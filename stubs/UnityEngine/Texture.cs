// Stand-in for UnityEngine.Texture, Texture2D, TextureFormat, Sprite and ImageConversion (Unity
// engine). A Texture2D keeps real pixels (Color[] width*height); ImageConversion.LoadImage reads a
// PNG's width and height from its IHDR header and resizes the texture (pixels left blank: the
// stand-in does not decode image data); it fails on non-PNG bytes.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    public partial class Texture : Object
    {
        public int m_width, m_height;
        public virtual int width { get => m_width; set => m_width = value; }
        public virtual int height { get => m_height; set => m_height = value; }
    }

    public sealed partial class Texture2D : Texture
    {
        public Color[] m_pixels;
        public int m_appliedCount;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Reinitialize(width, height);

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
            m_pixels[y * m_width + x] = color;
        }
        /// <summary>Counts the uploads (the stand-in has no GPU copy).</summary>
        public void Apply() => m_appliedCount++;
        public bool Reinitialize(int width, int height)
        {
            m_width = Math.Max(1, width); m_height = Math.Max(1, height);
            m_pixels = new Color[m_width * m_height];
            return true;
        }
    }

    public sealed partial class Sprite : Object
    {
        public Texture2D m_texture;
        public Rect m_rect;
        public Vector2 m_pivot;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) return null;
            return new Sprite
            {
                m_texture = texture,
                m_rect = rect,
                m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_name = texture.name,
            };
        }
    }

    public static partial class ImageConversion
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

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
