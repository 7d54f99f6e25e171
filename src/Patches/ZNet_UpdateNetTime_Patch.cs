using HarmonyLib;

namespace LetItGrow.Patches
{
    // ---- Away-progress clock: can only run while the server is running ----
    //
    // The server keeps the clock moving while nobody is connected. Gated on:
    //   * AwayTendingTimeFlows  (config)
    //   * IsServer()            (host / single-player only while hosting)
    //   * GetNrOfPlayers() == 0 (as soon as anyone joins, normal time resumes)
    [HarmonyPatch(typeof(ZNet), nameof(ZNet.UpdateNetTime))]
    public static class ZNet_UpdateNetTime_Patch
    {
        /// <summary>
        /// Adds the frame's dt to m_netTime only when all three gates pass. With players connected,
        /// the time is left as UpdateNetTime set it.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(ZNet __instance, float dt)
        {
            if (!ConfigManager.AwayTendingTimeFlows.Value)
            {
                return;
            }

            if (!__instance.IsServer())
            {
                return;
            }

            // Any connected player stops the extra advance.
            if (__instance.GetNrOfPlayers() > 0)
            {
                return;
            }

            __instance.m_netTime += dt;
        }
    }
}
