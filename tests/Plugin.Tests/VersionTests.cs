/*
 * Tests the plugin's version handshake between a server and a client joined by an in-memory socket
 * pair. Each test gets new ZNet objects and peers. The statics the plugin keeps, ValidatedPeers
 * and ConnectionError, are cleared because they persist across tests. On sets ZNet.instance before
 * each step. In one process, calls on either side read and write the same plugin statics.
 */
using System;
using System.Text.RegularExpressions;
using DragonRiders;
using TMPro;
using UnityEngine;
using Xunit;

namespace Plugin.Tests;

/// A server and a client in one process: each side's calls run with ZNet.instance on that side.
public class VersionTests : Scene
{
    /// <summary>
    /// Field initializers run before the constructor body, so both ZNets exist when the peers are
    /// built.
    /// </summary>
    private readonly ZNet server = NewZNet(true), client = NewZNet(false);
    private readonly ZNetPeer serverPeer, clientPeer;

    public VersionTests()
    {
        // serverPeer wraps toClient and clientPeer wraps toServer, as the names stand.
        var (toClient, toServer) = MemorySocket.CreatePair("client", "server");
        (serverPeer, clientPeer) = (new ZNetPeer(toClient), new ZNetPeer(toServer));
        RpcHandlers.ValidatedPeers.Clear();
        DragonRidersPlugin.ConnectionError = "";
    }

    private static ZNet NewZNet(bool isServer)
    {
        var znet = new GameObject("ZNet").AddComponent<ZNet>();
        znet.m_isServer = isServer;
        return znet;
    }

    private static void On(ZNet side, Action action)
    {
        ZNet.instance = side;
        action();
    }

    /// <summary>
    /// The payload of the version RPC: one string.
    /// </summary>
    private static ZPackage Version(string version)
    {
        var pkg = new ZPackage();
        pkg.Write(version);
        return pkg;
    }

    [Fact]
    public void SameVersionValidatesThePeerOnTheServerUntilItDisconnects()
    {
        var output = Output(() =>
        {
            // Both sides register their peer before either processes what it received.
            On(server, () => server.OnNewConnection(serverPeer));
            On(client, () => client.OnNewConnection(clientPeer));
            On(client, () => clientPeer.m_rpc.Update());
            On(server, () => serverPeer.m_rpc.Update());
        });
        // Each side logs the version it received, so the text appears twice.
        Assert.Equal(2, Regex.Matches(output, "remote: 2.1.8").Count);
        // Only the server's RPC endpoint is marked valid.
        Assert.Equal(new[] { serverPeer.m_rpc }, RpcHandlers.ValidatedPeers);
        Assert.Equal("", DragonRidersPlugin.ConnectionError);

        // Only a server prunes the list, whichever peer a client drops.
        On(client, () => client.Disconnect(serverPeer));
        Assert.Single(RpcHandlers.ValidatedPeers);
        // The server's disconnect of that peer empties the list.
        On(server, () => server.Disconnect(serverPeer));
        Assert.Empty(RpcHandlers.ValidatedPeers);
    }

    [Fact]
    public void ServerRefusesAClientOfAnotherVersion()
    {
        On(server, () => server.OnNewConnection(serverPeer));
        // The client sends 2.0.0 itself before its own connection handler runs.
        clientPeer.m_rpc.Invoke("DragonRiders_VersionCheck", Version("2.0.0"));
        On(server, () => serverPeer.m_rpc.Update());
        On(client, () => client.OnNewConnection(clientPeer));
        On(client, () => clientPeer.m_rpc.Update());

        Assert.Empty(RpcHandlers.ValidatedPeers);
        // The error names this plugin's version as installed and the sent one as needed.
        Assert.Equal("DragonRiders Installed: 2.1.8\n Needed: 2.0.0", DragonRidersPlugin.ConnectionError);
        Assert.Equal(ZNet.ConnectionStatus.ErrorVersion, ZNet.GetConnectionStatus());
    }

    [Fact]
    public void ClientShowsAnotherServerVersionUnderTheConnectionError()
    {
        On(client, () => client.OnNewConnection(clientPeer));
        // Here the server's side sends the wrong version to the client.
        serverPeer.m_rpc.Invoke("DragonRiders_VersionCheck", Version("2.0.0"));
        On(client, () => clientPeer.m_rpc.Update());
        Assert.Contains("2.0.0", DragonRidersPlugin.ConnectionError);
        Assert.Empty(RpcHandlers.ValidatedPeers);

        var (menu, text) = NewMenu();
        menu.ShowConnectError(ZNet.ConnectionStatus.ErrorVersion);
        // For a version error, the menu adds the stored error on a new line.
        Assert.EndsWith("\n" + DragonRidersPlugin.ConnectionError, text.text);

        (menu, text) = NewMenu();
        menu.ShowConnectError(ZNet.ConnectionStatus.Connecting);
        // For any other status the fresh label stays empty.
        Assert.Equal("", text.text);
    }

    private static (FejdStartup, TMP_Text) NewMenu()
    {
        // A bare start menu whose failed-connection panel starts inactive and holds the error
        // label.
        var menu = new GameObject("Menu").AddComponent<FejdStartup>();
        menu.m_connectionFailedPanel = new GameObject("Panel");
        menu.m_connectionFailedPanel.SetActive(false);
        menu.m_connectionFailedError = menu.m_connectionFailedPanel.AddComponent<TMP_Text>();
        return (menu, menu.m_connectionFailedError);
    }
}
