using HarmonyLib;
using LetItGrow.Farming;

namespace LetItGrow.Patches
{
    // ---- Grid planting: a placement click confirms the whole grid ----
    //
    // With grid mode on and the cultivator out, placing a piece that costs resources is handed
    // to the grid controller instead of the single vanilla placement.
    [HarmonyPatch(typeof(Player), "TryPlacePiece")]
    public static class Player_TryPlacePiece_GridPatch
    {
        /// <summary>
        /// Returning false skips vanilla placement, and __result hands Confirm's outcome back to
        /// the caller.
        /// </summary>
        [HarmonyPrefix]
        public static bool Prefix(Player __instance, ref bool __result)
        {
            if (!GridPlacementController.GridModeActive
                || __instance != Player.m_localPlayer
                || !Player_UpdatePlacement_GridPatch.IsCultivatorTableActive(__instance))
            {
                return true;
            }

            Piece piece = __instance.m_buildPieces?.GetSelectedPrefab()?.GetComponent<Piece>();
            // Pieces with no resource list keep vanilla single placement and are never
            // grid-confirmed.
            if (piece == null || piece.m_resources == null || piece.m_resources.Length == 0)
            {
                return true;
            }

            __result = GridPlacementController.Confirm(__instance);
            return false;
        }
    }
}
