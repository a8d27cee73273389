/*
 * Holds shared config types: a base entry with its local value and a sync flag, and an attribute
 * holder with a ReadOnly setting.
 */
using System.Security.Cryptography;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace ServerSync
{
	[PublicAPI]
	internal abstract class OwnConfigEntryBase
	{
		public object LocalBaseValue;
		public abstract ConfigEntryBase BaseConfig { get; }

		/// <summary>
		/// An entry is synchronized unless this is set to false.
		/// </summary>
		public bool SynchronizedConfig = true;
	}

	internal class ConfigurationManagerAttributes
	{
		public ConfigurationManagerAttributes()
		{
		}

		// ReSharper disable InconsistentNaming
		// ReSharper disable UnusedMember.Global
		[UsedImplicitly] public bool? ReadOnly = false;
		// ReSharper restore InconsistentNaming
		// ReSharper restore UnusedMember.Global
	}
}
