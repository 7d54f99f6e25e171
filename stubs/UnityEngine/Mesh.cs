// Stand-in for UnityEngine.Mesh and MeshFilter (Unity engine): vertices, triangles and bounds
// (computed from the vertices); MeshFilter holds a shared mesh.
using System;

namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        public Vector3[] m_vertices = Array.Empty<Vector3>();
        public int[] m_triangles = Array.Empty<int>();
        public Bounds m_bounds;

        public Bounds bounds => m_bounds;

        /// <summary>A closed box mesh (8 corners, 12 triangles) centred on 'center'.</summary>
        internal static Mesh Box(string name, Vector3 center, Vector3 size)
        {
            var h = size * 0.5f;
            var m = new Mesh { m_name = name };
            m.m_vertices = new Vector3[8];
            for (int i = 0; i < 8; i++)
                m.m_vertices[i] = center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z);
            m.m_triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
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
