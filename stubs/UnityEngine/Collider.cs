// Stand-in for Unity's colliders and Rigidbody (Unity engine): Collider (attachedRigidbody),
// SphereCollider, CapsuleCollider, BoxCollider, TerrainCollider.
// Physics tests use each collider's bounding sphere (WorldCenter / WorldRadius); a TerrainCollider
// is a flat plane at its transform's y over 'size' (x,z extent centred at its transform).
using System;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        public Rigidbody attachedRigidbody => m_gameObject?.GetComponentInParent<Rigidbody>(true);

        /// <summary>Centre of the bounding sphere in world space.</summary>
        public virtual Vector3 WorldCenter => transform.position;
        /// <summary>Radius of the bounding sphere in world space.</summary>
        public virtual float WorldRadius => 0.5f * MaxScale;
        internal float MaxScale { get { var s = transform.lossyScale; return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 m_center = Vector3.zero;
        public float m_radius = 0.5f;
        public Vector3 center { get => m_center; set => m_center = value; }
        public float radius { get => m_radius; set => m_radius = value; }
        public override Vector3 WorldCenter => transform.TransformPoint(m_center);
        public override float WorldRadius => m_radius * MaxScale;
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 m_center = Vector3.zero;
        public float m_radius = 0.5f;
        public float m_height = 2f;
        public Vector3 center { get => m_center; set => m_center = value; }
        public float radius { get => m_radius; set => m_radius = value; }
        public float height { get => m_height; set => m_height = value; }
        public override Vector3 WorldCenter => transform.TransformPoint(m_center);
        public override float WorldRadius => Math.Max(m_radius, m_height * 0.5f) * MaxScale;
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 m_center = Vector3.zero;
        public Vector3 m_size = Vector3.one;
        public Vector3 center { get => m_center; set => m_center = value; }
        public Vector3 size { get => m_size; set => m_size = value; }
        public override Vector3 WorldCenter => transform.TransformPoint(m_center);
        public override float WorldRadius => Vector3.Scale(m_size, transform.lossyScale).magnitude * 0.5f;
    }

    /// <summary>Flat ground: a plane at transform.position.y covering size.x by size.z around the transform.</summary>
    public partial class TerrainCollider : Collider
    {
        public Vector3 m_size = new Vector3(64f, 0f, 64f);
        public Vector3 size { get => m_size; set => m_size = value; }
        public override Vector3 WorldCenter => transform.position;
        public override float WorldRadius => new Vector2(m_size.x, m_size.z).magnitude * 0.5f;

        internal bool Covers(Vector3 p)
        {
            var c = transform.position;
            return Math.Abs(p.x - c.x) <= m_size.x * 0.5f && Math.Abs(p.z - c.z) <= m_size.z * 0.5f;
        }
    }

    /// <summary>Stand-in Rigidbody: marks a physics body (colliders find it as attachedRigidbody); there is no physics step.</summary>
    public partial class Rigidbody : Component
    {
    }
}
