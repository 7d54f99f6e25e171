// Stand-in for Valheim's ZNet (game assembly): the network of the running world. The stand-in is
// always the server - a listen host with a local player, or dedicated without one - and its
// other players are simulated remote peers (host hooks AddPeer/MovePeer/RemovePeer). Net time
// (m_netTime, seconds) advances in UpdateNetTime only while a player is connected (the local
// player counts); the admin list holds host names. Each frame the server hands objects near a
// player to that player when their owner is not near (ZDOMan.HandOwnershipToPlayers).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ZNet : MonoBehaviour
{
    public static ZNet instance;

    public static World m_world;
    public static World World => m_world;

    public bool m_isServer = true;
    public bool m_shutdown;
    public double m_netTime;
    public ZDOMan m_zdoMan;
    public ZRoutedRpc m_routedRpc;
    public readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    public readonly HashSet<string> m_adminList = new HashSet<string>();

    public partial struct CrossNetworkUserInfo
    {
        public Splatform.PlatformUserID m_id;
    }

    public void Awake()
    {
        instance = this;
        if (m_world == null) m_world = new World();
        m_netTime = m_world.m_netTime;
        m_zdoMan = new ZDOMan(Utils.GenerateUID());
        m_routedRpc = new ZRoutedRpc(m_isServer);
    }

    /// <summary>Starts the session (the game's own start-up: the world clock is loaded).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        m_netTime = m_world.m_netTime;
        m_shutdown = false;
    }

    public void Update()
    {
        if (m_shutdown) return;
        UpdateNetTime(Time.deltaTime);
        if (m_world != null) m_world.m_netTime = m_netTime;
        if (IsServer() && ZoneSystem.instance != null) m_zdoMan?.HandOwnershipToPlayers(ZoneSystem.instance.m_activeArea);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateNetTime(float dt)
    {
        if (IsServer() && GetNrOfPlayers() > 0)
        {
            m_netTime += dt;
        }
    }

    /// <summary>Disconnects every peer and stops the session; the world keeps its clock.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Shutdown()
    {
        if (m_shutdown) return;
        foreach (ZNetPeer peer in new List<ZNetPeer>(m_peers))
        {
            Disconnect(peer);
        }
        if (m_world != null) m_world.m_netTime = m_netTime;
        m_shutdown = true;
    }

    public void OnDestroy()
    {
        if (instance != this) return;
        instance = null;
        if (ZDOMan.instance == m_zdoMan) ZDOMan.instance = null;
        if (ZRoutedRpc.instance == m_routedRpc) ZRoutedRpc.instance = null;
    }

    // ---- queries ----
    public bool IsServer() => m_isServer;

    public DateTime GetTime() => new DateTime(TimeSpan.FromSeconds(m_netTime).Ticks);

    public List<ZNetPeer> GetPeers() => m_peers;

    public ZNetPeer GetPeer(long uid)
    {
        foreach (ZNetPeer peer in m_peers)
            if (peer.m_uid == uid) return peer;
        return null;
    }

    public ZNetPeer GetPeerByPlayerName(string name)
    {
        foreach (ZNetPeer peer in m_peers)
            if (string.Equals(peer.m_playerName, name, StringComparison.OrdinalIgnoreCase)) return peer;
        return null;
    }

    /// <summary>The server's peer on a client; null on the server itself.</summary>
    public ZNetPeer GetServerPeer()
    {
        if (IsServer()) return null;
        foreach (ZNetPeer peer in m_peers)
            if (peer.m_server) return peer;
        return null;
    }

    /// <summary>Players connected: ready peers plus the local player.</summary>
    public int GetNrOfPlayers()
    {
        int count = 0;
        foreach (ZNetPeer peer in m_peers)
            if (peer.IsReady()) count++;
        if (Player.m_localPlayer != null) count++;
        return count;
    }

    public bool IsAdmin(string hostName) => m_adminList.Contains(hostName);

    /// <summary>The host always is; a client would need its host name on the admin list.</summary>
    public bool LocalPlayerIsAdminOrHost() => IsServer() || IsAdmin(GetLocalHostName());

    public string GetLocalHostName() => Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerName() : "";

    // ---- host hooks: simulated remote peers ----

    /// <summary>
    /// Connects a simulated remote player: a new uid, a character ZDO (prefab "Player", owned by
    /// the peer, with its player id) at pos, host name = name, on the admin list when admin.
    /// The server's config sync is sent to it.
    /// </summary>
    public static ZNetPeer AddPeer(string name, Vector3 pos, bool admin)
    {
        ZNet net = instance;
        if (net == null || net.m_zdoMan == null) return null;
        if (net.GetPeerByPlayerName(name) != null) return null;

        ZNetPeer peer = new ZNetPeer(new ZSimSocket(name), false)
        {
            m_uid = Utils.GenerateUID(),
            m_playerName = name,
            m_refPos = pos,
        };
        ZDOID charId = new ZDOID(peer.m_uid, 1u);
        ZDO character = net.m_zdoMan.CreateNewZDO(charId, pos, "Player".GetStableHashCode());
        character.SetOwnerInternal(peer.m_uid);
        character.Persistent = false;
        character.Set(ZDOVars.s_playerID, Utils.GenerateUID());
        character.Set(ZDOVars.s_playerName, name);
        peer.m_characterID = charId;
        if (admin) net.m_adminList.Add(name);

        net.m_peers.Add(peer);
        peer.m_ready = true;
        net.m_routedRpc.AddPeer(peer);
        ServerSync.ConfigSync.OnPeerJoined(peer.m_uid);
        return peer;
    }

    /// <summary>Moves a simulated peer (its reference position and its character).</summary>
    public static bool MovePeer(string name, Vector3 pos)
    {
        ZNetPeer peer = instance != null ? instance.GetPeerByPlayerName(name) : null;
        if (peer == null) return false;
        peer.m_refPos = pos;
        ZDO character = instance.m_zdoMan.GetZDO(peer.m_characterID);
        character?.SetPosition(pos);
        return true;
    }

    /// <summary>Disconnects a simulated peer; objects it owned keep it as their (now absent) owner.</summary>
    public static bool RemovePeer(string name)
    {
        ZNetPeer peer = instance != null ? instance.GetPeerByPlayerName(name) : null;
        if (peer == null) return false;
        instance.Disconnect(peer);
        return true;
    }

    public void Disconnect(ZNetPeer peer)
    {
        if (!m_peers.Contains(peer)) return;
        m_peers.Remove(peer);
        peer.m_ready = false;
        peer.m_socket?.Close();
        m_routedRpc?.RemovePeer(peer);
        ZDO character = m_zdoMan?.GetZDO(peer.m_characterID);
        if (character != null) m_zdoMan.HandleDestroyedZDO(character);
    }
}
