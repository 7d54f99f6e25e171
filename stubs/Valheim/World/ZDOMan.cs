// Stand-in for Valheim's ZDOMan (game assembly): the table of every ZDO by id and by 64 m
// sector (= zone). Creates ZDOs for this session, destroys owned ones (the instance goes with
// it), finds the ZDOs of a block of sectors, scans the world for a prefab in batches, and hands
// ownership to the players near an object (HandOwnershipToPlayers).
using System.Collections.Generic;
using UnityEngine;

public partial class ZDOMan
{
    public static ZDOMan instance;
    public static long s_sessionID;

    /// <summary>Sectors handled per GetAllZDOsWithPrefabIterative call.</summary>
    public const int c_sectorsPerBatch = 16;

    public long m_sessionID;
    public uint m_nextUid = 1u;
    public readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    public readonly Dictionary<Vector2i, List<ZDO>> m_objectsBySector = new Dictionary<Vector2i, List<ZDO>>();

    public ZDOMan(long sessionID)
    {
        m_sessionID = sessionID;
        s_sessionID = sessionID;
        instance = this;
    }

    public static long GetSessionID() => s_sessionID;

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        ZDOID id = new ZDOID(m_sessionID, m_nextUid++);
        while (m_objectsByID.ContainsKey(id)) id = new ZDOID(m_sessionID, m_nextUid++);
        ZDO zdo = CreateNewZDO(id, position, prefabHash);
        zdo.SetOwnerInternal(m_sessionID);
        return zdo;
    }

    /// <summary>Creates a ZDO with a given id (a remote peer's object); it starts without an owner.</summary>
    public ZDO CreateNewZDO(ZDOID uid, Vector3 position, int prefabHash = 0)
    {
        ZDO zdo = new ZDO(uid, position) { m_prefab = prefabHash, m_zdoMan = this };
        m_objectsByID[uid] = zdo;
        AddToSector(zdo, zdo.m_sector);
        return zdo;
    }

    public ZDO GetZDO(ZDOID id)
    {
        if (id.IsNone()) return null;
        return m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;
    }

    /// <summary>Destroys a ZDO this session owns: it leaves every table and its instance is destroyed.</summary>
    public void DestroyZDO(ZDO zdo)
    {
        if (zdo == null || !zdo.IsValid() || !zdo.IsOwner()) return;
        HandleDestroyedZDO(zdo);
    }

    /// <summary>Removes a ZDO whatever its owner (a peer's object leaving with the peer).</summary>
    public void HandleDestroyedZDO(ZDO zdo)
    {
        if (zdo == null || !m_objectsByID.Remove(zdo.m_uid)) return;
        RemoveFromSector(zdo, zdo.m_sector);
        zdo.m_valid = false;
        ZNetScene.instance?.OnZDODestroyed(zdo);
    }

    public void AddToSector(ZDO zdo, Vector2i sector)
    {
        if (!m_objectsBySector.TryGetValue(sector, out List<ZDO> list))
        {
            list = new List<ZDO>();
            m_objectsBySector[sector] = list;
        }
        list.Add(zdo);
    }

    public void RemoveFromSector(ZDO zdo, Vector2i sector)
    {
        if (m_objectsBySector.TryGetValue(sector, out List<ZDO> list))
        {
            list.Remove(zdo);
            if (list.Count == 0) m_objectsBySector.Remove(sector);
        }
    }

    /// <summary>Called by ZDO.SetPosition when the object crossed into another sector.</summary>
    public void ZDOSectorInvalidated(ZDO zdo, Vector2i oldSector)
    {
        if (!zdo.IsValid()) return;
        RemoveFromSector(zdo, oldSector);
        AddToSector(zdo, zdo.m_sector);
    }

    public void FindObjects(Vector2i sector, List<ZDO> objects)
    {
        if (m_objectsBySector.TryGetValue(sector, out List<ZDO> list))
            objects.AddRange(list);
    }

    /// <summary>
    /// Appends the ZDOs of every sector within <paramref name="area"/> sectors of
    /// <paramref name="sector"/> (Chebyshev distance), skipping those nearer than
    /// <paramref name="minDistance"/>.
    /// </summary>
    public void FindSectorObjects(Vector2i sector, int area, int minDistance, List<ZDO> sectorObjects)
    {
        for (int dy = -area; dy <= area; dy++)
        {
            for (int dx = -area; dx <= area; dx++)
            {
                if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dy)) < minDistance) continue;
                FindObjects(new Vector2i(sector.x + dx, sector.y + dy), sectorObjects);
            }
        }
    }

    /// <summary>
    /// Scans the next batch of sectors (sorted by y then x) for ZDOs of the named prefab,
    /// appending them to <paramref name="zdos"/>; <paramref name="index"/> is the cursor.
    /// Returns true once every sector has been scanned.
    /// </summary>
    public bool GetAllZDOsWithPrefabIterative(string prefab, List<ZDO> zdos, ref int index)
    {
        int hash = prefab.GetStableHashCode();
        List<Vector2i> sectors = new List<Vector2i>(m_objectsBySector.Keys);
        sectors.Sort((a, b) => a.y != b.y ? a.y.CompareTo(b.y) : a.x.CompareTo(b.x));
        int end = Mathf.Min(index + c_sectorsPerBatch, sectors.Count);
        for (; index < end; index++)
        {
            foreach (ZDO zdo in m_objectsBySector[sectors[index]])
            {
                if (zdo.GetPrefab() == hash) zdos.Add(zdo);
            }
        }
        return index >= sectors.Count;
    }

    /// <summary>
    /// Ownership follows the players (run by the server each frame): a persistent ZDO inside a
    /// player's active area (the local player for this session, each ready peer for itself) whose
    /// owner has no area over it - nobody, a peer that left, or a session whose player is far
    /// away (a dedicated server has none) - is handed to that player with SetOwner.
    /// </summary>
    public void HandOwnershipToPlayers(int area)
    {
        List<KeyValuePair<long, Vector2i>> players = new List<KeyValuePair<long, Vector2i>>();
        if (Player.m_localPlayer != null)
            players.Add(new KeyValuePair<long, Vector2i>(m_sessionID, ZoneSystem.GetZone(Player.m_localPlayer.transform.position)));
        if (ZNet.instance != null)
            foreach (ZNetPeer peer in ZNet.instance.GetPeers())
                if (peer.IsReady()) players.Add(new KeyValuePair<long, Vector2i>(peer.m_uid, ZoneSystem.GetZone(peer.GetRefPos())));
        List<ZDO> near = new List<ZDO>();
        foreach (KeyValuePair<long, Vector2i> player in players)
        {
            near.Clear();
            FindSectorObjects(player.Value, area, 0, near);
            foreach (ZDO zdo in near)
            {
                long owner = zdo.GetOwner();
                if (!zdo.Persistent || !zdo.IsValid() || owner == player.Key) continue;
                bool ownerNear = false;
                foreach (KeyValuePair<long, Vector2i> other in players)
                    ownerNear |= other.Key == owner && Mathf.Max(Mathf.Abs(other.Value.x - zdo.m_sector.x), Mathf.Abs(other.Value.y - zdo.m_sector.y)) <= area;
                if (!ownerNear) zdo.SetOwner(player.Key);
            }
        }
    }

    /// <summary>Every ZDO, in id order (for host listings).</summary>
    public List<ZDO> GetAllZDOs()
    {
        List<ZDO> all = new List<ZDO>(m_objectsByID.Values);
        all.Sort((a, b) => a.m_uid.CompareTo(b.m_uid));
        return all;
    }
}
