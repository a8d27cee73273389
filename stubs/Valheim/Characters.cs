// Stand-in for the game's characters and creatures (Character, Humanoid, Player, MonsterAI, Tameable, Sadle, Growup):
// they keep their state in fields and ZDOs and do the plainest thing the game does; no movement, combat or physics.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new();

    public ZNetView m_nview;
    public Animator m_animator;
    public string m_name = "";
    public bool m_flying;
    public float m_runSpeed = 7f;
    public float m_flyFastSpeed = 12f;
    public float m_flyTurnSpeed = 12f;
    public Action m_onDeath;

    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_animator = GetComponentInChildren<Animator>();
        s_characters.Add(this);
    }

    public virtual void OnDestroy() => s_characters.Remove(this);

    public static List<Character> GetAllCharacters() => s_characters;

    public ZDOID GetZDOID() => m_nview.GetZDO().m_uid;

    /// There is no physics here: a character is on the ground unless it flies.
    public bool IsOnGround() => !m_flying;

    public virtual bool IsPlayer() => false;

    public Vector3 GetCenterPoint() => transform.position + new Vector3(0f, 1f, 0f);

    public Vector3 GetHeadPoint() => transform.position + new Vector3(0f, 2f, 0f);

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) { }

    public void ShowPickupMessage(ItemDrop.ItemData item, int amount) =>
        Message(MessageHud.MessageType.TopLeft, "$msg_added " + item.m_shared.m_name, amount);

    /// The character dies: its death callbacks run and it is removed.
    public void OnDeath()
    {
        m_onDeath?.Invoke();
        Destroy(gameObject);
    }
}

public class Humanoid : Character
{
    public Inventory m_inventory;
    public ItemDrop.ItemData m_rightItem;

    public override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory("Inventory", null, 8, 4);
    }

    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem;

    public bool StartAttack(Character target, bool secondaryAttack) => GetCurrentWeapon() != null;

    /// Using an item is the game's; what the plugin adds to it runs after this.
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui) { }
}

public class Player : Humanoid
{
    private static readonly List<Player> s_players = new();

    public static Player m_localPlayer;
    public IDoodadController m_doodadController;

    public override void Awake()
    {
        base.Awake();
        s_players.Add(this);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
    }

    public override bool IsPlayer() => true;

    public static List<Player> GetAllPlayers() => s_players;

    public static Player GetClosestPlayer(Vector3 point, float maxRange) =>
        s_players.Where(p => Vector3.Distance(p.transform.position, point) < maxRange)
            .OrderBy(p => Vector3.Distance(p.transform.position, point)).FirstOrDefault();

    public void SetPlayerID(long playerID, string name)
    {
        m_nview.GetZDO().Set("playerID", playerID);
        m_nview.GetZDO().Set("playerName", name);
    }

    public long GetPlayerID() => m_nview.GetZDO().GetLong("playerID");

    public string GetPlayerName() => m_nview.GetZDO().GetString("playerName");

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer && MessageHud.instance) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    public bool IsRiding() => m_doodadController is Sadle;

    /// Ends the ride through the controller, which lets the player go.
    public void StopDoodadControl()
    {
        m_doodadController?.OnUseStop(this);
        m_doodadController = null;
    }

    /// Detaching is the game's; what the plugin adds to it runs after this.
    public void AttachStop() { }
}

public interface IDoodadController
{
    void OnUseStop(Player player);
}

public class Sadle : MonoBehaviour, IDoodadController
{
    public Character m_character;

    public void Awake() => m_character = GetComponentInParent<Character>();

    /// A saddle has a valid user while a player controls it.
    public bool HaveValidUser() => Player.GetAllPlayers().Any(p => ReferenceEquals(p.m_doodadController, this));

    /// The owner's answer to the local player's request to ride: granted, the local player now controls this saddle.
    public void RPC_RequestRespons(long sender, bool granted)
    {
        if (granted && Player.m_localPlayer) Player.m_localPlayer.m_doodadController = this;
    }

    public void OnUseStop(Player player) => player.AttachStop();
}

public class MonsterAI : MonoBehaviour
{
    public Character m_character;
    public Tameable m_tamable;
    public List<ItemDrop> m_consumeItems = new();
    private ZNetView m_nview;
    private GameObject m_follow;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_character = GetComponent<Character>();
        m_tamable = GetComponent<Tameable>();
    }

    public bool UpdateAI(float dt) => m_nview.IsOwner();

    public void ResetPatrolPoint() { }

    public void SetFollowTarget(GameObject go) => m_follow = go;

    public GameObject GetFollowTarget() => m_follow;

    /// The spawn time is kept in the ZDO, set the first time it is asked for.
    public TimeSpan GetTimeSinceSpawned()
    {
        var ticks = m_nview.GetZDO().GetLong("spawntime");
        if (ticks == 0) m_nview.GetZDO().Set("spawntime", ticks = DateTime.Now.Ticks);
        return DateTime.Now - new DateTime(ticks);
    }
}

public class Tameable : MonoBehaviour
{
    public ZNetView m_nview;
    public MonsterAI m_monsterAI;
    public Sadle m_saddle;
    public bool m_commandable;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_monsterAI = GetComponent<MonsterAI>();
        m_saddle = GetComponentInChildren<Sadle>();
    }

    public Player GetPlayer(ZDOID characterID) => Player.GetAllPlayers().Find(p => p.GetZDOID() == characterID);

    public void Tame() => m_nview.GetZDO().Set("tamed", 1L);

    public bool Interact(Humanoid user, bool hold, bool alt) => false;

    /// Takes the saddle off: it is hidden, as the game hides it.
    public bool DropSaddle(Vector3 userPoint)
    {
        if (!m_saddle || !m_saddle.gameObject.activeSelf) return false;
        m_saddle.gameObject.SetActive(false);
        return true;
    }
}

/// A young creature grows up once its time since spawn passes m_growTime: the grown prefab takes its place.
public class Growup : MonoBehaviour
{
    public float m_growTime = 60f;
    public GameObject m_grownPrefab;

    public void GrowUpdate()
    {
        var nview = GetComponent<ZNetView>();
        if (!nview.IsValid() || !nview.IsOwner() || GetComponent<MonsterAI>().GetTimeSinceSpawned().TotalSeconds <= m_growTime) return;
        Instantiate(m_grownPrefab, transform.position, transform.rotation);
        Destroy(gameObject);
    }
}

public class VisEquipment : MonoBehaviour
{
    public string m_rightItem = "";

    /// Shows the humanoid's current weapon.
    public void UpdateEquipmentVisuals() => m_rightItem = GetComponent<Humanoid>().GetCurrentWeapon()?.m_dropPrefab?.name ?? "";
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject) => gameObject.name.Split('(', ' ')[0];
}
