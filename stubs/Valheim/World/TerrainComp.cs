// Stand-in for Valheim's TerrainComp (game assembly): the terrain compiler of one zone (prefab
// _TerrainCompiler, placed at the zone centre). It keeps the zone's cultivated cells (one per
// metre, 64 x 64) and saves them in its ZDO under ZDOVars.s_TCData as a compressed ZPackage:
// int version, int operation count, int cell count, then one bool per cell. Awake binds it to the
// zone's heightmap - when the heightmap is not built yet the compiler stays uninitialized (the
// game's load race). A second compiler waking in a zone that has one: the one holding fewer
// operations is destroyed (a tie destroys the registered one). Operations arrive through the
// "ApplyOperation" RPC (a ZPackage: Vector3 centre, float radius, int operation) on the owner.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class TerrainComp : MonoBehaviour
{
    public const int c_version = 1;
    public const int c_opCultivate = 1;

    public static readonly List<TerrainComp> s_instances = new List<TerrainComp>();

    public int m_width = 64;
    public ZNetView m_nview;
    public Heightmap m_hmap;
    public bool m_initialized;
    public int m_operations;
    public bool[] m_cultivated;
    public uint m_lastDataRevision = uint.MaxValue;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null) return;
        m_hmap = Heightmap.FindHeightmap(transform.position);
        if (m_hmap == null) return;

        TerrainComp existing = FindTerrainCompiler(transform.position);
        if (existing != null && existing != this)
        {
            int existingOps = OperationsIn(existing.m_nview != null ? existing.m_nview.GetZDO() : null);
            int ourOps = OperationsIn(m_nview.GetZDO());
            if (existingOps <= ourOps)
            {
                s_instances.Remove(existing);
                ZNetScene.instance.Destroy(existing.gameObject);
            }
            else
            {
                ZNetScene.instance.Destroy(gameObject);
                return;
            }
        }

        s_instances.Add(this);
        m_nview.Register<ZPackage>("ApplyOperation", RPC_ApplyOperation);
        Initialize();
        CheckLoad();
    }

    public void OnDestroy()
    {
        s_instances.Remove(this);
    }

    public void Update()
    {
        if (m_initialized && m_nview != null && m_nview.IsValid()) CheckLoad();
    }

    /// <summary>Allocates the cells and marks the compiler ready.</summary>
    public void Initialize()
    {
        if (m_cultivated == null || m_cultivated.Length != m_width * m_width) m_cultivated = new bool[m_width * m_width];
        m_initialized = true;
    }

    /// <summary>Reloads the cells when the ZDO's data changed, and lets the heightmap re-read them.</summary>
    public void CheckLoad()
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        ZDO zdo = m_nview.GetZDO();
        if (zdo.DataRevision == m_lastDataRevision) return;
        m_lastDataRevision = zdo.DataRevision;
        Load();
        if (m_hmap != null) m_hmap.Poke(false);
    }

    public void Load()
    {
        if (m_cultivated == null) Initialize();
        for (int i = 0; i < m_cultivated.Length; i++) m_cultivated[i] = false;
        m_operations = 0;
        byte[] data = m_nview.GetZDO().GetByteArray(ZDOVars.s_TCData);
        if (data == null) return;
        ZPackage pkg = new ZPackage(Utils.Decompress(data));
        int version = pkg.ReadInt();
        if (version != c_version) return;
        m_operations = pkg.ReadInt();
        int cells = pkg.ReadInt();
        for (int i = 0; i < cells; i++)
        {
            bool cultivated = pkg.ReadBool();
            if (i < m_cultivated.Length) m_cultivated[i] = cultivated;
        }
    }

    public void Save()
    {
        ZPackage pkg = new ZPackage();
        pkg.Write(c_version);
        pkg.Write(m_operations);
        pkg.Write(m_cultivated.Length);
        foreach (bool cultivated in m_cultivated) pkg.Write(cultivated);
        ZDO zdo = m_nview.GetZDO();
        zdo.Set(ZDOVars.s_TCData, Utils.Compress(pkg.GetArray()));
        m_lastDataRevision = zdo.DataRevision;
    }

    /// <summary>Applies one terrain operation (owner only), saves, and queues a heightmap rebuild.</summary>
    public void RPC_ApplyOperation(long sender, ZPackage pkg)
    {
        if (!m_initialized || m_nview == null || !m_nview.IsOwner()) return;
        Vector3 centre = pkg.ReadVector3();
        float radius = pkg.ReadSingle();
        int operation = pkg.ReadInt();
        bool value = operation == c_opCultivate;
        Vector3 corner = transform.position - new Vector3(m_width * 0.5f, 0f, m_width * 0.5f);
        for (int y = 0; y < m_width; y++)
        {
            for (int x = 0; x < m_width; x++)
            {
                float dx = corner.x + x + 0.5f - centre.x;
                float dz = corner.z + y + 0.5f - centre.z;
                if (dx * dx + dz * dz <= radius * radius) m_cultivated[y * m_width + x] = value;
            }
        }
        m_operations++;
        Save();
        if (m_hmap != null) m_hmap.Poke(true);
    }

    /// <summary>The operation count stored in a compiler ZDO's terrain data (0 without data).</summary>
    public static int OperationsIn(ZDO zdo)
    {
        byte[] data = zdo?.GetByteArray(ZDOVars.s_TCData);
        if (data == null) return 0;
        ZPackage pkg = new ZPackage(Utils.Decompress(data));
        pkg.ReadInt();
        return pkg.ReadInt();
    }

    /// <summary>The registered compiler of the zone containing pos.</summary>
    public static TerrainComp FindTerrainCompiler(Vector3 pos)
    {
        Vector2i zone = ZoneSystem.GetZone(pos);
        foreach (TerrainComp comp in s_instances)
        {
            if (comp != null && ZoneSystem.GetZone(comp.transform.position) == zone) return comp;
        }
        return null;
    }

    /// <summary>The zone's compiler, made from the _TerrainCompiler prefab when it has none (needs the zone's heightmap).</summary>
    public static TerrainComp FindOrCreateTerrainCompiler(Vector3 pos)
    {
        TerrainComp comp = FindTerrainCompiler(pos);
        if (comp != null) return comp;
        if (Heightmap.FindHeightmap(pos) == null || ZNetScene.instance == null) return null;
        GameObject prefab = ZNetScene.instance.GetPrefab("_TerrainCompiler");
        if (prefab == null) return null;
        GameObject go = Object.Instantiate(prefab, ZoneSystem.GetZonePos(ZoneSystem.GetZone(pos)), Quaternion.identity);
        comp = go.GetComponent<TerrainComp>();
        return comp != null && comp.m_initialized ? comp : null;
    }

    /// <summary>
    /// Host hook: cultivates the ground within radius of centre, as the Cultivator does - an
    /// ApplyOperation on the compiler of every zone the circle touches (a zone without a built
    /// heightmap is skipped).
    /// </summary>
    public static void Cultivate(Vector3 centre, float radius)
    {
        Vector2i lo = ZoneSystem.GetZone(centre - new Vector3(radius, 0f, radius));
        Vector2i hi = ZoneSystem.GetZone(centre + new Vector3(radius, 0f, radius));
        for (int y = lo.y; y <= hi.y; y++)
        {
            for (int x = lo.x; x <= hi.x; x++)
            {
                TerrainComp comp = FindOrCreateTerrainCompiler(ZoneSystem.GetZonePos(new Vector2i(x, y)));
                if (comp == null || comp.m_nview == null || !comp.m_nview.IsValid()) continue;
                ZPackage op = new ZPackage();
                op.Write(centre);
                op.Write(radius);
                op.Write(c_opCultivate);
                comp.m_nview.InvokeRPC("ApplyOperation", op);
            }
        }
    }
}
