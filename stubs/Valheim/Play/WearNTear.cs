// Stand-in for Valheim's WearNTear (game assembly): a built piece's health and structural
// support; Remove refunds the cost and destroys it, Destroy(HitData, bool) takes it down.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class WearNTear : MonoBehaviour
{
    public enum MaterialType
    {
        Wood = 0,
        Stone = 1,
        Iron = 2,
        HardWood = 3,
        Marble = 4,
        Ashstone = 5,
        Ancient = 6,
    }

    public static readonly List<WearNTear> s_allInstances = new List<WearNTear>();

    public GameObject m_new;
    public GameObject m_worn;
    public GameObject m_broken;
    public float m_health = 100f;
    public MaterialType m_materialType = MaterialType.Wood;
    public bool m_supports = true;
    public bool m_noRoofWear = true;
    public bool m_noSupportWear = true;
    public EffectList m_destroyedEffect = new EffectList();
    public EffectList m_hitEffect = new EffectList();
    public Action m_onDestroyed;

    public ZNetView m_nview;
    public Piece m_piece;
    public float m_support = -1f;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        s_allInstances.Add(this);
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner() && m_nview.GetZDO().GetFloat(ZDOVars.s_health, -1f) < 0f)
        {
            m_nview.GetZDO().Set(ZDOVars.s_health, m_health);
        }
        UpdateVisual();
    }

    public void OnDestroy()
    {
        s_allInstances.Remove(this);
    }

    public float GetHealthPercentage()
    {
        if (m_nview == null || !m_nview.IsValid())
        {
            return 1f;
        }
        return Mathf.Clamp01(m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) / m_health);
    }

    private void UpdateVisual()
    {
        float health = GetHealthPercentage();
        if (m_new != null) m_new.SetActive(health > 0.75f);
        if (m_worn != null) m_worn.SetActive(health > 0.25f && health <= 0.75f);
        if (m_broken != null) m_broken.SetActive(health <= 0.25f);
    }

    public void GetMaterialProperties(out float maxSupport, out float minSupport, out float horizontalLoss, out float verticalLoss)
    {
        switch (m_materialType)
        {
            case MaterialType.Stone:
                maxSupport = 1000f; minSupport = 100f; verticalLoss = 0.125f; horizontalLoss = 1f;
                break;
            case MaterialType.Iron:
                maxSupport = 1500f; minSupport = 20f; verticalLoss = 0.0769f; horizontalLoss = 0.0769f;
                break;
            case MaterialType.HardWood:
                maxSupport = 140f; minSupport = 10f; verticalLoss = 0.1f; horizontalLoss = 0.1666f;
                break;
            default:
                maxSupport = 100f; minSupport = 10f; verticalLoss = 0.125f; horizontalLoss = 0.2f;
                break;
        }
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
        GetMaterialProperties(out float max, out _, out _, out float verticalLoss);
        if (IsOnGround())
        {
            return max;
        }
        float best = 0f;
        foreach (WearNTear other in s_allInstances)
        {
            if (other == null || other == this || !other.m_supports)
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

    public bool HaveSupport() => GetSupport() >= GetMinSupport();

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

    public void Damage(HitData hit)
    {
        if (m_nview == null || !m_nview.IsValid())
        {
            return;
        }
        float health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) - hit.GetTotalDamage();
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform, 1f, -1, default(ZDOID));
        UpdateVisual();
        if (health <= 0f)
        {
            Destroy(hit, false);
        }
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
        m_onDestroyed?.Invoke();
        ZNetScene.instance.Destroy(gameObject);
    }

    public string GetHoverText() => m_piece != null ? Localization.instance.Localize(m_piece.m_name) : name;
}

// Stand-in for Valheim's IRemoved (game assembly): told when its piece is removed by a player.
public partial interface IRemoved
{
    void OnRemoved();
}

// Stand-in for Valheim's HitData (game assembly): one hit's damage, point, type and attacker.
public partial class HitData
{
    public enum HitType
    {
        Undefined = 0,
        EnemyHit = 1,
        PlayerHit = 2,
        Fall = 3,
        Drowning = 4,
        Burning = 5,
        Freezing = 6,
        Poisoned = 7,
        Water = 8,
        Smoke = 9,
        EdgeOfWorld = 10,
        Impact = 11,
        Cart = 12,
        Tree = 13,
        Self = 14,
        Structural = 15,
        Turret = 16,
        Boat = 17,
        Stalagtite = 18,
        Catapult = 19,
        CinderFire = 20,
        AshlandsOcean = 21,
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
    public Vector3 m_point;
    public Vector3 m_dir;
    public float m_pushForce;
    public int m_toolTier;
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

    public void SetAttacker(Character attacker)
    {
        m_attacker = attacker != null ? attacker.GetZDOID() : ZDOID.None;
    }
}
