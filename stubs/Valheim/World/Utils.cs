// Stand-in for Valheim's Utils (game assembly): prefab-name helper, GZip compression used for
// terrain data, and a seeded unique-id source for sessions and players.
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

public static partial class Utils
{
    private static readonly System.Random s_uidRandom = new System.Random(0x5EED);

    /// <summary>The prefab name of an instance: its name up to "(Clone)" or the first " (".</summary>
    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject != null ? gameObject.name : "");

    public static string GetPrefabName(string name)
    {
        if (string.IsNullOrEmpty(name)) return "";
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        if (clone >= 0) name = name.Substring(0, clone);
        int paren = name.IndexOf(" (", StringComparison.Ordinal);
        if (paren >= 0) name = name.Substring(0, paren);
        return name.Trim();
    }

    public static byte[] Compress(byte[] inputArray)
    {
        using (MemoryStream output = new MemoryStream())
        {
            using (GZipStream gzip = new GZipStream(output, CompressionLevel.Fastest, true))
            {
                gzip.Write(inputArray, 0, inputArray.Length);
            }
            return output.ToArray();
        }
    }

    public static byte[] Decompress(byte[] inputArray)
    {
        using (MemoryStream input = new MemoryStream(inputArray))
        using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
        using (MemoryStream output = new MemoryStream())
        {
            gzip.CopyTo(output);
            return output.ToArray();
        }
    }

    /// <summary>A positive 48-bit id from a seeded source: unique per process, repeatable per run.</summary>
    public static long GenerateUID()
    {
        lock (s_uidRandom)
        {
            long high = s_uidRandom.Next(1, 1 << 16);
            long low = s_uidRandom.Next(1, int.MaxValue);
            return (high << 32) | low;
        }
    }
}
