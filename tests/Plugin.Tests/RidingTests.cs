/*
 * Exercises the riding animation. When a saddle request is granted, the local player's animator
 * gets an AnimatorOverrideController built over its original controller, with the mount's riding
 * clips in place of matching ones, and the change is sent to everybody by RPC. Dismounting on the
 * ground puts the original back and resets the animator's riding parameters, but a mount in the
 * air refuses it. Other peers apply or restore the same override when the rider's RPCs arrive,
 * ignoring their own echo, and the RidingAnimation registry decides which controller each mount
 * prefab uses.
 */
using System.Linq;
using DragonRiders.Behaviors;
using UnityEngine;
using Xunit;
using static MessageHud.MessageType;

namespace Plugin.Tests;

public class RidingTests : Scene
{
    /// <summary>
    /// The riding controller's first clip, loaded once; the tests compare it by reference with the
    /// clip the plugin installs.
    /// </summary>
    private static readonly AnimationClip Riding = Bundle.LoadAsset<RuntimeAnimatorController>("Player_DragonRiderRiding").animationClips[0];

    /// <summary>
    /// The saddle of a newly spawned dragon; calling RPC_RequestRespons on it with true stands for
    /// the ride being granted, and with false for it being refused.
    /// </summary>
    private static Sadle Mount(string prefab, float x = 0f) => Spawn<Tameable>(prefab, x).m_saddle;

    private static Animator AnimatorOf(Player player) => player.GetComponent<Animator>();

    /// <summary>
    /// Single fails the test when the controller yields no clip of that name, or more than one.
    /// </summary>
    private static AnimationClip Clip(Player player, string name) => AnimatorOf(player).runtimeAnimatorController.animationClips.Single(c => c.name == name);

    [Fact]
    public void AGrantedSaddleRunsTheRidingClipsAndTellsEverybody()
    {
        var player = NewPlayer(1);
        var original = AnimatorOf(player).runtimeAnimatorController;
        Mount("DModer_Ygg3").RPC_RequestRespons(0, true);

        Assert.Same(original, Assert.IsType<AnimatorOverrideController>(AnimatorOf(player).runtimeAnimatorController).runtimeAnimatorController);
        // idle is replaced by the riding clip while walk stays the original's second clip, so only
        // matching clips are overridden.
        Assert.Same(Riding, Clip(player, "idle"));
        Assert.Same(original.animationClips[1], Clip(player, "walk"));
        // Exactly one RPC goes out: DR_ApplyRidingController, addressed to ZNetView.Everybody.
        Assert.Equal(new[] { ("DR_ApplyRidingController", ZNetView.Everybody) }, Scene.Sent);
    }

    [Fact]
    public void ARefusedSaddleOrAMountWithoutAnimationChangesNothing()
    {
        var player = NewPlayer(1);
        var original = AnimatorOf(player).runtimeAnimatorController;
        Mount("DModer_Ygg3").RPC_RequestRespons(0, false);
        // DModer_Ygg has no riding animation, so even a granted request must leave the controller
        // alone and send nothing.
        Mount("DModer_Ygg").RPC_RequestRespons(0, true);
        Assert.Same(original, AnimatorOf(player).runtimeAnimatorController);
        Assert.Empty(Scene.Sent);
    }

    [Fact]
    public void DismountingOnTheGroundRestoresTheOriginalAndResetsTheAnimator()
    {
        var player = NewPlayer(1);
        player.m_rightItem = new ItemDrop.ItemData { m_dropPrefab = ObjectDB.instance.GetItemPrefab("BeastHorn_Caller_Ygg") };
        var animator = AnimatorOf(player);
        var original = animator.runtimeAnimatorController;
        var saddle = Mount("DModer_Ygg3");
        saddle.RPC_RequestRespons(0, true);
        // The riding states are set here so the dismount can be seen to clear them.
        foreach (var name in new[] { "sitting", "attached", "wakeup" }) animator.SetBool(name, true);
        animator.SetFloat("forward_speed", 3f);
        animator.SetFloat("sideway_speed", 1f);

        player.StopDoodadControl();
        Assert.False(player.IsRiding());
        Assert.Same(original, animator.runtimeAnimatorController);
        Assert.False(animator.GetBool("sitting") || animator.GetBool("attached") || animator.GetBool("wakeup"));
        Assert.Equal((0f, 0f, true), (animator.GetFloat("forward_speed"), animator.GetFloat("sideway_speed"), animator.GetBool("onGround")));
        // The horn held before mounting is shown in the right hand again after the dismount.
        Assert.Equal("BeastHorn_Caller_Ygg", player.GetComponent<VisEquipment>().m_rightItem);
        Assert.Equal(("DR_RestoreRidingController", ZNetView.Everybody), Scene.Sent[^1]);

        // A controller assigned after the dismount must survive AttachStop, so a later stop may
        // not put the earlier original back over it.
        var fresh = new RuntimeAnimatorController { animationClips = original.animationClips };
        animator.runtimeAnimatorController = fresh;
        saddle.RPC_RequestRespons(0, true);
        player.AttachStop();
        Assert.Same(fresh, animator.runtimeAnimatorController);
    }

