using HarmonyLib;
using LetItGrow.Farming;

namespace LetItGrow.Patches
{
    /// <summary>
    /// Growth speed: divides the plant's grow time by the configured multiplier.
    /// </summary>
    [HarmonyPatch(typeof(Plant), nameof(Plant.GetGrowTime))]
    public static class Plant_GetGrowTime_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(ref float __result)
        {
            float multiplier = ConfigManager.GrowthSpeedMultiplier.Value;
            // A zero or negative multiplier leaves grow time unchanged and avoids dividing by
            // zero. With a multiplier of 2, 3000 seconds becomes 1500.
            if (multiplier > 0f)
            {
                __result /= multiplier;
            }
        }
    }
}
