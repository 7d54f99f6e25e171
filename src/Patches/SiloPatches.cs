/*
 * Hooks the silo container. Alt-use opens the scarecrow link editor instead of the inventory, and
 * the hover text says whether the silo is shared or reserved for linked scarecrows. While the silo
 * is hovered, every eighth frame pulses a beam from each nearby scarecrow that counts this silo
 * among its silos in range.
 */
using System.Collections.Generic;
using HarmonyLib;
using LetItGrow.Farming;
using LetItGrow.UI;
using UnityEngine;

namespace LetItGrow.Patches
{
    // ---- Silo <-> Scarecrow links ----
    public static class SiloPatches
    {
        /// <summary>
        /// One list reused by every hover call; its Count is read right after it is passed to
        /// LinkedScarecrows.
        /// </summary>
        private static readonly List<ZDOID> Linked = new();

        // the link editor opens on Alt+E; a plain E still opens the silo
        [HarmonyPatch(typeof(Container), nameof(Container.Interact))]
        public static class Container_Interact_Patch
        {
            [HarmonyPrefix]
            public static bool Prefix(Container __instance, bool hold, bool alt, ref bool __result)
            {
                // A hold or a plain use goes to vanilla Container.Interact, as does any container
                // without a FarmSilo.
                if (hold || !alt)
                {
                    return true;
                }
                FarmSilo silo = __instance.GetComponent<FarmSilo>();
                if (silo == null)
                {
                    return true;
                }

                SiloLinkUI.OpenForSilo(silo);
                // Reports the interaction as handled and skips vanilla, so the inventory does not
                // open.
                __result = true;
                return false;
            }
        }

        [HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
        public static class Container_GetHoverText_Patch
        {
            [HarmonyPostfix]
            public static void Postfix(Container __instance, ref string __result)
            {
                FarmSilo silo = __instance.GetComponent<FarmSilo>();
                if (silo == null)
                {
                    return;
                }

                Vector3 pos = silo.transform.position;
                SiloLinks.LinkedScarecrows(pos, silo.Creator, Linked);
                // With no linked scarecrows the silo reads as shared; one link reads Reserved for
                // 1 linked Scarecrow, and three read Scarecrows.
                string suffix = Linked.Count == 0
                    ? "Shared with nearby Scarecrows"
                    : $"Reserved for {Linked.Count} linked Scarecrow{(Linked.Count == 1 ? "" : "s")}";
                __result += $"\n{suffix}\n[<color=yellow><b>{Localization.instance.Localize("$KEY_AltPlace")} + {Localization.instance.Localize("$KEY_Use")}</b></color>] Scarecrow links";

                // re-affirm the link visual while the player looks at it; cheap enough to do here
                if (Time.frameCount % 8 != 0)
                {
                    return;
                }
                foreach (ScarecrowController scarecrow in ScarecrowController.Instances)
                {
                    if (scarecrow == null)
                    {
                        continue;
                    }
                    // Comparing the squared distance with the squared MaxRange avoids a square
                    // root per scarecrow.
                    if ((scarecrow.transform.position - pos).sqrMagnitude > SiloLinks.MaxRange * SiloLinks.MaxRange)
                    {
                        continue;
                    }
                    // Only scarecrows already within MaxRange are asked for their silo list.
                    if (scarecrow.GetSilosInRange().Contains(silo))
                    {
                        LinkBeams.Pulse(scarecrow, silo);
                    }
                }
            }
        }
    }
}
