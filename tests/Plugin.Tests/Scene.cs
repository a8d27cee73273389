using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using DragonRiders;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests;

/// The game that the tests share: the plugin loaded once through the Chainloader, the art of the bundle that tests
/// need, the game's own prefabs and items, the game awake. Each test's own objects are destroyed after it.
public abstract class Scene : IDisposable
{
    public static readonly DragonRidersPlugin Plugin;
    /// <summary>
    /// Static field initializers run in text order before the static constructor body, so the
    /// bundle is registered before the plugin loads.
    /// </summary>
    public static readonly AssetBundle Bundle = CreatureManager.PrefabManager.RegisterAssetBundle("driders");
    /// <summary>
    /// Each entry is the RPC name and the target ID passed to InvokeRPC.
    /// </summary>
    public static readonly List<(string method, long target)> Sent = new();
    /// <summary>
    /// Taken when xUnit constructs the test instance, so it holds only objects made before the test
    /// body.
    /// </summary>
    private readonly HashSet<GameObject> before = Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None).ToHashSet();

    static Scene()
    {
        Chainloader.Initialize(Directory.CreateTempSubdirectory("dragonriders").FullName);
        // With only this assembly in the plugin folder, Start loads one plugin, and Single below
        // throws if it finds any other count.
        File.Copy(typeof(DragonRidersPlugin).Assembly.Location, Path.Combine(Paths.PluginPath, "DragonRiders.dll"));
        Chainloader.Start();
        Plugin = (DragonRidersPlugin)Chainloader.Plugins.Single();
        // A prefix: Harmony binds Record's parameters to InvokeRPC's by name, so they must stay
        // targetID and method.
        new Harmony("tests").Patch(AccessTools.Method(typeof(ZNetView), nameof(ZNetView.InvokeRPC)), new HarmonyMethod(typeof(Scene), nameof(Record)));

        foreach (var name in new[] { "DModer_Ygg", "DModer_Ygg3", "dragon_ygg0_blue" })
        {
            var dragon = Bundle.LoadAsset<GameObject>(name);
            dragon.AddComponent<ZNetView>();
            // The prefab name becomes the creature's m_name, and tests later see it as the
            // tombstone owner.
            dragon.AddComponent<Humanoid>().m_name = name;
            dragon.AddComponent<MonsterAI>();
            var saddle = Bundle.LoadAsset<GameObject>(name + "_saddle");
            saddle.AddComponent<Sadle>();
            // This Container is the saddle bag. Parenting the saddle under the dragon lets
            // GetComponentInChildren reach it.
            saddle.AddComponent<Container>();
            saddle.transform.parent = dragon.transform;
        }
        Bundle.LoadAsset<RuntimeAnimatorController>("Player_DragonRiderRiding").animationClips = new[] { new AnimationClip { name = "idle" } };

        var tombstone = Prefab("Player_tombstone");
        tombstone.AddComponent<Container>();
        tombstone.AddComponent<TombStone>();
        Prefab("forge").AddComponent<CraftingStation>();
        Prefab("piece_artisanstation").AddComponent<CraftingStation>();
        Prefab("Dragon").AddComponent<CharacterDrop>();
        Prefab("StoneGolem").AddComponent<CharacterDrop>();
        // ZNetScene gets the prefabs collected so far plus two sound prefabs. Clearing the list
        // afterwards keeps the items below out of it, so they go to ObjectDB only.
        Wake<ZNetScene>(scene => scene.m_prefabs.AddRange(game.Concat(new[] { Prefab("sfx_blob_jump"), Prefab("sfx_chest_open") })));
        game.Clear();
        foreach (var name in "BoneFragments ElderBark TrophyDragonQueen Copper Silver Coins Resin LoxMeat CookedLoxMeat SerpentMeat lootbox_ygg1 BeastHorn_Caller_Ygg".Split(' '))
            Prefab(name).AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + name.ToLower();
        Wake<ObjectDB>(db => db.m_items.AddRange(game));
        // Gives MessageHud.instance, which Messages and Dispose read.
        new GameObject("_Hud").AddComponent<MessageHud>();
    }

    /// <summary>
    /// Initialized before the constructor body runs, even though it is declared below it.
    /// </summary>
    private static readonly List<GameObject> game = new();

    private static GameObject Prefab(string name)
    {
        game.Add(new GameObject(name));
        return game[^1];
    }

    /// The game's scene object wakes with what the game holds in it.
    private static void Wake<T>(Action<T> setup) where T : Component
    {
        // Unity defers Awake on an inactive object until it is activated, so setup fills the lists
        // before the component wakes.
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        setup(go.AddComponent<T>());
        go.SetActive(true);
    }

    private static void Record(long targetID, string method) => Sent.Add((method, targetID));

    /// <summary>
    /// Placed at x on the x-axis. Returns null if the instance lacks T.
    /// </summary>
    public static T Spawn<T>(string prefab, float x = 0f) =>
        Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), new Vector3(x, 0f, 0f), Quaternion.identity).GetComponent<T>();

    /// A player on its own client (the local peer is that client while the test goes on), local unless said otherwise.
    public static Player NewPlayer(long id, float x = 0f, bool local = true)
    {
        // Objects created after this belong to this session until another player or test changes
        // it.
        ZDOMan.s_sessionID = id;
        var go = new GameObject("Player");
        go.transform.position = new Vector3(x, 0f, 0f);
        go.AddComponent<ZNetView>();
        go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
            { name = "Player_animator", animationClips = new[] { new AnimationClip { name = "idle" }, new AnimationClip { name = "walk" } } };
        go.AddComponent<VisEquipment>();
        var player = go.AddComponent<Player>();
        player.SetPlayerID(id, "Player" + id);
        if (local) Player.m_localPlayer = player;
        return player;
    }

    /// <summary>
    /// The text of queued HUD messages of one type, in the order they were shown.
    /// </summary>
    public static List<string> Messages(MessageHud.MessageType type) =>
        MessageHud.instance.m_messages.Where(m => m.type == type).Select(m => m.text).ToList();

    /// What the console shows while the action runs, and after it until `until` holds (ten seconds at most).
    public static string Output(Action action, Func<string, bool> until = null)
    {
        var old = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
            // Polls every 50 ms, at most 200 times. Without until, it returns right after the
            // action.
            for (var waited = 0; until != null && !until(output.ToString()) && waited < 10000; waited += 50) Thread.Sleep(50);
            return output.ToString();
        }
        finally
        {
            // Restored even if the action throws, so later tests write to the real console.
            Console.SetOut(old);
        }
    }

    public void Dispose()
    {
        // Only objects missing from the snapshot are destroyed, so the shared world stays.
        foreach (var go in Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None).Where(go => !before.Contains(go))) Object.Destroy(go);
        Player.m_localPlayer = null;
        MessageHud.instance.m_messages.Clear();
        // These statics outlive the test, so they are reset for the next one.
        Sent.Clear();
    }
}
