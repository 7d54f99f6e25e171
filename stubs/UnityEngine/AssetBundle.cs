// Stand-in for UnityEngine.AssetBundle (Unity engine). The stand-in reads a placeholder text format
// (UTF-8), one asset per line; blank lines and lines starting with '#' are skipped:
//     Mesh NAME               a mesh named NAME: a closed box 1 x 2 x 1 (x, y, z) centred on the
//                             origin, so its bounds are min (-0.5,-1,-0.5), max (0.5,1,0.5)
//     Texture2D NAME W H      a blank W x H texture named NAME
// Any other line makes the data invalid: LoadFromStream / LoadFromMemory / LoadFromFile then return
// null and log an error, as Unity does for bytes that are not a bundle. Asset names are matched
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
        private static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (binary == null) return null;
            return Parse(Encoding.UTF8.GetString(binary), "memory");
        }
        public static AssetBundle LoadFromStream(Stream stream)
        {
            if (stream == null) { Debug.LogError("AssetBundle.LoadFromStream: stream is null"); return null; }
            using var mem = new MemoryStream();
            stream.CopyTo(mem);
            return Parse(Encoding.UTF8.GetString(mem.ToArray()), "stream");
        }
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError($"Unable to open archive file: {path}"); return null; }
            return Parse(File.ReadAllText(path, Encoding.UTF8), Path.GetFileName(path));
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
            s_loaded.Add(bundle);
            return bundle;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => s_loaded.ToArray();

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public Object LoadAsset(string name, Type type)
        {
            if (m_destroyed) return null;
            if (name == null) throw new NullReferenceException("The input asset name cannot be null.");
            foreach (var a in m_assets)
                if (type.IsInstanceOfType(a) && string.Equals(a.m_name, name, StringComparison.OrdinalIgnoreCase)) return a;
            return null;
        }
        public T[] LoadAllAssets<T>() where T : Object
        {
            var l = new List<T>();
            foreach (var a in m_assets) if (a is T t) l.Add(t);
            return l.ToArray();
        }
        public Object[] LoadAllAssets() => m_assets.ToArray();
        public bool Contains(string name) => m_assets.Exists(a => string.Equals(a.m_name, name, StringComparison.OrdinalIgnoreCase));
        public string[] GetAllAssetNames() => m_assets.ConvertAll(a => a.m_name.ToLowerInvariant()).ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var a in m_assets) a.m_destroyed = true;
            m_assets.Clear();
            s_loaded.Remove(this);
            m_destroyed = true;
        }
    }
}
