/*
 * Lets the Cultivator plant wild pickables. TryRegister collects donor prefab names from the
 * configured list and, when allowed, from pickables other mods added that look like plants. It
 * clones each donor into a menu piece carrying a Piece and a NaturePiece marker, then adds the
 * piece to the Cultivator's build table; Place later instantiates the real donor and flags its
 * ZDO. Planted instances are recognised by that flag, or by a creator id plus list membership,
 * which drives regrow-time scaling, the sprout shown on a picked instance, removal with refund and
 * the radius queries over nearby ZDOs. Static caches (menu pieces, parsed hash lists, per-prefab
 * minutes and collider checks) persist across calls, and SnapshotVanillaPrefabs must run on the
 * first scene before modded pickables can be told apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace LetItGrow.Farming;

/// <summary>
/// Wild pickables (berry bushes, mushrooms, smoke plants...) that the Cultivator can plant.
///
/// What gets planted is the donor prefab itself, so it is harvested exactly as in the wild -
/// same model, same reward. The Cultivator only shows a menu piece: a renamed clone of the donor
/// with a Piece added, which <see cref="Place"/> swaps for the real prefab.
/// </summary>
public static class NaturePickables
{
    /// <summary>Menu-piece name prefix, put in front of the donor's prefab name.</summary>
    public const string PiecePrefix = "LetItGrow_Wild_";

    /// <summary>Set true on every planted instance's ZDO.</summary>
    public const string PlantedKey = "lig_wildPlanted";

    /// <summary>
    /// The default for the Nature Pickable List. UpgradeSavedList writes it in place of a saved
    /// value that matches the older default as a set, so the order and spacing of the saved text do
    /// not matter.
    /// </summary>
    public const string DefaultList =
        "RaspberryBush, BlueberryBush, CloudberryBush, LingonberryBush, "
        + "Pickable_Mushroom, Pickable_Mushroom_yellow, Pickable_Mushroom_blue, "
        + "Pickable_SmokePuff, Pickable_Thistle, Pickable_Dandelion, Pickable_Fiddlehead";

    /// <summary>
    /// The default before LingonberryBush was added. <see cref="UpgradeSavedList"/> reads it back
    /// so an existing install still picks the new default up.
    /// </summary>
    private const string DefaultListBefore040 =
        "RaspberryBush, BlueberryBush, CloudberryBush, Pickable_Mushroom, Pickable_Mushroom_yellow, "
        + "Pickable_Mushroom_blue, Pickable_SmokePuff, Pickable_Thistle, Pickable_Dandelion, "
        + "Pickable_Fiddlehead";

    /// <summary>Pickables grown from a sapling that are made to regrow in place instead of being gone once picked.</summary>
    public const string DefaultRegrowInPlace = "Pickable_Mushroom_Magecap, Pickable_Mushroom_JotunPuffs";

    /// <summary>
    /// Name given to the scaled copy that ApplySprout places beside the hidden model. It is also
    /// how an existing sprout is found again, so each instance gets at most one.
    /// </summary>
    private const string SproutName = "LetItGrow_Sprout";

    /// <summary>
    /// Guards WireHooks so the SettingChanged handlers are subscribed once per session, however
    /// often TryRegister runs.
    /// </summary>
    private static bool _hooksWired;
    /// <summary>
    /// Until OnWorldReady sets this, BuildMenuPiece returns null for a missing donor without
    /// logging and without marking it as reported, so a later call can still warn about it.
    /// </summary>
    private static bool _worldReady;
    /// <summary>
    /// The regrow list text last reported by ReportGrownPlants. The report is written again only
    /// when the list string differs from this value.
    /// </summary>
    private static string _reportedGrownFor;

    /// <summary>
    /// Donor prefab name mapped to its menu-piece clone. PruneDisallowed takes pieces out of the
    /// Cultivator table but leaves them here, so re-allowing a name re-adds the same object instead
    /// of building another.
    /// </summary>
    private static readonly Dictionary<string, GameObject> MenuPieces = new();
    /// <summary>
    /// Donor names already warned about. ReportOnce relies on HashSet.Add returning false for a
    /// duplicate, so each name is logged at most once per session.
    /// </summary>
    private static readonly HashSet<string> Reported = new();

    /// <summary>
    /// Each HashList caches the last raw string it parsed, so every config value gets its own
    /// instance; sharing one between two values would reparse on every alternating call.
    /// </summary>
    private static readonly HashList NatureHashes = new();
    private static readonly HashList RegrowHashes = new();

    /// <summary>
    /// Every prefab name the scene held the first time <see cref="SnapshotVanillaPrefabs"/> ran.
    /// A pickable not in it was added later, by another mod.
    /// </summary>
    private static readonly HashSet<string> VanillaPrefabNames = new();

    /// <summary>
    /// Modded pickables accepted by FindModdedPickables: names to build pieces from, and stable
    /// hashes so IsOnNatureList can test a ZDO's prefab hash. Both are filled and pruned together.
    /// </summary>
    private static readonly HashSet<int> AutoHashes = new();
    private static readonly List<string> AutoNames = new();
    /// <summary>
    /// Parsed exclude list. Every path that admits a name checks it, so an excluded name is refused
    /// whether it comes from the list or from modded detection.
    /// </summary>
    private static readonly HashList ExcludeHashes = new();

    /// <summary>
    /// Words a modded pickable's prefab name, item name or item display name must contain to
    /// count as a plant. Matching is on the lower-cased text, so "BlueberryBush" matches "bush".
    /// </summary>
    private static readonly string[] PlantWords =
    {
        "bush", "berry", "berries", "shrub", "herb", "flower", "mushroom", "shroom", "plant",
        "fern", "fruit", "bloom", "blossom", "vine", "weed", "thistle", "root", "leaf", "petal",
        "grass", "reed", "nettle", "clover", "moss", "seed",
    };

    /// <summary>
    /// Respawn minutes per prefab hash, read from the scene prefab before any scaling. ApplyRegrow
    /// always divides this original value, so applying it again to an already-scaled instance does
    /// not compound.
    /// </summary>
    private static readonly Dictionary<int, float> VanillaMinutesByHash = new();
    /// <summary>
    /// Cache for HidesWholeVisual, keyed by prefab hash; the collider walk runs once per prefab.
    /// </summary>
    private static readonly Dictionary<int, bool> WholeVisualByHash = new();
    /// <summary>
    /// Reused buffer for CollectPlanted, cleared at the start of each call so no new list is
    /// allocated per query.
    /// </summary>
    private static readonly List<ZDO> SectorScratch = new();

    /// <summary>
    /// Unity's overloaded null test also drops clones that have been destroyed, so callers only see
    /// live menu pieces.
    /// </summary>
    public static IEnumerable<GameObject> Pieces =>
        MenuPieces.Values.Where(p => p != null);

    /// <summary>
    /// The NaturePiece marker is added only by BuildMenuPiece, so this is true only for our menu
    /// clones and not for planted instances.
    /// </summary>
    public static bool IsNaturePiece(GameObject prefab) =>
        prefab != null && prefab.GetComponent<NaturePiece>() != null;

    /// <summary>
    /// Matches the clone's GameObject name (PiecePrefix plus donor name), not the dictionary key,
    /// so callers pass the menu-piece name. A null or empty name returns null.
    /// </summary>
    public static GameObject FindPiece(string name) =>
        !string.IsNullOrEmpty(name) ? MenuPieces.Values.FirstOrDefault(p => p != null && p.name == name) : null;

    /// <summary>This instance was planted with the Cultivator.</summary>
    public static bool IsPlanted(ZDO zdo) =>
        zdo != null && (zdo.GetBool(PlantedKey) || (zdo.GetLong(ZDOVars.s_creator) != 0 && IsOnNatureList(zdo.GetPrefab())));

    /// <summary>The overload the harvest checks use - safe on null and on a pickable not in the world yet.</summary>
    public static bool IsPlanted(Pickable pickable) =>
        pickable != null && pickable.m_nview != null && pickable.m_nview.IsValid() && IsPlanted(pickable.m_nview.GetZDO());

    /// <summary>A planted pickable that is not also a Piece, so the Remove action here takes it out.</summary>
    public static bool IsRemovableByUs(Pickable pickable) =>
        IsPlanted(pickable) && pickable.GetComponent<Piece>() == null;

    /// <summary>
    /// All three conditions must hold: the feature is on, the hash is on the configured list or
    /// among auto-detected hashes, and it is not excluded, so exclusion overrides both sources.
    /// This result depends on current config, so IsPlanted's creator branch changes with it while
    /// the PlantedKey flag does not.
    /// </summary>
    private static bool IsOnNatureList(int prefabHash) =>
        ConfigManager.NaturePickablesEnabled.Value
        && (NatureHashes.Contains(ConfigManager.NaturePickableList.Value, prefabHash) || AutoHashes.Contains(prefabHash))
        && !ExcludeHashes.Contains(ConfigManager.NaturePickableExcludeList.Value, prefabHash);

    /// <summary>Records the scene's prefab names once, with the first scene.</summary>
    public static void SnapshotVanillaPrefabs(ZNetScene scene)
    {
        // The Count check makes the snapshot one-shot: the first scene with prefabs fills it and
        // later scenes, which may already hold modded prefabs, are ignored. A null scene or prefab
        // list leaves it empty, so a later call can still fill it.
        if (VanillaPrefabNames.Count > 0 || scene?.m_prefabs == null) return;
        foreach (var p in scene.m_prefabs)
        {
            // Null slots in the prefab array are skipped rather than stopping the snapshot.
            if (p != null) VanillaPrefabNames.Add(p.name);
        }
    }

    /// <summary>
    /// A world has loaded, so a donor missing from the scene now is really missing and is worth
    /// one log line.
    /// </summary>
    public static void OnWorldReady() => _worldReady = true;

    /// <summary>null when a modded pickable can be planted with the Cultivator, otherwise the reason it cannot.</summary>
    private static string ModdedRefusal(GameObject prefab)
    {
        // Checks run in a fixed order and the first failure's reason is returned, so the console
        // report shows one reason per prefab. The item lookup uses null-conditionals, so it is
        // safe before the pickable null check.
        var pickable = prefab.GetComponent<Pickable>();
        var item = pickable?.m_itemPrefab != null ? pickable.m_itemPrefab.GetComponent<ItemDrop>() : null;
        if (pickable == null) return "no Pickable";
        if (item?.m_itemData?.m_shared == null) return "no item to drop";
        // A respawn time of zero or less means a one-shot pickable that disappears once picked, so
        // there would be nothing to farm.
        if (pickable.m_respawnTimeMinutes <= 0f) return "does not regrow";
        // A prefab with a Plant already grows from a sapling, and one with a Piece is already
        // buildable; neither gets a second menu entry.
        if (prefab.GetComponent<Plant>() != null) return "already a growing plant";
        if (prefab.GetComponent<Piece>() != null) return "already buildable by another mod";
        // Exclusion is checked by stable hash of the prefab name, the same hashing HashList
        // applies to the configured names.
        if (ExcludeHashes.Contains(ConfigManager.NaturePickableExcludeList.Value, prefab.name.GetStableHashCode()))
            return "on the Exclude List";

        // Food is always accepted; anything else has to be named like a plant.
        if (item.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable) return null;

        // Joins the prefab name, the item prefab name and the shared item name, lower-cased, and
        // accepts any substring hit. For example a prefab named Pickable_RedMushroom becomes
        // "pickable_redmushroom ..." and matches "mushroom". Short words such as "root" or "moss"
        // also match inside longer words.
        var text = (prefab.name + " " + item.name + " " + item.m_itemData.m_shared.m_name).ToLowerInvariant();
        if (!PlantWords.Any(w => text.Contains(w)))
            return "does not look like a plant (add it to the Nature Pickable List by name to farm it anyway)";
        return null;
    }

    /// <summary>Takes every menu piece the server's settings no longer allow out of the Cultivator.</summary>
    private static void PruneDisallowed()
    {
        // With modded planting off, every auto-detected name is forgotten. With it on, only the
        // ones now on the exclude list are dropped, by name and by hash in parallel.
        if (!ConfigManager.PlantModdedPickables.Value)
        {
            AutoNames.Clear();
            AutoHashes.Clear();
        }
        else
        {
            AutoNames.RemoveAll(n => ExcludeHashes.Contains(ConfigManager.NaturePickableExcludeList.Value, n.GetStableHashCode()));
            AutoHashes.RemoveWhere(h => ExcludeHashes.Contains(ConfigManager.NaturePickableExcludeList.Value, h));
        }
        // Names still allowed: the configured list plus the auto-detected names that survived the
        // step above.
        var listed = new HashSet<string>(ParseList(ConfigManager.NaturePickableList.Value).Concat(AutoNames));

        // Looks the Cultivator's build table up fresh, since ObjectDB may have been rebuilt since
        // the pieces were added.
        var cultivator = ObjectDB.instance?.GetItemPrefab("Cultivator");
        var table = cultivator == null ? null : cultivator.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces;
        var removed = false;
        foreach (var entry in MenuPieces)
        {
            // A piece stays when the feature is on, its donor name is still allowed and it is not
            // excluded. Anything else is taken out of the table but kept in MenuPieces for reuse.
            if (ConfigManager.NaturePickablesEnabled.Value && listed.Contains(entry.Key)
                && !ExcludeHashes.Contains(ConfigManager.NaturePickableExcludeList.Value, entry.Key.GetStableHashCode())) continue;

            // A destroyed clone has nothing to take out of the table.
            if (entry.Value == null) continue;
            // List.Remove returns false when the piece was already gone, so a piece pruned earlier
            // is not logged again and does not trigger an invalidate.
            if (table?.m_pieces != null && table.m_pieces.Remove(entry.Value))
            {
                removed = true;
                Plugin.Log.LogInfo($"LetItGrow: '{entry.Key}' taken out of the Cultivator - the server's settings do not allow it.");
            }
        }
        // The crop registry is invalidated only when the table actually changed.
        if (removed) CropRegistry.Invalidate();
    }

    /// <summary>Adds every pickable another mod registered that passes <see cref="ModdedRefusal"/>.</summary>
    private static void FindModdedPickables()
    {
        // Without the vanilla snapshot every pickable would look modded, so detection is skipped
        // entirely rather than guessing.
        if (!ConfigManager.PlantModdedPickables.Value || VanillaPrefabNames.Count == 0 || ZNetScene.instance?.m_namedPrefabs == null)
            return;

        var listed = new HashSet<string>(ParseList(ConfigManager.NaturePickableList.Value));
        foreach (var prefab in ZNetScene.instance.m_namedPrefabs.Values)
        {
            // Skips vanilla prefabs, names already on the configured list (handled by that path),
            // names starting with PiecePrefix, names already auto-added, non-pickables and
            // anything ModdedRefusal rejects.
            if (prefab == null
                || VanillaPrefabNames.Contains(prefab.name)
                || listed.Contains(prefab.name)
                || prefab.name.StartsWith(PiecePrefix)
                || AutoNames.Contains(prefab.name)
                || prefab.GetComponent<Pickable>() == null
                || ModdedRefusal(prefab) != null) continue;

            // Name and hash are added together so building and ZDO lookups stay in step.
            AutoNames.Add(prefab.name);
            AutoHashes.Add(prefab.name.GetStableHashCode());
        }
    }

    /// <summary>Console report: every listed pickable and every modded one, with whether it can be planted.</summary>
    public static List<string> DescribePickables()
    {
        // Returns report lines for the console. When no scene is loaded, the single line says so.
        var lines = new List<string>();
        if (ZNetScene.instance?.m_namedPrefabs == null)
        {
            lines.Add("no world loaded.");
            return lines;
        }

        // Plantable means in the Cultivator's table now: MenuPieces keeps the pieces pruned out of it.
        var cultivator = ObjectDB.instance?.GetItemPrefab("Cultivator");
        // The build table is read here so the report reflects what the Cultivator offers right
        // now.
        var table = cultivator == null ? null : cultivator.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces;
        // A name counts as offered only if it has a live menu piece that is currently in the
        // table, so a piece pruned by PruneDisallowed shows as not plantable.
        bool Offered(string name) => MenuPieces.TryGetValue(name, out var piece) && piece != null && table?.m_pieces?.Contains(piece) == true;

        var listed = new HashSet<string>(ParseList(ConfigManager.NaturePickableList.Value));
        // Configured names are reported alphabetically, each as plantable or pointing to the log,
        // where BuildMenuPiece wrote the reason.
        foreach (var name in listed.OrderBy(n => n))
        {
            lines.Add("  [list]   " + name + ": "
                + (Offered(name) ? "plantable" : "NOT plantable - see the log"));
        }

        var count = 0;
        // Applies the same filter as FindModdedPickables but without the auto-added and refusal
        // skips, so refused prefabs are still listed along with their reason.
        var modded = ZNetScene.instance.m_namedPrefabs.Values
            .Where(p => p != null
                && p.GetComponent<Pickable>() != null
                && !VanillaPrefabNames.Contains(p.name)
                && !listed.Contains(p.name)
                && !p.name.StartsWith(PiecePrefix))
            .OrderBy(p => p.name);
        foreach (var prefab in modded)
        {
            count++;
            var refusal = ModdedRefusal(prefab);
            // An accepted prefab can be offered now, be pending until the next world load
            // (detection runs in TryRegister), or be blocked only by the Plant Modded Pickables
            // setting.
            lines.Add(refusal == null
                ? "  [modded] " + prefab.name + ": "
                    + (Offered(prefab.name)
                        ? "plantable"
                        : ConfigManager.PlantModdedPickables.Value
                            ? "plantable after the next world load"
                            : "would be plantable - Plant Modded Pickables is off")
                : "  [modded] " + prefab.name + ": skipped - " + refusal);
        }

        // The header goes in at index 0 once the modded count is known, and notes when the missing
        // snapshot switched modded detection off.
        lines.Insert(0, $"{listed.Count} listed, {count} modded pickable(s) found"
            + (VanillaPrefabNames.Count == 0 ? " (vanilla snapshot missing - modded detection is off this session)" : "")
            + ":");
        return lines;
    }

    /// <summary>
    /// Tests a prefab hash against the Regrow In Place list, reparsing only when that config string
    /// changes.
    /// </summary>
    public static bool IsOnRegrowList(int prefabHash) =>
        RegrowHashes.Contains(ConfigManager.RegrowInPlaceList.Value, prefabHash);

    /// <summary>Replaces a saved list that still equals the old default with the current default.</summary>
    public static void UpgradeSavedList()
    {
        // Compares the saved list and the older default as sets of parsed names, so order,
        // spacing, separators and repeats are ignored. For example
        // "BlueberryBush;RaspberryBush,..." with the same ten names is upgraded, while adding or
        // removing any name keeps the user's list as it is.
        var entry = ConfigManager.NaturePickableList.SourceConfig;
        if (new HashSet<string>(ParseList(entry.Value)).SetEquals(ParseList(DefaultListBefore040)))
        {
            entry.Value = DefaultList;
            Plugin.Log.LogInfo("LetItGrow: the saved Nature Pickable List was the old default - upgraded, LingonberryBush is now plantable.");
        }
    }

    /// <summary>
    /// Splits on comma, semicolon or newline, trims each entry, drops empty entries and removes
    /// repeats. For example "A, ;B\nA" gives A, B, and a null input gives an empty sequence.
    /// </summary>
    public static IEnumerable<string> ParseList(string raw) =>
        (raw ?? "").Split(new[] { ',', ';', '\n' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(s => s.Trim())
            .Where(s => s.Length > 0)
            .Distinct();

    /// <summary>Builds the menu pieces for every allowed pickable and adds them to the Cultivator.</summary>
    public static void TryRegister(GameObject holder)
    {
        // Everything below reads prefabs from the scene, so nothing happens before one exists.
        if (ZNetScene.instance == null) return;

        // Reporting, pruning and hook wiring run before the enabled check, so switching the
        // feature off still takes pieces out of the Cultivator. The SettingChanged hooks also
        // exist to re-run this method when it is switched back on.
        ReportGrownPlants();
        PruneDisallowed();
        WireHooks();
        if (!ConfigManager.NaturePickablesEnabled.Value) return;

        FindModdedPickables();
        var registered = 0;
        // Candidates are configured names followed by auto-detected ones, with repeats and
        // excluded names removed.
        var considered = ParseList(ConfigManager.NaturePickableList.Value)
            .Concat(AutoNames)
            .Distinct()
            .Where(n => !ExcludeHashes.Contains(ConfigManager.NaturePickableExcludeList.Value, n.GetStableHashCode()));

        foreach (var name in considered)
        {
            // A piece is built only when it is missing or its clone was destroyed. AddToCultivator
            // still runs for every candidate, which re-adds pieces an earlier prune took out.
            if (!MenuPieces.TryGetValue(name, out var piece) || piece == null)
            {
                piece = BuildMenuPiece(holder, name);
                // A failed build is not stored, so the donor is tried again on the next call, for
                // example once the world has loaded.
                if (piece == null) continue;
                MenuPieces[name] = piece;
                registered++;
            }

            AddToCultivator(piece);
        }

        // Counts only newly built pieces, so a call that merely re-adds existing ones logs nothing
        // and does not invalidate the registry.
        if (registered > 0)
        {
            CropRegistry.Invalidate();
            Plugin.Log.LogInfo($"LetItGrow: {registered} wild pickable(s) are plantable with the Cultivator - "
                               + $"{string.Join(", ", MenuPieces.Keys)}.");
            if (AutoNames.Count > 0)
                Plugin.Log.LogInfo($"LetItGrow: from other mods ({AutoNames.Count}): {string.Join(", ", AutoNames)}. 'letitgrow pickables' in the console lists them.");
        }

        WireHooks();
    }

    /// <summary>
    /// Warnings are keyed by donor name, so one donor failing several checks across calls still
    /// produces a single warning.
    /// </summary>
    private static void ReportOnce(string key, string message)
    {
        if (Reported.Add(key))
            Plugin.Log.LogWarning("LetItGrow: nature pickable " + message);
    }

    /// <summary>
    /// Builds the Cultivator entry for one donor, or returns null with a single warning when the
    /// donor cannot be used. The checks mirror ModdedRefusal but log their reason instead of
    /// returning it.
    /// </summary>
    private static GameObject BuildMenuPiece(GameObject holder, string donorName)
    {
        var donor = ZNetScene.instance.GetPrefab(donorName);
        if (donor == null)
        {
            // Before a world has loaded the donor may simply not be registered yet, so it is
            // skipped silently.
            if (!_worldReady) return null;
            ReportOnce(donorName, $"'{donorName}' is not a prefab in this game - skipped. Check the Nature Pickable List spelling.");
            return null;
        }

        var pickable = donor.GetComponent<Pickable>();
        var item = pickable != null ? pickable.m_itemPrefab?.GetComponent<ItemDrop>() : null;
        if (pickable == null || item?.m_itemData?.m_shared == null)
        {
            ReportOnce(donorName, $"'{donorName}' has no Pickable with an item - skipped.");
            return null;
        }
        if (pickable.m_respawnTimeMinutes <= 0f)
        {
            ReportOnce(donorName, $"'{donorName}' does not regrow (a one-shot pickable) - skipped; only regrowing pickables can be farmed.");
            return null;
        }
        if (donor.GetComponent<Plant>() != null)
        {
            ReportOnce(donorName, $"'{donorName}' is already a growing plant - skipped.");
            return null;
        }
        // Instances placed through another mod's piece still count as planted through IsPlanted's
        // creator-plus-list branch.
        if (donor.GetComponent<Piece>() != null)
        {
            ReportOnce(donorName, $"'{donorName}' was already made buildable by another mod - its entry is used instead of a second one (what you plant with it still counts as planted).");
            return null;
        }

        // The clone is a full copy of the donor parented under the holder with local coordinates
        // kept, then renamed with PiecePrefix so its name differs from the donor's.
        var menuPiece = UnityEngine.Object.Instantiate(donor, holder.transform, false);
        menuPiece.name = PiecePrefix + donorName;
        var piece = menuPiece.AddComponent<Piece>();
        // Name and icon come from the dropped item, so the menu shows what the plant yields.
        piece.m_name = item.m_itemData.m_shared.m_name;
        piece.m_description = "Planted from the wild - the real thing, exactly as it grows in the world. Regrows on its own; a Scarecrow harvests it every time it does.";
        piece.m_icon = item.m_itemData.GetIcon();
        piece.m_category = Piece.PieceCategory.Misc;
        // The single cost is the item the pickable drops, Cost() of it. m_recover is false because
        // removal goes through Remove, which refunds on its own.
        piece.m_resources = new[]
        {
            new Piece.Requirement { m_resItem = item, m_amount = Cost(), m_recover = false },
        };
        CopyPlacementRules(piece);
        // Records the donor name so Place can find the real prefab; the menu clone itself is never
        // what ends up in the world.
        menuPiece.AddComponent<NaturePiece>().DonorName = donorName;
        return menuPiece;
    }

    /// <summary>Places like a vanilla sapling: on the ground, rotatable.</summary>
    private static void CopyPlacementRules(Piece piece)
    {
        // Placement rules come from the carrot sapling when the scene has it; otherwise only
        // ground clipping and no-water are set by hand.
        var sapling = ZNetScene.instance.GetPrefab("sapling_carrot")?.GetComponent<Piece>();
        if (sapling != null)
        {
            piece.m_clipGround = sapling.m_clipGround;
            piece.m_noInWater = sapling.m_noInWater;
            piece.m_notOnWood = sapling.m_notOnWood;
            piece.m_notOnTiltingSurface = sapling.m_notOnTiltingSurface;
            piece.m_allowedInDungeons = sapling.m_allowedInDungeons;
            piece.m_placeEffect = sapling.m_placeEffect;
        }
        else
        {
            piece.m_clipGround = true;
            piece.m_noInWater = true;
        }
        // These are always set regardless of the sapling. Cultivated-ground-only follows config,
        // and ReapplyAll updates it when that setting changes.
        piece.m_groundOnly = true;
        piece.m_cultivatedGroundOnly = ConfigManager.NaturePickableCultivatedOnly.Value;
        piece.m_canRotate = true;
        piece.m_randomInitBuildRotation = true;
    }

    /// <summary>
    /// Keeps the cost between 1 and 10, so a setting of 0 gives 1 and 25 gives 10.
    /// </summary>
    private static int Cost() => Mathf.Clamp(ConfigManager.NaturePickableCost.Value, 1, 10);

    private static void AddToCultivator(GameObject piece)
    {
        var cultivator = ObjectDB.instance?.GetItemPrefab("Cultivator");
        var table = cultivator == null ? null : cultivator.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces;
        // Does nothing when the table cannot be found or already holds this piece, so repeated
        // TryRegister calls never duplicate entries.
        if (table?.m_pieces == null || table.m_pieces.Contains(piece)) return;
        table.m_pieces.Add(piece);
    }

    /// <summary>Plants the real donor prefab where the menu piece was placed.</summary>
    public static GameObject Place(GameObject menuPiece, Vector3 pos, Quaternion rot)
    {
        // Resolves the donor through the NaturePiece marker. A missing marker, scene or donor is
        // logged and returns null, so nothing is placed.
        var nature = menuPiece != null ? menuPiece.GetComponent<NaturePiece>() : null;
        var donor = nature != null && ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(nature.DonorName) : null;
        if (donor == null)
        {
            Plugin.Log.LogWarning($"LetItGrow: cannot plant '{(menuPiece != null ? menuPiece.name : "null")}' - its vanilla prefab is missing.");
            return null;
        }

        var planted = UnityEngine.Object.Instantiate(donor, pos, rot);
        var nview = planted.GetComponent<ZNetView>();
        // The flag and the regrow settings are applied only when the new instance has a valid
        // network view; otherwise the instance is still returned, but unflagged.
        if (nview != null && nview.IsValid())
        {
            nview.GetZDO().Set(PlantedKey, true);
            var pickable = planted.GetComponent<Pickable>();
            if (pickable != null)
            {
                // ApplyRegrow scales the respawn time first. With Start Picked on, a regrowing
                // pickable starts bare and bears its first crop after that scaled time.
                ApplyRegrow(pickable);
                if (ConfigManager.NaturePickableStartPicked.Value && pickable.m_respawnTimeMinutes > 0f)
                    pickable.SetPicked(true);
            }
        }

        // The placement effect comes from the menu piece's Piece, which CopyPlacementRules filled
        // from the sapling when available.
        menuPiece.GetComponent<Piece>()?.m_placeEffect?.Create(pos, rot, planted.transform, 1f, -1, default);
        return planted;
    }

    /// <summary>
    /// Picks the part to hide when picked: a direct child named "visual" if present, else the first
    /// direct child with any renderer beneath it, inactive ones included. Returns null when neither
    /// exists.
    /// </summary>
    private static GameObject FindVisual(Transform root)
    {
        var visual = root.Find("visual");
        if (visual != null) return visual.gameObject;

        foreach (Transform child in root)
        {
            if (child.GetComponentInChildren<Renderer>(true) != null) return child.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Configured minutes divided by growth speed, with the speed floored at 0.1 and the result at
    /// 0.5. For example 20 minutes at speed 2 gives 10, and at speed 0 gives 200.
    /// </summary>
    private static float RegrowInPlaceMinutes() =>
        Mathf.Max(0.5f, ConfigManager.RegrowInPlaceMinutes.Value / Mathf.Max(0.1f, ConfigManager.GrowthSpeedMultiplier.Value));

    /// <summary>Turns a one-time pickable into one that hides its model when picked and regrows.</summary>
    private static bool MakeRegrowing(Pickable pickable, ZDO zdo)
    {
        // Reads the scene prefab rather than the instance, because the instance may already have
        // been changed. It returns false when the prefab regrows by itself, which OnGrown treats
        // as nothing to convert.
        var prefab = ZNetScene.instance?.GetPrefab(zdo.GetPrefab())?.GetComponent<Pickable>();
        if (prefab == null || prefab.m_respawnTimeMinutes > 0f) return false;

        // An existing hide target is kept; FindVisual is used only when the prefab has none.
        if (pickable.m_hideWhenPicked == null)
        {
            var visual = FindVisual(pickable.transform);
            if (visual == null)
            {
                ReportOnce(prefab.name, $"'{prefab.name}' has no separate model to hide - it cannot regrow in place and stays one-time.");
                return false;
            }
            pickable.m_hideWhenPicked = visual;
        }

        // Converted pickables use the Regrow In Place minutes, not the scaled vanilla time
        // ApplyRegrow uses.
        pickable.m_respawnTimeMinutes = RegrowInPlaceMinutes();
        return true;
    }

    /// <summary>
    /// The conversion lives on the component, not in the ZDO, so an instance created again from its
    /// ZDO starts with the prefab's values. The PlantedKey flag marks which instances must be
    /// converted again.
    /// </summary>
    public static void RestoreRegrowing(Pickable pickable)
    {
        var nview = pickable != null ? pickable.GetComponent<ZNetView>() : null;
        var zdo = nview != null ? nview.GetZDO() : null;
        if (zdo != null && zdo.GetBool(PlantedKey))
            MakeRegrowing(pickable, zdo);
    }

    /// <summary>Called when a sapling has grown: a pickable on the regrow list is made to regrow in place.</summary>
    public static void OnGrown(GameObject grown)
    {
        // Reacts to a sapling that has just grown. It needs a pickable with a valid network view.
        var pickable = grown != null ? grown.GetComponent<Pickable>() : null;
        var nview = grown != null ? grown.GetComponent<ZNetView>() : null;
        if (pickable == null || nview == null || !nview.IsValid()) return;

        var zdo = nview.GetZDO();
        // Stops unless the prefab is on the regrow list and the conversion succeeded, so a prefab
        // that already regrows by itself is left alone and unflagged.
        if (!IsOnRegrowList(zdo.GetPrefab()) || !MakeRegrowing(pickable, zdo)) return;

        // The flag is what lets RestoreRegrowing convert this instance again later and makes
        // IsPlanted true for it.
        zdo.Set(PlantedKey, true);
        // Starts the respawn check every 60 seconds after a random 1 to 5 second delay, unless it
        // is already scheduled, so it never runs twice.
        if (!pickable.IsInvoking("UpdateRespawn"))
            pickable.InvokeRepeating("UpdateRespawn", UnityEngine.Random.Range(1f, 5f), 60f);

        if (ConfigManager.DebugLogging.Value)
            Plugin.Log.LogInfo($"LetItGrow: '{Utils.GetPrefabName(grown)}' grew at {grown.transform.position:0.0} and will regrow in place.");
    }

    /// <summary>Logs, once per regrow list, which sapling-grown pickables regrow and which are gone once picked.</summary>
    private static void ReportGrownPlants()
    {
        // ZNetScene.instance is dereferenced without a check here; TryRegister calls this only
        // after confirming the scene exists.
        var regrowList = ConfigManager.RegrowInPlaceList.Value;
        if (_reportedGrownFor == regrowList || ZNetScene.instance.m_prefabs == null) return;

        var regrow = new SortedSet<string>();
        var gone = new SortedSet<string>();
        foreach (var prefab in ZNetScene.instance.m_prefabs)
        {
            var plant = prefab != null ? prefab.GetComponent<Plant>() : null;
            if (plant?.m_grownPrefabs == null) continue;

            foreach (var grown in plant.m_grownPrefabs)
            {
                // Each grown pickable is sorted by outcome: it regrows if it respawns by itself or
                // is on the regrow list, otherwise it is gone once picked. The sorted sets also
                // merge names shared by several saplings.
                var pickable = grown != null ? grown.GetComponent<Pickable>() : null;
                if (pickable == null) continue;
                (pickable.m_respawnTimeMinutes > 0f || IsOnRegrowList(grown.name.GetStableHashCode()) ? regrow : gone).Add(grown.name);
            }
        }

        // When no sapling yields a pickable, the list is not marked as reported, so a later call
        // tries again.
        if (regrow.Count + gone.Count == 0) return;
        _reportedGrownFor = regrowList;
        Plugin.Log.LogInfo("LetItGrow: grown from a sapling, these regrow in place: " + string.Join(", ", regrow)
            + "; these are gone once picked: " + string.Join(", ", gone) + ".");
    }

    /// <summary>Scales a planted pickable's regrow time by the growth speed setting.</summary>
    public static void ApplyRegrow(Pickable pickable)
    {
        // Only instances with a valid ZDO are changed, because the prefab hash comes from the ZDO.
        var zdo = pickable?.m_nview != null && pickable.m_nview.IsValid() ? pickable.m_nview.GetZDO() : null;
        if (zdo == null) return;

        var hash = zdo.GetPrefab();
        // The first lookup per prefab reads the scene prefab's minutes. When the prefab is not
        // found, the instance's own value is cached instead.
        if (!VanillaMinutesByHash.TryGetValue(hash, out var minutes))
        {
            var prefab = ZNetScene.instance?.GetPrefab(hash)?.GetComponent<Pickable>();
            minutes = prefab != null ? prefab.m_respawnTimeMinutes : pickable.m_respawnTimeMinutes;
            VanillaMinutesByHash[hash] = minutes;
        }
        // One-shot pickables (zero minutes) keep their value.
        if (minutes <= 0f) return;

        // Divides the original minutes by speed, floored at 0.1, and keeps the result at least
        // 0.5. For example 60 minutes at speed 2 gives 30, at speed 0.05 gives 600, and at speed
        // 1000 gives 0.5.
        var speed = Mathf.Max(0.1f, ConfigManager.GrowthSpeedMultiplier.Value);
        pickable.m_respawnTimeMinutes = Mathf.Max(0.5f, minutes / speed);
    }

    /// <summary>
    /// Uses the instance's current value, so the result reflects any scaling or conversion already
    /// applied.
    /// </summary>
    public static double RegrowSeconds(Pickable pickable) => pickable.m_respawnTimeMinutes * 60d;

    /// <summary>The Remove action on a planted pickable: takes it out and refunds what it cost.</summary>
    public static bool Remove(Player player, Pickable pickable)
    {
        // Removes a planted pickable. It returns false with nothing changed when stamina, a
        // no-build location, a ward or an invalid network view blocks it.
        if (player == null || pickable == null) return false;

        // Stamina is checked against the held tool's attack cost, but the build stamina is what is
        // deducted after removal.
        var tool = player.GetRightItem();
        if (tool != null && !player.HaveStamina(tool.m_shared.m_attack.m_attackStamina))
        {
            Hud.instance?.StaminaBarEmptyFlash();
            return false;
        }

        var pos = pickable.transform.position;
        if (Location.IsInsideNoBuildLocation(pos))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_nobuildzone", 0, null, false);
            return false;
        }
        if (!PrivateArea.CheckAccess(pos, 0f, true, false))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_privatezone", 0, null, false);
            return false;
        }

        var nview = pickable.m_nview;
        if (nview == null || !nview.IsValid()) return false;

        // Ownership is claimed before the destroy.
        nview.ClaimOwnership();
        // Instances of a prefab that has a menu piece refund Cost() of the dropped item; others,
        // such as sapling-grown ones, refund 1. The cost is read now, so a change since planting
        // changes the refund.
        var fromMenu = MenuPieces.ContainsKey(Utils.GetPrefabName(pickable.gameObject));
        DropRefund(pickable.m_itemPrefab, fromMenu ? Cost() : 1, pos);
        player.m_removeEffects.Create(pos, Quaternion.identity, null, 1f, -1, default);
        ZNetScene.instance.Destroy(pickable.gameObject);

        // Mirrors a tool use: stamina, swing animation, durability wear, noise and the last-use
        // time.
        player.UseStamina(player.GetBuildStamina());
        if (tool != null)
        {
            player.FaceLookDirection();
            player.m_zanim.SetTrigger(tool.m_shared.m_attack.m_attackAnimation);
            if (tool.m_shared.m_useDurability)
                tool.m_durability -= player.GetPlaceDurability(tool) * Game.m_durabilityRate;
        }
        player.AddNoise(50f);
        player.m_lastToolUseTime = Time.time;

        if (ConfigManager.DebugLogging.Value)
            Plugin.Log.LogInfo($"LetItGrow: removed planted '{pickable.name}' at {pos:0.0} with the remove action.");
        return true;
    }

    /// <summary>Removes a crop piece with the Cultivator, refunding its resources.</summary>
    public static bool RemoveCropPiece(Player player, Piece piece)
    {
        // Same checks and tool effects as Remove, plus the piece's own CanBeRemoved, for crop
        // pieces.
        if (player == null || piece == null) return false;

        var tool = player.GetRightItem();
        if (tool != null && !player.HaveStamina(tool.m_shared.m_attack.m_attackStamina))
        {
            Hud.instance?.StaminaBarEmptyFlash();
            return false;
        }

        var pos = piece.transform.position;
        if (Location.IsInsideNoBuildLocation(pos))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_nobuildzone", 0, null, false);
            return false;
        }
        if (!PrivateArea.CheckAccess(pos, 0f, true, false))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_privatezone", 0, null, false);
            return false;
        }
        if (!piece.CanBeRemoved())
        {
            player.Message(MessageHud.MessageType.Center, "$msg_cantremovenow", 0, null, false);
            return false;
        }

        var nview = piece.GetComponent<ZNetView>();
        if (nview == null || !nview.IsValid()) return false;

        // Any IRemoved component is notified before the piece is removed.
        piece.GetComponent<IRemoved>()?.OnRemoved();
        var wear = piece.GetComponent<WearNTear>();
        // A piece with WearNTear goes through its Remove; otherwise ownership is claimed,
        // resources are refunded, the effect plays and the object is destroyed here.
        if (wear != null)
        {
            wear.Remove(false);
        }
        else
        {
            nview.ClaimOwnership();
            RefundResources(piece, pos);
            player.m_removeEffects.Create(pos, Quaternion.identity, null, 1f, -1, default);
            ZNetScene.instance.Destroy(piece.gameObject);
        }

        player.UseStamina(player.GetBuildStamina());
        if (tool != null)
        {
            player.FaceLookDirection();
            player.m_zanim.SetTrigger(tool.m_shared.m_attack.m_attackAnimation);
            if (tool.m_shared.m_useDurability)
                tool.m_durability -= player.GetPlaceDurability(tool) * Game.m_durabilityRate;
        }
        player.AddNoise(50f);
        player.m_lastToolUseTime = Time.time;

        if (ConfigManager.DebugLogging.Value)
            Plugin.Log.LogInfo($"LetItGrow: removed crop piece '{piece.name}' at {pos:0.0} with Cultivator.");
        return true;
    }

    /// <summary>Drops <paramref name="amount"/> of an item in stacks no bigger than its max stack size.</summary>
    private static void DropRefund(GameObject itemPrefab, int amount, Vector3 pos)
    {
        // Nothing drops for a missing item, missing shared data or an amount of zero or less.
        var drop = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
        if (drop == null || drop.m_itemData?.m_shared == null || amount <= 0) return;

        // Splits the amount into stacks no bigger than the max stack size, each dropped 0.25
        // higher than the last. For example 25 with a max of 10 drops 10, 10 and 5 at heights 0.5,
        // 0.75 and 1.0. A max stack of 0 is treated as 1.
        var left = amount;
        var stacks = 0;
        while (left > 0)
        {
            // Each stack gets its own cloned item data, so the drops do not share one object.
            var data = drop.m_itemData.Clone();
            data.m_dropPrefab = itemPrefab;
            data.m_stack = Mathf.Clamp(left, 1, Mathf.Max(1, data.m_shared.m_maxStackSize));
            left -= data.m_stack;
            var at = pos + Vector3.up * (0.5f + 0.25f * stacks);
            ItemDrop.DropItem(data, 0, at, Quaternion.identity);
            stacks++;
        }
    }

    private static void RefundResources(Piece piece, Vector3 pos)
    {
        // No refund for a piece without resources, or when the piece's free-build global key is
        // set.
        if (piece.m_resources == null || piece.m_resources.Length == 0) return;
        if (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(piece.FreeBuildKey())) return;

        foreach (var requirement in piece.m_resources)
        {
            if (requirement == null || requirement.m_resItem == null || requirement.m_amount <= 0) continue;
            // Prefers the ObjectDB prefab by name and falls back to the requirement's own item
            // object when it is not found.
            var itemPrefab = ObjectDB.instance != null
                ? ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(requirement.m_resItem.name))
                : null;
            DropRefund(itemPrefab != null ? itemPrefab : requirement.m_resItem.gameObject, requirement.m_amount, pos);
        }
    }

    /// <summary>
    /// True when the model hidden on pick holds every collider of the prefab, so a picked one
    /// leaves nothing standing. Cached per prefab.
    /// </summary>
    private static bool HidesWholeVisual(Pickable pickable, ZDO zdo)
    {
        // Tells whether the part hidden on pick contains every collider of the prefab; the result
        // is cached per prefab hash.
        var hash = zdo.GetPrefab();
        if (WholeVisualByHash.TryGetValue(hash, out var whole)) return whole;

        var prefab = ZNetScene.instance?.GetPrefab(hash);
        var prefabPickable = prefab != null ? prefab.GetComponent<Pickable>() : null;
        whole = false;
        // The hidden part is the prefab's hide target; for a one-shot prefab without one it is
        // what MakeRegrowing would choose. A regrowing prefab with no hide target gets none and
        // counts as not whole.
        var visual = prefabPickable == null ? null
            : prefabPickable.m_hideWhenPicked != null ? prefabPickable.m_hideWhenPicked
            : prefabPickable.m_respawnTimeMinutes <= 0f ? FindVisual(prefab.transform)
            : null;
        if (visual != null)
        {
            var root = visual.transform;
            whole = true;
            // Every collider, inactive ones included, must lie under the visual root; IsChildOf is
            // also true for the root itself. A prefab with no colliders counts as whole.
            foreach (var collider in prefab.GetComponentsInChildren<Collider>(true))
            {
                if (!collider.transform.IsChildOf(root))
                {
                    whole = false;
                    break;
                }
            }
        }

        WholeVisualByHash[hash] = whole;
        return whole;
    }

    /// <summary>Shows a small copy of the model on a picked planted pickable, so the spot is not empty.</summary>
    public static void ApplySprout(Pickable pickable, bool bare)
    {
        // Shows or hides the sprout on a planted pickable, with bare meaning the pickable is
        // picked.
        var zdo = pickable?.m_nview != null && pickable.m_nview.IsValid() ? pickable.m_nview.GetZDO() : null;
        var hidden = pickable != null ? pickable.m_hideWhenPicked : null;
        // Only planted instances whose hidden part holds every collider get a sprout; otherwise
        // the pickable is left as it is.
        if (zdo == null || hidden == null || !IsPlanted(zdo) || !HidesWholeVisual(pickable, zdo)) return;

        // The sprout is placed beside the hidden model, under the same parent, so it shares that
        // model's local frame.
        var parent = hidden.transform.parent != null ? hidden.transform.parent : pickable.transform;
        var existing = parent.Find(SproutName);
        var sprout = existing != null ? existing.gameObject : null;
        // When not bare, an existing sprout is hidden and none is created.
        if (!bare)
        {
            if (sprout != null) sprout.SetActive(false);
            return;
        }

        if (sprout == null)
        {
            // The copy loses every MonoBehaviour; other components, such as renderers, stay.
            sprout = UnityEngine.Object.Instantiate(hidden, parent, false);
            sprout.name = SproutName;
            foreach (var behaviour in sprout.GetComponentsInChildren<MonoBehaviour>(true))
                UnityEngine.Object.DestroyImmediate(behaviour);
            // Scale is clamped to 0.1 to 1 of the hidden model's local scale, so a setting of 0.3
            // shows it at 30%.
            var scale = Mathf.Clamp(ConfigManager.NaturePickableSproutScale.Value, 0.1f, 1f);
            sprout.transform.localScale = hidden.transform.localScale * scale;
        }
        sprout.SetActive(true);
    }

    /// <summary>Fills <paramref name="into"/> with the planted pickables within <paramref name="radius"/> of a point.</summary>
    public static void CollectPlanted(Vector3 center, float radius, List<ZDO> into)
    {
        // The output list is cleared even when there is no ZDO manager, so callers never see stale
        // entries.
        into.Clear();
        if (ZDOMan.instance == null) return;

        SectorScratch.Clear();
        // Collects candidate ZDOs around the zone holding the center into the shared scratch list;
        // only planted ones are kept below.
        ZoneCompat.FindSector(ZoneSystem.GetZone(center), 1, 0, SectorScratch);
        // Adds 2 units of margin and compares squared horizontal distances, so radius 8 accepts up
        // to 10 units away (100 squared).
        var range = (radius + 2f) * (radius + 2f);
        foreach (var zdo in SectorScratch)
        {
            if (!IsPlanted(zdo)) continue;
            var offset = zdo.GetPosition() - center;
            // Height is ignored, so slopes do not push nearby plants out of range.
            offset.y = 0f;
            if (offset.sqrMagnitude <= range) into.Add(zdo);
        }
    }

    /// <summary>
    /// Horizontal and strict: with distance 2, a plant exactly 2 units away does not count.
    /// </summary>
    public static bool HasPlantedWithin(List<ZDO> planted, Vector3 pos, float distance)
    {
        var range = distance * distance;
        foreach (var zdo in planted)
        {
            var offset = zdo.GetPosition() - pos;
            offset.y = 0f;
            if (offset.sqrMagnitude < range) return true;
        }
        return false;
    }

    /// <summary>
    /// List and enable changes re-run full registration through FarmPrefabManager, while cost and
    /// ground changes only patch the existing pieces.
    /// </summary>
    private static void WireHooks()
    {
        if (_hooksWired) return;
        _hooksWired = true;

        ConfigManager.NaturePickableList.SourceConfig.SettingChanged += (_, _) => FarmPrefabManager.TryRegister();
        ConfigManager.NaturePickablesEnabled.SourceConfig.SettingChanged += (_, _) => FarmPrefabManager.TryRegister();
        ConfigManager.PlantModdedPickables.SourceConfig.SettingChanged += (_, _) => FarmPrefabManager.TryRegister();
        ConfigManager.NaturePickableExcludeList.SourceConfig.SettingChanged += (_, _) => FarmPrefabManager.TryRegister();
        ConfigManager.NaturePickableCost.SourceConfig.SettingChanged += (_, _) => ReapplyAll();
        ConfigManager.NaturePickableCultivatedOnly.SourceConfig.SettingChanged += (_, _) => ReapplyAll();
    }

    /// <summary>Applies the current cost and ground settings to every menu piece.</summary>
    public static void ReapplyAll()
    {
        // Index 0 is the single requirement BuildMenuPiece creates. Placement rules other than
        // cultivated-ground-only keep the values they were built with.
        foreach (var menuPiece in Pieces)
        {
            var piece = menuPiece.GetComponent<Piece>();
            if (piece == null) continue;
            if (piece.m_resources != null && piece.m_resources.Length != 0)
                piece.m_resources[0].m_amount = Cost();
            piece.m_cultivatedGroundOnly = ConfigManager.NaturePickableCultivatedOnly.Value;
        }
        CropRegistry.Invalidate();
    }

    /// <summary>A parsed name list as prefab hashes, re-parsed only when the raw string changes.</summary>
    private sealed class HashList
    {
        /// <summary>
        /// Compares by reference, which is cheap; a different string with the same text just
        /// reparses. The initial null matches a null argument and yields the empty set, the same
        /// result ParseList gives for null.
        /// </summary>
        private string _raw;
        private HashSet<int> _hashes = new();

        public bool Contains(string raw, int prefabHash)
        {
            if (!ReferenceEquals(raw, _raw))
            {
                _raw = raw;
                // A fresh set replaces the old one, so names dropped from the list stop matching
                // at once.
                _hashes = new HashSet<int>(ParseList(raw).Select(name => name.GetStableHashCode()));
            }
            return _hashes.Contains(prefabHash);
        }
    }
}
