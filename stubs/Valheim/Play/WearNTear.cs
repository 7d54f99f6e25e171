// Stand-in for Valheim's WearNTear (game assembly): a built piece's health and structural
// support; Remove refunds the cost and destroys it, Destroy(HitData, bool) takes it down.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class WearNTear : MonoBehaviour
{
    public static readonly List<WearNTear> s_allInstances = new List<WearNTear>();

    public GameObject m_new;
    public float m_health = 100f;
    public EffectList m_destroyedEffect = new EffectList();

    public ZNetView m_nview;
    public Piece m_piece;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        s_allInstances.Add(this);
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner() && m_nview.GetZDO().GetFloat(ZDOVars.s_health, -1f) < 0f)
        {
            m_nview.GetZDO().Set(ZDOVars.s_health, m_health);
        }
    }

    public void OnDestroy()
    {
        s_allInstances.Remove(this);
    }

    // Every piece here is wood.
    public void GetMaterialProperties(out float maxSupport, out float minSupport, out float horizontalLoss, out float verticalLoss)
    {
        // The game picks these four numbers by the piece's material type (wood, stone, iron and
        // others); this always gives the wood numbers.
        maxSupport = 100f; minSupport = 10f; verticalLoss = 0.125f; horizontalLoss = 0.2f;
    }

    public float GetMaxSupport()
    {
        GetMaterialProperties(out float max, out _, out _, out _);
        return max;
    }

    public float GetMinSupport()
    {
        GetMaterialProperties(out _, out float min, out _, out _);
        return min;
    }

    private bool IsOnGround()
    {
        Vector3 pos = transform.position;
        if (!Heightmap.GetHeight(pos, out float ground))
        {
            return false;
        }
        return pos.y - ground < 0.5f;
    }

    // A piece on the ground carries full support; one resting on another piece gets that
    // piece's support minus the material's vertical loss.
    public float GetSupport()
    {
        // Support here goes only one step. A piece counts only pieces standing on the ground up to
        // 2.5 m below it, so a third level gets zero, and horizontal loss is never used. The game
        // passes support along chains of touching pieces.
        GetMaterialProperties(out float max, out _, out _, out float verticalLoss);
        if (IsOnGround())
        {
            return max;
        }
        float best = 0f;
        foreach (WearNTear other in s_allInstances)
        {
            if (other == null || other == this)
            {
                continue;
            }
            Vector3 offset = transform.position - other.transform.position;
            if (offset.y > 0f && offset.y < 2.5f && new Vector2(offset.x, offset.z).magnitude < 1f && other.IsOnGround())
            {
                best = Mathf.Max(best, other.GetMaxSupport() * (1f - verticalLoss));
            }
        }
        return best;
    }

    public void OnPlaced()
    {
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.GetZDO().Set(ZDOVars.s_health, m_health);
        }
    }

    // Removing a piece (hammer): refunds its cost and destroys it.
    public bool Remove(bool blockDrop = false)
    {
        if (m_nview == null || !m_nview.IsValid())
        {
            return false;
        }
        if (!m_nview.IsOwner())
        {
            m_nview.ClaimOwnership();
        }
        Destroy(null, blockDrop);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Destroy(HitData hitData = null, bool blockDrop = false)
    {
        if (m_nview == null || !m_nview.IsValid())
        {
            return;
        }
        Vector3 pos = transform.position;
        m_destroyedEffect.Create(pos, transform.rotation, null, 1f, -1, default(ZDOID));
        if (!blockDrop && m_piece != null)
        {
            m_piece.DropResources(hitData);
        }
        Container container = GetComponent<Container>();
        if (container != null)
        {
            container.DropAllItems();
        }
        ZNetScene.instance.Destroy(gameObject);
    }

    public string GetHoverText() => m_piece != null ? Localization.instance.Localize(m_piece.m_name) : name;
}

// Stand-in for Valheim's IRemoved (game assembly): told when its piece is removed by a player.
public partial interface IRemoved
{
    void OnRemoved();
}

// Stand-in for Valheim's HitData (game assembly): one hit's damage, type and attacker.
public partial class HitData
{
    public enum HitType
    {
        /// <summary>
        /// The game's HitType has many more values; only Undefined exists here.
        /// </summary>
        Undefined = 0,
    }

    [Serializable]
    public partial struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;
        public float m_pickaxe;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;

        public float GetTotalDamage()
        {
            return m_damage + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        }
    }

    public DamageTypes m_damage;
    public HitType m_hitType;
    public ZDOID m_attacker = ZDOID.None;

    public float GetTotalDamage() => m_damage.GetTotalDamage();

    public Character GetAttacker()
    {
        if (m_attacker == ZDOID.None || ZNetScene.instance == null)
        {
            return null;
        }
        GameObject go = ZNetScene.instance.FindInstance(m_attacker);
        return go != null ? go.GetComponent<Character>() : null;
    }
}
