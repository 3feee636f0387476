// Stand-in for the game's assembly (global namespace, as the game has it): a small table of the game's items, the
// inventories, the player with worn slots, foods, status effects, attacks and the save format. Plain: it does what the
// mod's patches and calls need, and the rest of the game is not here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);
    public override bool Equals(object o) => o is Vector2i v && v == this;
    public override int GetHashCode() => (x, y).GetHashCode();
    public override string ToString() => $"({x}, {y})";
}

public class StatusEffect
{
    public string m_name;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData;

    // Drops the item on the ground at the position.
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        var drop = new GameObject(item.m_shared.m_name).AddComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_stack = amount;
        drop.m_itemData.m_equipped = false;
        drop.transform.position = position;
        System.Console.WriteLine($"{item.m_shared.m_name} x{amount} lies on the ground");
        return drop;
    }

    public class ItemData
    {
        public enum ItemType { None, Material, Consumable, OneHandedWeapon, Bow, Helmet, Chest, Ammo, Legs, Shoulder, Utility, Trinket }

        public class SharedData
        {
            public string m_name;
            public ItemType m_itemType;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight;
            public bool m_useDurability;
            public float m_maxDurability, m_durabilityPerLevel;
            public float m_armor;
            public string m_ammoType = "";
            public float m_food, m_foodStamina, m_foodEitr;
            public StatusEffect m_equipStatusEffect, m_consumeStatusEffect;
            // Equipment modifiers, summed over the worn items (Player.s_equipmentModifierSourceFields).
            public float m_movementModifier, m_staminaModifier;
            public Sprite[] m_icons;
        }

        public SharedData m_shared;
        public int m_stack = 1;
        public int m_quality = 1;
        public float m_durability;
        public Vector2i m_gridPos;
        public bool m_equipped;

        public ItemData Clone() => (ItemData)MemberwiseClone();
        /// <summary>
        /// Always the first icon in this stub; the game picks the icon of the item's variant.
        /// </summary>
        public Sprite GetIcon() => m_shared.m_icons[0];
        public float GetWeight() => m_shared.m_weight * m_stack;
        public float GetMaxDurability() => m_shared.m_maxDurability + (m_quality - 1) * m_shared.m_durabilityPerLevel;
        public bool IsEquipable() => m_shared.m_itemType != ItemType.Material && m_shared.m_itemType != ItemType.Consumable;
        public override string ToString() => $"{m_shared.m_name} x{m_stack}" + (m_quality > 1 ? $" q{m_quality}" : "")
            + (m_shared.m_useDurability ? $" {m_durability:0}/{GetMaxDurability():0}" : "") + (m_equipped ? " (equipped)" : "");
    }
}

// The game's items by name.
public static class ObjectDB
{
    private static readonly Dictionary<string, ItemDrop.ItemData.SharedData> Items = new Dictionary<string, ItemDrop.ItemData.SharedData>();
    public static IEnumerable<string> Names => Items.Keys;

