using System;
using HarmonyLib;
using UnityEngine;

namespace LetItGrow.Patches;

// A second TerrainComp awakening in a zone that already has a terrain compiler. When both share
// one ZDO, the first instance is detached from it so vanilla's clean-up destroys only a
// GameObject; when they hold different ZDOs, the outcome is logged.
[HarmonyPatch(typeof(TerrainComp), nameof(TerrainComp.Awake))]
public static class TerrainCompDoubleGuard
{
    // the operation count stored after the leading int of the compiler's terrain data
    private static int TerrainOps(ZDO zdo)
    {
        // Returns 0 when there is no ZDO or no terrain data, so such a compiler counts as holding
        // no operations.
        byte[] data = zdo?.GetByteArray(ZDOVars.s_TCData);
        if (data == null)
        {
            return 0;
        }
        // The stored data is compressed. The first int is skipped and the second is read as the
        // count. Malformed data throws, and Prefix's catch handles it.
        ZPackage pkg = new(Utils.Decompress(data));
        pkg.ReadInt();
        return pkg.ReadInt();
    }

    /// <summary>
    /// Runs first among prefixes and never blocks Awake. Any exception is logged and vanilla
    /// proceeds unchanged.
    /// </summary>
    [HarmonyPrefix, HarmonyPriority(Priority.First)]
    public static void Prefix(TerrainComp __instance)
    {
        try
        {
            if (!__instance)
            {
                return;
            }
            ZNetView nview = __instance.GetComponent<ZNetView>();
            ZDO zdo = nview ? nview.GetZDO() : null;
            if (zdo == null)
            {
                return;
            }
            // Null or this same instance means no other compiler is registered here, so there is
            // nothing to guard.
            TerrainComp first = TerrainComp.FindTerrainCompiler(__instance.transform.position);
            if (!first || first == __instance)
            {
                return;
            }
            // Falls back to GetComponent when m_nview has not been assigned on the registered
            // instance.
            ZNetView firstNview = first.m_nview ? first.m_nview : first.GetComponent<ZNetView>();
            ZDO firstZdo = firstNview ? firstNview.GetZDO() : null;

            // the same ZDO under two instances
            if (ReferenceEquals(firstZdo, zdo))
            {
                firstNview.m_zdo = null;
                Plugin.Log.LogWarning(
                    $"LetItGrow: terrain compiler ZDO {zdo.m_uid} at {__instance.transform.position} was instantiated twice; " +
                    "detached the stale first instance so vanilla's clean-up destroys only a GameObject, not the zone's terrain data.");
                return;
            }

            // two distinct ZDOs in one zone: the one with fewer operations loses (a tie loses the
            // registered one), and its ZDO goes with it unless another peer owns it
            bool firstHasData = firstZdo != null && firstZdo.GetByteArray(ZDOVars.s_TCData) != null;
            bool ourHasData = zdo.GetByteArray(ZDOVars.s_TCData) != null;
            int firstOps = TerrainOps(firstZdo);
            int ourOps = TerrainOps(zdo);
            // Only predicts and logs the outcome; nothing here changes which one is destroyed. The
            // registered one loses when its count is at most ours, so 3 against 3 loses the
            // registered one.
            bool firstLoses = firstOps <= ourOps;
            ZDO loser = firstLoses ? firstZdo : zdo;
            bool loserHasOwner = loser != null && loser.HasOwner();
            bool loserIsOwned = loser != null && loser.IsOwner();
            // Counted as destroyed when nobody owns the losing ZDO or this peer owns it. When
            // another peer owns it, only the local GameObject goes.
            bool loserZdoDestroyed = !loserHasOwner || loserIsOwned;
            Plugin.Log.LogWarning(
                $"LetItGrow: two different terrain compiler ZDOs in the zone at {__instance.transform.position}. " +
                $"Registered: {firstZdo?.m_uid.ToString() ?? "?"} (has terrain data: {firstHasData}, {firstOps} operations). " +
                $"Arriving: {zdo.m_uid} (has terrain data: {ourHasData}, {ourOps} operations). " +
                "Valheim 1.0 keeps whichever holds more operations (a tie favours the arriving one), so vanilla will destroy " +
                (firstLoses ? "the registered one" : "the arriving one") +
                (loserZdoDestroyed
                    ? " - ITS ZDO WILL BE DESTROYED"
                    : " - ZDO survives (owned by another peer; only this machine's GameObject is removed)")
                + ".");
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"LetItGrow: the terrain compiler double-instantiation guard failed, letting vanilla run. {e}");
        }
    }
}
