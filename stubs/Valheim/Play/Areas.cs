// Stand-in for Valheim's PrivateArea, Location, ShieldGenerator, CraftingStation and
// StationExtension (game assembly): wards that refuse building to outsiders, no-build
// locations, shield domes, the workbench and its extensions with their connection beam.
using System.Collections.Generic;
using UnityEngine;

public partial class PrivateArea : MonoBehaviour, Hoverable, Interactable
{
    public static readonly List<PrivateArea> m_allAreas = new List<PrivateArea>();
    public static readonly int s_enabledKey = "enabled".GetStableHashCode();

    public new string m_name = "Guard stone";
    public float m_radius = 32f;
    public ZNetView m_nview;
    public Piece m_piece;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        m_allAreas.Add(this);
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner() && !m_nview.GetZDO().GetBool(s_enabledKey, false))
        {
            m_nview.GetZDO().Set(s_enabledKey, true);
        }
    }

    public void OnDestroy()
    {
        m_allAreas.Remove(this);
    }

    public bool IsEnabled() => m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetBool(s_enabledKey, false);

    public bool IsInside(Vector3 point, float radius)
    {
        Vector3 offset = point - transform.position;
        offset.y = 0f;
        return offset.magnitude < m_radius + radius;
    }

    // Only the ward's creator may build here.
    public bool IsPermitted(long playerID) => m_piece != null && m_piece.GetCreator() == playerID && playerID != 0L;

    // False when the point lies in an enabled ward the local player is not permitted in.
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        // The flash and wardCheck arguments are ignored here. The game's own CheckAccess flashes
        // the refusing ward's shield when flash is true.
        long playerID = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerID() : 0L;
        bool access = true;
        foreach (PrivateArea area in m_allAreas)
        {
            if (area == null || !area.IsEnabled() || !area.IsInside(point, radius))
            {
                continue;
            }
            if (area.IsPermitted(playerID))
            {
                continue;
            }
            access = false;
        }
        return access;
    }

    public string GetHoverText()
    {
        return Localization.instance.Localize(m_name + (IsEnabled() ? " ( $piece_guardstone_active )" : " ( $piece_guardstone_inactive )"));
    }

    public bool Interact(Humanoid human, bool hold, bool alt)
    {
        if (hold || m_nview == null || !m_nview.IsValid())
        {
            return false;
        }
        Player player = human as Player;
        if (player == null || m_piece == null || m_piece.GetCreator() != player.GetPlayerID())
        {
            return false;
        }
        m_nview.GetZDO().Set(s_enabledKey, !IsEnabled());
        return true;
    }
}

public partial class Location : MonoBehaviour
{
    public static readonly List<Location> s_allLocations = new List<Location>();

    public bool m_noBuild = true;
    public float m_exteriorRadius = 20f;

    public void Awake()
    {
        s_allLocations.Add(this);
    }

    public void OnDestroy()
    {
        s_allLocations.Remove(this);
    }

    public bool IsInside(Vector3 point, float radius)
    {
        Vector3 offset = point - transform.position;
        offset.y = 0f;
        return offset.magnitude < m_exteriorRadius + radius;
    }

    public static bool IsInsideNoBuildLocation(Vector3 point)
    {
        foreach (Location location in s_allLocations)
        {
            if (location != null && location.m_noBuild && location.IsInside(point, 0f))
            {
                return true;
            }
        }
        return false;
    }
}

public partial class ShieldGenerator : MonoBehaviour
{
    public static readonly List<ShieldGenerator> m_instances = new List<ShieldGenerator>();

    public float m_radius = 30f;

    public void Awake()
    {
        m_instances.Add(this);
    }

    public void OnDestroy()
    {
        m_instances.Remove(this);
    }

    public static bool IsInsideShield(Vector3 point)
    {
        foreach (ShieldGenerator shield in m_instances)
        {
            if (shield != null && shield.enabled && Vector3.Distance(shield.transform.position, point) < shield.m_radius)
            {
                return true;
            }
        }
        return false;
    }
}

