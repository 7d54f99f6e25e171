// Stand-in for Valheim's Game (game assembly): the running game session - world level, the
// durability and resource rates, and drop scaling.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Game : MonoBehaviour
{
    public static Game instance;

    public static int m_worldLevel = 0;
    public static float m_durabilityRate = 1f;
    public static float m_resourceRate = 1f;

    public bool m_sessionStarted;

    public void Awake()
    {
        instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        m_sessionStarted = true;
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>A drop amount scaled by the resource rate (at least 1 for a positive amount).</summary>
    public int ScaleDrops(GameObject drop, int amount)
    {
        if (amount <= 0) return 0;
        ItemDrop item = drop != null ? drop.GetComponent<ItemDrop>() : null;
        if (item != null && item.m_itemData != null && item.m_itemData.m_shared != null && item.m_itemData.m_shared.m_maxStackSize <= 1)
            return amount;
        return Mathf.Max(1, Mathf.RoundToInt(amount * m_resourceRate));
    }
}
