/*
 * Runs a version handshake with every peer that connects. When a connection opens, the version
 * handler is registered on that peer and the local ModVersion is sent; the receiving side compares
 * it with its own. On a mismatch the text is kept in ConnectionError, and a server also sends the
 * peer an error status. On a match, a server adds the peer to ValidatedPeers, and it removes the
 * peer again when it disconnects. The connect-error screen appends the stored text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using DragonRiders.Behaviors;
using HarmonyLib;
using JetBrains.Annotations;
using ServerSync;
using UnityEngine;
using Debug = System.Diagnostics.Debug;

namespace DragonRiders
{
	[HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
	public static class RegisterAndCheckVersion
	{
		/// <summary>
		/// As a prefix, this registers the handler before ZNet processes the connection, so the
		/// other side's version message has somewhere to land.
		/// </summary>
		private static void Prefix(ZNetPeer peer, ref ZNet __instance)
		{
			DragonRidersPlugin.DragonRidersLogger.LogDebug("Registering version RPC handler");
			peer.m_rpc.Register<ZPackage>("DragonRiders_VersionCheck", RpcHandlers.RPC_DragonRiders_Version);
            DragonRidersPlugin.DragonRidersLogger.LogInfo("Invoking version check");
            ZPackage zpackage = new ZPackage();
            zpackage.Write(DragonRidersPlugin.ModVersion);
            peer.m_rpc.Invoke("DragonRiders_VersionCheck", zpackage);
        }
	} 

	public static class RpcHandlers
	{
		/// <summary>
		/// The peers whose version matched this server's.
		/// </summary>
		public static readonly List<ZRpc> ValidatedPeers = new();

		/// <summary>
		/// Receives the other side's version. A mismatch is kept in ConnectionError for the main menu; a server also
		/// tells the client it has the wrong version instead of validating it.
		/// </summary>
		public static void RPC_DragonRiders_Version(ZRpc rpc, ZPackage pkg)
		{
			string version = pkg.ReadString();
			DragonRidersPlugin.DragonRidersLogger.LogInfo($"Version check, local: {DragonRidersPlugin.ModVersion}, remote: {version}");
			// This is an exact string comparison, so any difference in the version text counts as
			// a mismatch.
			if (version != DragonRidersPlugin.ModVersion)
			{
				DragonRidersPlugin.ConnectionError = $"{DragonRidersPlugin.ModName} Installed: {DragonRidersPlugin.ModVersion}\n Needed: {version}";
				// A client only records the mismatch, and the server does the refusing.
				if (!ZNet.instance.IsServer()) return;
				DragonRidersPlugin.DragonRidersLogger.LogWarning($"Peer ({rpc.m_socket.GetHostName()}) has an incompatible version, refusing it");
				// The peer is not added to ValidatedPeers.
				rpc.Invoke("Error", (int)ZNet.ConnectionStatus.ErrorVersion);
				return;
			}

			// A client does not track validated peers.
			if (!ZNet.instance.IsServer()) return;
			DragonRidersPlugin.DragonRidersLogger.LogInfo($"Adding peer ({rpc.m_socket.GetHostName()}) to validated list");
			ValidatedPeers.Add(rpc);
		}
	}

    [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.ShowConnectError))]
    public class ShowConnectionError
    {
        private static void Postfix(FejdStartup __instance)
        {
            // Text is added only while the failure panel is visible, after a newline below the
            // game's own message.
            if (__instance.m_connectionFailedPanel.activeSelf)
            {
                __instance.m_connectionFailedError.text += "\n" + DragonRidersPlugin.ConnectionError;
            }
        }
    }

    [HarmonyPatch(typeof(ZNet), nameof(ZNet.Disconnect))]
    public static class RemoveDisconnectedPeerFromVerified
    {
        private static void Prefix(ZNetPeer peer, ref ZNet __instance)
        {
            // Only a server fills ValidatedPeers, so a client has nothing to remove.
            if (!__instance.IsServer()) return;

            DragonRidersPlugin.DragonRidersLogger.LogInfo(
                $"Peer ({peer.m_rpc.m_socket.GetHostName()}) disconnected, removing from validated list");
            
            // List.Remove returns false without throwing if the peer was never validated.
            RpcHandlers.ValidatedPeers.Remove(peer.m_rpc);
        }
    }
}
