// Stand-in for Valheim's ObjectDB (game assembly): the item prefabs and recipes, looked up by
// prefab name or its stable hash.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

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
        m_recipes = new List<Recipe>(other.m_recipes);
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

    // Finds an item prefab by its shared (token) name, e.g. "$item_carrot".
    public GameObject GetItemPrefabBySharedName(string sharedName)
    {
        foreach (GameObject item in m_items)
        {
            ItemDrop drop = item != null ? item.GetComponent<ItemDrop>() : null;
            if (drop != null && drop.m_itemData.m_shared.m_name == sharedName)
            {
                return item;
            }
        }
        return null;
    }

    public Recipe GetRecipe(ItemDrop.ItemData item)
    {
        foreach (Recipe recipe in m_recipes)
        {
            if (recipe.m_item != null && recipe.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name)
            {
                return recipe;
            }
        }
        return null;
    }
}

// Stand-in for Valheim's Recipe (game assembly): what an item costs to craft and where.
public partial class Recipe
{
    public string name = "";
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}
