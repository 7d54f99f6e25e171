/*
 * Harmony patches route the placing, removing, waking, growing and picking of pickables, and their
 * hover text, through NaturePickables. The placement prefix replaces the game's PlacePiece for
 * nature pieces and keeps only the animation, the rotation shuffle and the noise. The removal
 * prefix tries the hovered pickable first, then FarmingTargeting's target, and claims a pickable
 * only when NaturePickables allows it. Awake restores regrowing state before the game's body runs,
 * then reapplies regrow and sprout state for planted pickables. The hover text gains a regrow
 * countdown read from the ZDO's picked time.
 */
using System.Collections.Generic;
using HarmonyLib;
using Splatform;
using UnityEngine;

namespace LetItGrow.Farming
{
    public class NaturePiece : MonoBehaviour
    {
        public string DonorName;
    }

    [HarmonyPatch(typeof(Player), "PlacePiece")]
    public static class Player_PlacePiece_WildPatch
    {
        [HarmonyPrefix]
        public static bool Prefix(Player __instance, Piece piece, Vector3 pos, Quaternion rot, bool doAttack)
        {
            // Returning true lets the game's own PlacePiece handle a null piece and any piece that
            // is not a nature piece.
            if (piece == null || !NaturePickables.IsNaturePiece(piece.gameObject)) return true;

            NaturePickables.Place(piece.gameObject, pos, rot);

            // The original plays the placement animation when doAttack is set; keep that,
            // and only that, since it is presentation rather than state.
            if (doAttack)
            {
                ItemDrop.ItemData rightItem = __instance.GetRightItem();
                if (rightItem != null)
                {
                    __instance.FaceLookDirection();
                    __instance.m_zanim.SetTrigger(rightItem.m_shared.m_attack.m_attackAnimation);
                }
            }

            if (piece.m_randomInitBuildRotation)
            {
                // The integer overload excludes its upper bound, so the new rotation index is 0 to
                // 15.
                __instance.m_placeRotation = UnityEngine.Random.Range(0, 16);
            }
            __instance.AddNoise(50f);

            // Returning false skips the game's PlacePiece entirely, so only the steps above happen
            // for nature pieces.
            return false;
        }
    }

    [HarmonyPatch(typeof(Player), "RemovePiece")]
    public static class Player_RemovePiece_WildPatch
    {
        [HarmonyPrefix]
        public static bool Prefix(Player __instance, ref bool __result)
        {
            // Only the local player, with a camera and an eye, is handled here; any other case
            // falls back to the game's removal.
            if (__instance != Player.m_localPlayer) return true;
            if (GameCamera.instance == null || __instance.m_eye == null) return true;

            // The looked-at object first.
            if (__instance.m_hovering != null)
            {
                Pickable lookedAt = __instance.m_hovering.GetComponentInParent<Pickable>();
                if (lookedAt != null && NaturePickables.IsRemovableByUs(lookedAt))
                {
                    NaturePickables.Remove(__instance, lookedAt);
                    // Setting __result to false while skipping the game's method makes the caller
                    // see false, even though the pickable was removed.
                    __result = false;
                    return false;
                }
            }

            Pickable target;
            Piece piece;
            // The Piece output is not used; only a Pickable target that NaturePickables may remove
            // is taken.
            if (FarmingTargeting.FindRemovalTarget(__instance, false, out target, out piece)
                && target != null && NaturePickables.IsRemovableByUs(target))
            {
                NaturePickables.Remove(__instance, target);
                __result = false;
                return false;
            }

            return true;
        }
    }

    [HarmonyPatch(typeof(Pickable), "Awake")]
    public static class Pickable_Awake_WildPatch
    {
        [HarmonyPrefix]
        public static void Prefix(Pickable __instance)
        {
            // As a prefix this runs before the game's Awake body, so restored state is already in
            // place when that body executes.
            NaturePickables.RestoreRegrowing(__instance);
        }

        [HarmonyPostfix]
        public static void Postfix(Pickable __instance)
        {
            // For planted pickables, the sprout state follows m_picked as the game's Awake left
            // it.
            if (!NaturePickables.IsPlanted(__instance)) return;
            NaturePickables.ApplyRegrow(__instance);
            NaturePickables.ApplySprout(__instance, __instance.m_picked);
        }
    }

