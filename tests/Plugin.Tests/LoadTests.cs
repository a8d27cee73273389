/*
 * Checks how the plugin loads through BepInEx: it is the only plugin loaded and its Harmony
 * patches are applied, its config file holds the locking entry, edits to the file are picked up
 * and a bad value is reported, the config is written again on quitting, and Debug.Log filters one
 * kind of message.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using DragonRiders;
using HarmonyLib;
using ServerSync;
using Xunit;

namespace Plugin.Tests;

public class LoadTests : Scene
{
    private static readonly string ConfigPath = Plugin.Config.ConfigFilePath;

    /// <summary>
    /// Reads the plugin's private static ConfigSync field by reflection; if the field is renamed or
    /// removed, GetField gives null and the call throws here.
    /// </summary>
    private static ConfigSync Sync => (ConfigSync)typeof(DragonRidersPlugin).GetField("ConfigSync", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);

    private static ConfigEntry<bool> ForceServerConfig => (ConfigEntry<bool>)Sync.LockingConfig.BaseConfig;

    [Fact]
    public void LoadAppliesEveryPatchClass()
    {
        Assert.IsType<DragonRidersPlugin>(Assert.Single(BepInEx.Bootstrap.Chainloader.Plugins));
        // Counts the patched methods whose patch owners include the plugin's Harmony id, so 17
        // must change whenever a patched method is added or removed.
        Assert.Equal(17, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains("Lorlevex.DragonRiders")));
    }

    [Fact]
    public void ConfigFileHoldsTheLockingEntry()
    {
        var text = File.ReadAllText(ConfigPath);
        Assert.Contains("[General]", text);
        Assert.Contains("## Force Server Config [Synced with Server]", text);
        Assert.Contains("Force Server Config = true", text);
        Assert.True(Sync.LockingConfig.SynchronizedConfig);
        Assert.Same(Sync.LockingConfig, Assert.Single(Sync.ConfigEntries));
    }

    [Fact]
    public void ConfigReloadsOnChangeAndSurvivesABadValue()
    {
        var original = File.ReadAllText(ConfigPath);
        File.WriteAllText(ConfigPath, original.Replace("= true", "= false"));
        Output(() => { }, _ => !ForceServerConfig.Value);
        Assert.False(ForceServerConfig.Value);

        // A value that is not a bool must not stop loading; instead the plugin logs the message
        // asking the user to check spelling and format.
        var output = Output(() => File.WriteAllText(ConfigPath, "[General]\nForce Server Config = maybe\n"), o => o.Contains("spelling and format"));
        Assert.Contains("There was an issue loading your Lorlevex.DragonRiders.cfg", output);
        Assert.Contains("Please check your config entries for spelling and format!", output);

        // The original text is written back so the entry returns to true and the next tests see
        // the file as it was.
        File.WriteAllText(ConfigPath, original);
        Output(() => { }, _ => ForceServerConfig.Value);
        Assert.True(ForceServerConfig.Value);
    }

    [Fact]
    public void QuittingSavesTheConfig()
    {
        File.Delete(ConfigPath);
        // The file is deleted first, so finding the entry again after destroying the manager
        // object proves that the file was written at that point.
        UnityEngine.Object.Destroy(BepInEx.Bootstrap.Chainloader.ManagerObject);
        Assert.Contains("Force Server Config = true", File.ReadAllText(ConfigPath));
    }

    [Fact]
    public void DebugLogDropsPlatformUserIDMessages()
    {
        Assert.DoesNotContain("PlatformUserID", Output(() => UnityEngine.Debug.Log("PlatformUserID: 123")));
        Assert.Contains("hello", Output(() => UnityEngine.Debug.Log("hello")));
    }
}
