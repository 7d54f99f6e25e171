/*
 * Two Player postfixes drive cultivator farming for the local player. UpdateHover swaps the
 * hovered object for the crop or wild pickable that FarmingTargeting picks. While a cultivator
 * table is out, UpdatePlacement feeds input to the grid controller, runs hold-to-remove and
 * refreshes the preview; whenever the table is not active, it clears the preview.
 * IsCultivatorTableActive is the shared test, also used by the hover-text and TryPlacePiece
 * patches, and it caches the cultivator item's piece table once it can be found.
 */
using HarmonyLib;
using LetItGrow.Farming;
using UnityEngine;

namespace LetItGrow.Patches
{
    // ---- Placement grid: cultivator grid planting and crop removal ----

    // while a removing tool is out, aim the hover at the crop or wild pickable that would be removed
    [HarmonyPatch(typeof(Player), "UpdateHover")]
    public static class Player_UpdateHover_FarmingPatch
    {
        /// <summary>
        /// Runs after vanilla picks the hover, so a found removal target replaces it; with no
        /// target the vanilla hover stays.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer || !__instance.InPlaceMode() || __instance.IsDead())
            {
                return;
            }

            bool cultivator = Player_UpdatePlacement_GridPatch.IsCultivatorTableActive(__instance);
            // A non-cultivator table only counts if it allows removing pieces; when both apply,
            // the cultivator check wins.
            bool removalTable = !cultivator && __instance.m_buildPieces != null && __instance.m_buildPieces.m_canRemovePieces;
            if (!cultivator && !removalTable)
            {
                return;
            }

            if (FarmingTargeting.FindRemovalTarget(__instance, cultivator, out Pickable pickable, out Piece crop))
            {
                // A pickable target takes precedence over a crop piece.
                if (pickable != null)
                {
                    __instance.m_hovering = pickable.gameObject;
                    return;
                }
                if (crop != null)
                {
                    __instance.m_hovering = crop.gameObject;
                }
            }
        }
    }

    [HarmonyPatch(typeof(Player), "UpdatePlacement")]
    public static class Player_UpdatePlacement_GridPatch
    {
        private static PieceTable _cultivatorTable;
        private static bool _resolvedTable;

        [HarmonyPostfix]
        public static void Postfix(Player __instance, bool takeInput)
        {
            if (__instance != Player.m_localPlayer)
            {
                return;
            }

            // Leaving place mode or switching away from the cultivator clears any leftover grid
            // preview.
            if (!__instance.InPlaceMode() || !IsCultivatorTableActive(__instance))
            {
                GridPlacementController.ClearPreview();
                return;
            }

            // With takeInput false, or with chat focused, only the preview is refreshed.
            if (takeInput)
            {
                if (Chat.instance == null || !Chat.instance.HasFocus())
                {
                    GridPlacementController.HandleInput(__instance);
                    HandleCultivatorRemoval(__instance);
                }
            }

            GridPlacementController.UpdatePreview(__instance);
        }

        // hold-to-remove for crops and wild pickables while the cultivator is out
        private static void HandleCultivatorRemoval(Player player)
        {
            // No removal while the piece selection menu is open.
            if (Hud.IsPieceSelectionVisible())
            {
                return;
            }
            if (GridPlacementController.GridModeActive
                && Input.GetKeyUp(ConfigManager.GridConfirmKey.Value))
            {
                player.m_removePressedTime = -9999f; // confirm shortcut, not a removal press
                return;
            }

            // Acts only on a remove press less than 0.2 s old, and only once the remove delay has
            // passed since the last tool use. For example, a press at 10.00 passes the first test
            // at 10.15 but fails it at 10.25.
            if (Time.time - player.m_removePressedTime >= 0.2f
                || Time.time - player.m_lastToolUseTime <= player.m_removeDelay)
            {
                return;
            }
            // Setting the press time to -9999 makes the elapsed time huge, so one press removes at
            // most one target.
            player.m_removePressedTime = -9999f;

            // The current hover is tried first, pickable before crop piece, and each must pass its
            // own removable check.
            if (player.m_hovering != null)
            {
                Pickable hoveredPickable = player.m_hovering.GetComponentInParent<Pickable>();
                if (hoveredPickable != null
                    && NaturePickables.IsRemovableByUs(hoveredPickable))
                {
                    NaturePickables.Remove(player, hoveredPickable);
                    return;
                }

                Piece hoveredCropPiece = player.m_hovering.GetComponentInParent<Piece>();
                if (hoveredCropPiece != null
                    && FarmingTargeting.IsRemovableCrop(hoveredCropPiece))
                {
                    NaturePickables.RemoveCropPiece(player, hoveredCropPiece);
                    return;
                }
            }

            // Falls back to FindRemovalTarget in cultivator mode when the hover offered nothing
            // removable.
            if (FarmingTargeting.FindRemovalTarget(player, true,
                       out Pickable targetPickable, out Piece targetCrop))
            {
                if (targetPickable != null && NaturePickables.IsRemovableByUs(targetPickable))
                {
                    NaturePickables.Remove(player, targetPickable);
                    return;
                }

                if (targetCrop != null && FarmingTargeting.IsRemovableCrop(targetCrop))
                {
                    NaturePickables.RemoveCropPiece(player, targetCrop);
                }
            }
        }

        // the held cultivator, a cultivator piece table, or the cultivator item's own table
        public static bool IsCultivatorTableActive(Player player)
        {
            if (player == null)
            {
                return false;
            }

            // First test: the right-hand item, matched by drop prefab name or shared item name.
            ItemDrop.ItemData held = player.GetRightItem();
            if (held != null
                && (held.m_dropPrefab?.name == "Cultivator"
                    || held.m_shared?.m_name == "$item_cultivator"))
            {
                return true;
            }

            PieceTable table = player.m_buildPieces;
            // Second test: the active piece table's object name prefix.
            if (table != null
                && (table.name.StartsWith("_CultivatorPieceTable") || table.name.StartsWith("PieceTableCultivator")))
            {
                return true;
            }

            // Third test: the Cultivator item's own table from ObjectDB. _resolvedTable only
            // becomes true once the lookup finds a table, so it is retried on each call until
            // ObjectDB can supply it, then reused.
            if (!_resolvedTable)
            {
                GameObject cultivatorPrefab = ObjectDB.instance?.GetItemPrefab("Cultivator");
                _cultivatorTable = cultivatorPrefab?.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces;
                _resolvedTable = _cultivatorTable != null;
            }

            return _cultivatorTable != null && player.m_buildPieces == _cultivatorTable;
        }
    }
}