    [HarmonyPatch(typeof(Plant), "Grow")]
    public static class Plant_Grow_RegrowPatch
    {
        [HarmonyPostfix]
        public static void Postfix(GameObject __result)
        {
            NaturePickables.OnGrown(__result);
        }
    }

    [HarmonyPatch(typeof(Pickable), "SetPicked")]
    public static class Pickable_SetPicked_LostPatch
    {
        [HarmonyPrefix]
        public static void Prefix(Pickable __instance, bool picked)
        {
            if (!picked) return;
            // This logs a warning and does not stop the pick. It fires only when every check below
            // passes: the pickable is being picked, has no respawn time, has no hide object, is
            // planted, and this client owns it.
            if (__instance.m_respawnTimeMinutes > 0f) return;
            if (__instance.m_hideWhenPicked != null) return;
            if (!NaturePickables.IsPlanted(__instance)) return;
            // The owner check keeps the warning to a single client.
            if (!__instance.m_nview.IsOwner()) return;

            Plugin.Log.LogWarning(string.Format(
                "LetItGrow: planted '{0}' at {1:0.0} is about to be destroyed by picking - it has no regrow time.",
                Utils.GetPrefabName(__instance.gameObject), __instance.transform.position));
        }
    }

    [HarmonyPatch(typeof(Pickable), "SetPicked")]
    public static class Pickable_SetPicked_WildPatch
    {
        [HarmonyPostfix]
        public static void Postfix(Pickable __instance, bool picked)
        {
            if (!NaturePickables.IsPlanted(__instance)) return;
            // This runs for both picked and unpicked calls, so the sprout state tracks every
            // change.
            NaturePickables.ApplySprout(__instance, picked);
        }
    }

    /// <summary>
    /// One line under the pickable's name: how long until it grows back.
    /// </summary>
    [HarmonyPatch(typeof(Pickable), "GetHoverText")]
    public static class Pickable_GetHoverText_WildPatch
    {
        [HarmonyPostfix]
        public static void Postfix(Pickable __instance, ref string __result)
        {
            if (!ConfigManager.ShowGrowTimer.Value) return;
            if (ZNet.instance == null || !NaturePickables.IsPlanted(__instance)) return;

            Player localPlayer = Player.m_localPlayer;
            bool inPlaceMode = localPlayer != null && localPlayer.InPlaceMode();

            ZDO zdo = __instance.m_nview != null && __instance.m_nview.IsValid()
                ? __instance.m_nview.GetZDO()
                : null;
            if (zdo == null) return;

            string name = Localization.instance.Localize(__instance.GetHoverName());
            string removeHint = Localization.instance != null
                ? Localization.instance.Localize("\n[<color=yellow><b>$KEY_Remove</b></color>] $hud_remove")
                : "\n[<color=yellow><b>MMB</b></color>] Remove";
            // An unpicked pickable keeps the game's text, except in place mode, where it shows
            // only the name and the remove hint.
            if (!__instance.m_picked)
            {
                if (inPlaceMode) __result = name + removeHint;
                return;
            }

            long pickedTime = zdo.GetLong(ZDOVars.s_pickedTime, 0L);
            double regrowIn = NaturePickables.RegrowSeconds(__instance);
            // The picked time is stored in DateTime ticks, and a value of 1 or less counts as
            // unset, giving the full regrow time. For example, a regrow time of 600 s picked 120 s
            // ago leaves 480 s, shown as "8m 0s".
            double secondsLeft = pickedTime > 1L
                ? regrowIn - (ZNet.instance.GetTime() - new System.DateTime(pickedTime)).TotalSeconds
                : regrowIn;

            // Once the countdown reaches zero, "Regrowing..." shows until the pickable actually
            // respawns.
            string text = secondsLeft <= 0
                ? name + "\nRegrowing..."
                : name + "\nRegrows in " + Format(secondsLeft);

            __result = inPlaceMode ? text + removeHint : text;
        }

        private static string Format(double seconds)
        {
            System.TimeSpan t = System.TimeSpan.FromSeconds(seconds);
            // 3725 s gives "1h 2m" and 90 s gives "1m 30s"; below an hour, only the minute and
            // second components are shown.
            return t.TotalHours >= 1 ? string.Format("{0}h {1}m", (int)t.TotalHours, t.Minutes) : string.Format("{0}m {1}s", t.Minutes, t.Seconds);
        }
    }
}
