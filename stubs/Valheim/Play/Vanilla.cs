// Stand-in for the game's own content (Valheim's prefabs, game data): builds the vanilla items,
// tools with their piece tables, pieces, crops, wild pickables, effects, the terrain compiler and
// the player under an inactive holder, so their Awake waits until an instance is made in the
// world. Numbers are plain game facts (costs, stack sizes, grow and respawn times).
using System.Collections.Generic;
using UnityEngine;

public static partial class Vanilla
{
    public const string HammerTableName = "_HammerPieceTable";
    public const string CultivatorTableName = "_CultivatorPieceTable";

    private static readonly Dictionary<string, GameObject> s_items = new Dictionary<string, GameObject>();

    // The item prefabs (those with an ItemDrop) of the last CreatePrefabs, for ObjectDB.m_items.
    public static readonly List<GameObject> Items = new List<GameObject>();
    private static Material s_pieceMaterial;
    private static Material s_plantMaterial;

    // Every prefab (items included); World.Start puts the items in ObjectDB.m_items and all of
    // them in ZNetScene.m_prefabs.
    public static List<GameObject> CreatePrefabs(Transform holder)
    {
        s_items.Clear();
        Items.Clear();
        List<GameObject> all = new List<GameObject>();
        s_pieceMaterial = MakeMaterial("woodwall", "Custom/Piece");
        s_plantMaterial = MakeMaterial("plant", "Custom/Vegetation");

        // Effects.
        GameObject vfxPlace = Effect(holder, "vfx_Place", 1f);
        GameObject vfxRemove = Effect(holder, "vfx_Remove", 1f);
        GameObject vfxPick = Effect(holder, "vfx_Pick", 1f);
        GameObject vfxGrow = Effect(holder, "vfx_plant_grow", 2f);
        GameObject connection = New(holder, "vfx_ExtensionConnection", "Default");
        AddVisual(connection, "beam", new Vector3(0.05f, 0.05f, 1f), s_pieceMaterial);
        all.AddRange(new[] { vfxPlace, vfxRemove, vfxPick, vfxGrow, connection });

        // Materials and foods.
        all.Add(Item(holder, "Wood", "$item_wood", ItemDrop.ItemData.ItemType.Material, 50));
        all.Add(Item(holder, "Stone", "$item_stone", ItemDrop.ItemData.ItemType.Material, 50));
        all.Add(Item(holder, "BronzeNails", "$item_bronzenails", ItemDrop.ItemData.ItemType.Material, 100));
        all.Add(Item(holder, "LeatherScraps", "$item_leatherscraps", ItemDrop.ItemData.ItemType.Material, 50));
        all.Add(Item(holder, "CarrotSeeds", "$item_carrotseeds", ItemDrop.ItemData.ItemType.Material, 100));
        all.Add(Item(holder, "Carrot", "$item_carrot", ItemDrop.ItemData.ItemType.Consumable, 50));
        all.Add(Item(holder, "TurnipSeeds", "$item_turnipseeds", ItemDrop.ItemData.ItemType.Material, 100));
        all.Add(Item(holder, "Turnip", "$item_turnip", ItemDrop.ItemData.ItemType.Material, 50));
        all.Add(Item(holder, "Barley", "$item_barley", ItemDrop.ItemData.ItemType.Material, 50));
        all.Add(Item(holder, "MushroomMagecap", "$item_magecap", ItemDrop.ItemData.ItemType.Consumable, 50));
        all.Add(Item(holder, "BeechSeeds", "$item_beechseeds", ItemDrop.ItemData.ItemType.Material, 100));
        all.Add(Item(holder, "Raspberry", "$item_raspberries", ItemDrop.ItemData.ItemType.Consumable, 50));
        all.Add(Item(holder, "Blueberries", "$item_blueberries", ItemDrop.ItemData.ItemType.Consumable, 50));
        all.Add(Item(holder, "Cloudberry", "$item_cloudberries", ItemDrop.ItemData.ItemType.Consumable, 50));
        all.Add(Item(holder, "Lingonberry", "$item_lingonberries", ItemDrop.ItemData.ItemType.Consumable, 50));
        all.Add(Item(holder, "Mushroom", "$item_mushroomcommon", ItemDrop.ItemData.ItemType.Consumable, 50));
        all.Add(Item(holder, "MushroomYellow", "$item_mushroomyellow", ItemDrop.ItemData.ItemType.Consumable, 50));
        all.Add(Item(holder, "MushroomBlue", "$item_mushroomblue", ItemDrop.ItemData.ItemType.Material, 50));
        all.Add(Item(holder, "SmokePuff", "$item_smokepuff", ItemDrop.ItemData.ItemType.Material, 50));
        all.Add(Item(holder, "Thistle", "$item_thistle", ItemDrop.ItemData.ItemType.Material, 50));
        all.Add(Item(holder, "Dandelion", "$item_dandelion", ItemDrop.ItemData.ItemType.Material, 50));
        all.Add(Item(holder, "Fiddleheadfern", "$item_fiddleheadfern", ItemDrop.ItemData.ItemType.Material, 50));

        // Tools and their piece tables.
        PieceTable hammerTable = Table(holder, HammerTableName, true);
        PieceTable cultivatorTable = Table(holder, CultivatorTableName, false);
        all.Add(Tool(holder, "Hammer", "$item_hammer", "swing_hammer", hammerTable));
        all.Add(Tool(holder, "Cultivator", "$item_cultivator", "swing_hoe", cultivatorTable));

        // Hammer pieces.
        GameObject workbench = BuildPiece(holder, "piece_workbench", "$piece_workbench",
            new Vector3(2f, 1f, 1f), 1000f, vfxPlace, Req("Wood", 10));
        CraftingStation station = workbench.AddComponent<CraftingStation>();
        station.m_name = "$piece_workbench";
        station.m_rangeBuild = 20f;

        GameObject extension = BuildPiece(holder, "piece_workbench_ext1", "$piece_workbench_ext1",
            new Vector3(1f, 1f, 1f), 400f, vfxPlace, Req("Wood", 10));
        StationExtension ext = extension.AddComponent<StationExtension>();
        ext.m_craftingStation = station;
        ext.m_maxStationDistance = 5f;
        ext.m_connectionPrefab = connection;
        ext.m_connectionOffset = new Vector3(0f, 1f, 0f);

        GameObject chest = BuildPiece(holder, "piece_chest_wood", "$piece_chest_wood",
            new Vector3(1.5f, 1f, 1f), 200f, vfxPlace, Req("Wood", 10));
        Container container = chest.AddComponent<Container>();
        container.m_name = "$piece_chest_wood";
        container.m_width = 5;
        container.m_height = 2;

        GameObject pole = BuildPiece(holder, "wood_pole2", "$piece_woodpole2",
            new Vector3(0.2f, 2f, 0.2f), 100f, vfxPlace, Req("Wood", 2));

        // The game's hammer table lists far more pieces; only these four can be built with this
        // one.
        hammerTable.m_pieces.AddRange(new[] { workbench, extension, chest, pole });
        all.AddRange(new[] { workbench, extension, chest, pole });

        // Grown crops (one-shot pickables) and trees.
        GameObject carrot = CropPickable(holder, "Pickable_Carrot", "Carrot", 1, false);
        GameObject seedCarrot = CropPickable(holder, "Pickable_SeedCarrot", "CarrotSeeds", 3, false);
        GameObject turnip = CropPickable(holder, "Pickable_Turnip", "Turnip", 1, false);
        GameObject seedTurnip = CropPickable(holder, "Pickable_SeedTurnip", "TurnipSeeds", 3, false);
        GameObject barley = CropPickable(holder, "Pickable_Barley", "Barley", 2, false);
        GameObject magecap = CropPickable(holder, "Pickable_Mushroom_Magecap", "MushroomMagecap", 3, true);
        // The game's grown beech is a tree that can be chopped, with health and drops. This one is
        // only a net view, a trunk collider and an empty visual.
        GameObject beech = New(holder, "Beech1", "static_solid");
        AddNetView(beech);
        CapsuleCollider trunk = beech.AddComponent<CapsuleCollider>();
        trunk.radius = 0.5f;
        trunk.height = 8f;
        trunk.center = new Vector3(0f, 4f, 0f);
        AddVisual(beech, "visual", new Vector3(1f, 10f, 1f), s_plantMaterial);
        all.AddRange(new[] { carrot, seedCarrot, turnip, seedTurnip, barley, magecap, beech });

        // Cultivator saplings.
        // Root crops take the cold and hot lands too, where only heat and cold (a shield) stop them.
        Heightmap.Biome crops = Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains | Heightmap.Biome.Mistlands
            | Heightmap.Biome.Mountain | Heightmap.Biome.AshLands | Heightmap.Biome.DeepNorth;
        GameObject saplingCarrot = Sapling(holder, "sapling_carrot", "$piece_sapling_carrot", "CarrotSeeds", carrot, crops, 4000f, 5000f, 0.5f, true, vfxPlace, vfxGrow);
        GameObject saplingSeedCarrot = Sapling(holder, "sapling_seedcarrot", "$piece_sapling_seedcarrot", "Carrot", seedCarrot, crops, 4000f, 5000f, 0.5f, true, vfxPlace, vfxGrow);
        GameObject saplingTurnip = Sapling(holder, "sapling_turnip", "$piece_sapling_turnip", "TurnipSeeds", turnip, crops, 4000f, 5000f, 0.5f, true, vfxPlace, vfxGrow);
        GameObject saplingSeedTurnip = Sapling(holder, "sapling_seedturnip", "$piece_sapling_seedturnip", "Turnip", seedTurnip, crops, 4000f, 5000f, 0.5f, true, vfxPlace, vfxGrow);
        GameObject saplingBarley = Sapling(holder, "sapling_barley", "$piece_sapling_barley", "Barley", barley, Heightmap.Biome.Plains, 4000f, 5000f, 0.5f, true, vfxPlace, vfxGrow);
        GameObject saplingMagecap = Sapling(holder, "sapling_magecap", "$piece_sapling_magecap", "MushroomMagecap", magecap, Heightmap.Biome.Mistlands, 4000f, 5000f, 0.5f, true, vfxPlace, vfxGrow);
        GameObject saplingBeech = Sapling(holder, "Beech_Sapling", "$prop_beech_sapling", "BeechSeeds", beech, Heightmap.Biome.Meadows, 3000f, 5000f, 2f, false, vfxPlace, vfxGrow);
        Plant beechPlant = saplingBeech.GetComponent<Plant>();
        beechPlant.m_minScale = 0.7f;
        beechPlant.m_maxScale = 1.3f;
        GameObject[] saplings = { saplingCarrot, saplingSeedCarrot, saplingTurnip, saplingSeedTurnip, saplingBarley, saplingMagecap, saplingBeech };
        // The game's cultivator table also holds ground tools such as cultivate and path. This one
        // only places the saplings.
        cultivatorTable.m_pieces.AddRange(saplings);
        all.AddRange(saplings);

        // Wild pickables: bushes keep standing and hide their berries, the small plants hide
        // entirely; all regrow. A stone lying around is picked once.
        all.Add(Bush(holder, "RaspberryBush", "Raspberry", 300f, vfxPick));
        all.Add(Bush(holder, "BlueberryBush", "Blueberries", 300f, vfxPick));
        all.Add(Bush(holder, "CloudberryBush", "Cloudberry", 300f, vfxPick));
        all.Add(Bush(holder, "LingonberryBush", "Lingonberry", 300f, vfxPick));
        all.Add(SmallPlant(holder, "Pickable_Mushroom", "Mushroom", 240f, vfxPick));
        all.Add(SmallPlant(holder, "Pickable_Mushroom_yellow", "MushroomYellow", 240f, vfxPick));
        all.Add(SmallPlant(holder, "Pickable_Mushroom_blue", "MushroomBlue", 240f, vfxPick));
        all.Add(SmallPlant(holder, "Pickable_SmokePuff", "SmokePuff", 240f, vfxPick));
        all.Add(SmallPlant(holder, "Pickable_Thistle", "Thistle", 240f, vfxPick));
        all.Add(SmallPlant(holder, "Pickable_Dandelion", "Dandelion", 240f, vfxPick));
        all.Add(SmallPlant(holder, "Pickable_Fiddlehead", "Fiddleheadfern", 240f, vfxPick));
        GameObject stone = New(holder, "Pickable_Stone", "piece_nonsolid");
        AddNetView(stone);
        SphereCollider stoneCollider = stone.AddComponent<SphereCollider>();
        stoneCollider.radius = 0.25f;
        stoneCollider.center = new Vector3(0f, 0.15f, 0f);
        AddVisual(stone, "visual", new Vector3(0.3f, 0.2f, 0.3f), s_pieceMaterial);
        Pickable stonePickable = stone.AddComponent<Pickable>();
        stonePickable.m_itemPrefab = s_items["Stone"];
        stonePickable.m_amount = 1;
        stonePickable.m_pickEffector = Effects(vfxPick);
        all.Add(stone);

        // A ward and a no-build site (spawned with the console).
        GameObject ward = BuildPiece(holder, "guard_stone", "$piece_guardstone",
            new Vector3(0.5f, 1.5f, 0.5f), 1000f, vfxPlace, Req("Wood", 5));
        PrivateArea area = ward.AddComponent<PrivateArea>();
        area.m_name = "$piece_guardstone";
        area.m_radius = 32f;
        all.Add(ward);
        // This holds only a Location with a no-build radius. The game's trader location also holds
        // the trader and its buildings.
        GameObject vendor = New(holder, "Vendor_BlackForest", "Default");
        AddNetView(vendor);
        Location location = vendor.AddComponent<Location>();
        location.m_noBuild = true;
        location.m_exteriorRadius = 20f;
        all.Add(vendor);

        // The zone's terrain compiler.
        GameObject compiler = New(holder, "_TerrainCompiler", "Default");
        AddNetView(compiler);
        compiler.AddComponent<TerrainComp>();
        all.Add(compiler);

        // The player.
        GameObject player = New(holder, "Player", "character");
        ZNetView playerView = AddNetView(player);
        playerView.m_persistent = false;
        player.AddComponent<ZSyncAnimation>();
        CapsuleCollider body = player.AddComponent<CapsuleCollider>();
        body.radius = 0.4f;
        body.height = 1.8f;
        body.center = new Vector3(0f, 0.9f, 0f);
        GameObject eye = new GameObject("EyePos");
        eye.transform.SetParent(player.transform, false);
        eye.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        Player playerComponent = player.AddComponent<Player>();
        playerComponent.m_name = "$player";
        playerComponent.m_eye = eye.transform;
        playerComponent.m_removeEffects = Effects(vfxRemove);
        player.AddComponent<PlayerController>();
        all.Add(player);

        return all;
    }

