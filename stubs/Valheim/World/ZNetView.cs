// Stand-in for Valheim's ZNetView (game assembly): ties a GameObject instance to its ZDO.
// Awake takes the ZDO ZNetScene is creating an instance for, or - for a networked prefab
// instantiated in the world - creates a new ZDO owned by this session (prefab hash of its name).
// RPCs are registered by stable hash in m_functions and invoked through ZRoutedRpc on the ZDO's
// owner (or a given target).
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;

    /// <summary>The ZDO the next waking ZNetView takes (set by ZNetScene while it creates an instance).</summary>
    public static ZDO m_initZDO;

    public bool m_persistent = true;
    public ZDO m_zdo;
    public Dictionary<int, RoutedMethodBase> m_functions = new Dictionary<int, RoutedMethodBase>();

    public void Awake()
    {
        if (m_initZDO != null)
        {
            m_zdo = m_initZDO;
            m_initZDO = null;
        }
        else if (ZDOMan.instance != null)
        {
            m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, Utils.GetPrefabName(gameObject).GetStableHashCode());
            m_zdo.Persistent = m_persistent;
            m_zdo.SetRotation(transform.rotation);
        }
        if (m_zdo != null && ZNetScene.instance != null)
        {
            ZNetScene.instance.AddInstance(m_zdo, this);
        }
    }

    public void OnDestroy()
    {
        if (ZNetScene.instance != null) ZNetScene.instance.RemoveInstance(this);
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null && m_zdo.IsValid();
    public bool IsOwner() => IsValid() && m_zdo.IsOwner();
    public bool HasOwner() => IsValid() && m_zdo.HasOwner();

    public void ClaimOwnership()
    {
        if (!IsValid() || IsOwner()) return;
        m_zdo.SetOwner(ZDOMan.GetSessionID());
    }

    /// <summary>Drops the ZDO without destroying it (the instance stops being networked).</summary>
    public void ResetZDO() => m_zdo = null;

    public void Register<T>(string name, Action<long, T> f) => m_functions[name.GetStableHashCode()] = new RoutedMethod<T>(f);

    /// <summary>Calls the method on the ZDO's owner (the server when nobody owns it).</summary>
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (!IsValid() || ZRoutedRpc.instance == null) return;
        long owner = m_zdo.HasOwner() ? m_zdo.GetOwner() : ZRoutedRpc.instance.GetServerPeerID();
        ZRoutedRpc.instance.InvokeRoutedRPC(owner, m_zdo.m_uid, method, parameters);
    }

    /// <summary>Calls the method on a given peer, or on Everybody.</summary>
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (!IsValid() || ZRoutedRpc.instance == null) return;
        ZRoutedRpc.instance.InvokeRoutedRPC(targetID, m_zdo.m_uid, method, parameters);
    }

    public void HandleRoutedRPC(long sender, int methodHash, ZPackage pkg)
    {
        if (m_functions.TryGetValue(methodHash, out RoutedMethodBase method))
            method.Invoke(sender, pkg);
    }
}