    static ObjectDB()
    {
        void Add(string name, ItemType type, float weight, int stack = 1, Action<ItemDrop.ItemData.SharedData> more = null)
        {
            var texture = new Texture2D(1, 1) { name = name };
            var shared = new ItemDrop.ItemData.SharedData { m_name = name, m_itemType = type, m_weight = weight, m_maxStackSize = stack };
            shared.m_icons = new[] { Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f)) };
            more?.Invoke(shared);
            Items[name] = shared;
        }
        void Armor(ItemDrop.ItemData.SharedData s, float armor)
        {
            s.m_armor = armor;
            s.m_useDurability = true;
            s.m_maxDurability = 200f;
            s.m_durabilityPerLevel = 50f;
            s.m_maxQuality = 4;
        }
        Add("Bow", ItemType.Bow, 1f, 1, s => { s.m_ammoType = "arrows"; s.m_useDurability = true; s.m_maxDurability = 100f; });
        Add("WoodArrow", ItemType.Ammo, 0.1f, 100, s => s.m_ammoType = "arrows");
        Add("FireArrow", ItemType.Ammo, 0.1f, 100, s => s.m_ammoType = "arrows");
        Add("BronzeArrow", ItemType.Ammo, 0.1f, 100, s => s.m_ammoType = "arrows");
        Add("BoneBolt", ItemType.Ammo, 0.1f, 100, s => s.m_ammoType = "bolts");
        Add("LeatherHelmet", ItemType.Helmet, 1f, 1, s => Armor(s, 2f));
        Add("BronzeHelmet", ItemType.Helmet, 2f, 1, s => Armor(s, 4f));
        Add("LeatherTunic", ItemType.Chest, 5f, 1, s => Armor(s, 2f));
        Add("LeatherPants", ItemType.Legs, 5f, 1, s => Armor(s, 2f));
        Add("DeerCape", ItemType.Shoulder, 4f, 1, s => Armor(s, 1f));
        Add("BronzeTrinket", ItemType.Trinket, 1f, 1, s => Armor(s, 0f));
        Add("StrengthBelt", ItemType.Utility, 1f, 1, s => { s.m_equipStatusEffect = new StatusEffect { m_name = "Strength" }; s.m_movementModifier = -0.05f; });
        Add("Wisplight", ItemType.Utility, 0.5f, 1, s => s.m_equipStatusEffect = new StatusEffect { m_name = "Demister" });
        Add("Wishbone", ItemType.Utility, 0.5f, 1, s => { s.m_equipStatusEffect = new StatusEffect { m_name = "Wishbone" }; s.m_staminaModifier = 0.1f; });
        Add("CookedMeat", ItemType.Consumable, 0.5f, 20, s => { s.m_food = 30f; s.m_foodStamina = 10f; });
        Add("Honey", ItemType.Consumable, 0.2f, 50, s => { s.m_food = 8f; s.m_foodStamina = 35f; });
        Add("HealthMead", ItemType.Consumable, 1f, 10, s => s.m_consumeStatusEffect = new StatusEffect { m_name = "Healing" });
        Add("StaminaMead", ItemType.Consumable, 1f, 10, s => s.m_consumeStatusEffect = new StatusEffect { m_name = "Stamina" });
        Add("Wood", ItemType.Material, 2f, 50);
    }

    public static ItemDrop.ItemData CreateItem(string name, int stack)
    {
        if (!Items.TryGetValue(name, out var shared)) return null;
        var item = new ItemDrop.ItemData { m_shared = shared, m_stack = stack };
        item.m_durability = item.GetMaxDurability();
        return item;
    }
}

public class Inventory
{
    public string m_name;
    public int m_width, m_height;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;

    /// <summary>
    /// The background sprite is ignored in this stub, while the game's inventory keeps it.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h) { m_name = name; m_width = w; m_height = h; }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public int NrOfItems() => m_inventory.Count;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    public void Changed(bool sorted = false, bool silent = false) { if (!silent) m_onChanged?.Invoke(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAllItems(string name, List<ItemDrop.ItemData> items) => items.AddRange(m_inventory.Where(i => i.m_shared.m_name == name));

    // Damaged items: durability below max.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetWornItems(List<ItemDrop.ItemData> worn) =>
        worn.AddRange(m_inventory.Where(i => i.m_shared.m_useDurability && i.m_durability < i.GetMaxDurability()));

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetTotalWeight() => m_inventory.Sum(i => i.GetWeight());

    public Vector2i FindEmptySlot(bool topFirst)
    {
        for (int y = topFirst ? 0 : m_height - 1; y >= 0 && y < m_height; y += topFirst ? 1 : -1)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        return new Vector2i(-1, -1);
    }

