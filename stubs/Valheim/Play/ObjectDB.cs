// Stand-in for Valheim's ObjectDB (game assembly): the item prefabs, looked up by prefab name or
// its stable hash.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();

    public Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();
    private int m_registeredCount = -1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    // Takes over another database's content (a client copying the menu's database).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        UpdateRegisters();
    }

    public void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items)
        {
            if (item != null)
            {
                m_itemByHash[item.name.GetStableHashCode()] = item;
            }
        }
        m_registeredCount = m_items.Count;
    }

    private void EnsureRegisters()
    {
        // Items added to m_items after Awake are picked up on the next lookup.
        if (m_registeredCount != m_items.Count)
        {
            UpdateRegisters();
        }
    }

    public GameObject GetItemPrefab(string name)
    {
        return string.IsNullOrEmpty(name) ? null : GetItemPrefab(name.GetStableHashCode());
    }

    public GameObject GetItemPrefab(int hash)
    {
        EnsureRegisters();
        return m_itemByHash.TryGetValue(hash, out GameObject item) ? item : null;
    }
}
