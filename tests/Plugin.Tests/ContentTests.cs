/*
 * Checks that the plugin's content reaches the game's databases: its items are in ObjectDB with an
 * ItemDrop, its prefabs are in ZNetScene, its recipes have the expected station, level, amount and
 * resources, it adds creature drops, texts and a dragon diet, and it queues objects for shader
 * replacement.
 */
using System.Linq;
using PieceManager;
using UnityEngine;
using Xunit;

namespace Plugin.Tests;

public class ContentTests : Scene
{
    /// <summary>
    /// SingleOrDefault gives null when no recipe makes the item, which the heart's assertion below
    /// relies on, and throws when two recipes make it, so a duplicate registration also fails the
    /// test.
    /// </summary>
    private static Recipe RecipeOf(string item) => ObjectDB.instance.m_recipes.SingleOrDefault(r => r.m_item.name == item);

    /// <summary>
    /// Assert.Single fails unless the creature's CharacterDrop holds exactly one drop, and it
    /// returns that drop for the field checks.
    /// </summary>
    private static CharacterDrop.Drop DropOf(string creature) => Assert.Single(ZNetScene.instance.GetPrefab(creature).GetComponent<CharacterDrop>().m_drops);

    [Fact]
    public void ItemsCreaturesAndEffectsReachTheGame()
    {
        foreach (var item in new[] { "Saddle_DBone_Ygg", "DragonsHeart_Ygg", "Electrum_Bar_Ygg", "Degg_Moder_Ygg", "ATK_Nova_Spike" })
            Assert.NotNull(Assert.Single(ObjectDB.instance.m_items, i => i.name == item).GetComponent<ItemDrop>());
        foreach (var prefab in new[] { "fx_punch_Ygg", "sfx_BeastHorn_Ygg", "DModer_Ygg", "Dragon_Horntail_Ygg4_Elder" })
            Assert.Single(ZNetScene.instance.m_prefabs, p => p.name == prefab);

        var saddle = RecipeOf("Saddle_DBone_Ygg");
        // The station is compared by reference with the forge prefab's own CraftingStation,
        // together with minimum level 3 and an output of 1.
        Assert.Equal((ZNetScene.instance.GetPrefab("forge").GetComponent<CraftingStation>(), 3, 1), (saddle.m_craftingStation, saddle.m_minStationLevel, saddle.m_amount));
        Assert.Equal(new[] { ("Electrum_Bar_Ygg", 10), ("BoneFragments", 100), ("ElderBark", 50), ("TrophyDragonQueen", 1) },
            saddle.m_resources.Select(r => (r.m_resItem.name, r.m_amount)));
        Assert.Equal(new[] { ("Copper", 1), ("Silver", 1), ("Coins", 999) }, RecipeOf("Electrum_Bar_Ygg").m_resources.Select(r => (r.m_resItem.name, r.m_amount)));
        Assert.Equal(1, RecipeOf("Electrum_Bar_Ygg").m_minStationLevel);
        Assert.Same(ZNetScene.instance.GetPrefab("piece_artisanstation").GetComponent<CraftingStation>(), RecipeOf("Degg_Moder_Ygg").m_craftingStation);
        // The heart has no recipe; the only way to it checked here is the Dragon drop below, with
        // a 0.5 chance of exactly one.
        Assert.Null(RecipeOf("DragonsHeart_Ygg"));

        var heart = DropOf("Dragon");
        Assert.Equal(("DragonsHeart_Ygg", 0.5f, 1, 1), (heart.m_prefab.name, heart.m_chance, heart.m_amountMin, heart.m_amountMax));
        var crystal = DropOf("StoneGolem");
        Assert.Equal(("Spirit_Crystal_Ygg", 1f, 4, 6), (crystal.m_prefab.name, crystal.m_chance, crystal.m_amountMin, crystal.m_amountMax));

        Assert.Equal("Bone Saddle", Localization.instance.Localize("Saddle_DBone_Ygg"));
        Assert.Equal("Advanced Saddle made of Bones and High quality materials", Localization.instance.Localize("Saddle_DBone_Ygg_description"));

        var dragon = ZNetScene.instance.GetPrefab("DModer_Ygg3");
        Assert.NotNull(dragon.GetComponent<Tameable>());
        Assert.Equal(new[] { "LoxMeat", "CookedLoxMeat", "SerpentMeat" }, dragon.GetComponent<MonsterAI>().m_consumeItems.Select(i => i.name));

        // Exactly four objects are queued for shader replacement, one of them the burning mouth
        // effect, and each of them is set to UseUnityShader.
        Assert.Equal(4, MaterialReplacer.ObjectsForShaderReplace.Count);
        Assert.Contains(ZNetScene.instance.GetPrefab("fx_Mouth_burning_Ygg"), MaterialReplacer.ObjectsForShaderReplace.Keys);
        Assert.All(MaterialReplacer.ObjectsForShaderReplace.Values, type => Assert.Equal(MaterialReplacer.ShaderType.UseUnityShader, type));
    }
}
