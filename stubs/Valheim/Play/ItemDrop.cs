// Stand-in for Valheim's ItemDrop (game assembly): an item lying in the world, its per-instance
// ItemData and the SharedData every copy of one item type shares; DropItem and pick-up.
using System;
using UnityEngine;

public partial class ItemDrop : MonoBehaviour, Hoverable, Interactable
{
    // ZDO keys of a dropped item's own state.
    public static readonly int s_stackKey = "stack".GetStableHashCode();
    public static readonly int s_durabilityKey = "durability".GetStableHashCode();
    public static readonly int s_qualityKey = "quality".GetStableHashCode();

    public ItemData m_itemData = new ItemData();
    public ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        // Every copy of an item type shares the prefab's SharedData, as in the game.
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject)) : null;
        if (prefab != null)
        {
            m_itemData.m_dropPrefab = prefab;
            ItemDrop prefabDrop = prefab.GetComponent<ItemDrop>();
            if (prefabDrop != null && prefabDrop != this && prefabDrop.m_itemData.m_shared != null)
            {
                m_itemData.m_shared = prefabDrop.m_itemData.m_shared;
            }
        }
        if (m_itemData.m_durability <= 0f && m_itemData.m_shared != null)
        {
            m_itemData.m_durability = m_itemData.m_shared.m_maxDurability;
        }
        if (m_nview == null || !m_nview.IsValid())
        {
            return;
        }
        Load();
    }

    // Reads stack, durability and quality from the ZDO; a new drop writes its own state there.
    public void Load()
    {
        ZDO zdo = m_nview.GetZDO();
        int stack = zdo.GetInt(s_stackKey, 0);
        if (stack <= 0)
        {
            Save();
            return;
        }
        m_itemData.m_stack = stack;
        m_itemData.m_durability = zdo.GetFloat(s_durabilityKey, m_itemData.m_durability);
        m_itemData.m_quality = zdo.GetInt(s_qualityKey, m_itemData.m_quality);
    }

    public void Save()
    {
        if (m_nview == null || !m_nview.IsValid())
        {
            return;
        }
        ZDO zdo = m_nview.GetZDO();
        zdo.Set(s_stackKey, m_itemData.m_stack);
        zdo.Set(s_durabilityKey, m_itemData.m_durability);
        zdo.Set(s_qualityKey, m_itemData.m_quality);
    }

    public void SetStack(int stack)
    {
        m_itemData.m_stack = Mathf.Clamp(stack, 1, Mathf.Max(1, m_itemData.m_shared.m_maxStackSize));
        Save();
    }

    // Puts a copy of the item into the world at a position.
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item == null || item.m_dropPrefab == null)
        {
            return null;
        }
        GameObject go = UnityEngine.Object.Instantiate(item.m_dropPrefab, position, rotation);
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop == null)
        {
            return null;
        }
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_dropPrefab = item.m_dropPrefab;
        drop.m_itemData.m_equipped = false;
        if (amount > 0)
        {
            drop.m_itemData.m_stack = amount;
        }
        drop.Save();
        return drop;
    }

    // Moves the item into the humanoid's inventory and removes it from the world.
    public bool Pickup(Humanoid character)
    {
        if (character == null)
        {
            return false;
        }
        Inventory inventory = character.GetInventory();
        if (!inventory.CanAddItem(m_itemData, -1))
        {
            character.Message(MessageHud.MessageType.Center, "$msg_noroom", 0, null, false);
            return false;
        }
        ItemData copy = m_itemData.Clone();
        copy.m_dropPrefab = m_itemData.m_dropPrefab;
        inventory.AddItem(copy);
        character.Message(MessageHud.MessageType.TopLeft, "$msg_added " + m_itemData.m_shared.m_name, m_itemData.m_stack, m_itemData.GetIcon(), false);
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.ClaimOwnership();
            ZNetScene.instance.Destroy(gameObject);
        }
        else
        {
            UnityEngine.Object.Destroy(gameObject);
        }
        return true;
    }

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold)
        {
            return false;
        }
        return Pickup(user);
    }

    public string GetHoverText()
    {
        string text = m_itemData.m_shared.m_name + (m_itemData.m_stack > 1 ? " x" + m_itemData.m_stack : "");
        return Localization.instance.Localize(text + "\n[<color=yellow><b>$KEY_Use</b></color>] $inventory_pickup");
    }

    [Serializable]
    public partial class ItemData
    {
        public enum ItemType
        {
            Material = 1,
            Consumable = 2,
            Tool = 19,
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public Vector2i m_gridPos;
        public bool m_equipped;
        public SharedData m_shared = new SharedData();
        [NonSerialized]
        public GameObject m_dropPrefab;

        // A copy for another slot or drop; the SharedData stays shared.
        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_shared = m_shared;
            copy.m_dropPrefab = m_dropPrefab;
            return copy;
        }

        public Sprite GetIcon()
        {
            Sprite[] icons = m_shared.m_icons;
            if (icons == null || icons.Length == 0)
            {
                return null;
            }
            return icons[Mathf.Clamp(m_variant, 0, icons.Length - 1)];
        }

        public float GetMaxDurability()
        {
            return m_shared.m_maxDurability + Mathf.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;
        }

        public bool IsEquipable()
        {
            // Only tools count as equipable in this stub; the game's ItemData also treats weapons,
            // shields, armour, torches and utility items as equipable.
            return m_shared.m_itemType == ItemType.Tool;
        }
    }

    [Serializable]
    public partial class SharedData
    {
        public string m_name = "";
        public ItemData.ItemType m_itemType = ItemData.ItemType.Material;
        public Sprite[] m_icons = new Sprite[0];
        public int m_maxStackSize = 1;
        public bool m_useDurability;
        public float m_maxDurability = 100f;
        public float m_durabilityPerLevel = 50f;
        public float m_useDurabilityDrain = 1f;
        public PieceTable m_buildPieces;
        public Attack m_attack = new Attack();
    }
}

// Stand-in for Valheim's Attack (game assembly): the cost and animation of a tool's swing.
[Serializable]
public partial class Attack
{
    public string m_attackAnimation = "";
    public float m_attackStamina = 20f;
}
