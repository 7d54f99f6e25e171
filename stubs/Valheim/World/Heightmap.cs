// Stand-in for Valheim's Heightmap (game assembly): the ground of one 64 m zone, built by the
// zone system before the objects of a zone near a player or peer, one frame after them where only
// a poke holds the zone. Flat ground from WorldGenerator (y = 0), one cell per metre; cultivated
// cells come from the zone's TerrainComp and are re-read when the
// heightmap is poked (a queued rebuild runs on its next Update). Carries a TerrainCollider (layer
// "terrain") so raycasts hit the ground. Biome enum (flags) and lookups by position.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Mistlands = 512,
    }

    public static readonly List<Heightmap> s_heightmaps = new List<Heightmap>();

    public int m_width = 64;
    public float m_scale = 1f;
    public float[] m_heights;
    public bool[] m_cultivated;
    public bool m_dirty;
    public bool m_built;

    public void Awake()
    {
        if (!s_heightmaps.Contains(this)) s_heightmaps.Add(this);
    }

    public void OnDestroy()
    {
        s_heightmaps.Remove(this);
    }

    public void Update()
    {
        if (m_dirty) Regenerate();
    }

    /// <summary>Creates and builds the heightmap object of a zone.</summary>
    public static Heightmap CreateZoneHeightmap(Vector2i zone)
    {
        GameObject go = new GameObject("Terrain " + zone);
        go.layer = LayerMask.NameToLayer("terrain");
        go.transform.position = ZoneSystem.GetZonePos(zone);
        Heightmap hm = go.AddComponent<Heightmap>();
        go.AddComponent<TerrainCollider>().size = new Vector3(hm.m_width * hm.m_scale, 0f, hm.m_width * hm.m_scale);
        hm.Regenerate();
        return hm;
    }

    /// <summary>Rebuilds heights from the generator and the cultivated cells from the zone's terrain compiler.</summary>
    public void Regenerate()
    {
        int verts = m_width + 1;
        if (m_heights == null || m_heights.Length != verts * verts) m_heights = new float[verts * verts];
        if (m_cultivated == null || m_cultivated.Length != m_width * m_width) m_cultivated = new bool[m_width * m_width];
        Vector3 origin = CornerPosition();
        for (int y = 0; y < verts; y++)
            for (int x = 0; x < verts; x++)
                m_heights[y * verts + x] = WorldGenerator.instance.GetHeight(origin.x + x * m_scale, origin.z + y * m_scale);

        TerrainComp comp = TerrainComp.FindTerrainCompiler(transform.position);
        bool[] paint = comp != null && comp.m_initialized ? comp.m_cultivated : null;
        for (int i = 0; i < m_cultivated.Length; i++)
            m_cultivated[i] = paint != null && i < paint.Length && paint[i];
        m_dirty = false;
        m_built = true;
    }

    /// <summary>Queues a rebuild (next Update), or rebuilds now when not delayed.</summary>
    public void Poke(bool delayed)
    {
        if (delayed) m_dirty = true;
        else Regenerate();
    }

    public Vector3 CornerPosition()
    {
        float half = m_width * m_scale * 0.5f;
        return transform.position - new Vector3(half, 0f, half);
    }

    public bool IsPointInside(Vector3 point, float radius = 0f)
    {
        float half = m_width * m_scale * 0.5f;
        Vector3 c = transform.position;
        return point.x + radius >= c.x - half && point.x - radius <= c.x + half
            && point.z + radius >= c.z - half && point.z - radius <= c.z + half;
    }

    /// <summary>The cell under a world point (clamped to this heightmap).</summary>
    public void WorldToCell(Vector3 point, out int x, out int y)
    {
        Vector3 corner = CornerPosition();
        x = Mathf.Clamp(Mathf.FloorToInt((point.x - corner.x) / m_scale), 0, m_width - 1);
        y = Mathf.Clamp(Mathf.FloorToInt((point.z - corner.z) / m_scale), 0, m_width - 1);
    }

    public float GetHeight(Vector3 worldPos)
    {
        Vector3 corner = CornerPosition();
        int verts = m_width + 1;
        int x = Mathf.Clamp(Mathf.RoundToInt((worldPos.x - corner.x) / m_scale), 0, m_width);
        int y = Mathf.Clamp(Mathf.RoundToInt((worldPos.z - corner.z) / m_scale), 0, m_width);
        return transform.position.y + m_heights[y * verts + x];
    }

    public bool IsCultivated(Vector3 worldPos)
    {
        WorldToCell(worldPos, out int x, out int y);
        return m_cultivated[y * m_width + x];
    }

    public Biome GetBiome(Vector3 point) => WorldGenerator.instance.GetBiome(point);

    // ---- static lookups ----
    public static Heightmap FindHeightmap(Vector3 point)
    {
        foreach (Heightmap hm in s_heightmaps)
        {
            if (hm != null && hm.m_built && hm.IsPointInside(point)) return hm;
        }
        return null;
    }

    public static bool GetHeight(Vector3 worldPos, out float height)
    {
        Heightmap hm = FindHeightmap(worldPos);
        if (hm != null)
        {
            height = hm.GetHeight(worldPos);
            return true;
        }
        height = 0f;
        return false;
    }

    /// <summary>True when a heightmap touching the circle has a rebuild queued.</summary>
    public static bool HaveQueuedRebuild(Vector3 point, float radius)
    {
        foreach (Heightmap hm in s_heightmaps)
        {
            if (hm != null && hm.m_dirty && hm.IsPointInside(point, radius)) return true;
        }
        return false;
    }
}
