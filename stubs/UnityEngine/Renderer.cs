// Stand-in for UnityEngine.Renderer, MeshRenderer and LineRenderer (Unity engine): enabled flag,
// shared/instanced materials, per-renderer property block, shadows; LineRenderer keeps its points,
// width and loop.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        public bool m_enabled = true;
        public Material[] m_materials = Array.Empty<Material>();
        public ShadowCastingMode m_shadowCastingMode = ShadowCastingMode.On;
        public bool m_receiveShadows = true;
        [System.NonSerialized] internal MaterialPropertyBlock m_block;
        internal bool m_instanced;

        public bool enabled { get => m_enabled; set => m_enabled = value; }
        /// <summary>
        /// Unity's isVisible is true only while some camera renders the renderer. This stub counts
        /// any enabled renderer on an object active in the hierarchy as visible.
        /// </summary>
        public bool isVisible => m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get => m_shadowCastingMode; set => m_shadowCastingMode = value; }
        public bool receiveShadows { get => m_receiveShadows; set => m_receiveShadows = value; }

        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set { if (m_materials.Length == 0) m_materials = new Material[1]; else m_materials = (Material[])m_materials.Clone(); m_materials[0] = value; m_instanced = false; }
        }

        /// <summary>The renderer's own copy of its material (made on first access, as Unity does).</summary>
        public Material material
        {
            get { Instance(); return m_materials.Length > 0 ? m_materials[0] : null; }
            set { sharedMaterial = value; m_instanced = true; }
        }
        private void Instance()
        {
            if (m_instanced) return;
            m_materials = (Material[])m_materials.Clone();
            for (int i = 0; i < m_materials.Length; i++)
                if (m_materials[i] != null) m_materials[i] = new Material(m_materials[i]) { name = m_materials[i].name + " (Instance)" };
            m_instanced = true;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (m_block != null) properties.CopyFrom(m_block); else properties.Clear();
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_block = null; return; }
            m_block ??= new MaterialPropertyBlock();
            m_block.CopyFrom(properties);
        }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class LineRenderer : Renderer
    {
        public Vector3[] m_positions = Array.Empty<Vector3>();
        public bool m_useWorldSpace = true;
        public bool m_loop;
        public float m_widthMultiplier = 1f;

        public bool useWorldSpace { get => m_useWorldSpace; set => m_useWorldSpace = value; }
        public bool loop { get => m_loop; set => m_loop = value; }
        public float widthMultiplier { get => m_widthMultiplier; set => m_widthMultiplier = value; }
        public int positionCount
        {
            get => m_positions.Length;
            set { var a = new Vector3[Math.Max(0, value)]; Array.Copy(m_positions, a, Math.Min(a.Length, m_positions.Length)); m_positions = a; }
        }
        public void SetPosition(int index, Vector3 position) => m_positions[index] = position;
    }
}
