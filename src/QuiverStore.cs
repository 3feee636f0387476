using System.Collections.Generic;
using UnityEngine;

namespace Quiver
{
    // The quiver: a 1 x 6 grid of arrows and bolts beside the backpack, saved with the character under its own key.
    // Vanilla's ammo lookups are redirected here (AmmoPatches), so the bow finds, equips and spends quiver ammo.
    internal static class QuiverStore
    {
        private const string SaveKey = "brilara.quiver";

        private static Inventory NewInventory() => new Inventory("Quiver", null, 1, 6);

        public static Inventory Inventory { get; private set; } = NewInventory();

        /// <summary>The player whose stores are loaded; set by Load.</summary>
        public static Player Owner { get; private set; }

        public static bool IsOwnerInventory(Inventory inventory) => inventory != null && Owner != null && inventory == Owner.GetInventory();

        public static bool IsAmmo(ItemDrop.ItemData item) => item != null && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo;

        /// <summary>
        /// A fresh grid comes first so nothing from a previous character carries over; the stack that was equipped
        /// is put on again.
        /// </summary>
        public static void Load(Player player)
        {
            Owner = player;
            Inventory = NewInventory();
            SaveData.Load(player, SaveKey, Inventory);
            foreach (var item in new List<ItemDrop.ItemData>(Inventory.GetAllItems()))
                if (item.m_equipped) { item.m_equipped = false; player.EquipItem(item, false); }
        }

        public static void Save(Player player) { if (player == Owner) SaveData.Save(player, SaveKey, Inventory); }

        /// <summary>
        /// Tops up matching stacks (same item and quality) in the store. True when nothing is left over.
        /// </summary>
        public static bool TopUp(Inventory store, ItemDrop.ItemData item)
        {
            var changed = false;
            foreach (var stack in store.GetAllItems())
            {
                if (item.m_stack <= 0) break;
                if (stack.m_shared.m_name != item.m_shared.m_name || stack.m_quality != item.m_quality) continue;
                var space = Mathf.Min(stack.m_shared.m_maxStackSize - stack.m_stack, item.m_stack);
                if (space <= 0) continue;
                stack.m_stack += space;
                item.m_stack -= space;
                changed = true;
            }
            if (changed) store.Changed(false, false);
            return item.m_stack <= 0;
        }

        // Ctrl+click of ammo in the backpack: matching stacks first, then empty cells.
        public static void StoreFromInventory(Player player, ItemDrop.ItemData item)
        {
            var from = player.GetInventory();
            if (TopUp(Inventory, item)) from.RemoveItem(item);
            else from.Changed(false, false);
            for (var y = 0; y < Inventory.GetHeight() && from.ContainsItem(item); y++)
                if (Inventory.GetItemAt(0, y) == null) Inventory.MoveItemToThis(from, item, item.m_stack, 0, y);
            if (from.ContainsItem(item)) player.Message(MessageHud.MessageType.Center, "The quiver is full");
        }

        // Right-click in the quiver: that stack becomes the equipped ammo.
        public static void EquipFromQuiver(Player player, ItemDrop.ItemData item)
        {
            if (player == null || !IsAmmo(item) || !Inventory.ContainsItem(item)) return;
            player.EquipItem(item);
        }

        // ---------------------------------------------------------- AmmoPatches targets: (Inventory, original arguments)

        // The owner's backpack also holds what is in the quiver and the gear cells (Sync puts a cell's piece on
        // through EquipItem).
        public static bool Contains(Inventory inventory, ItemDrop.ItemData item) =>
            inventory.ContainsItem(item) || (IsOwnerInventory(inventory) && (Inventory.ContainsItem(item) || GearStore.Inventory.ContainsItem(item)));

        // Vanilla's answer first; then the quiver, unless AutoRefill is off: then it isn't drawn on until a stack is
        // equipped.
        public static ItemDrop.ItemData GetAmmoItem(Inventory inventory, string ammoName)
        {
            var ammo = inventory.GetAmmoItem(ammoName);
            if (ammo != null || !IsOwnerInventory(inventory) || !Plugin.ModEnabled.Value || !Plugin.AutoRefill.Value) return ammo;
            return Inventory.GetAmmoItem(ammoName);
        }

        public static bool RemoveItem(Inventory inventory, ItemDrop.ItemData item, int amount)
        {
            if (inventory.ContainsItem(item) || !IsOwnerInventory(inventory) || !Inventory.ContainsItem(item)) return inventory.RemoveItem(item, amount);
            Inventory.RemoveItem(item, amount);
            // The equipped stack ran out: AutoRefill equips the next one, the same arrow first.
            if (item.m_stack <= 0 && Owner.GetAmmoItem() == item && Plugin.ModEnabled.Value && Plugin.AutoRefill.Value)
            {
                var next = Inventory.GetAllItems().Find(stack => stack.m_shared.m_name == item.m_shared.m_name) ?? Inventory.GetAmmoItem(item.m_shared.m_ammoType);
                if (next != null) Owner.EquipItem(next, false);
            }
            return true;
        }

        // The grave takes the store's items when DropOnDeath is on, growing by rows so none is lost.
        public static void MoveToGrave(Inventory grave, Inventory store)
        {
            if (!Plugin.DropOnDeath.Value || store.NrOfItems() == 0) return;
            foreach (var item in new List<ItemDrop.ItemData>(store.GetAllItems()))
            {
                var pos = grave.FindEmptySlot(true);
                if (pos.x < 0)
                {
                    grave.m_height++;
                    pos = grave.FindEmptySlot(true);
                }
                store.m_inventory.Remove(item);
                item.m_equipped = false;
                item.m_gridPos = pos;
                grave.m_inventory.Add(item);
            }
            store.Changed(false, false);
            grave.Changed(false, false);
        }
    }
}
