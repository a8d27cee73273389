// Stand-in for the game's network (ZNet, ZNetPeer, ZRpc, ZPackage, ZNetView, ZDO): one process holds every peer's
// copy of an object, and peers talk over in-memory socket pairs. No real network.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    private static ConnectionStatus m_connectionStatus = ConnectionStatus.None;

    public static ZNet instance;
    public bool m_isServer;
    public readonly List<ZNetPeer> m_peers = new();

    public enum ConnectionStatus
    {
        None,
        Connecting,
        Connected,
        ErrorVersion
    }

    public void Awake() => instance = this;

    public bool IsServer() => m_isServer;

    public static ConnectionStatus GetConnectionStatus() => m_connectionStatus;

    /// A new peer: the game's own calls are registered on it; a server tells a client why it is refused with "Error".
    public void OnNewConnection(ZNetPeer peer)
    {
        m_peers.Add(peer);
        peer.m_rpc.Register<int>("Error", RPC_Error);
        if (!m_isServer) m_connectionStatus = ConnectionStatus.Connecting;
    }

    private void RPC_Error(ZRpc rpc, int error) => m_connectionStatus = (ConnectionStatus)error;

    public void Disconnect(ZNetPeer peer) => m_peers.Remove(peer);
}

public class ZNetPeer
{
    public ZRpc m_rpc;

    public ZNetPeer(ISocket socket) => m_rpc = new ZRpc(socket);
}

public interface ISocket
{
    string GetHostName();
    void Send(ZPackage pkg);
    ZPackage Recv();
}

/// One end of an in-memory socket pair: what one end sends, the other receives.
public class MemorySocket : ISocket
{
    private readonly Queue<ZPackage> m_received = new();
    private readonly string m_hostName;
    private MemorySocket m_other;

    private MemorySocket(string hostName) => m_hostName = hostName;

    public static (MemorySocket, MemorySocket) CreatePair(string hostA, string hostB)
    {
        MemorySocket a = new(hostA), b = new(hostB);
        (a.m_other, b.m_other) = (b, a);
        return (a, b);
    }

    public string GetHostName() => m_hostName;
    public void Send(ZPackage pkg) => m_other.m_received.Enqueue(pkg);
    public ZPackage Recv() => m_received.TryDequeue(out var pkg) ? pkg : null;
}

/// Calls by name over a socket: Invoke sends one, Update hands each one received to the handler registered under its name.
public class ZRpc
{
    private readonly Dictionary<string, Action<ZRpc, ZPackage>> m_functions = new();
    public ISocket m_socket;

    public ZRpc(ISocket socket) => m_socket = socket;

    public void Register<T>(string name, Action<ZRpc, T> f) => m_functions[name] = (rpc, pkg) => f(rpc, (T)pkg.Read());

    public void Invoke(string method, params object[] parameters)
    {
        var pkg = new ZPackage();
        pkg.Write(method);
        foreach (var parameter in parameters) pkg.m_values.Add(parameter);
        m_socket.Send(pkg);
    }

    public void Update()
    {
        while (m_socket.Recv() is { } pkg)
            if (m_functions.TryGetValue(pkg.ReadString(), out var function)) function(this, pkg);
    }
}

/// Values written and read in order.
public class ZPackage
{
    internal readonly List<object> m_values = new();
    private int m_pos;

    public void Write(string data) => m_values.Add(data);
    public string ReadString() => (string)Read();
    internal object Read() => m_values[m_pos++];
}

/// The local peer: the one whose calls these are and who owns the objects it creates.
public static class ZDOMan
{
    public static long s_sessionID = 1;
}

public readonly record struct ZDOID(long UserID, uint ID);

public class ZDO
{
    private readonly Dictionary<string, object> m_values = new();
    public ZDOID m_uid;
    public long m_owner;

    public void Set(string name, string value) => m_values[name] = value;
    public void Set(string name, long value) => m_values[name] = value;
    public long GetLong(string name, long defaultValue = 0) => m_values.GetValueOrDefault(name) as long? ?? defaultValue;
    public string GetString(string name, string defaultValue = "") => m_values.GetValueOrDefault(name) as string ?? defaultValue;
}

/// Gives its object a ZDO owned by the local peer; InvokeRPC runs the handler registered on this view, sent by the local peer.
public class ZNetView : MonoBehaviour
{
    private static uint s_nextID;
    private readonly Dictionary<string, Action<long, object[]>> m_functions = new();
    private ZDO m_zdo;

    public static long Everybody = 0;

    public void Awake() => m_zdo = new ZDO { m_uid = new ZDOID(ZDOMan.s_sessionID, ++s_nextID), m_owner = ZDOMan.s_sessionID };

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => this && m_zdo != null;
    public bool IsOwner() => m_zdo.m_owner == ZDOMan.s_sessionID;

    public void Register(string name, Action<long> f) => m_functions[name] = (sender, _) => f(sender);

    public void Register<T, U>(string name, Action<long, T, U> f) =>
        m_functions[name] = (sender, parameters) => f(sender, (T)parameters[0], (U)parameters[1]);

    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (m_functions.TryGetValue(method, out var function)) function(ZDOMan.s_sessionID, parameters);
    }
}
