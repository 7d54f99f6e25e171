using System.Collections.Generic;
using UnityEngine;

namespace LetItGrow.Farming
{
// Reads this container's size from the config and applies it to the real
// inventory, so the slot count tracks what the config file says.
//
// The container is always at least as large as what it holds. Growing the config
// adds room. Shrinking it never drops anything: the grid only shrinks as far as
// the items already stored allow.
public class FarmSilo : MonoBehaviour
{
    /// <summary>
    /// Awake adds and OnDestroy removes, so the set holds only silos that still exist, and
    /// ReapplyAll can reach them all.
    /// </summary>
    public static readonly HashSet<FarmSilo> Instances = new HashSet<FarmSilo>();

    private Piece _piece;
    public Container Container { get; private set; }

    // Who built this silo.
    public long Creator => _piece != null ? _piece.GetCreator() : 0L;

    private void Awake()
    {
        Container = GetComponent<Container>();
        _piece = GetComponent<Piece>();
        Instances.Add(this);
    }

    private void Start() => ApplyConfiguredSize();

    private void OnDestroy() => Instances.Remove(this);

    // Lets existing silos pick up a new size without being removed and replaced.
    public static void ReapplyAll()
    {
        foreach (FarmSilo silo in Instances)
        {
            // Unity's == treats a destroyed component as null, so an entry whose OnDestroy has not
            // run yet is skipped.
            if (silo != null)
            {
                silo.ApplyConfiguredSize();
            }
        }
    }

    private void ApplyConfiguredSize()
    {
        if (Container == null)
        {
            return;
        }

        // The clamp only bounds the configured size. The item scan below can still push it past 8.
        int columns = Mathf.Clamp(ConfigManager.FarmSiloColumns.Value, 1, 8);
        int rows = Mathf.Clamp(ConfigManager.FarmSiloRows.Value, 1, 8);

        // Make sure the live inventory reflects what is stored before measuring it.
        ZNetView nview = Container.m_nview;
        if (nview != null && nview.IsValid() && Container.m_lastRevision != nview.GetZDO().DataRevision)
        {
            Container.Load();
        }

        Inventory inventory = Container.GetInventory();
        if (inventory != null)
        {
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                // Grid positions are zero-based, hence +1. An item at x = 9 forces 10 columns even
                // when the config says 4.
                columns = Mathf.Max(columns, item.m_gridPos.x + 1);
                rows = Mathf.Max(rows, item.m_gridPos.y + 1);
            }
        }

        Container.m_width = columns;
        Container.m_height = rows;

        // Inventory and Container both keep their own copy of the size - resizing
        // only one of them leaves the grid cells stuck at whatever the other was.
        if (inventory != null && (inventory.m_width != columns || inventory.m_height != rows))
        {
            inventory.m_width = columns;
            inventory.m_height = rows;
            // Only raised when a dimension actually differs, so reapplying an unchanged size
            // signals nothing.
            inventory.Changed(false, false);
        }
    }
}
}
