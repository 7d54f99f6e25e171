// Stand-in for Unity's colliders and Rigidbody (Unity engine): Collider (enabled, isTrigger, bounds,
// attachedRigidbody), SphereCollider, CapsuleCollider, BoxCollider, MeshCollider, TerrainCollider.
// Physics tests use each collider's bounding sphere (WorldCenter / WorldRadius); a TerrainCollider
// is a flat plane at its transform's y over 'size' (x,z extent centred at its transform).
using System;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        public bool m_enabled = true;
        public bool m_isTrigger;

        public bool enabled { get => m_enabled; set => m_enabled = value; }
        public bool isTrigger { get => m_isTrigger; set => m_isTrigger = value; }
        public Rigidbody attachedRigidbody => m_gameObject?.GetComponentInParent<Rigidbody>(true);
        public Bounds bounds { get { float r = WorldRadius; return new Bounds(WorldCenter, new Vector3(2 * r, 2 * r, 2 * r)); } }

        /// <summary>Centre of the bounding sphere in world space.</summary>
        public virtual Vector3 WorldCenter => transform.position;
        /// <summary>Radius of the bounding sphere in world space.</summary>
        public virtual float WorldRadius => 0.5f * MaxScale;
        internal float MaxScale { get { var s = transform.lossyScale; return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }

        public Vector3 ClosestPoint(Vector3 position)
        {
            var d = position - WorldCenter;
            float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? position : WorldCenter + d.normalized * r;
        }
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
        public int m_direction = 1;
        public Vector3 center { get => m_center; set => m_center = value; }
        public float radius { get => m_radius; set => m_radius = value; }
        public float height { get => m_height; set => m_height = value; }
        public int direction { get => m_direction; set => m_direction = value; }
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

    public partial class MeshCollider : Collider
    {
        public Mesh m_sharedMesh;
        public bool m_convex;
        public Mesh sharedMesh { get => m_sharedMesh; set => m_sharedMesh = value; }
        public bool convex { get => m_convex; set => m_convex = value; }
        public override Vector3 WorldCenter => m_sharedMesh != null ? transform.TransformPoint(m_sharedMesh.bounds.center) : transform.position;
        public override float WorldRadius => m_sharedMesh != null ? m_sharedMesh.bounds.extents.magnitude * MaxScale : 0.5f * MaxScale;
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

    public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    /// <summary>Stand-in Rigidbody: keeps mass and velocity (forces change the velocity); there is no physics step, objects stay where they are put.</summary>
    public partial class Rigidbody : Component
    {
        public Vector3 m_velocity;
        public Vector3 m_angularVelocity;
        public float m_mass = 1f;
        public bool m_isKinematic;
        public bool m_useGravity = true;
        public RigidbodyConstraints m_constraints;

        public Vector3 velocity { get => m_velocity; set => m_velocity = value; }
        public Vector3 angularVelocity { get => m_angularVelocity; set => m_angularVelocity = value; }
        public float mass { get => m_mass; set => m_mass = value; }
        public bool isKinematic { get => m_isKinematic; set => m_isKinematic = value; }
        public bool useGravity { get => m_useGravity; set => m_useGravity = value; }
        public RigidbodyConstraints constraints { get => m_constraints; set => m_constraints = value; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;
        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (m_isKinematic) return;
            float m = m_mass <= 0f ? 1f : m_mass;
            switch (mode)
            {
                case ForceMode.Force: m_velocity += force * (Time.fixedDeltaTime / m); break;
                case ForceMode.Acceleration: m_velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: m_velocity += force / m; break;
                default: m_velocity += force; break;
            }
        }
    }
}
