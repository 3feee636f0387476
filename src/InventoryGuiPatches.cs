using System;
using HarmonyLib;
using UnityEngine;

namespace Quiver
{
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Awake))]
    internal static class InventoryGuiAwakePatch
    {
        private static void Postfix(InventoryGui __instance)
        {
            // A failure here is logged instead of breaking InventoryGui.Awake; the GUI then runs
            // without the panels.
            try { ExtraPanel.CreateAll(__instance); }
            catch (Exception e) { Plugin.Log.LogError("Could not build the quiver/gear panels: " + e); }
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "UpdateInventory")]
    internal static class InventoryGuiUpdatePatch
    {
        private static void Postfix(InventoryGui __instance, Player player)
        {
            ExtraPanel.UpdateAll(__instance, player);
        }
    }

    // Per-inventory rules for drag-and-drop:
    //   - only arrows and bolts go into the quiver
    //   - a gear cell takes only the piece its slot is for
    //   - the pouch rows take food, or potions and meads
    // When the drop lands on another item the two swap, so that item is checked against the source too.
    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.DropItem))]
    internal static class InventoryGridDropPatch
    {
        private static bool Prefix(InventoryGrid __instance, Inventory fromInventory, ItemDrop.ItemData item, Vector2i pos, ref bool __result)
        {
            var reason = Check(__instance.GetInventory(), fromInventory, item, pos);
            // Null lets vanilla DropItem run; otherwise it is skipped and reports false.
            if (reason == null) return true;

            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, reason);
            __result = false;
            return false;
        }

        /// <summary>Why a move is not allowed, or null if it is.</summary>
        private static string Check(Inventory target, Inventory from, ItemDrop.ItemData item, Vector2i pos)
        {
            var quiver = QuiverStore.Inventory;
            var gear = GearStore.Inventory;
            var pouch = PouchStore.Inventory;

            // Moves inside the quiver are not checked.
            if (target == quiver && from != quiver && !QuiverStore.IsAmmo(item))
                return "Only arrows and bolts fit in the quiver";
            // There is no source exemption here: moves within the gear grid are checked against
            // the target cell too.
            if (target == gear && !GearStore.Accepts(pos, item))
                return "That doesn't go in this slot";
            if (target == pouch && !PouchStore.Accepts(pos, item))
                return PouchStore.IsFoodRow(pos) ? "Only food goes in these slots" : "Only potions and meads go in these slots";

            var existing = target.GetItemAt(pos.x, pos.y);
            // An empty cell, or a drop onto itself, involves no swap.
            if (existing == null || existing == item) return null;

            // In a swap the existing item goes to item's old cell in from, so it must fit there.
            // This is skipped when both inventories are the quiver.
            if (from == quiver && target != quiver && !QuiverStore.IsAmmo(existing))
                return "Only arrows and bolts fit in the quiver";
            // Checked at item.m_gridPos, the cell the existing piece would land in.
            if (from == gear && !GearStore.Accepts(item.m_gridPos, existing))
                return "That doesn't go in this slot";
            // Items of the same name may always swap out of the pouch
            if (from == pouch && !PouchStore.Accepts(item.m_gridPos, existing) && existing.m_shared.m_name != item.m_shared.m_name)
                return "That doesn't go in this slot";

            return null;
        }
    }

    // Move-clicks on the panels and the backpack: a gear piece is taken off into the open
    // container or the backpack, quiver and pouch items move there too, and from the backpack
    // ammo goes to the quiver, food and potions to the pouch, and gear is put on. The vanilla
    // handler doesn't know these inventories.
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnSelectedItem))]
    internal static class InventoryGuiSelectPatch
    {
        // __state: an item is being dragged from or onto the gear grid; the postfix then
        // takes off any gear vanilla put on in the backpack.
        private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item, InventoryGrid.Modifier mod, out bool __state)
        {
            // Set before the early returns, so the postfix sees it even when vanilla handles the
            // click.
            __state = __instance.m_dragGo != null && (__instance.m_dragInventory == GearStore.Inventory || grid == ExtraPanel.Gear?.Grid);

            var player = Player.m_localPlayer;
            // Only move-clicks with nothing being dragged are handled here; everything else goes
            // to vanilla.
            if (!Plugin.ModEnabled.Value || player == null || player != QuiverStore.Owner || item == null ||
                __instance.m_dragGo != null || mod != InventoryGrid.Modifier.Move) return true;

            var inv = player.GetInventory();
            // An open container takes precedence over the backpack.
            var external = __instance.m_currentContainer != null ? __instance.m_currentContainer.GetInventory() : null;
            if (grid == ExtraPanel.Gear?.Grid)
                GearStore.TakeOff(player, item, external ?? inv);
            else if (grid == ExtraPanel.Quiver?.Grid || grid == ExtraPanel.Pouch?.Grid)
            {
                // Taken off first so nothing stays worn while it moves out of the quiver or pouch.
                if (player.IsItemEquiped(item)) player.UnequipItem(item, false);
                (external ?? inv).MoveItemToThis(grid.GetInventory(), item);
            }
            else if (grid == __instance.m_playerGrid && external == null && Plugin.CtrlClickToQuiver.Value)
            {
                if (QuiverStore.IsAmmo(item)) QuiverStore.StoreFromInventory(player, item);
                else if (!Plugin.PouchEnabled.Value || !PouchStore.StoreFromInventory(player, item))
                {
                    // Put on from the backpack; Sync then finds it worn there and moves it into
                    // its cell.
                    if (Plugin.GearEnabled.Value && GearStore.SlotFor(item) != GearSlot.None) player.EquipItem(item);
                    else return true;
                }
            }
            else return true;

            // The move effect plays only for clicks handled here.
            __instance.m_moveItemEffects.Create(__instance.transform.position, Quaternion.identity);
            return false;
        }

        private static void Postfix(bool __state)
        {
            var player = Player.m_localPlayer;
            if (!__state || player == null) return;
            // vanilla eagerly wears whatever it moves into your backpack — peel gear off again
            foreach (var item in player.GetInventory().GetAllItems())
                if (GearStore.SlotFor(item) != GearSlot.None && player.IsItemEquiped(item)) player.UnequipItem(item, false);
        }
    }
}