    public ItemDrop.ItemData GetAmmoItem(string ammoName) =>
        m_inventory.Where(i => i.m_shared.m_itemType == ItemType.Ammo && i.m_shared.m_ammoType == ammoName)
            .OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x).FirstOrDefault();

    private bool Stacks(ItemDrop.ItemData a, ItemDrop.ItemData b) =>
        a != b && a.m_shared.m_name == b.m_shared.m_name && a.m_quality == b.m_quality && a.m_shared.m_maxStackSize > 1;

    private bool CanAddItem(ItemDrop.ItemData item)
    {
        int room = m_inventory.Where(i => Stacks(i, item)).Sum(i => i.m_shared.m_maxStackSize - i.m_stack);
        int empty = m_width * m_height - m_inventory.Count(i => i.m_gridPos.x < m_width && i.m_gridPos.y < m_height);
        return room + empty * item.m_shared.m_maxStackSize >= item.m_stack;
    }

    // Tops up matching stacks, then takes empty cells; false (and nothing changed) when it doesn't fit.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item)) return false;
        foreach (var stack in m_inventory.Where(i => Stacks(i, item)).ToList())
        {
            int n = Mathf.Min(stack.m_shared.m_maxStackSize - stack.m_stack, item.m_stack);
            stack.m_stack += n;
            item.m_stack -= n;
        }
        while (item.m_stack > 0)
        {
            var part = item.m_stack > item.m_shared.m_maxStackSize ? item.Clone() : item;
            part.m_stack = Mathf.Min(item.m_stack, item.m_shared.m_maxStackSize);
            if (part != item) item.m_stack -= part.m_stack;
            part.m_gridPos = FindEmptySlot(true);
            m_inventory.Add(part);
            if (part == item) break;
        }
        Changed();
        return true;
    }

    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        if (AddItem(item)) fromInventory.RemoveItem(item);
    }

    public bool MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int amount, int x, int y)
    {
        if (amount <= 0 || x < 0 || y < 0 || x >= m_width || y >= m_height) return false;
        var at = GetItemAt(x, y);
        if (at == item) return true;
        if (at == null)
        {
            var moved = amount >= item.m_stack ? item : item.Clone();
            if (moved == item) fromInventory.m_inventory.Remove(item);
            else { moved.m_stack = amount; item.m_stack -= amount; }
            moved.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(moved);
        }
        else if (Stacks(at, item))
        {
            int n = Mathf.Min(amount, at.m_shared.m_maxStackSize - at.m_stack);
            at.m_stack += n;
            fromInventory.RemoveItem(item, n);
        }
        else return false;
        fromInventory.Changed();
        Changed();
        return true;
    }

    public void RemoveItem(ItemDrop.ItemData item)
    {
        m_inventory.Remove(item);
        Changed();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }

    // A tombstone's inventory takes everything in the original, where it lay.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveInventoryToGrave(Inventory original)
    {
        m_inventory.Clear();
        m_width = original.m_width;
        m_height = original.m_height;
        foreach (var item in original.m_inventory) { item.m_equipped = false; m_inventory.Add(item); }
        original.m_inventory.Clear();
        original.Changed();
        Changed();
    }

    /// <summary>
    /// Unlike the game's, which writes a version number first and more fields per item, this stub
    /// writes the count and seven values per item. Load reads them back in the same order.
    /// </summary>
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (var item in m_inventory)
        {
            pkg.Write(item.m_shared.m_name);
            pkg.Write(item.m_stack);
            pkg.Write(item.m_durability);
            pkg.Write(item.m_gridPos.x);
            pkg.Write(item.m_gridPos.y);
            pkg.Write(item.m_equipped);
            pkg.Write(item.m_quality);
        }
    }

    // Items come back where they were saved; unknown names are left out.
    public void Load(ZPackage pkg)
    {
        m_inventory.Clear();
        for (int count = pkg.ReadInt(); count > 0; count--)
        {
            var item = ObjectDB.CreateItem(pkg.ReadString(), pkg.ReadInt());
            float durability = pkg.ReadSingle();
            var pos = new Vector2i(pkg.ReadInt(), pkg.ReadInt());
            bool equipped = pkg.ReadBool();
            int quality = pkg.ReadInt();
            if (item == null) continue;
            item.m_durability = durability;
            item.m_gridPos = pos;
            item.m_equipped = equipped;
            item.m_quality = quality;
            m_inventory.Add(item);
        }
        Changed();
    }
}

public class ZPackage
{
    private readonly MemoryStream m_stream;
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() : this(new byte[0]) { }
    public ZPackage(string base64) : this(Convert.FromBase64String(base64)) { }
    public ZPackage(byte[] data)
    {
        m_stream = new MemoryStream();
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public int Size() => (int)m_stream.Length;
    public byte[] GetArray() => m_stream.ToArray();
    public string GetBase64() => Convert.ToBase64String(GetArray());
    public void Write(int v) => m_writer.Write(v);
    public void Write(float v) => m_writer.Write(v);
    public void Write(bool v) => m_writer.Write(v);
    public void Write(string v) => m_writer.Write(v);
    public int ReadInt() => m_reader.ReadInt32();
    public float ReadSingle() => m_reader.ReadSingle();
    public bool ReadBool() => m_reader.ReadBoolean();
    public string ReadString() => m_reader.ReadString();
}

public class MessageHud
{
    public enum MessageType { TopLeft, Center }
    public static readonly List<string> s_messages = new List<string>();

