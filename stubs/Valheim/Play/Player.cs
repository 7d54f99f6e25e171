// Stand-in for Valheim's Player (game assembly): the local player's hover, interaction, stamina
// and build mode - placing the selected piece of the right-hand tool's PieceTable (requirements,
// cultivated-ground rule, creator) and removing with the remove click. Host hooks at the end.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Player : Humanoid
{
    public enum RequirementMode
    {
        CanBuild = 0,
    }

    public enum PlacementStatus
    {
        Valid = 0,
        Invalid = 1,
        NoBuildZone = 3,
        PrivateZone = 4,
        MoreSpace = 5,
        ExtensionMissingStation = 7,
        NeedCultivated = 9,
        NoRayHits = 12,
    }

    public static Player m_localPlayer;

    public static int s_placeRayMask;
    public static int s_removeRayMask;
    public static int s_interactMask;
    public static int s_spaceMask;
    private static GameObject s_ghostHolder;

    public long m_playerID;
    public string m_playerName = "Player";

    public PieceTable m_buildPieces;
    public GameObject m_placementGhost;
    public GameObject m_placementGhostSource;
    public PlacementStatus m_placementStatus = PlacementStatus.Invalid;
    public int m_placeRotation;
    public float m_placeRotationDegrees = 22.5f;
    public float m_maxPlaceDistance = 5f;
    public float m_maxInteractDistance = 5f;
    public float m_removePressedTime = -9999f;
    public float m_lastToolUseTime;
    public float m_removeDelay = 0.25f;
    public float m_placeDelay = 0.4f;
    public EffectList m_removeEffects = new EffectList();

    public GameObject m_hovering;

    public override void Awake()
    {
        base.Awake();
        if (s_placeRayMask == 0)
        {
            s_placeRayMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "terrain", "vehicle");
            s_removeRayMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "terrain", "vehicle");
            s_interactMask = LayerMask.GetMask("item", "piece", "piece_nonsolid", "Default", "static_solid", "Default_small", "terrain", "vehicle");
            s_spaceMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid");
        }
        // The instance this machine owns (not a remote peer's character) is the local player.
        if (m_localPlayer == null && m_nview != null && m_nview.IsValid() && m_nview.IsOwner())
        {
            SetLocalPlayer();
        }
    }

    public void OnDestroy()
    {
        DestroyPlacementGhost();
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }
    }

    // Makes this the local player: gives it a player id and brings up the camera and the HUD.
    public void SetLocalPlayer()
    {
        m_localPlayer = this;
        if (m_nview != null && m_nview.IsValid())
        {
            ZDO zdo = m_nview.GetZDO();
            long id = zdo.GetLong(ZDOVars.s_playerID, 0L);
            if (id == 0L)
            {
                id = m_playerID != 0L ? m_playerID : 1000L + (uint)(m_playerName + "/" + ZDOMan.GetSessionID()).GetStableHashCode();
                zdo.Set(ZDOVars.s_playerID, id);
            }
            m_playerID = id;
            zdo.Set(ZDOVars.s_playerName, m_playerName);
        }
        GameUi.EnsureCreated();
        if (GameCamera.instance != null)
        {
            GameCamera.instance.FollowPlayer(this);
        }
    }

    public long GetPlayerID()
    {
        if (m_nview != null && m_nview.IsValid())
        {
            return m_nview.GetZDO().GetLong(ZDOVars.s_playerID, m_playerID);
        }
        return m_playerID;
    }

    public string GetPlayerName() => m_playerName;

    public override void Update()
    {
        base.Update();
        if (this != m_localPlayer || m_nview == null || !m_nview.IsValid())
        {
            return;
        }
        float dt = Time.deltaTime;
        bool takeInput = TakeInput();
        UpdateHover();
        if (takeInput && ZInput.GetButtonDown("Use") && m_hovering != null)
        {
            Interact(m_hovering, false, ZInput.GetButton("AltPlace"));
        }
        UpdatePlacement(takeInput, dt);
    }

    // No input while a vanilla window (inventory, menu, chat, console) has it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput()
    {
        bool chat = Chat.instance != null && Chat.instance.HasFocus();
        // This stub blocks input only for chat, console, inventory and menu, while Valheim's
        // TakeInput also returns false while the map, a store, a text input or a text viewer is
        // open.
        return !chat && !Console.IsVisible() && !InventoryGui.IsVisible() && !Menu.IsVisible();
    }

    // ---- Tool costs ----

    // What a build or remove swing of the held tool costs.
    public float GetBuildStamina()
    {
        ItemDrop.ItemData tool = GetRightItem();
        return tool != null ? tool.m_shared.m_attack.m_attackStamina : 0f;
    }

    public float GetPlaceDurability(ItemDrop.ItemData tool)
    {
        return tool != null ? tool.m_shared.m_useDurabilityDrain : 0f;
    }

    // ---- Hover and interact ----

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHover()
    {
        m_hovering = null;
        if (GameCamera.instance == null || m_eye == null)
        {
            return;
        }
        Transform cam = GameCamera.instance.transform;
        if (!Physics.Raycast(cam.position, cam.forward, out RaycastHit hit, 50f, s_interactMask) || hit.collider == null)
        {
            return;
        }
        if (hit.collider.transform.root == transform.root)
        {
            return;
        }
        if (Vector3.Distance(m_eye.position, hit.point) >= m_maxInteractDistance)
        {
            return;
        }
        m_hovering = hit.collider.attachedRigidbody != null ? hit.collider.attachedRigidbody.gameObject : hit.collider.gameObject;
    }

    public bool Interact(GameObject go, bool hold, bool alt)
    {
        if (go == null)
        {
            return false;
        }
        Interactable interactable = go.GetComponentInParent<Interactable>();
        if (interactable == null)
        {
            return false;
        }
        return interactable.Interact(this, hold, alt);
    }

    // ---- Build mode ----

    public bool InPlaceMode() => m_buildPieces != null;

    public override void OnEquipmentChanged()
    {
        base.OnEquipmentChanged();
        ItemDrop.ItemData tool = GetRightItem();
        m_buildPieces = tool != null ? tool.m_shared.m_buildPieces : null;
        if (m_buildPieces == null)
        {
            DestroyPlacementGhost();
        }
    }

    public Piece GetSelectedPiece() => m_buildPieces != null ? m_buildPieces.GetSelectedPiece() : null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePlacement(bool takeInput, float dt)
    {
        UpdatePlacementGhost(false);
        if (!InPlaceMode() || !takeInput || Hud.IsPieceSelectionVisible())
        {
            return;
        }
        float scroll = ZInput.GetMouseScrollWheel();
        if (scroll > 0f)
        {
            m_placeRotation++;
        }
        else if (scroll < 0f)
        {
            m_placeRotation--;
        }
        if (ZInput.GetButtonDown("Attack"))
        {
            Piece piece = GetSelectedPiece();
            if (piece != null && Time.time - m_lastToolUseTime > m_placeDelay)
            {
                TryPlacePiece(piece);
            }
        }
        if (ZInput.GetButtonDown("Remove"))
        {
            m_removePressedTime = Time.time;
        }
        if (Time.time - m_removePressedTime < 0.2f && m_buildPieces.m_canRemovePieces && Time.time - m_lastToolUseTime > m_removeDelay)
        {
            m_removePressedTime = -9999f;
            ItemDrop.ItemData tool = GetRightItem();
            if (tool != null && !HaveStamina(tool.m_shared.m_attack.m_attackStamina))
            {
                Hud.instance?.StaminaBarEmptyFlash();
            }
            else if (RemovePiece())
            {
                m_lastToolUseTime = Time.time;
                AddNoise(50f);
                UseStamina(GetBuildStamina());
                if (tool != null && tool.m_shared.m_useDurability)
                {
                    tool.m_durability -= GetPlaceDurability(tool) * Game.m_durabilityRate;
                }
            }
        }
    }

    public void DestroyPlacementGhost()
    {
        if (m_placementGhost != null)
        {
            UnityEngine.Object.Destroy(m_placementGhost);
        }
        m_placementGhost = null;
        m_placementGhostSource = null;
    }

    // The ghost is an inert look-alike of the selected piece: no scripts, no colliders.
    public void SetupPlacementGhost(GameObject prefab)
    {
        DestroyPlacementGhost();
        if (s_ghostHolder == null)
        {
            s_ghostHolder = new GameObject("_PlacementGhostHolder");
            s_ghostHolder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(s_ghostHolder);
        }
        GameObject ghost = UnityEngine.Object.Instantiate(prefab, s_ghostHolder.transform, false);
        ghost.name = prefab.name;
        foreach (MonoBehaviour behaviour in ghost.GetComponentsInChildren<MonoBehaviour>(true))
        {
            UnityEngine.Object.DestroyImmediate(behaviour);
        }
        foreach (Collider collider in ghost.GetComponentsInChildren<Collider>(true))
        {
            UnityEngine.Object.DestroyImmediate(collider);
        }
        ghost.transform.SetParent(null, false);
        ghost.SetActive(false);
        m_placementGhost = ghost;
        m_placementGhostSource = prefab;
    }

    // Where the view ray meets something to build on, within reach.
    public bool PieceRayTest(out Vector3 point, out Heightmap heightmap)
    {
        point = Vector3.zero;
        heightmap = null;
        if (GameCamera.instance == null || m_eye == null)
        {
            return false;
        }
        Transform cam = GameCamera.instance.transform;
        if (!Physics.Raycast(cam.position, cam.forward, out RaycastHit hit, 50f, s_placeRayMask) || hit.collider == null)
        {
            return false;
        }
        if (hit.collider.transform.root == transform.root || Vector3.Distance(m_eye.position, hit.point) >= m_maxPlaceDistance)
        {
            return false;
        }
        point = hit.point;
        heightmap = hit.collider.GetComponentInParent<Heightmap>();
        return true;
    }

    private static bool HaveSpaceAt(Vector3 point, float radius)
    {
        foreach (Collider hit in Physics.OverlapSphere(point, radius, s_spaceMask))
        {
            if (hit == null)
            {
                continue;
            }
            Plant other = hit.GetComponentInParent<Plant>();
            if (other == null || other.GetStatus() == Plant.Status.Healthy)
            {
                return false;
            }
        }
        return true;
    }

    public void UpdatePlacementGhost(bool flashGuardStone)
    {
        GameObject selected = InPlaceMode() ? m_buildPieces.GetSelectedPrefab() : null;
        if (selected == null)
        {
            DestroyPlacementGhost();
            m_placementStatus = PlacementStatus.Invalid;
            return;
        }
        if (m_placementGhost == null || m_placementGhostSource != selected)
        {
            SetupPlacementGhost(selected);
        }
        Piece piece = selected.GetComponent<Piece>();
        if (!PieceRayTest(out Vector3 point, out Heightmap heightmap))
        {
            m_placementGhost.SetActive(false);
            m_placementStatus = PlacementStatus.NoRayHits;
            return;
        }
        Quaternion rotation = Quaternion.Euler(0f, m_placeRotationDegrees * m_placeRotation, 0f);
        // The ghost sits exactly at the ray hit, turned only about the vertical axis; this stub
        // has none of Valheim's snapping to neighbouring pieces' snap points.
        m_placementGhost.transform.SetPositionAndRotation(point, rotation);
        m_placementGhost.SetActive(true);

        StationExtension extension = selected.GetComponent<StationExtension>();
        Plant plant = selected.GetComponent<Plant>();
        // Only these few rules are checked here; Valheim's ghost update also rejects placements
        // for reasons such as the piece's allowed biome, being inside a dungeon or a player
        // blocking the spot.
        m_placementStatus = PlacementStatus.Valid;
        if (piece != null && piece.m_groundOnly && heightmap == null)
        {
            m_placementStatus = PlacementStatus.Invalid;
        }
        else if (piece != null && piece.m_cultivatedGroundOnly && (heightmap == null || !heightmap.IsCultivated(point)))
        {
            m_placementStatus = PlacementStatus.NeedCultivated;
        }
        else if (Location.IsInsideNoBuildLocation(point))
        {
            m_placementStatus = PlacementStatus.NoBuildZone;
        }
        else if (!PrivateArea.CheckAccess(point, 0f, flashGuardStone, false))
        {
            m_placementStatus = PlacementStatus.PrivateZone;
        }
        else if (extension != null && (extension.m_craftingStation == null
            || CraftingStation.FindClosestStationInRange(extension.m_craftingStation.m_name, point, extension.m_maxStationDistance) == null))
        {
            m_placementStatus = PlacementStatus.ExtensionMissingStation;
        }
        else if (plant != null && !HaveSpaceAt(point, Mathf.Max(0.1f, plant.m_growRadius)))
        {
            m_placementStatus = PlacementStatus.MoreSpace;
        }
    }

    public static string PlacementStatusMessage(PlacementStatus status)
    {
        switch (status)
        {
            case PlacementStatus.NoBuildZone: return "$msg_nobuildzone";
            case PlacementStatus.PrivateZone: return "$msg_privatezone";
            case PlacementStatus.MoreSpace: return "$msg_needspace";
            case PlacementStatus.ExtensionMissingStation: return "$msg_extensionmissingstation";
            case PlacementStatus.NeedCultivated: return "$msg_needcultivated";
            default: return "$msg_invalidplacement";
        }
    }

    // The placement click: checks the ghost, the cost and stamina, then builds and pays.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryPlacePiece(Piece piece)
    {
        UpdatePlacementGhost(true);
        if (piece == null || m_placementGhost == null)
        {
            return false;
        }
        if (m_placementStatus != PlacementStatus.Valid)
        {
            Message(MessageHud.MessageType.Center, PlacementStatusMessage(m_placementStatus), 0, null, false);
            return false;
        }
        if (piece.m_craftingStation != null && CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, m_placementGhost.transform.position) == null)
        {
            Message(MessageHud.MessageType.Center, "$msg_missingstation", 0, null, false);
            return false;
        }
        if (!HaveRequirements(piece, RequirementMode.CanBuild))
        {
            Message(MessageHud.MessageType.Center, "$msg_missingrequirement", 0, null, false);
            return false;
        }
        ItemDrop.ItemData tool = GetRightItem();
        if (tool != null && !HaveStamina(tool.m_shared.m_attack.m_attackStamina))
        {
            Hud.instance?.StaminaBarEmptyFlash();
            return false;
        }
        PlacePiece(piece, m_placementGhost.transform.position, m_placementGhost.transform.rotation, true, false);
        ConsumeResources(piece.m_resources, 0, -1, 1);
        UseStamina(GetBuildStamina());
        if (tool != null && tool.m_shared.m_useDurability)
        {
            tool.m_durability -= GetPlaceDurability(tool) * Game.m_durabilityRate;
        }
        m_lastToolUseTime = Time.time;
        return true;
    }

    // Builds the piece in the world, owned by this player. A silent placement skips the place
    // effect and the noise.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack, bool silent)
    {
        GameObject go = UnityEngine.Object.Instantiate(piece.gameObject, pos, rot);
        Piece placed = go.GetComponent<Piece>();
        if (placed != null)
        {
            placed.SetCreator(GetPlayerID(), Splatform.PlatformUserID.None);
        }
        WearNTear wear = go.GetComponent<WearNTear>();
        if (wear != null)
        {
            wear.OnPlaced();
        }
        if (!silent)
        {
            piece.m_placeEffect.Create(pos, rot, go.transform, 1f, -1, GetZDOID());
            AddNoise(50f);
        }
        if (doAttack)
        {
            ItemDrop.ItemData tool = GetRightItem();
            if (tool != null)
            {
                FaceLookDirection();
                m_zanim?.SetTrigger(tool.m_shared.m_attack.m_attackAnimation);
            }
        }
        if (piece.m_randomInitBuildRotation)
        {
            m_placeRotation = UnityEngine.Random.Range(0, 16);
        }
    }

    // The remove click: takes down the piece looked at and refunds it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemovePiece()
    {
        if (GameCamera.instance == null || m_eye == null)
        {
            return false;
        }
        Transform cam = GameCamera.instance.transform;
        if (!Physics.Raycast(cam.position, cam.forward, out RaycastHit hit, 50f, s_removeRayMask) || hit.collider == null
            || Vector3.Distance(hit.point, m_eye.position) >= m_maxPlaceDistance)
        {
            return false;
        }
        Piece piece = hit.collider.GetComponentInParent<Piece>();
        if (piece == null || !piece.m_canBeRemoved)
        {
            return false;
        }
        Vector3 pos = piece.transform.position;
        if (Location.IsInsideNoBuildLocation(pos))
        {
            Message(MessageHud.MessageType.Center, "$msg_nobuildzone", 0, null, false);
            return false;
        }
        if (!PrivateArea.CheckAccess(pos, 0f, true, false))
        {
            Message(MessageHud.MessageType.Center, "$msg_privatezone", 0, null, false);
            return false;
        }
        // Valheim also requires the piece's crafting station to be in range before a removal
        // (outside no-cost mode) and shows the missing-station message, a check this stub skips.
        if (!piece.CanBeRemoved())
        {
            Message(MessageHud.MessageType.Center, "$msg_cantremovenow", 0, null, false);
            return false;
        }
        ZNetView nview = piece.GetComponent<ZNetView>();
        if (nview == null || !nview.IsValid())
        {
            return false;
        }
        piece.GetComponent<IRemoved>()?.OnRemoved();
        WearNTear wear = piece.GetComponent<WearNTear>();
        if (wear != null)
        {
            wear.Remove(false);
        }
        else
        {
            nview.ClaimOwnership();
            piece.DropResources();
            ZNetScene.instance.Destroy(piece.gameObject);
        }
        m_removeEffects.Create(pos, Quaternion.identity, null, 1f, -1, GetZDOID());
        ItemDrop.ItemData tool = GetRightItem();
        if (tool != null)
        {
            FaceLookDirection();
            m_zanim?.SetTrigger(tool.m_shared.m_attack.m_attackAnimation);
        }
        return true;
    }

    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        if (piece == null)
        {
            return false;
        }
        // RequirementMode has only CanBuild here, whereas Valheim also checks known-recipe and
        // almost-buildable modes with other rules.
        if (mode == RequirementMode.CanBuild && piece.m_craftingStation != null
            && CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, transform.position) == null)
        {
            return false;
        }
        // Valheim also returns true at this point when the player's no-placement-cost mode is on,
        // which this stub does not have.
        if (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(piece.FreeBuildKey()))
        {
            return true;
        }
        foreach (Piece.Requirement requirement in piece.m_resources)
        {
            if (requirement == null || requirement.m_resItem == null || requirement.m_amount <= 0)
            {
                continue;
            }
            int have = m_inventory.CountItems(requirement.m_resItem.m_itemData.m_shared.m_name, -1, true);
            if (have < requirement.m_amount)
            {
                return false;
            }
        }
        return true;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        if (requirements == null)
        {
            return;
        }
        foreach (Piece.Requirement requirement in requirements)
        {
            if (requirement == null || requirement.m_resItem == null)
            {
                continue;
            }
            // qualityLevel is ignored and m_amount is always used; Valheim takes the amount from
            // the requirement for the given quality level, which gives the same m_amount only at
            // levels 0 and 1.
            int amount = requirement.m_amount * multiplier;
            if (amount > 0)
            {
                m_inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, amount, itemQuality, true);
            }
        }
    }

    // ---- Host hooks (the host's commands drive the player through these) ----

    private static bool NameMatches(ItemDrop.ItemData item, string name)
    {
        return (item.m_dropPrefab != null && string.Equals(item.m_dropPrefab.name, name, StringComparison.OrdinalIgnoreCase))
            || string.Equals(item.m_shared.m_name, name, StringComparison.OrdinalIgnoreCase)
            || (Localization.instance != null && string.Equals(Localization.instance.Localize(item.m_shared.m_name), name, StringComparison.OrdinalIgnoreCase));
    }

    // `give ITEM N`: adds N of an item prefab to the inventory.
    public bool HostGive(string itemName, int amount)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(itemName) : null;
        return prefab != null && m_inventory.AddItem(prefab, amount);
    }

    // `equip Hammer|Cultivator|none`: takes the tool from the inventory (adding one when the
    // player has none) into the right hand; "none" empties the hand.
    public bool HostEquip(string itemName)
    {
        if (string.IsNullOrEmpty(itemName) || string.Equals(itemName, "none", StringComparison.OrdinalIgnoreCase))
        {
            UnequipItem(m_rightItem);
            return true;
        }
        ItemDrop.ItemData item = m_inventory.GetAllItems().Find(i => NameMatches(i, itemName));
        if (item == null && HostGive(itemName, 1))
        {
            item = m_inventory.GetAllItems().Find(i => NameMatches(i, itemName));
        }
        return item != null && EquipItem(item);
    }

    // `select PIECE`: selects a piece of the held tool's table by prefab or piece name.
    public bool HostSelectPiece(string pieceName)
    {
        return m_buildPieces != null && m_buildPieces.SetSelected(pieceName);
    }

    // `at X Z`: stands the player on the ground there.
    public void HostMoveTo(float x, float z)
    {
        Vector3 pos = new Vector3(x, 0f, z);
        if (Heightmap.GetHeight(pos, out float ground))
        {
            pos.y = ground;
        }
        transform.position = pos;
        if (GameCamera.instance != null)
        {
            GameCamera.instance.FollowPlayer(this);
        }
    }

    // `look X Z`: aims eye and camera at that ground point.
    public void HostLookAt(float x, float z)
    {
        Vector3 target = new Vector3(x, 0f, z);
        if (Heightmap.GetHeight(target, out float ground))
        {
            target.y = ground;
        }
        SetLookDir(target - m_eye.position);
        if (GameCamera.instance != null)
        {
            GameCamera.instance.FollowPlayer(this);
        }
    }

    // `place` / `remove` / `use` / `use alt`: the same presses a player makes; they act in the
    // next frame's Update, through TakeInput.
    public void HostPlace() => Input.PressMouse(0);

    public void HostRemove() => Input.PressMouse(2);

    public void HostUse(bool alt)
    {
        if (alt)
        {
            Input.PressKey(KeyCode.LeftAlt);
        }
        Input.PressKey(KeyCode.E);
    }

    // `hover`: the text of what the player looks at, empty when nothing.
    public string HostHoverText()
    {
        if (m_hovering == null)
        {
            return "";
        }
        Hoverable hoverable = m_hovering.GetComponentInParent<Hoverable>();
        return hoverable != null ? hoverable.GetHoverText() : "";
    }
}
