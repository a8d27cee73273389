/*
 * Tests that the saddle bag of a creature that dies or grows up ends up in one player tombstone,
 * and that loot boxes open. BagWithResin puts three Resin into the Container under a creature, and
 * AssertTombstoneHoldsTheResin checks where that resin lands. Young builds a growing creature
 * whose spawn time is an hour old. Whether it has grown then depends only on its grow time. Each
 * test starts with NewPlayer(1), so the objects it creates belong to session 1.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static MessageHud.MessageType;
using Object = UnityEngine.Object;

namespace Plugin.Tests;

public class SaddleBagTests : Scene
{
    /// <summary>
    /// Unity names an instantiated copy after its prefab with "(Clone)" appended, so this keeps
    /// only spawned player tombstones.
    /// </summary>
    private static TombStone[] Tombstones() =>
        Object.FindObjectsByType<TombStone>(FindObjectsSortMode.None).Where(t => t.name == "Player_tombstone(Clone)").ToArray();

    private static Inventory BagWithResin(Component creature)
    {
        var bag = creature.GetComponentInChildren<Container>().GetInventory();
        bag.AddItem(ObjectDB.instance.GetItemPrefab("Resin"), 3);
        return bag;
    }

    private static void AssertTombstoneHoldsTheResin(Inventory bag, Vector3 at)
    {
        var tombstone = Assert.Single(Tombstones());
        Assert.Equal(at, tombstone.transform.position);
        // The owner is the creature's m_name, which Scene sets to the prefab name.
        Assert.Equal("DModer_Ygg3", tombstone.m_ownerName);
        var item = Assert.Single(tombstone.GetComponent<Container>().GetInventory().GetAllItems());
        Assert.Equal(("Resin", 3), (item.m_dropPrefab.name, item.m_stack));
        // The bag ends empty, so the resin was moved, not copied.
        Assert.Equal(0, bag.NrOfItems());
    }

    [Fact]
    public void ACreatureThatDiesLeavesItsSaddleBagInATombstone()
    {
        NewPlayer(1);
        var dragon = Spawn<Humanoid>("DModer_Ygg3", 10f);
        var bag = BagWithResin(dragon);
        dragon.OnDeath();
        AssertTombstoneHoldsTheResin(bag, dragon.GetCenterPoint());

        // Spawned at x = 20, away from the first tombstone.
        var empty = Spawn<Humanoid>("DModer_Ygg3", 20f);
        Assert.Contains("No items to place in Monster Tombstone", Output(empty.OnDeath));
        // The empty bag adds no second tombstone.
        Assert.Single(Tombstones());
    }

    private static Growup Young(float growTime)
    {
        var young = Spawn<Humanoid>("DModer_Ygg3", 10f).gameObject.AddComponent<Growup>();
        young.m_growTime = growTime;
        young.m_grownPrefab = ZNetScene.instance.GetPrefab("DModer_Ygg");
        // Spawned one hour ago, that is 3600 s. A grow time of 60 s has passed, and one of 7200 s
        // has not.
        young.GetComponent<ZNetView>().GetZDO().Set("spawntime", DateTime.Now.AddHours(-1).Ticks);
        return young;
    }

    [Fact]
    public void GrowingUpLeavesTheSaddleBagInATombstoneAndDropsTheSaddle()
    {
        NewPlayer(1);
        var young = Young(60f);
        var bag = BagWithResin(young);
        // Captured before growing, because GetComponentInChildren skips inactive objects once the
        // saddle is turned off.
        var saddle = young.GetComponentInChildren<Sadle>().gameObject;
        young.GrowUpdate();
        AssertTombstoneHoldsTheResin(bag, young.GetComponent<Humanoid>().GetCenterPoint());
        // An inactive saddle is how the dropped saddle shows.
        Assert.False(saddle.activeSelf);
    }

    [Fact]
    public void NotGrownUpUnsaddledOrNotOwnedKeepsTheBag()
    {
        NewPlayer(1);
        var early = Young(7200f);
        var unsaddled = Young(60f);
        var notOwned = Young(60f);
        BagWithResin(early);
        BagWithResin(unsaddled);
        BagWithResin(notOwned);
        // With its saddle inactive, this creature counts as unsaddled.
        unsaddled.GetComponentInChildren<Sadle>().gameObject.SetActive(false);

        early.GrowUpdate();
        unsaddled.GrowUpdate();
        // From here the local session is 2, so the ZDO made under session 1 is no longer owned
        // locally.
        ZDOMan.s_sessionID = 2;
        notOwned.GrowUpdate();
        Assert.Empty(Tombstones());
        // One stack of resin remains, so nothing was taken out.
        Assert.Equal(1, early.GetComponentInChildren<Container>().GetInventory().NrOfItems());
        Assert.Equal(1, notOwned.GetComponentInChildren<Container>().GetInventory().NrOfItems());
    }

    private static ItemDrop.ItemData Box(Inventory inventory)
    {
        // The two boxes share one stack. In an empty inventory that stack is the first item.
        inventory.AddItem(ObjectDB.instance.GetItemPrefab("lootbox_ygg1"), 2);
        return inventory.GetAllItems()[0];
    }

    [Fact]
    public void ALootBoxUsedFromTheInventoryGivesItsSet()
    {
        // Placed at x = 3, so the head point checked below is not the origin.
        var player = NewPlayer(1, 3f);
        player.UseItem(null, Box(player.m_inventory), true);

        // One box of the two is used up. The set adds an egg, a saddle and five Resin.
        Assert.Equal(new[] { ("lootbox_ygg1", 1), ("Degg_Moder_Ygg", 1), ("Saddle_DBone_Ygg", 1), ("Resin", 5) },
            player.m_inventory.GetAllItems().Select(i => (i.m_dropPrefab.name, i.m_stack)));
        // One top-left message for each added item. Resin shows its shared name from Scene.
        Assert.Equal(new[] { "$msg_added Degg_Moder_Ygg", "$msg_added Saddle_DBone_Ygg", "$msg_added $item_resin" }, Messages(TopLeft));
        // A single chest-open sound plays at the player's head.
        var sound = Assert.Single(Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None), go => go.name == "sfx_chest_open(Clone)");
        Assert.Equal(player.GetHeadPoint(), sound.transform.position);
    }

    [Fact]
    public void ALootBoxWithNoRoomIsKept()
    {
        var player = NewPlayer(1);
        // A 1×1 inventory is filled by the box alone, leaving no slot for the set.
        var full = new Inventory("Full", null, 1, 1);
        var box = Box(full);
        player.UseItem(full, box, true);
        Assert.Equal(new[] { "$msg_noroom" }, Messages(Center));
        // The stack is still two, so no box was used.
        Assert.Equal(2, box.m_stack);
        Assert.Single(full.GetAllItems());
    }

    [Fact]
    public void ALootBoxOpensOnlyFromTheInventoryScreenAndTheInventory()
    {
        var player = NewPlayer(1);
        var box = Box(player.m_inventory);
        // Used with the last argument false, so not from the inventory screen.
        player.UseItem(null, box, false);
        // An item that shares the box's data but is not in any inventory.
        player.UseItem(null, new ItemDrop.ItemData { m_shared = box.m_shared }, true);
        Assert.Equal(2, box.m_stack);
        Assert.Single(player.m_inventory.GetAllItems());
    }
}