    // The game's console on the given object (its Awake registers the console commands).
    public static Console CreateConsole(GameObject root)
    {
        return root.GetComponent<Console>() ?? root.AddComponent<Console>();
    }

    // ---- builders ----

    private static Material MakeMaterial(string name, string shaderName)
    {
        Material material = new Material(Shader.Find(shaderName));
        material.name = name;
        return material;
    }

    private static GameObject New(Transform holder, string name, string layer)
    {
        // Parented first, so components added below wait for an active instance.
        GameObject go = new GameObject(name);
        go.transform.SetParent(holder, false);
        go.layer = LayerMask.NameToLayer(layer);
        return go;
    }

    private static ZNetView AddNetView(GameObject go)
    {
        ZNetView nview = go.AddComponent<ZNetView>();
        nview.m_persistent = true;
        return nview;
    }

    private static GameObject AddVisual(GameObject parent, string name, Vector3 size, Material material)
    {
        GameObject visual = new GameObject(name);
        visual.transform.SetParent(parent.transform, false);
        visual.layer = parent.layer;
        visual.transform.localPosition = new Vector3(0f, size.y * 0.5f, 0f);
        visual.transform.localScale = size;
        // A new Mesh has no vertices, so this visual draws nothing, where the game's prefabs carry
        // real models.
        visual.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
        visual.AddComponent<MeshRenderer>().sharedMaterial = material;
        return visual;
    }

