// Stand-in for Valheim's Plant (game assembly): a sapling that checks its growing conditions
// (biome, cultivated ground, roof, space, heat/cold, attach), and once healthy and older than its
// own grow time becomes one of its grown prefabs.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Plant : MonoBehaviour, Hoverable
{
    public enum Status
    {
        Healthy = 0,
        NoSun = 1,
        NotEnoughSpace = 2,
        WrongBiome = 3,
        NotCultivated = 4,
        NoAttachPiece = 5,
        TooHot = 6,
        TooCold = 7,
    }

    public static readonly int s_plantTimeKey = ZDOVars.s_plantTime;

    // Seconds between growth checks.
    public const float c_updateInterval = 10f;

    public new string m_name = "Plant";
    public float m_growTime = 10f;
    public float m_growTimeMax = 2000f;
    public GameObject[] m_grownPrefabs = new GameObject[0];
    public float m_minScale = 1f;
    public float m_maxScale = 1f;
    public float m_growRadius = 1f;
    public bool m_needCultivatedGround;
    public bool m_tolerateHeat;
    public bool m_tolerateCold;
    public float m_attachDistance;
    public GameObject m_healthy;
    public GameObject m_unhealthy;
    public Heightmap.Biome m_biome;
    public EffectList m_growEffect = new EffectList();

    public Status m_status;
    public ZNetView m_nview;
    public float m_updateTime;

    public static int m_spaceMask;
    public static int m_roofMask;
    public static int m_pieceMask;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || !m_nview.IsValid())
        {
            return;
        }
        if (m_spaceMask == 0)
        {
            m_spaceMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid");
            m_roofMask = LayerMask.GetMask("Default", "static_solid", "piece");
            m_pieceMask = LayerMask.GetMask("piece");
        }
        // The first check comes a random part of an interval in, so plants do not all check at
        // once.
        m_updateTime = Time.time - UnityEngine.Random.Range(0f, c_updateInterval);
        if (m_nview.IsOwner() && m_nview.GetZDO().GetLong(s_plantTimeKey, 0L) == 0L)
        {
            m_nview.GetZDO().Set(s_plantTimeKey, ZNet.instance.GetTime().Ticks);
        }
    }

    public void Update()
    {
        if (m_nview == null || !m_nview.IsValid() || Time.time - m_updateTime < c_updateInterval)
        {
            return;
        }
        m_updateTime = Time.time;
        double timeSincePlanted = TimeSincePlanted();
        UpdateHealth(timeSincePlanted);
        float growTime = GetGrowTime();
        if (m_healthy != null) m_healthy.SetActive(m_status == Status.Healthy);
        if (m_unhealthy != null) m_unhealthy.SetActive(m_status != Status.Healthy);
        if (m_nview.IsOwner() && timeSincePlanted > growTime)
        {
            Grow();
        }
    }

    public Status GetStatus() => m_status;

    // Seconds since the plant was put in the ground, on the network clock.
    public double TimeSincePlanted()
    {
        if (m_nview == null || !m_nview.IsValid() || ZNet.instance == null)
        {
            return 0.0;
        }
        DateTime now = ZNet.instance.GetTime();
        DateTime planted = new DateTime(m_nview.GetZDO().GetLong(s_plantTimeKey, now.Ticks));
        return (now - planted).TotalSeconds;
    }

    // Between m_growTime and m_growTimeMax, fixed per plant by a seed from its ZDO id.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetGrowTime()
    {
        int seed = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid.ToString().GetStableHashCode() : GetInstanceID();
        double t = new System.Random(seed).NextDouble();
        return Mathf.Lerp(m_growTime, m_growTimeMax, (float)t);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHealth(double timeSincePlanted)
    {
        Vector3 pos = transform.position;
        Heightmap heightmap = Heightmap.FindHeightmap(pos);
        Heightmap.Biome biome = heightmap != null ? heightmap.GetBiome(pos) : Heightmap.Biome.None;
        bool sheltered = ShieldGenerator.IsInsideShield(pos);
        if ((biome & m_biome) == 0)
        {
            m_status = Status.WrongBiome;
        }
        else if (m_needCultivatedGround && (heightmap == null || !heightmap.IsCultivated(pos)))
        {
            m_status = Status.NotCultivated;
        }
        else if (HaveRoof())
        {
            m_status = Status.NoSun;
        }
        else if (!HaveGrowSpace())
        {
            m_status = Status.NotEnoughSpace;
        }
        else if (biome == Heightmap.Biome.AshLands && !m_tolerateHeat && !sheltered)
        {
            m_status = Status.TooHot;
        }
        else if ((biome == Heightmap.Biome.Mountain || biome == Heightmap.Biome.DeepNorth) && !m_tolerateCold && !sheltered)
        {
            m_status = Status.TooCold;
        }
        else if (m_attachDistance > 0f && !HaveAttachPiece())
        {
            m_status = Status.NoAttachPiece;
        }
        else
        {
            m_status = Status.Healthy;
        }
    }

    private bool IsOwnCollider(Collider collider)
    {
        return collider.transform == transform || collider.transform.IsChildOf(transform);
    }

    // A roof is any solid collider straight above the plant.
    public bool HaveRoof()
    {
        Vector3 start = transform.position + Vector3.up * 0.5f;
        return Physics.Raycast(start, Vector3.up, out RaycastHit hit, 100f, m_roofMask) && !IsOwnCollider(hit.collider);
    }

    // No other collider within the grow radius, except plants that are not healthy.
    public bool HaveGrowSpace()
    {
        Collider[] hits = Physics.OverlapSphere(transform.position, m_growRadius, m_spaceMask);
        foreach (Collider hit in hits)
        {
            if (hit == null || IsOwnCollider(hit))
            {
                continue;
            }
            Plant other = hit.GetComponentInParent<Plant>();
            if (other == null || (other != this && other.GetStatus() == Status.Healthy))
            {
                return false;
            }
        }
        return true;
    }

    public bool HaveAttachPiece()
    {
        Collider[] hits = Physics.OverlapSphere(transform.position, m_attachDistance, m_pieceMask);
        foreach (Collider hit in hits)
        {
            if (hit != null && !IsOwnCollider(hit) && hit.GetComponentInParent<Piece>() != null)
            {
                return true;
            }
        }
        return false;
    }

    // Replaces the plant with one of its grown prefabs; null when it cannot grow.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject Grow()
    {
        if (m_status != Status.Healthy || m_grownPrefabs == null || m_grownPrefabs.Length == 0)
        {
            return null;
        }
        GameObject prefab = m_grownPrefabs[UnityEngine.Random.Range(0, m_grownPrefabs.Length)];
        Vector3 pos = transform.position;
        Quaternion rot = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
        GameObject grown = UnityEngine.Object.Instantiate(prefab, pos, rot);
        float scale = UnityEngine.Random.Range(m_minScale, m_maxScale);
        grown.transform.localScale = prefab.transform.localScale * scale;
        m_growEffect.Create(pos, rot, null, scale, -1, default(ZDOID));
        Destroy();
        return grown;
    }

    public void Destroy()
    {
        if (m_nview != null && m_nview.IsValid())
        {
            if (!m_nview.IsOwner())
            {
                m_nview.ClaimOwnership();
            }
            ZNetScene.instance.Destroy(gameObject);
        }
    }

    public string GetStatusText()
    {
        switch (m_status)
        {
            case Status.Healthy: return "$piece_plant_healthy";
            case Status.NoSun: return "$piece_plant_nosun";
            case Status.NotEnoughSpace: return "$piece_plant_nospace";
            case Status.WrongBiome: return "$piece_plant_wrongbiome";
            case Status.NotCultivated: return "$piece_plant_notcultivated";
            case Status.NoAttachPiece: return "$piece_plant_nowall";
            case Status.TooHot: return "$piece_plant_toohot";
            case Status.TooCold: return "$piece_plant_toocold";
            default: return "";
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        return Localization.instance.Localize(m_name + " ( " + GetStatusText() + " )");
    }
}
