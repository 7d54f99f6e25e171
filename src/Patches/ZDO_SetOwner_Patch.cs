using HarmonyLib;
using LetItGrow.Farming;

namespace LetItGrow.Patches;

// Keeps scarecrow ZDOs owned by the hosting server: on the server, handing a scarecrow ZDO to
// any other peer is refused.
[HarmonyPatch(typeof(ZDO), nameof(ZDO.SetOwner))]
public static class ZDO_SetOwner_Patch
{
    /// <summary>
    /// Compared against ZDO.GetPrefab(), which holds the stable hash of the prefab name.
    /// </summary>
    private static readonly int ScarecrowHash = FarmPrefabManager.ScarecrowPrefabName.GetStableHashCode();

    [HarmonyPrefix]
    public static bool Prefix(ZDO __instance, long uid)
    {
        if (ZNet.instance == null || !ZNet.instance.IsServer())
        {
            return true;
        }
        // Ownership moving to the server itself always passes, and so does every SetOwner on
        // clients. Returning false skips vanilla SetOwner, leaving the owner unchanged.
        if (uid == ZDOMan.GetSessionID())
        {
            return true;
        }
        return __instance.GetPrefab() != ScarecrowHash;
    }
}
