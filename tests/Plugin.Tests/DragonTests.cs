/*
 * Drives the dragons' command behaviour through the game's own entry points (a player's attack
 * with a horn, the DragonFollow call on a dragon's view, Tame, Interact and one AI update) and
 * checks whom a dragon follows, who owns it, and when a flying pet lands.
 */
using UnityEngine;
using Xunit;
using static MessageHud.MessageType;

namespace Plugin.Tests;

public class DragonTests : Scene
{
    /// <summary>
    /// m_commandable is set after spawning, so it overrides whatever the prefab holds.
    /// </summary>
    private static Tameable Dragon(string prefab, float x = 0f, bool commandable = true)
    {
        var dragon = Spawn<Tameable>(prefab, x);
        dragon.m_commandable = commandable;
        return dragon;
    }

    private static void Attack(Player player, string weapon, bool secondary)
    {
        // The horn is recognised by the item's drop prefab, the only field this ItemData gets; the
        // secondary flag selects the call (false) or the release (true), as the messages below
        // show.
        player.m_rightItem = new ItemDrop.ItemData { m_dropPrefab = ObjectDB.instance.GetItemPrefab(weapon) };
        player.StartAttack(null, secondary);
    }

    private static GameObject Following(Tameable dragon) => dragon.m_monsterAI.GetFollowTarget();

    /// <summary>
    /// The stub's GetLong gives 0 for a value that was never set, which these tests read as no
    /// owner.
    /// </summary>
    private static long Owner(Tameable dragon) => dragon.m_nview.GetZDO().GetLong("DragonOwner");

    /// <summary>
    /// The stub's InvokeRPC ignores the target and passes ZDOMan.s_sessionID as the sender, so the
    /// handler sees the local peer as the caller and the player's ZDOID as the one to follow.
    /// </summary>
    private static void CallFrom(Player player, Tameable dragon) => dragon.m_nview.InvokeRPC(ZNetView.Everybody, "DragonFollow", player.GetZDOID(), true);

    [Fact]
    public void HornCallsAndReleasesCommandableDragonsWithin200m()
    {
        var player = NewPlayer(1);
        var near = Dragon("DModer_Ygg3", 150f);
        // near at 150 m is inside the 200 m reach and far at 250 m is outside; the last two are
        // close but must still be ignored, one for not being commandable and one for its prefab.
        var far = Dragon("DModer_Ygg3", 250f);
        var notCommandable = Dragon("DModer_Ygg", 10f, commandable: false);
        var notInList = Dragon("dragon_ygg0_blue", 10f);

        Attack(player, "BeastHorn_Caller_Ygg", false);
        Assert.Equal(new[] { "Call of the Beasts!" }, Messages(Center));
        Assert.Same(player.gameObject, Following(near));
        // The follow target is also written to the ZDO under the player's name, and the release
        // clears it to an empty string.
        Assert.Equal("Player1", near.m_nview.GetZDO().GetString("follow"));
        Assert.All(new[] { far, notCommandable, notInList }, dragon => Assert.Null(Following(dragon)));

        Attack(player, "BeastHorn_Caller_Ygg", true);
        Assert.Equal("Release the Beasts", Messages(Center)[^1]);
        Assert.Null(Following(near));
        Assert.Equal("", near.m_nview.GetZDO().GetString("follow"));
    }

    [Fact]
    public void HornNeedsTheHornInTheLocalPlayersHand()
    {
        var other = NewPlayer(2, local: false);
        var player = NewPlayer(1);
        var dragon = Dragon("DModer_Ygg3", 10f);
        Attack(player, "Resin", false);
        // Neither a non-horn item in the local player's hand nor the horn in a non-local player's
        // hand may call a dragon or show a message.
        Attack(other, "BeastHorn_Caller_Ygg", false);
        Assert.Empty(Messages(Center));
        Assert.Null(Following(dragon));
    }

    [Fact]
    public void TamingGivesTheDragonToTheClosestPlayerWhoAloneCommandsIt()
    {
        var stranger = NewPlayer(2, 30f, local: false);
        var owner = NewPlayer(1, 5f);
        var dragon = Dragon("DModer_Ygg3");
        dragon.Tame();
        // Ownership goes to player 1, the closer one (5 m against 30 m), although that player was
        // created second.
        Assert.Equal(1L, Owner(dragon));

        // A stranger's call is ignored, and interacting afterwards does not take the dragon away
        // from its owner.
        CallFrom(stranger, dragon);
        Assert.Null(Following(dragon));
        CallFrom(owner, dragon);
        Assert.Same(owner.gameObject, Following(dragon));

        dragon.Interact(stranger, false, false);
        Assert.Equal(1L, Owner(dragon));
    }

    [Fact]
    public void AnUnownedDragonObeysAnyoneAndTheFirstToInteractOwnsIt()
    {
        var player = NewPlayer(7, 50f);
        var dragon = Dragon("DModer_Ygg3");
        dragon.Tame();
        // Tamed with the only player 50 m away, the dragon stays unowned (0), yet it still follows
        // that player's call, and the first Interact makes that player its owner.
        Assert.Equal(0L, Owner(dragon));

        CallFrom(player, dragon);
        Assert.Same(player.gameObject, Following(dragon));
        dragon.Interact(player, false, false);
        Assert.Equal(7L, Owner(dragon));
    }

    [Fact]
    public void AFlyingPetDragonLandsWithin5mOfItsFollowTargetUnlessRidden()
    {
        var player = NewPlayer(1);
        // Each call spawns a new flying dragon at x, sets its follow target and rider, runs one
        // 0.1 s AI update and reports whether the dragon still flies.
        bool FliesOn(string prefab, float x, GameObject target, bool ridden = false)
        {
            var ai = Spawn<MonsterAI>(prefab, x);
            ai.m_character.m_flying = true;
            ai.SetFollowTarget(target);
            player.m_doodadController = ridden ? ai.m_tamable.m_saddle : null;
            ai.UpdateAI(0.1f);
            return ai.m_character.m_flying;
        }

        // At 4 m the pet lands, but at exactly 5 m it keeps flying, so it must be strictly closer
        // than 5 m; being ridden, having no target, or being DModer_Ygg rather than DModer_Ygg3
        // each keep it in the air.
        Assert.False(FliesOn("DModer_Ygg3", 4f, player.gameObject));
        Assert.True(FliesOn("DModer_Ygg3", 5f, player.gameObject));
        Assert.True(FliesOn("DModer_Ygg3", 4f, player.gameObject, ridden: true));
        Assert.True(FliesOn("DModer_Ygg3", 4f, null));
        Assert.True(FliesOn("DModer_Ygg", 4f, player.gameObject));
    }
}
