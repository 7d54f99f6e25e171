using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LetItGrow.Farming
{
    /// <summary>A crop worth putting in a farm, described the way the picker and the chest label want to read it.</summary>
    public sealed class CropInfo
    {
        /// <summary>What gets placed - the Plant prefab, or the pickable node itself.</summary>
        public GameObject PiecePrefab;

        public string SeedItemName;
        public string SeedDisplayName;
        public int SeedCost;

        /// <summary>Null for a crop that grows into a tree - the Scarecrow cannot harvest those, and the picker says so.</summary>
        public string HarvestItemName;

        public string HarvestDisplayName;
        public int HarvestAmount;
        public int HarvestMaxStack = 1;

        /// <summary>The grown prefab's hash when its pickable does not respawn on its own; 0 otherwise.</summary>
        public int GrownHash;

        /// <summary>
        /// Both conditions must hold: GrownHash is non-zero only for a grown pickable that does not
        /// respawn by itself, and the hash must also be on the NaturePickables regrow list.
        /// </summary>
        public bool RegrowsInPlace => GrownHash != 0 && NaturePickables.IsOnRegrowList(GrownHash);

        public bool IsHarvestable => HarvestItemName != null;

        /// <summary>Pays back what it cost - the only crops a farm of these should be made of.</summary>
        public bool SelfSustaining => IsHarvestable && HarvestItemName == SeedItemName && HarvestAmount >= SeedCost;

        public string RatioText
        {
            get
            {
                // Checked in this order, so a tree crop never reaches the regrow or ratio text,
                // and a regrowing crop reads as regrowing even if it would also pay back.
                if (!IsHarvestable) return "grows into a tree - the Scarecrow cannot harvest it";
                if (RegrowsInPlace) return $"{SeedCost} seed, then regrows in place";

                return SelfSustaining
                    ? $"{SeedCost} seed -> {HarvestAmount} back, self-sustaining"
                    : $"{SeedCost} seed -> {HarvestAmount} {HarvestDisplayName}, needs restocking";
            }
        }

        /// <summary>
        /// Sort key for listing: self-sustaining crops first, then other harvestable crops, then
        /// tree crops.
        /// </summary>
        public int Rank => SelfSustaining ? 0 : (IsHarvestable ? 1 : 2);
    }

    /// <summary>
    /// Every plantable crop, discovered rather than written down: the Plant prefabs in ZNetScene,
    /// the nature pieces, and whatever the Cultivator's piece table holds. A prefab whose first
    /// requirement is one item is a crop, keyed by that seed item.
    /// </summary>
    public static class CropRegistry
    {
        /// <summary>
        /// Keyed by the seed item's name. The first prefab to claim a seed keeps it, because TryAdd
        /// skips a seed already present.
        /// </summary>
        static Dictionary<string, CropInfo> _crops;
        /// <summary>
        /// The two caches below are derived from _crops. They are rebuilt when null or empty, and
        /// Invalidate clears them together with it.
        /// </summary>
        static HashSet<int> _grownPickableHashes;
        static HashSet<string> _farmItems;

        public static IReadOnlyDictionary<string, CropInfo> Crops
        {
            get
            {
                // An empty build is a build that ran too early - ZNetScene or ObjectDB still
                // null - and keeping it would leave the picker empty for good.
                // Empty means "try again from scratch".
                if (_crops == null || _crops.Count == 0) Build();

                return _crops;
            }
        }

        /// <summary>The piece a seed places, or null when no crop uses that seed.</summary>
        public static GameObject ResolvePieceForSeed(string seedItemName)
        {
            // The key must not be null; Dictionary.TryGetValue throws on a null key.
            return Crops.TryGetValue(seedItemName, out var crop) ? crop.PiecePrefab : null;
        }

        /// <summary>
        /// Plant prefabs and pickables both, because a `natural` crop's piece is the game's own asset
        /// or one of ours - the field has to be able to resolve either to place one.
        /// </summary>
        public static GameObject FindPiecePrefab(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName)) return null;

            var prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabName) : null;

            // A ZNetScene prefab wins over a nature piece of the same name.
            return prefab != null ? prefab : NaturePickables.FindPiece(prefabName);
        }

        public static CropInfo FindByPiecePrefabName(string prefabName)
        {
            return Crops.Values.FirstOrDefault(c => c.PiecePrefab != null && c.PiecePrefab.name == prefabName);
        }

        /// <summary>
        /// The crop that closes this one's loop: its seed is this one's harvest and its harvest is
        /// this one's seed. Only asked for a harvestable crop that does not pay for itself.
        /// </summary>
        public static CropInfo FindPartner(CropInfo crop)
        {
            if (crop == null || !crop.IsHarvestable || crop.SelfSustaining) return null;

            // The crop itself is excluded; if several crops close the loop, the first in
            // dictionary order is returned.
            return Crops.Values.FirstOrDefault(c => c != crop && c.SeedItemName == crop.HarvestItemName && c.HarvestItemName == crop.SeedItemName);
        }

        /// <summary>How many of the crop's plantings one partner harvest pays for - at least 1, or 0 without a pair.</summary>
        public static int BreakEvenRatio(CropInfo crop, CropInfo partner)
        {
            // Integer division. Partner harvest 3 at seed cost 1 gives 3; partner harvest 1 at
            // seed cost 2 gives 0, which is raised to 1. SeedCost is floored again so the divisor
            // is never 0.
            return crop == null || partner == null ? 0 : Mathf.Max(1, partner.HarvestAmount / Mathf.Max(1, crop.SeedCost));
        }

        public static void Invalidate()
        {
            // The next read of Crops rebuilds, and the two caches rebuild on their next use.
            _crops = null;
            _farmItems = null;
            _grownPickableHashes = null;
        }

        /// <summary>Whether a prefab hash is the grown, pickable stage of a known crop, or the donor of a nature piece.</summary>
        public static bool IsGrownCropPickable(int prefabHash)
        {
            // Like Crops, an empty set counts as not built, so it is rebuilt on every call while
            // no grown pickable is known.
            if (_grownPickableHashes == null || _grownPickableHashes.Count == 0)
            {
                _grownPickableHashes = new HashSet<int>();

                foreach (var crop in Crops.Values)
                {
                    if (crop.PiecePrefab == null) continue;

                    var plant = crop.PiecePrefab.GetComponent<Plant>();

                    // A Plant whose m_grownPrefabs is null falls through to the nature piece
                    // check.
                    if (plant?.m_grownPrefabs != null)
                    {
                        foreach (var grown in plant.m_grownPrefabs)
                        {
                            if (grown == null || grown.GetComponentInChildren<Pickable>(true) == null) continue;

                            // Every grown prefab carrying a Pickable (inactive children included)
                            // is recorded, not only the first one ResolveHarvest used.
                            _grownPickableHashes.Add(grown.name.GetStableHashCode());
                        }
                    }
                    else
                    {
                        var piece = crop.PiecePrefab.GetComponent<NaturePiece>();

                        if (piece != null && !string.IsNullOrEmpty(piece.DonorName)) _grownPickableHashes.Add(piece.DonorName.GetStableHashCode());
                    }
                }
            }

            return _grownPickableHashes.Contains(prefabHash);
        }

        /// <summary>Whether an item is a seed or a product of any known crop.</summary>
        public static bool IsFarmItem(string itemName)
        {
            if (_farmItems == null || _farmItems.Count == 0)
            {
                _farmItems = new HashSet<string>();

                foreach (var crop in Crops.Values)
                {
                    _farmItems.Add(crop.SeedItemName);
                    // A tree crop contributes only its seed.
                    if (crop.HarvestItemName != null) _farmItems.Add(crop.HarvestItemName);
                }
            }

            return _farmItems.Contains(itemName);
        }

        static void Build()
        {
            // A fresh dictionary each time, so a retry after an empty build never keeps stale
            // entries.
            _crops = new Dictionary<string, CropInfo>();

            // The order sets precedence for a shared seed: Plant prefabs, then nature pieces, then
            // the Cultivator table. Each count covers only the crops that source newly added.
            var fromPlantPrefabs = AddFromPlantPrefabs();
            var fromNaturePieces = AddFromNaturePieces();
            var fromCultivatorTable = AddFromCultivatorTable();

            // Zero crops is usually a build that ran before the world was up; the next open
            // of the picker builds again.
            if (_crops.Count == 0)
            {
                Plugin.Log.LogWarning(
                    $"LetItGrow: found NO plantable crops. The crop picker will be empty. " +
                    $"(ZNetScene.instance={(ZNetScene.instance != null ? "ok" : "NULL")}, " +
                    $"ObjectDB.instance={(ObjectDB.instance != null ? "ok" : "NULL")}) " +
                    $"This will retry the next time the picker is opened.");
            }
            else if (ConfigManager.DebugLogging.Value)
            {
                // PiecePrefab is always set by TryAdd, so reading its name here cannot hit null.
                Plugin.Log.LogInfo(
                    $"LetItGrow: crop registry built - {_crops.Count} crops " +
                    $"({fromPlantPrefabs} from Plant prefabs, {fromNaturePieces} planted wild pickables, {fromCultivatorTable} added from the Cultivator table). " +
                    string.Join(" | ", _crops.Values.OrderBy(c => c.Rank).ThenBy(c => c.SeedDisplayName).Select(c => $"{c.PiecePrefab.name}: {c.SeedDisplayName} ({c.RatioText})")));
            }
        }

        // Every prefab in ZNetScene that carries a Plant.
        static int AddFromPlantPrefabs()
        {
            // Before ZNetScene is up this adds nothing, which leads to the empty-build retry.
            if (ZNetScene.instance?.m_prefabs == null) return 0;

            var added = 0;

            foreach (var prefab in ZNetScene.instance.m_prefabs)
            {
                if (prefab != null && prefab.GetComponent<Plant>() != null && TryAdd(prefab)) added++;
            }

            return added;
        }

        // The `natural` content: every nature piece NaturePickables provides.
        static int AddFromNaturePieces()
        {
            var added = 0;

            foreach (var piece in NaturePickables.Pieces)
            {
                if (TryAdd(piece)) added++;
            }

            return added;
        }

        // What the Cultivator's own piece table holds - kept as the third source because it can
        // name a Plant or nature piece the scene does not list.
        static int AddFromCultivatorTable()
        {
            var cultivator = ObjectDB.instance?.GetItemPrefab("Cultivator");
            var table = cultivator?.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces;
            if (table?.m_pieces == null) return 0;

            var added = 0;

            foreach (var prefab in table.m_pieces)
            {
                if (prefab == null) continue;

                // Other entries in the table are not crops and are skipped.
                if (prefab.GetComponent<Plant>() != null || NaturePickables.IsNaturePiece(prefab))
                {
                    if (TryAdd(prefab)) added++;
                }
            }

            return added;
        }

        static bool TryAdd(GameObject prefab)
        {
            var piece = prefab.GetComponent<Piece>();
            // A piece with no requirements has no seed and cannot be keyed.
            if (piece?.m_resources == null || piece.m_resources.Length == 0) return false;

            // Only the first requirement is read as the seed; any further requirements are
            // ignored.
            var seedRequirement = piece.m_resources[0];
            var seedItem = seedRequirement.m_resItem?.m_itemData?.m_shared?.m_name;
            // A second prefab using an already registered seed is dropped.
            if (string.IsNullOrEmpty(seedItem) || _crops.ContainsKey(seedItem)) return false;

            var crop = new CropInfo
            {
                PiecePrefab = prefab,
                SeedItemName = seedItem,
                SeedDisplayName = Localize(seedItem),
                SeedCost = Mathf.Max(1, seedRequirement.m_amount),
            };

            // If neither resolver finds a dropped item, HarvestItemName stays null and the crop
            // counts as a tree.
            var plant = prefab.GetComponent<Plant>();

            if (plant != null)
            {
                ResolveHarvest(plant, crop);
            }
            else
            {
                // A piece without a Plant carries its own Pickable.
                ResolveOwnPickable(prefab, crop);
            }

            _crops[seedItem] = crop;
            return true;
        }

        static void ResolveHarvest(Plant plant, CropInfo info)
        {
            if (plant?.m_grownPrefabs == null) return;

            // Checked in order - the first grown prefab whose Pickable drops an item is the
            // full plant, and its item is the crop.
            foreach (var grown in plant.m_grownPrefabs)
            {
                var pickable = grown != null ? grown.GetComponentInChildren<Pickable>(true) : null;
                var item = pickable?.m_itemPrefab?.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_name;
                if (string.IsNullOrEmpty(item)) continue;

                info.HarvestItemName = item;
                info.HarvestDisplayName = Localize(item);
                // Amounts and stack sizes are floored at 1, so a zero value in the data never
                // yields a zero ratio or stack.
                info.HarvestAmount = Mathf.Max(1, pickable.m_amount);
                info.HarvestMaxStack = Mathf.Max(1, pickable.m_itemPrefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize);

                // A pickable with no positive respawn time does not come back by itself, so its
                // grown prefab's hash is remembered; one that respawns gets 0.
                info.GrownHash = pickable.m_respawnTimeMinutes <= 0 ? grown.name.GetStableHashCode() : 0;

                return;
            }
        }

        // A piece without a Plant has no grown prefab to follow, so the harvest is read off the
        // Pickable under the node itself.
        static void ResolveOwnPickable(GameObject prefab, CropInfo info)
        {
            var pickable = prefab.GetComponentInChildren<Pickable>(true);
            var item = pickable?.m_itemPrefab?.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_name;
            if (string.IsNullOrEmpty(item)) return;

            // GrownHash is never set on this path, so a crop without a Plant never reports
            // RegrowsInPlace.
            info.HarvestItemName = item;
            info.HarvestDisplayName = Localize(item);
            info.HarvestAmount = Mathf.Max(1, pickable.m_amount);
            info.HarvestMaxStack = Mathf.Max(1, pickable.m_itemPrefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize);
        }

        static string Localize(string token)
        {
            // Before Localization exists, the raw token is shown instead.
            return Localization.instance != null ? Localization.instance.Localize(token) : token;
        }
    }
}
