using HarmonyLib;

namespace Quiver
{
    // The contents of the quiver, gear and pouch count toward the owner's weight
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.GetTotalWeight))]
    internal static class InventoryWeightPatch
    {
        private static void Postfix(Inventory __instance, ref float __result)
        {
            // Store weights are added only to the owner's backpack total.
            if (Plugin.ModEnabled.Value && Plugin.CountWeight.Value && QuiverStore.IsOwnerInventory(__instance))
                __result += QuiverStore.Inventory.GetTotalWeight() + GearStore.Inventory.GetTotalWeight() + PouchStore.Inventory.GetTotalWeight();
        }
    }

    // Items added to the backpack that belong in a store go there instead: ammo to the quiver,
    // food and potions to the pouch, whenever the store can take them. Anything else, or an
    // item already in the store, takes the vanilla path.
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), typeof(ItemDrop.ItemData))]
    internal static class PickupTopUpPatch
    {
        private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
        {
            // Only items added to the owner's backpack are redirected.
            if (!Plugin.ModEnabled.Value || !Plugin.PickupTopUp.Value || item == null || !QuiverStore.IsOwnerInventory(__instance)) return true;

            var store = QuiverStore.IsAmmo(item)
                ? QuiverStore.Inventory
                : Plugin.PouchEnabled.Value && (PouchStore.IsFood(item) || PouchStore.IsPotion(item)) ? PouchStore.Inventory : null;
            if (store == null || store.ContainsItem(item)) return true;
            // If TopUp fails, vanilla adds the item to the backpack as usual.
            if (!QuiverStore.TopUp(store, item)) return true;

            // Reports the item as added, since it is now in the store.
            __result = true;
            return false;
        }
    }

    // The stores are saved under their own keys, so their contents are moved into the grave
    // along with the backpack.
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.MoveInventoryToGrave))]
    internal static class GravePatch
    {
        private static void Postfix(Inventory __instance, Inventory original)
        {
            // original is the inventory being buried; only the owner's stores follow it.
            if (!QuiverStore.IsOwnerInventory(original)) return;
            QuiverStore.MoveToGrave(__instance, QuiverStore.Inventory);
            QuiverStore.MoveToGrave(__instance, GearStore.Inventory);
            QuiverStore.MoveToGrave(__instance, PouchStore.Inventory);
        }
    }

    // When everything is unequipped, the extra utility items are taken off as well and the
    // equipment effects and modifiers are refreshed.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UnequipAllItems))]
    internal static class UnequipAllPatch
    {
        private static void Postfix(Humanoid __instance)
        {
            // Extras are worn only through their flag and this list, so they are cleared here as
            // well.
            if (__instance != QuiverStore.Owner || GearStore.ExtraUtilities.Count == 0) return;
            foreach (var item in GearStore.ExtraUtilities) item.m_equipped = false;
            GearStore.ExtraUtilities.Clear();
            __instance.UpdateEquipmentStatusEffects();
            QuiverStore.Owner.UpdateModifiers();
        }
    }
}
