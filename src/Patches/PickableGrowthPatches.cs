/*
 * Two Harmony postfixes on Plant. The first rewrites the status vanilla UpdateHealth has just
 * computed, turning each of seven blocking statuses into Healthy when its Ignore setting is on.
 * The second adds a remaining-time line to the hover text. In place mode with a cultivator or a
 * removing piece table, it also adds the remove key hint.
 */
using System;
using HarmonyLib;
using LetItGrow.Farming;

namespace LetItGrow.Patches
{
    [HarmonyPatch(typeof(Plant), "UpdateHealth")]
    public static class Plant_UpdateHealth_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(Plant __instance)
        {
            Plant.Status originalStatus = __instance.m_status;
            // A status whose toggle is off, or any status not listed, maps to itself; for example,
            // TooCold with IgnoreColdRequirement off stays TooCold.
            Plant.Status newStatus = originalStatus switch
            {
                Plant.Status.NoSun           when ConfigManager.IgnoreSunRequirement.Value          => Plant.Status.Healthy,
                Plant.Status.NotEnoughSpace  when ConfigManager.IgnoreSpaceRequirement.Value        => Plant.Status.Healthy,
                Plant.Status.WrongBiome      when ConfigManager.IgnoreBiomeRequirement.Value        => Plant.Status.Healthy,
                Plant.Status.NotCultivated   when ConfigManager.IgnoreCultivationRequirement.Value  => Plant.Status.Healthy,
                Plant.Status.NoAttachPiece   when ConfigManager.IgnoreAttachRequirement.Value       => Plant.Status.Healthy,
                Plant.Status.TooHot          when ConfigManager.IgnoreHeatRequirement.Value         => Plant.Status.Healthy,
                Plant.Status.TooCold         when ConfigManager.IgnoreColdRequirement.Value         => Plant.Status.Healthy,
                _ => originalStatus
            };

            // Unchanged statuses return early, so the debug log only records real overrides.
            if (newStatus == originalStatus)
            {
                return;
            }

            __instance.m_status = newStatus;

            if (ConfigManager.DebugLogging.Value)
            {
                Plugin.Log.LogInfo($"LetItGrow: overrode {__instance.m_name} status {originalStatus} -> {newStatus}");
            }
        }
    }

    // grow timer on the plant's hover text, plus the removal hint while a removing tool is out
    [HarmonyPatch(typeof(Plant), "GetHoverText")]
    public static class Plant_GetHoverText_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(Plant __instance, ref string __result)
        {
            if (!ConfigManager.ShowGrowTimer.Value)
            {
                return;
            }

            // Zero or negative remaining time, from a plant past its grow time, shows Ready to
            // harvest instead of a countdown.
            double remaining = __instance.GetGrowTime() - __instance.TimeSincePlanted();
            __result += remaining <= 0d ? "\nReady to harvest" : "\nReady in " + FormatRemaining(remaining);

            Player player = Player.m_localPlayer;
            if (player != null && player.InPlaceMode())
            {
                if (Player_UpdatePlacement_GridPatch.IsCultivatorTableActive(player)
                    || (player.m_buildPieces != null && player.m_buildPieces.m_canRemovePieces))
                {
                    // Falls back to a fixed MMB label when there is no Localization instance to
                    // expand the key placeholder.
                    __result += Localization.instance != null
                        ? Localization.instance.Localize("\n[<color=yellow><b>$KEY_Remove</b></color>] $hud_remove")
                        : "\n[<color=yellow><b>MMB</b></color>] Remove";
                }
            }
        }

        /// <summary>
        /// Shows whole hours and minutes from one hour up, otherwise minutes and seconds. For
        /// example, 5400 s gives 1h 30m, 90061 s gives 25h 1m, and 95 s gives 1m 35s.
        /// </summary>
        private static string FormatRemaining(double seconds)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            if (span.TotalHours >= 1d)
            {
                return $"{(int)span.TotalHours}h {span.Minutes}m";
            }
            return $"{span.Minutes}m {span.Seconds}s";
        }
    }
}
