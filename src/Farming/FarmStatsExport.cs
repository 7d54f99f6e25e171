/*
 * Collects farm reports pushed in by ScarecrowController and by away-tending visits into a static
 * in-memory table keyed by ZDOID, and a coroutine turns that table into a JSON file once per
 * interval. Start opens a session by stopping any running loop, clearing the table, stamping the
 * session start and launching WriteLoop on the plugin's MonoBehaviour. ReportFarm overwrites a
 * farm's snapshot fields on each tick, the Count methods add to session counters, and ReportSite
 * fills site fields only until the first full tick has arrived. BuildJson hand-writes the document
 * with invariant-culture numbers and its own string escaping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using UnityEngine;

namespace LetItGrow.Farming
{
    // The farming dashboard's data spine.
    //
    // Nothing here samples on a schedule: ScarecrowController files a report
    // whenever it already had one in hand, and this class folds those reports into
    // one JSON per 60s into a file an operator-side bot watches.
    //
    // Writes only on a server - a client's ticks are not authoritative about
    // multiplayer farms - so in solo play the single machine is both.
    public static class FarmStatsExport
    {
        /// <summary>
        /// Written into every file as schema_version.
        /// </summary>
        const int SchemaVersion = 4;
        /// <summary>
        /// Used as the coroutine's wait, as the write_seconds field and in the retry warning, so a
        /// file is written at most once per this many seconds.
        /// </summary>
        const int WriteSeconds = 60;

        // ---- per-farm report state, keyed by the Scarecrow's ZDOID ----

        class FarmRow
        {
            /// <summary>
            /// Position through PlantsGrowing are point-in-time values that each ReportFarm
            /// overwrites, apart from the four long counters below.
            /// </summary>
            public Vector3 Position;
            public string CropDisplayName;
            public bool Enabled;
            public float Radius;
            public string AreaShape = "circle";
            public string AreaText;
            public int SilosLinked;
            public int SilosInRange;
            public int SeedStock;
            public int ProduceStock;
            public bool SiloFull;
            public int CropsWaitingOnSilo;
            public int PlantableSpots;
            public int SeedRatio;
            /// <summary>
            /// These four counters are only ever added to; they return to zero only when Start
            /// clears Rows.
            /// </summary>
            public long Harvested;
            public long Planted;
            public long SeedPlants;
            public long Swept;
            /// <summary>
            /// Stays at default(DateTime) until ReportFarm runs; ReportSite uses that as its gate
            /// and BuildJson prints reported_at as null.
            /// </summary>
            public DateTime LastReportedAtUtc;
            public int CropsStanding;
            public int PlantsGrowing;
            public string ReplantNote;
            public string HarvestNote;
            // From the last away-tending pass (objects_in_zones stays null until a visit reports it).
            public string AwayTendingNote;
            /// <summary>
            /// -1 marks "never reported"; ReportSite ignores negative values, so the last real
            /// count survives later visits that pass -1.
            /// </summary>
            public int ObjectsInZones = -1;
            public int IdleLapsLeft;
            public DateTime AwayTendingCheckedAtUtc;
        }
        /// <summary>
        /// One entry per distinct ZDOID, created on first report; entries are removed only by
        /// Start's Clear, so a row outlives its Scarecrow until the next session.
        /// </summary>
        static readonly Dictionary<ZDOID, FarmRow> Rows = new Dictionary<ZDOID, FarmRow>();

        /// <summary>
        /// Stays default(DateTime) until Start runs.
        /// </summary>
        static DateTime _sessionStartedUtc;
        /// <summary>
        /// Handle needed by Stop; null means no loop is known to be running.
        /// </summary>
        static Coroutine _loop;

        // Every call starts a fresh session (counters restart too), and the loop is
        // always running - whether anything gets written is read live from the config
        // entry each cycle.
        public static void Start()
        {
            // Stopping first keeps repeated Start calls from leaving two loops writing the same
            // file.
            Stop();
            Rows.Clear();
            _sessionStartedUtc = DateTime.UtcNow;
            // Without a plugin instance no loop starts: reports still accumulate, but nothing is
            // written this session.
            if (Plugin.Instance != null)
            {
                _loop = Plugin.Instance.StartCoroutine(WriteLoop());
            }
        }

        /// <summary>
        /// Leaves Rows untouched; only Start discards the collected data.
        /// </summary>
        public static void Stop()
        {
            if (_loop != null && Plugin.Instance != null)
            {
                Plugin.Instance.StopCoroutine(_loop);
            }
            // Cleared even when Plugin.Instance is gone, so the handle never points at a dead
            // coroutine.
            _loop = null;
        }

        /// <summary>
        /// Returns null while the Scarecrow has no valid network view; every caller treats null as
        /// "drop this report".
        /// </summary>
        static FarmRow RowFor(ScarecrowController scarecrow)
        {
            ZNetView nview = scarecrow.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid())
            {
                return null; // no id to key on yet - skip this tick's report
            }
            return RowFor(nview.GetZDO().m_uid);
        }

        /// <summary>
        /// Any report for an unseen id creates a blank row, which is why a farm can appear before
        /// its first full tick.
        /// </summary>
        static FarmRow RowFor(ZDOID id)
        {
            if (!Rows.TryGetValue(id, out FarmRow row))
            {
                Rows[id] = row = new FarmRow();
            }
            return row;
        }

        // Away-tending reports land here, keyed by the Scarecrow's ZDO id. Until the
        // Scarecrow's first full tick, the site fields are filled in from its ZDO so
        // the farm can still be listed.
        public static void ReportSite(ZDOID id, Vector3 pos, string note, int objectsInZones, int idleLapsLeft)
        {
            try
            {
                FarmRow row = RowFor(id);
                // Only before the first ReportFarm: once LastReportedAtUtc is set, the tick's own
                // values win and a visit updates just the away-tending fields below.
                if (row.LastReportedAtUtc == default(DateTime))
                {
                    row.Position = pos;
                    // Null-conditional covers a missing ZDOMan; with no ZDO only the position is
                    // filled in.
                    ZDO zdo = ZDOMan.instance?.GetZDO(id);
                    if (zdo != null)
                    {
                        // A ZDO without lig_enabled counts as enabled; a missing lig_seedRatio
                        // reads as 0.
                        row.Enabled = zdo.GetBool("lig_enabled", true);
                        FarmArea area = ScarecrowController.AreaFromZdo(zdo, pos);
                        row.AreaShape = area.ShapeName;
                        row.Radius = area.OuterRadius;
                        row.AreaText = area.Describe();
                        row.SilosLinked = SiloLinks.For(zdo).Count;
                        row.SeedRatio = zdo.GetInt("lig_seedRatio", 0);
                        // When no crop matches, CropDisplayName stays null and is printed as JSON
                        // null.
                        CropInfo siteCrop = CropRegistry.FindByPiecePrefabName(zdo.GetString("lig_crop", ""));
                        row.CropDisplayName = siteCrop?.SeedDisplayName;
                    }
                }
                row.AwayTendingNote = note;
                // A negative count means "not measured this visit" and keeps the previous value.
                if (objectsInZones >= 0)
                {
                    row.ObjectsInZones = objectsInZones;
                }
                row.IdleLapsLeft = idleLapsLeft;
                // Stamped on every visit, regardless of the first-tick gate above.
                row.AwayTendingCheckedAtUtc = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed so a bad export never interrupts the caller.
                Plugin.Log.LogWarning($"LetItGrow: recording a keeper visit for the farming export failed (non-fatal). {ex}");
            }
        }

        // Full tick report: everything a drawer shows except the keeper-only fields.
        public static void ReportFarm(ScarecrowController scarecrow, List<FarmSilo> silos, int plantableSpots)
        {
            FarmRow row = RowFor(scarecrow);
            if (row == null)
            {
                return;
            }
            row.Position = scarecrow.transform.position;
            row.Enabled = scarecrow.IsEnabled();
            FarmArea area = scarecrow.GetArea();
            row.AreaShape = area.ShapeName;
            row.Radius = area.OuterRadius;
            row.AreaText = area.Describe();
            row.SilosLinked = scarecrow.GetSiloLinks().Count;
            // silos is the list the caller passed in, while SilosLinked counts the Scarecrow's
            // stored links; the two can differ.
            row.SilosInRange = silos.Count;
            row.PlantableSpots = plantableSpots;
            row.CropsWaitingOnSilo = scarecrow.CropsWaitingOnSilo;
            // Any waiting crop marks the silo full: 3 waiting gives true, 0 gives false.
            row.SiloFull = row.CropsWaitingOnSilo > 0;
            row.SeedRatio = scarecrow.GetSeedRatio();
            row.CropsStanding = scarecrow.StandingCropCount;
            row.PlantsGrowing = scarecrow.GrowingPlantCount;
            row.ReplantNote = scarecrow.ReplantNote;
            row.HarvestNote = scarecrow.HarvestNote;
            // Setting this stops ReportSite from overwriting the site fields from now on.
            row.LastReportedAtUtc = DateTime.UtcNow;

            CropInfo crop = CropRegistry.FindByPiecePrefabName(scarecrow.GetCropPrefabName());
            row.CropDisplayName = crop?.SeedDisplayName;
            // With no matching crop both stocks are 0; a crop without a harvest item reports
            // produce as 0.
            row.SeedStock = crop != null ? ScarecrowController.CountInSilos(silos, crop.SeedItemName) : 0;
            row.ProduceStock = crop != null && crop.HarvestItemName != null ? ScarecrowController.CountInSilos(silos, crop.HarvestItemName) : 0;
        }

        /// <summary>
        /// Adds to the session total; a report with no valid network view is dropped.
        /// </summary>
        public static void CountHarvest(ScarecrowController scarecrow, int amount)
        {
            FarmRow row = RowFor(scarecrow);
            if (row != null)
            {
                row.Harvested += amount;
            }
        }

        /// <summary>
        /// amount goes to Planted and seedPlants to SeedPlants.
        /// </summary>
        public static void CountPlant(ScarecrowController scarecrow, int amount, int seedPlants)
        {
            FarmRow row = RowFor(scarecrow);
            if (row != null)
            {
                row.Planted += amount;
                row.SeedPlants += seedPlants;
            }
        }

        /// <summary>
        /// Like CountHarvest, a report without a valid network view is dropped.
        /// </summary>
        public static void CountSweep(ScarecrowController scarecrow, int amount)
        {
            FarmRow row = RowFor(scarecrow);
            if (row != null)
            {
                row.Swept += amount;
            }
        }

        // ---- the write loop ----

        static IEnumerator WriteLoop()
        {
            while (true)
            {
                // The wait comes first, so the earliest file appears one full interval after
                // Start.
                yield return new WaitForSeconds(WriteSeconds);
                // Gate on this cycle's config read, not on whether the loop was ever armed.
                try
                {
                    // The config and server checks are re-read every cycle, so toggling
                    // TelemetryExport takes effect within one interval without restarting the
                    // loop.
                    if (!ConfigManager.TelemetryExport.Value || ZNet.instance == null || !ZNet.instance.IsServer())
                    {
                        // Clients' ticks aren't authoritative in multiplayer.
                        continue;
                    }
                    // A skipped cycle writes nothing but keeps the loop alive for the next one.
                    WriteFile();
                }
                catch (Exception ex)
                {
                    // Catching inside the loop keeps the coroutine running after a failed write;
                    // the next attempt comes one interval later.
                    Plugin.Log.LogWarning($"LetItGrow: altetec farming export failed, will retry in {WriteSeconds}s. {ex}");
                }
            }
        }

        const string FileName = "altetec_farming.json";

        static void WriteFile()
        {
            // The file lives in a LetItGrow folder under the BepInEx config path; CreateDirectory
            // does nothing if the folder already exists.
            string dir = Path.Combine(Paths.ConfigPath, "LetItGrow");
            Directory.CreateDirectory(dir);

            // Written to a temp file first and then swapped in, so a reader never sees
            // a half-written file.
            string path = Path.Combine(dir, FileName);
            string tmp = path + ".tmp";
            // A leftover .tmp from an earlier failed cycle is simply overwritten.
            File.WriteAllText(tmp, BuildJson());
            if (File.Exists(path))
            {
                // File.Replace needs an existing target, hence Move for the first write; the null
                // backup name keeps no copy of the old file.
                File.Replace(tmp, path, null);
            }
            else
            {
                File.Move(tmp, path);
            }
        }

        /// <summary>
        /// Appends a literal Z whatever the DateTime's Kind, so callers must pass UTC values;
        /// invariant culture keeps the digits and separators fixed.
        /// </summary>
        static string Iso(DateTime utc) =>
            utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

        static string Num(long v) => v.ToString(CultureInfo.InvariantCulture);
        static string Num(int v) => v.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Up to three decimals with trailing zeros dropped: 12.5 gives "12.5", 10 gives "10",
        /// 3.14159 gives "3.142", always with '.' as the separator.
        /// </summary>
        static string Num(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        // JSON string escaping for the values that can carry free text.
        static string Str(string s)
        {
            if (s == null)
            {
                // Null becomes the unquoted JSON literal, unlike other values, which are wrapped
                // in quotes.
                return "null";
            }
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    default:
                        if (c < 0x20)
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.Append('"').ToString();
        }

        static string BuildJson()
        {
            StringBuilder sb = new StringBuilder(4096);
            sb.Append("{\n");
            sb.Append("  \"schema_version\": ").Append(Num(SchemaVersion)).Append(",\n");
            // Fixed at part 1 of 1: the whole export always goes into one file.
            sb.Append("  \"part\": 1,\n  \"part_of\": 1,\n");
            sb.Append("  \"generated_at\": ").Append(Str(Iso(DateTime.UtcNow))).Append(",\n");
            sb.Append("  \"source\": ").Append(Str("Let It Grow " + Plugin.PluginVersion)).Append(",\n");
            sb.Append("  \"intervals\": { \"write_seconds\": ").Append(Num(WriteSeconds)).Append(" },\n");
            sb.Append("  \"session_started_at\": ").Append(Str(Iso(_sessionStartedUtc))).Append(",\n");
            sb.Append("  \"counter_notes\": ").Append(Str("All *_since_session counters reset when the server restarts. A farm row exists once its Scarecrow has ticked this session OR once the away-tending keeper has evaluated the site (reported_at is null in the second case until a tick fills the row in); an empty farms map means nothing has run yet, never that no farms exist. crops_harvested counts picked plants, not items - one harvest can yield several items, which items_swept_to_silo counts.")).Append(",\n");
            sb.Append("  \"away_tending_notes\": ").Append(Str("crops_standing is a point-in-time count of mature or regrowing crops inside the Scarecrow's area (circle, square or rectangle - see area_shape); a healthy farm holds at most one per planting cell, so a value far above plantable_spots_open + plants_growing means crops are stacked. objects_in_zones is everything (not just crops) in the 3x3 zones the keeper force-loads to tend the farm headless; above objects_cap the keeper REFUSES to load it (away_tending_note says so) and the farm is not tended until an admin clears it ('letitgrow purge') or raises the cap. idle_laps_left > 0 means the keeper is deliberately skipping a farm that can do nothing until a player intervenes. replant_note / harvest_note are null while the farm is planting / picking freely.")).Append(",\n");
            // A single snapshot feeds both the totals and the farms map, so the two always agree;
            // farm order follows the dictionary's enumeration order.
            List<KeyValuePair<ZDOID, FarmRow>> shown = Rows.ToList();
            sb.Append("  \"totals\": {\n");
            sb.Append("    \"farms_reporting\": ").Append(Num(shown.Count)).Append(",\n");
            // Sums run over the long counters, giving session totals across every row.
            sb.Append("    \"crops_harvested\": ").Append(Num(shown.Sum(r => r.Value.Harvested))).Append(",\n");
            sb.Append("    \"crops_planted\": ").Append(Num(shown.Sum(r => r.Value.Planted))).Append(",\n");
            sb.Append("    \"items_swept_to_silo\": ").Append(Num(shown.Sum(r => r.Value.Swept))).Append("\n");
            sb.Append("  },\n");
            sb.Append("  \"farms\": {");
            bool first = true;
            foreach (KeyValuePair<ZDOID, FarmRow> entry in shown)
            {
                FarmRow row = entry.Value;
                // Rounds x and z to whole meters: a Scarecrow at x 123.6, z 45.2 is keyed "Farm at
                // (124, 45)".
                string name = string.Format(CultureInfo.InvariantCulture, "Farm at ({0:0}, {1:0})", row.Position.x, row.Position.z);
                // Only entries after the first get a leading comma, which keeps the JSON valid.
                sb.Append(first ? "\n" : ",\n");
                first = false;
                sb.Append("    ").Append(Str(name)).Append(": {\n");
                sb.Append("      \"crop\": ").Append(Str(row.CropDisplayName)).Append(",\n");
                sb.Append("      \"automation_enabled\": ").Append(row.Enabled ? "true" : "false").Append(",\n");
                sb.Append("      \"radius_meters\": ").Append(Num(row.Radius)).Append(",\n");
                sb.Append("      \"area_shape\": ").Append(Str(row.AreaShape)).Append(",\n");
                sb.Append("      \"area\": ").Append(Str(row.AreaText)).Append(",\n");
                sb.Append("      \"silos_in_range\": ").Append(Num(row.SilosInRange)).Append(",\n");
                sb.Append("      \"silos_linked\": ").Append(Num(row.SilosLinked)).Append(",\n");
                sb.Append("      \"seed_stock\": ").Append(Num(row.SeedStock)).Append(",\n");
                sb.Append("      \"produce_stock\": ").Append(Num(row.ProduceStock)).Append(",\n");
                sb.Append("      \"silo_full\": ").Append(row.SiloFull ? "true" : "false").Append(",\n");
                sb.Append("      \"crops_waiting_on_silo\": ").Append(Num(row.CropsWaitingOnSilo)).Append(",\n");
                sb.Append("      \"plantable_spots_open\": ").Append(Num(row.PlantableSpots)).Append(",\n");
                sb.Append("      \"seed_ratio\": ").Append(Num(row.SeedRatio)).Append(",\n");
                sb.Append("      \"crops_harvested_since_session\": ").Append(Num(row.Harvested)).Append(",\n");
                sb.Append("      \"crops_planted_since_session\": ").Append(Num(row.Planted)).Append(",\n");
                sb.Append("      \"seed_plants_since_session\": ").Append(Num(row.SeedPlants)).Append(",\n");
                sb.Append("      \"items_swept_to_silo_since_session\": ").Append(Num(row.Swept)).Append(",\n");
                sb.Append("      \"crops_standing\": ").Append(Num(row.CropsStanding)).Append(",\n");
                sb.Append("      \"plants_growing\": ").Append(Num(row.PlantsGrowing)).Append(",\n");
                sb.Append("      \"replant_note\": ").Append(Str(row.ReplantNote)).Append(",\n");
                sb.Append("      \"harvest_note\": ").Append(Str(row.HarvestNote)).Append(",\n");
                sb.Append("      \"away_tending_note\": ").Append(Str(row.AwayTendingNote)).Append(",\n");
                // Prints the -1 sentinel as null.
                sb.Append("      \"objects_in_zones\": ").Append(row.ObjectsInZones >= 0 ? Num(row.ObjectsInZones) : "null").Append(",\n");
                // Read from config at write time, so every farm shows the same current cap.
                sb.Append("      \"objects_cap\": ").Append(Num(ConfigManager.AwayTendingMaxObjectsPerSite.Value)).Append(",\n");
                sb.Append("      \"idle_laps_left\": ").Append(Num(row.IdleLapsLeft)).Append(",\n");
                // Unset timestamps print as null rather than as year one.
                sb.Append("      \"away_tending_checked_at\": ").Append(row.AwayTendingCheckedAtUtc == default ? "null" : Str(Iso(row.AwayTendingCheckedAtUtc))).Append(",\n");
                sb.Append("      \"reported_at\": ").Append(row.LastReportedAtUtc == default ? "null" : Str(Iso(row.LastReportedAtUtc))).Append("\n");
                sb.Append("    }");
            }
            // An empty table closes as "{}" on the same line; otherwise the brace goes on its own
            // indented line.
            sb.Append(first ? "}\n" : "\n  }\n");
            sb.Append("}\n");
            return sb.ToString();
        }
    }
}
