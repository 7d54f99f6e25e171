// Stand-in for UnityEngine.Mesh and MeshFilter (Unity engine): vertices, triangles and bounds
// (RecalculateBounds from the vertices); MeshFilter holds a shared mesh (mesh = per-filter copy).
using System;

namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        public Vector3[] m_vertices = Array.Empty<Vector3>();
        public int[] m_triangles = Array.Empty<int>();
        public Bounds m_bounds;

        public Mesh() { }
        public Mesh(string name) { m_name = name ?? ""; }

        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set { m_vertices = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>(); RecalculateBounds(); } }
        public int[] triangles { get => (int[])m_triangles.Clone(); set => m_triangles = value != null ? (int[])value.Clone() : Array.Empty<int>(); }
        public int vertexCount => m_vertices.Length;
        public Bounds bounds { get => m_bounds; set => m_bounds = value; }
        public bool isReadable => true;

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { m_bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (var v in m_vertices) b.Encapsulate(v);
            m_bounds = b;
        }
        public void Clear() { m_vertices = Array.Empty<Vector3>(); m_triangles = Array.Empty<int>(); m_bounds = default; }

        internal override Object CloneAsset()
        {
            var m = (Mesh)base.CloneAsset();
            m.m_vertices = (Vector3[])m_vertices.Clone();
            m.m_triangles = (int[])m_triangles.Clone();
            return m;
        }

        /// <summary>A closed box mesh (8 corners, 12 triangles) centred on 'center'.</summary>
        internal static Mesh Box(string name, Vector3 center, Vector3 size)
        {
            var h = size * 0.5f;
            var m = new Mesh(name);
            var v = new Vector3[8];
            for (int i = 0; i < 8; i++)
                v[i] = center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z);
            m.vertices = v;
            m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            return m;
        }
    }

    public sealed partial class MeshFilter : Component
    {
        public Mesh m_sharedMesh;
        public Mesh m_instanceMesh;

        public Mesh sharedMesh { get => m_sharedMesh; set { m_sharedMesh = value; m_instanceMesh = null; } }
        public Mesh mesh
        {
            get
            {
                if (m_instanceMesh == null && m_sharedMesh != null) m_instanceMesh = (Mesh)m_sharedMesh.CloneAsset();
                return m_instanceMesh ?? m_sharedMesh;
            }
            set { m_sharedMesh = value; m_instanceMesh = null; }
        }
    }
}