    private static GameObject Effect(Transform holder, string name, float timeout)
    {
        GameObject go = New(holder, name, "Default");
        // The game's effect prefabs carry particles and sounds; these only remove themselves after
        // the timeout.
        go.AddComponent<TimedDestruction>().m_timeout = timeout;
        return go;
    }

    private static EffectList Effects(params GameObject[] prefabs)
    {
        EffectList list = new EffectList();
        list.m_effectPrefabs = new EffectList.EffectData[prefabs.Length];
        for (int i = 0; i < prefabs.Length; i++)
        {
            list.m_effectPrefabs[i] = new EffectList.EffectData { m_prefab = prefabs[i] };
        }
        return list;
    }

    private static GameObject Item(Transform holder, string name, string token, ItemDrop.ItemData.ItemType type, int maxStack)
    {
        GameObject go = New(holder, name, "item");
        AddNetView(go);
        SphereCollider collider = go.AddComponent<SphereCollider>();
        collider.radius = 0.2f;
        AddVisual(go, "visual", new Vector3(0.2f, 0.2f, 0.2f), s_plantMaterial);
        // Only the name, type, stack size and icon are set, so foods here have no food values or
        // weight, unlike the game's items.
        ItemDrop drop = go.AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_name = token;
        drop.m_itemData.m_shared.m_itemType = type;
        drop.m_itemData.m_shared.m_maxStackSize = maxStack;
        drop.m_itemData.m_shared.m_icons = new[] { MakeIcon(name) };
        drop.m_itemData.m_dropPrefab = go;
        s_items[name] = go;
        Items.Add(go);
        return go;
    }

