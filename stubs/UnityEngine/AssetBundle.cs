// Stand-in for UnityEngine.AssetBundle (Unity engine). The stand-in reads a placeholder text format
// (UTF-8), one asset per line; blank lines and lines starting with '#' are skipped:
//     Mesh NAME               a mesh named NAME: a closed box 1 x 2 x 1 (x, y, z) centred on the
//                             origin, so its bounds are min (-0.5,-1,-0.5), max (0.5,1,0.5)
//     Texture2D NAME W H      a blank W x H texture named NAME
// Any other line makes the data invalid: LoadFromStream then returns null and logs an error, as
// Unity does for bytes that are not a bundle. Asset names are matched
// case-insensitively. Example file (the mod's src/Assets/letitgrow_kit):
//     Mesh scarecrow
//     Mesh farm_silo
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        public readonly List<Object> m_assets = new List<Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            if (stream == null) { Debug.LogError("AssetBundle.LoadFromStream: stream is null"); return null; }
            using var mem = new MemoryStream();
            stream.CopyTo(mem);
            return Parse(Encoding.UTF8.GetString(mem.ToArray()), "stream");
        }

        private static AssetBundle Parse(string text, string source)
        {
            var bundle = new AssetBundle { m_name = source };
            int lineNo = 0;
            foreach (var raw in text.Replace("\r", "").Split('\n'))
            {
                lineNo++;
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts[0] == "Mesh" && parts.Length == 2)
                    bundle.m_assets.Add(Mesh.Box(parts[1], Vector3.zero, new Vector3(1f, 2f, 1f)));
                else if (parts[0] == "Texture2D" && parts.Length == 4 && int.TryParse(parts[2], out int w) && int.TryParse(parts[3], out int h) && w > 0 && h > 0)
                    bundle.m_assets.Add(new Texture2D(w, h) { name = parts[1] });
                else
                {
                    Debug.LogError($"Failed to read data for the AssetBundle '{source}' (line {lineNo}: '{line}').");
                    return null;
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (m_destroyed) return null;
            foreach (var a in m_assets)
                if (a is T t && string.Equals(a.m_name, name, StringComparison.OrdinalIgnoreCase)) return t;
            return null;
        }
    }
}
