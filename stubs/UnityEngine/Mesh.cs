// Stand-in for UnityEngine.Mesh and MeshFilter (Unity engine): vertices and bounds (computed from
// the vertices); MeshFilter holds a shared mesh.
using System;

namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        public Vector3[] m_vertices = Array.Empty<Vector3>();
        public Bounds m_bounds;

        public Bounds bounds => m_bounds;

        /// <summary>A box mesh (its 8 corners) centred on 'center'.</summary>
        internal static Mesh Box(string name, Vector3 center, Vector3 size)
        {
            var h = size * 0.5f;
            var m = new Mesh { m_name = name };
            m.m_vertices = new Vector3[8];
            for (int i = 0; i < 8; i++)
                m.m_vertices[i] = center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z);
            m.m_bounds = new Bounds(m.m_vertices[0], Vector3.zero);
            foreach (var v in m.m_vertices) m.m_bounds.Encapsulate(v);
            return m;
        }
    }

    public sealed partial class MeshFilter : Component
    {
        public Mesh m_sharedMesh;
        public Mesh sharedMesh { get => m_sharedMesh; set => m_sharedMesh = value; }
    }
}