    private static Sprite MakeIcon(string name)
    {
        // A blank 64 by 64 texture stands in for the game's drawn item and piece icons.
        Texture2D texture = new Texture2D(64, 64);
        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    private static GameObject Tool(Transform holder, string name, string token, string animation, PieceTable table)
    {
        GameObject go = Item(holder, name, token, ItemDrop.ItemData.ItemType.Tool, 1);
        ItemDrop.SharedData shared = go.GetComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_buildPieces = table;
        shared.m_useDurability = true;
        shared.m_maxDurability = 100f;
        shared.m_useDurabilityDrain = 1f;
        shared.m_attack.m_attackAnimation = animation;
        shared.m_attack.m_attackStamina = 5f;
        return go;
    }

    private static PieceTable Table(Transform holder, string name, bool canRemove)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(holder, false);
        PieceTable table = go.AddComponent<PieceTable>();
        table.m_canRemovePieces = canRemove;
        return table;
    }

    private static Piece.Requirement Req(string item, int amount)
    {
        return new Piece.Requirement { m_resItem = s_items[item].GetComponent<ItemDrop>(), m_amount = amount, m_recover = true };
    }

    private static GameObject BuildPiece(Transform holder, string name, string token, Vector3 size,
        float health, GameObject placeEffect, params Piece.Requirement[] cost)
    {
        GameObject go = New(holder, name, "piece");
        AddNetView(go);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.center = new Vector3(0f, size.y * 0.5f, 0f);
        GameObject visual = AddVisual(go, "new", size, s_pieceMaterial);
        Piece piece = go.AddComponent<Piece>();
        piece.m_name = token;
        piece.m_resources = cost;
        piece.m_icon = MakeIcon(name);
        piece.m_placeEffect = Effects(placeEffect);
        WearNTear wear = go.AddComponent<WearNTear>();
        wear.m_health = health;
        wear.m_new = visual;
        wear.m_destroyedEffect = Effects(placeEffect);
        return go;
    }

