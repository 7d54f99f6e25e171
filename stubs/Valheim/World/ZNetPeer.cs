// Stand-in for Valheim's ZNetPeer and ISocket (game assembly): a connected peer - uid, player
// name, host name (via its socket), character ZDO, reference position, ready flag. In the
// stand-in every peer is a simulated remote player (ZSimSocket) added by ZNet.AddPeer.
public partial interface ISocket
{
    string GetHostName();
    bool IsConnected();
    void Close();
}

/// <summary>The socket of a simulated remote peer: it only knows its host name and whether it is open.</summary>
public partial class ZSimSocket : ISocket
{
    public string m_hostName;
    public bool m_connected = true;

    public ZSimSocket(string hostName) { m_hostName = hostName; }

    public string GetHostName() => m_hostName;
    public bool IsConnected() => m_connected;
    public void Close() => m_connected = false;
}

public partial class ZNetPeer
{
    public long m_uid;
    public string m_playerName = "";
    public ISocket m_socket;
    public ZDOID m_characterID = ZDOID.None;
    public UnityEngine.Vector3 m_refPos;
    public bool m_server;
    public bool m_ready;

    public ZNetPeer(ISocket socket, bool server)
    {
        m_socket = socket;
        m_server = server;
    }

    public bool IsReady() => m_ready && m_socket != null && m_socket.IsConnected();
    public UnityEngine.Vector3 GetRefPos() => m_refPos;
}