    /// <summary>
    /// Static in this stub, and it only records and prints the text; the game shows messages on
    /// screen through its MessageHud instance.
    /// </summary>
    public static void ShowMessage(MessageType type, string text)
    {
        s_messages.Add(text);
        System.Console.WriteLine($"[{type}] {text}");
    }
}

public class Character : MonoBehaviour
{
    public bool m_dead;
    public readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public bool IsDead() => m_dead;
    /// <summary>
    /// Always false in this stub; the game's reports whether the character is in the middle of an
    /// attack.
    /// </summary>
    public bool InAttack() => false;
    public virtual void Message(MessageHud.MessageType type, string msg) { }
}

public class Humanoid : Character
{
    public Inventory m_inventory = new Inventory("Inventory", null, 8, 4);
    public ItemDrop.ItemData m_rightItem, m_ammoItem, m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem, m_trinketItem;
    public HashSet<StatusEffect> m_equipmentStatusEffects = new HashSet<StatusEffect>();

    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetAmmoItem() => m_ammoItem;
    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem;

    private ref ItemDrop.ItemData Slot(ItemType type)
    {
        switch (type)
        {
            case ItemType.Ammo: return ref m_ammoItem;
            case ItemType.Helmet: return ref m_helmetItem;
            case ItemType.Chest: return ref m_chestItem;
            case ItemType.Legs: return ref m_legItem;
            case ItemType.Shoulder: return ref m_shoulderItem;
            case ItemType.Utility: return ref m_utilityItem;
            case ItemType.Trinket: return ref m_trinketItem;
            default: return ref m_rightItem;
        }
    }

    public ItemDrop.ItemData[] WornItems() =>
        new[] { m_rightItem, m_ammoItem, m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem, m_trinketItem }.Where(i => i != null).ToArray();

    // Only an item in the inventory can be put on; the one it replaces comes off.
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        // triggerEquipEffects is ignored in this stub; in the game it decides whether equipping
        // plays the item's equip effects.
        if (item == null || !item.IsEquipable()) return false;
        if (!m_inventory.ContainsItem(item)) return false;
        ref var slot = ref Slot(item.m_shared.m_itemType);
        if (slot != null && slot != item) slot.m_equipped = false;
        slot = item;
        item.m_equipped = true;
        SetupEquipment();
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        ref var slot = ref Slot(item.m_shared.m_itemType);
        if (slot != item) return;
        slot = null;
        item.m_equipped = false;
        SetupEquipment();
    }

    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && WornItems().Contains(item);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UnequipAllItems()
    {
        foreach (var item in WornItems()) UnequipItem(item, false);
    }

    private void SetupEquipment()
    {
        UpdateEquipmentStatusEffects();
        (this as Player)?.UpdateModifiers();
    }

    // Builds the set of the worn items' effects, then brings the character's effects in line with it.
    public void UpdateEquipmentStatusEffects()
    {
        HashSet<StatusEffect> effects = new HashSet<StatusEffect>();
        foreach (var item in WornItems())
            if (item.m_shared.m_equipStatusEffect != null) effects.Add(item.m_shared.m_equipStatusEffect);
        foreach (var old in m_equipmentStatusEffects)
            if (!effects.Contains(old)) m_statusEffects.Remove(old);
        foreach (var effect in effects)
            if (!m_statusEffects.Contains(effect)) m_statusEffects.Add(effect);
        m_equipmentStatusEffects = effects;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetEquipmentWeight() =>
        new[] { m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem, m_trinketItem }.Where(i => i != null).Sum(i => i.m_shared.m_weight);

    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (inventory == null) inventory = m_inventory;
        if (!inventory.ContainsItem(item)) return;
        if (item.m_shared.m_itemType == ItemType.Consumable)
        {
            if (ConsumeItem(item)) inventory.RemoveItem(item, 1);
        }
        else if (IsItemEquiped(item)) UnequipItem(item);
        else EquipItem(item);
    }

