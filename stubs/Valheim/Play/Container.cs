// Stand-in for Valheim's Container (game assembly): a chest whose inventory is saved to its ZDO
// and loaded back when the ZDO changes; Interact opens it in the InventoryGui.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Container : MonoBehaviour, Hoverable, Interactable
{
    /// <summary>
    /// This stub's enum has only Public; the game's Container.PrivacySetting also has Private and
    /// Group.
    /// </summary>
    public enum PrivacySetting
    {
        Public = 2,
    }

    public static readonly int s_itemsKey = ZDOVars.s_items;

    public new string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    public PrivacySetting m_privacy = PrivacySetting.Public;

    public ZNetView m_nview;
    public Inventory m_inventory;
    public uint m_lastRevision = uint.MaxValue;
    public string m_lastDataString = "";
    public bool m_loading;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_inventory = new Inventory(m_name, m_width, m_height);
        m_inventory.m_onChanged = (Action)Delegate.Combine(m_inventory.m_onChanged, new Action(OnContainerChanged));
        if (m_nview != null && m_nview.IsValid())
        {
            Load();
        }
    }

    public void Update()
    {
        // Picks up changes another peer (or the server code) wrote into the ZDO.
        if (m_nview != null && m_nview.IsValid() && m_lastRevision != (uint)m_nview.GetZDO().DataRevision)
        {
            Load();
        }
    }

    public void OnDestroy()
    {
        if (InventoryGui.instance != null && InventoryGui.instance.m_currentContainer == this)
        {
            InventoryGui.instance.Hide();
        }
    }

    public Inventory GetInventory() => m_inventory;

    public bool IsInUse()
    {
        return m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetInt(ZDOVars.s_inUse, 0) == 1;
    }

    public void SetInUse(bool inUse)
    {
        if (m_nview == null || !m_nview.IsValid())
        {
            return;
        }
        if (!m_nview.IsOwner())
        {
            m_nview.ClaimOwnership();
        }
        m_nview.GetZDO().Set(ZDOVars.s_inUse, inUse ? 1 : 0);
    }

    public bool CanBeRemoved()
    {
        return !IsInUse() && m_inventory.NrOfItems() == 0;
    }

    // Reads the inventory back from the ZDO.
    public void Load()
    {
        if (m_nview == null || !m_nview.IsValid())
        {
            return;
        }
        ZDO zdo = m_nview.GetZDO();
        m_lastRevision = (uint)zdo.DataRevision;
        string data = zdo.GetString(s_itemsKey, "");
        if (data == m_lastDataString)
        {
            return;
        }
        m_lastDataString = data;
        m_loading = true;
        if (string.IsNullOrEmpty(data))
        {
            m_inventory.RemoveAll();
        }
        else
        {
            m_inventory.Load(new ZPackage(Convert.FromBase64String(data)));
        }
        m_loading = false;
    }

    // Writes the inventory into the ZDO.
    public void Save()
    {
        if (m_nview == null || !m_nview.IsValid())
        {
            return;
        }
        ZPackage pkg = new ZPackage();
        m_inventory.Save(pkg);
        string data = Convert.ToBase64String(pkg.GetArray());
        ZDO zdo = m_nview.GetZDO();
        zdo.Set(s_itemsKey, data);
        m_lastDataString = data;
        m_lastRevision = (uint)zdo.DataRevision;
    }

    public void OnContainerChanged()
    {
        if (m_loading)
        {
            return;
        }
        Save();
    }

    /// <summary>
    /// Here Interact checks only the ward and the in-use flag and then opens the InventoryGui
    /// itself. The game's Container also checks its privacy setting and sends a RequestOpen call to
    /// the ZDO owner, and the window opens only on the owner's reply.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold)
        {
            return false;
        }
        if (!PrivateArea.CheckAccess(transform.position, 0f, true, false))
        {
            return true;
        }
        if (IsInUse())
        {
            character.Message(MessageHud.MessageType.Center, "$msg_inuse", 0, null, false);
            return true;
        }
        if (InventoryGui.instance == null)
        {
            return false;
        }
        InventoryGui.instance.Show(this);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string text = m_inventory.NrOfItems() == 0 ? m_name + " ( $piece_container_empty )" : m_name;
        text += "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_container_open";
        return Localization.instance.Localize(text);
    }

    // Drops everything it holds on the ground (when the chest is destroyed).
    public void DropAllItems()
    {
        Vector3 pos = transform.position + Vector3.up * 0.5f;
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems().ToArray())
        {
            ItemDrop.DropItem(item, 0, pos, Quaternion.identity);
            pos += Vector3.up * 0.25f;
        }
        m_inventory.RemoveAll();
    }
}
