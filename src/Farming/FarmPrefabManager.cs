/*
 * Builds the mod's two buildable pieces by cloning existing game prefabs, rewriting their piece
 * data and adding the mod's behaviour components. The clones are then registered with the network
 * scene and the hammer's build table. TryRegister is called from several Harmony hooks and does
 * nothing until both ZNetScene and ObjectDB are ready. Every step it runs checks for earlier work,
 * so repeated calls are harmless. The clones live under a hidden, inactive holder that survives
 * scene loads, and these cached clones are the objects the config change handlers later re-offset.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace LetItGrow.Farming
{
    public static class FarmPrefabManager
    {
        public const string ScarecrowPrefabName = "LetItGrow_Scarecrow";
        public const string FarmSiloPrefabName = "LetItGrow_FarmSilo";

        private const string HolderName = "LetItGrow_PrefabContainer";

        private static GameObject _holder;

        private static GameObject _siloClone;
        private static GameObject _scarecrowClone;
        private static int _siloHash;
        private static int _scarecrowHash;

        /// <summary>
        /// The first test catches a true null reference. The second uses Unity's overloaded
        /// comparison, which also treats a destroyed object as null, so a clone lost with its scene
        /// gets rebuilt.
        /// </summary>
        private static bool IsAlive(Object o) => o is not null && o != null;

        /// <summary>
        /// Created lazily and set inactive, so children instantiated under it stay inactive in the
        /// hierarchy and their Awake methods do not run. DontDestroyOnLoad keeps it through scene
        /// changes, and if it is destroyed anyway a fresh holder is made.
        /// </summary>
        internal static GameObject Holder
        {
            get
            {
                if (IsAlive(_holder)) return _holder;

                _holder = new GameObject(HolderName);
                _holder.SetActive(false);
                Object.DontDestroyOnLoad(_holder);
                return _holder;
            }
        }

        /// <summary>
        /// Uses Wood as a probe that the item list is populated, because the piece costs look items
        /// up by name.
        /// </summary>
        private static bool ObjectDbReady()
        {
            return ObjectDB.instance != null && ObjectDB.instance.GetItemPrefab("Wood") != null;
        }

        /// <summary>
        /// The bundle is loaded before the clones are built because dressing their meshes needs it.
        /// Any exception is logged so that a failure here does not break the patched game method.
        /// </summary>
        public static void TryRegister()
        {
            try
            {
                if (ZNetScene.instance == null || !ObjectDbReady()) return;

                FarmAssetBundle.Load();

                if (EnsureSiloClone())
                {
                    Register(_siloClone, _siloHash, FarmSiloPrefabName);
                    AddToHammer(_siloClone, "Farm Silo");
                }

                if (EnsureScarecrowClone())
                {
                    Register(_scarecrowClone, _scarecrowHash, ScarecrowPrefabName);
                    AddToHammer(_scarecrowClone, "Scarecrow");
                }

                NaturePickables.TryRegister(Holder);
                WireVisualOffsetHooks();
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"LetItGrow: registering pieces failed (the mod keeps working, pieces may be missing). {ex}");
            }
        }

        /// <summary>
        /// Prevents the SettingChanged handlers from being added more than once across the many
        /// TryRegister calls.
        /// </summary>
        private static bool _visualOffsetHooksWired;

        private static void WireVisualOffsetHooks()
        {
            if (_visualOffsetHooksWired) return;
            _visualOffsetHooksWired = true;

            // The handlers read the clone fields when the setting changes, so they act on
            // whichever clone is current at that moment.
            ConfigManager.ScarecrowVisualYOffset.SourceConfig.SettingChanged += (_, __) =>
                FarmAssetBundle.ReapplyOffset(_scarecrowClone, "scarecrow");
            ConfigManager.FarmSiloVisualYOffset.SourceConfig.SettingChanged += (_, __) =>
                FarmAssetBundle.ReapplyOffset(_siloClone, "farm_silo");
        }

        /// <summary>
        /// Returns null when the item is missing, and the callers drop null entries, so a piece
        /// just costs less instead of failing. Materials are marked as recovered when the piece is
        /// deconstructed.
        /// </summary>
        private static Piece.Requirement Req(string item, int amount)
        {
            var prefab = ObjectDB.instance.GetItemPrefab(item);
            if (!IsAlive(prefab))
            {
                Plugin.Log.LogWarning($"LetItGrow: build material '{item}' not found in ObjectDB - dropping it from a piece's cost.");
                return null;
            }

            return new Piece.Requirement
            {
                m_resItem = prefab.GetComponent<ItemDrop>(),
                m_amount = amount,
                m_recover = true
            };
        }

        /// <summary>
        /// Builds the Farm Silo once, from the wooden chest prefab. Container size is read from
        /// config only here, so later config changes do not resize this clone. When the donor is
        /// missing it returns false and caches nothing, so a later call tries again.
        /// </summary>
        private static bool EnsureSiloClone()
        {
            if (IsAlive(_siloClone)) return true;

            var donor = ZNetScene.instance.GetPrefab("piece_chest_wood");
            if (!IsAlive(donor))
            {
                Plugin.Log.LogError("LetItGrow: donor 'piece_chest_wood' not found - cannot build the Farm Silo.");
                return false;
            }

            _siloClone = Object.Instantiate(donor, Holder.transform, false);
            _siloClone.name = FarmSiloPrefabName;
            // The stable hash of the name is the key Register uses in the scene's named prefab
            // map.
            _siloHash = FarmSiloPrefabName.GetStableHashCode();

            var piece = _siloClone.GetComponent<Piece>();
            piece.m_name = "Farm Silo";
            piece.m_description = "Stores seeds for Scarecrows to plant, and crops for them to deposit.";
            piece.m_category = Piece.PieceCategory.Crafting;
            piece.m_usage = Piece.UsageTagFlags.Default;
            piece.m_resources = new[]
            {
                Req("Wood", 10),
                Req("BronzeNails", 5),
            }.Where(r => r != null).ToArray();

            var icon = PieceIcons.Load("letitgrow_farmsilo_icon");
            if (icon != null) piece.m_icon = icon;

            var container = _siloClone.GetComponent<Container>();
            if (container != null)
            {
                container.m_width = ConfigManager.FarmSiloColumns.Value;
                container.m_height = ConfigManager.FarmSiloRows.Value;
                container.m_privacy = Container.PrivacySetting.Public;
            }

            _siloClone.AddComponent<FarmSilo>();

            // Leaves the chest's own look when no bundle is loaded or the bundle has no farm_silo
            // mesh.
            FarmAssetBundle.TryDressMesh(_siloClone, "farm_silo");
            return true;
        }

        /// <summary>
        /// Follows the same steps as the silo but starts from a wooden pole prefab, adds no
        /// container and adds a ScarecrowController instead.
        /// </summary>
        private static bool EnsureScarecrowClone()
        {
            if (IsAlive(_scarecrowClone)) return true;

            var donor = ZNetScene.instance.GetPrefab("wood_pole2");
            if (!IsAlive(donor))
            {
                Plugin.Log.LogError("LetItGrow: donor 'wood_pole2' not found - cannot build the Scarecrow.");
                return false;
            }

            _scarecrowClone = Object.Instantiate(donor, Holder.transform, false);
            _scarecrowClone.name = ScarecrowPrefabName;
            _scarecrowHash = ScarecrowPrefabName.GetStableHashCode();

            var piece = _scarecrowClone.GetComponent<Piece>();
            piece.m_name = "Scarecrow";
            piece.m_description = "Auto-harvests and auto-replants crops within its scan radius. Interact to configure.";
            piece.m_category = Piece.PieceCategory.Crafting;
            piece.m_usage = Piece.UsageTagFlags.Default;
            piece.m_resources = new[]
            {
                Req("Wood", 10),
                Req("LeatherScraps", 5),
            }.Where(r => r != null).ToArray();

            var icon = PieceIcons.Load("letitgrow_scarecrow_icon");
            if (icon != null) piece.m_icon = icon;

            _scarecrowClone.AddComponent<ScarecrowController>();

            FarmAssetBundle.TryDressMesh(_scarecrowClone, "scarecrow");
            return true;
        }

        /// <summary>
        /// Any existing entry for the hash stops registration, but only a live object other than
        /// this clone is reported as a collision. The clone is added to the prefab list only if it
        /// is not already there.
        /// </summary>
        internal static void Register(GameObject clone, int hash, string prefabName)
        {
            var scene = ZNetScene.instance;
            if (scene == null || scene.m_namedPrefabs == null) return;

            if (scene.m_namedPrefabs.TryGetValue(hash, out var existing))
            {
                if (IsAlive(existing) && existing != clone)
                {
                    Plugin.Log.LogError($"LetItGrow: prefab hash collision on '{prefabName}' - another mod or vanilla object owns it. Refusing to overwrite.");
                }
                return;
            }

            scene.m_namedPrefabs[hash] = clone;
            if (!scene.m_prefabs.Contains(clone)) scene.m_prefabs.Add(clone);
            Plugin.Log.LogInfo($"LetItGrow: registered '{prefabName}' (hash {hash}) in ZNetScene.");
        }

        /// <summary>
        /// Skips the step when the hammer or its piece table is missing or the piece is already
        /// listed, so repeated calls add the piece only once.
        /// </summary>
        private static void AddToHammer(GameObject clone, string displayName)
        {
            var hammer = ObjectDB.instance.GetItemPrefab("Hammer");
            if (!IsAlive(hammer)) return;

            var pieceTable = hammer.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces;
            if (pieceTable == null || pieceTable.m_pieces.Contains(clone)) return;

            pieceTable.m_pieces.Add(clone);
            Plugin.Log.LogInfo($"LetItGrow: added '{displayName}' to the hammer's build table.");
        }
    }

    /// <summary>
    /// Each postfix gives TryRegister another chance, whichever of ObjectDB and ZNetScene becomes
    /// ready last.
    /// </summary>
    [HarmonyPatch]
    public static class FarmPrefabRegistrationPatch
    {
        [HarmonyPatch(typeof(ObjectDB), "Awake"), HarmonyPostfix]
        public static void ObjectDB_Awake_Postfix() => FarmPrefabManager.TryRegister();

        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB"), HarmonyPostfix]
        public static void ObjectDB_CopyOtherDB_Postfix() => FarmPrefabManager.TryRegister();

        [HarmonyPatch(typeof(ZNetScene), "Awake"), HarmonyPostfix]
        public static void ZNetScene_Awake_Postfix() => FarmPrefabManager.TryRegister();

        /// <summary>
        /// Runs as a high-priority prefix so NaturePickables sees the scene's prefabs before the
        /// Awake body runs.
        /// </summary>
        [HarmonyPatch(typeof(ZNetScene), "Awake"), HarmonyPrefix, HarmonyPriority(Priority.VeryHigh)]
        public static void ZNetScene_Awake_Prefix(ZNetScene __instance) => NaturePickables.SnapshotVanillaPrefabs(__instance);

        [HarmonyPatch(typeof(Game), "Start"), HarmonyPostfix]
        public static void Game_Start_Postfix()
        {
            NaturePickables.OnWorldReady();
            FarmPrefabManager.TryRegister();
        }
    }
}
