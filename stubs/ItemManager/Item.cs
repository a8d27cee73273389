// Stand-in for the ItemManager library: loads item and other prefabs from the plugin's embedded asset bundles and, when
// the game wakes, puts them into ZNetScene and ObjectDB with their recipes, drops and English texts.
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ItemManager
{
    /// <summary>
    /// Only two stations are here; ItemManager's CraftingTable also names the workbench, the
    /// cauldron and other stations.
    /// </summary>
    public enum CraftingTable
    {
        Forge,
        ArtisanTable
    }

    public class LocalizeKey
    {
        internal string EnglishText;

        /// <summary>
        /// Only English is kept here, and the call returns nothing; ItemManager's LocalizeKey has a
        /// method for each game language and returns the key, so calls can be chained.
        /// </summary>
        public void English(string text) => EnglishText = text;
    }

    public class CraftingStationList
    {
        internal readonly List<(CraftingTable table, int level)> Stations = new();

        public void Add(CraftingTable table, int level) => Stations.Add((table, level));
    }

    public class RequiredResourceList
    {
        internal readonly List<(string itemName, int amount)> Requirements = new();

        public void Add(string itemName, int amount) => Requirements.Add((itemName, amount));
    }

    public class DropTargets
    {
        internal readonly List<(string creatureName, float chance, int min, int max)> Drops = new();

        public void Add(string creatureName, float chance, int min, int max) => Drops.Add((creatureName, chance, min, max));
    }

    public class Item
    {
        private static readonly List<Item> registeredItems = new();

        // The game's prefab names of the crafting stations.
        private static readonly Dictionary<CraftingTable, string> stationPrefabs = new()
        {
            [CraftingTable.Forge] = "forge",
            [CraftingTable.ArtisanTable] = "piece_artisanstation"
        };

        public readonly GameObject Prefab;
        public readonly LocalizeKey Name = new();
        public readonly LocalizeKey Description = new();
        public readonly CraftingStationList Crafting = new();
        public readonly RequiredResourceList RequiredItems = new();
        public readonly DropTargets DropsFrom = new();
        public int CraftAmount = 1;

        public Item(string assetBundleFileName, string prefabName, string folderName = "assets")
        {
            Prefab = PrefabManager.RegisterPrefab(assetBundleFileName, prefabName, folderName);
            // A blank placeholder has no ItemDrop: the item is then known by its prefab name.
            if (!Prefab.GetComponent<ItemDrop>()) Prefab.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = prefabName;
            registeredItems.Add(this);
        }

        internal static void Register(ObjectDB objectDB)
        {
            foreach (var item in registeredItems.Where(i => !objectDB.m_items.Contains(i.Prefab)))
            {
                objectDB.m_items.Add(item.Prefab);
                var key = item.Prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name.TrimStart('$');
                Localization.instance.AddWord(key, item.Name.EnglishText ?? "");
                Localization.instance.AddWord(key + "_description", item.Description.EnglishText ?? "");
            }
            foreach (var item in registeredItems)
            {
                foreach (var (table, level) in item.Crafting.Stations)
                    objectDB.m_recipes.Add(new Recipe
                    {
                        name = "Recipe_" + item.Prefab.name,
                        m_item = item.Prefab.GetComponent<ItemDrop>(),
                        m_amount = item.CraftAmount,
                        m_craftingStation = ZNetScene.instance.GetPrefab(stationPrefabs[table])?.GetComponent<CraftingStation>(),
                        m_minStationLevel = level,
                        m_resources = item.RequiredItems.Requirements.Select(r => new Piece.Requirement
                            { m_resItem = objectDB.GetItemPrefab(r.itemName)?.GetComponent<ItemDrop>(), m_amount = r.amount }).ToArray()
                    });
                foreach (var (creatureName, chance, min, max) in item.DropsFrom.Drops)
                    ZNetScene.instance.GetPrefab(creatureName)?.GetComponent<CharacterDrop>()?.m_drops.Add(new CharacterDrop.Drop
                        { m_prefab = item.Prefab, m_chance = chance, m_amountMin = min, m_amountMax = max });
            }
        }
    }

    public static class PrefabManager
    {
        private static readonly List<GameObject> prefabs = new();
        private static Harmony harmony;

        /// A prefab from the embedded bundle, put into ZNetScene when the game wakes.
        public static GameObject RegisterPrefab(string assetBundleFileName, string prefabName, string folderName = "assets")
        {
            var prefab = CreatureManager.PrefabManager.RegisterAssetBundle(assetBundleFileName, folderName).LoadAsset<GameObject>(prefabName);
            prefabs.Add(prefab);
            if (harmony != null) return prefab;
            harmony = new Harmony("ItemManager");
            harmony.Patch(AccessTools.Method(typeof(ZNetScene), nameof(ZNetScene.Awake)),
                postfix: new HarmonyMethod(AccessTools.Method(typeof(PrefabManager), nameof(ZNetSceneAwake))));
            harmony.Patch(AccessTools.Method(typeof(ObjectDB), nameof(ObjectDB.Awake)),
                postfix: new HarmonyMethod(AccessTools.Method(typeof(PrefabManager), nameof(ObjectDBAwake))));
            return prefab;
        }

        private static void ZNetSceneAwake(ZNetScene __instance) =>
            __instance.m_prefabs.AddRange(prefabs.Distinct().Where(prefab => !__instance.m_prefabs.Contains(prefab)));

        private static void ObjectDBAwake(ObjectDB __instance) => Item.Register(__instance);
    }
}