    private static GameObject CropPickable(Transform holder, string name, string item, int amount, bool colliderInVisual)
    {
        GameObject go = New(holder, name, "piece_nonsolid");
        AddNetView(go);
        GameObject visual = AddVisual(go, "visual", new Vector3(0.3f, 0.5f, 0.3f), s_plantMaterial);
        // A mushroom's collider sits inside its model; a root crop's on the root.
        SphereCollider collider = (colliderInVisual ? visual : go).AddComponent<SphereCollider>();
        collider.radius = colliderInVisual ? 0.6f : 0.3f;
        collider.center = colliderInVisual ? Vector3.zero : new Vector3(0f, 0.25f, 0f);
        Pickable pickable = go.AddComponent<Pickable>();
        pickable.m_itemPrefab = s_items[item];
        pickable.m_amount = amount;
        pickable.m_harvestable = true;
        pickable.m_respawnTimeMinutes = 0f;
        return go;
    }

    private static GameObject Sapling(Transform holder, string name, string token, string seed, GameObject grown, Heightmap.Biome biome,
        float growTime, float growTimeMax, float growRadius, bool cultivated, GameObject placeEffect, GameObject growEffect)
    {
        GameObject go = New(holder, name, "piece_nonsolid");
        AddNetView(go);
        SphereCollider collider = go.AddComponent<SphereCollider>();
        collider.radius = 0.2f;
        collider.center = new Vector3(0f, 0.2f, 0f);
        GameObject healthy = AddVisual(go, "healthy", new Vector3(0.2f, 0.3f, 0.2f), s_plantMaterial);
        GameObject unhealthy = AddVisual(go, "unhealthy", new Vector3(0.2f, 0.2f, 0.2f), s_plantMaterial);
        unhealthy.SetActive(false);
        Piece piece = go.AddComponent<Piece>();
        piece.m_name = token;
        piece.m_resources = new[] { Req(seed, 1) };
        piece.m_icon = MakeIcon(name);
        piece.m_groundOnly = true;
        piece.m_cultivatedGroundOnly = cultivated;
        piece.m_clipGround = true;
        piece.m_noInWater = true;
        piece.m_notOnWood = true;
        piece.m_placeEffect = Effects(placeEffect);
        Plant plant = go.AddComponent<Plant>();
        plant.m_name = token;
        plant.m_growTime = growTime;
        plant.m_growTimeMax = growTimeMax;
        plant.m_growRadius = growRadius;
        plant.m_grownPrefabs = new[] { grown };
        plant.m_biome = biome;
        plant.m_needCultivatedGround = cultivated;
        plant.m_healthy = healthy;
        plant.m_unhealthy = unhealthy;
        plant.m_growEffect = Effects(growEffect);
        return go;
    }

