using System;
using HarmonyLib;
using LetItGrow.Farming;
using UnityEngine;

namespace LetItGrow.Patches
{
    // ---- World lifecycle: start / stop the keeper ----
    //
    // Started on ZNet.Start and stopped on ZNet.Shutdown (returning to the main menu or
    // quitting). The registry scan and the stats export only run on the server.
    [HarmonyPatch]
    public static class WorldLifecyclePatches
    {
        [HarmonyPatch(typeof(ZNet), nameof(ZNet.Start))]
        [HarmonyPostfix]
        public static void ZNet_Start_Postfix()
        {
            // One try covers every step, so a throw in an early call skips the later ones,
            // including the server-only scan and export. It is logged and not rethrown.
            try
            {
                ScarecrowKeeper.Start();
                // These registrations run on every peer, client or server. RPC_Purge itself
                // ignores calls unless running on the server.
                ScarecrowSettingsRpc.OnZNetStart();
                CropPurge.OnZNetStart();
                if (ZNet.instance != null && ZNet.instance.IsServer() && Plugin.Instance != null)
                {
                    Plugin.Instance.StartCoroutine(ScarecrowRegistry.ScanLoop());
                    FarmStatsExport.Start();
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"LetItGrow: {nameof(ZNet_Start_Postfix)} failed. {ex}");
            }
        }

        [HarmonyPatch(typeof(ZNet), nameof(ZNet.Shutdown))]
        [HarmonyPostfix]
        public static void ZNet_Shutdown_Postfix()
        {
            try
            {
                // Runs on every peer, though FarmStatsExport only starts on the server. Stop must
                // cope with never having been started.
                ScarecrowKeeper.Stop();
                FarmStatsExport.Stop();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"LetItGrow: {nameof(ZNet_Shutdown_Postfix)} failed (non-fatal). {ex}");
            }
        }
    }
}
