// Stand-in for the game's items and world registries (ItemDrop, Inventory, Container, TombStone, ObjectDB, ZNetScene,
// recipes, drops, Localization) and its menus (MessageHud, FejdStartup): plain, only what the plugin and its libraries use.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public GameObject m_dropPrefab;
        public SharedData m_shared = new();
        public int m_stack = 1;

        public class SharedData
        {
            public string m_name = "";
        }
    }
}

/// Item stacks in width x height slots, one stack a slot.
public class Inventory
{
    private readonly string m_name;
    private readonly Sprite m_bkg;
    private readonly List<ItemDrop.ItemData> m_inventory = new();
    private int m_width;
    private int m_height;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_bkg = bkg;
        m_width = w;
        m_height = h;
    }

    public string GetName() => m_name;
    public Sprite GetBkg() => m_bkg;
    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public int NrOfItems() => m_inventory.Count;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public void RemoveAll() => m_inventory.Clear();

    private bool HaveEmptySlot() => m_inventory.Count < m_width * m_height;

    /// A new stack of the prefab's item; false when there is no room.
    public bool AddItem(GameObject prefab, int amount)
    {
        if (!HaveEmptySlot()) return false;
        var shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        m_inventory.Add(new ItemDrop.ItemData { m_dropPrefab = prefab, m_shared = shared, m_stack = amount });
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Contains(item)) return false;
        if (--item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }

    /// Moves every item that has room here.
    public void MoveAll(Inventory fromInventory)
    {
        foreach (var item in fromInventory.m_inventory.ToList().Where(_ => HaveEmptySlot()))
        {
            m_inventory.Add(item);
            fromInventory.m_inventory.Remove(item);
        }
    }

    /// The grave takes the original's size and all its items.
    public void MoveInventoryToGrave(Inventory original)
    {
        m_inventory.Clear();
        m_width = original.m_width;
        m_height = original.m_height;
        MoveAll(original);
    }
}

public class Container : MonoBehaviour
{
    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    private Inventory m_inventory;

    public void Awake() => m_inventory = new Inventory(m_name, null, m_width, m_height);

    public Inventory GetInventory() => m_inventory;
}

public class TombStone : MonoBehaviour
{
    public string m_ownerName = "";
    public long m_owner;

    public void Setup(string ownerName, long ownerUID)
    {
        m_ownerName = ownerName;
        m_owner = ownerUID;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }
}

public class Recipe : UnityEngine.Object
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = Array.Empty<Piece.Requirement>();
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new();

    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();

    public void Awake() => instance = this;

    /// <summary>
    /// m_items is searched on every call, so an item added after Awake is found at once; the game
    /// looks items up in a table keyed by name hash, which it builds when ObjectDB wakes.
    /// </summary>
    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new();

    public void Awake() => instance = this;

    /// <summary>
    /// This is a search of the list as well: the game's ZNetScene finds prefabs by name hash in a
    /// table filled from m_prefabs in Awake, so a prefab added later is not found there.
    /// </summary>
    public GameObject GetPrefab(string name) => m_prefabs.Find(prefab => prefab.name == name);
}

public class Localization
{
    private readonly Dictionary<string, string> m_translations = new();

    public static Localization instance { get; } = new();

    public void AddWord(string key, string value) => m_translations[key] = value;

    /// The translation of a "$key", or the text itself.
    public string Localize(string text) => m_translations.GetValueOrDefault(text.TrimStart('$'), text);
}

/// Keeps and prints the messages it is shown.
public class MessageHud : MonoBehaviour
{
    public static MessageHud instance;
    public readonly List<(MessageType type, string text)> m_messages = new();

    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        m_messages.Add((type, text));
        Console.WriteLine($"[{type}] {text}" + (amount > 0 ? $" x{amount}" : ""));
    }
}

public class FejdStartup : MonoBehaviour
{
    public GameObject m_connectionFailedPanel;
    public TMP_Text m_connectionFailedError;

    /// A failed connection shows the panel with its status; while connecting or connected, nothing shows.
    public void ShowConnectError(ZNet.ConnectionStatus statusOverride = ZNet.ConnectionStatus.None)
    {
        var status = statusOverride == ZNet.ConnectionStatus.None ? ZNet.GetConnectionStatus() : statusOverride;
        if (status < ZNet.ConnectionStatus.ErrorVersion) return;
        m_connectionFailedPanel.SetActive(true);
        // The panel shows the status's enum name; the game shows a translated message for each
        // failed status.
        m_connectionFailedError.text = status.ToString();
    }
}
