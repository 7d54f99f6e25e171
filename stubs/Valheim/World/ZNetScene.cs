// Stand-in for Valheim's ZNetScene (game assembly): the prefab registry (m_prefabs, and
// m_namedPrefabs by stable hash of the name, built in Awake) and the bridge between ZDOs and
// instances. Each frame until the network shuts down it drives the zone system: finds the active zones, keeps owned
// instances' positions in their ZDOs (and remote ones' ZDO positions on their transforms),
// removes instances whose ZDO is gone or outside the active zones, creates instances for ZDOs in
// active zones, then lets the zone system build the heightmaps of zones only a poke holds (one
// frame after their objects).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    public Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    /// <summary>Prefab hashes already reported as unknown (logged once each).</summary>
    public HashSet<int> m_reportedMissing = new HashSet<int>();

    private readonly List<ZDO> m_tempZDOs = new List<ZDO>();
    private readonly List<ZNetView> m_tempViews = new List<ZNetView>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs)
        {
            if (prefab == null) continue;
            m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        }
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    // ---- registry ----
    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());

    public GameObject GetPrefab(int hash)
    {
        return m_namedPrefabs.TryGetValue(hash, out GameObject prefab) && prefab != null ? prefab : null;
    }

    // ---- instances ----
    public void AddInstance(ZDO zdo, ZNetView nview) => m_instances[zdo] = nview;

    public void RemoveInstance(ZNetView nview)
    {
        ZDO zdo = nview.GetZDO();
        if (zdo != null && m_instances.TryGetValue(zdo, out ZNetView current) && current == nview)
            m_instances.Remove(zdo);
    }

    public GameObject FindInstance(ZDO zdo)
    {
        if (zdo == null) return null;
        return m_instances.TryGetValue(zdo, out ZNetView nview) && nview != null ? nview.gameObject : null;
    }

    public GameObject FindInstance(ZDOID id)
    {
        ZDO zdo = ZDOMan.instance != null ? ZDOMan.instance.GetZDO(id) : null;
        return FindInstance(zdo);
    }

    public bool HaveInstance(ZDO zdo) => FindInstance(zdo) != null;

    /// <summary>
    /// Destroys a networked instance: when this session owns its ZDO (or nobody does) the ZDO is
    /// destroyed with it; otherwise only this machine's GameObject goes.
    /// </summary>
    public void Destroy(GameObject go)
    {
        if (go == null) return;
        ZNetView nview = go.GetComponent<ZNetView>();
        if (nview != null && nview.GetZDO() != null)
        {
            ZDO zdo = nview.GetZDO();
            if (zdo.IsValid() && (zdo.IsOwner() || !zdo.HasOwner()))
            {
                zdo.SetOwner(ZDOMan.GetSessionID());
                if (zdo.IsOwner()) ZDOMan.instance.DestroyZDO(zdo);
            }
            nview.ResetZDO();
            m_instances.Remove(zdo);
        }
        Object.Destroy(go);
    }

    /// <summary>Called by ZDOMan when a ZDO is destroyed: its instance goes too.</summary>
    public void OnZDODestroyed(ZDO zdo)
    {
        if (m_instances.TryGetValue(zdo, out ZNetView nview))
        {
            m_instances.Remove(zdo);
            if (nview != null)
            {
                nview.ResetZDO();
                Object.Destroy(nview.gameObject);
            }
        }
    }

    /// <summary>Destroys every instance (world shutdown).</summary>
    public void DestroyAllInstances()
    {
        foreach (ZNetView nview in new List<ZNetView>(m_instances.Values))
            if (nview != null) Object.Destroy(nview.gameObject);
        m_instances.Clear();
    }

    /// <summary>
    /// True when the zone of point and its 8 neighbours are active, have their heightmap, and
    /// every ZDO in them has an instance.
    /// </summary>
    public bool IsAreaReady(Vector3 point)
    {
        ZoneSystem zones = ZoneSystem.instance;
        if (zones == null || ZDOMan.instance == null) return false;
        Vector2i centre = ZoneSystem.GetZone(point);
        for (int dy = -1; dy <= 1; dy++)
        {
            for (int dx = -1; dx <= 1; dx++)
            {
                Vector2i zone = new Vector2i(centre.x + dx, centre.y + dy);
                if (!zones.IsZoneLoaded(zone)) return false;
                m_tempZDOs.Clear();
                ZDOMan.instance.FindObjects(zone, m_tempZDOs);
                foreach (ZDO zdo in m_tempZDOs)
                {
                    if (ShouldInstantiate(zdo) && !HaveInstance(zdo)) return false;
                }
            }
        }
        return true;
    }

    // ---- per frame ----
    public void Update()
    {
        ZoneSystem zones = ZoneSystem.instance;
        // Once the network is shut down (quitting), nothing is instantiated again.
        if (zones == null || ZDOMan.instance == null || (ZNet.instance != null && ZNet.instance.m_shutdown)) return;
        zones.UpdateActiveZones();
        SyncAndRemoveInstances(zones);
        CreateObjects(zones);
        zones.UpdateHeightmaps();
    }

    private void SyncAndRemoveInstances(ZoneSystem zones)
    {
        m_tempViews.Clear();
        m_tempViews.AddRange(m_instances.Values);
        foreach (ZNetView nview in m_tempViews)
        {
            if (nview == null)
            {
                continue;
            }
            ZDO zdo = nview.GetZDO();
            if (zdo == null) continue;
            if (!zdo.IsValid())
            {
                m_instances.Remove(zdo);
                Object.Destroy(nview.gameObject);
                continue;
            }
            if (zdo.IsOwner())
            {
                zdo.SetPosition(nview.transform.position);
                zdo.SetRotation(nview.transform.rotation);
            }
            else if (nview.transform.position != zdo.GetPosition())
            {
                nview.transform.position = zdo.GetPosition();
            }
            if (!zones.IsActiveZone(zdo.GetSector()))
            {
                m_instances.Remove(zdo);
                nview.ResetZDO();
                if (!zdo.Persistent && zdo.IsOwner()) ZDOMan.instance.HandleDestroyedZDO(zdo);
                Object.Destroy(nview.gameObject);
            }
        }
        // Entries whose instance was destroyed by other means.
        List<ZDO> dead = null;
        foreach (KeyValuePair<ZDO, ZNetView> kv in m_instances)
            if (kv.Value == null) (dead ??= new List<ZDO>()).Add(kv.Key);
        if (dead != null) foreach (ZDO zdo in dead) m_instances.Remove(zdo);
    }

    private void CreateObjects(ZoneSystem zones)
    {
        foreach (Vector2i zone in zones.GetActiveZones())
        {
            m_tempZDOs.Clear();
            ZDOMan.instance.FindObjects(zone, m_tempZDOs);
            foreach (ZDO zdo in m_tempZDOs)
            {
                if (!ShouldInstantiate(zdo) || HaveInstance(zdo)) continue;
                CreateObject(zdo);
            }
        }
    }

    /// <summary>ZDOs with a known prefab get instances; unknown prefabs are reported once.</summary>
    public bool ShouldInstantiate(ZDO zdo)
    {
        if (zdo == null || !zdo.IsValid()) return false;
        if (GetPrefab(zdo.GetPrefab()) != null) return true;
        if (m_reportedMissing.Add(zdo.GetPrefab()))
            Debug.LogWarning("ZNetScene: no prefab with hash " + zdo.GetPrefab() + " for ZDO " + zdo.m_uid);
        return false;
    }

    /// <summary>Makes the instance of a ZDO: its prefab at the ZDO's position and rotation.</summary>
    public GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = GetPrefab(zdo.GetPrefab());
        if (prefab == null) return null;
        ZNetView.m_initZDO = zdo;
        GameObject go;
        try
        {
            go = Object.Instantiate(prefab, zdo.GetPosition(), zdo.GetRotation());
        }
        finally
        {
            ZNetView.m_initZDO = null;
        }
        ZNetView nview = go != null ? go.GetComponent<ZNetView>() : null;
        if (nview == null || nview.GetZDO() != zdo)
        {
            // A prefab without a net view cannot hold the ZDO; drop the instance.
            if (go != null) Object.Destroy(go);
            return null;
        }
        return go;
    }
}
