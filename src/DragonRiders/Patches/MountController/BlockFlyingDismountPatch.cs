/*
 * Stops a rider from leaving a saddle while the ridden character is off the ground. Returning
 * false from the prefix skips Player.StopDoodadControl.
 */
using HarmonyLib;
using UnityEngine;

namespace DragonRiders.Patches.MountController;

[HarmonyPatch(typeof(Player), nameof(Player.StopDoodadControl))]
public static class BlockFlyingDismountPatch
{
	[HarmonyPrefix]
	private static bool Prefix(Player __instance)
	{
		try
		{
			if (__instance == null) return true;
			if (!__instance.IsRiding()) return true;

			var sadle = __instance.m_doodadController as Sadle;
			if (sadle == null) return true;

			var character = sadle.m_character;
			if (character == null) return true;

			if (!character.IsOnGround())
			{
				__instance.Message(MessageHud.MessageType.Center, "");
				return false;
			}

			return true;
		}
		catch
		{
			// Any exception lets the normal dismount go ahead.
			return true;
		}
	}
}