public partial class CraftingStation : MonoBehaviour, Hoverable
{
    public static readonly List<CraftingStation> m_allStations = new List<CraftingStation>();

    public new string m_name = "";
    public float m_rangeBuild = 20f;
    public readonly List<StationExtension> m_attachedExtensions = new List<StationExtension>();
    public ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        // The template under the prefab holder is not a station in the world.
        if (gameObject.activeInHierarchy)
        {
            m_allStations.Add(this);
        }
    }

    public void OnDestroy()
    {
        m_allStations.Remove(this);
    }

    public int GetLevel() => 1 + m_attachedExtensions.Count;

    public bool InUseDistance(Vector3 point) => Vector3.Distance(transform.position, point) < m_rangeBuild;

    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        foreach (CraftingStation station in m_allStations)
        {
            if (station != null && station.m_name == name && station.InUseDistance(point))
            {
                return station;
            }
        }
        return null;
    }

    public static CraftingStation FindClosestStationInRange(string name, Vector3 point, float range)
    {
        CraftingStation best = null;
        float bestDistance = range;
        foreach (CraftingStation station in m_allStations)
        {
            if (station == null || station.m_name != name)
            {
                continue;
            }
            float distance = Vector3.Distance(station.transform.position, point);
            if (distance <= bestDistance)
            {
                bestDistance = distance;
                best = station;
            }
        }
        return best;
    }

    public string GetHoverText() => Localization.instance.Localize(m_name + " ( $msg_level " + GetLevel() + " )");
}

public partial class StationExtension : MonoBehaviour, Hoverable
{
    public CraftingStation m_craftingStation;
    public float m_maxStationDistance = 5f;
    public GameObject m_connectionPrefab;
    public Vector3 m_connectionOffset = new Vector3(0f, 0f, 0f);

    public GameObject m_connection;
    public CraftingStation m_attachedStation;

    public void Start()
    {
        if (m_craftingStation == null)
        {
            return;
        }
        m_attachedStation = CraftingStation.FindClosestStationInRange(m_craftingStation.m_name, transform.position, m_maxStationDistance);
        if (m_attachedStation != null && !m_attachedStation.m_attachedExtensions.Contains(this))
        {
            m_attachedStation.m_attachedExtensions.Add(this);
        }
    }

    public void Update()
    {
        if (m_attachedStation == null)
        {
            StopConnectionEffect();
            return;
        }
        StartConnectionEffect(m_attachedStation.transform.position + Vector3.up);
    }

    public void OnDestroy()
    {
        if (m_attachedStation != null)
        {
            m_attachedStation.m_attachedExtensions.Remove(this);
        }
        StopConnectionEffect();
    }

    // A beam from this extension to the station, stretched along its forward axis.
    public void StartConnectionEffect(Vector3 targetPos)
    {
        if (m_connectionPrefab == null)
        {
            return;
        }
        Vector3 start = transform.position + m_connectionOffset;
        Vector3 delta = targetPos - start;
        if (delta.sqrMagnitude < 0.0001f)
        {
            return;
        }
        if (m_connection == null)
        {
            m_connection = UnityEngine.Object.Instantiate(m_connectionPrefab, start, Quaternion.identity);
        }
        m_connection.transform.position = start;
        m_connection.transform.rotation = Quaternion.LookRotation(delta.normalized);
        m_connection.transform.localScale = new Vector3(1f, 1f, delta.magnitude);
    }

    public void StopConnectionEffect()
    {
        if (m_connection != null)
        {
            UnityEngine.Object.Destroy(m_connection);
            m_connection = null;
        }
    }

    public string GetHoverText()
    {
        Piece piece = GetComponent<Piece>();
        return Localization.instance.Localize(piece != null ? piece.m_name : name);
    }
}
