/*
 * Declares every setting of the mod, binds each one into the BepInEx config file, and registers it
 * with a ServerSync ConfigSync so a server can push its values to connected clients. Init must run
 * once, after Plugin.Instance exists and before anything reads these static entries, which stay
 * null until then. Each entry goes through config<T>, which binds it locally and then wraps the
 * result for syncing; entries given synchronizedSetting false stay per player. The two silo size
 * entries subscribe to SettingChanged for live resizing. Init finishes by upgrading the saved
 * pickable list when an existing file has no Regrow In Place List key.
 */
using BepInEx.Configuration;
using LetItGrow.Farming;
using ServerSync;
using UnityEngine;

namespace LetItGrow;

/// <summary>
/// Static holder with no instance state: all settings live in the fields below and in the
/// configSync object they are registered with, and the rest of the mod reads them directly.
/// </summary>
public static class ConfigManager
{
    /// <summary>
    /// One ConfigSync for the whole mod, identified by the plugin GUID. ServerSync compares
    /// CurrentVersion and MinimumRequiredVersion between peers, and ModRequired makes the mod
    /// mandatory for a connecting client rather than optional. Every entry created by
    /// config&lt;T&gt; is registered here, whether or not it is synchronized.
    /// </summary>
    private static readonly ConfigSync configSync = new(Plugin.PluginGUID)
    {
        DisplayName = Plugin.PluginName, CurrentVersion = Plugin.PluginVersion,
        MinimumRequiredVersion = "0.4.0",
        ModRequired = true
    };

    /// <summary>
    /// Every field starts as null! and is only assigned in Init, so reading any of them before Init
    /// runs throws a NullReferenceException. The order of the fields here is not the binding order;
    /// the group name passed in each Init call decides which section an entry lands in.
    /// </summary>
    public static SyncedConfigEntry<bool> LockConfiguration = null!;
    public static SyncedConfigEntry<float> GrowthSpeedMultiplier = null!;
    public static SyncedConfigEntry<bool> IgnoreSunRequirement = null!;
    public static SyncedConfigEntry<bool> IgnoreSpaceRequirement = null!;
    public static SyncedConfigEntry<bool> IgnoreBiomeRequirement = null!;
    public static SyncedConfigEntry<bool> IgnoreCultivationRequirement = null!;
    public static SyncedConfigEntry<bool> IgnoreHeatRequirement = null!;
    public static SyncedConfigEntry<bool> IgnoreColdRequirement = null!;
    public static SyncedConfigEntry<bool> IgnoreAttachRequirement = null!;
    public static SyncedConfigEntry<bool> ShowGrowTimer = null!;
    public static SyncedConfigEntry<bool> EnableAutomation = null!;
    public static SyncedConfigEntry<float> ScarecrowTickInterval = null!;
    public static SyncedConfigEntry<float> ScarecrowRescanInterval = null!;
    public static SyncedConfigEntry<bool> VacuumHarvestIntoSilo = null!;
    public static SyncedConfigEntry<float> DefaultScanRadius = null!;
    public static SyncedConfigEntry<float> MaxScanRadius = null!;
    public static SyncedConfigEntry<int> ScarecrowHarvestBudgetPerTick = null!;
    public static SyncedConfigEntry<int> ScarecrowReplantBudgetPerTick = null!;
    public static SyncedConfigEntry<bool> SeedRatioSectioned = null!;
    public static SyncedConfigEntry<int> ScarecrowMaxTrackedCrops = null!;
    public static SyncedConfigEntry<int> FarmSiloRows = null!;
    public static SyncedConfigEntry<int> FarmSiloColumns = null!;
    public static SyncedConfigEntry<float> SiloLinkRange = null!;
    public static SyncedConfigEntry<float> MaxSiloRange = null!;
    public static SyncedConfigEntry<bool> TelemetryExport = null!;
    public static SyncedConfigEntry<bool> NaturePickablesEnabled = null!;
    public static SyncedConfigEntry<string> NaturePickableList = null!;
    public static SyncedConfigEntry<int> NaturePickableCost = null!;
    public static SyncedConfigEntry<bool> NaturePickableStartPicked = null!;
    public static SyncedConfigEntry<bool> NaturePickableCultivatedOnly = null!;
    public static SyncedConfigEntry<float> NaturePickableSproutScale = null!;
    public static SyncedConfigEntry<string> RegrowInPlaceList = null!;
    public static SyncedConfigEntry<float> RegrowInPlaceMinutes = null!;
    public static SyncedConfigEntry<bool> PlantModdedPickables = null!;
    public static SyncedConfigEntry<string> NaturePickableExcludeList = null!;
    public static SyncedConfigEntry<int> GridPlacementMaxRows = null!;
    public static SyncedConfigEntry<int> GridPlacementMaxColumns = null!;
    public static SyncedConfigEntry<int> GridPlacementMaxCellsPerConfirm = null!;
    public static SyncedConfigEntry<float> GridPlacementDefaultSpacing = null!;
    /// <summary>
    /// Init binds all key bindings with synchronizedSetting false, so each player keeps their own
    /// keys even on a server whose configuration is locked.
    /// </summary>
    public static SyncedConfigEntry<KeyCode> GridModeToggleKey = null!;
    public static SyncedConfigEntry<KeyCode> GridRowsIncreaseKey = null!;
    public static SyncedConfigEntry<KeyCode> GridRowsDecreaseKey = null!;
    public static SyncedConfigEntry<KeyCode> GridColumnsIncreaseKey = null!;
    public static SyncedConfigEntry<KeyCode> GridColumnsDecreaseKey = null!;
    public static SyncedConfigEntry<KeyCode> GridSpacingIncreaseKey = null!;
    public static SyncedConfigEntry<KeyCode> GridSpacingDecreaseKey = null!;
    public static SyncedConfigEntry<KeyCode> GridConfirmKey = null!;
    public static SyncedConfigEntry<KeyCode> GridSeedSourceKey = null!;
    public static SyncedConfigEntry<bool> GridShowPreview = null!;
    public static SyncedConfigEntry<bool> DebugLogging = null!;
    public static SyncedConfigEntry<bool> AwayTendingEnabled = null!;
    public static SyncedConfigEntry<int> AwayTendingRing = null!;
    public static SyncedConfigEntry<float> AwayTendingDwellSeconds = null!;
    public static SyncedConfigEntry<float> AwayTendingSettleTimeoutSeconds = null!;
    public static SyncedConfigEntry<float> AwayTendingScanIntervalSeconds = null!;
    public static SyncedConfigEntry<float> AwayTendingMinimumCycleSeconds = null!;
    public static SyncedConfigEntry<bool> AwayTendingTimeFlows = null!;
    public static SyncedConfigEntry<int> AwayTendingMaxObjectsPerSite = null!;
    public static SyncedConfigEntry<int> AwayTendingIdleSkipLaps = null!;
    public static SyncedConfigEntry<float> ScarecrowVisualYOffset = null!;
    public static SyncedConfigEntry<float> FarmSiloVisualYOffset = null!;
    public static SyncedConfigEntry<bool> ShowRadiusRing = null!;
    /// <summary>
    /// Panel position in screen pixels, where -1 selects the default spot; bound as local, so a
    /// player's saved position is never replaced by the server's.
    /// </summary>
    public static SyncedConfigEntry<float> ScarecrowWindowX = null!;
    public static SyncedConfigEntry<float> ScarecrowWindowY = null!;