    private static GameObject Bush(Transform holder, string name, string item, float respawnMinutes, GameObject pickEffect)
    {
        GameObject go = New(holder, name, "piece_nonsolid");
        AddNetView(go);
        CapsuleCollider collider = go.AddComponent<CapsuleCollider>();
        collider.radius = 0.5f;
        collider.height = 1.2f;
        collider.center = new Vector3(0f, 0.6f, 0f);
        AddVisual(go, "bush", new Vector3(1f, 1.2f, 1f), s_plantMaterial);
        GameObject berries = AddVisual(go, "berries", new Vector3(0.8f, 0.8f, 0.8f), s_plantMaterial);
        Pickable pickable = go.AddComponent<Pickable>();
        pickable.m_itemPrefab = s_items[item];
        pickable.m_amount = 1;
        pickable.m_respawnTimeMinutes = respawnMinutes;
        pickable.m_hideWhenPicked = berries;
        pickable.m_pickEffector = pickEffect != null ? Effects(pickEffect) : new EffectList();
        return go;
    }

    private static GameObject SmallPlant(Transform holder, string name, string item, float respawnMinutes, GameObject pickEffect)
    {
        GameObject go = New(holder, name, "piece_nonsolid");
        AddNetView(go);
        GameObject visual = AddVisual(go, "visual", new Vector3(0.3f, 0.3f, 0.3f), s_plantMaterial);
        SphereCollider collider = visual.AddComponent<SphereCollider>();
        collider.radius = 0.5f;
        Pickable pickable = go.AddComponent<Pickable>();
        pickable.m_itemPrefab = s_items[item];
        pickable.m_amount = 1;
        pickable.m_respawnTimeMinutes = respawnMinutes;
        pickable.m_hideWhenPicked = visual;
        pickable.m_pickEffector = Effects(pickEffect);
        return go;
    }
}
