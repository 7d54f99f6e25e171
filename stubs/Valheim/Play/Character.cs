// Stand-in for Valheim's Character and Humanoid (game assembly): anything alive with a ZDO, an
// eye point, a look direction, health and stamina; a humanoid also carries an inventory and a
// right-hand item (tool).
using UnityEngine;

public partial class Character : MonoBehaviour, Hoverable
{
    public new string m_name = "";
    public Transform m_eye;
    public float m_health = 100f;
    public Vector3 m_lookDir = Vector3.forward;
    public float m_noiseRange;

    public ZNetView m_nview;
    public ZSyncAnimation m_zanim;

    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_zanim = GetComponent<ZSyncAnimation>();
        if (m_eye == null)
        {
            m_eye = transform.Find("EyePos");
        }
        if (m_eye == null)
        {
            m_eye = transform;
        }
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner() && m_nview.GetZDO().GetFloat(ZDOVars.s_health, -1f) < 0f)
        {
            m_nview.GetZDO().Set(ZDOVars.s_health, m_health);
        }
    }

    public ZDOID GetZDOID()
    {
        return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;
    }

    public float GetHealth()
    {
        return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) : m_health;
    }

    public bool IsDead() => GetHealth() <= 0f;

    public Vector3 GetLookDir() => m_lookDir;

    public void SetLookDir(Vector3 dir)
    {
        if (dir.sqrMagnitude > 0.0001f)
        {
            m_lookDir = dir.normalized;
        }
    }

    // Turns the body to where the character looks, level with the ground.
    public void FaceLookDirection()
    {
        Vector3 flat = new Vector3(m_lookDir.x, 0f, m_lookDir.z);
        if (flat.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(flat.normalized);
        }
    }

    public void AddNoise(float range)
    {
        m_noiseRange = Mathf.Max(m_noiseRange, range);
    }

    // ---- Stamina: spent by actions, back after a short pause ----

    public float m_stamina = 100f;
    public float m_maxStamina = 100f;
    public float m_staminaRegen = 6f;
    public float m_staminaRegenDelay = 1f;
    public float m_staminaLastUseTime = -9999f;

    public void UpdateStamina(float dt)
    {
        if (Time.time - m_staminaLastUseTime > m_staminaRegenDelay && m_stamina < m_maxStamina)
        {
            m_stamina = Mathf.Min(m_maxStamina, m_stamina + m_staminaRegen * dt);
        }
    }

    public bool HaveStamina(float amount = 0f) => m_stamina >= amount;

    public void UseStamina(float stamina)
    {
        if (stamina <= 0f)
        {
            return;
        }
        m_stamina = Mathf.Max(0f, m_stamina - stamina);
        m_staminaLastUseTime = Time.time;
    }

    // A message to this character's player: shown on the HUD when it is the local player.
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool localize = false)
    {
        if (this == Player.m_localPlayer && MessageHud.instance != null)
        {
            MessageHud.instance.ShowMessage(type, msg, amount, icon, false, true);
        }
    }

    public virtual void Update()
    {
        // Noise fades over a few seconds; stamina comes back.
        m_noiseRange = Mathf.Max(0f, m_noiseRange - Time.deltaTime * 10f);
        UpdateStamina(Time.deltaTime);
    }

    public virtual string GetHoverText() => Localization.instance.Localize(m_name);
}

public partial class Humanoid : Character
{
    public int m_inventoryWidth = 8;
    public int m_inventoryHeight = 4;
    public Inventory m_inventory;
    public ItemDrop.ItemData m_rightItem;

    public override void Awake()
    {
        // Each character gets its own inventory (an instance never shares its prefab's).
        m_inventory = new Inventory("Inventory", m_inventoryWidth, m_inventoryHeight);
        m_rightItem = null;
        base.Awake();
    }

    public Inventory GetInventory() => m_inventory;

    public ItemDrop.ItemData GetRightItem() => m_rightItem;

    public virtual bool EquipItem(ItemDrop.ItemData item)
    {
        if (item == null || !item.IsEquipable())
        {
            return false;
        }
        if (m_rightItem != null)
        {
            UnequipItem(m_rightItem);
        }
        m_rightItem = item;
        item.m_equipped = true;
        OnEquipmentChanged();
        return true;
    }

    public virtual void UnequipItem(ItemDrop.ItemData item)
    {
        if (item == null || item != m_rightItem)
        {
            return;
        }
        item.m_equipped = false;
        m_rightItem = null;
        OnEquipmentChanged();
    }

    // Tells the animator whether the right hand holds something.
    public virtual void OnEquipmentChanged()
    {
        if (m_zanim != null)
        {
            m_zanim.SetBool("rightHandItem", m_rightItem != null);
        }
    }
}