    protected virtual bool ConsumeItem(ItemDrop.ItemData item) => false;

    // Fires the current weapon once.
    public bool StartAttack()
    {
        var weapon = GetCurrentWeapon();
        return weapon != null && new Attack().Start(this, weapon);
    }
}

public class Attack
{
    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;
    public ItemDrop.ItemData m_ammoItem;

    public bool Start(Humanoid character, ItemDrop.ItemData weapon)
    {
        m_character = character;
        m_weapon = weapon;
        if (!string.IsNullOrEmpty(weapon.m_shared.m_ammoType))
        {
            if (!HaveAmmo(character, weapon))
            {
                character.Message(MessageHud.MessageType.Center, "Out of " + weapon.m_shared.m_ammoType);
                return false;
            }
            EquipAmmoItem(character, weapon);
            if (!UseAmmo(out m_ammoItem)) return false;
        }
        System.Console.WriteLine($"{weapon.m_shared.m_name} fires {m_ammoItem?.m_shared.m_name}");
        return true;
    }

    public static ItemDrop.ItemData FindAmmo(Humanoid character, ItemDrop.ItemData weapon)
    {
        if (string.IsNullOrEmpty(weapon.m_shared.m_ammoType)) return null;
        var ammo = character.GetAmmoItem();
        if (ammo != null && (!character.GetInventory().ContainsItem(ammo) || ammo.m_shared.m_ammoType != weapon.m_shared.m_ammoType)) ammo = null;
        return ammo ?? character.GetInventory().GetAmmoItem(weapon.m_shared.m_ammoType);
    }

    public static bool EquipAmmoItem(Humanoid character, ItemDrop.ItemData weapon)
    {
        var ammo = character.GetAmmoItem();
        if (ammo != null && character.GetInventory().ContainsItem(ammo) && ammo.m_shared.m_ammoType == weapon.m_shared.m_ammoType) return true;
        var found = character.GetInventory().GetAmmoItem(weapon.m_shared.m_ammoType);
        return found != null && character.EquipItem(found);
    }

    public static bool HaveAmmo(Humanoid character, ItemDrop.ItemData weapon)
    {
        if (string.IsNullOrEmpty(weapon.m_shared.m_ammoType)) return true;
        var ammo = character.GetAmmoItem();
        if (ammo != null && character.GetInventory().ContainsItem(ammo) && ammo.m_shared.m_ammoType == weapon.m_shared.m_ammoType) return true;
        return character.GetInventory().GetAmmoItem(weapon.m_shared.m_ammoType) != null;
    }

