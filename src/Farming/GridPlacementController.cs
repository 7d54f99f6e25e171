/*
 * Lays out a Rows×Columns grid of the piece selected in the build menu, centred on the player's
 * placement ghost, shows each cell as a tinted clone and plants every legal cell on confirm.
 * HandleInput reads the key bindings: it toggles grid mode, resizes the grid, changes spacing,
 * opens the seed-source picker and calls Confirm. UpdatePreview and Confirm place cells with the
 * same offset formula and EffectiveSpacing, and both test each cell with IsLegal. IsLegal reads
 * the _plantedNearby list, which each of them refills just before its cell loop. Preview clones
 * are pooled and kept until the ghost or the grid size changes or ClearPreview runs. Seeds come
 * from the player's inventory or from a chest chosen in the picker.
 */
using System;
using System.Collections.Generic;
using LetItGrow.UI;
using UnityEngine;
namespace LetItGrow.Farming
{
    public static class GridPlacementController
    {
        /// <summary>
        /// Radius around the player in which the seed-source picker looks for chests.
        /// </summary>
        private const float PickRange = 10f;
        /// <summary>
        /// Overlap radius for pieces that are neither plants nor nature pieces, and the lower bound
        /// for the planted-crop and footprint checks.
        /// </summary>
        private const float CellOccupiedCheckRadius = 0.3f;
        /// <summary>
        /// Radius of the single planted-crop scan around the ghost centre, done once per preview
        /// frame and once per confirm.
        /// </summary>
        private const float PlantedScanRadius = 40f;
        private static int _spaceMask;
        /// <summary>
        /// Filled by CollectPlanted in UpdatePreview and Confirm and only read by IsLegal, so
        /// IsLegal sees the crops found by the most recent scan.
        /// </summary>
        private static readonly List<ZDO> _plantedNearby = new List<ZDO>();
        public static bool GridModeActive { get; private set; }
        /// <summary>
        /// The grid starts at 2x2; the resize keys keep each dimension between 1 and its configured
        /// maximum.
        /// </summary>
        public static int Rows { get; private set; } = 2;
        public static int Columns { get; private set; } = 2;
        /// <summary>
        /// Zero until the first HandleInput call copies the configured default into it.
        /// </summary>
        public static float Spacing { get; private set; }
        /// <summary>
        /// Null means seeds are taken from the player's own inventory.
        /// </summary>
        public static Container SeedSourceContainer { get; private set; }
        private static int _cropMask;
        private static bool _initialized;
        /// <summary>
        /// Colliders on these layers make a cell occupied. The mask is built on first use and
        /// cached, with zero meaning not built yet.
        /// </summary>
        private static int SpaceMask
        {
            get
            {
                if (_spaceMask == 0)
                {
                    _spaceMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid");
                }
                return _spaceMask;
            }
        }
        private static int CropMask
        {
            get
            {
                if (_cropMask == 0)
                {
                    _cropMask = LayerMask.GetMask("piece", "piece_nonsolid", "item");
                }
                return _cropMask;
            }
        }
        /// <summary>
        /// Meant to run every frame, since GetKeyDown is true only in the frame a key goes down.
        /// The toggle key is read even while grid mode is off; every other binding is read only
        /// while it is on. The result of Confirm is not used here.
        /// </summary>
        public static void HandleInput(Player player)
        {
            if (!_initialized)
            {
                Spacing = ConfigManager.GridPlacementDefaultSpacing.Value;
                _initialized = true;
            }
            if (Input.GetKeyDown(ConfigManager.GridModeToggleKey.Value))
            {
                GridModeActive = !GridModeActive;
                Message(GridModeActive ? "Grid placement: ON" : "Grid placement: OFF");
                Plugin.Log.LogInfo("LetItGrow: grid mode " + (GridModeActive ? "ON" : "OFF") + " " + String.Format("({0}x{1} @ {2:0.0}m, preview {3}).", Rows, Columns, Spacing, ConfigManager.GridShowPreview.Value ? "on" : "off"));
            }
            if (!GridModeActive)
            {
                return;
            }
            if (Input.GetKeyDown(ConfigManager.GridRowsIncreaseKey.Value))
            {
                // At Rows 1 a decrease leaves 1; an increase stops at GridPlacementMaxRows.
                Rows = Mathf.Clamp(Rows + 1, 1, ConfigManager.GridPlacementMaxRows.Value);
                Message(String.Format("Grid: {0}x{1} @ {2:0.0}m", Rows, Columns, Spacing));
            }
            if (Input.GetKeyDown(ConfigManager.GridRowsDecreaseKey.Value))
            {
                Rows = Mathf.Clamp(Rows - 1, 1, ConfigManager.GridPlacementMaxRows.Value);
                Message(String.Format("Grid: {0}x{1} @ {2:0.0}m", Rows, Columns, Spacing));
            }
            if (Input.GetKeyDown(ConfigManager.GridColumnsIncreaseKey.Value))
            {
                Columns = Mathf.Clamp(Columns + 1, 1, ConfigManager.GridPlacementMaxColumns.Value);
                Message(String.Format("Grid: {0}x{1} @ {2:0.0}m", Rows, Columns, Spacing));
            }
            if (Input.GetKeyDown(ConfigManager.GridColumnsDecreaseKey.Value))
            {
                Columns = Mathf.Clamp(Columns - 1, 1, ConfigManager.GridPlacementMaxColumns.Value);
                Message(String.Format("Grid: {0}x{1} @ {2:0.0}m", Rows, Columns, Spacing));
            }
            if (Input.GetKeyDown(ConfigManager.GridSpacingIncreaseKey.Value))
            {
                // Spacing moves in 0.25 m steps within 0.5–5.0, so 4.9 goes to 5.0, not 5.15. A
                // configured default outside that range stays in use until the first spacing key
                // clamps it.
                Spacing = Mathf.Clamp(Spacing + 0.25f, 0.5f, 5.0f);
                Message(String.Format("Grid: {0}x{1} @ {2:0.0}m", Rows, Columns, Spacing));
            }
            if (Input.GetKeyDown(ConfigManager.GridSpacingDecreaseKey.Value))
            {
                Spacing = Mathf.Clamp(Spacing - 0.25f, 0.5f, 5.0f);
                Message(String.Format("Grid: {0}x{1} @ {2:0.0}m", Rows, Columns, Spacing));
            }
            if (Input.GetKeyDown(ConfigManager.GridSeedSourceKey.Value))
            {
                OpenSeedSourcePicker(player);
            }
            if (Input.GetKeyDown(ConfigManager.GridConfirmKey.Value))
            {
                Confirm(player);
            }
        }
        // Preview ghost cells all belong to one placement ghost.
        private static readonly List<PreviewCell> _previewCells = new List<PreviewCell>();
        private static readonly Color PreviewOkColor = new Color(0.45f, 1f, 0.55f, 0.7f);
        private static readonly Color PreviewBadColor = new Color(1f, 0.35f, 0.3f, 0.7f);
        /// <summary>
        /// Destroys the pooled clones and forgets their source, so the next UpdatePreview rebuilds
        /// the pool. The holder object is kept. Nothing happens when there is nothing to clear.
        /// </summary>
        public static void ClearPreview()
        {
            if (_previewCells.Count == 0 && _previewSource == null)
            {
                return;
            }
            foreach (PreviewCell cell in _previewCells)
            {
                if (cell.Go != null)
                {
                    UnityEngine.Object.Destroy(cell.Go);
                }
            }
            _previewCells.Clear();
            _previewSource = null;
        }
        // A cell's ghost is a visual copy of the placement ghost, with behaviours, colliders and
        // rigidbodies removed so the copy is inert. It is tinted green/red through a
        // MaterialPropertyBlock, which keeps that per-Renderer and touches no shared material.
        private struct PreviewCell
        {
            public GameObject Go;
            public Renderer[] Renderers;
        }

