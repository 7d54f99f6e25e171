// Stand-in for Valheim's Pickable (game assembly): something picked by hand (berries, crops,
// mushrooms, stones). RPC_Pick drops its item on the ground; a regrowing one hides its model and
// comes back after m_respawnTimeMinutes, a one-shot one is destroyed when picked.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Pickable : MonoBehaviour, Hoverable, Interactable
{
    public static readonly int s_pickedKey = ZDOVars.s_picked;

    public GameObject m_hideWhenPicked;
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public int m_minAmountScaled = 1;
    public bool m_dontScale;
    public float m_respawnTimeMinutes;
    public float m_spawnOffset = 0.5f;
    public bool m_harvestable;
    public bool m_useInteractAnimation;
    public EffectList m_pickEffector = new EffectList();

    public ZNetView m_nview;
    public bool m_picked;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || !m_nview.IsValid())
        {
            return;
        }
        m_nview.Register<bool>("RPC_SetPicked", RPC_SetPicked);
        m_nview.Register<int>("RPC_Pick", RPC_Pick);
        m_picked = m_nview.GetZDO().GetBool(s_pickedKey, false);
        SetPicked(m_picked);
        if (m_respawnTimeMinutes > 0f)
        {
            InvokeRepeating("UpdateRespawn", UnityEngine.Random.Range(1f, 5f), 60f);
        }
    }

    // Regrows a picked one once its respawn time has passed on the network clock.
    public void UpdateRespawn()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || !m_picked)
        {
            return;
        }
        long pickedTime = m_nview.GetZDO().GetLong(ZDOVars.s_pickedTime, 0L);
        TimeSpan since = ZNet.instance.GetTime() - new DateTime(pickedTime);
        if (since.TotalMinutes > m_respawnTimeMinutes)
        {
            m_nview.InvokeRPC(ZNetView.Everybody, "RPC_SetPicked", false);
        }
    }

    public bool CanBePicked() => !m_picked;

    public string GetHoverName()
    {
        ItemDrop drop = m_itemPrefab != null ? m_itemPrefab.GetComponent<ItemDrop>() : null;
        return drop != null ? drop.m_itemData.m_shared.m_name : Utils.GetPrefabName(gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        if (m_picked)
        {
            return "";
        }
        return Localization.instance.Localize(GetHoverName() + "\n[<color=yellow><b>$KEY_Use</b></color>] $inventory_pickup");
    }

    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (m_nview == null || !m_nview.IsValid() || m_picked)
        {
            return false;
        }
        m_nview.InvokeRPC("RPC_Pick", 0);
        return m_useInteractAnimation;
    }

    // Runs on the owner: drops the item (scaled by the world's drop rate) and marks it picked.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Pick(long sender, int bonus)
    {
        if (!m_nview.IsOwner() || m_picked)
        {
            return;
        }
        // The picker is the local player, whose character gets the credit for the effect.
        m_pickEffector.Create(transform.position, Quaternion.identity, null, 1f, -1, Player.m_localPlayer.GetZDOID());
        int amount = m_dontScale || Game.instance == null
            ? m_amount
            : Mathf.Max(m_minAmountScaled, Game.instance.ScaleDrops(m_itemPrefab, m_amount));
        amount += Mathf.Max(0, bonus);
        int offset = 0;
        if (m_itemPrefab != null)
        {
            ItemDrop prefabDrop = m_itemPrefab.GetComponent<ItemDrop>();
            int maxStack = prefabDrop != null ? Mathf.Max(1, prefabDrop.m_itemData.m_shared.m_maxStackSize) : 1;
            while (amount > 0)
            {
                int stack = Mathf.Min(amount, maxStack);
                Drop(m_itemPrefab, offset++, stack);
                amount -= stack;
            }
        }
        m_nview.InvokeRPC(ZNetView.Everybody, "RPC_SetPicked", true);
    }

    // One stack of the item, just above the pickable and settled on the ground.
    public void Drop(GameObject prefab, int offset, int stack)
    {
        Vector2 jitter = UnityEngine.Random.insideUnitCircle * 0.2f;
        Vector3 pos = transform.position + new Vector3(jitter.x, 0f, jitter.y);
        if (Heightmap.GetHeight(pos, out float ground))
        {
            pos.y = Mathf.Max(pos.y, ground) + 0.1f + 0.05f * offset;
        }
        else
        {
            pos.y += m_spawnOffset + 0.5f * offset;
        }
        Quaternion rot = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
        GameObject go = UnityEngine.Object.Instantiate(prefab, pos, rot);
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop != null)
        {
            drop.SetStack(stack);
        }
    }

    public void RPC_SetPicked(long sender, bool picked)
    {
        SetPicked(picked);
    }

    // Shows or hides the picked model; the owner stores the state and when it was picked. A
    // one-shot pickable with nothing to hide is removed from the world instead.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetPicked(bool picked)
    {
        m_picked = picked;
        if (m_hideWhenPicked != null)
        {
            m_hideWhenPicked.SetActive(!picked);
        }
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner())
        {
            return;
        }
        if (picked && m_respawnTimeMinutes <= 0f && m_hideWhenPicked == null)
        {
            ZNetScene.instance.Destroy(gameObject);
            return;
        }
        ZDO zdo = m_nview.GetZDO();
        if (zdo.GetBool(s_pickedKey, false) != picked)
        {
            zdo.Set(s_pickedKey, picked);
        }
        if (picked && zdo.GetLong(ZDOVars.s_pickedTime, 0L) <= 1L)
        {
            zdo.Set(ZDOVars.s_pickedTime, ZNet.instance.GetTime().Ticks);
        }
        else if (!picked && zdo.GetLong(ZDOVars.s_pickedTime, 0L) != 0L)
        {
            zdo.Set(ZDOVars.s_pickedTime, 0L);
        }
    }
}
