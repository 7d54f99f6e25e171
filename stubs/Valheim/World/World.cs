// Stand-in for Valheim's World (game assembly) plus the stand-in's world boot host hook.
// An instance is the running world's save data (net time, player history).
// The static World.Start(dedicated) boots the game as the game's scenes do: ObjectDB, ZNetScene
// (with ZoneSystem), ZNet, Game, the console, then the local player (listen host only), using the
// content from the Vanilla content builder. World.Quit() shuts it all down.
using System.Collections.Generic;
using UnityEngine;

public partial class World
{
    public double m_netTime = 3600.0;
    public List<ZNet.CrossNetworkUserInfo> m_playerHistory = new List<ZNet.CrossNetworkUserInfo>();

    // ---- host hooks ----

    /// <summary>The running world's root objects, in creation order (destroyed by Quit).</summary>
    public static readonly List<GameObject> s_roots = new List<GameObject>();

    /// <summary>The holder of the vanilla prefabs (inactive, so their Awake waits).</summary>
    public static GameObject s_prefabHolder;

    /// <summary>
    /// Boots the world: ObjectDB, ZNetScene (+ ZoneSystem), ZNet (server; dedicated has no local
    /// player), Game, the console, and the local player at the origin unless dedicated.
    /// </summary>
    public static void Start(bool dedicated)
    {
        s_prefabHolder = new GameObject("_VanillaPrefabs");
        s_prefabHolder.SetActive(false);
        Object.DontDestroyOnLoad(s_prefabHolder);
        List<GameObject> prefabs = Vanilla.CreatePrefabs(s_prefabHolder.transform);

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

        GameObject znet = NewRoot("_ZNet", false);
        znet.AddComponent<ZNet>();
        znet.SetActive(true);

        NewRoot("_Game", true).AddComponent<Game>();

        Vanilla.CreateConsole(NewRoot("_Console", true));

        if (!dedicated)
        {
            s_roots.Add(Object.Instantiate(scene.GetPrefab("Player"), Vector3.zero, Quaternion.identity));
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
