// Stand-in for UnityEngine.Physics and RaycastHit (Unity engine).
// Queries test the colliders on active objects whose layer is in the mask, by bounding
// sphere (Collider.WorldCenter / WorldRadius). A TerrainCollider is a flat plane at its
// transform's y over its size: a ray going down hits it; an overlap sphere touches it when the
// sphere reaches the plane inside its extent. Rays starting inside a collider do not hit it (as in
// Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct RaycastHit
    {
        public Collider m_Collider;
        public Vector3 m_Point;
        public Vector3 m_Normal;
        public float m_Distance;
        public Collider collider => m_Collider;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
    }

    public static partial class Physics
    {
        public const int AllLayers = -1;
        public static bool autoSyncTransforms { get; set; } = true;

        private static readonly List<Collider> s_colliders = new List<Collider>();
        private static List<Collider> s_cache;
        private static int s_cacheFrame = -1;

        internal static void Register(Collider c) { s_colliders.Add(c); s_cache = null; }

        /// <summary>Drops the collider list gathered this frame so the next query sees every change.</summary>
        public static void SyncTransforms() { s_cache = null; s_cacheFrame = -1; }

        private static IEnumerable<Collider> Candidates(int layerMask)
        {
            // With autoSyncTransforms (the default) every query sees the scene as it is now;
            // without it, the live colliders are gathered once per frame or after SyncTransforms.
            if (autoSyncTransforms || s_cache == null || s_cacheFrame != Time.frameCount)
            {
                s_colliders.RemoveAll(c => c.m_destroyed);
                s_cache = new List<Collider>(s_colliders);
                s_cacheFrame = Time.frameCount;
            }
            var result = new List<Collider>();
            foreach (var col in s_cache)
            {
                if (col.m_destroyed) continue;
                var go = col.m_gameObject;
                if (go == null || (layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
                result.Add(col);
            }
            return result;
        }

        // ---- overlap ----
        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, AllLayers);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            var list = new List<Collider>();
            foreach (var c in Candidates(layerMask))
                if (Touches(c, position, radius)) list.Add(c);
            return list.ToArray();
        }
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            int n = 0;
            foreach (var c in Candidates(layerMask))
            {
                if (n >= results.Length) break;
                if (Touches(c, position, radius)) results[n++] = c;
            }
            return n;
        }

        private static bool Touches(Collider c, Vector3 p, float radius)
        {
            if (c is TerrainCollider t)
                return t.Covers(p) && Math.Abs(p.y - t.transform.position.y) <= radius;
            float r = c.WorldRadius + radius;
            return (c.WorldCenter - p).sqrMagnitude <= r * r;
        }

        // ---- raycast ----
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool found = false;
            float best = maxDistance;
            var dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return false;
            foreach (var c in Candidates(layerMask))
            {
                if (CastAgainst(c, origin, dir, 0f, best, out var h) && h.m_Distance <= best)
                {
                    best = h.m_Distance;
                    hitInfo = h;
                    found = true;
                }
            }
            return found;
        }
        // ---- sphere cast ----
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            var dir = direction.normalized;
            var list = new List<RaycastHit>();
            if (dir.sqrMagnitude == 0f) return list.ToArray();
            foreach (var c in Candidates(layerMask))
            {
                if (c is TerrainCollider || radius > 0f)
                {
                    if (c is TerrainCollider)
                    {
                        if (CastAgainst(c, origin, dir, radius, maxDistance, out var th)) list.Add(th);
                        continue;
                    }
                    // Sphere vs bounding sphere: the swept sphere touches it when the ray passes within r + radius.
                    var oc = c.WorldCenter - origin;
                    float r = c.WorldRadius + radius;
                    if (oc.sqrMagnitude <= r * r)
                    {
                        list.Add(new RaycastHit { m_Collider = c, m_Distance = 0f, m_Point = Vector3.zero, m_Normal = -dir });
                        continue;
                    }
                    if (RaySphere(origin, dir, c.WorldCenter, r, out float t) && t <= maxDistance)
                    {
                        var centreAtHit = origin + dir * t;
                        var normal = (centreAtHit - c.WorldCenter).normalized;
                        list.Add(new RaycastHit { m_Collider = c, m_Distance = t, m_Point = centreAtHit - normal * radius, m_Normal = normal });
                    }
                }
                else if (CastAgainst(c, origin, dir, 0f, maxDistance, out var h)) list.Add(h);
            }
            return list.ToArray();
        }
        private static bool CastAgainst(Collider c, Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (c is TerrainCollider t)
            {
                float y = t.transform.position.y + radius;
                // Take a sphere cast whose sphere already reaches the terrain plane at the start,
                // with the origin below the plane's height plus the radius. This returns no hit,
                // while Unity reports such a start overlap at distance 0 with a normal opposite
                // the sweep.
                if (dir.y >= -1e-6f || origin.y < y) return false;
                float dist = (origin.y - y) / -dir.y;
                if (dist > maxDistance) return false;
                var p = origin + dir * dist;
                if (!t.Covers(p)) return false;
                hit = new RaycastHit { m_Collider = c, m_Distance = dist, m_Point = new Vector3(p.x, t.transform.position.y, p.z), m_Normal = Vector3.up };
                return true;
            }
            var centre = c.WorldCenter;
            float r = c.WorldRadius + radius;
            if ((origin - centre).sqrMagnitude < r * r) return false; // starts inside
            if (!RaySphere(origin, dir, centre, r, out float d) || d > maxDistance) return false;
            var point = origin + dir * d;
            var n = (point - centre).normalized;
            hit = new RaycastHit { m_Collider = c, m_Distance = d, m_Point = point - n * radius, m_Normal = n };
            return true;
        }

        /// <summary>Nearest non-negative distance along the ray to the sphere's surface.</summary>
        private static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            var oc = o - c;
            float b = Vector3.Dot(oc, d);
            float cc = oc.sqrMagnitude - r * r;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            float s = (float)Math.Sqrt(disc);
            float t0 = -b - s, t1 = -b + s;
            if (t1 < 0f) return false;
            t = t0 >= 0f ? t0 : 0f;
            return true;
        }
    }
}