    [Fact]
    public void ARiderCantDismountWhileTheMountIsOffTheGround()
    {
        var player = NewPlayer(1);
        var saddle = Mount("DModer_Ygg3");
        saddle.RPC_RequestRespons(0, true);
        // With the mount flying, StopDoodadControl is refused: the player stays mounted, an empty
        // center message is shown and the riding clip stays in place.
        saddle.m_character.m_flying = true;
        player.StopDoodadControl();
        Assert.True(player.IsRiding());
        Assert.Equal(new[] { "" }, Messages(Center));
        Assert.Same(Riding, Clip(player, "idle"));
    }

    [Fact]
    public void OtherClientsFollowTheRidersAnimationButNotTheirOwnEcho()
    {
        var rider = NewPlayer(2, local: false);
        var original = AnimatorOf(rider).runtimeAnimatorController;
        NewPlayer(1, 50f);
        Mount("DModer_Ygg3", 20f);
        // From here on, calls count as sent by session 2, the rider's peer, because the stub's
        // InvokeRPC uses s_sessionID as the sender.
        ZDOMan.s_sessionID = 2;
        // Here the only mount is a DModer_Ygg3 at x 20, and the apply call leaves the rider's
        // controller unchanged; closer mounts are spawned next.
        rider.m_nview.InvokeRPC(ZNetView.Everybody, "DR_ApplyRidingController");
        Assert.Same(original, AnimatorOf(rider).runtimeAnimatorController);

        Mount("DModer_Ygg", 4f);
        Mount("DModer_Ygg3", 3f);
        // With mounts at x 4 and x 3 the call now installs the riding clip, and the restore call
        // after it brings back the original.
        rider.m_nview.InvokeRPC(ZNetView.Everybody, "DR_ApplyRidingController");
        Assert.Same(Riding, Clip(rider, "idle"));
        rider.m_nview.InvokeRPC(ZNetView.Everybody, "DR_RestoreRidingController");
        Assert.Same(original, AnimatorOf(rider).runtimeAnimatorController);

        // Once the rider is the local player, its own apply call is treated as an echo and changes
        // nothing.
        Player.m_localPlayer = rider;
        rider.m_nview.InvokeRPC(ZNetView.Everybody, "DR_ApplyRidingController");
        Assert.Same(original, AnimatorOf(rider).runtimeAnimatorController);
    }

    [Fact]
    public void RegistryIgnoresAnEmptyControllerNameAndReplacesOnRegisteringAgain()
    {
        NewPlayer(1);
        var mount = Mount("dragon_ygg0_blue").m_character.gameObject;
        // An empty controller name can be registered, but ApplyCustomAnimationController then
        // returns false.
        RidingAnimation.RegisterCustomRidingAnimation("dragon_ygg0_blue", "");
        Assert.False(RidingAnimation.ApplyCustomAnimationController(mount));

        var other = Bundle.LoadAsset<RuntimeAnimatorController>("Other_Riding");
        other.animationClips = new[] { new AnimationClip { name = "walk" } };
        RidingAnimation.RegisterCustomRidingAnimation("dragon_ygg0_blue", "Player_DragonRiderRiding");
        // Registering a second time for the same prefab replaces the first name, so Other_Riding's
        // walk clip is installed and idle is no longer the default riding clip.
        RidingAnimation.RegisterCustomRidingAnimation("dragon_ygg0_blue", "Other_Riding");
        Assert.True(RidingAnimation.ApplyCustomAnimationController(mount));
        Assert.Same(other.animationClips[0], Clip(Player.m_localPlayer, "walk"));
        Assert.NotSame(Riding, Clip(Player.m_localPlayer, "idle"));
    }
}
