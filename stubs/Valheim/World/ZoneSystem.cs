// Stand-in for Valheim's ZoneSystem (game assembly): the world in 64 m zones. Zone (x, y) is
// centred at (x*64, 0, y*64) and covers 32 m either side. Active zones are those within
// m_activeArea (2) zones of the local player and of every connected peer, plus every zone poked
// (PokeLocalZone) in the last m_pokeSeconds seconds. ZNetScene drives it each frame:
// UpdateActiveZones, which builds the heightmap of a zone near the player or a peer before its
// objects wake, then instances, then UpdateHeightmaps, which builds the heightmap of a zone that
// only a poke holds one frame after it became active (after its objects: the force-load race)
// and removes those of inactive zones.
// Also holds the global keys.
using System.Collections.Generic;
using UnityEngine;

public partial class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    public const float c_zoneSize = 64f;
    public int m_activeArea = 2;
    public float m_pokeSeconds = 3f;

    public HashSet<string> m_globalKeys = new HashSet<string>();

    /// <summary>Active zone -> the frame it became active.</summary>
    public Dictionary<Vector2i, int> m_activeZones = new Dictionary<Vector2i, int>();
    /// <summary>Zone -> the Time.time it was last poked.</summary>
    public Dictionary<Vector2i, float> m_pokedZones = new Dictionary<Vector2i, float>();
    /// <summary>Zone -> its built heightmap.</summary>
    public Dictionary<Vector2i, Heightmap> m_zoneHeightmaps = new Dictionary<Vector2i, Heightmap>();

    public void Awake()
    {
        instance = this;
    }

    public void OnDestroy()
    {
        if (instance != this) return;
        foreach (Heightmap hm in m_zoneHeightmaps.Values)
            if (hm != null) Object.Destroy(hm.gameObject);
        m_zoneHeightmaps.Clear();
        instance = null;
    }

    // ---- zone maths ----
    public static Vector2i GetZone(Vector3 point)
    {
        int x = Mathf.FloorToInt((point.x + c_zoneSize * 0.5f) / c_zoneSize);
        int y = Mathf.FloorToInt((point.z + c_zoneSize * 0.5f) / c_zoneSize);
        return new Vector2i(x, y);
    }

    public static Vector3 GetZonePos(Vector2i id) => new Vector3(id.x * c_zoneSize, 0f, id.y * c_zoneSize);

    // ---- activity ----
    public void PokeLocalZone(Vector2i zone)
    {
        m_pokedZones[zone] = Time.time;
    }

    public bool IsActiveZone(Vector2i zone) => m_activeZones.ContainsKey(zone);

    /// <summary>Active and its heightmap is built.</summary>
    public bool IsZoneLoaded(Vector2i zone) => IsActiveZone(zone) && m_zoneHeightmaps.TryGetValue(zone, out Heightmap hm) && hm != null;

    public IEnumerable<Vector2i> GetActiveZones() => new List<Vector2i>(m_activeZones.Keys);

    /// <summary>Recomputes the active zones from the local player, the peers and recent pokes.</summary>
    public void UpdateActiveZones()
    {
        HashSet<Vector2i> wanted = new HashSet<Vector2i>();
        if (Player.m_localPlayer != null) AddArea(wanted, GetZone(Player.m_localPlayer.transform.position), m_activeArea);
        if (ZNet.instance != null)
        {
            foreach (ZNetPeer peer in ZNet.instance.GetPeers())
                if (peer.IsReady()) AddArea(wanted, GetZone(peer.GetRefPos()), m_activeArea);
        }
        foreach (Vector2i zone in wanted)
            if (!m_zoneHeightmaps.ContainsKey(zone)) m_zoneHeightmaps[zone] = Heightmap.CreateZoneHeightmap(zone);
        List<Vector2i> expired = new List<Vector2i>();
        foreach (KeyValuePair<Vector2i, float> poke in m_pokedZones)
        {
            if (Time.time - poke.Value <= m_pokeSeconds) wanted.Add(poke.Key);
            else expired.Add(poke.Key);
        }
        foreach (Vector2i zone in expired) m_pokedZones.Remove(zone);

        foreach (Vector2i zone in new List<Vector2i>(m_activeZones.Keys))
            if (!wanted.Contains(zone)) m_activeZones.Remove(zone);
        foreach (Vector2i zone in wanted)
            if (!m_activeZones.ContainsKey(zone)) m_activeZones[zone] = Time.frameCount;
    }

    private static void AddArea(HashSet<Vector2i> into, Vector2i centre, int area)
    {
        for (int dy = -area; dy <= area; dy++)
            for (int dx = -area; dx <= area; dx++)
                into.Add(new Vector2i(centre.x + dx, centre.y + dy));
    }

    /// <summary>Builds heightmaps for zones active since an earlier frame; removes those of inactive zones.</summary>
    public void UpdateHeightmaps()
    {
        foreach (Vector2i zone in new List<Vector2i>(m_zoneHeightmaps.Keys))
        {
            Heightmap hm = m_zoneHeightmaps[zone];
            if (hm == null || !m_activeZones.ContainsKey(zone))
            {
                m_zoneHeightmaps.Remove(zone);
                if (hm != null) Object.Destroy(hm.gameObject);
            }
        }
        foreach (KeyValuePair<Vector2i, int> zone in m_activeZones)
        {
            if (zone.Value >= Time.frameCount || m_zoneHeightmaps.ContainsKey(zone.Key)) continue;
            m_zoneHeightmaps[zone.Key] = Heightmap.CreateZoneHeightmap(zone.Key);
        }
    }

    // ---- ground ----
    /// <summary>The ground height under point: the zone's heightmap, else the generated ground.</summary>
    public float GetGroundHeight(Vector3 point)
    {
        if (Heightmap.GetHeight(point, out float height)) return height;
        return WorldGenerator.instance.GetHeight(point.x, point.z);
    }

    // ---- global keys ----
    public bool GetGlobalKey(string name) => !string.IsNullOrEmpty(name) && m_globalKeys.Contains(name.ToLowerInvariant());
}