    /// <summary>
    /// Binds the entry in BepInEx first, which reads a value already in the file or writes the
    /// default, then hands that ConfigEntry to configSync. Setting SynchronizedConfig after
    /// registration decides whether the server's value overrides the local one; false keeps the
    /// entry under local control. The returned wrapper is what the fields hold, and its
    /// SourceConfig is the underlying BepInEx entry used for events and locking.
    /// </summary>
    private static SyncedConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description, bool synchronizedSetting = true)
    {
        var configEntry = Plugin.Instance.Config.Bind(group, name, value, description);
        var syncedConfigEntry = configSync.AddConfigEntry(configEntry);
        syncedConfigEntry.SynchronizedConfig = synchronizedSetting;
        return syncedConfigEntry;
    }

    /// <summary>
    /// Overload for plain-text descriptions. It wraps the string in a ConfigDescription with no
    /// acceptable-value constraint, so entries bound through it have no range clamp and accept any
    /// value of T.
    /// </summary>
    private static SyncedConfigEntry<T> config<T>(string group, string name, T value, string description, bool synchronizedSetting = true)
    {
        return config(group, name, value, new ConfigDescription(description), synchronizedSetting);
    }

    /// <summary>
    /// Binds all entries, registers the lock entry, hooks the silo size events and runs the one-off
    /// list upgrade. Call it once during plugin startup, before any code reads the fields.
    /// </summary>
    public static void Init()
    {
        // The file is inspected before the first Bind because binding normally saves the file with
        // the new keys written in. Checked afterwards, the Regrow In Place List key would already
        // be present.
        var path = Plugin.Instance.Config.ConfigFilePath;
        // True only for an existing file that lacks the key text. With no file (a fresh install)
        // it is false; with a file that already holds the key it is false; with an older file that
        // does not have the key it is true. This is a plain substring search over the whole text,
        // so the phrase appearing anywhere in the file, even inside a description, counts as
        // present.
        var upgradingConfig = System.IO.File.Exists(path) && !System.IO.File.ReadAllText(path).Contains("Regrow In Place List");

        LockConfiguration = config("1 - General", "Lock Configuration", true, "If on, these settings can only be changed by server admins in multiplayer.");
        // Registers the underlying BepInEx entry as the lock. While it is true, ServerSync lets
        // only server admins change synchronized entries in multiplayer; entries bound as local
        // are not affected.
        configSync.AddLockingConfigEntry(LockConfiguration.SourceConfig);

        // AcceptableValueRange makes BepInEx clamp out-of-range values, so a file value of 200
        // reads back as 100 and 0 reads back as 0.1. The lower bound keeps the multiplier above
        // zero.
        GrowthSpeedMultiplier = config("2 - Growth Speed", "Growth Speed Multiplier", 18f,
            new ConfigDescription("Multiplies how fast planted crops and tree saplings grow - and how fast PLANTED wild pickables (berry bushes, mushrooms, thistle...) and regrow-in-place plants regrow; wild ones keep vanilla pace. Defaults to 18 - a barley field turns over in a few in-game hours instead of days, a planted berry bush regrows in ~17 minutes instead of 300. 1 = vanilla, 0.5 = half as fast. [Range: 0.1 - 100]",
                new AcceptableValueRange<float>(0.1f, 100f)));

        // The seven requirement switches share one section. Sun, biome, heat and cold default to
        // on, while space, cultivation and attach default to off. All seven are synced, so on a
        // server its values decide them for everyone.
        IgnoreSunRequirement = config("3 - Growing Conditions", "Ignore Sun Requirement", true,
            "Plants grow even when covered by a roof. On by default - covered greenhouses just work.");

        IgnoreSpaceRequirement = config("3 - Growing Conditions", "Ignore Space Requirement", false,
            "Plants grow even when crowded by neighboring plants.");

        IgnoreBiomeRequirement = config("3 - Growing Conditions", "Ignore Biome Requirement", true,
            "Plants grow outside their native biome. On by default - grow anything anywhere.");

        IgnoreCultivationRequirement = config("3 - Growing Conditions", "Ignore Cultivation Requirement", false,
            "Plants grow on uncultivated ground.");

        IgnoreHeatRequirement = config("3 - Growing Conditions", "Ignore Heat Requirement", true,
            "Plants grow in the Ashlands without a shield generator. On by default - grow anything anywhere.");

        IgnoreColdRequirement = config("3 - Growing Conditions", "Ignore Cold Requirement", true,
            "Plants grow in the Mountains/Deep North without a shield generator. On by default - grow anything anywhere.");

        IgnoreAttachRequirement = config("3 - Growing Conditions", "Ignore Attach Requirement", false,
            "Vine-like plants grow even without a valid piece to attach to.");

        // Left synchronized like the growth settings, so on a server the hover timer is shown or
        // hidden by the server's value, not the player's.
        ShowGrowTimer = config("4 - Hover Timer", "Show Grow Timer", true,
            "Show time remaining until harvest when hovering over a planted crop or sapling.");

        // Synced, so a server turns Scarecrow automation on or off for every client at once.
        EnableAutomation = config("5 - Automation - General", "Enable Automation", true,
            "Master switch for Scarecrow auto-harvest/auto-replant. Pieces still exist when off - only the tick behavior stops.");

        ScarecrowTickInterval = config("5 - Automation - General", "Scarecrow Tick Interval", 5f,
            new ConfigDescription("Seconds between each Scarecrow's harvest/replant pass. [Range: 1 - 60]",
                new AcceptableValueRange<float>(1f, 60f)));

        // The two interval ranges are clamped independently, so a rescan interval of 5 with a tick
        // interval of 60 is accepted. Keeping rescans the slower of the two is left to whoever
        // edits the values.
        ScarecrowRescanInterval = config("5 - Automation - General", "Scarecrow Rescan Interval", 15f,
            new ConfigDescription("Seconds between rebuilding a Scarecrow's list of nearby harvestables/empty slots. Keep higher than Tick Interval - rescanning is the expensive half. [Range: 5 - 600]",
                new AcceptableValueRange<float>(5f, 600f)));

        VacuumHarvestIntoSilo = config("5 - Automation - General", "Vacuum Harvest Into Silo", true,
            "When a Scarecrow auto-harvests a crop, sweep the resulting dropped item(s) into its linked Farm Silo instead of leaving them on the ground.");

        DefaultScanRadius = config("6 - Automation - Scarecrow", "Default Scan Radius", 12f,
            new ConfigDescription("Scan radius given to a newly-placed Scarecrow (it starts as a circle; the shape is chosen per Scarecrow in its panel). [Range: 1 - 50]",
                new AcceptableValueRange<float>(1f, 50f)));

        // Clamped to 1-50 on its own, like the default radius; this class does not compare the
        // two, so a default above this cap can be configured.
        MaxScanRadius = config("6 - Automation - Scarecrow", "Max Scan Radius", 40f,
            new ConfigDescription("Server-enforced cap on how far any Scarecrow's farm area reaches from it: a circle's radius, or the distance to a square's or rectangle's farthest corner (so a square tops out at about 1.41x this across). [Range: 1 - 50]",
                new AcceptableValueRange<float>(1f, 50f)));

        // Harvest and replant budgets are separate entries with the same 1-50 range, so with the
        // defaults one tick can harvest up to 10 crops and also replant up to 10.
        ScarecrowHarvestBudgetPerTick = config("6 - Automation - Scarecrow", "Harvest Budget Per Tick", 10,
            new ConfigDescription("Max crops a single Scarecrow will harvest in one tick, to spread load. [Range: 1 - 50]",
                new AcceptableValueRange<int>(1, 50)));

        SeedRatioSectioned = config("6 - Automation - Scarecrow", "Sectioned Seed Planting", true,
            "When a Seed Ratio is set, seed-loop plants go in the open spots CLOSEST to the Scarecrow and regular crops in the ones FARTHEST, so the two grow in clean sections instead of scattered through each other.");

        ScarecrowReplantBudgetPerTick = config("6 - Automation - Scarecrow", "Replant Budget Per Tick", 10,
            new ConfigDescription("Max seeds a single Scarecrow will replant in one tick, to spread load. [Range: 1 - 50]",
                new AcceptableValueRange<int>(1, 50)));

        // The default of 6000 matches the description's count for a full 40 m radius, which is
        // also MaxScanRadius's default. Raising one without the other changes how close a
        // legitimate field comes to this cap.
        ScarecrowMaxTrackedCrops = config("6 - Automation - Scarecrow", "Max Tracked Crops Per Scarecrow", 6000,
            new ConfigDescription("Backstop: when a Scarecrow's scan finds more standing crops than this in its radius, it keeps harvesting but REFUSES to replant until the count drops. A legitimately full field never gets near it (a 40 m radius at the tightest crop spacing holds ~6,000 cells); a field that does is stacked, and stacking is what took the Brightfield server to 39,000 mushrooms on one farm in 0.2.7. [Range: 100 - 50000]",
                new AcceptableValueRange<int>(100, 50000)));

        // Rows and columns each range from 1 to 8, so a silo holds at most 8 x 8 = 64 slots and at
        // least one.
        FarmSiloRows = config("7 - Automation - Farm Silo", "Farm Silo Rows", 8,
            new ConfigDescription("Inventory rows for the Farm Silo. Applies live to every placed silo (never shrinks below an occupied slot). [Range: 1 - 8]",
                new AcceptableValueRange<int>(1, 8)));
        // Subscribed after Bind, so loading the value from the file at startup does not fire it.
        // Any later change to the entry's value raises SettingChanged and calls
        // FarmSilo.ReapplyAll to resize placed silos.
        FarmSiloRows.SourceConfig.SettingChanged += (_, _) => FarmSilo.ReapplyAll();

        FarmSiloColumns = config("7 - Automation - Farm Silo", "Farm Silo Columns", 8,
            new ConfigDescription("Inventory columns for the Farm Silo. Applies live to every placed silo (never shrinks below an occupied slot). [Range: 1 - 8]",
                new AcceptableValueRange<int>(1, 8)));
        // Same hook as the rows entry. Changing both rows and columns calls ReapplyAll twice, once
        // per entry.
        FarmSiloColumns.SourceConfig.SettingChanged += (_, _) => FarmSilo.ReapplyAll();

        // SiloLinkRange (2-30) is a starting value and MaxSiloRange (2-50) is a cap. Their ranges
        // overlap, and with the defaults of 10 and 40 the starting value lies well under the cap.
        SiloLinkRange = config("7 - Automation - Farm Silo", "Silo Link Range", 10f,
            new ConfigDescription("The Silo Range a newly-placed Scarecrow starts with, and the one every Scarecrow from before 0.3.0 keeps: it uses every Farm Silo within this many meters (except Silos another Scarecrow has linked), nearest with room first. Each Scarecrow can change its own range in its panel, up to Max Silo Range. [Range: 2 - 30]",
                new AcceptableValueRange<float>(2f, 30f)));

        MaxSiloRange = config("7 - Automation - Farm Silo", "Max Silo Range", 40f,
            new ConfigDescription("Server-enforced cap on any Scarecrow's own Silo Range - how far away a Silo it uses or links can be. Kept under one zone so the Silo is always loaded when the Scarecrow is tended away from players. [Range: 2 - 50]",
                new AcceptableValueRange<float>(2f, 50f)));

        // The three grid caps interact. At the default 10 rows by 10 columns a full grid is 100
        // cells, but MaxCellsPerConfirm defaults to 64, so the per-confirm cap is the tighter
        // limit unless it is raised. At the maxima, 50 x 50 = 2500 cells still exceeds its ceiling
        // of 400.
        GridPlacementMaxRows = config("8 - Grid Placement (Cultivator)", "Max Rows", 10,
            new ConfigDescription("Server-enforced cap on grid rows per placement. [Range: 1 - 50]",
                new AcceptableValueRange<int>(1, 50)));

        GridPlacementMaxColumns = config("8 - Grid Placement (Cultivator)", "Max Columns", 10,
            new ConfigDescription("Server-enforced cap on grid columns per placement. [Range: 1 - 50]",
                new AcceptableValueRange<int>(1, 50)));

        GridPlacementMaxCellsPerConfirm = config("8 - Grid Placement (Cultivator)", "Max Cells Per Confirm", 64,
            new ConfigDescription("Server-enforced cap on total plants placed in one grid confirm. [Range: 1 - 400]",
                new AcceptableValueRange<int>(1, 400)));

        // Spacing is clamped to 0.5-5 meters. This is the synced starting value, while the keys
        // that adjust it in game are local.
        GridPlacementDefaultSpacing = config("8 - Grid Placement (Cultivator)", "Default Spacing", 1f,
            new ConfigDescription("Starting spacing (meters) between grid cells. Adjustable in-game with the spacing keys. [Range: 0.5 - 5]",
                new AcceptableValueRange<float>(0.5f, 5f)));

        // Each KeyCode default is stored in the file by its enum name. No key entry carries a
        // range, so any KeyCode value is accepted.
        GridModeToggleKey = config("8 - Grid Placement (Cultivator)", "Grid Mode Toggle Key", KeyCode.G,
            "Toggles grid placement mode while the Cultivator is equipped.", synchronizedSetting: false);
        GridRowsIncreaseKey = config("8 - Grid Placement (Cultivator)", "Grid Rows Increase Key", KeyCode.RightBracket,
            "Increases grid rows.", synchronizedSetting: false);
        GridRowsDecreaseKey = config("8 - Grid Placement (Cultivator)", "Grid Rows Decrease Key", KeyCode.LeftBracket,
            "Decreases grid rows.", synchronizedSetting: false);
        GridColumnsIncreaseKey = config("8 - Grid Placement (Cultivator)", "Grid Columns Increase Key", KeyCode.Equals,
            "Increases grid columns.", synchronizedSetting: false);
        GridColumnsDecreaseKey = config("8 - Grid Placement (Cultivator)", "Grid Columns Decrease Key", KeyCode.Minus,
            "Decreases grid columns.", synchronizedSetting: false);
        GridSpacingIncreaseKey = config("8 - Grid Placement (Cultivator)", "Grid Spacing Increase Key", KeyCode.Period,
            "Increases spacing between grid cells.", synchronizedSetting: false);
        GridSpacingDecreaseKey = config("8 - Grid Placement (Cultivator)", "Grid Spacing Decrease Key", KeyCode.Comma,
            "Decreases spacing between grid cells.", synchronizedSetting: false);
        GridConfirmKey = config("8 - Grid Placement (Cultivator)", "Grid Confirm Key", KeyCode.KeypadEnter,
            "Plants the whole grid at the current placement position.", synchronizedSetting: false);
        GridSeedSourceKey = config("8 - Grid Placement (Cultivator)", "Grid Seed Source Key", KeyCode.P,
            "Opens the picker for which inventory/container the grid draws seeds from.", synchronizedSetting: false);
        // A local choice, since synchronizedSetting is false: each player can hide the ghost cells
        // without affecting anyone else.
        GridShowPreview = config("8 - Grid Placement (Cultivator)", "Show Grid Preview", true,
            "Shows a ghost of every grid cell while grid mode is on - green where the crop will plant, red where it is blocked.", synchronizedSetting: false);

        // Local, so enabling logging on one machine leaves other players' consoles unchanged.
        DebugLogging = config("9 - Debug", "Debug Logging", false,
            "Log every Plant status override to the BepInEx console.", synchronizedSetting: false);

        // ---- 10 - Automation - Away Tending ----------------------------------------------

        AwayTendingEnabled = config("10 - Automation - Away Tending", "Away Tending Enabled", true,
            "Master switch for visiting Scarecrows nobody is near. Off means a Scarecrow only ticks while its zone is already loaded (a player nearby). On, the server periodically force-loads each Scarecrow's zone in turn, just long enough for one harvest/replant pass, then moves on.");

        // Ring r force-loads a square of 2r + 1 zones per side: 1 gives 3 x 3 = 9 zones and 2
        // gives 5 x 5 = 25. The cap at 2 therefore limits one visit to at most 25 zones.
        AwayTendingRing = config("10 - Automation - Away Tending", "Ring", 1,
            new ConfigDescription("How many zones out from a Scarecrow to force-load (1 = 3x3 zones, 2 = 5x5). Hard-capped at 2 - wider is a guaranteed hitch on any hardware. [Range: 1 - 2]",
                new AcceptableValueRange<int>(1, 2)));

        // Clamped only to 5-60 here. The description's floor relative to the Scarecrow Tick
        // Interval is not part of this range, since the tick interval itself can go up to 60.
        AwayTendingDwellSeconds = config("10 - Automation - Away Tending", "Dwell Seconds", 30f,
            new ConfigDescription("How long to hold a Scarecrow's zone loaded once claimed - kept at least Scarecrow Tick Interval + 2s so at least one real tick fires. [Range: 5 - 60]",
                new AcceptableValueRange<float>(5f, 60f)));

        // Shares the 5-60 range with dwell. With the defaults, a site may take up to 40 s to load
        // and is then held for 30 s.
        AwayTendingSettleTimeoutSeconds = config("10 - Automation - Away Tending", "Settle Timeout Seconds", 40f,
            new ConfigDescription("Max time to wait for a Scarecrow's zone to finish loading before skipping it for this rotation and retrying next time. [Range: 5 - 60]",
                new AcceptableValueRange<float>(5f, 60f)));

        // With the default of 120 s, placed or removed Scarecrows are picked up on the next
        // rescan, within about two minutes.
        AwayTendingScanIntervalSeconds = config("10 - Automation - Away Tending", "Scan Interval Seconds", 120f,
            new ConfigDescription("How often the server rescans the world for placed/removed Scarecrows. [Range: 10 - 600]",
                new AcceptableValueRange<float>(10f, 600f)));

        // A floor for a whole rotation. With the default of 300 s, even a world with a single
        // Scarecrow revisits it at most once every 300 s.
        AwayTendingMinimumCycleSeconds = config("10 - Automation - Away Tending", "Minimum Cycle Seconds", 300f,
            new ConfigDescription("Floor on how often a full rotation of every Scarecrow repeats - paces the rotation so idle farms are not loaded/unloaded needlessly often. [Range: 10 - 3600]",
                new AcceptableValueRange<float>(10f, 3600f)));

        // Synced like the other away-tending settings, so the server's value governs the clock
        // behavior its description covers.
        AwayTendingTimeFlows = config("10 - Automation - Away Tending", "Time Flows While Empty", true,
            "Vanilla freezes the world clock the moment the last player logs out, and a plant's age is measured against that clock - so nothing planted or tended on an empty server can EVER mature, no matter how long it sits (this is why away-tended crops stayed saplings). On, a dedicated server keeps the clock running while empty, so crops age, pickables respawn, and away tending has something to tend. Off restores the vanilla freeze.");

        // The default is 10000, within a range of 500-50000. With Ring 1 the count covers 9 zones
        // and with Ring 2 it covers 25, so raising Ring puts more objects under the same cap.
        AwayTendingMaxObjectsPerSite = config("10 - Automation - Away Tending", "Max Objects Per Site", 10000,
            new ConfigDescription("THE HARD GUARD. Before force-loading a Scarecrow's zones the keeper counts the objects in them (every ZDO in the ring, counted from the server's own table - nothing is instantiated to find out). Above this many, the visit is REFUSED and a warning is logged at most every 10 minutes: every visit would instantiate and destroy all of them, ~9 times an hour, and Unity does not give all of that memory back (a 39,000-object farm cost the Brightfield server ~1 GB per visit and an OOM kill a night). The site stays in the rotation and is re-checked every lap, so it resumes the moment the field is cleared ('letitgrow purge' in the console, standing at the farm, as an admin) or this cap is raised. A normal 3x3-zone site holds a few thousand objects. [Range: 500 - 50000]",
                new AcceptableValueRange<int>(500, 50000)));

        // 0 is inside the range and, per the description, turns skipping off. At the default
        // pacing, 6 laps is about 40 minutes.
        AwayTendingIdleSkipLaps = config("10 - Automation - Away Tending", "Idle Site Skip Laps", 6,
            new ConfigDescription("A farm that can do nothing until a player intervenes - every mature crop held back by full Silos and replanting blocked (no room, no seeds, or the Silos full for that crop), or nothing planted and no seeds, or its Scarecrow switched off - is skipped for this many rotations before it is looked at again (6 laps is ~40 minutes at the default pacing). A player arriving at the farm cancels the skip on the next lap. Force-loading a site that has nothing to do is the one cost away tending can avoid entirely. 0 = never skip. [Range: 0 - 50]",
                new AcceptableValueRange<int>(0, 50)));

        // ---- 11 - Visual Tuning (local) ---------------------------------------------------
        // Display-only, so none of this syncs.

        ScarecrowVisualYOffset = config("11 - Visual Tuning (Local)", "Scarecrow Visual Y Offset", -1f,
            new ConfigDescription("Nudges the Scarecrow's model up(+)/down(-) in meters, on top of its automatic ground-fit. Defaults to -1, which was measured in-game as sitting flush: the automatic fit lifts a model by its own lowest vertex, and the Scarecrow's lowest vertices are a buried post-tip rather than the point meant to meet the terrain, so it floated by almost exactly that much. Local/unsynced, and applies live (no relog needed) to the shared piece template, but only to pieces placed AFTER the change - anything already placed keeps its old position until removed and replaced. [Range: -2 - 2]",
                new AcceptableValueRange<float>(-2f, 2f)), synchronizedSetting: false);

        // Local and unsynced like the Scarecrow offset. The default of 0 adds nothing to the
        // automatic ground-fit.
        FarmSiloVisualYOffset = config("11 - Visual Tuning (Local)", "Farm Silo Visual Y Offset", 0f,
            new ConfigDescription("Same idea as the Scarecrow's offset, for the Farm Silo. Sits correctly at 0 as of this version - only touch it if a future art update needs correcting. [Range: -2 - 2]",
                new AcceptableValueRange<float>(-2f, 2f)), synchronizedSetting: false);

        // A local toggle that only affects drawing while a Scarecrow panel is open.
        ShowRadiusRing = config("11 - Visual Tuning (Local)", "Show Radius Ring", true,
            "Draw the outline of a Scarecrow's farm area on the ground (circle, square or rectangle) while its panel is open. Purely visual, purely local.",
            synchronizedSetting: false);

        // Bound with the default synchronizedSetting true, so a server's value is pushed to
        // clients even though the export is described as server-side only.
        TelemetryExport = config("12 - Telemetry", "Telemetry Export", true,
            "Write farming statistics for AlteTec to BepInEx/config/LetItGrow/altetec_farming.json once a minute (server-side only). See ALTETEC_CONTRACT.md.");

        // Described as needing a restart, unlike the list below, which applies live; this class
        // hooks no SettingChanged handler for it.
        NaturePickablesEnabled = config("13 - Nature Pickables", "Plant Nature Pickables", true,
            "Adds the wild pickables listed below to the Cultivator as plantable pieces (berry bushes, mushrooms, thistle, dandelions, fiddleheads). They cost their own item to plant; what is placed is the VANILLA object, which then regrows on its own and is harvested by Scarecrows. Restart after changing.");

        // Stored as a single comma-separated string; this class does not split it into prefab
        // names.
        NaturePickableList = config("13 - Nature Pickables", "Nature Pickable List",
            "RaspberryBush, BlueberryBush, CloudberryBush, LingonberryBush, Pickable_Mushroom, Pickable_Mushroom_yellow, Pickable_Mushroom_blue, Pickable_SmokePuff, Pickable_Thistle, Pickable_Dandelion, Pickable_Fiddlehead",
            "Comma-separated prefab names of wild pickables to make plantable. Only pickables that REGROW qualify - a one-shot pickable (stone, flint, ore) is skipped with a log line. Additions and removals apply live (a removed name leaves the Cultivator; ones already planted stay).");

        // Clamped to 1-10, so planting always costs at least one of the pickable's item.
        NaturePickableCost = config("13 - Nature Pickables", "Planting Cost", 1,
            new ConfigDescription("How many of the pickable's own item it costs to plant one (1 = one Raspberries plants a raspberry bush). Applies live. [Range: 1 - 10]",
                new AcceptableValueRange<int>(1, 10)));

        NaturePickableStartPicked = config("13 - Nature Pickables", "Start Bare", true,
            "A freshly planted pickable starts bare (already picked) and must regrow before its first harvest, the way a sapling has to grow. A bare bush shows the bush; a bare thistle, mushroom, dandelion or fiddlehead shows a sprout (see Sprout Scale). Off places it ready to pick the moment it is planted.");

        // A fraction of full size in the range 0.1-1, so the default 0.5 draws a bare sprout at
        // half size.
        NaturePickableSproutScale = config("13 - Nature Pickables", "Sprout Scale", 0.5f,
            new ConfigDescription("How big a bare planted thistle/mushroom/dandelion/fiddlehead is drawn while it regrows, as a fraction of full size - vanilla hides these completely, which looks like nothing was planted. 1 = full size (but still unpickable until it regrows). [Range: 0.1 - 1]",
                new AcceptableValueRange<float>(0.1f, 1f)));

        NaturePickableCultivatedOnly = config("13 - Nature Pickables", "Cultivated Ground Only", true,
            "Planted pickables need cultivated ground like any crop. Off lets them go anywhere there is ground. Applies live to new placements.");

        // Its key text is exactly what the upgrade check in Init searches the file for, so
        // renaming this key would change which files count as upgrades.
        RegrowInPlaceList = config("13 - Nature Pickables", "Regrow In Place List",
            "Pickable_Mushroom_Magecap, Pickable_Mushroom_JotunPuffs",
            "Comma-separated prefab names of GROWN one-time plants that stay and regrow after picking when YOU grew them from a sapling (vanilla destroys them). Defaults to Magecap and Jotun Puffs. Wild ones are never touched. Empty = off; ones already regrowing keep regrowing.");

        // Per its description, the minutes are divided by Growth Speed Multiplier: 240 at the
        // default multiplier of 18 gives about 13.3 minutes.
        RegrowInPlaceMinutes = config("13 - Nature Pickables", "Regrow In Place Minutes", 240f,
            new ConfigDescription("Minutes a plant from the Regrow In Place List takes to regrow, before Growth Speed Multiplier divides it (240 = the same as a wild mushroom). [Range: 1 - 5000]",
                new AcceptableValueRange<float>(1f, 5000f)));

        // ---- 14 - Window (local) --------------------------------------------------------
        ScarecrowWindowX = config("14 - Window (Local)", "Scarecrow Panel X", -1f,
            "Where the Scarecrow panel opens, in pixels from the left of the screen. Saved for you when you drag the panel by any empty part of it. -1 = the default spot. A spot off the screen is pulled back on.",
            synchronizedSetting: false);
        // Pairs with ScarecrowWindowX. Both are local and use -1 for the default spot, and Y is
        // measured from the top of the screen.
        ScarecrowWindowY = config("14 - Window (Local)", "Scarecrow Panel Y", -1f,
            "Where the Scarecrow panel opens, in pixels from the top of the screen. Saved for you when you drag the panel. -1 = the default spot.",
            synchronizedSetting: false);

        // Wild pickables added by other mods - off for anyone who does not want their farm growing
        // what a mod offers; 'letitgrow pickables' in the console shows what was actually found.
        PlantModdedPickables = config("13 - Nature Pickables", "Plant Modded Pickables", true,
            "Also makes plantable every regrowing wild plant ANOTHER MOD adds (its bushes, berries, mushrooms, herbs, flowers), found by itself when the world loads - no list editing. Only plants count: the item is a food, or the name says bush, berry, shrub, herb, flower, mushroom, plant, fern, fruit or similar. Vanilla's own are left to the Nature Pickable List. 'letitgrow pickables' in the console lists what was found. Applies live; the server's value wins.");

        // Comma-separated like the lists it overrides. Per its description it takes effect live,
        // removing names from the Cultivator without touching already planted ones.
        NaturePickableExcludeList = config("13 - Nature Pickables", "Exclude List", "",
            "Comma-separated prefab names never to make plantable, even when the Nature Pickable List or Plant Modded Pickables would. For a modded pickable you do not want farmed. Takes it out of the Cultivator live; already planted ones stay as they are.");

        // Runs after every entry is bound, so the upgrade step can read any of them. Binding
        // normally writes the Regrow In Place List key into the file, so on the next start this
        // file no longer counts as an upgrade and the step runs once per config file.
        if (upgradingConfig)
        {
            NaturePickables.UpgradeSavedList();
        }
    }
}
