// Stand-in for Valheim's World (game assembly) plus the stand-in's world boot host hook.
// An instance is the running world's save data (name, net time, player history, global keys).
// The static World.Start(dedicated) boots the game as the game's scenes do: ObjectDB, ZNetScene
// (with ZoneSystem), ZNet, Game, the console, then the local player (listen host only), using the
// content from the Vanilla content builder. World.Quit() shuts it all down.
using System.Collections.Generic;
using UnityEngine;

public partial class World
{
    public string m_name = "Stand-in World";
    public double m_netTime = 3600.0;
    public List<ZNet.CrossNetworkUserInfo> m_playerHistory = new List<ZNet.CrossNetworkUserInfo>();

    public World() { }
    public World(string name) { m_name = name; }

    // ---- host hooks ----

    /// <summary>The running world's root objects, in creation order (destroyed by Quit).</summary>
    public static readonly List<GameObject> s_roots = new List<GameObject>();

    /// <summary>The holder of the vanilla prefabs (inactive, so their Awake waits).</summary>
    public static GameObject s_prefabHolder;

    /// <summary>The vanilla prefabs, made once per process (a restarted world reuses them).</summary>
    public static List<GameObject> s_prefabs;

    /// <summary>Where the local player starts.</summary>
    public static Vector3 s_spawnPoint = Vector3.zero;

    public static bool IsRunning => s_roots.Count > 0;

    /// <summary>
    /// Boots the world: ObjectDB, ZNetScene (+ ZoneSystem), ZNet (server; dedicated has no local
    /// player), Game, the console, and the local player at s_spawnPoint unless dedicated.
    /// </summary>
    public static void Start(bool dedicated)
    {
        if (IsRunning) Quit();

        if (s_prefabHolder == null)
        {
            s_prefabs = null;
            s_prefabHolder = new GameObject("_VanillaPrefabs");
            s_prefabHolder.SetActive(false);
            Object.DontDestroyOnLoad(s_prefabHolder);
        }
        if (s_prefabs == null) s_prefabs = Vanilla.CreatePrefabs(s_prefabHolder.transform);
        List<GameObject> prefabs = s_prefabs;

        // ObjectDB: its items are set before it wakes.
        GameObject objectDB = NewRoot("_ObjectDB", false);
        ObjectDB db = objectDB.AddComponent<ObjectDB>();
        db.m_items = new List<GameObject>(Vanilla.Items);
        objectDB.SetActive(true);

        // ZNetScene with the zone system: the prefab list is set before it wakes.
        GameObject netScene = NewRoot("_NetScene", false);
        netScene.AddComponent<ZoneSystem>();
        ZNetScene scene = netScene.AddComponent<ZNetScene>();
        scene.m_prefabs = new List<GameObject>(prefabs);
        netScene.SetActive(true);

        // ZNet: server, dedicated or listen host.
        ZNet.s_startDedicated = dedicated;
        GameObject znet = NewRoot("_ZNet", false);
        znet.AddComponent<ZNet>();
        znet.SetActive(true);

        NewRoot("_Game", true).AddComponent<Game>();

        Vanilla.CreateConsole(NewRoot("_Console", true));

        if (!dedicated)
        {
            GameObject playerPrefab = scene.GetPrefab("Player");
            if (playerPrefab != null)
            {
                GameObject player = Object.Instantiate(playerPrefab, s_spawnPoint, Quaternion.identity);
                s_roots.Add(player);
            }
            else
            {
                Debug.LogError("World.Start: no 'Player' prefab in ZNetScene - starting without a local player.");
            }
        }
    }

    /// <summary>Shuts the network down and destroys every object the world created.</summary>
    public static void Quit()
    {
        if (ZNet.instance != null) ZNet.instance.Shutdown();
        for (int i = s_roots.Count - 1; i >= 0; i--)
        {
            if (s_roots[i] != null) Object.Destroy(s_roots[i]);
        }
        s_roots.Clear();
        ZNetScene.instance?.DestroyAllInstances();
    }

    private static GameObject NewRoot(string name, bool active)
    {
        GameObject go = new GameObject(name);
        if (!active) go.SetActive(false);
        Object.DontDestroyOnLoad(go);
        s_roots.Add(go);
        return go;
    }
}
