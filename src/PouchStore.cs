using UnityEngine;

namespace Quiver;

// The pouch: a food row and a potion row, each slot with its own key (options > DalnoDor > Quick slots), used without
// opening the inventory. Saved with the character under its own key.

internal static class PouchStore
{
    public const int Columns = 3;
    private const string SaveKey = "brilara.pouch";

    /// <summary>
    /// Three columns by two rows: row 0 holds food, row 1 potions.
    /// </summary>
    private static Inventory NewInventory() => new Inventory("Pouch", null, Columns, 2);

    public static Inventory Inventory { get; private set; } = NewInventory();

    public static bool IsFood(ItemDrop.ItemData item) => item != null && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable
        && (item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f);
    public static bool IsPotion(ItemDrop.ItemData item) => item != null && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && !IsFood(item);

    // position.y: 0 food, 1 potion.
    public static bool IsFoodRow(Vector2i pos) => pos.y == 0;
    public static bool Accepts(Vector2i pos, ItemDrop.ItemData item)
    {
        if (pos.x < 0 || pos.x >= Columns) return false;
        if (pos.y == 0) return IsFood(item);
        return pos.y == 1 && IsPotion(item);
    }

    /// <summary>
    /// Slot index runs across rows: 4 maps to column 1, row 1.
    /// </summary>
    public static ItemDrop.ItemData GetSlot(int index) => Inventory.GetItemAt(index % Columns, index / Columns);

    public static KeyCode KeyFor(int index) => Plugin.PouchKeys[index].Value;

    /// <summary>
    /// A fresh inventory comes first so no items from a previous character carry over.
    /// </summary>
    public static void Load(Player player) { Inventory = NewInventory(); SaveData.Load(player, SaveKey, Inventory); }
    public static void Save(Player player) { if (player == QuiverStore.Owner) SaveData.Save(player, SaveKey, Inventory); }

    public static void Use(Player player, int index) => Use(player, GetSlot(index));

// Goes through the player's vanilla item handling, so food, mead and any mod's consumables all work; an empty slot does nothing.
    public static void Use(Player player, ItemDrop.ItemData item)
    {
        // Only items actually in the pouch are used.
        if (player == null || item == null || !Inventory.ContainsItem(item)) return;
        player.UseItem(Inventory, item, true);
    }

    // Moves food or a potion from the player's inventory into its row: matching stacks first, then empty slots. Returns whether
    // the item is one the pouch takes.
    public static bool StoreFromInventory(Player player, ItemDrop.ItemData item)
    {
        if (!IsFood(item) && !IsPotion(item)) return false;
        Inventory from = player.GetInventory();
        int row = IsFood(item) ? 0 : 1;
        for (int x = 0; x < Columns && item.m_stack > 0; x++)
        {
            ItemDrop.ItemData existing = Inventory.GetItemAt(x, row);
            if (existing == null || existing.m_shared.m_name != item.m_shared.m_name || existing.m_quality != item.m_quality) continue;
            // The amount is capped by the room left on that stack; full stacks are skipped.
            int space = Mathf.Min(existing.m_shared.m_maxStackSize - existing.m_stack, item.m_stack);
            if (space > 0) Inventory.MoveItemToThis(from, item, space, x, row);
        }
        // Stops as soon as the item has left the player's inventory; otherwise the rest of the
        // stack goes into the first empty slot.
        for (int x = 0; x < Columns && from.ContainsItem(item); x++) if (Inventory.GetItemAt(x, row) == null) Inventory.MoveItemToThis(from, item, item.m_stack, x, row);
        // Anything left behind means the row had no room for it.
        if (from.ContainsItem(item)) player.Message(MessageHud.MessageType.Center, IsFood(item) ? "Food slots are full" : "Potion slots are full");
        return true;
    }

    public static string Label(Vector2i pos) => IsFoodRow(pos) ? "Food" : "Potion";

}
