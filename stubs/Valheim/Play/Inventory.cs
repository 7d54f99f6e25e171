// Stand-in for Valheim's Inventory (game assembly): a grid of width x height slots holding
// ItemData; stacking, counting, removing and a ZPackage round trip.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Inventory
{
    public const int c_version = 106;

    public string m_name = "";
    public int m_width = 4;
    public int m_height = 4;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;

    public Inventory(string name, int w, int h)
    {
        m_name = name;
        m_width = w;
        m_height = h;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public int NrOfItems() => m_inventory.Count;

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_gridPos.x == x && item.m_gridPos.y == y)
            {
                return item;
            }
        }
        return null;
    }

    // The first free slot, row by row; (-1, -1) when the grid is full.
    public Vector2i FindEmptySlot(bool topFirst = true)
    {
        // topFirst is ignored in this stub, so the search always runs from the top row down; the
        // game's Inventory searches from the bottom row up when it is false.
        for (int y = 0; y < m_height; y++)
        {
            for (int x = 0; x < m_width; x++)
            {
                if (GetItemAt(x, y) == null)
                {
                    return new Vector2i(x, y);
                }
            }
        }
        return new Vector2i(-1, -1);
    }

    public int GetEmptySlots()
    {
        int used = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_gridPos.x >= 0 && item.m_gridPos.x < m_width && item.m_gridPos.y >= 0 && item.m_gridPos.y < m_height)
            {
                used++;
            }
        }
        return Mathf.Max(0, m_width * m_height - used);
    }

    private static bool SameItem(ItemDrop.ItemData a, string name, int quality, float worldLevel, bool matchWorldLevel)
    {
        if (a.m_shared.m_name != name)
        {
            return false;
        }
        if (quality >= 0 && a.m_quality != quality)
        {
            return false;
        }
        return !matchWorldLevel || worldLevel < 0f || a.m_worldLevel == (int)worldLevel;
    }

    // Room left in the partial stacks of one item.
    public int FindFreeStackSpace(string name, float worldLevel)
    {
        int room = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (SameItem(item, name, -1, worldLevel, true) && item.m_stack < item.m_shared.m_maxStackSize)
            {
                room += item.m_shared.m_maxStackSize - item.m_stack;
            }
        }
        return room;
    }

    public ItemDrop.ItemData FindFreeStackItem(string name, int quality, float worldLevel)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (SameItem(item, name, quality, worldLevel, true) && item.m_stack < item.m_shared.m_maxStackSize)
            {
                return item;
            }
        }
        return null;
    }

    // True when the whole stack fits: first into partial stacks, then into empty slots.
    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (item == null)
        {
            return false;
        }
        if (stack <= 0)
        {
            stack = item.m_stack;
        }
        int maxStack = Mathf.Max(1, item.m_shared.m_maxStackSize);
        int room = FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel) + GetEmptySlots() * maxStack;
        return room >= stack;
    }

    // Adds the whole stack or nothing: tops up partial stacks, then fills empty slots.
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || !CanAddItem(item, item.m_stack))
        {
            return false;
        }
        int left = item.m_stack;
        int maxStack = Mathf.Max(1, item.m_shared.m_maxStackSize);
        while (left > 0)
        {
            ItemDrop.ItemData stackItem = FindFreeStackItem(item.m_shared.m_name, item.m_quality, item.m_worldLevel);
            if (stackItem == null)
            {
                break;
            }
            int add = Mathf.Min(left, stackItem.m_shared.m_maxStackSize - stackItem.m_stack);
            stackItem.m_stack += add;
            left -= add;
        }
        while (left > 0)
        {
            Vector2i slot = FindEmptySlot();
            if (slot.x < 0)
            {
                break;
            }
            ItemDrop.ItemData copy = item.Clone();
            copy.m_stack = Mathf.Min(left, maxStack);
            copy.m_gridPos = slot;
            copy.m_equipped = false;
            m_inventory.Add(copy);
            left -= copy.m_stack;
        }
        Changed();
        return left == 0;
    }

    // Adds amount of an item prefab, made from the prefab's own data.
    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null || amount <= 0)
        {
            return false;
        }
        bool all = true;
        int maxStack = Mathf.Max(1, drop.m_itemData.m_shared.m_maxStackSize);
        while (amount > 0)
        {
            ItemDrop.ItemData data = drop.m_itemData.Clone();
            data.m_dropPrefab = prefab;
            data.m_stack = Mathf.Min(amount, maxStack);
            data.m_durability = data.GetMaxDurability();
            amount -= data.m_stack;
            all &= AddItem(data);
        }
        return all;
    }

    /// <summary>
    /// matchWorldLevel is ignored in this stub, so stacks of every world level are counted; the
    /// game's Inventory uses it to filter by world level.
    /// </summary>
    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality))
            {
                count += item.m_stack;
            }
        }
        return count;
    }

    // Removes amount of the named item, smallest stacks first.
    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        // worldLevelBased is ignored in this stub, so stacks of any world level can be removed;
        // the game's Inventory uses it to filter by world level.
        List<ItemDrop.ItemData> matching = new List<ItemDrop.ItemData>();
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name && (itemQuality < 0 || item.m_quality == itemQuality))
            {
                matching.Add(item);
            }
        }
        matching.Sort((a, b) => a.m_stack.CompareTo(b.m_stack));
        foreach (ItemDrop.ItemData item in matching)
        {
            if (amount <= 0)
            {
                break;
            }
            int take = Mathf.Min(item.m_stack, amount);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0)
            {
                m_inventory.Remove(item);
            }
        }
        Changed();
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item))
        {
            return false;
        }
        item.m_stack -= Mathf.Min(item.m_stack, amount);
        if (item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }
        Changed();
        return true;
    }

    public void RemoveAll()
    {
        m_inventory.Clear();
        Changed();
    }

    public void Changed(bool a = false, bool b = false)
    {
        m_onChanged?.Invoke();
    }

    // Version, count, then per item: prefab name, stack, durability, slot, equipped, quality,
    // variant and world level.
    public void Save(ZPackage pkg)
    {
        // This stub writes fewer item fields than the game's Inventory, which also stores the
        // crafter and custom item data, so these packages load only with this stub's Load.
        pkg.Write(c_version);
        pkg.Write(m_inventory.Count);
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            pkg.Write(item.m_dropPrefab != null ? item.m_dropPrefab.name : "");
            pkg.Write(item.m_stack);
            pkg.Write(item.m_durability);
            pkg.Write(item.m_gridPos.x);
            pkg.Write(item.m_gridPos.y);
            pkg.Write(item.m_equipped);
            pkg.Write(item.m_quality);
            pkg.Write(item.m_variant);
            pkg.Write(item.m_worldLevel);
        }
    }

    public void Load(ZPackage pkg)
    {
        int version = pkg.ReadInt();
        int count = pkg.ReadInt();
        m_inventory.Clear();
        for (int i = 0; i < count; i++)
        {
            string name = pkg.ReadString();
            int stack = pkg.ReadInt();
            float durability = pkg.ReadSingle();
            int x = pkg.ReadInt();
            int y = pkg.ReadInt();
            bool equipped = pkg.ReadBool();
            int quality = pkg.ReadInt();
            int variant = pkg.ReadInt();
            int worldLevel = version >= 106 ? pkg.ReadInt() : 0;
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                Debug.LogWarning("Inventory " + m_name + ": unknown item " + name + " dropped on load");
                continue;
            }
            ItemDrop.ItemData data = drop.m_itemData.Clone();
            data.m_dropPrefab = prefab;
            data.m_stack = stack;
            data.m_durability = durability;
            data.m_gridPos = new Vector2i(x, y);
            data.m_equipped = equipped;
            data.m_quality = quality;
            data.m_variant = variant;
            data.m_worldLevel = worldLevel;
            m_inventory.Add(data);
        }
        Changed();
    }
}
