/*
 * Runs an automated farm around one Scarecrow object on the server. A repeating Tick first rescans
 * the farm area when a rescan is due, then grows overdue plants, harvests mature crops, sweeps
 * loose crop items into nearby Farm Silos, and plants new crops on empty cultivated cells, paying
 * the seeds from those Silos. Rescan fills the tracked lists of standing crops, growing plants and
 * empty cells, and the later passes consume and trim them. Settings live in the Scarecrow's ZDO.
 * Static tables hold a shared collider query buffer, a collider-extent cache, the live instance
 * set and per-visit tick outcomes for all Scarecrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LetItGrow.Farming
{
    // The Scarecrow. On a timer, server-side:
    //   1. GROW  - force-grow tracked plants whose grow time has passed.
    //   2. FARM  - pick mature crops in its farm (rectangle or circle) and sweep loose crop
    //              items lying in the farm into the Farm Silos in range.
    //   3. PLANT - plant new crops onto empty cultivated ground, paying the seeds out of
    //              those same Silos.
    // It keeps no stockpile of its own; the Silos hold everything.
    public class ScarecrowController : MonoBehaviour, Interactable, Hoverable
    {
        /// <summary>
        /// ZDO keys for the per-Scarecrow settings, so the settings are stored in the networked
        /// ZDO. The getters near the end of the class supply the defaults: crop "", seeds per plant
        /// 1, reserve 0, seed ratio 0 and enabled true.
        /// </summary>
        const string CropKey = "lig_crop";
        const string SeedsPerPlantKey = "lig_seedsPerPlant";
        const string MinReserveKey = "lig_minReserve";
        const string EnabledKey = "lig_enabled";
        internal const string RadiusKey = "lig_radius";          // outer reach / circle radius / rect half-width
        internal const string ShapeKey = "lig_shape";            // (int) FarmShape
        internal const string HalfZKey = "lig_halfZ";            // rectangle depth
        internal const string YawKey = "lig_yaw";                // the rectangle's rotation
        const string SeedRatioKey = "lig_seedRatio";
        /// <summary>
        /// Holds how many main crops have been planted since the last partner crop. ReplantPass
        /// reads it once at the start and writes it back once at the end, so the ratio carries
        /// across ticks.
        /// </summary>
        const string RatioCounterKey = "lig_ratioCounter";
        /// <summary>
        /// Written only by PublishSiloFull and read by IsSiloFull, so the hover text can show the
        /// paused state from the stored value.
        /// </summary>
        const string SiloFullKey = "lig_siloFull";               // (int 0/1) some crop waits on Silo space right now
        // Minimum clearance added to the grow radius between crops.
        const float SpacingMargin = 0.4f;
        /// <summary>
        /// Used in GetSpacing. With SpacingMargin 0.4 and this 0.15, a collider extent of 0.3 adds
        /// max(0.4, 0.45) = 0.45 on top of the grow radius.
        /// </summary>
        const float SpacingSlack = 0.15f;   // small gap kept above the collider footprint
        /// <summary>
        /// Tolerance passed to FarmArea.Contains when Rescan decides whether a crop or plant in a
        /// rectangular farm counts as inside.
        /// </summary>
        const float TrackSlack = 0.1f;
        /// <summary>
        /// Extra reach for rectangular sweeps. Both the sphere query radius and the containment
        /// check are widened by 2, so items lying just past the rectangle edge are still collected.
        /// </summary>
        const float SweepSlack = 2f;

        /// <summary>
        /// Cached in Start. The setting getters and setters below dereference its ZDO without a
        /// guard, so they assume Start has run and found a valid view.
        /// </summary>
        ZNetView _nview;
        /// <summary>
        /// Time.time at which the next rescan is due. It advances only when Rescan returns true, so
        /// a deferred rescan is retried on the very next tick.
        /// </summary>
        float _rescanAt;
        /// <summary>
        /// Set by the first successful Rescan. Until then Tick records no stuck or not-stuck
        /// outcome for an open visit.
        /// </summary>
        bool _hasScanned;

        // Allocation-free collider query buffer and the per-prefab collider-extent cache.
        static readonly Collider[] SpaceHits = new Collider[128];
        /// <summary>
        /// Keyed by prefab name and shared by all Scarecrows, so each prefab's collider walk
        /// happens once per session.
        /// </summary>
        static readonly Dictionary<string, float> ColliderExtentCache = new Dictionary<string, float>();
        /// <summary>
        /// Every Scarecrow between Awake and OnDestroy.
        /// </summary>
        public static readonly HashSet<ScarecrowController> Instances = new HashSet<ScarecrowController>();
        /// <summary>
        /// Tick tallies keyed by a Scarecrow's ZDO id. RecordTickOutcome counts only ids opened
        /// through BeginVisit, and EndVisit removes the entry.
        /// </summary>
        static readonly Dictionary<ZDOID, VisitOutcome> Outcomes = new Dictionary<ZDOID, VisitOutcome>();

        static int _spaceMask;
        static int _roofMask;
        /// <summary>
        /// Resolved from layer names on first use and cached. Zero marks "not yet computed", just
        /// as with RoofMask.
        /// </summary>
        static int SpaceMask
        {
            get
            {
                if (_spaceMask == 0)
                    _spaceMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid");
                return _spaceMask;
            }
        }

        /// <summary>
        /// One visit window's tally. Ticks counts every recorded tick, StuckTicks counts those
        /// judged stuck, and LastStuckReason keeps the most recent stuck reason.
        /// </summary>
        sealed class VisitOutcome
        {
            public int Ticks;
            public int StuckTicks;
            public string LastStuckReason;
        }

        /// <summary>
        /// Returns false at the first collider within growRadius whose own object has no Plant
        /// component or holds a healthy Plant. Only unhealthy Plants are tolerated, and an empty
        /// query means there is space. It shares the static SpaceHits buffer, so at most 128 hits
        /// are examined.
        /// </summary>
        static bool HasGrowSpace(Vector3 position, float growRadius)
        {
            int found = Physics.OverlapSphereNonAlloc(position, growRadius, SpaceHits, SpaceMask);
            for (int i = 0; i < found; i++)
            {
                var other = SpaceHits[i].GetComponent<Plant>();
                if (other == null || other.GetStatus() == Plant.Status.Healthy)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Falls back to 1.0 when the prefab is null or has no Plant, and floors the Plant's
        /// m_growRadius at 0.1.
        /// </summary>
        float GetCropGrowRadius(GameObject cropPrefab)
        {
            var plant = cropPrefab != null ? cropPrefab.GetComponent<Plant>() : null;
            return plant != null ? Mathf.Max(0.1f, plant.m_growRadius) : 1.0f;
        }
        // The greatest horizontal distance from a crop prefab's pivot to any part of its own
        // colliders, measured on the prefab reference and cached by prefab name.
        internal static float GetColliderExtent(GameObject prefab)
        {
            // A null prefab yields SpacingMargin (0.4) and nothing is cached for it.
            if (prefab == null)
                return SpacingMargin;
            if (ColliderExtentCache.TryGetValue(prefab.name, out float cached))
                return cached;

            float extent = 0f;
            // Passing true includes colliders on inactive children, so disabled colliders still
            // widen the extent.
            var colliders = prefab.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < colliders.Length; i++)
            {
                var col = colliders[i];
                var s = col.transform.lossyScale;
                // The larger horizontal scale axis multiplies the reach. The 0.01 floor keeps a
                // zero scale from erasing the extent entirely.
                float horizScale = Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z), 0.01f);
                float reach;
                switch (col)
                {
                    case SphereCollider sphere:
                        // Reach is the horizontal distance of the centre from the pivot plus the
                        // radius. For example, centre (0.3, y, 0.4) with radius 0.2 gives 0.5 +
                        // 0.2 = 0.7.
                        reach = new Vector2(sphere.center.x, sphere.center.z).magnitude + sphere.radius;
                        break;
                    case CapsuleCollider capsule:
                        reach = new Vector2(capsule.center.x, capsule.center.z).magnitude + capsule.radius;
                        break;
                    case BoxCollider box:
                        // Uses half the box's horizontal diagonal. A 1 by 1 box centred on the
                        // pivot reaches about 0.71.
                        reach = new Vector2(box.center.x, box.center.z).magnitude
                                + new Vector2(box.size.x, box.size.z).magnitude * 0.5f;
                        break;
                    default:
                        // Any other collider type, such as a mesh collider, counts as a fixed 0.5.
                        reach = 0.5f;
                        break;
                }
                extent = Mathf.Max(extent, reach * horizScale);
            }

            // Clamped to 0.05 through 2 before caching, so the spacing never exceeds grow radius
            // plus 2.15.
            extent = Mathf.Clamp(extent, 0.05f, 2f);
            // Prefabs that share a name share one cached extent.
            ColliderExtentCache[prefab.name] = extent;
            return extent;
        }

        /// <summary>
        /// Grow radius plus the larger of the fixed margin and the collider extent plus slack. For
        /// example, grow radius 0.5 and extent 0.2 give 0.5 + max(0.4, 0.35) = 0.9 m between grid
        /// cells.
        /// </summary>
        static float GetSpacing(float growRadius, float colliderExtent)
        {
            return growRadius + Mathf.Max(SpacingMargin, colliderExtent + SpacingSlack);
        }

        /// <summary>
        /// True when any healthy Plant within 4 + our extent stands closer than its own grow radius
        /// plus our collider extent. Non-plant and unhealthy hits are skipped. Unlike HasGrowSpace,
        /// it looks up the Plant in parents, so child colliders of a plant count.
        /// </summary>
        static bool WouldCrowdNeighbor(Vector3 position, float ourColliderExtent)
        {
            int found = Physics.OverlapSphereNonAlloc(position, 4f + ourColliderExtent, SpaceHits, SpaceMask);
            for (int i = 0; i < found; i++)
            {
                var other = SpaceHits[i].GetComponentInParent<Plant>();
                if (other == null || other.GetStatus() != Plant.Status.Healthy)
                    continue;
                if (Vector3.Distance(position, other.transform.position) < other.m_growRadius + ourColliderExtent)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Packs x into the upper 32 bits and z, reinterpreted as unsigned, into the lower 32 bits,
        /// so a negative z cannot sign-extend over x. For example, (1, -1) gives 0x1_FFFFFFFF.
        /// </summary>
        static long OccupancyKey(int x, int z)
        {
            return ((long)x << 32) ^ (uint)z;
        }

        /// <summary>
        /// Rebuilds the grid from both the tracked and the edge pickables. The bucket size equals
        /// the exclusion radius (minimum 0.25), which lets IsUnderStandingCrop examine only the 3x3
        /// block of neighbouring buckets.
        /// </summary>
        void BuildCropOccupancy(float exclusionRadius)
        {
            _cropOccupancy.Clear();
            _occupancyBucket = Mathf.Max(0.25f, exclusionRadius);
            AddOccupancy(_trackedPickables);
            AddOccupancy(_edgePickables);
        }

        void AddOccupancy(List<Pickable> pickables)
        {
            foreach (Pickable pickable in pickables)
            {
                if (pickable == null) continue;
                Vector3 pos = pickable.transform.position;
                // Floor division places negative coordinates correctly. With a bucket of 1, x =
                // -0.3 falls in bucket -1, not bucket 0.
                long key = OccupancyKey(Mathf.FloorToInt(pos.x / _occupancyBucket), Mathf.FloorToInt(pos.z / _occupancyBucket));
                if (!_cropOccupancy.TryGetValue(key, out List<Vector3> bucket))
                    _cropOccupancy[key] = bucket = new List<Vector3>();
                bucket.Add(pos);
            }
        }

        /// <summary>
        /// A horizontal-only distance test against the crops in the candidate's bucket and its
        /// eight neighbours. This finds every crop within exclusionRadius only while the bucket
        /// size is at least that radius. That holds because Rescan passes the same growRadius to
        /// both BuildCropOccupancy and this method.
        /// </summary>
        bool IsUnderStandingCrop(Vector3 cell, float exclusionRadius)
        {
            if (_cropOccupancy.Count == 0)
                return false;
            // Squared distances with a strict less-than, so a crop exactly at the radius does not
            // block the cell.
            float limitSqr = exclusionRadius * exclusionRadius;
            int bx = Mathf.FloorToInt(cell.x / _occupancyBucket);
            int bz = Mathf.FloorToInt(cell.z / _occupancyBucket);
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dz = -1; dz <= 1; dz++)
                {
                    if (!_cropOccupancy.TryGetValue(OccupancyKey(bx + dx, bz + dz), out List<Vector3> bucket))
                        continue;
                    for (int i = 0; i < bucket.Count; i++)
                    {
                        float ox = bucket[i].x - cell.x;
                        float oz = bucket[i].z - cell.z;
                        if (ox * ox + oz * oz < limitSqr)
                            return true;
                    }
                }
            }
            return false;
        }

        // Terrain compilers that woke before their heightmap are repaired; false while any
        // compiler near the farm is still uninitialized.
        static bool RepairAndCheckTerrain(Vector3 center, float radius)
        {
            bool allReady = true;
            // Examines every TerrainComp in the scene but keeps only those whose position lies
            // within radius + 64 of the centre.
            foreach (TerrainComp comp in FindObjectsByType<TerrainComp>(FindObjectsSortMode.None))
            {
                if (comp == null || Vector3.Distance(comp.transform.position, center) > radius + 64f)
                    continue;
                if (!comp.m_initialized)
                {
                    Heightmap hmap = Heightmap.FindHeightmap(comp.transform.position);
                    if (hmap != null)
                        RepairTerrainComp(comp, hmap);
                }
                // Readiness is read after the repair attempt, so a compiler repaired in this call
                // counts once its m_initialized is set. One with no heightmap found keeps the
                // whole result false.
                allReady &= comp.m_initialized;
            }
            return allReady;
        }

        /// <summary>
        /// Attaches an uninitialized compiler to its heightmap. It fills in a missing ZNetView,
        /// sets m_hmap, adds the compiler to s_instances once, registers the ApplyOperation RPC,
        /// then calls Initialize and CheckLoad. When a different compiler already covers the
        /// position, it only logs and returns.
        /// </summary>
        static void RepairTerrainComp(TerrainComp comp, Heightmap hmap)
        {
            TerrainComp existing = TerrainComp.FindTerrainCompiler(comp.transform.position);
            if (existing != null && existing != comp)
            {
                Plugin.Log.LogWarning($"LetItGrow: a terrain compiler at {comp.transform.position} woke before its heightmap, but another compiler already covers that zone - leaving this duplicate inert rather than destroying either.");
                return;
            }
            if (comp.m_nview == null)
                comp.m_nview = comp.GetComponent<ZNetView>();
            comp.m_hmap = hmap;
            if (!TerrainComp.s_instances.Contains(comp))
                TerrainComp.s_instances.Add(comp);
            // Checked by the RPC name's stable hash in m_functions, so a repeated repair does not
            // register the same handler twice.
            if (comp.m_nview != null && !comp.m_nview.m_functions.ContainsKey("ApplyOperation".GetStableHashCode()))
                comp.m_nview.Register<ZPackage>("ApplyOperation", comp.RPC_ApplyOperation);
            comp.Initialize();
            comp.CheckLoad();
            Plugin.Log.LogInfo($"LetItGrow: repaired a terrain compiler at {comp.transform.position} that woke before its heightmap (vanilla force-load race).");
        }

        /// <summary>
        /// Standing crops inside the farm. Rescan fills this list, GrowthPass appends freshly grown
        /// harvestable pickables, and HarvestPass removes crops that were picked or destroyed.
        /// </summary>
        readonly List<Pickable> _trackedPickables = new List<Pickable>();
        // Standing crops just outside a rectangular farm - they block planting near them,
        // but are never harvested or planted.
        readonly List<Pickable> _edgePickables = new List<Pickable>();
        /// <summary>
        /// Growing plants inside the farm. GrowthPass removes each one once it has tried to grow
        /// it.
        /// </summary>
        readonly List<Plant> _trackedPlants = new List<Plant>();
        /// <summary>
        /// Plantable world positions, with y set to ground height. ReplantPass consumes them until
        /// the next rescan refills the list.
        /// </summary>
        readonly List<Vector3> _trackedEmptySlots = new List<Vector3>();
        /// <summary>
        /// Reused buffer of planted wild pickable ZDOs filled by NaturePickables.CollectPlanted. It
        /// is also used for the spacing check against planted wild crops.
        /// </summary>
        readonly List<ZDO> _plantedWild = new List<ZDO>();
        /// <summary>
        /// Deduplicate components that several colliders report in one overlap query. Both sets are
        /// cleared once Rescan has used them.
        /// </summary>
        readonly HashSet<Pickable> _seenPickables = new HashSet<Pickable>();
        readonly HashSet<Plant> _seenPlants = new HashSet<Plant>();
        // Standing crop positions, grid-bucketed at the crop's grow radius for the rescan's
        // empty-slot check.
        readonly Dictionary<long, List<Vector3>> _cropOccupancy = new Dictionary<long, List<Vector3>>();
        /// <summary>
        /// Grid cell size of _cropOccupancy, set by BuildCropOccupancy.
        /// </summary>
        float _occupancyBucket = 1f;

        // Silo-space accounting for one harvest pass.
        readonly HashSet<string> _heldItemTokens = new HashSet<string>();
        /// <summary>
        /// Localized names for the held-harvest message. _heldItemTokens keeps the raw item names
        /// that DescribeHarvestHold matches against.
        /// </summary>
        readonly HashSet<string> _heldItemNames = new HashSet<string>();
        /// <summary>
        /// Free stack space per item name that is still unbooked in the current harvest pass.
        /// </summary>
        readonly Dictionary<string, int> _stackRoomThisPass = new Dictionary<string, int>();
        /// <summary>
        /// Mature crops left standing in the last harvest pass because no Silo had room. Tick,
        /// PublishSiloFull and CropsWaitingOnSilo read it.
        /// </summary>
        int _cropsWaitingOnSilo;
        /// <summary>
        /// Unbooked empty Silo slots in the current pass. -1 means the value has not been read from
        /// the Silos yet.
        /// </summary>
        int _emptySlotsThisPass;

        /// <summary>
        /// Deduplicates ItemDrops that several colliders report within one sweep.
        /// </summary>
        readonly HashSet<ItemDrop> _sweepSeen = new HashSet<ItemDrop>();

        /// <summary>
        /// State for ReportThrottled: the last logged key and when it was logged, kept separately
        /// for replant and harvest messages.
        /// </summary>
        string _lastReplantDiagnostic;
        float _lastReplantDiagnosticAt;
        string _lastHarvestDiagnostic;
        float _lastHarvestDiagnosticAt;
        string _replantNote;   // last-pass "why nothing was planted" - null while planting is flowing
        /// <summary>
        /// Last harvest pass's held message, or null when nothing was held.
        /// </summary>
        string _harvestNote;

        /// <summary>
        /// Narrower than SpaceMask, with no small or non-solid piece layers. Used only for the
        /// upward sun raycast.
        /// </summary>
        static int RoofMask
        {
            get
            {
                if (_roofMask == 0)
                    _roofMask = LayerMask.GetMask("Default", "static_solid", "piece");
                return _roofMask;
            }
        }

        /// <summary>
        /// Keeps Instances in step with the object's lifetime.
        /// </summary>
        void Awake() { Instances.Add(this); }
        void OnDestroy() { Instances.Remove(this); }

        /// <summary>
        /// Null when the view is missing or invalid, so callers such as SiloLinks receive a null
        /// ZDO in that case.
        /// </summary>
        public ZDO GetZdo()
        {
            if (_nview == null || !_nview.IsValid())
                return null;
            return _nview.GetZDO();
        }

        /// <summary>
        /// Starts the repeating Tick only when the object has a valid ZNetView. The interval is
        /// read once here, so later config changes do not alter a running timer.
        /// </summary>
        void Start()
        {
            _nview = GetComponent<ZNetView>();
            if (_nview == null || !_nview.IsValid()) return;

            float interval = ConfigManager.ScarecrowTickInterval.Value;
            InvokeRepeating("Tick", interval, interval);
        }

        void Tick()
        {
            try
            {
                if (!ConfigManager.EnableAutomation.Value)
                    return;
                if (_nview == null || !_nview.IsValid())
                    return;
                if (ZNet.instance == null || !ZNet.instance.IsServer())   // server/listen host only
                    return;
                if (!_nview.IsOwner())
                {
                    _nview.ClaimOwnership();   // reclaim so harvest RPCs and scans take effect
                    return;
                }
                // A switched-off Scarecrow still counts as a stuck tick for an open visit.
                if (!IsEnabled())
                {
                    RecordTickOutcome(true, "this Scarecrow is switched off");
                    return;
                }

                // When Rescan defers and returns false, _rescanAt stays as it was, so the next
                // tick tries again.
                if (Time.time >= _rescanAt && Rescan())
                    _rescanAt = Time.time + ConfigManager.ScarecrowRescanInterval.Value;

                // Resolved once per tick and shared by the harvest, sweep and replant passes.
                List<FarmSilo> silos = GetSilosInRange();

                // Order matters. Growth can add pickables that the harvest pass picks in the same
                // tick, and replant runs last, so it sees the seeds and Silo room left after
                // harvest and sweep.
                int grown = GrowthPass();
                int harvested = HarvestPass(silos);
                int swept = SweepLooseDrops(silos);
                int replanted = ReplantPass(silos);

                // Publishes the waiting count that HarvestPass just set.
                PublishSiloFull();
                FarmStatsExport.ReportFarm(this, silos, _trackedEmptySlots.Count);

                // A tick counts as stuck only when nothing happened, replanting is blocked, and
                // crops are waiting on Silo space or nothing is growing at all.
                if (_hasScanned)
                {
                    // For example, a tick with no activity, a replant note set and 3 crops waiting
                    // is stuck with the "harvest held" reason. A tick with no activity, no tracked
                    // crops or plants and a replant note is stuck with "nothing growing".
                    bool stuck = grown == 0 && harvested == 0 && swept == 0 && replanted == 0
                                 && _replantNote != null
                                 && (_cropsWaitingOnSilo > 0
                                     || (_trackedPickables.Count == 0 && _trackedPlants.Count == 0));
                    string reason = stuck
                        ? (_cropsWaitingOnSilo > 0
                            ? $"harvest held ({_harvestNote}); replant blocked ({_replantNote})"
                            : $"nothing growing; replant blocked ({_replantNote})")
                        : null;
                    RecordTickOutcome(stuck, reason);
                }
            }
            catch (Exception ex)
            {
                // Never let an exception kill the repeating invoke - next tick retries.
                Plugin.Log.LogWarning($"LetItGrow: Scarecrow tick failed, will retry next tick. {ex}");
            }
        }

        /// <summary>
        /// Rebuilds every tracked list from scratch and returns true, or returns false without
        /// touching them while the zone or its terrain is not ready. An overlap query first
        /// collects pickables and plants, setting rectangle edge crops apart. Planted wild ZDOs
        /// then add live pickables not seen yet. Finally, a grid of candidate cells at crop spacing
        /// is filtered by cultivation, ground height, biome, temperature, roof, space and nearby
        /// crops.
        /// </summary>
        bool Rescan()
        {
            FarmArea area = GetArea();
            float radius = area.OuterRadius;   // outer reach - covers every corner of a rectangular farm
            Vector3 centre = transform.position;

            if (ZNetScene.instance == null || !ZNetScene.instance.IsAreaReady(centre))
            {
                if (ConfigManager.DebugLogging.Value)
                    Plugin.Log.LogInfo($"LetItGrow: Scarecrow at {centre} deferring rescan - area still loading.");
                return false;
            }
            if (!RepairAndCheckTerrain(centre, radius))
            {
                if (ConfigManager.DebugLogging.Value)
                    Plugin.Log.LogInfo($"LetItGrow: Scarecrow at {centre} deferring rescan - terrain data not applied yet.");
                return false;
            }

            // Clearing happens only after both readiness checks pass, so a deferred scan leaves
            // the previous results in place for the passes.
            _trackedPickables.Clear();
            _trackedPlants.Clear();
            _trackedEmptySlots.Clear();
            _seenPickables.Clear();
            _seenPlants.Clear();
            _edgePickables.Clear();

            bool isRect = area.Shape != FarmShape.Circle;

            // A rectangle's query is widened a little; everything below re-checks containment.
            float overlap = isRect ? radius + 2f : radius;
            foreach (Collider col in Physics.OverlapSphere(centre, overlap))
            {
                Pickable? pickable = col.GetComponentInParent<Pickable>();
                // A pickable qualifies when it is harvestable now or is a planted wild one. The
                // seen set stops a pickable with several colliders from being added twice.
                if (pickable != null && _seenPickables.Add(pickable)
                    && (pickable.m_harvestable || NaturePickables.IsPlanted(pickable)))
                {
                    if (isRect && !area.Contains(pickable.transform.position, TrackSlack))
                        _edgePickables.Add(pickable);   // standing crop just outside - counted, but no planting spot
                    else
                        _trackedPickables.Add(pickable);
                }

                Plant? plant = col.GetComponentInParent<Plant>();
                if (plant != null && _seenPlants.Add(plant))
                {
                    // Plants outside a rectangle are dropped entirely. They are not kept as edge
                    // entries the way pickables are.
                    if (isRect && !area.Contains(plant.transform.position, TrackSlack))
                        continue;
                    _trackedPlants.Add(plant);
                }
            }

            // Only ZDOs with a live instance that the collider pass did not already find become
            // tracked. In a circular farm no containment check is applied to them.
            NaturePickables.CollectPlanted(centre, radius, _plantedWild);
            foreach (ZDO plantedZdo in _plantedWild)
            {
                if (!isRect || area.Contains(plantedZdo.GetPosition(), TrackSlack))
                    if (ZNetScene.instance.FindInstance(plantedZdo)?.GetComponent<Pickable>() is Pickable livePickable
                        && _seenPickables.Add(livePickable))
                        _trackedPickables.Add(livePickable);
            }
            // These sets only matter within one scan, so they are emptied here.
            _seenPickables.Clear();
            _seenPlants.Clear();

            GameObject? cropPrefab = ResolveCropPrefab();
            Plant? cropPlant = cropPrefab != null ? cropPrefab.GetComponent<Plant>() : null;
            float growRadius = GetCropGrowRadius(cropPrefab);
            float colliderExtent = GetColliderExtent(cropPrefab);

            // With a seed ratio, the partner crop shares the field, so space for the wider of the two.
            CropInfo? baseCrop = GetSeedRatio() > 0
                ? CropRegistry.FindPartner(CropRegistry.FindByPiecePrefabName(GetCropPrefabName()))
                : null;
            if (baseCrop?.PiecePrefab != null)
            {
                growRadius = Mathf.Max(growRadius, GetCropGrowRadius(baseCrop.PiecePrefab));
                colliderExtent = Mathf.Max(colliderExtent, GetColliderExtent(baseCrop.PiecePrefab));
            }

            float spacing = GetSpacing(growRadius, colliderExtent);

            // Occupancy uses the grow radius, not the full spacing, as both the bucket size and
            // the exclusion distance.
            BuildCropOccupancy(growRadius);

            int notCultivated = 0, noGroundHeight = 0, alreadyOccupied = 0, occupiedByCrop = 0,
                wrongBiome = 0, noSun = 0, tooHotCold = 0;
            Quaternion rotation = area.Rotation;

            float halfX = area.HalfX, halfZ = area.HalfZ;
            // The grid extends ceil(half / spacing) cells each way from the centre. For example,
            // halfX 5 with spacing 0.9 gives 6 cells, so x runs from -6 to 6 and covers ±5.4
            // before ContainsLocal trims the cells outside the shape.
            int cellsAlongX = Mathf.CeilToInt(halfX / spacing);
            int cellsAlongZ = Mathf.CeilToInt(halfZ / spacing);
            for (int x = -cellsAlongX; x <= cellsAlongX; x++)
            {
                for (int z = -cellsAlongZ; z <= cellsAlongZ; z++)
                {
                    Vector3 local = new Vector3(x * spacing, 0f, z * spacing);
                    // Cells are laid out and tested in the farm's own rotated frame, then turned
                    // into world space by the area's rotation.
                    if (!area.ContainsLocal(local, 0f)) continue;
                    Vector3 candidate = centre + rotation * local;

                    var hm = Heightmap.FindHeightmap(candidate);
                    // Cultivation is checked first. Ground height then replaces the candidate's y,
                    // so the later checks and the planting itself use the terrain height.
                    if (hm == null || !hm.IsCultivated(candidate)) { notCultivated++; continue; }
                    if (!Heightmap.GetHeight(candidate, out float gy)) { noGroundHeight++; continue; }
                    candidate.y = gy;

                    // Biome and temperature filters run only when the configured crop resolves to
                    // a Plant. Otherwise only the roof and space filters apply.
                    if (cropPlant != null)
                    {
                        // Biomes are bit flags, so the crop's m_biome mask accepts a cell when any
                        // of its flags matches.
                        Heightmap.Biome biome = hm.GetBiome(candidate);
                        if (!ConfigManager.IgnoreBiomeRequirement.Value
                            && (biome & cropPlant.m_biome) == 0)
                        { wrongBiome++; continue; }
                        // Sheltered is true in every biome except Ash Lands, Deep North and
                        // Mountain, or inside a shield. The heat and cold rejections below
                        // therefore only bite outside a shield.
                        bool sheltered = (biome != Heightmap.Biome.AshLands && biome != Heightmap.Biome.DeepNorth
                                          && biome != Heightmap.Biome.Mountain)
                                         || ShieldGenerator.IsInsideShield(candidate);
                        if (biome == Heightmap.Biome.AshLands
                            && !cropPlant.m_tolerateHeat && !ConfigManager.IgnoreHeatRequirement.Value
                            && !sheltered)
                        { tooHotCold++; continue; }
                        if ((biome == Heightmap.Biome.DeepNorth || biome == Heightmap.Biome.Mountain)
                            && !cropPlant.m_tolerateCold && !ConfigManager.IgnoreColdRequirement.Value
                            && !sheltered)
                        { tooHotCold++; continue; }
                    }
                    // A hit on RoofMask within 100 m straight up counts as a roof over the cell.
                    if (!ConfigManager.IgnoreSunRequirement.Value
                        && Physics.Raycast(candidate, Vector3.up, 100f, RoofMask))
                    { noSun++; continue; }
                    // Rejects cells where a collider blocks the grow radius, or where a planted
                    // wild crop lies within max(0.5, extent + 0.4).
                    if (!HasGrowSpace(candidate, growRadius)
                        || NaturePickables.HasPlantedWithin(_plantedWild, candidate, Mathf.Max(0.5f, colliderExtent + SpacingMargin)))
                    { alreadyOccupied++; continue; }

                    // Rejects cells where a standing crop, including an edge crop, lies within the
                    // grow radius.
                    if (IsUnderStandingCrop(candidate, growRadius))
                    { occupiedByCrop++; continue; }

                    _trackedEmptySlots.Add(candidate);
                }
            }

            _hasScanned = true;
            if (ConfigManager.DebugLogging.Value)
            {
                Plugin.Log.LogInfo($"LetItGrow: Scarecrow at {centre} rescanned - {area.Describe()} (reach {radius:0.#}m), "
                                   + $"crop '{(cropPrefab != null ? cropPrefab.name : "none")}' growRadius {growRadius:0.##} + collider {colliderExtent:0.##} -> spacing {spacing:0.##}m. "
                                   + $"{_trackedPickables.Count} harvestable, {_trackedEmptySlots.Count} plantable "
                                   + $"(rejected: {notCultivated} not cultivated, {noGroundHeight} no ground height, {alreadyOccupied} occupied, {occupiedByCrop} under a standing crop, "
                                   + $"{wrongBiome} wrong biome, {noSun} under a roof, {tooHotCold} too hot/cold). "
                                   + $"{_plantedWild.Count} planted wild pickable(s) seen through ZDOs"
                                   + (_trackedEmptySlots.Count > 0 && _trackedEmptySlots.Count <= 5
                                       ? "; plantable cells: " + string.Join(" ", _trackedEmptySlots.Select(c => c.ToString("0.0")))
                                       : "")
                                   + (_plantedWild.Count > 0 && _plantedWild.Count <= 30
                                       ? "; planted at: " + string.Join(" ", _plantedWild.Select(z => z.GetPosition().ToString("0.0")))
                                       : "")
                                   + ".");
            }

            return true;
        }

        /// <summary>
        /// Null when no crop is configured or no ZNetScene exists yet.
        /// </summary>
        GameObject? ResolveCropPrefab()
        {
            string configured = GetCropPrefabName();
            if (string.IsNullOrEmpty(configured) || ZNetScene.instance == null)
                return null;
            return CropRegistry.FindPiecePrefab(configured);
        }

        /// <summary>
        /// Walks backwards so RemoveAt keeps the unvisited indices valid. For each plant past its
        /// grow time, it claims ownership and waits a tick if needed, refreshes health from the
        /// plant's age, and calls Grow. A grown object with a harvestable pickable is tracked at
        /// once, so the harvest pass can pick it in the same tick. Plants not yet due, or with
        /// invalid views, stay tracked.
        /// </summary>
        int GrowthPass()
        {
            int grown = 0;
            for (int i = _trackedPlants.Count - 1; i >= 0; i--)
            {
                Plant? plant = _trackedPlants[i];
                // Destroyed plants compare equal to null under Unity and are dropped here.
                if (plant == null) { _trackedPlants.RemoveAt(i); continue; }

                ZNetView? nview = plant.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid()) continue;
                if (plant.TimeSincePlanted() < plant.GetGrowTime()) continue;   // not ready yet, keep waiting

                if (!nview.IsOwner()) { nview.ClaimOwnership(); continue; }     // only the owner may grow it

                plant.UpdateHealth(plant.TimeSincePlanted());
                GameObject? grownObj = plant.Grow();

                // The plant is removed whether or not Grow returned an object, so one that fails
                // to grow is not retried until a rescan finds it again.
                _trackedPlants.RemoveAt(i);

                if (grownObj != null)
                {
                    grown++;

                    var nestedPickable = grownObj.GetComponentInChildren<Pickable>();
                    if (nestedPickable != null && nestedPickable.m_harvestable)
                        _trackedPickables.Add(nestedPickable);
                }
            }

            if (grown > 0 && ConfigManager.DebugLogging.Value)
            {
                Plugin.Log.LogInfo($"LetItGrow: Scarecrow at {transform.position} completed growth of {grown} overdue plant(s).");
            }

            return grown;
        }

        /// <summary>
        /// Picks ready crops up to the per-tick budget, starting from the end of the tracked list.
        /// With vacuum on and at least one Silo, each crop first books Silo room through
        /// ReserveSiloRoom. A crop that would not fit stays standing and counts as waiting. Picking
        /// invokes RPC_Pick on the crop's own view, and picked crops leave the tracked list.
        /// Afterwards it updates the waiting count, the held note and the throttled log.
        /// </summary>
        int HarvestPass(List<FarmSilo> silos)
        {
            int budget = ConfigManager.ScarecrowHarvestBudgetPerTick.Value;
            int harvested = 0;
            int waiting = 0;
            bool vacuum = ConfigManager.VacuumHarvestIntoSilo.Value && silos.Count > 0;
            // Booking state and held names are reset each pass, so the room figures are read
            // afresh from the Silos' current inventories.
            BeginRoomAccounting();
            _heldItemTokens.Clear();
            _heldItemNames.Clear();
            for (int i = _trackedPickables.Count - 1; i >= 0 && harvested < budget; i--)
            {
                Pickable? pickable = _trackedPickables[i];
                if (pickable == null) { _trackedPickables.RemoveAt(i); continue; }
                // Crops already picked, or not pickable right now, stay tracked for a later tick.
                if (pickable.m_picked || !pickable.CanBePicked()) continue;

                // Leave the crop standing when no Silo has room for what it would drop.
                if (vacuum && !ReserveSiloRoom(silos, pickable)) { waiting++; continue; }

                pickable.m_nview.InvokeRPC("RPC_Pick", 0);
                harvested++;
                _trackedPickables.RemoveAt(i);
            }

            _cropsWaitingOnSilo = waiting;
            if (waiting > 0)
            {
                // Held names come from the localized set, so each held item appears once in the
                // message.
                string heldNames = string.Join(", ", _heldItemNames.Select(n => "'" + n + "'"));
                _harvestNote = $"the Silo(s) in range are full for {heldNames} - {waiting} mature crop(s) left standing until a Silo has room";
                ReportHarvestHeld(heldNames,
                    $"the Silo(s) in range are full for {heldNames} - {waiting} mature crop(s) left standing until a Silo has room (empty one or place another)");
            }
            else
            {
                _harvestNote = null;
            }

            if (harvested > 0)
            {
                FarmStatsExport.CountHarvest(this, harvested);
                Plugin.Log.LogInfo($"LetItGrow: Scarecrow at {transform.position} harvested {harvested} "
                                   + $"({_trackedPickables.Count} still tracked in range"
                                   + (waiting > 0 ? $", {waiting} waiting on Silo space" : "")
                                   + ").");
            }

            return harvested;
        }

        /// <summary>
        /// Starts a fresh booking pass. Empty slots are read lazily on the first booking, and stack
        /// room is read per item on first use.
        /// </summary>
        void BeginRoomAccounting()
        {
            _emptySlotsThisPass = -1;
            _stackRoomThisPass.Clear();
        }

        // Reserves room in the Silos for one crop's expected drop; false when it won't fit.
        bool ReserveSiloRoom(List<FarmSilo> silos, Pickable pickable)
        {
            ItemDrop.ItemData? data = pickable.m_itemPrefab != null
                ? pickable.m_itemPrefab.GetComponent<ItemDrop>()?.m_itemData
                : null;
            if (data?.m_shared == null)
                return true;

            string itemName = data.m_shared.m_name;
            int maxStack = Mathf.Max(1, data.m_shared.m_maxStackSize);
            int yield = ExpectedYield(pickable);

            if (_emptySlotsThisPass < 0)
                _emptySlotsThisPass = silos.Sum(s => FreshInventory(s).GetEmptySlots());
            if (!_stackRoomThisPass.TryGetValue(itemName, out int stackRoom))
                stackRoom = silos.Sum(s => FreshInventory(s).FindFreeStackSpace(itemName, Game.m_worldLevel));

            int intoStacks = Mathf.Min(stackRoom, yield);
            int overflow = yield - intoStacks;
            int slotsNeeded = overflow > 0 ? Mathf.CeilToInt((float)overflow / maxStack) : 0;
            if (slotsNeeded > _emptySlotsThisPass)
            {
                // A crop that does not fit still stores the stack room, so later crops of the same
                // item reuse that figure. The item is recorded once for the held note.
                _stackRoomThisPass[itemName] = stackRoom;
                if (_heldItemTokens.Add(itemName))
                    _heldItemNames.Add(Localization.instance != null ? Localization.instance.Localize(itemName) : itemName);
                return false;
            }

            _emptySlotsThisPass -= slotsNeeded;
            // The new slot's unused remainder becomes stack room for later crops of the same item
            // in this pass.
            _stackRoomThisPass[itemName] = stackRoom - intoStacks + (slotsNeeded * maxStack - overflow);
            return true;
        }

        /// <summary>
        /// Without scaling (m_dontScale set, or no Game instance), this is the raw amount with a
        /// minimum of 1. Otherwise it is Game.ScaleDrops of the amount, floored at
        /// m_minAmountScaled.
        /// </summary>
        static int ExpectedYield(Pickable pickable)
        {
            if (pickable.m_dontScale || Game.instance == null)
                return Mathf.Max(1, pickable.m_amount);
            return Mathf.Max(pickable.m_minAmountScaled, Game.instance.ScaleDrops(pickable.m_itemPrefab, pickable.m_amount));
        }

        /// <summary>
        /// Stateless version of the same fit test, reading the Silos directly instead of the pass's
        /// bookings. For example, amount 4 with stack room 10 leaves no overflow and returns true
        /// at once.
        /// </summary>
        static bool HasSiloRoom(List<FarmSilo> silos, string itemName, int amount, int maxStack)
        {
            int stackRoom = silos.Sum(s => FreshInventory(s).FindFreeStackSpace(itemName, Game.m_worldLevel));
            int overflow = amount - Mathf.Min(stackRoom, amount);
            if (overflow <= 0)
                return true;
            int slotsNeeded = Mathf.CeilToInt((float)overflow / Mathf.Max(1, maxStack));
            return silos.Sum(s => FreshInventory(s).GetEmptySlots()) >= slotsNeeded;
        }

        /// <summary>
        /// Null means the crop may be planted. A message comes back when this pass already held the
        /// crop's harvest item, or when one more harvest of it would not fit in the Silos.
        /// </summary>
        string? DescribeHarvestHold(List<FarmSilo> silos, CropInfo? crop)
        {
            if (crop == null || crop.HarvestItemName == null)
                return null;
            if (_heldItemTokens.Contains(crop.HarvestItemName))
                return "the Silo(s) in range are full for '" + crop.HarvestDisplayName + "' - mature crops are already standing in wait for space, so no more are planted";
            if (!HasSiloRoom(silos, crop.HarvestItemName, crop.HarvestAmount, crop.HarvestMaxStack))
                return "the Silo(s) in range have no room for another '" + crop.HarvestDisplayName + "' harvest, so none is planted";
            return null;
        }

        /// <summary>
        /// Writes the flag only when it differs from the stored value.
        /// </summary>
        void PublishSiloFull()
        {
            bool full = _cropsWaitingOnSilo > 0;
            ZDO zdo = _nview.GetZDO();
            if ((zdo.GetInt(SiloFullKey, 0) == 1) != full)
                zdo.Set(SiloFullKey, full ? 1 : 0);
        }

        /// <summary>
        /// False when the view is missing or invalid. Otherwise it reads the stored flag rather
        /// than this object's own counter.
        /// </summary>
        public bool IsSiloFull()
        {
            return _nview != null && _nview.IsValid() && _nview.GetZDO().GetInt(SiloFullKey, 0) == 1;
        }

        public int CropsWaitingOnSilo => _cropsWaitingOnSilo;

        // Moves loose farm items lying in the farm into the Silos.
        int SweepLooseDrops(List<FarmSilo> silos)
        {
            if (!ConfigManager.VacuumHarvestIntoSilo.Value || silos.Count == 0)
                return 0;

            _sweepSeen.Clear();
            int swept = 0;
            FarmArea area = GetArea();
            bool isRect = area.Shape != FarmShape.Circle;
            foreach (Collider col in Physics.OverlapSphere(transform.position, isRect ? area.OuterRadius + SweepSlack : area.OuterRadius))
            {
                ItemDrop drop = col.GetComponentInParent<ItemDrop>();
                if (drop == null || !_sweepSeen.Add(drop))
                    continue;
                // The slack-widened check matches the widened query, so rectangle sweeps reach a
                // little past the edge.
                if (isRect && !area.Contains(drop.transform.position, SweepSlack))
                    continue;

                string? itemName = drop.m_itemData?.m_shared?.m_name;
                if (itemName == null || !CropRegistry.IsFarmItem(itemName))
                    continue;

                ZNetView nview = drop.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid())
                    continue;
                if (!nview.IsOwner())
                    nview.ClaimOwnership();

                if (DepositIntoSilos(silos, drop.m_itemData))
                {
                    swept += drop.m_itemData.m_stack;
                    ZNetScene.instance.Destroy(drop.gameObject);
                }
            }

            if (swept > 0)
            {
                FarmStatsExport.CountSweep(this, swept);
                if (ConfigManager.DebugLogging.Value)
                    Plugin.Log.LogInfo($"LetItGrow: Scarecrow at {transform.position} swept {swept} loose item(s) into the silo(s).");
            }

            return swept;
        }

        /// <summary>
        /// Plants on tracked empty cells until the per-tick budget, the cells or the seeds run out.
        /// It first returns on pass-wide blockers: no crop, too many standing crops, no Silo, no
        /// empty cells, an unresolvable prefab or seed item, or nothing affordable. Each loop round
        /// rechecks the seeds, chooses the main crop or the ratio partner, discards cells that have
        /// since lost space, plants, and pays seeds from Silos that no one has open.
        /// </summary>
        int ReplantPass(List<FarmSilo> silos)
        {
            string cropName = GetCropPrefabName();
            if (string.IsNullOrEmpty(cropName))
            {
                ReportReplantBlocked("no crop assigned");
                return 0;
            }

            int maxTracked = ConfigManager.ScarecrowMaxTrackedCrops.Value;
            if (_trackedPickables.Count > maxTracked)
            {
                ReportReplantBlocked($"{_trackedPickables.Count} standing crops tracked in range is above the {maxTracked} cap ('Max Tracked Crops Per Scarecrow') - not planting more until the field is harvested or cleared",
                    "above the tracked-crop cap");
                return 0;
            }
            if (silos.Count == 0)
            {
                ReportReplantBlocked(DescribeNoSilo());
                return 0;
            }
            if (_trackedEmptySlots.Count == 0)
            {
                ReportReplantBlocked("no empty cultivated ground found in range");
                return 0;
            }

            GameObject? cropPrefab = CropRegistry.FindPiecePrefab(cropName);
            Piece? piece = cropPrefab != null ? cropPrefab.GetComponent<Piece>() : null;
            if (piece == null || piece.m_resources == null || piece.m_resources.Length == 0)
            {
                ReportReplantBlocked($"crop prefab '{cropName}' has no resolvable resources");
                return 0;
            }
            // The seed item is taken as the first entry of the crop piece's resource list.
            ItemDrop seedItem = piece.m_resources[0].m_resItem;
            if (seedItem == null)
            {
                ReportReplantBlocked($"crop prefab '{cropName}' has no resolvable seed item");
                return 0;
            }

            string seedName = seedItem.m_itemData.m_shared.m_name;
            string seedDisplay = Localization.instance.Localize(seedName);
            int seedsPerPlant = Mathf.Max(1, GetSeedsPerPlant());
            int minReserve = Mathf.Max(0, GetMinReserve());
            int seedRatio = GetSeedRatio();
            CropInfo? partner = seedRatio > 0 ? CropRegistry.FindPartner(CropRegistry.FindByPiecePrefabName(cropName)) : null;
            Piece? partnerPiece = partner?.PiecePrefab != null ? partner.PiecePrefab.GetComponent<Piece>() : null;
            // Read once from the ZDO and advanced locally in the loop below.
            int ratioCounter = _nview.GetZDO().GetInt(RatioCounterKey, 0);

            bool vacuum = ConfigManager.VacuumHarvestIntoSilo.Value && silos.Count > 0;
            string? cropHold = vacuum ? DescribeHarvestHold(silos, CropRegistry.FindByPiecePrefabName(cropName)) : null;
            string? partnerHold = vacuum && partnerPiece != null ? DescribeHarvestHold(silos, partner) : null;
            // Room is judged once per pass. The loop does not recheck it after each planting.
            bool cropHasRoom = cropHold == null;
            bool partnerHasRoom = partnerHold == null;

            // Seeds are counted only in the Silos they can be taken from: one someone has open is skipped.
            List<FarmSilo> seedSilos = silos.FindAll(silo => silo.Container.m_nview != null && silo.Container.m_nview.IsValid()
                && silo.Container.m_nview.GetZDO().GetInt(ZDOVars.s_inUse, 0) != 1);
            int have = CountInSilos(seedSilos, seedName);
            // The crop is affordable only if it leaves the reserve intact. With 5 seeds, 2 per
            // plant and a reserve of 3, 5 - 2 = 3 ≥ 3 allows it; a reserve of 4 blocks it.
            bool canPlantCrop = cropHasRoom && have >= seedsPerPlant && have - seedsPerPlant >= minReserve;
            bool canPlantPartner = partnerHasRoom && partnerPiece != null
                                   && CountInSilos(seedSilos, partner.SeedItemName) >= partner.SeedCost;
            if (!canPlantCrop && !canPlantPartner)
            {
                // The harvest-hold message is shown when the main crop lacks room and the partner
                // is missing or also lacks room. Otherwise the seed shortfall is reported.
                ReportReplantBlocked(!cropHasRoom && (partnerPiece == null || !partnerHasRoom)
                    ? cropHold
                    : $"not enough '{seedDisplay}' in the Silo(s) in range (have {have}, need {seedsPerPlant} plus a {minReserve} reserve)");
                return 0;
            }

            int budget = ConfigManager.ScarecrowReplantBudgetPerTick.Value;
            float cropGrowRadius = GetCropGrowRadius(cropPrefab);
            float cropExtent = GetColliderExtent(cropPrefab);
            // Without a partner, the partner spacing values mirror the main crop's, so the choice
            // below is uniform.
            float partnerGrowRadius = partnerPiece != null ? GetCropGrowRadius(partner.PiecePrefab) : cropGrowRadius;
            float partnerExtent = partnerPiece != null ? GetColliderExtent(partner.PiecePrefab) : cropExtent;
            bool respectSpace = !ConfigManager.IgnoreSpaceRequirement.Value;
            int planted = 0;
            int plantedPartner = 0;
            int taken = 0;
            bool ranDry = false;
            bool sectioned = ConfigManager.SeedRatioSectioned.Value && partnerPiece != null;

            while (planted < budget && _trackedEmptySlots.Count > 0)
            {
                // Seed counts are re-read every round because RemoveFromSilos has just changed
                // them.
                int count = CountInSilos(seedSilos, seedName);
                bool cropAffordable = cropHasRoom && count >= seedsPerPlant && count - seedsPerPlant >= minReserve;
                bool partnerAffordable = partnerHasRoom && partnerPiece != null
                                         && CountInSilos(seedSilos, partner.SeedItemName) >= partner.SeedCost;
                // The partner is planted when it is affordable and either the counter has reached
                // the ratio or the main crop cannot be afforded. With ratio 3, three main crops
                // raise the counter to 3, then the fourth planting is a partner and resets the
                // counter to 0.
                bool plantPartner = partnerPiece != null && partnerAffordable && (ratioCounter >= seedRatio || !cropAffordable);
                if (!plantPartner && !cropAffordable)
                {
                    ranDry = true;
                    break;
                }

                // In sectioned mode partners take the cell nearest the Scarecrow and main crops
                // the farthest one. Otherwise the last cell in the list is used.
                int slot = sectioned ? PickSlotIndex(plantPartner) : _trackedEmptySlots.Count - 1;
                Vector3 spot = _trackedEmptySlots[slot];
                Piece toPlant = plantPartner ? partnerPiece : piece;
                float growRadius = plantPartner ? partnerGrowRadius : cropGrowRadius;
                float extent = plantPartner ? partnerExtent : cropExtent;

                // A cell that fails the live space checks is discarded and counted as taken, and
                // it does not use up budget.
                if (!HasGrowSpace(spot, growRadius) || (respectSpace && WouldCrowdNeighbor(spot, extent)))
                {
                    _trackedEmptySlots.RemoveAt(slot);
                    taken++;
                    continue;
                }

                PlantCrop(toPlant, spot);
                // Seeds are removed after the crop is placed, from the same Silos that were
                // counted.
                RemoveFromSilos(seedSilos, plantPartner ? partner.SeedItemName : seedName, plantPartner ? partner.SeedCost : seedsPerPlant);
                _trackedEmptySlots.RemoveAt(slot);
                planted++;
                if (plantPartner)
                {
                    plantedPartner++;
                    ratioCounter = 0;
                }
                else
                {
                    ratioCounter++;
                }
                // Pushes the new crop's transform into the physics scene, so the next round's
                // overlap queries see it.
                Physics.SyncTransforms();
            }

            // Stored once after the loop, including when nothing was planted.
            _nview.GetZDO().Set(RatioCounterKey, ratioCounter);

            if (planted > 0)
            {
                FarmStatsExport.CountPlant(this, planted, plantedPartner);
                string seedLoop = plantedPartner > 0 ? $" ({plantedPartner} of them '{partner.SeedDisplayName}' for the seed loop)" : "";
                string takenNote = taken > 0 ? $", {taken} taken since the last scan" : "";
                Plugin.Log.LogInfo($"LetItGrow: Scarecrow at {transform.position} planted {planted} '{seedDisplay}'{seedLoop} "
                                   + $"({_trackedEmptySlots.Count} plantable spots left{takenNote}"
                                   + (ranDry ? ", stopped early - the Silos ran dry" : "")
                                   + ").");
                // Clearing the last key lets the next blocked message log immediately instead of
                // waiting out the 60 s throttle.
                _lastReplantDiagnostic = null;
                _replantNote = null;
            }
            else if (ranDry)
            {
                // When the main crop lacked room, the held message is reported instead of the seed
                // shortage.
                ReportReplantBlocked(cropHasRoom
                    ? $"the Silo(s) in range ran out of '{seedDisplay}' (reserve {minReserve} held back)"
                    : cropHold);
            }
            else if (taken > 0)
            {
                ReportReplantBlocked($"every remaining spot in range was taken since the last scan ({taken} checked)");
            }

            return planted;
        }

        // Nearest free spot to the Scarecrow, or the farthest one.
        int PickSlotIndex(bool nearestToScarecrow)
        {
            Vector3 origin = transform.position;
            int best = _trackedEmptySlots.Count - 1;
            float bestDist = nearestToScarecrow ? float.MaxValue : -1f;
            for (int i = 0; i < _trackedEmptySlots.Count; i++)
            {
                Vector3 offset = _trackedEmptySlots[i] - origin;
                offset.y = 0f;
                float dist = offset.sqrMagnitude;
                if (nearestToScarecrow ? dist < bestDist : dist > bestDist)
                {
                    bestDist = dist;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// Wild nature pieces go through NaturePickables.Place and return early. Other pieces are
        /// instantiated at the spot, stamped with the Scarecrow's own creator id and creator
        /// platform id, and given the piece's place effect.
        /// </summary>
        void PlantCrop(Piece piece, Vector3 position)
        {
            if (NaturePickables.IsNaturePiece(piece.gameObject))
            {
                GameObject? placed = NaturePickables.Place(piece.gameObject, position, Quaternion.identity);
                if (ConfigManager.DebugLogging.Value)
                {
                    Plugin.Log.LogInfo($"LetItGrow: Scarecrow at {transform.position} planted wild '{piece.name}' at {position:0.0}"
                                       + (placed != null ? $" -> object at {placed.transform.position:0.0}" : " (FAILED)")
                                       + ".");
                }
                return;
            }

            GameObject obj = Instantiate(piece.gameObject, position, Quaternion.identity);
            Piece placedPiece = obj.GetComponent<Piece>();
            if (placedPiece != null)
            {
                ZDO zdo = _nview.GetZDO();
                placedPiece.SetCreator(zdo.GetLong(ZDOVars.s_creator, 0L), CreatorPlatformUserID(zdo));
            }
            piece.m_placeEffect.Create(position, Quaternion.identity, obj.transform, 1f, -1, default(ZDOID));
        }

        /// <summary>
        /// Looks up the creator index stored in the Scarecrow's ZDO in the world's player history.
        /// It returns None when the index is missing or out of range, or when the lookup throws.
        /// </summary>
        static Splatform.PlatformUserID CreatorPlatformUserID(ZDO scarecrow)
        {
            try
            {
                int index = scarecrow.GetInt(ZDOVars.s_creatorIndex, -1);
                List<ZNet.CrossNetworkUserInfo>? history = ZNet.World?.m_playerHistory;
                if (history != null && index >= 0 && index < history.Count)
                    return history[index].m_id;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("LetItGrow: could not resolve a Scarecrow builder's platform id (non-fatal, planting without one). " + ex.Message);
            }
            return Splatform.PlatformUserID.None;
        }

        public string ReplantNote => _replantNote;
        public string HarvestNote => _harvestNote;
        /// <summary>
        /// Counts reflect the tracked lists as they stand after the last pass, not a fresh scan.
        /// </summary>
        public int StandingCropCount => _trackedPickables.Count;
        public int GrowingPlantCount => _trackedPlants.Count;

        /// <summary>Start logging one Scarecrow zdo id's ticks; cleared by EndVisit.</summary>
        public static void BeginVisit(ZDOID id) => Outcomes[id] = new VisitOutcome();

        /// <summary>
        /// End one Scarecrow zdo id's log and report how many ticks ran and how many of them were stuck.
        /// </summary>
        public static bool EndVisit(ZDOID id, out int ticks, out int stuckTicks, out string? reason)
        {
            ticks = 0;
            stuckTicks = 0;
            reason = null;
            if (!Outcomes.TryGetValue(id, out VisitOutcome? outcome))
                return false;
            Outcomes.Remove(id);
            ticks = outcome.Ticks;
            stuckTicks = outcome.StuckTicks;
            reason = outcome.LastStuckReason;
            return true;
        }

        /// <summary>
        /// Does nothing unless a visit is open for this Scarecrow's ZDO id. The reason is kept only
        /// for stuck ticks.
        /// </summary>
        void RecordTickOutcome(bool stuck, string reason)
        {
            if (_nview == null || !_nview.IsValid()) return;
            if (!Outcomes.TryGetValue(_nview.GetZDO().m_uid, out VisitOutcome? outcome)) return;
            outcome.Ticks++;
            if (stuck)
            {
                outcome.StuckTicks++;
                outcome.LastStuckReason = reason;
            }
        }

        /// <summary>
        /// The note is always updated, while logging is throttled by key. The key defaults to the
        /// reason, and callers pass a shorter stable key when the reason text changes with numbers.
        /// </summary>
        void ReportReplantBlocked(string reason, string? key = null)
        {
            _replantNote = reason;
            ReportThrottled(ref _lastReplantDiagnostic, ref _lastReplantDiagnosticAt,
                "not replanting", key ?? reason, reason);
        }

        void ReportHarvestHeld(string key, string reason)
        {
            ReportThrottled(ref _lastHarvestDiagnostic, ref _lastHarvestDiagnosticAt,
                "not harvesting", key, reason);
        }

        /// <summary>
        /// The same key within 60 s is suppressed. A different key logs at once and restarts the 60
        /// s window.
        /// </summary>
        void ReportThrottled(ref string? last, ref float lastAt, string verb, string key, string reason)
        {
            if (key == last && Time.time - lastAt < 60f)
                return;
            last = key;
            lastAt = Time.time;
            Plugin.Log.LogInfo($"LetItGrow: Scarecrow at {transform.position} {verb} - {reason}.");
        }

        // --- Silo bridge -------------------------------------------------------------------
        // The Scarecrow keeps no stockpile: everything it harvests goes to a FarmSilo, and seeds
        // come back out of one when replant needs them.
        public List<FarmSilo> GetSiloCandidates(float? rangeOverride = null)
        {
            var result = new List<FarmSilo>();
            Vector3 center = transform.position;
            float siloRange = rangeOverride ?? GetSiloRange();
            float maxDistSqr = siloRange * siloRange;
            foreach (FarmSilo silo in FarmSilo.Instances)
            {
                if (silo == null || silo.Container?.GetInventory() == null) continue;

                if ((silo.transform.position - center).sqrMagnitude <= maxDistSqr)
                    result.Add(silo);
            }
            // Nearest first, so deliveries fill the closest Silo before the next.
            result.Sort((a, b) =>
            {
                Vector3 an = a.transform.position - center, bn = b.transform.position - center;
                return (an.sqrMagnitude).CompareTo(bn.sqrMagnitude);
            });
            return result;
        }

        /// <summary>
        /// Reachable Silos, nearest first: only the linked ones when this Scarecrow has links,
        /// otherwise every Silo in range that no other Scarecrow has reserved.
        /// </summary>
        public List<FarmSilo> GetSilosInRange()
        {
            List<FarmSilo> silos = GetSiloCandidates();

            // Links take precedence. With any links, only linked Silos remain, even if unlinked
            // unreserved Silos are closer.
            List<SiloLink> links = GetSiloLinks();
            if (links.Count > 0)
                silos.RemoveAll(silo => SiloLinks.IndexOf(links, silo) < 0);
            else
                silos.RemoveAll(SiloLinks.IsReserved);

            return silos;
        }

        public List<SiloLink> GetSiloLinks() => SiloLinks.For(GetZdo());

        public float GetSiloRange() => SiloLinks.RangeFor(GetZdo());

        /// <summary>
        /// Explains why GetSilosInRange came back empty, in the same order of precedence: links
        /// first, then whether any candidate exists at all.
        /// </summary>
        public string DescribeNoSilo()
        {
            float range = GetSiloRange();
            if (GetSiloLinks().Count > 0)
                return $"none of its linked Silos is within its {range:0}m Silo Range";

            // Distinguish "none exists" from "the only Silos there are already spoken for".
            return GetSiloCandidates().Count > 0
                ? $"every Farm Silo within {range:0}m is linked to another Scarecrow"
                : $"no Farm Silo within {range:0}m";
        }

        public void PulseLinkBeams(List<FarmSilo>? silosInUse = null)
        {
            // Reuse the resolved list when the caller already has one.
            foreach (FarmSilo silo in silosInUse ?? GetSilosInRange())
                LinkBeams.Pulse(this, silo);
        }

        // The Silo's inventory, reloaded first when its ZDO changed since the last load.
        static Inventory FreshInventory(FarmSilo silo)
        {
            Container container = silo.Container;
            ZNetView nview = container.m_nview;
            if (nview != null && nview.IsValid() && container.m_lastRevision != nview.GetZDO().DataRevision)
                container.Load();
            return container.GetInventory();
        }

        /// <summary>
        /// Sums matching items across the given Silos, reloading each inventory first.
        /// </summary>
        public static int CountInSilos(List<FarmSilo> silos, string itemName)
        {
            return silos.Sum(s => FreshInventory(s).CountItems(itemName, -1, true));
        }

        /// <summary>
        /// Walks the Silos in list order, which is nearest first, and takes from each until the
        /// amount is covered. A Silo that someone has open is skipped even if it holds the item.
        /// Nothing reports a shortfall if fewer items were removed than asked.
        /// </summary>
        static void RemoveFromSilos(List<FarmSilo> silos, string itemName, int amount)
        {
            foreach (FarmSilo silo in silos)
            {
                Inventory inventory = FreshInventory(silo);
                int take = Mathf.Min(amount, inventory.CountItems(itemName, -1, true));
                if (take > 0)
                {
                    ZNetView nview = silo.Container.m_nview;
                    if (nview == null || !nview.IsValid() || nview.GetZDO().GetInt(ZDOVars.s_inUse, 0) == 1)
                        continue;   // skip a Silo someone has open
                    if (!nview.IsOwner())
                        nview.ClaimOwnership();
                    inventory.RemoveItem(itemName, take, -1, true);
                    amount -= take;
                }
                if (amount <= 0)
                    return;
            }
        }

        /// <summary>
        /// Deposits into the first Silo in list order that can take the whole stack and is not
        /// open, claiming ownership first. That Silo is then tidied. Returns false when no Silo
        /// accepted the item.
        /// </summary>
        static bool DepositIntoSilos(List<FarmSilo> silos, ItemDrop.ItemData item)
        {
            foreach (FarmSilo silo in silos)
            {
                Inventory inventory = FreshInventory(silo);
                if (!inventory.CanAddItem(item, item.m_stack))
                    continue;
                ZNetView nview = silo.Container.m_nview;
                if (nview == null || !nview.IsValid() || nview.GetZDO().GetInt(ZDOVars.s_inUse, 0) == 1)
                    continue;
                if (!nview.IsOwner())
                    nview.ClaimOwnership();
                if (inventory.AddItem(item))
                {
                    TidySilo(inventory);
                    return true;
                }
            }
            return false;
        }

        // Seeds packed from the first slot forward, everything else from the last slot back,
        // each sorted by name and then by largest stack.
        public static void TidySilo(Inventory inventory)
        {
            List<ItemDrop.ItemData> items = inventory.GetAllItems();
            int width = inventory.GetWidth();
            int height = inventory.GetHeight();
            // Returns without changes when there are more items than grid cells, since each item
            // needs a slot of its own.
            if (items.Count > width * height)
                return;

            int front = 0;
            int back = width * height - 1;
            foreach (ItemDrop.ItemData item in items.OrderBy(i => i.m_shared.m_name).ThenByDescending(i => i.m_stack))
            {
                // Any name containing "seed", in any case, goes to the front. On an 8 by 4 grid
                // the first seed lands in (0,0) and the first other item in (7,3).
                int slot = item.m_shared.m_name.IndexOf("seed", StringComparison.OrdinalIgnoreCase) < 0
                    ? back--
                    : front++;
                item.m_gridPos = new Vector2i(slot % width, slot / width);
            }
            // Signals that the inventory changed after the grid positions were rewritten.
            inventory.Changed(false, false);
        }

        /// <summary>
        /// Plain ZDO accessors. Setters clamp their input: seeds per plant to at least 1, reserve
        /// to at least 0, and seed ratio to 0 through 20.
        /// </summary>
        public string GetCropPrefabName() => _nview.GetZDO().GetString(CropKey, "");
        public void SetCropPrefabName(string prefabName) => _nview.GetZDO().Set(CropKey, prefabName ?? "");
        public int GetSeedsPerPlant() => _nview.GetZDO().GetInt(SeedsPerPlantKey, 1);
        public void SetSeedsPerPlant(int value) => _nview.GetZDO().Set(SeedsPerPlantKey, Mathf.Max(1, value));
        public int GetMinReserve() => _nview.GetZDO().GetInt(MinReserveKey, 0);
        public void SetMinReserve(int value) => _nview.GetZDO().Set(MinReserveKey, Mathf.Max(0, value));
        public int GetSeedRatio() => _nview.GetZDO().GetInt(SeedRatioKey, 0);
        public void SetSeedRatio(int value) => _nview.GetZDO().Set(SeedRatioKey, Mathf.Clamp(value, 0, 20));
        public bool IsEnabled() => _nview.GetZDO().GetBool(EnabledKey, true);
        public void SetEnabled(bool value) => _nview.GetZDO().Set(EnabledKey, value);

        public FarmArea GetArea() => AreaFromZdo(_nview.GetZDO(), transform.position);

        /// <summary>
        /// With no stored HalfZ, the depth defaults to the radius, so an unsized rectangle is a
        /// square. FarmArea.Clamp bounds every value against the configured maximum radius before
        /// the area is built.
        /// </summary>
        public static FarmArea AreaFromZdo(ZDO zdo, Vector3 centre)
        {
            FarmShape shape = (FarmShape)zdo.GetInt(ShapeKey, 0);
            float radius = zdo.GetFloat(RadiusKey, ConfigManager.DefaultScanRadius.Value);
            float halfZ = zdo.GetFloat(HalfZKey, radius);
            float yaw = zdo.GetFloat(YawKey, 0f);
            FarmArea.Clamp(ref shape, ref radius, ref halfZ, ref yaw, ConfigManager.MaxScanRadius.Value);
            return new FarmArea(shape, centre, radius, halfZ, yaw);
        }

        public float GetReach() => GetArea().OuterRadius;

        /// <summary>
        /// A plain press opens the configuration UI. Held and alternate presses are declined.
        /// </summary>
        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (hold || alt)
                return false;
            ScarecrowUI.Open(this);
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

        /// <summary>
        /// Lists the Silos in use, with the pause notice taken from the stored flag. Every call
        /// also pulses the link beams to those Silos.
        /// </summary>
        public string GetHoverText()
        {
            List<FarmSilo> silos = GetSilosInRange();
            int count = silos.Count;
            string noun = GetSiloLinks().Count > 0 ? "linked silo" : "silo";
            string plural = count == 1 ? "" : "s";
            string siloNote = count == 0
                ? " (" + DescribeNoSilo() + ")"
                : IsSiloFull()
                    ? $" ({count} {noun}{plural} - <color=orange>FULL, harvest paused</color>)"
                    : $" ({count} {noun}{plural} in use)";
            PulseLinkBeams(silos);
            return "Scarecrow" + siloNote + "\nFarming a " + GetArea().Describe() + "\n[<color=yellow><b>E</b></color>] Configure";
        }

        public string GetHoverName() => "Scarecrow";

        public float GetHoverOffset() => 0f;
    }
}
