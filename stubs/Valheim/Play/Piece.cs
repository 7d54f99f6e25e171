// Stand-in for Valheim's Piece and PieceTable (game assembly): a buildable piece with its cost,
// placement rules and creator; a tool's table of pieces with the selected one.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Piece : MonoBehaviour
{
    public enum PieceCategory
    {
        Misc = 0,
        Crafting = 1,
    }

    [Flags]
    public enum UsageTagFlags
    {
        Default = 1,
    }

    [Serializable]
    public partial class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }

    public new string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category;
    public UsageTagFlags m_usage = UsageTagFlags.Default;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    public EffectList m_placeEffect = new EffectList();

    public bool m_groundOnly;
    public bool m_cultivatedGroundOnly;
    public bool m_clipGround;
    public bool m_noInWater;
    public bool m_notOnWood;
    public bool m_notOnTiltingSurface;
    public bool m_allowedInDungeons;
    public bool m_canRotate = true;
    public bool m_randomInitBuildRotation;
    public bool m_canBeRemoved = true;

    public ZNetView m_nview;
    public long m_creator;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid())
        {
            m_creator = m_nview.GetZDO().GetLong(ZDOVars.s_creator, 0L);
        }
    }

    // Records who built the piece: the player id and the index of their platform id in the
    // world's player history.
    public void SetCreator(long uid, Splatform.PlatformUserID platformUserID)
    {
        m_creator = uid;
        if (m_nview == null)
        {
            m_nview = GetComponent<ZNetView>();
        }
        if (m_nview == null || !m_nview.IsValid())
        {
            return;
        }
        ZDO zdo = m_nview.GetZDO();
        zdo.Set(ZDOVars.s_creator, uid);
        List<ZNet.CrossNetworkUserInfo> history = ZNet.World?.m_playerHistory;
        if (history == null || platformUserID == Splatform.PlatformUserID.None)
        {
            return;
        }
        int index = history.FindIndex(info => info.m_id == platformUserID);
        if (index < 0)
        {
            history.Add(new ZNet.CrossNetworkUserInfo { m_id = platformUserID });
            index = history.Count - 1;
        }
        zdo.Set(ZDOVars.s_creatorIndex, index);
    }

    public long GetCreator()
    {
        if (m_nview != null && m_nview.IsValid())
        {
            return m_nview.GetZDO().GetLong(ZDOVars.s_creator, m_creator);
        }
        return m_creator;
    }

    // A chest must be empty and not open before it can be taken down.
    public bool CanBeRemoved()
    {
        if (!m_canBeRemoved)
        {
            return false;
        }
        Container container = GetComponent<Container>();
        return container == null || container.CanBeRemoved();
    }

    // The global key that makes building free.
    public string FreeBuildKey() => "NoBuildCost";

    // Drops the recoverable part of the cost at the piece.
    public void DropResources(HitData hitData = null)
    {
        if (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(FreeBuildKey()))
        {
            return;
        }
        Vector3 pos = transform.position + Vector3.up * 0.5f;
        foreach (Requirement requirement in m_resources)
        {
            if (requirement == null || requirement.m_resItem == null || !requirement.m_recover || requirement.m_amount <= 0)
            {
                continue;
            }
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(requirement.m_resItem.gameObject)) : null;
            if (prefab == null)
            {
                prefab = requirement.m_resItem.gameObject;
            }
            int left = requirement.m_amount;
            int maxStack = Mathf.Max(1, requirement.m_resItem.m_itemData.m_shared.m_maxStackSize);
            while (left > 0)
            {
                ItemDrop.ItemData data = requirement.m_resItem.m_itemData.Clone();
                data.m_dropPrefab = prefab;
                data.m_stack = Mathf.Min(left, maxStack);
                left -= data.m_stack;
                ItemDrop.DropItem(data, 0, pos, Quaternion.identity);
                pos += Vector3.up * 0.25f;
            }
        }
    }
}

public partial class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public bool m_canRemovePieces = true;
    /// <summary>
    /// This stub keeps one index into m_pieces; the game's PieceTable keeps a selected grid
    /// position for each category.
    /// </summary>
    public int m_selectedPiece;

    public GameObject GetSelectedPrefab()
    {
        if (m_pieces.Count == 0)
        {
            return null;
        }
        m_selectedPiece = Mathf.Clamp(m_selectedPiece, 0, m_pieces.Count - 1);
        return m_pieces[m_selectedPiece];
    }

    public Piece GetSelectedPiece()
    {
        GameObject prefab = GetSelectedPrefab();
        return prefab != null ? prefab.GetComponent<Piece>() : null;
    }

    // Selects by prefab name, or by the piece's name (token or localized); false when absent.
    public bool SetSelected(string name)
    {
        for (int i = 0; i < m_pieces.Count; i++)
        {
            GameObject prefab = m_pieces[i];
            if (prefab == null)
            {
                continue;
            }
            Piece piece = prefab.GetComponent<Piece>();
            bool match = string.Equals(prefab.name, name, StringComparison.OrdinalIgnoreCase)
                || (piece != null && (string.Equals(piece.m_name, name, StringComparison.OrdinalIgnoreCase)
                    || (Localization.instance != null && string.Equals(Localization.instance.Localize(piece.m_name), name, StringComparison.OrdinalIgnoreCase))));
            if (match)
            {
                m_selectedPiece = i;
                return true;
            }
        }
        return false;
    }
}
