/*
 * Loads a sprite from an image embedded in the mod's assembly: Load finds the first manifest
 * resource whose name ends with the given name, copies its bytes, decodes them into a texture, and
 * wraps the whole texture in a sprite pivoted at its centre.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

namespace LetItGrow.Farming
{
    public static class PieceIcons
    {
        /// <summary>
        /// LoadImage is found by reflection, preferring the overload with the markNonReadable flag
        /// and falling back to the two-argument one; null when neither exists.
        /// </summary>
        private static readonly MethodInfo LoadImageMethod =
            typeof(ImageConversion).GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]), typeof(bool) })
            ?? typeof(ImageConversion).GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });

        private static bool LoadImage(Texture2D tex, byte[] bytes)
        {
            if (LoadImageMethod == null)
            {
                return false;
            }

            // Passing false as the third argument keeps the texture readable.
            object[] args = LoadImageMethod.GetParameters().Length == 3
                ? new object[] { tex, bytes, false }
                : new object[] { tex, bytes };
            return (bool)LoadImageMethod.Invoke(null, args);
        }

        /// <summary>
        /// Reads the embedded file ending in logicalName and decodes it, or returns
        /// null. Never throws.
        /// </summary>
        public static Sprite Load(string logicalName)
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                string fullName = System.Linq.Enumerable.FirstOrDefault(assembly.GetManifestResourceNames(),
                    n => n.EndsWith(logicalName));
                if (fullName == null)
                {
                    return null;
                }

                byte[] bytes;
                using (Stream stream = assembly.GetManifestResourceStream(fullName))
                using (MemoryStream mem = new MemoryStream())
                {
                    stream.CopyTo(mem);
                    bytes = mem.ToArray();
                }

                // 2x2 is only a starting size; LoadImage resizes the texture to the decoded image.
                Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!LoadImage(tex, bytes))
                {
                    return null;
                }

                return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            catch
            {
                // Any failure, such as a missing stream or a decode error, yields null rather than
                // an exception.
                return null;
            }
        }
    }
}
