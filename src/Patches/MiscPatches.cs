/*
 * Holds two Harmony patches: one relaxes VersionCheck.IsVersionOk, the other logs the destruction
 * of the mod's two building pieces. The version postfix reads the private
 * ReceivedMinimumRequiredVersion field through Harmony's triple-underscore injection. The destroy
 * prefix runs before WearNTear.Destroy(HitData, bool), filters pieces by prefab hash, and writes
 * one warning with health, support, terrain, ownership and hit details.
 */
using System;
using HarmonyLib;
using ServerSync;
using LetItGrow.Farming;
using UnityEngine;

namespace LetItGrow.Patches
{
    // A server without the mod sends no minimum required version; accept it.
    [HarmonyPatch(typeof(VersionCheck), "IsVersionOk")]
    public static class VersionCheck_ServerWithoutTheMod_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(string ___ReceivedMinimumRequiredVersion, ref bool __result)
        {
            // Only a null field counts as absent. Any received value leaves the original verdict
            // untouched.
            if (___ReceivedMinimumRequiredVersion == null)
            {
                __result = true;
            }
        }
    }

    // Logs how and where a Farm Silo or Scarecrow was destroyed. Prefix, never blocking.
    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Destroy), new Type[] { typeof(HitData), typeof(bool) })]
    public static class PieceDestroyDiagnostics
    {
        // These hashes are computed once with GetStableHashCode, the hash a ZDO stores for its
        // prefab, so one integer compare identifies the piece.
        private static readonly int SiloHash = FarmPrefabManager.FarmSiloPrefabName.GetStableHashCode();
        private static readonly int ScarecrowHash = FarmPrefabManager.ScarecrowPrefabName.GetStableHashCode();

        [HarmonyPrefix]
        public static void Prefix(WearNTear __instance, HitData hitData, bool blockDrop)
        {
            try
            {
                ZNetView nview = __instance != null ? __instance.m_nview : null;
                // IsValid guards against a view whose ZDO is gone. Without a ZDO there is no
                // prefab to test, so nothing is logged.
                ZDO zdo = nview != null && nview.IsValid() ? nview.GetZDO() : null;
                if (zdo == null)
                {
                    return;
                }
                int prefab = zdo.GetPrefab();
                string what;
                if (prefab == SiloHash)
                {
                    what = "Farm Silo";
                }
                else if (prefab == ScarecrowHash)
                {
                    what = "Scarecrow";
                }
                else
                {
                    return;
                }
                Vector3 where = __instance.transform.position;
                // The prefab's m_health is the fallback when the ZDO stores no health, and it is
                // also the maximum shown in the log line.
                float health = zdo.GetFloat(ZDOVars.s_health, __instance.m_health);
                float support = __instance.GetSupport();
                float minSupport = __instance.GetMinSupport();
                // Support at or above the minimum counts as supported. The no-hit-data branch uses
                // this to tell a removal from a collapse.
                bool supported = support >= minSupport;
                bool heightmapPresent = Heightmap.FindHeightmap(where) != null;
                bool terrainRebuilding = Heightmap.HaveQueuedRebuild(where, 64f);
                string onWhom = ZNet.instance != null && ZNet.instance.IsServer() ? "server" : "client";
                string how;
                if (hitData == null)
                {
                    how = supported
                        ? "no hit data and support was fine - a removal (hammer, or a mod/script calling Remove)"
                        : "no hit data and support BELOW minimum - structural collapse (ground missing or not yet built under it)";
                }
                else
                {
                    Character attacker = hitData.GetAttacker();
                    // There are three cases. A loaded character gives its name and prefab,
                    // ZDOID.None means the hit had no source, and any other id is a source not
                    // instantiated on this machine.
                    string who = attacker != null
                        ? attacker.m_name + " (" + Utils.GetPrefabName(attacker.gameObject) + ")"
                        : (hitData.m_attacker == ZDOID.None ? "no attacker" : "attacker ZDO " + hitData.m_attacker + " (not instantiated here)");
                    how = "hit for " + hitData.GetTotalDamage().ToString("0") + " (" + hitData.m_hitType + ") by " + who;
                }
                Plugin.Log.LogWarning("LetItGrow: " + what + " at " + where + " destroyed on the " + onWhom + " - " + how + ". "
                    + "health " + health.ToString("0.#") + "/" + __instance.m_health.ToString("0")
                    + ", support " + support.ToString("0.#") + " (min " + minSupport.ToString("0.#") + "), "
                    + "heightmap " + (heightmapPresent ? "present" : "MISSING") + (terrainRebuilding ? ", terrain mid-rebuild" : "") + ", "
                    + "owner " + zdo.GetOwner() + (nview.IsOwner() ? " (this machine)" : "") + ", drops " + (blockDrop ? "blocked" : "allowed") + ".");
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so a diagnostic problem cannot escape the
                // prefix and interfere with the destroy.
                Plugin.Log.LogError("LetItGrow: piece-destroy diagnostic failed (non-fatal). " + ex);
            }
        }
    }
}
