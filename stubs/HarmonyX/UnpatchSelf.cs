// Stand-in for HarmonyX's Harmony.UnpatchSelf: BepInEx ships HarmonyX, whose Harmony has it;
// Lib.Harmony 2.4.3, which the plugin builds with here, does not.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>Removes every patch made under this instance's id, and no other.</summary>
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
