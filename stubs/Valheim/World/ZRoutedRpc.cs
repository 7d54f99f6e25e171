// Stand-in for Valheim's ZRoutedRpc, ZRpc argument (de)serialization and the RoutedMethod
// handlers (game assembly). Handlers are registered by name (kept by stable hash) with 1-2 typed
// arguments after the sender's uid. Every call's arguments are written to a ZPackage and read
// back typed by the receiver, as on the wire. Targets: Everybody (0), the server, a peer uid, or
// an object (ZDOID) handled by that instance's ZNetView. The stand-in is the server: calls to
// itself run at once with its own session id as sender; calls to a simulated remote peer are
// not run - SentToRemote is raised with a readable line ("bob <- Method (args)").
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public partial interface RoutedMethodBase
{
    void Invoke(long sender, ZPackage pkg);
}

public partial class RoutedMethod<T> : RoutedMethodBase
{
    public Action<long, T> m_action;
    public RoutedMethod(Action<long, T> action) { m_action = action; }
    public void Invoke(long sender, ZPackage pkg) => m_action(sender, (T)ZRpc.Deserialize(typeof(T), pkg));
}

public partial class RoutedMethod<T, U> : RoutedMethodBase
{
    public Action<long, T, U> m_action;
    public RoutedMethod(Action<long, T, U> action) { m_action = action; }

    public void Invoke(long sender, ZPackage pkg)
    {
        T a = (T)ZRpc.Deserialize(typeof(T), pkg);
        U b = (U)ZRpc.Deserialize(typeof(U), pkg);
        m_action(sender, a, b);
    }
}

/// <summary>Writes call arguments into a package and reads them back by type.</summary>
public static partial class ZRpc
{
    public static void Serialize(object[] parameters, ZPackage pkg)
    {
        foreach (object p in parameters ?? Array.Empty<object>())
        {
            switch (p)
            {
                case int v: pkg.Write(v); break;
                case bool v: pkg.Write(v); break;
                case string v: pkg.Write(v); break;
                case ZPackage v: pkg.Write(v); break;
            }
        }
    }

    public static object Deserialize(Type t, ZPackage pkg)
    {
        if (t == typeof(int)) return pkg.ReadInt();
        if (t == typeof(bool)) return pkg.ReadBool();
        if (t == typeof(string)) return pkg.ReadString();
        return pkg.ReadPackage();
    }

    /// <summary>A short readable form of call arguments for the log line of a remote call.</summary>
    public static string Describe(object[] parameters)
    {
        StringBuilder sb = new StringBuilder();
        foreach (object p in parameters ?? Array.Empty<object>())
        {
            if (sb.Length > 0) sb.Append(", ");
            switch (p)
            {
                case string s: sb.Append('"').Append(s).Append('"'); break;
                case ZPackage pkg: sb.Append("package ").Append(pkg.Size()).Append(" bytes"); break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                default: sb.Append(p); break;
            }
        }
        return sb.ToString();
    }
}

public partial class ZRoutedRpc
{
    public const long Everybody = 0L;

    public static ZRoutedRpc instance;

    /// <summary>Raised for each call sent to a simulated remote peer: "name <- Method (args)".</summary>
    public static event Action<string> SentToRemote;

    public bool m_server;
    public long m_id;
    public readonly Dictionary<int, RoutedMethodBase> m_functions = new Dictionary<int, RoutedMethodBase>();
    public readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();

    public ZRoutedRpc(bool server)
    {
        m_server = server;
        m_id = ZDOMan.GetSessionID();
        instance = this;
    }

    public void AddPeer(ZNetPeer peer)
    {
        if (!m_peers.Contains(peer)) m_peers.Add(peer);
    }

    public void RemovePeer(ZNetPeer peer) => m_peers.Remove(peer);

    public void Register<T>(string name, Action<long, T> f) => m_functions[name.GetStableHashCode()] = new RoutedMethod<T>(f);
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name.GetStableHashCode()] = new RoutedMethod<T, U>(f);

    /// <summary>Calls a routed method on the server.</summary>
    public void InvokeRoutedRPC(string methodName, params object[] parameters)
    {
        InvokeRoutedRPC(GetServerPeerID(), methodName, parameters);
    }

    /// <summary>Calls a routed method on a peer, the server, or Everybody.</summary>
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        InvokeRoutedRPC(targetPeerID, ZDOID.None, methodName, parameters);
    }

    /// <summary>Calls a method on a peer; with a ZDOID it runs on that object's ZNetView.</summary>
    public void InvokeRoutedRPC(long targetPeerID, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        ZPackage args = new ZPackage();
        ZRpc.Serialize(parameters, args);
        byte[] data = args.GetArray();
        int hash = methodName.GetStableHashCode();

        if (targetPeerID == Everybody)
        {
            HandleLocal(m_id, targetZDO, hash, data);
            foreach (ZNetPeer peer in new List<ZNetPeer>(m_peers))
                SendToRemote(peer, targetZDO, methodName, parameters);
            return;
        }
        if (targetPeerID == m_id)
        {
            HandleLocal(m_id, targetZDO, hash, data);
            return;
        }
        foreach (ZNetPeer peer in m_peers)
        {
            if (peer.m_uid == targetPeerID)
            {
                SendToRemote(peer, targetZDO, methodName, parameters);
                return;
            }
        }
    }

    /// <summary>The server's uid: this session on the server, else the server peer's.</summary>
    public long GetServerPeerID()
    {
        if (m_server) return m_id;
        ZNetPeer server = ZNet.instance != null ? ZNet.instance.GetServerPeer() : null;
        return server != null ? server.m_uid : m_id;
    }

    public void HandleLocal(long sender, ZDOID targetZDO, int methodHash, byte[] data)
    {
        ZPackage pkg = new ZPackage(data);
        if (targetZDO.IsNone())
        {
            if (m_functions.TryGetValue(methodHash, out RoutedMethodBase method))
                method.Invoke(sender, pkg);
            return;
        }
        GameObject go = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(targetZDO) : null;
        ZNetView nview = go != null ? go.GetComponent<ZNetView>() : null;
        if (nview != null) nview.HandleRoutedRPC(sender, methodHash, pkg);
    }

    private static void SendToRemote(ZNetPeer peer, ZDOID targetZDO, string methodName, object[] parameters)
    {
        string on = targetZDO.IsNone() ? "" : " on " + targetZDO;
        SentToRemote?.Invoke(peer.m_playerName + " <- " + methodName + on + " (" + ZRpc.Describe(parameters) + ")");
    }
}
