/*
 * Keeps game input away from the world while any of the mod's three panels is open, and lets
 * Pickable.RPC_Pick run with no local player. AnyOpen is the single switch. The camera prefix
 * skips mouse capture and frees the cursor, the two TakeInput postfixes force their results to
 * false, and the scroll postfix zeroes the wheel. EnforceFreeCursor is also called from the
 * plugin's OnGUI, so the cursor is freed on every GUI pass as well as around the camera update.
 * The RPC_Pick transpiler swaps each load-field-then-call pair for one static helper call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using LetItGrow.Farming;
using LetItGrow.UI;
using UnityEngine;

namespace LetItGrow.Patches
{
    public static class GuiInputPatches
    {
        // True while one of our own panels is open.
        public static bool AnyOpen
        {
            get
            {
                // Each panel has its own static flag, and a panel not listed here leaves world
                // input active underneath it.
                return ScarecrowUI.IsOpen || InventoryPickerGUI.IsOpen || SiloLinkUI.IsOpen;
            }
        }

        // Keeps the cursor unlocked and visible while a panel is open.
        public static void EnforceFreeCursor()
        {
            // With no panel open this returns at once and leaves cursor state to the game.
            if (!AnyOpen)
            {
                return;
            }
            if (Cursor.lockState != CursorLockMode.None)
            {
                Cursor.lockState = CursorLockMode.None;
            }
            if (!Cursor.visible)
            {
                Cursor.visible = true;
            }
        }

        [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
        public static class GameCamera_UpdateMouseCapture_Patch
        {
            [HarmonyPrefix]
            public static bool Prefix()
            {
                // Returning false makes Harmony skip the original UpdateMouseCapture, so the
                // camera cannot re-lock the cursor while a panel is open. With no panel open the
                // original runs as usual.
                if (!AnyOpen)
                {
                    return true;
                }
                EnforceFreeCursor();
                return false;
            }

            [HarmonyPostfix]
            public static void Postfix()
            {
                // Harmony runs postfixes even when a prefix skipped the original, so the cursor is
                // freed again after anything else patched into this method.
                EnforceFreeCursor();
            }
        }

        // No player or placement input reaches the world while a panel is open.
        [HarmonyPatch(typeof(Player), "TakeInput")]
        public static class Player_TakeInput_Patch
        {
            [HarmonyPostfix]
            public static void Postfix(ref bool __result)
            {
                // ANDing keeps a false from the game, so this patch can only block input and never
                // grants it.
                __result = __result && !AnyOpen;
            }
        }

        [HarmonyPatch(typeof(PlayerController), "TakeInput")]
        public static class PlayerController_TakeInput_Patch
        {
            [HarmonyPostfix]
            public static void Postfix(ref bool __result)
            {
                // This is the same rule as the Player patch, applied to PlayerController's own
                // input check.
                __result = __result && !AnyOpen;
            }
        }

        [HarmonyPatch(typeof(ZInput), "Internal_GetMouseScrollWheel")]
        public static class ZInput_MouseScrollWheel_Patch
        {
            [HarmonyPostfix]
            public static void Postfix(ref float __result)
            {
                if (AnyOpen)
                {
                    // The game's ZInput readers see no scrolling. The panels' IMGUI scroll views
                    // read Unity's GUI events instead, so they still scroll.
                    __result = 0f;
                }
            }
        }
    }

    // Pickable.RPC_Pick reads Player.m_localPlayer.GetZDOID(), which throws where there is
    // no local player (a dedicated server). The pair is replaced by a call that returns
    // ZDOID.None in that case.
    [HarmonyPatch(typeof(Pickable), nameof(Pickable.RPC_Pick))]
    public static class Pickable_RPC_Pick_HeadlessPatch
    {
        /// <summary>
        /// It gives the same value as the replaced pair when a local player exists. It takes
        /// nothing from the stack and leaves one ZDOID, exactly as the pair did, so it can stand in
        /// for them.
        /// </summary>
        public static ZDOID LocalPlayerZdoidOrNone()
        {
            Player local = Player.m_localPlayer;
            return local != null ? local.GetZDOID() : ZDOID.None;
        }

        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            // The instructions are copied into a list so they can be replaced and removed by
            // index.
            List<CodeInstruction> list = instructions.ToList();
            FieldInfo localPlayerField = AccessTools.Field(typeof(Player), nameof(Player.m_localPlayer));
            MethodInfo getZdoidMethod = AccessTools.Method(typeof(Character), nameof(Character.GetZDOID));
            MethodInfo replacement = AccessTools.Method(typeof(Pickable_RPC_Pick_HeadlessPatch), nameof(LocalPlayerZdoidOrNone));
            // If any member fails to bind, the IL is returned unchanged rather than rewritten
            // against a null member.
            if (localPlayerField == null || getZdoidMethod == null || replacement == null)
            {
                Plugin.Log.LogWarning("LetItGrow: Pickable.RPC_Pick headless guard could not bind Player.m_localPlayer / Character.GetZDOID - RPC_Pick left untouched.");
                return list;
            }
            int matches = 0;
            // The i + 1 bound keeps the look-ahead in range. After a replacement the list shrinks
            // by one and scanning continues past the new call, so each pair is replaced once.
            for (int i = 0; i + 1 < list.Count; i++)
            {
                if (!list[i].LoadsField(localPlayerField) || !list[i + 1].Calls(getZdoidMethod))
                {
                    continue;
                }
                CodeInstruction call = new CodeInstruction(OpCodes.Call, replacement);
                // Labels and exception-block markers from both removed instructions move to the
                // new call. Branches that targeted either one then land on it, and try/catch
                // boundaries stay put.
                call.labels.AddRange(list[i].labels);
                call.labels.AddRange(list[i + 1].labels);
                call.blocks.AddRange(list[i].blocks);
                call.blocks.AddRange(list[i + 1].blocks);
                list[i] = call;
                list.RemoveAt(i + 1);
                matches++;
            }
            if (matches == 0)
            {
                Plugin.Log.LogDebug("LetItGrow: Pickable.RPC_Pick has no 'Player.m_localPlayer.GetZDOID()' pair to guard - already headless-safe on this build (or another copy of this patch got there first). Left untouched.");
            }
            else if (ConfigManager.DebugLogging.Value)
            {
                Plugin.Log.LogInfo("LetItGrow: Pickable.RPC_Pick headless guard in place (" + matches + " site(s)).");
            }
            return list;
        }
    }
}
