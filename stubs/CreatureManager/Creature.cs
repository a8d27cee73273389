// Stand-in for the CreatureManager library: loads creature prefabs from the plugin's embedded asset bundles and, when
// the game wakes, puts them into ZNetScene and makes the tameable ones tameable and eat their food.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace CreatureManager
{
    public class Creature
    {
        private static readonly List<Creature> registeredCreatures = new();

        public Creature(string assetBundleFileName, string prefabName, string folderName = "assets")
        {
            Prefab = PrefabManager.RegisterAssetBundle(assetBundleFileName, folderName).LoadAsset<GameObject>(prefabName);
            registeredCreatures.Add(this);
            PrefabManager.Patch();
        }

        public GameObject Prefab { get; }
        public bool CanBeTamed { get; set; }
        public string FoodItems { get; set; } = "";
        public bool CanSpawn { get; set; } = true;

        internal static void AddToScene(ZNetScene scene) =>
            scene.m_prefabs.AddRange(registeredCreatures.Select(c => c.Prefab).Where(prefab => !scene.m_prefabs.Contains(prefab)));

        internal static void SetupTaming(ObjectDB objectDB)
        {
            foreach (var creature in registeredCreatures.Where(c => c.CanBeTamed))
            {
                if (!creature.Prefab.GetComponent<Tameable>()) creature.Prefab.AddComponent<Tameable>();
                var ai = creature.Prefab.GetComponent<MonsterAI>() ?? creature.Prefab.AddComponent<MonsterAI>();
                ai.m_consumeItems = creature.FoodItems.Split(',').Select(name => objectDB.GetItemPrefab(name.Trim()))
                    .Where(food => food).Select(food => food.GetComponent<ItemDrop>()).ToList();
            }
        }
    }

    public static class PrefabManager
    {
        private static readonly Dictionary<string, AssetBundle> bundles = new();
        private static Harmony harmony;

        /// The bundle embedded in the plugin as <folderName>/<assetBundleFileName>, the same one on every call; null if none is.
        public static AssetBundle RegisterAssetBundle(string assetBundleFileName, string folderName = "assets")
        {
            var key = folderName + "." + assetBundleFileName;
            if (bundles.TryGetValue(key, out var bundle)) return bundle;
            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(key));
            if (resource == null) return null;
            using var stream = assembly.GetManifestResourceStream(resource);
            return bundles[key] = AssetBundle.LoadFromStream(stream);
        }

        internal static void Patch()
        {
            if (harmony != null) return;
            harmony = new Harmony("CreatureManager");
            harmony.Patch(AccessTools.Method(typeof(ZNetScene), nameof(ZNetScene.Awake)),
                postfix: new HarmonyMethod(AccessTools.Method(typeof(PrefabManager), nameof(ZNetSceneAwake))));
            harmony.Patch(AccessTools.Method(typeof(ObjectDB), nameof(ObjectDB.Awake)),
                postfix: new HarmonyMethod(AccessTools.Method(typeof(PrefabManager), nameof(ObjectDBAwake))));
        }

        private static void ZNetSceneAwake(ZNetScene __instance) => Creature.AddToScene(__instance);
        private static void ObjectDBAwake(ObjectDB __instance) => Creature.SetupTaming(__instance);
    }
}
