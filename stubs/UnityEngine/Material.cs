// Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock (Unity engine), plus
// UnityEngine.Rendering.ShaderPropertyType / ShadowCastingMode.
// Shader.Find knows a small fixed table of shaders (name -> properties) and returns null for any
// other name, as a build without that shader does. A Material keeps its own property values
// (defaults from its shader), keywords and texture scale/offset.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// ShadowCastingMode here has only Off and On. Unity's version also has TwoSided and
    /// ShadowsOnly, and neither name exists in this stub.
    /// </summary>
    public enum ShaderPropertyType { Color = 0, Vector = 1, Float = 2, Range = 3, Texture = 4 }
    public enum ShadowCastingMode { Off = 0, On = 1 }
}

namespace UnityEngine
{
    public sealed partial class Shader : Object
    {
        public (string name, ShaderPropertyType type)[] m_properties;

        private static readonly Dictionary<string, (string, ShaderPropertyType)[]> s_table = new Dictionary<string, (string, ShaderPropertyType)[]>
        {
            ["Standard"] = new[] { ("_Color", ShaderPropertyType.Color), ("_MainTex", ShaderPropertyType.Texture), ("_Glossiness", ShaderPropertyType.Range),
                ("_Metallic", ShaderPropertyType.Range), ("_BumpScale", ShaderPropertyType.Float), ("_BumpMap", ShaderPropertyType.Texture),
                ("_MetallicGlossMap", ShaderPropertyType.Texture), ("_OcclusionMap", ShaderPropertyType.Texture), ("_EmissionColor", ShaderPropertyType.Color),
                ("_EmissionMap", ShaderPropertyType.Texture) },
            ["Custom/Piece"] = new[] { ("_Color", ShaderPropertyType.Color), ("_MainTex", ShaderPropertyType.Texture), ("_BumpMap", ShaderPropertyType.Texture),
                ("_BumpScale", ShaderPropertyType.Float), ("_Glossiness", ShaderPropertyType.Range), ("_Metallic", ShaderPropertyType.Range),
                ("_MetallicGlossMap", ShaderPropertyType.Texture), ("_EmissionColor", ShaderPropertyType.Color), ("_EmissionMap", ShaderPropertyType.Texture),
                ("_ValueNoise", ShaderPropertyType.Range), ("_ValueNoiseVertex", ShaderPropertyType.Range), ("_MossTex", ShaderPropertyType.Texture) },
            ["Custom/Vegetation"] = new[] { ("_Color", ShaderPropertyType.Color), ("_MainTex", ShaderPropertyType.Texture), ("_BumpMap", ShaderPropertyType.Texture),
                ("_Glossiness", ShaderPropertyType.Range) },
            ["Valheim/Snow Mesh"] = new[] { ("_Color", ShaderPropertyType.Color), ("_MainTex", ShaderPropertyType.Texture) },
            ["Sprites/Default"] = new[] { ("_MainTex", ShaderPropertyType.Texture), ("_Color", ShaderPropertyType.Color) },
            ["Particles/Standard Unlit"] = new[] { ("_MainTex", ShaderPropertyType.Texture), ("_Color", ShaderPropertyType.Color) },
            ["Unlit/Color"] = new[] { ("_Color", ShaderPropertyType.Color) },
        };
        private static readonly Dictionary<string, Shader> s_loaded = new Dictionary<string, Shader>();

        /// <summary>Returns the shader with that name, or null when the build has no such shader.</summary>
        public static Shader Find(string name)
        {
            if (name == null || !s_table.TryGetValue(name, out var props)) return null;
            if (!s_loaded.TryGetValue(name, out var sh) || sh == null)
                s_loaded[name] = sh = new Shader { m_name = name, m_properties = props };
            return sh;
        }

        public int GetPropertyCount() => m_properties?.Length ?? 0;
        public string GetPropertyName(int index) => m_properties[index].name;
        public ShaderPropertyType GetPropertyType(int index) => m_properties[index].type;
        public int FindPropertyIndex(string propertyName)
        {
            if (m_properties == null) return -1;
            for (int i = 0; i < m_properties.Length; i++) if (m_properties[i].name == propertyName) return i;
            return -1;
        }
    }

    public partial class Material : Object
    {
        public Shader m_shader;
        public Dictionary<string, object> m_values = new Dictionary<string, object>();
        public Dictionary<string, (Vector2 scale, Vector2 offset)> m_st = new Dictionary<string, (Vector2, Vector2)>();
        public HashSet<string> m_keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            m_shader = source.m_shader;
            m_name = source.m_name;
            m_values = new Dictionary<string, object>(source.m_values);
            m_st = new Dictionary<string, (Vector2, Vector2)>(source.m_st);
            m_keywords = new HashSet<string>(source.m_keywords);
        }

        public Shader shader
        {
            get => m_shader;
            set
            {
                m_shader = value;
                if (value?.m_properties == null) return;
                foreach (var (n, t) in value.m_properties)
                {
                    if (m_values.ContainsKey(n)) continue;
                    // Every Color property starts white and every Float or Range property starts
                    // at 0. Unity instead takes the defaults the shader declares, so in Unity a
                    // Standard material starts with _EmissionColor black, _Glossiness 0.5 and
                    // _BumpScale 1.
                    switch (t)
                    {
                        case ShaderPropertyType.Color: m_values[n] = Color.white; break;
                        case ShaderPropertyType.Vector: m_values[n] = Vector4.zero; break;
                        case ShaderPropertyType.Texture: m_values[n] = null; break;
                        default: m_values[n] = 0f; break;
                    }
                }
            }
        }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        /// <summary>
        /// Unity checks only the shader's properties. Here a name stored through any setter also
        /// counts, so calling SetFloat with a name the shader lacks makes HasProperty true.
        /// </summary>
        public bool HasProperty(string name) => m_shader != null ? m_shader.FindPropertyIndex(name) >= 0 || m_values.ContainsKey(name) : m_values.ContainsKey(name);
        public void SetFloat(string name, float value) => m_values[name] = value;
        public float GetFloat(string name) => m_values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetColor(string name, Color value) => m_values[name] = value;
        public Color GetColor(string name) => m_values.TryGetValue(name, out var v) ? v is Color c ? c : v is Vector4 q ? (Color)q : default : default;
        public void SetTexture(string name, Texture value) => m_values[name] = value;
        public Texture GetTexture(string name) => m_values.TryGetValue(name, out var v) ? v as Texture : null;
        public Vector2 GetTextureScale(string name) => m_st.TryGetValue(name, out var st) ? st.scale : Vector2.one;
        public Vector2 GetTextureOffset(string name) => m_st.TryGetValue(name, out var st) ? st.offset : Vector2.zero;
        public void SetTextureScale(string name, Vector2 value) => m_st[name] = (value, GetTextureOffset(name));
        public void SetTextureOffset(string name, Vector2 value) => m_st[name] = (GetTextureScale(name), value);
        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);
    }

    public sealed partial class MaterialPropertyBlock
    {
        public readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        public void Clear() => m_values.Clear();
        public void SetColor(string name, Color value) => m_values[name] = value;
        public Color GetColor(string name) => m_values.TryGetValue(name, out var v) && v is Color c ? c : default;
        public bool HasProperty(string name) => m_values.ContainsKey(name);
        internal void CopyFrom(MaterialPropertyBlock other)
        {
            m_values.Clear();
            foreach (var kv in other.m_values) m_values[kv.Key] = kv.Value;
        }
    }
}
