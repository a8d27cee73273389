/*
 * Registers the dragon mod's content when the plugin starts and adds Harmony patches that give
 * tamed dragons extra behavior. Awake binds the server lock setting, then registers items, eggs,
 * creatures, attack items and effect prefabs through the manager libraries, applies every patch in
 * the assembly, and starts a config file watcher. A horn weapon broadcasts a "DragonFollow" RPC to
 * nearby listed dragons, and the handler registered in Tameable.Awake only obeys players who pass
 * CanCommand, which reads the "DragonOwner" ZDO key written on taming or first interaction. Other
 * patches move a creature's container contents into a tombstone, unpack loot items, land flying
 * dragons near their follow target and drop some log lines. MyTombstone is captured in
 * ZNetScene.Awake and must be set before any tombstone is spawned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using CreatureManager;
using DragonRiders.Behaviors;
using HarmonyLib;
using ItemManager;
using PieceManager;
using ServerSync;
using UnityEngine;
using CraftingTable = ItemManager.CraftingTable;
using PrefabManager = ItemManager.PrefabManager;

namespace DragonRiders
{
    /// <summary>
    /// The GUID is ModName joined to the Author constant with a dot. Harmony and ConfigSync use the
    /// same string, so changing it changes both the patch owner ID and the sync identity.
    /// </summary>
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class DragonRidersPlugin : BaseUnityPlugin
    {
        internal const string ModName = "DragonRiders";
        internal const string ModVersion = "2.1.8";
        internal const string Author = "Lorlevex";
        private const string ModGUID = Author + "." + ModName;
        /// <summary>
        /// BepInEx names a plugin's Config file after its GUID, so this is the file that
        /// SetupWatcher watches and ReadConfigValues checks for.
        /// </summary>
        private static string ConfigFileName = ModGUID + ".cfg";
        private static string ConfigFileFullPath = BepInEx.Paths.ConfigPath + Path.DirectorySeparatorChar + ConfigFileName;
        internal static string ConnectionError = "";
        /// <summary>
        /// Filled by ZNetScene_Awake_Patch and null until then. DropMeStuff and the Growup patch
        /// both instantiate it to hold a creature's items.
        /// </summary>
        public static GameObject MyTombstone;
        /// <summary>
        /// One Harmony instance keyed by the GUID; Awake calls PatchAll on it once every prefab has
        /// been registered.
        /// </summary>
        private readonly Harmony _harmony = new(ModGUID);
        public static readonly ManualLogSource DragonRidersLogger = BepInEx.Logging.Logger.CreateLogSource(ModName);

        /// <summary>
        /// MinimumRequiredVersion equals CurrentVersion, so ServerSync accepts no peer that runs a
        /// lower version of this plugin than the other side.
        /// </summary>
        private static readonly ConfigSync ConfigSync = new(ModGUID) { DisplayName = ModName, CurrentVersion = ModVersion, MinimumRequiredVersion = ModVersion };

        public Texture2D tex;
        private Sprite mySprite;
        private SpriteRenderer sr;

        #region New
        /// <summary>
        /// Prefix on Debug.Log(object). When it returns false, Harmony skips the original call, so
        /// any message whose text contains "PlatformUserID" is never logged. A null message makes
        /// the null-conditional chain yield null, the ?? turns that into false, and the message is
        /// logged as usual.
        /// </summary>
        [HarmonyPatch(typeof(UnityEngine.Debug))]
        private static class DebugPatch
        {
            
            /// <summary>
            /// The type array picks the single-argument Log(object) overload, so calls that go
            /// through the overload with a context object are not filtered.
            /// </summary>
            [HarmonyPatch("Log", new Type[] { typeof(object) })]
            private static bool Prefix(object message)
            {
                if ((message?.ToString().Contains("PlatformUserID") ?? false))
                {
                    return false;
                }
                return true;
            }
        }
        #endregion
        
        #region ConfigOptions
        /// <summary>
        /// Runs after every Tameable wakes, so each tameable creature gets the "DragonFollow"
        /// handler. The handler itself checks isdragon, and for creatures that are not listed it
        /// does nothing.
        /// </summary>
        [HarmonyPatch(typeof(Tameable), "Awake")]
        private static class HornCallPatch
        {
            private static void Postfix(Tameable __instance)
            {
                // The sender argument is ignored. id is the ZDOID of the player who blew the horn,
                // and tf is true to follow and false to release. The horn invokes the RPC for
                // everybody, so this runs on each peer that has the creature loaded.
                __instance.m_nview.Register<ZDOID, bool>("DragonFollow", delegate(long _, ZDOID id, bool tf)
                {
                    // Spawned instances carry the Unity "(Clone)" suffix. For example,
                    // "DModer_Ygg1(Clone)" becomes "DModer_Ygg1" before it is looked up in the
                    // isdragon list.
                    if (isdragon(__instance.name.Replace("(Clone)", string.Empty)))
                    {
                        // GetPlayer resolves the ZDOID to a Player object loaded on this peer. If
                        // that player is not present here, player is null and this peer ignores
                        // the call. CanCommand then limits orders to the recorded owner, or to
                        // anyone while the dragon has no owner.
                        Player player = __instance.GetPlayer(id);
                        if (player != null && CanCommand(player, __instance))
                        {
                            if (tf)
                            {
                                // The patrol point is reset in both branches, so a dragon told to
                                // follow or released does not return to an old patrol spot.
                                __instance.m_monsterAI.ResetPatrolPoint();
                                __instance.m_monsterAI.SetFollowTarget(player.gameObject);
                                // Only the ZDO owner writes to the shared object. The "follow" key
                                // stores the player's name while following and an empty string
                                // after release.
                                if (__instance.m_nview.IsOwner()) __instance.m_nview.GetZDO().Set("follow", player.GetPlayerName());
                            }
                            else
                            {
                                __instance.m_monsterAI.ResetPatrolPoint();
                                __instance.m_monsterAI.SetFollowTarget(null);
                                if (__instance.m_nview.IsOwner()) __instance.m_nview.GetZDO().Set("follow", "");
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Prefix on Humanoid.StartAttack, so swinging a specific horn item becomes the trigger for
        /// the dragon follow command.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), "StartAttack")]
        private static class Attack_Start_Patch
        {
            /// <summary>
            /// Holds the same names as isdragon. A creature must be in both lists to be called by
            /// the horn and also to obey, so a name added to only one list has no effect. A HashSet
            /// keeps the lookup cheap when every loaded character is tested.
            /// </summary>
            private static readonly HashSet<string> LIST = new HashSet<string>
            {
                "DModer_Ygg", "DModer_Ygg1", "DModer_Ygg2", "DModer_Ygg3", "DModer_Ygg4"
                , "dragon_ygg0_fire", "dragon_ygg1_fire", "dragon_ygg2_fire", "dragon_ygg3_fire"
                , "dragon_ygg4_fire", "dragon_ygg5_fire", "dragon_ygg6_fire", "DWhelp_Ygg"
                , "Legend_dragon_Smauger_ygg", "Legend_dragon_Nidhogg_ygg", "Legend_dragon_Astrid_Ygg"
                , "dragon_ygg1_blue", "dragon_ygg2_blue", "dragon_ygg3_blue", "Cannibal_Ygg", "Cannibal_Mini_Ygg"
                , "event_dragon_ygg1", "event_dragon_ygg2", "event_dragon_ygg3", "event_dragon_ygg4"
                , "event_dragon_ygg5", "event_dragon_ygg6", "dragon_rusty", "dragon_rusty2",
                "dragon_rusty3"
            };

            /// <summary>
            /// The primary attack calls the beasts to follow, and the secondary attack releases
            /// them.
            /// </summary>
            private static void Prefix(Humanoid __instance, bool secondaryAttack)
            {
                ItemDrop.ItemData currentWeapon = __instance.GetCurrentWeapon();
                // Only the local player's own attacks go on, so other humanoids' attacks and
                // remote players never send the broadcast from this client.
                if (currentWeapon == null || __instance != Player.m_localPlayer) return;

                // The weapon is matched by its drop prefab name. A weapon with no drop prefab
                // gives null, which does not match, so the method returns.
                if (currentWeapon.m_dropPrefab?.name != "BeastHorn_Caller_Ygg") return;
                string text = secondaryAttack ? "Release the Beasts" : "Call of the Beasts!";
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text);

                // Keeps characters whose prefab name is in LIST and that are no farther than 200
                // units from the local player. Only distances above 200 are excluded, so a dragon
                // exactly 200 units away is still called.
                List<Character> list = Character.GetAllCharacters().Where(x =>
                    LIST.Contains(Utils.GetPrefabName(x.gameObject)) &&
                    !(Vector3.Distance(x.transform.position, Player.m_localPlayer.transform.position) >
                      200f)).ToList();
                foreach (Character item in list) {
                    // Only creatures whose Tameable is marked commandable get the RPC. The bool
                    // sent is !secondaryAttack, so a primary attack sends true (follow) and a
                    // secondary attack sends false (release).
                    if (item.GetComponent<Tameable>().m_commandable)
                        item.m_nview.InvokeRPC(ZNetView.Everybody, "DragonFollow",
                            Player.m_localPlayer.GetZDOID(), !secondaryAttack);
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Order matters: the locking config entry is bound first, all content is registered next,
        /// and PatchAll runs after that so the patches are in place only once the prefabs are
        /// defined. The file watcher starts last.
        /// </summary>
        public void Awake()
        {
            // The last argument marks this entry as synchronized. It is then registered as
            // ServerSync's locking entry, which decides whether clients must use the server's
            // config values.
            _serverConfigLocked = config("General", "Force Server Config", true, "Force Server Config", true);
            ConfigSync.AddLockingConfigEntry(_serverConfigLocked);

            #region Items
            // Each Item and Creature here loads its prefab by name from the "driders" asset bundle
            // in the "assets" folder, so the prefab names must match the bundle's contents
            // exactly.
            var ItemDBoneSaddle = new Item("driders", "Saddle_DBone_Ygg", "assets");
            ItemDBoneSaddle.Name.English("Bone Saddle");
            ItemDBoneSaddle.Description.English("Advanced Saddle made of Bones and High quality materials");
            // The bone saddle needs a Forge of at least level 3 and uses ten Electrum_Bar_Ygg,
            // which is itself a mod item crafted further down.
            ItemDBoneSaddle.Crafting.Add(CraftingTable.Forge, 3);
            ItemDBoneSaddle.RequiredItems.Add("Electrum_Bar_Ygg", 10);
            ItemDBoneSaddle.RequiredItems.Add("BoneFragments", 100);
            ItemDBoneSaddle.RequiredItems.Add("ElderBark", 50);
            ItemDBoneSaddle.RequiredItems.Add("TrophyDragonQueen", 1);
            ItemDBoneSaddle.CraftAmount = 1;

            var ItemDrgDragonsHeart = new Item("driders", "DragonsHeart_Ygg", "assets");
            ItemDrgDragonsHeart.Name.English("DragonsHeart");
            ItemDrgDragonsHeart.Description.English("\"Dragon heart continues to beat with an otherworldly rhythm, emitting a soft, pulsating glow. The heart's energy, seemingly untouched by the passage of time, holds an ancient magic that is both captivating and mysterious.\"");
            
            // ItemManager drop entry: the Dragon creature has a 0.5 chance to drop exactly one
            // heart, since minimum and maximum are both 1.
            ItemDrgDragonsHeart.DropsFrom.Add("Dragon", 0.5f, 1, 1);

            var ItemSprtCrystalDHeart = new Item("driders", "Spirit_Crystal_Ygg", "assets");
            ItemSprtCrystalDHeart.Name.English("Spirit Crystal");
            ItemSprtCrystalDHeart.Description.English("Behold the \"Dragons Essence,\" a dragon essence of unparalleled beauty. Held within a delicate crystal, the crystal emits a captivating aura that shimmers with a kaleidoscope of colors. ");
            // With a chance of 1, every StoneGolem kill drops between 4 and 6 crystals.
            ItemSprtCrystalDHeart.DropsFrom.Add("StoneGolem", 1f, 4, 6);

            var ItemTrophyDrgSmauger = new Item("driders", "TrophySmauger_Ygg","assets");
            ItemTrophyDrgSmauger.Name.English("Smauger Trophy");

            var ItemDrgEssence = new Item("driders", "Dragon_Essence_Ygg","assets");
            ItemDrgEssence.Name.English("Dragon Essence");
            ItemDrgEssence.Description.English("A Spiritual Energy seems to be trapped inside of the crystal.");
            // Level 0 sets no minimum station level for the Artisan table. The essence consumes 30
            // Spirit_Crystal_Ygg, which come from the golem drop above.
            ItemDrgEssence.Crafting.Add(CraftingTable.ArtisanTable, 0);
            ItemDrgEssence.RequiredItems.Add("FreezeGland", 100);
            ItemDrgEssence.RequiredItems.Add("Spirit_Crystal_Ygg", 30);
            ItemDrgEssence.RequiredItems.Add("TrophyDragonQueen", 1);
            ItemDrgEssence.RequiredItems.Add("TrophySGolem", 1);

            ItemDrgEssence.CraftAmount = 1;

            var ItemDrgScale = new Item("driders", "DragonScale_Ygg","assets");
            ItemDrgScale.Name.English("Dragon Scale");
            ItemDrgScale.Description.English("The shiny metal-like dragon scale");

            var ItemElectrum = new Item("driders", "Electrum_Bar_Ygg","assets");
            ItemElectrum.Name.English("Electrum");
            ItemElectrum.Description.English("A bar of Electrum.");
            // Electrum is crafted one bar at a time at the Forge, from one copper, one silver and
            // 999 coins.
            ItemElectrum.Crafting.Add(CraftingTable.Forge, 1);
            ItemElectrum.RequiredItems.Add("Copper", 1);
            ItemElectrum.RequiredItems.Add("Silver", 1);
            ItemElectrum.RequiredItems.Add("Coins", 999);
            ItemElectrum.CraftAmount = 1;

            var ItemDrCrown = new Item("driders", "DragonCrown_Ygg","assets");
            ItemDrCrown.Name.English("Dragon Crown");
            ItemDrCrown.Description.English("");

            var ItemDrCrown1 = new Item("driders", "DragonCrown_Ygg1","assets");
            ItemDrCrown1.Name.English("Golden Crown");
            ItemDrCrown1.Description.English("");

            var ItemDrCrown2 = new Item("driders", "DragonCrown_Ygg2","assets");
            ItemDrCrown2.Name.English("The Conqueror's Black Dragon Crown");
            ItemDrCrown2.Description.English("");

            #endregion

            #region Möder Lineage
            // The eggs form a chain: the Möder egg needs the heart and essence items above, the
            // Fire and Horntail eggs each consume a Möder egg, and the Thunder egg consumes a Fire
            // egg. To get a Thunder egg you must therefore first craft a Möder egg and then a Fire
            // egg.
            var ItemDeggModer = new Item("driders", "Degg_Moder_Ygg","assets");
            ItemDeggModer.Name.English("Möder's Egg");
            ItemDeggModer.Description.English("A Mountain Dragon Egg. Möder Lineage.");
            ItemDeggModer.Crafting.Add(CraftingTable.ArtisanTable, 0);
            ItemDeggModer.RequiredItems.Add("DragonEgg", 1);
            ItemDeggModer.RequiredItems.Add("DragonTear", 1);
            ItemDeggModer.RequiredItems.Add("DragonsHeart_Ygg", 1);
            ItemDeggModer.RequiredItems.Add("Dragon_Essence_Ygg", 1);
            ItemDeggModer.CraftAmount = 1;

            // Each lineage has stage prefabs that can be tamed with the listed meats. FoodItems is
            // one comma-separated string of item prefab names. With CanSpawn false,
            // CreatureManager adds no natural world spawns for these creatures.
            var Dmoderygg = new Creature("driders", "DModer_Ygg","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };

            var DmoderyggTame = new Creature("driders", "DModer_Ygg1","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };

            var DmoderyggTameL2 = new Creature("driders", "DModer_Ygg2","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };
            // Only the later stages get the custom rider pose "Player_DragonRiderRiding". Stages
            // without this call keep the default riding animation.
            RidingAnimation.RegisterCustomRidingAnimation("DModer_Ygg2", "Player_DragonRiderRiding");

            var DmoderyggTameL3 = new Creature("driders", "DModer_Ygg3","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };
            RidingAnimation.RegisterCustomRidingAnimation("DModer_Ygg3", "Player_DragonRiderRiding");
            #region Multi Spit
            // Attack items are registered as Items so the attack prefabs the creatures use exist
            // in ObjectDB. Their display names and descriptions are only labels.
            Item Atk_IceSpit_L1 = new Item("driders","Atk_BabyIceSpit_Ygg","assets");
            Atk_IceSpit_L1.Name.English("Moder Baby Ice Spit");
            Atk_IceSpit_L1.Description.English("BabyIceSpitAtk");
            // RegisterPrefab adds a prefab that is not an item, such as a projectile, effect or
            // sound, so the game can find it by name at runtime. The returned GameObject is only
            // kept in a local variable.
            GameObject Ice_Spit_L1 = PrefabManager.RegisterPrefab("driders", "diceball_baby_projectile_Ygg", "assets");
            #endregion
            #endregion

            #region Fire Lineage
            // The Fire egg consumes a Möder egg plus a boss trophy, a red gem and 50 surtling
            // cores.
            var ItemDeggFire = new Item("driders", "Degg_Fire_Ygg","assets");
            ItemDeggFire.Name.English("Smauger's Egg");
            ItemDeggFire.Description.English("Scorchedtail Fire Dragon Egg. Smauger's Lineage");
            ItemDeggFire.Crafting.Add(CraftingTable.ArtisanTable, 0);
            ItemDeggFire.RequiredItems.Add("Degg_Moder_Ygg", 1);
            ItemDeggFire.RequiredItems.Add("TrophySeekerQueen", 1);
            ItemDeggFire.RequiredItems.Add("GemstoneRed", 1);
            ItemDeggFire.RequiredItems.Add("SurtlingCore", 50);
            ItemDeggFire.CraftAmount = 1;

            var DfireyggTameL1 = new Creature("driders", "dragon_ygg0_fire","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };

            var DfireyggTame = new Creature("driders", "dragon_ygg1_fire","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };

            var DfireyggTameL2 = new Creature("driders", "dragon_ygg2_fire","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };
            RidingAnimation.RegisterCustomRidingAnimation("dragon_ygg2_fire", "Player_DragonRiderRiding");

            var DfireyggTameL3 = new Creature("driders", "dragon_ygg3_fire","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };
            RidingAnimation.RegisterCustomRidingAnimation("dragon_ygg3_fire", "Player_DragonRiderRiding");
            
            #endregion
            #region Thunder Lineage
            // The Thunder egg needs the Fire egg, so it sits at the end of the Möder to Fire to
            // Thunder chain.
            var ItemDeggBlue = new Item("driders", "Degg_Blue_Ygg","assets");
            ItemDeggBlue.Name.English("Grimthor's Egg");
            ItemDeggBlue.Description.English("Thunderjaw Lightning Dragon Egg. Grimthor's Lineage");
            ItemDeggBlue.Crafting.Add(CraftingTable.ArtisanTable, 0);
            ItemDeggBlue.RequiredItems.Add("Degg_Fire_Ygg", 1);
            ItemDeggBlue.RequiredItems.Add("TrophyEikthyr", 1);
            ItemDeggBlue.RequiredItems.Add("Thunderstone", 50);
            ItemDeggBlue.CraftAmount = 1;

            var DblueyggTameL1 = new Creature("driders", "dragon_ygg0_blue","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };

            var DblueyggTame = new Creature("driders", "dragon_ygg1_blue","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };


            var DblueyggTameL2 = new Creature("driders", "dragon_ygg2_blue","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };
            RidingAnimation.RegisterCustomRidingAnimation("dragon_ygg2_blue", "Player_DragonRiderRiding");

            var DblueyggTameL3 = new Creature("driders", "dragon_ygg3_blue","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };
            RidingAnimation.RegisterCustomRidingAnimation("dragon_ygg3_blue", "Player_DragonRiderRiding");

            #endregion

            #region HornTail Lineage

            #region Fury Horntail
            // The Horntail egg branches off the Möder egg, alongside the Fire line, rather than
            // following on from the Fire egg.
            var ItemDeggHorntail = new Item("driders", "Degg_Horntail_Ygg","assets");
            ItemDeggHorntail.Name.English("Horntail Egg");
            ItemDeggHorntail.Description.English("A Horntail Dragon Egg.");
            ItemDeggHorntail.Crafting.Add(CraftingTable.ArtisanTable, 0);
            ItemDeggHorntail.RequiredItems.Add("Degg_Moder_Ygg", 1);
            ItemDeggHorntail.RequiredItems.Add("TrophyGoblinKing", 1);
            ItemDeggHorntail.RequiredItems.Add("Tar", 100);
            ItemDeggHorntail.RequiredItems.Add("Needle", 100);
            ItemDeggHorntail.CraftAmount = 1;

            // Three Horntail stages are defined. Only the last two are given the custom riding
            // animation, which matches the pattern of the other lineages.
            var DHorntailTameL1 = new Creature("driders", "Dragon_Horntail_Ygg","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };

            var DHorntailTameL2 = new Creature("driders", "Dragon_Horntail_Ygg1","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };

            var DHorntailTameL3 = new Creature("driders", "Dragon_Horntail_Ygg2","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };
            RidingAnimation.RegisterCustomRidingAnimation("Dragon_Horntail_Ygg2", "Player_DragonRiderRiding");

            var DHorntailTameL4 = new Creature("driders", "Dragon_Horntail_Ygg3","assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };
            RidingAnimation.RegisterCustomRidingAnimation("Dragon_Horntail_Ygg3", "Player_DragonRiderRiding");
            #endregion
            #region Wind Horntail
            // These attack items have empty English names and placeholder descriptions. They exist
            // so the creatures' attack prefabs resolve.
            Item Atk_SpikeWhip = new Item("driders", "ATK_AirSpikeWhip_Ygg", "assets");
            Atk_SpikeWhip.Name.English("");
            Atk_SpikeWhip.Description.English("...");

            Item AtkMeleeStopSwing = new Item("driders", "Atk_MeleeStopSwing_Ygg", "assets");
            AtkMeleeStopSwing.Name.English("");
            AtkMeleeStopSwing.Description.English("...");

            Item Atk_SpikeWhip_1_Ygg = new Item("driders", "ATK_SpikeWhip_Ygg", "assets");
            Atk_SpikeWhip_1_Ygg.Name.English("");
            Atk_SpikeWhip_1_Ygg.Description.English("...");

            Item Atk_SpikeWhip_2_Ygg = new Item("driders", "ATK_SpikeWhip_Black_Ygg", "assets");
            Atk_SpikeWhip_2_Ygg.Name.English("");
            Atk_SpikeWhip_2_Ygg.Description.English("...");

            Item Atk_Multispit_Poison_jj2 = new Item("driders", "ATK_Multispit_Poison_jj2", "assets");
            Atk_Multispit_Poison_jj2.Name.English("");
            Atk_Multispit_Poison_jj2.Description.English("...");

            Item Atk_Multispit_Poison_jj3 = new Item("driders", "ATK_Multispit_Poison_jj3", "assets");
            Atk_Multispit_Poison_jj3.Name.English("");
            Atk_Multispit_Poison_jj3.Description.English("...");

            Item Atk_Nova_Spike_jj3 = new Item("driders", "ATK_Nova_Spike","assets");
            Atk_Nova_Spike_jj3.Name.English("");
            Atk_Nova_Spike_jj3.Description.English("...");

            // Projectile, impact and area-of-effect prefabs for the spike and nova attacks are
            // registered by name alongside the attack items.
            GameObject _Spike_spit1_Ygg = PrefabManager.RegisterPrefab("driders", "spike_projectile_Ygg", "assets");
            GameObject _Spike_spit1_Ygg2 = PrefabManager.RegisterPrefab("driders", "spike_projectile_Ygg2", "assets");
            GameObject _Spike_spit1_Impact_jj2 = PrefabManager.RegisterPrefab("driders", "fx_Dfire_PurpFire_hit", "assets");
            GameObject _Spike_nova_Ygg = PrefabManager.RegisterPrefab("driders", "aoe_novaspike_Ygg", "assets");
            GameObject _Spike_nova_VFX_Ygg = PrefabManager.RegisterPrefab("driders", "fx_explorenovaspike_Ygg", "assets");


            // Each lineage's Elder prefab is registered with the same taming settings and food
            // list as the earlier stages, and is given the custom riding animation right away.
            var DHorntailTameL1_Wind = new Creature("driders", "DModer_Ygg4_Elder", "assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };
            RidingAnimation.RegisterCustomRidingAnimation("DModer_Ygg4_Elder", "Player_DragonRiderRiding");
            var DHorntailTameL1_Fire = new Creature("driders", "dragon_ygg4_fire_Elder", "assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };
            RidingAnimation.RegisterCustomRidingAnimation("dragon_ygg4_fire_Elder", "Player_DragonRiderRiding");

            var DHorntailTameL1_Blue = new Creature("driders", "dragon_ygg4_blue_Elder", "assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };
            RidingAnimation.RegisterCustomRidingAnimation("dragon_ygg4_blue_Elder", "Player_DragonRiderRiding");

            var DHorntailTameL1_Horn = new Creature("driders", "Dragon_Horntail_Ygg4_Elder", "assets")
            {
                CanBeTamed = true,
                FoodItems = "LoxMeat, CookedLoxMeat, SerpentMeat, SerpentMeatCooked, CookedBoneMawSerpentMeat, BoneMawSerpentMeat",
                CanSpawn = false
            };
            // The Horntail Elder prefab is handed to PieceManager's MaterialReplacer with the
            // UseUnityShader mode, which sets the shader handling used for its materials at
            // runtime.
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(
                DHorntailTameL1_Horn.Prefab, 
                PieceManager.MaterialReplacer.ShaderType.UseUnityShader);
            RidingAnimation.RegisterCustomRidingAnimation("Dragon_Horntail_Ygg4_Elder", "Player_DragonRiderRiding");
            #endregion
            #endregion
            #region SmokeII Lineage
            // More attack items, for the ice-spitting stages. Each internal prefab name must match
            // a bundle asset even when its label repeats another item's label.
            Item Atk_IceSpit_MD = new Item("driders", "Atk_Ice_Spit_MD_Ygg","assets");
            Atk_IceSpit_MD.Name.English("Moder Spit Atk");
            Atk_IceSpit_MD.Description.English("...");

            Item Atk_Iceball2_MD = new Item("driders", "iceball_attack_Ygg2", "assets");
            Atk_Iceball2_MD.Name.English("Möder Multi Atk");
            Atk_Iceball2_MD.Description.English("Multspit");

            Item Atk_MBite = new Item("driders", "d_bite_hatchling_Ygg","assets");
            Atk_MBite.Name.English("Möder Hatcling Bite");
            Atk_MBite.Description.English("Dhatchling Atk");

            Item Atk_MBiteL = new Item("driders", "d_biteL_hatchling_Ygg","assets");
            Atk_MBiteL.Name.English("Möder Hatcling Bite Left");
            Atk_MBiteL.Description.English("Dhatchling Atk");

            Item Atk_MBiteR = new Item("driders", "d_biteR_hatchling_Ygg","assets");
            Atk_MBiteR.Name.English("Möder Hatcling Bite Right");
            Atk_MBiteR.Description.English("Dhatchling Atk");

            Item Atk_MIceball = new Item("driders", "iceball_attack_Ygg","assets");
            Atk_MIceball.Name.English("Möder Ice Ball");
            Atk_MIceball.Description.English("Dhatchling Atk");

            Item Atk_MIceSpit = new Item("driders", "Atk_Dmoder_Spit_Ygg","assets");
            Atk_MIceSpit.Name.English("Möder Hatchtling Atk");
            Atk_MIceSpit.Description.English("Dhatchling Atk");

            Item Atk_MIceSpit2 = new Item("driders", "Atk_Dmoder_Spit_HatchlingYgg2","assets");
            Atk_MIceSpit2.Name.English("Möder Atk");
            Atk_MIceSpit2.Description.English("Dhatchling Atk");

            Item Atk_MIceSpitE = new Item("driders", "Atk_Ice_Spit_MD_Elder_Ygg","assets");
            Atk_MIceSpitE.Name.English("Möder Elder Atk");
            Atk_MIceSpitE.Description.English("Elder Atk");
            #endregion

            #region Smauger Lineage
            // Melee, dodge, spit and breath attacks for the fire stages. Several share the same
            // label, but each prefab name is distinct.
            Item Atk_DrgMelee = new Item("driders", "Dred_Attack1","assets");
            Atk_DrgMelee.Name.English("Fire Melee Atk Left");
            Atk_DrgMelee.Description.English("Fire Melee Atk");

            Item Atk_DrgMeleeB = new Item("driders", "Dred_Attack2","assets");
            Atk_DrgMeleeB.Name.English("Fire Melee Right");
            Atk_DrgMeleeB.Description.English("Fire Melee Atk");

            Item Atk_DrgMeleeHG = new Item("driders", "Dred_Attack3","assets");
            Atk_DrgMeleeHG.Name.English("Fire Hatchtling Atk");
            Atk_DrgMeleeHG.Description.English("Fire Melee Atk");

            Item Atk_DrgMeleeHB = new Item("driders", "Dred_Attack4","assets");
            Atk_DrgMeleeHB.Name.English("Fire Hatchtling Atk");
            Atk_DrgMeleeHB.Description.English("Fire Melee Atk");

            Item Atk_DrgMeleeF = new Item("driders", "Dred_Attack5","assets");
            Atk_DrgMeleeF.Name.English("Fire Flying Scratch");
            Atk_DrgMeleeF.Description.English("Fire Melee Atk");

            Item Atk_DrgDodgeL = new Item("driders", "Dred_Dodge_Ygg","assets");
            Atk_DrgDodgeL.Name.English("Fire JumpL Atk");
            Atk_DrgDodgeL.Description.English("FireDragon Atk");

            Item Atk_DrgDodgeR = new Item("driders", "Dred_Dodge_Ygg2","assets");
            Atk_DrgDodgeR.Name.English("Fire JumpR Atk");
            Atk_DrgDodgeR.Description.English("FireDragon Atk");
            
            Item Atk_DmSpitFlamesHT = new Item("driders", "Atk_DSmaug_Spit_Hatchling_Ygg","assets");
            Atk_DmSpitFlamesHT.Name.English("Fire Hatchtling Atk");
            Atk_DmSpitFlamesHT.Description.English("FireHatchling Atk");

            Item Atk_DmSpitFlamesDrg = new Item("driders", "Atk_Dsmaug_Spit_Ygg2","assets");
            Atk_DmSpitFlamesDrg.Name.English("Fire Dragon Atk");
            Atk_DmSpitFlamesDrg.Description.English("FireDragon Atk");

            Item Atk_DmBreatheFlames = new Item("driders", "DragonFBreathe_Ygg","assets");
            Atk_DmBreatheFlames.Name.English("Fire Dragon Atk");
            Atk_DmBreatheFlames.Description.English("FireDragon Atk");

            #endregion


            #region Thunder Jaw Lineage
            // Lightning ball, stomp and spit attacks for the thunder stages. Some reuse names in
            // the Atk_IceSpit_MD series but load different prefabs.
            Item Atk_IceSpit_MD1 = new Item("driders", "Atk_DTJ_Spit_Ygg","assets");
            Atk_IceSpit_MD1.Name.English("TJaw Lightning Ball");
            Atk_IceSpit_MD1.Description.English("Lightning_Ball");

            Item Atk_Stomp1 = new Item("driders", "DTJ_Punch_Ygg1","assets");
            Atk_Stomp1.Name.English("TJaw Punch Stomp");
            Atk_Stomp1.Description.English("PunchStomp");

            Item Atk_Stomp2 = new Item("driders", "DTJ_Punch_Ygg2","assets");
            Atk_Stomp2.Name.English("TJaw Punch Stomp");
            Atk_Stomp2.Description.English("PunchStomp");

            Item Atk_IceSpit_MD2 = new Item("driders", "Atk_Tjaw_Spit_Hatchling_Ygg","assets");
            Atk_IceSpit_MD2.Name.English("Thunder Jaw Spit");
            Atk_IceSpit_MD2.Description.English("TJspit");

            Item Atk_IceSpit_MD3 = new Item("driders", "Atk_Hatchling_Tjaw_Ygg","assets");
            Atk_IceSpit_MD3.Name.English("Thunder Jaw Spit");
            Atk_IceSpit_MD3.Description.English("TJspit");

            Item Atk_Bitestomp = new Item("driders", "Atk_stompmoder_ygg","assets");
            Atk_Bitestomp.Name.English("BiteStomp");
            Atk_Bitestomp.Description.English("Bitestompy");

            Item Atk_IceSpit_MD4 = new Item("driders", "Atk_Dsmaug_Spit_Ygg3","assets");
            Atk_IceSpit_MD4.Name.English("SpitRedBall");
            Atk_IceSpit_MD4.Description.English("SpitRedball");

            #endregion


            #region Effects
            // Projectile, impact and screen effect prefabs that the attacks and creatures refer to
            // by name, including the crosshair effects.
            GameObject VFX_TJaw_Stomp = PrefabManager.RegisterPrefab("driders", "fx_punch_Ygg", "assets");

            GameObject Fireball_hatchling = PrefabManager.RegisterPrefab("driders", "dfireball_projectile_Ygg1", "assets");

            GameObject Fireball = PrefabManager.RegisterPrefab("driders", "dfireball_projectile_Ygg2", "assets");

            GameObject Smoke_VFX_MoMi = PrefabManager.RegisterPrefab("driders", "vfx_RDBreathe_coldbreath", "assets");

            GameObject Smauger_VFX_dredfireball = PrefabManager.RegisterPrefab("driders", "projectile_firedragon_ygg", "assets");

            GameObject Smauger_VFX_dredfireballHatchling = PrefabManager.RegisterPrefab("driders", "dfireball_projectile_Ygg3", "assets");

            GameObject Iceball = PrefabManager.RegisterPrefab("driders", "IceSpitball_projectile_Ygg", "assets");

            GameObject SpitIceballModer = PrefabManager.RegisterPrefab("driders", "Dm_projectile_Ygg", "assets");
            GameObject IceLeftOver = PrefabManager.RegisterPrefab("driders", "Dm_IceLeftOver_Ygg", "assets");
            GameObject mimirsfx_stomp = PrefabManager.RegisterPrefab("driders", "fx_DJaw_stomp_Ygg", "assets");
            GameObject mimirsfx_thunderball = PrefabManager.RegisterPrefab("driders", "dthunderball_projectile_Ygg", "assets");
            GameObject mimirsfx_thunderballHatchling = PrefabManager.RegisterPrefab("driders", "fx_Hitsparklightning_ygg", "assets");
            GameObject mimirsfx_thunderballHatchlingTrail = PrefabManager.RegisterPrefab("driders", "Thunderball_projectile_Ygg", "assets");
            GameObject mimirs_HatchlingJaw_Trail = PrefabManager.RegisterPrefab("driders", "HatchlingThunderball_projectile_Ygg","assets");
            GameObject Mimirs_JRoar = PrefabManager.RegisterPrefab("driders", "sfx_boomsonicboom_Ygg", "assets");
            GameObject Mimirs_Slam = PrefabManager.RegisterPrefab("driders", "vfx_slamsmaug_dragon_Ygg", "assets");
            GameObject SpitFireSmoke_VFX = PrefabManager.RegisterPrefab("driders", "vfx_smokesmaug_Ygg", "assets");
            GameObject Smauger_VFX_BreathFire = PrefabManager.RegisterPrefab("driders", "vfx_breathesmauger_ygg", "assets");
            GameObject Smauger_VFX_BreathFire1 = PrefabManager.RegisterPrefab("driders", "vfx_startbreathe_Ygg", "assets");
            GameObject Smauger_VFX_Roar = PrefabManager.RegisterPrefab("driders", "vfx_slammajamma_ygg", "assets");
            GameObject Mimirs_vfx_Icecrystalblock = PrefabManager.RegisterPrefab("driders", "vfx_iceblocker_destroyedmoder_yggy", "assets");
            GameObject Mimirs_vfx_thunderJaw = PrefabManager.RegisterPrefab("driders", "fx_thunderjump_Ygg", "assets");
            GameObject crosshair_darksmoke_vfx = PrefabManager.RegisterPrefab("driders", "vfx_Crosshair_Darksmoke_Ygg", "assets");
            GameObject crosshair_electric_vfx = PrefabManager.RegisterPrefab("driders", "vfx_Crosshair_Electric_Ygg", "assets");
            GameObject crosshair_ice_vfx = PrefabManager.RegisterPrefab("driders", "vfx_Crosshair_Ice_Ygg", "assets");

            #endregion

            #region Lox
            // Attack items and spawn, petting and summon effects for the lox creatures, registered
            // the same way as the dragon ones.
            Item Atk_Bite = new Item("driders", "SLox_bite_atk_ygg","assets");
            Atk_Bite.Name.English("Lox Bite");

            Item Atk_Stomp = new Item("driders", "SLox_Stomp_atk_Ygg","assets");
            Atk_Stomp.Name.English("Lox Stomp");


            GameObject VFX_Spawn_SnowLoxSpawn = PrefabManager.RegisterPrefab("driders", "Orb_Snow_spawn_Ygg", "assets");
            GameObject VFX_Spawn_FrostLoxSpawn = PrefabManager.RegisterPrefab("driders", "Orb_Frost_spawn_Ygg", "assets");
            GameObject VFX_Spawn_FireLoxSpawn = PrefabManager.RegisterPrefab("driders", "Orb_Fire_spawn_Ygg", "assets");
            GameObject VFX_Spawn_SpringJumpLoxSpawn = PrefabManager.RegisterPrefab("driders", "Orb_Dark_spawn_Ygg", "assets");
            GameObject VFX_Petting = PrefabManager.RegisterPrefab("driders", "loxpetting_fx_Ygg", "assets");
            GameObject VFX_Conure = PrefabManager.RegisterPrefab("driders", "fx_summon_lox_Yggy", "assets");
            GameObject VFX_Conure_Spawn = PrefabManager.RegisterPrefab("driders", "fx_summon_Lox_spawn", "assets");

            //Sounds
            GameObject sounds_Idle_Dragon = PrefabManager.RegisterPrefab("driders", "sfx_idle_dragon_ygg", "assets");

            GameObject sounds_Idle_Dragon_Fire = PrefabManager.RegisterPrefab("driders", "sfx_idle_dragon_ygg2", "assets");


            GameObject sfx_idle_dragonDive = PrefabManager.RegisterPrefab("driders", "sfx_gliding_new_dragon", "assets");

            #endregion

            #region Dragons Two-Heads
            // Effects for the two-headed dragons. The three flame effects are also registered for
            // shader swapping through the same MaterialReplacer call as the Horntail Elder.
            GameObject fx_mouthburns2 = PrefabManager.RegisterPrefab("driders", "fx_Mouth_burning_Ygg", "assets");
            GameObject fx_mouthburnsdual = PrefabManager.RegisterPrefab("driders", "fx_Dual_DragonFlames_Ygg", "assets");
            GameObject fx_vfx_FlameBreath_Dual_Ygg = PrefabManager.RegisterPrefab("driders", "vfx_FlameBreath_Dual_Ygg", "assets");
            GameObject sfx_attack_flame = PrefabManager.RegisterPrefab("driders", "sfx_SpitDragonAdult_Ygg", "assets");
            GameObject vfx_SmashAttack = PrefabManager.RegisterPrefab("driders", "vfx_slamsmaug_dragon_normal_Ygg", "assets");
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(fx_mouthburns2.gameObject, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(fx_mouthburnsdual.gameObject, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(fx_vfx_FlameBreath_Dual_Ygg.gameObject, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);
            #endregion

            #region Dragons VFX
            // Death, hit, tame, pet and helmet activation effect prefabs, registered only by name.
            GameObject VFXDVFX_Dragon_Death = PrefabManager.RegisterPrefab("driders", "vfx_d_death_ygg", "assets");
            GameObject VFXDVFX_TailSlam_Dred_Death = PrefabManager.RegisterPrefab("driders", "vfx_Dred_TailSlam", "assets");
            GameObject VFXDVFX_Slap_Swish = PrefabManager.RegisterPrefab("driders", "sfx_dred_attack_swipe", "assets");
            GameObject VFXDVFX_Slap_Swish_Hit = PrefabManager.RegisterPrefab("driders", "sfx_dred_punch_Ygg", "assets");
            GameObject VFXDVFX_VFX_B_hit = PrefabManager.RegisterPrefab("driders", "vfx_hitblood_Ygg", "assets");
            GameObject VFXDVFX_Dragon_Death_Main = PrefabManager.RegisterPrefab("driders", "vfx_DeathPoofy_Ygg", "assets");
            GameObject VFXDVFX_Dragon_Death_Egg = PrefabManager.RegisterPrefab("driders", "vfx_EggPoof_Ygg", "assets");
            GameObject VFXDVFX_Dragon_Death_Moder = PrefabManager.RegisterPrefab("driders", "vfx_DMDestroy_Ygg", "assets");
            GameObject VFXDVFX_Dragon_Death_Moder_IceHit = PrefabManager.RegisterPrefab("driders", "vfx_DMicehit_Ygg", "assets");
            GameObject VFXDVFX_FireDragon_Fire_hit = PrefabManager.RegisterPrefab("driders", "fx_Dfire_Fire_hit", "assets");

            GameObject vfx_SootheEffect = PrefabManager.RegisterPrefab("driders", "vfx_soothe_Drider_Ygg", "assets");
            GameObject vfx_ActivateHelmet = PrefabManager.RegisterPrefab("driders", "fx_GP_Dhelm_Activation_Ygg", "assets");
            GameObject vfx_TameDrider = PrefabManager.RegisterPrefab("driders", "fx_Tame_Drider_Ygg", "assets");
            GameObject vfx_HatchlingM_PET = PrefabManager.RegisterPrefab("driders", "fx_PEThatchling_Ygg", "assets");
            GameObject vfx_MoederM_PET = PrefabManager.RegisterPrefab("driders", "fx_PETDmoder_Ygg", "assets");
            GameObject vfx_Direwolf_PET = PrefabManager.RegisterPrefab("driders", "fx_PETDirewolf_Ygg", "assets");
            #endregion

            #region Dragon's Sounds
            // Flight, spit and horn sound prefabs, plus a few more effects.
            GameObject sfx_d_takeoff_Ygg = PrefabManager.RegisterPrefab("driders", "sfx_flap_d_Ygg", "assets");
            GameObject sfx_d_gliding_Ygg = PrefabManager.RegisterPrefab("driders", "sfx_glide_d_Ygg", "assets");
            GameObject sfx_d_Spit_Ygg = PrefabManager.RegisterPrefab("driders", "sfx_DMSpit_Ygg", "assets");
            GameObject sfx_d_boing_Ygg = PrefabManager.RegisterPrefab("driders", "sfx_BeastHorn_Ygg", "assets");

            GameObject BloodExplosion_VFX = PrefabManager.RegisterPrefab("driders", "vfx_blood_explosion_Ygg", "assets");
            GameObject IceSpitball_MD = PrefabManager.RegisterPrefab("driders", "iceball_projectile_Ygg", "assets");
            GameObject Fenrir_VFX_Step1 = PrefabManager.RegisterPrefab("driders", "fx_fenrir_footstep_run", "assets");
            #endregion
            // PatchAll finds every [HarmonyPatch] class in this assembly, including the nested
            // patch classes in this class, and applies them under this plugin's Harmony ID.
            var assembly = Assembly.GetExecutingAssembly();
            _harmony.PatchAll(assembly);
            SetupWatcher();
        }
        /// <summary>
        /// Multiplies fly-fast, run and fly-turn speed on the scene's prefab, so creatures spawned
        /// afterwards get the new values. The factor compounds: applying 1.5 twice gives 2.25 times
        /// the original speed. It returns quietly when the scene, the prefab or its Humanoid is
        /// missing.
        /// </summary>
        private void ChangeDragonSpeed(ZNetScene instance, string prefab, float newSpeed)
        {
            if (!instance) return;
            GameObject Dragon = instance.GetPrefab(prefab);
            if (!Dragon) return;
            Humanoid Humanoid = Dragon.GetComponent<Humanoid>();
            if (!Humanoid) return;
            Humanoid.m_flyFastSpeed = Humanoid.m_flyFastSpeed * newSpeed;
            Humanoid.m_runSpeed = Humanoid.m_runSpeed * newSpeed;
            Humanoid.m_flyTurnSpeed = Humanoid.m_flyTurnSpeed * newSpeed;
        }
        /// <summary>
        /// Writes current config values to disk when the plugin object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            Config.Save();
        }

        #region ConfigOptions

        /// <summary>
        /// Watches the BepInEx config folder for this plugin's file. SynchronizingObject makes the
        /// events run on the thread BepInEx's ThreadingHelper provides, so Config.Reload is not
        /// called from the watcher's background thread.
        /// </summary>
        private void SetupWatcher()
        {
            FileSystemWatcher watcher = new(BepInEx.Paths.ConfigPath, ConfigFileName);
            watcher.Changed += ReadConfigValues;
            watcher.Created += ReadConfigValues;
            watcher.Renamed += ReadConfigValues;
            watcher.IncludeSubdirectories = true;
            watcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
            watcher.EnableRaisingEvents = true;
        }
        /// <summary>
        /// Shared by the Changed, Created and Renamed events. It returns if the file is absent, and
        /// otherwise reloads the whole Config. Any exception is caught and logged as a format
        /// problem, so a broken file does not crash the game.
        /// </summary>
        private void ReadConfigValues(object sender, FileSystemEventArgs e)
        {
            if (!File.Exists(ConfigFileFullPath)) return;
            try
            {
                DragonRidersLogger.LogDebug("ReadConfigValues called");
                Config.Reload();
            }
            catch
            {
                DragonRidersLogger.LogError($"There was an issue loading your {ConfigFileName}");
                DragonRidersLogger.LogError("Please check your config entries for spelling and format!");
            }
        }

        #region ConfigOptions
        /// <summary>
        /// Assigned in Awake before any other setting is bound. The null! only quiets the
        /// nullability checker until then.
        /// </summary>
        private static ConfigEntry<bool> _serverConfigLocked = null!;

        /// <summary>
        /// Every setting goes through this wrapper. It adds a sync marker to the description, binds
        /// the entry in the BepInEx config, and registers it with ServerSync. For example, "Force
        /// Server Config" with synchronization on is saved with the description "Force Server
        /// Config [Synced with Server]".
        /// </summary>
        private ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description, bool synchronizedSetting = true)
        {
            ConfigDescription extendedDescription =
                new(
                    description.Description +
                    (synchronizedSetting ? " [Synced with Server]" : " [Not Synced with Server]"),
                    description.AcceptableValues, description.Tags);
            ConfigEntry<T> configEntry = Config.Bind(group, name, value, extendedDescription);

            SyncedConfigEntry<T> syncedConfigEntry = ConfigSync.AddConfigEntry(configEntry);
            // When SynchronizedConfig is false, ServerSync leaves this entry to each client even
            // though the entry is registered with it.
            syncedConfigEntry.SynchronizedConfig = synchronizedSetting;

            return configEntry;
        }

        /// <summary>
        /// Convenience overload that wraps a plain description string in a ConfigDescription and
        /// then uses the main wrapper.
        /// </summary>
        private ConfigEntry<T> config<T>(string group, string name, T value, string description, bool synchronizedSetting = true) => config(group, name, value, new ConfigDescription(description), synchronizedSetting);

        /// <summary>
        /// When passed as a config tag, Browsable false tells the ConfigurationManager UI to hide
        /// the setting.
        /// </summary>
        private class ConfigurationManagerAttributes
        {
            public bool? Browsable = false;
        }

        /// <summary>
        /// Validator for keyboard shortcut settings. It accepts any value unchanged and only adds
        /// the list of valid key codes to the config file description.
        /// </summary>
        private class AcceptableShortcuts : AcceptableValueBase
        {
            public AcceptableShortcuts() : base(typeof(KeyboardShortcut)) { }
            public override object Clamp(object value) => value;
            public override bool IsValid(object value) => true;

            public override string ToDescriptionString() =>
                "# Acceptable values: " + string.Join(", ", KeyboardShortcut.AllKeyCodes);
        }

        #endregion
        #endregion
        /// <summary>
        /// Exact, case-sensitive name match, with a new list built on each call. The RPC handler
        /// strips "(Clone)" before calling it, so plain prefab names are expected here.
        /// </summary>
        private static bool isdragon(string name)
        {
            var list = new List<string>
            {
                "DModer_Ygg", "DModer_Ygg1", "DModer_Ygg2", "DModer_Ygg3", "DModer_Ygg4"
                , "dragon_ygg0_fire", "dragon_ygg1_fire", "dragon_ygg2_fire", "dragon_ygg3_fire"
                , "dragon_ygg4_fire", "dragon_ygg5_fire", "dragon_ygg6_fire", "DWhelp_Ygg"
                , "Legend_dragon_Smauger_ygg", "Legend_dragon_Nidhogg_ygg", "Legend_dragon_Astrid_Ygg"
                , "dragon_ygg1_blue", "dragon_ygg2_blue", "dragon_ygg3_blue", "Cannibal_Ygg", "Cannibal_Mini_Ygg"
                , "event_dragon_ygg1", "event_dragon_ygg2", "event_dragon_ygg3", "event_dragon_ygg4"
                , "event_dragon_ygg5", "event_dragon_ygg6", "dragon_rusty", "dragon_rusty2", "dragon_rusty3"

            };
            return list.Contains(name);
        }

        #region Tombstone

        #region ZNet
        /// <summary>
        /// Prefix on ZNetScene.Awake. It grabs the vanilla player tombstone from the scene's prefab
        /// list so creature items can be dropped into one. If no prefab has that name, Find returns
        /// null and MyTombstone stays null.
        /// </summary>
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        public static class ZNetScene_Awake_Patch
        {
            public static bool hasSpawned;

            [HarmonyPrefix]
            public static void Prefix(ZNetScene __instance)
            {
                if (__instance == null)
                {
                    UnityEngine.Debug.LogWarning("thrall buddy: No ZnetScene found");
                    return;
                }

                // Matches the prefab name exactly. The reference is kept for the rest of the
                // session and replaced each time a scene wakes.
                MyTombstone = __instance.m_prefabs.Find(x => x.name == "Player_tombstone");
            }
        }
        #endregion

        /// <summary>
        /// Called from each MonsterAI's death event. It empties the first Container found in the
        /// creature's children into a temporary inventory, spawns a tombstone at the body's center
        /// and moves the items into the grave. It does nothing when there is no container, and it
        /// logs when the container is empty.
        /// </summary>
        public static void DropMeStuff(MonsterAI monsterAI)
        {
            var height = 1;
            var width = 1;
            var text = "Temp";
            Sprite sprite = null;
            Inventory inventory1 = null;
            Inventory clone = null;
            var comp = monsterAI.GetComponentInChildren<Container>();
            if (comp != null)
            {
                inventory1 = comp.GetInventory();

                if (inventory1 != null)
                {
                    // The temporary inventory is one cell larger in each dimension. A 4x2
                    // container, for example, gives a 5x3 clone, so MoveAll has room for every
                    // stack.
                    height = inventory1.GetHeight() + 1;
                    width = inventory1.GetWidth() + 1;
                    sprite = inventory1.GetBkg();
                    text = inventory1.GetName();

                    clone = new Inventory(text, sprite, width, height);
                    // Items are moved first and the source is cleared after, so a second death
                    // event or reload cannot find them still in the container.
                    clone.MoveAll(inventory1);

                    // empty containers
                    inventory1.RemoveAll();
                }

                if (clone != null && clone.NrOfItems() > 0)
                {
                    var humanoid = monsterAI.GetComponent<Humanoid>();
                    // The tombstone is placed at the humanoid's center point and takes the
                    // creature's rotation.
                    var tomb = UnityEngine.Object.Instantiate(MyTombstone, humanoid.GetCenterPoint(),
                        monsterAI.transform.rotation);
                    tomb.GetComponent<Container>().GetInventory()
                        .MoveInventoryToGrave(clone);
                    var component = tomb.GetComponent<TombStone>();
                    var m_name = humanoid.m_name;
                    // The Unity instance ID of the creature's ZNetView is passed to
                    // TombStone.Setup as the owner ID, together with the creature's display name.
                    var instanceId = monsterAI.GetComponent<ZNetView>().GetInstanceID();
                    component.Setup(m_name, instanceId);
                    // The clone is emptied after the grave takes its items, so the temporary
                    // inventory keeps no copies.
                    clone.RemoveAll();
                }
                else
                {
                    UnityEngine.Debug.Log("No items to place in Monster Tombstone");
                }
            }
        }
        #endregion

        #region SaddleStuff
        /// <summary>
        /// Runs before every GrowUpdate on creatures that have a saddle in their children. Once the
        /// creature is past its grow time, its saddle container is emptied into a tombstone and the
        /// saddle is dropped, before the growth swaps in the adult form.
        /// </summary>
        [HarmonyPatch(typeof(Growup), nameof(Growup.GrowUpdate))]
        public static class Growup_GrowUpdate_Patch
        {
            [HarmonyPrefix]
            public static void Prefix(Growup __instance)
            {
                var CompSaddle = __instance.GetComponentInChildren<Sadle>();
                if (CompSaddle != null)
                {
                    // Only the valid network owner acts, so peers do not each spawn a tombstone.
                    // !(t <= growTime) means t > growTime: with a grow time of 3000 seconds,
                    // nothing happens at 3000 and the drop happens at 3001.
                    if (__instance.GetComponent<ZNetView>().IsValid() &&
                        __instance.GetComponent<ZNetView>().IsOwner() &&
                        !(__instance.GetComponent<MonsterAI>().GetTimeSinceSpawned().TotalSeconds <= __instance.m_growTime))
                    {
                        // Same copy, clear and grave steps as DropMeStuff, inlined here for the
                        // saddle container.
                        var height = 1;
                        var width = 1;
                        var text = "Temp";
                        Sprite sprite = null;
                        Inventory inventory1 = null;
                        Inventory clone = null;
                        var comp = __instance.GetComponentInChildren<Container>();
                        if (comp != null)
                        {
                            inventory1 = comp.GetInventory();

                            if (inventory1 != null)
                            {
                                height = inventory1.GetHeight() + 1;
                                width = inventory1.GetWidth() + 1;
                                sprite = inventory1.GetBkg();
                                text = inventory1.GetName();

                                clone = new Inventory(text, sprite, width, height);
                                clone.MoveAll(inventory1);

                                // empty containers
                                inventory1.RemoveAll();
                            }
                        }


                        if (clone != null && clone.NrOfItems() > 0)
                        {
                            var tomb = UnityEngine.Object.Instantiate(MyTombstone,
                                __instance.GetComponent<Humanoid>().GetCenterPoint(), __instance.transform.rotation);
                            tomb.GetComponent<Container>().GetInventory()
                                .MoveInventoryToGrave(clone);
                            var component = tomb.GetComponent<TombStone>();
                            var m_name = __instance.GetComponent<Humanoid>().m_name;
                            var instanceId = __instance.GetComponent<ZNetView>().GetInstanceID();
                            component.Setup(m_name, instanceId);
                            clone.RemoveAll();
                        }
                        else
                        {
                            UnityEngine.Debug.Log("No items to place in Monster Tombstone");
                        }

                        // The saddle item is dropped at the creature's position whether or not any
                        // items went into a tombstone.
                        var TameSaddle = __instance.GetComponent<Tameable>();
                        TameSaddle.DropSaddle(__instance.transform.position);
                    }
                }
            }
        }
        #endregion
        #region AI_UPDATE
        /// <summary>
        /// Every MonsterAI, not only dragons, gets the death handler, so any creature with a child
        /// Container leaves its contents in a tombstone when it dies.
        /// </summary>
        [HarmonyPatch(typeof(MonsterAI), nameof(MonsterAI.Awake))]
        public static class MonsterAi_Awake_Patch
        {
            [HarmonyPostfix]
            public static void Postfix(MonsterAI __instance)
            {
                var humanoid = __instance.GetComponent<Humanoid>();
                humanoid.m_onDeath += () => { DropMeStuff(__instance); };
            }
        }
        #endregion

        #region Use-Items
        /// <summary>
        /// Postfix on Humanoid.UseItem that turns certain items into bundles of rewards when they
        /// are used from the inventory screen.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid),nameof(Humanoid.UseItem))]
        public static class HumanoidPatch
        {
            public static void Postfix(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item,
                bool fromInventoryGui)
            {
                // A null inventory means the humanoid's own inventory. The item must still be in
                // it, and the use must come from the inventory GUI; otherwise nothing is unpacked.
                if (inventory == null) inventory = __instance.m_inventory;
                if (!inventory.ContainsItem(item)) return;
                if (!fromInventoryGui) return;
                // All four handlers run in turn. Each acts only when the item's name contains its
                // own key, so a normal item passes through all four unchanged.
                Set1(__instance, inventory, item);
                Set2(__instance, inventory, item);
                Set3(__instance, inventory, item);
                Set4(__instance,inventory, item);
            }

            private static void Set1(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item)
            {
                
                var prefab1 = ObjectDB.instance.GetItemPrefab("Coins");
                var prefab2 = ObjectDB.instance.GetItemPrefab("RawMeat");
                var prefab3 = ObjectDB.instance.GetItemPrefab("LeatherScraps");
                // The check is a lowercased substring match on the shared item name, so
                // "SnowBoar_Item_Ygg" in any casing matches.
                if (item.m_shared.m_name.ToLower().Contains("snowboar_item_ygg"))
                {
                    var flag1 = inventory.AddItem(prefab1, 1);
                    var flag2 = inventory.AddItem(prefab2, 2);
                    var flag3 = inventory.AddItem(prefab3, 1);
                    // The used item is consumed if at least one of the three adds succeeded.
                    // Pickup messages are shown for all three rewards in that case. If none fit,
                    // the no-room message is shown and the item stays.
                    if (flag1 || flag2 || flag3)
                    {
                        __instance.ShowPickupMessage(prefab1.GetComponent<ItemDrop>().m_itemData,
                            1);
                        __instance.ShowPickupMessage(prefab2.GetComponent<ItemDrop>().m_itemData,
                            2);
                        __instance.ShowPickupMessage(prefab3.GetComponent<ItemDrop>().m_itemData,
                            1);
                        inventory.RemoveOneItem(item);
                    }
                    else
                    {
                        __instance.Message(MessageHud.MessageType.Center, "$msg_noroom");
                    }
                    // The sound plays whether the unpacking worked or not.
                    UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("sfx_blob_jump"),
                    __instance.GetHeadPoint(), Quaternion.identity);
                }
            }
            private static void Set2(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item)
            {
                
                // The first loot box gives a Möder egg, a bone saddle and five resin.
                var prefab1 = ObjectDB.instance.GetItemPrefab("Degg_Moder_Ygg");
                var prefab2 = ObjectDB.instance.GetItemPrefab("Saddle_DBone_Ygg");
                var prefab3 = ObjectDB.instance.GetItemPrefab("Resin");
                if (item.m_shared.m_name.ToLower().Contains("lootbox_ygg1"))
                {
                    var flag1 = inventory.AddItem(prefab1, 1);
                    var flag2 = inventory.AddItem(prefab2, 1);
                    var flag3 = inventory.AddItem(prefab3, 5);
                    if (flag1 || flag2 || flag3)
                    {
                        __instance.ShowPickupMessage(prefab1.GetComponent<ItemDrop>().m_itemData,
                            1);
                        __instance.ShowPickupMessage(prefab2.GetComponent<ItemDrop>().m_itemData,
                            1);
                        __instance.ShowPickupMessage(prefab3.GetComponent<ItemDrop>().m_itemData,
                            5);
                        inventory.RemoveOneItem(item);
                    }
                    else
                    {
                        __instance.Message(MessageHud.MessageType.Center, "$msg_noroom");
                    }
                    UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("sfx_chest_open"),
                        __instance.GetHeadPoint(), Quaternion.identity);
                }
            }

            private static void Set3(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item)
            {
                
                // The second loot box gives a Fire egg instead of the Möder egg, with the same
                // saddle and resin.
                var prefab1 = ObjectDB.instance.GetItemPrefab("Degg_Fire_Ygg");
                var prefab2 = ObjectDB.instance.GetItemPrefab("Saddle_DBone_Ygg");
                var prefab3 = ObjectDB.instance.GetItemPrefab("Resin");
                if (item.m_shared.m_name.ToLower().Contains("lootbox_ygg2"))
                {
                    var flag1 = inventory.AddItem(prefab1, 1);
                    var flag2 = inventory.AddItem(prefab2, 1);
                    var flag3 = inventory.AddItem(prefab3, 5);
                    if (flag1 || flag2 || flag3)
                    {
                        __instance.ShowPickupMessage(prefab1.GetComponent<ItemDrop>().m_itemData,
                            1);
                        __instance.ShowPickupMessage(prefab2.GetComponent<ItemDrop>().m_itemData,
                            1);
                        __instance.ShowPickupMessage(prefab3.GetComponent<ItemDrop>().m_itemData,
                            5);
                        inventory.RemoveOneItem(item);
                    }
                    else
                    {
                        __instance.Message(MessageHud.MessageType.Center, "$msg_noroom");
                    }
                    UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("sfx_chest_open"),
                    __instance.GetHeadPoint(), Quaternion.identity);
                }
            }

            private static void Set4(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item)
            {
                
                // The third loot box gives a Thunder egg, a saddle and five SnowBoar items, and
                // each of those can be opened through Set1.
                var prefab1 = ObjectDB.instance.GetItemPrefab("Degg_Blue_Ygg");
                var prefab2 = ObjectDB.instance.GetItemPrefab("Saddle_DBone_Ygg");
                var prefab3 = ObjectDB.instance.GetItemPrefab("SnowBoar_Item_Ygg");
                if (item.m_shared.m_name.ToLower().Contains("lootbox_ygg3"))
                {
                    var flag1 = inventory.AddItem(prefab1, 1);
                    var flag2 = inventory.AddItem(prefab2, 1);
                    var flag3 = inventory.AddItem(prefab3, 5);
                    if (flag1 || flag2 || flag3)
                    {
                        __instance.ShowPickupMessage(prefab1.GetComponent<ItemDrop>().m_itemData,
                            1);
                        __instance.ShowPickupMessage(prefab2.GetComponent<ItemDrop>().m_itemData,
                            1);
                        __instance.ShowPickupMessage(prefab3.GetComponent<ItemDrop>().m_itemData,
                            5);
                        inventory.RemoveOneItem(item);
                    }
                    else
                    {
                        __instance.Message(MessageHud.MessageType.Center, "$msg_noroom");
                    }
                    UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("sfx_chest_open"),
                    __instance.GetHeadPoint(), Quaternion.identity);
                }
            }
        }
        #endregion
        #region LockOnPet
        /// <summary>
        /// Prefix on MonsterAI.UpdateAI. It makes listed flying dragons land once they are close to
        /// the target they follow.
        /// </summary>
        [HarmonyPatch(typeof(MonsterAI), nameof(MonsterAI.UpdateAI))]
        private static class MonsterAI_UpdateAI_Patch
        {
            private static void Prefix(MonsterAI __instance)
            {
                // Only these tamed and rideable stages take part. A new list is built on each AI
                // update, and it is matched exactly against the prefab name without "(Clone)".
                var list = new List<string>
                {
                        "DModer_Ygg1", "DModer_Ygg2", "DModer_Ygg3", "dragon_ygg2_blue", "dragon_ygg3_blue", "dragon_ygg2_fire", "dragon_ygg3_fire"
                };

                var followTarget = __instance.GetFollowTarget();
                if (!followTarget) return;
                if (!list.Contains(Utils.GetPrefabName(__instance.gameObject))) return;
                var character = __instance.m_character;
                // Nothing changes while the dragon is grounded or while someone is riding it, so a
                // rider keeps control of the flight.
                if (!character.m_flying || __instance.m_tamable.m_saddle.HaveValidUser()) return;
                var distance = Vector3.Distance(followTarget.transform.position, __instance.transform.position);


                // Only distances below 5 units count. For example, 4.2 units sets m_flying to
                // false and the dragon lands, while exactly 5.0 keeps it flying.
                if (distance < 5f) {
                    character.m_flying = false;
                }
            }
        }
        #endregion



        #region Dragon_DB
        /// <summary>
        /// Postfix on Tameable.Tame. It records the closest player within 20 units as the dragon's
        /// owner under the "DragonOwner" ZDO key. If no player is in range, no owner is written and
        /// the creature stays unowned.
        /// </summary>
        [HarmonyPatch(typeof(Tameable), nameof(Tameable.Tame))]
        private static class Tameable_Tame_Patch
        {
            private static void Postfix(Tameable __instance)
            {
                var closestPlayer = Player.GetClosestPlayer(__instance.transform.position, 20f);
                if (!closestPlayer) return;
                __instance.m_nview.GetZDO().Set("DragonOwner", closestPlayer.GetPlayerID());
            }
        }
        #endregion

        //BLOCK_ACCESS
        private static bool CanCommand(Player player, Tameable tameable)
        {
            // A missing key reads as 0, and 0 means unowned. An unowned creature takes orders from
            // anyone, and an owned one only from the player whose ID matches.
            var longOwner = tameable.m_nview.GetZDO().GetLong("DragonOwner", 0L);
            
            return longOwner == 0L || player.GetPlayerID() == longOwner;
        }

        /// <summary>
        /// Postfix on Tameable.Interact. The first Player to interact with a creature that has no
        /// owner becomes its owner, and an owner that is already recorded is never replaced here.
        /// </summary>
        [HarmonyPatch(typeof(Tameable), nameof(Tameable.Interact))]
        private static class Tameable_Interact_Patch
        {
            private static void Postfix(Tameable __instance, Humanoid user)
            {
                // Interactions by humanoids that are not players return early and record no owner.
                if (user as Player is not { } player) return;
       
                var longOwner = __instance.m_nview.GetZDO().GetLong("DragonOwner", 0L);
                if (longOwner != 0L) return;
                
                __instance.m_nview.GetZDO().Set("DragonOwner", player.GetPlayerID());
            }
        }


    }
}