        /// <summary>
        /// Runs per frame. It clears the preview when grid mode or the preview option is off, when
        /// there is no ghost, or when the selected piece has no resources, which is the same
        /// plantability test Confirm uses.
        /// </summary>
        public static void UpdatePreview(Player player)
        {
            if (!GridModeActive || !ConfigManager.GridShowPreview.Value)
            {
                ClearPreview();
                return;
            }
            GameObject ghost = player.m_placementGhost;
            Piece prefabPiece = player.m_buildPieces?.GetSelectedPrefab()?.GetComponent<Piece>();
            if (ghost == null || prefabPiece == null || prefabPiece.m_resources == null || prefabPiece.m_resources.Length == 0)
            {
                ClearPreview();
                return;
            }
            // (Re)build the ghost pool when the placement ghost changes or its size does not match.
            if (_previewSource != ghost || _previewCells.Count != Rows * Columns)
            {
                ClearPreview();
                _previewSource = ghost;
                // One clone per cell, the centre cell included; the loop below hides that one.
                for (int built = 0; built < Rows * Columns; built++)
                {
                    _previewCells.Add(CreateCellGhost(ghost));
                }
                Plugin.Log.LogInfo("LetItGrow: grid preview built " + String.Format("{0} cell ghosts ", _previewCells.Count) + String.Format("from '{0}' ({1} renderers each).", ghost.name, _previewCells[0].Renderers.Length));
            }
            Vector3 center = ghost.transform.position;
            Quaternion rotation = ghost.transform.rotation;
            Vector3 right = ghost.transform.right;
            Vector3 forward = ghost.transform.forward;
            float step = EffectiveSpacing(prefabPiece);
            // One pass over the area collects every planted crop for all slot checks.
            NaturePickables.CollectPlanted(center, PlantedScanRadius, _plantedNearby);
            int index = 0;
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    PreviewCell cell = _previewCells[index++];
                    // A clone destroyed from outside is skipped rather than rebuilt until the pool
                    // is rebuilt.
                    if (cell.Go == null)
                    {
                        continue;
                    }
                    // Offsets are centred on the ghost: with Columns 3 and step 1.5 the columns
                    // sit at -1.5, 0 and +1.5 along the ghost's right axis; with Columns 2 they
                    // sit at -0.75 and +0.75.
                    Vector3 offset = right * ((col - (Columns - 1) / 2.0f) * step) + forward * ((row - (Rows - 1) / 2.0f) * step);
                    // A zero offset exists only when both Rows and Columns are odd.
                    if (offset.sqrMagnitude < 0.0001f)
                    {
                        // The centre cell is where the player's own ghost already is.
                        cell.Go.SetActive(false);
                        continue;
                    }
                    Vector3 pos = center + offset;
                    // Snaps the cell to the terrain surface; without a heightmap it keeps the
                    // ghost's height.
                    if (Heightmap.GetHeight(pos, out float terrainY))
                    {
                        pos.y = terrainY;
                    }
                    cell.Go.SetActive(true);
                    cell.Go.transform.SetPositionAndRotation(pos, rotation);
                    // IsLegal runs for every visible cell on every frame, so the tint follows
                    // crops planted or removed meanwhile.
                    Tint(cell, IsLegal(prefabPiece, pos));
                }
            }
        }
        // The preview source is the live placement ghost the cells were cloned from.
        private static GameObject _previewSource;
        private static MaterialPropertyBlock _previewBlock;
        private static GameObject _previewHolder;
        // The clone keeps its renderers; MonoBehaviours, colliders and rigidbodies come off the clone only.
        private static PreviewCell CreateCellGhost(GameObject source)
        {
            // The holder stays inactive, so a clone parented to it is inactive in the hierarchy
            // and its behaviours get no Awake or OnEnable while they are being stripped.
            if (_previewHolder == null)
            {
                _previewHolder = new GameObject("LetItGrow_GridPreviewHolder");
                _previewHolder.SetActive(false);
                // Created once and kept across scene loads.
                UnityEngine.Object.DontDestroyOnLoad(_previewHolder);
            }
            GameObject cell = UnityEngine.Object.Instantiate(source, _previewHolder.transform, false);
            cell.name = "LetItGrow_GridPreviewCell";
            foreach (MonoBehaviour behaviour in cell.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // DestroyImmediate is needed because Destroy waits until the end of the frame, and
                // the components would still be there when the clone is activated below.
                UnityEngine.Object.DestroyImmediate(behaviour);
            }
            foreach (Collider cellCollider in cell.GetComponentsInChildren<Collider>(true))
            {
                UnityEngine.Object.DestroyImmediate(cellCollider);
            }
            foreach (Rigidbody body in cell.GetComponentsInChildren<Rigidbody>(true))
            {
                UnityEngine.Object.DestroyImmediate(body);
            }
            // Moves the clone to the scene root. UpdatePreview sets its world position and
            // rotation every frame.
            cell.transform.SetParent(null, false);
            cell.SetActive(true);
            // Renderers are cached once, inactive children included, so Tint does not search the
            // hierarchy every frame.
            return new PreviewCell { Go = cell, Renderers = cell.GetComponentsInChildren<Renderer>(true) };
        }
        /// <summary>
        /// One block serves every renderer, because Tint loads each renderer's own block into it
        /// before changing the colour.
        /// </summary>
        private static MaterialPropertyBlock GhostBlock()
        {
            if (_previewBlock == null)
            {
                _previewBlock = new MaterialPropertyBlock();
            }
            return _previewBlock;
        }
        // Recolour every renderer of one cell.
        private static void Tint(PreviewCell cell, bool legal)
        {
            MaterialPropertyBlock block = GhostBlock();
            Color color = legal ? PreviewOkColor : PreviewBadColor;
            foreach (Renderer renderer in cell.Renderers)
            {
                if (renderer == null)
                {
                    continue;
                }
                // GetPropertyBlock overwrites the block with this renderer's values, so its other
                // per-renderer properties are kept and nothing carries over from the previous
                // renderer.
                renderer.GetPropertyBlock(block);
                block.SetColor("_Color", color);
                renderer.SetPropertyBlock(block);
            }
        }
        // "Player Inventory" on top, then every chest within PickRange.
        private static void OpenSeedSourcePicker(Player player)
        {
            List<(string, object)> options = new List<(string, object)>
            {
                ("Player Inventory", null)
            };
            // All layers are searched. A chest with several colliders is hit several times, which
            // the HashSet below reduces to one entry.
            Collider[] hits = Physics.OverlapSphere(player.transform.position, PickRange);
            HashSet<Container> seen = new HashSet<Container>();
            foreach (Collider hit in hits)
            {
                // The hit collider may sit on a child of the chest.
                Container container = hit.GetComponentInParent<Container>();
                if (container == null || !seen.Add(container))
                {
                    continue;
                }
                // The distance is measured to the chest's origin, not to the collider that was
                // hit.
                float distance = Vector3.Distance(player.transform.position, container.transform.position);
                options.Add((String.Format("{0} ({1:0.0}m)", container.m_name, distance), container));
            }
            // A 1x1 rect at screen centre anchors the picker.
            Rect anchor = new Rect(Screen.width / 2.0f, Screen.height / 2.0f, 1f, 1f);
            InventoryPickerGUI.Open("Seed source", options, anchor, delegate (object picked)
            {
                // The "Player Inventory" entry carries null, so picking it resets the source to
                // the player; `as` also turns any non-Container value into null.
                SeedSourceContainer = picked as Container;
                Message(SeedSourceContainer == null ? "Seed source: player inventory" : "Seed source: " + SeedSourceContainer.m_name);
            });
        }

        // The confirm press: plants the piece selected in the vanilla build menu in every grid cell.
        public static bool Confirm(Player player)
        {
            // Returns true only when at least one cell was planted. The early exits below return
            // false.
            Piece piece = player.m_buildPieces?.GetSelectedPrefab()?.GetComponent<Piece>();
            if (piece == null || piece.m_resources == null || piece.m_resources.Length == 0)
            {
                Message("Grid placement: no plantable piece selected");
                return false;
            }
            GameObject ghost = player.m_placementGhost;
            if (ghost == null)
            {
                // Without a ghost there is no centre, so it returns false without a message.
                return false;
            }
            Vector3 center = ghost.transform.position;
            Quaternion rotation = ghost.transform.rotation;
            Vector3 right = ghost.transform.right;
            Vector3 forward = ghost.transform.forward;
            float step = EffectiveSpacing(piece);
            // One pass over the area for every slot check (see the preview update).
            NaturePickables.CollectPlanted(center, PlantedScanRadius, _plantedNearby);
            // With a chest source only this first requirement is counted and removed; the player
            // source checks all requirements through HaveRequirements. When it has no item,
            // seedName is null and every cell counts as out of seeds.
            Piece.Requirement requirement = piece.m_resources[0];
            string seedName = requirement.m_resItem != null ? requirement.m_resItem.m_itemData.m_shared.m_name : null;
            Inventory sourceInventory = null;
            if (SeedSourceContainer != null)
            {
                ZNetView nview = SeedSourceContainer.m_nview;
                // The in-use flag on the chest's ZDO aborts the whole confirm before any cell is
                // tried.
                if (nview == null || !nview.IsValid() || nview.GetZDO().GetInt(ZDOVars.s_inUse, 0) == 1)
                {
                    Message("Grid placement: seed chest is in use - try again");
                    return false;
                }
                // Reloads when the ZDO's data revision differs from the one last loaded, so the
                // counts below come from current chest data.
                if (SeedSourceContainer.m_lastRevision != nview.GetZDO().DataRevision)
                {
                    SeedSourceContainer.Load();
                }
                if (!nview.IsOwner())
                {
                    // Ownership is claimed before the chest's inventory is edited.
                    nview.ClaimOwnership();
                }
                sourceInventory = SeedSourceContainer.GetInventory();
            }
            // The cap counts every cell tried, whether it was planted, blocked or seedless. With a
            // cap of 10 and a 4x4 grid, the first 10 cells in row order are tried and 6 are
            // counted as capped.
            int maxCells = ConfigManager.GridPlacementMaxCellsPerConfirm.Value;
            int planted = 0;
            int blocked = 0;
            int seedless = 0;
            int capped = 0;
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    if (planted + blocked + seedless >= maxCells)
                    {
                        capped++;
                        continue;
                    }
                    // Same formula and step as the preview, so planted cells land where the tinted
                    // clones stood. Unlike the preview, the centre cell is not skipped; it is
                    // planted at the ghost's position.
                    Vector3 pos = center + right * ((col - (Columns - 1) / 2.0f) * step) + forward * ((row - (Rows - 1) / 2.0f) * step);
                    if (Heightmap.GetHeight(pos, out float terrainY))
                    {
                        pos.y = terrainY;
                    }
                    if (!IsLegal(piece, pos))
                    {
                        blocked++;
                        continue;
                    }
                    // Checked for each cell, so a source that runs out partway turns every later
                    // legal cell into a seedless one.
                    bool hasResources = SeedSourceContainer == null
                        ? player.HaveRequirements(piece, Player.RequirementMode.CanBuild)
                        : sourceInventory != null && seedName != null && sourceInventory.CountItems(seedName, -1, true) >= requirement.m_amount;
                    if (!hasResources)
                    {
                        seedless++;
                        continue;
                    }
                    // Placing and paying happen together for each cell, so a placed piece is
                    // always paid for before the next check.
                    player.PlacePiece(piece, pos, rotation, false, false);
                    if (SeedSourceContainer == null)
                    {
                        player.ConsumeResources(piece.m_resources, 0, -1, 1);
                    }
                    else
                    {
                        sourceInventory.RemoveItem(seedName, requirement.m_amount, -1, true);
                    }
                    planted++;
                }
            }
            // The total is the whole grid, capped cells included, e.g. "Planted 5/9 - 2 blocked -
            // 2 out of seeds".
            string result = String.Format("Planted {0}/{1}", planted, Rows * Columns);
            if (blocked > 0)
            {
                result += String.Format(" - {0} blocked", blocked);
            }
            if (seedless > 0)
            {
                result += String.Format(" - {0} out of seeds", seedless);
            }
            if (capped > 0)
            {
                result += String.Format(" - {0} skipped (grid cap)", capped);
            }
            Message(result);
            Plugin.Log.LogInfo("LetItGrow: grid confirm - " + result.ToLowerInvariant() + ".");
            return planted > 0;
        }
        // Free space first, then the planted crops collected for the area, then crop pickups
        // within the overlap radius (Plant.m_growRadius for plants), and last the cultivation rule.
        private static bool IsLegal(Piece piece, Vector3 pos)
        {
            Plant plant = piece.GetComponent<Plant>();
            // A plant with growRadius 0 still checks 0.1 m; a nature piece uses its footprint; any
            // other piece uses 0.3 m.
            float overlapRadius = plant != null ? Mathf.Max(0.1f, plant.m_growRadius) : NaturePickables.IsNaturePiece(piece.gameObject) ? Footprint(piece) : CellOccupiedCheckRadius;
            // SpaceHits is shared, so each loop finishes reading it before the next overlap call
            // refills it.
            int count = Physics.OverlapSphereNonAlloc(pos, overlapRadius, SpaceHits, SpaceMask);
            for (int i = 0; i < count; i++)
            {
                Plant hitPlant = SpaceHits[i].GetComponent<Plant>();
                // Any collider that is not a Plant blocks the cell; a Plant blocks only while its
                // status is Healthy.
                if (hitPlant == null || hitPlant.GetStatus() == Plant.Status.Healthy)
                {
                    return false;
                }
            }
            // The radius is at least 0.3 m, even for plants with a smaller grow radius.
            if (NaturePickables.HasPlantedWithin(_plantedNearby, pos, Mathf.Max(overlapRadius, CellOccupiedCheckRadius)))
            {
                return false;
            }
            // Crop items sit on the ground (layer "item"), the rest on the piece layers - all in CropMask.
            count = Physics.OverlapSphereNonAlloc(pos, overlapRadius, SpaceHits, CropMask);
            for (int i = 0; i < count; i++)
            {
                Pickable pickable = SpaceHits[i].GetComponentInParent<Pickable>();
                if (pickable == null)
                {
                    continue;
                }
                // A planted crop or any harvestable pickup blocks the cell.
                if (pickable.m_harvestable || NaturePickables.IsPlanted(pickable))
                {
                    return false;
                }
            }
            if (!piece.m_cultivatedGroundOnly)
            {
                return true;
            }
            // Vanilla ghost rule: cultivated ground only.
            Heightmap heightmap = Heightmap.FindHeightmap(pos);
            // Without a heightmap at the cell, a piece that needs cultivated ground is illegal.
            return heightmap != null && heightmap.IsCultivated(pos);
        }
        // Collider extent = the real size of the nature-piece prefab, never below CellOccupiedCheckRadius.
        private static float Footprint(Piece piece)
        {
            return Mathf.Max(CellOccupiedCheckRadius, ScarecrowController.GetColliderExtent(piece.gameObject));
        }
        // Nature-pickable pieces would overlap at a small Spacing: the step is raised to at least
        // twice the footprint plus a 20cm gap so they tile, not stack. Other pieces keep the configured spacing.
        private static float EffectiveSpacing(Piece piece)
        {
            if (piece == null || !NaturePickables.IsNaturePiece(piece.gameObject))
            {
                return Spacing;
            }
            // With a footprint of 0.6 the minimum step is 1.4: Spacing 1.0 becomes 1.4, while
            // Spacing 2.0 stays 2.0.
            return Mathf.Max(Spacing, Footprint(piece) * 2.0f + 0.2f);
        }

        // The preview runs several overlap checks per Update over many slots, so one buffer is reused.
        private static readonly Collider[] SpaceHits = new Collider[128];
        /// <summary>
        /// Shows nothing when there is no message HUD instance.
        /// </summary>
        private static void Message(string text)
        {
            MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft, text, 0, null, false, true);
        }
    }
}