    public bool UseAmmo(out ItemDrop.ItemData ammoItem)
    {
        ammoItem = m_character.GetAmmoItem();
        if (ammoItem != null && !m_character.GetInventory().ContainsItem(ammoItem)) ammoItem = null;
        if (ammoItem == null) ammoItem = FindAmmo(m_character, m_weapon);
        if (ammoItem == null) return false;
        m_character.GetInventory().RemoveItem(ammoItem, 1);
        return true;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    // The float fields of the shared item data that are equipment modifiers.
    public static FieldInfo[] s_equipmentModifierSourceFields =
        { typeof(ItemDrop.ItemData.SharedData).GetField("m_movementModifier"), typeof(ItemDrop.ItemData.SharedData).GetField("m_staminaModifier") };

    public bool m_isLoading;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public float[] m_equipmentModifierValues = new float[s_equipmentModifierSourceFields.Length];
    public readonly List<string> m_foods = new List<string>();
    public Vector2 m_lookYaw;
    public bool m_handItemsHidden, m_sitting, m_walking, m_autoPickup = true;

    public override void Message(MessageHud.MessageType type, string msg) => MessageHud.ShowMessage(type, msg);

    public void UpdateModifiers()
    {
        for (int i = 0; i < m_equipmentModifierValues.Length; i++)
            m_equipmentModifierValues[i] = WornItems().Sum(item => (float)s_equipmentModifierSourceFields[i].GetValue(item.m_shared));
    }

    /// <summary>
    /// Fixed at 300 in this stub, plus 150 only for an effect named "Strength"; the game takes the
    /// player's own limit and lets each status effect modify it.
    /// </summary>
    public float GetMaxCarryWeight() => 300f + (m_statusEffects.Any(e => e.m_name == "Strength") ? 150f : 0f);

    protected override bool ConsumeItem(ItemDrop.ItemData item)
    {
        string name = item.m_shared.m_name;
        var effect = item.m_shared.m_consumeStatusEffect;
        if (m_foods.Contains(name) || (effect != null && m_statusEffects.Contains(effect)) || (effect == null && m_foods.Count >= 3))
        {
            Message(MessageHud.MessageType.Center, "You can't consume more " + name);
            return false;
        }
        if (effect != null) m_statusEffects.Add(effect);
        else m_foods.Add(name);
        Message(MessageHud.MessageType.TopLeft, "Consumed " + name);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMouseLook(Vector2 mouseLook) => m_lookYaw += mouseLook;

    // The vanilla keys and the mouse look, while playing.
    private void Update()
    {
        if (m_localPlayer != this || IsDead() || (Chat.instance != null && Chat.instance.HasFocus())) return;
        SetMouseLook(ZInput.GetMouseDelta());
        if (ZInput.GetButtonDown("Hide")) Toggle(ref m_handItemsHidden, "Hand items hidden");
        if (ZInput.GetButtonDown("Sit")) Toggle(ref m_sitting, "Sitting");
        if (ZInput.GetButtonDown("ToggleWalk")) Toggle(ref m_walking, "Walking");
        if (ZInput.GetButtonDown("AutoPickup")) Toggle(ref m_autoPickup, "Auto pickup");
    }

    private void Toggle(ref bool flag, string what)
    {
        flag = !flag;
        Message(MessageHud.MessageType.TopLeft, $"{what}: {(flag ? "on" : "off")}");
    }

    // Takes a blow: worn gear loses durability.
    public void Damage(float durabilityLoss)
    {
        foreach (var item in WornItems().Where(i => i.m_shared.m_useDurability && i.m_shared.m_itemType != ItemType.Bow))
            item.m_durability = Mathf.Max(0f, item.m_durability - durabilityLoss);
    }

    // Death: everything comes off, the tombstone takes the backpack, the character is saved and a new one spawns.
    public void OnDeath()
    {
        m_dead = true;
        UnequipAllItems();
        var grave = new GameObject("Tombstone").AddComponent<Container>();
        grave.m_inventory = new Inventory("Grave", null, 8, 4);
        grave.GetInventory().MoveInventoryToGrave(m_inventory);
        Game.instance.m_tombstone = grave;
        Game.instance.SavePlayer(this);
        Destroy(gameObject);
        Game.instance.SpawnPlayer();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(ZPackage pkg)
    {
        m_inventory.Save(pkg);
        pkg.Write(m_customData.Count);
        foreach (var pair in m_customData) { pkg.Write(pair.Key); pkg.Write(pair.Value); }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(ZPackage pkg)
    {
        m_isLoading = true;
        if (pkg.Size() > 0)
        {
            m_inventory.Load(pkg);
            for (int count = pkg.ReadInt(); count > 0; count--) m_customData[pkg.ReadString()] = pkg.ReadString();
            foreach (var item in m_inventory.GetAllItems().Where(i => i.m_equipped).ToList()) { item.m_equipped = false; EquipItem(item); }
        }
        m_isLoading = false;
    }
}

public class Container : MonoBehaviour
{
    public Inventory m_inventory = new Inventory("Chest", null, 5, 2);
    public Inventory GetInventory() => m_inventory;
}

// Spawns the local player from the character's save file and saves it back.
public class Game : MonoBehaviour
{
    public static Game instance;
    public string m_saveFile;
    public Container m_tombstone;

    private void Awake() => instance = this;

    public Player SpawnPlayer()
    {
        var player = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer = player;
        player.Load(File.Exists(m_saveFile) ? new ZPackage(File.ReadAllBytes(m_saveFile)) : new ZPackage());
        return player;
    }

    public void SavePlayer(Player player)
    {
        var pkg = new ZPackage();
        player.Save(pkg);
        File.WriteAllBytes(m_saveFile, pkg.GetArray());
    }
}
