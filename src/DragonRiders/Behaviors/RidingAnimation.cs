using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace DragonRiders.Behaviors
{
    /// <summary>
    /// Manages animation controller swapping for riding other players or creatures.
    /// 
    /// DESIGN OVERVIEW:
    /// - AnimationClips are shared assets: overriding on one player affects all players using the same clip
    /// - RuntimeAnimatorController can be overridden per-instance on the Animator component
    /// - We store per-player backups keyed by GetInstanceID() since patches only have access to Player instances
    /// - Custom controllers are stored per-creature prefab name in a static registry that mods can populate
    /// 
    /// ALGORITHM:
    /// 1. When riding a creature, look up controller name from registry keyed by creature prefab name
    /// 2. Load controller from assets folder autobundle (e.g., "assets/driders/custom_controller.controller")
    /// 3. For each clip in original controller if clip names match, apply corresponding override
    /// 4. When dismounting, restore original controller and remove from backup storage
    /// </summary>
    public static class RidingAnimation
    {
        // Constants
        private const string BUNDLE_NAME = "driders";
        /// <summary>
        /// Returned when no controller is registered; ApplyCustomAnimationController treats it as
        /// "no override needed".
        /// </summary>
        private const string DEFAULT_CONTROLLER_NAME = "Player_animator";
        
        // Static registry: creature prefab name -> custom controller name
        private static readonly Dictionary<string, string> s_ridingControllers = new Dictionary<string, string>();
        
        // Per-player backups: instance ID -> original controller (keyed by Player.GetInstanceID())
        private static readonly Dictionary<int, RuntimeAnimatorController> s_originalControllers = new Dictionary<int, RuntimeAnimatorController>();

        /// Registers a custom riding animation controller for a creature prefab.
        /// Call this from other mods after loading their asset bundles.
        public static void RegisterCustomRidingAnimation(string prefabName, string controllerName)
        {
            // Null or empty names are ignored. Registering the same prefab again replaces its
            // earlier controller name.
            if (string.IsNullOrEmpty(prefabName) || string.IsNullOrEmpty(controllerName)) return;
            s_ridingControllers[prefabName] = controllerName;
        }

        /// Gets the custom riding controller name for a creature, or default if not registered.
        private static string GetCustomRidingController(GameObject creature)
        {
            if (creature == null) return DEFAULT_CONTROLLER_NAME;

            var prefabName = Utils.GetPrefabName(creature);
            return string.IsNullOrEmpty(prefabName) || !s_ridingControllers.TryGetValue(prefabName, out var controller)
                ? DEFAULT_CONTROLLER_NAME
                : controller;
        }

        /// Applies custom animation controller override to the player.
        /// Uses AnimatorOverrideController to store overrides in the Animator component.
        /// 
        /// PUBLIC API for other mods to call when riding custom creatures.
        /// 
        /// ALGORITHM:
        /// 1. Get player
        /// 2. Look up custom controller name by creature prefab name (default if not registered)
        /// 3. If default, return early (no override needed)
        /// 4. Load custom controller from asset bundle
        /// 5. Store original controller for restoration
        /// 6. Create AnimatorOverrideController and map clips by matching clip names
        /// 7. Apply overrides to player's Animator component
        public static bool ApplyCustomAnimationController(GameObject creature, Player player = null)
        {
            if (creature == null) return false;

            var targetPlayer = player ?? Player.m_localPlayer;
            if (targetPlayer == null) return false;

            var customControllerName = GetCustomRidingController(creature);
            if (customControllerName == DEFAULT_CONTROLLER_NAME) return false;

            var playerAnimator = targetPlayer.GetComponentInChildren<Animator>();
            if (playerAnimator == null) return false;

            // A missing bundle or controller returns false before any backup is stored, so the
            // animator is left untouched.
            var bundle = CreatureManager.PrefabManager.RegisterAssetBundle(BUNDLE_NAME, "assets");
            if (bundle == null) return false;

            var customController = bundle.LoadAsset<RuntimeAnimatorController>(customControllerName);
            if (customController == null) return false;

            var playerId = targetPlayer.GetInstanceID();
            // Only the first backup is kept. A second apply while mounted would otherwise save the
            // override as the "original".
            if (!s_originalControllers.ContainsKey(playerId))
                s_originalControllers[playerId] = playerAnimator.runtimeAnimatorController;

            // Wraps whatever controller is assigned now, which on a repeated apply is the previous
            // override.
            var overrideController = new AnimatorOverrideController(playerAnimator.runtimeAnimatorController);
        
            // Build lookup by clip name since clip references don't match between controller instances
            var customClips = new Dictionary<string, AnimationClip>();
            // If several custom clips share a name, the last one wins.
            foreach (var clip in customController.animationClips)
                customClips[clip.name] = clip;
        
            // Clips with no same-named custom clip keep their original animation.
            foreach (var originalClip in playerAnimator.runtimeAnimatorController.animationClips)
            {
                if (customClips.TryGetValue(originalClip.name, out var customClip))
                    overrideController[originalClip] = customClip;
            }

            playerAnimator.runtimeAnimatorController = overrideController;

            return true;
        }

        /// Restores the player's original animation controller.
        /// Called automatically when player stops riding.
        public static void RestoreOriginalController(Player player = null)
        {
            var targetPlayer = player ?? Player.m_localPlayer;
            if (targetPlayer == null) return;

            var playerId = targetPlayer.GetInstanceID();
            // Players that never got an override have no backup, so calling this for them does
            // nothing.
            if (!s_originalControllers.TryGetValue(playerId, out var originalController)) return;

            var playerAnimator = targetPlayer.GetComponentInChildren<Animator>();
            if (playerAnimator == null) return;

            playerAnimator.runtimeAnimatorController = originalController;
            // The backup is removed so the next mount records a fresh original.
            s_originalControllers.Remove(playerId);

            // Reset animator parameters to prevent stuck animations
            playerAnimator.SetBool("wakeup", false);
            playerAnimator.SetFloat("forward_speed", 0f);
            playerAnimator.SetFloat("sideway_speed", 0f);
            playerAnimator.SetBool("onGround", true);

            // Update equipment visuals to restore sword/tool
            var visEquipment = targetPlayer.GetComponent<VisEquipment>();
            // The component may be absent; the equipment refresh is then skipped.
            visEquipment?.UpdateEquipmentVisuals();
        }
    }

    /// Harmony patch: Apply custom animation controller when mounting via Sadle
    [HarmonyPatch(typeof(Sadle), nameof(Sadle.RPC_RequestRespons))]
    public static class Sadle_RPC_RequestRespons_Patch
    {
        private static void Postfix(Sadle __instance, long sender, bool granted)
        {
            // Only a granted request applies locally. Other clients apply it when the RPC below
            // reaches them.
            if (!granted || Player.m_localPlayer == null) return;
            if (__instance.m_character == null) return;

            // Apply locally
            var applied = RidingAnimation.ApplyCustomAnimationController(__instance.m_character.gameObject);
            
            // Broadcast to all clients if we applied it
            if (applied && Player.m_localPlayer.m_nview != null && Player.m_localPlayer.m_nview.IsValid())
            {
                // Sent only when an override was applied. Receivers skip it for their own local
                // player and look up the mount themselves.
                Player.m_localPlayer.m_nview.InvokeRPC(ZNetView.Everybody, "DR_ApplyRidingController");
            }
        }
    }

    /// Harmony patch: Restore original animation controller when dismounting
    [HarmonyPatch(typeof(Player), nameof(Player.AttachStop))]
    public static class Player_AttachStop_Patch
    {
        private static void Postfix(Player __instance)
        {
            if (__instance == null || !__instance.IsPlayer()) return;

            // Reset animator state immediately
            if (__instance.m_animator != null)
            {
                // Cleared before the controller swap, so the restored controller does not start in
                // a seated or attached state.
                __instance.m_animator.SetBool("sitting", false);
                __instance.m_animator.SetBool("attached", false);
            }

            // Restore controller locally
            RidingAnimation.RestoreOriginalController(__instance);

            // Broadcast restoration to all clients
            if (__instance.m_nview != null && __instance.m_nview.IsValid())
            {
                // Sent even when no override was applied. Receivers without a backup for this
                // player do nothing.
                __instance.m_nview.InvokeRPC(ZNetView.Everybody, "DR_RestoreRidingController");
            }
        }
    }
    
    [HarmonyPatch(typeof(Player), nameof(Player.Awake))]
    public static class Player_Awake_RegisterRPC_Patch
    {
        private static void Postfix(Player __instance)
        {
            // Registered on every player's view, so these RPCs can be received for any player, not
            // only the local one.
            if (__instance == null || __instance.m_nview == null) return;
            
            // Register RPCs for this player
            __instance.m_nview.Register("DR_ApplyRidingController", RPC_ApplyRidingController);
            __instance.m_nview.Register("DR_RestoreRidingController", RPC_RestoreRidingController);
        }
        
        private static void RPC_ApplyRidingController(long sender)
        {
            // Find the player who sent this RPC
            Player player = null;
            foreach (var p in Player.GetAllPlayers())
            {
                // The sender is matched against the user part of each player's ZDO id.
                if (p.m_nview != null && p.m_nview.GetZDO().m_uid.UserID == sender)
                {
                    player = p;
                    break;
                }
            }

            // The local player already applied or restored the controller in its own patch, so its
            // echo is ignored.
            if (player == null || player == Player.m_localPlayer) return;

            // Find their mount and apply animation
            var allSaddles = UnityEngine.Object.FindObjectsByType<Sadle>(FindObjectsSortMode.None);
            Sadle mount = null;
            var nearest = 5f;
            foreach (var saddle in allSaddles)
            {
                if (saddle == null || saddle.m_character == null)
                {
                    continue;
                }
                
                var distance = Vector3.Distance(player.transform.position, saddle.transform.position);

                // The nearest saddle within riding distance is the one the player sits on
                if (distance < nearest)
                {
                    mount = saddle;
                    nearest = distance;
                }
            }
            if (mount != null) RidingAnimation.ApplyCustomAnimationController(mount.m_character.gameObject, player);
        }
        
        private static void RPC_RestoreRidingController(long sender)
        {
            // Find the player who sent this RPC
            Player player = null;
            foreach (var p in Player.GetAllPlayers())
            {
                if (p.m_nview != null && p.m_nview.GetZDO().m_uid.UserID == sender)
                {
                    player = p;
                    break;
                }
            }
            
            // The local player already restored its controller in its own dismount patch.
            if (player == null || player == Player.m_localPlayer) return;
            
            RidingAnimation.RestoreOriginalController(player);
        }
    }
}
