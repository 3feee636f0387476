using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace Quiver;

// Utility slots beyond the first one: their effects (Demister, Megingjord, Wishbone, ...) and their weight. The first
// utility slot is vanilla's.

[HarmonyPatch(typeof(Humanoid), "UpdateEquipmentStatusEffects")]
internal static class ExtraUtilityEffectsPatch
{
    // Adds the extra utilities' status effects to the set vanilla builds, just before vanilla compares it with
    // m_equipmentStatusEffects.
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> code)
    {
        CodeMatcher matcher = new CodeMatcher(code);
        // The first newobj is taken to be the HashSet vanilla builds; the instruction right after
        // it must store that set to a local, which LoadFromStore turns into a load of the same
        // local.
        matcher.MatchStartForward(new CodeMatch(OpCodes.Newobj)).Advance(1);
        CodeInstruction store = LoadFromStore(matcher.Instruction);
        // The insertion point is where vanilla loads this.m_equipmentStatusEffects, so the extra
        // effects are in the set before it is compared.
        matcher.MatchStartForward(new CodeMatch(OpCodes.Ldarg_0), new CodeMatch(OpCodes.Ldfld, AccessTools.Field(typeof(Humanoid), "m_equipmentStatusEffects")));
        // If either match fails, the method is left unpatched rather than half-patched.
        if (matcher.IsInvalid || store == null)
        {
            Plugin.Log.LogError("Could not hook equipment status effects; extra utility slots won't apply their effects.");
            return code;
        }
        // The labels move to the first inserted instruction so jumps that landed on the ldarg.0
        // also run AddExtraEffects.
        var labels = matcher.Instruction.ExtractLabels();
        matcher.Insert(
            new CodeInstruction(OpCodes.Ldarg_0).WithLabels(labels),
            store,
            new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(ExtraUtilityEffectsPatch), nameof(AddExtraEffects))));
        return matcher.InstructionEnumeration();
    }

    private static CodeInstruction LoadFromStore(CodeInstruction store)
    {
        if (store.opcode == OpCodes.Stloc_0) return new CodeInstruction(OpCodes.Ldloc_0);
        if (store.opcode == OpCodes.Stloc_1) return new CodeInstruction(OpCodes.Ldloc_1);
        if (store.opcode == OpCodes.Stloc_2) return new CodeInstruction(OpCodes.Ldloc_2);
        if (store.opcode == OpCodes.Stloc_3) return new CodeInstruction(OpCodes.Ldloc_3);
        // Short and long stores both map to a long-form load with the same operand; any other
        // opcode yields null and the hook is dropped.
        if (store.opcode == OpCodes.Stloc_S || store.opcode == OpCodes.Stloc) return new CodeInstruction(OpCodes.Ldloc, store.operand);
        return null;
    }

    private static void AddExtraEffects(Humanoid humanoid, HashSet<StatusEffect> effects)
    {
        if (humanoid != QuiverStore.Owner) return;
        foreach (ItemDrop.ItemData item in GearStore.ExtraUtilities)
        {
            // Being a set, an effect that is already there is added once, even when two worn
            // utilities share it.
            if (item.m_shared.m_equipStatusEffect != null) effects.Add(item.m_shared.m_equipStatusEffect);
        }
    }
}

// Vanilla sums the equipment modifiers of every worn item (Player.s_equipmentModifierSourceFields); extra utilities add their
// share to the same totals.
[HarmonyPatch(typeof(Player), "UpdateModifiers")]
internal static class ExtraUtilityModifiersPatch
{
    private static void Postfix(Player __instance)
    {
        if (__instance != QuiverStore.Owner || Player.s_equipmentModifierSourceFields == null) return;
        foreach (ItemDrop.ItemData item in GearStore.ExtraUtilities)
        {
            // Each modifier value is indexed in step with its source field, so both arrays are
            // assumed to be the same length.
            for (int index = 0; index < __instance.m_equipmentModifierValues.Length; index++) __instance.m_equipmentModifierValues[index] += (float)Player.s_equipmentModifierSourceFields[index].GetValue(item.m_shared);
        }
    }
}

// Worn equipment weight: extra utilities are worn too.
[HarmonyPatch(typeof(Humanoid), "GetEquipmentWeight")]
internal static class ExtraUtilityWeightPatch
{
    private static void Postfix(Humanoid __instance, ref float __result)
    {
        if (__instance != QuiverStore.Owner) return;
        foreach (ItemDrop.ItemData item in GearStore.ExtraUtilities) __result += item.m_shared.m_weight;
    }
}

// Items in the gear slots count as worn items of the owner's inventory (repairs look at worn items).
[HarmonyPatch(typeof(Inventory), "GetWornItems")]
internal static class RepairPatch
{
    private static void Postfix(Inventory __instance, List<ItemDrop.ItemData> worn)
    {
        if (QuiverStore.IsOwnerInventory(__instance)) GearStore.Inventory.GetWornItems(worn);
    }
}

// While the recipe list is built, the owner's inventory also reports matching items in the gear slots, and crafting
// prepares the upgrade first.
[HarmonyPatch(typeof(InventoryGui), "UpdateRecipeList")]
internal static class UpgradeListPatch
{
    /// <summary>
    /// Prefix sets this and Finalizer clears it, even when UpdateRecipeList throws, so GetAllItems
    /// is only widened while the recipe list is built.
    /// </summary>
    internal static bool Active;

    private static void Prefix() { Active = true; }
    private static void Finalizer() { Active = false; }
}

[HarmonyPatch(typeof(Inventory), "GetAllItems", new System.Type[] { typeof(string), typeof(List<ItemDrop.ItemData>) })]
internal static class UpgradeItemsPatch
{
    private static void Postfix(Inventory __instance, string name, List<ItemDrop.ItemData> items)
    {
        if (!UpgradeListPatch.Active || !QuiverStore.IsOwnerInventory(__instance)) return;
        foreach (ItemDrop.ItemData item in GearStore.Inventory.GetAllItems())
        {
            if (item.m_shared.m_name == name) items.Add(item);
        }
    }
}

[HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
internal static class UpgradeCraftPatch
{
    // Ahead of vanilla's DoCrafting: GearStore.PrepareUpgrade readies the upgrade and decides whether vanilla goes on.
    private static bool Prefix(InventoryGui __instance, Player player)
    {
        // Returning false skips vanilla DoCrafting.
        return GearStore.PrepareUpgrade(player, __instance.m_craftUpgradeItem);
    }
}

// While RadialMenu.SuppressHide is on, Hide reports not-pressed; Sit, ToggleWalk and AutoPickup do too while a quick slot
// key is pressed.

[HarmonyPatch(typeof(ZInput), "GetButtonDown")]
internal static class VanillaKeyPatch
{
    private static bool Prefix(string name, ref bool __result)
    {
        bool quickKey = (name == "Sit" || name == "ToggleWalk" || name == "AutoPickup") && PouchHud.QuickKeyPressed();
        // For "Hide" only SuppressHide counts, and for the three shared keys only a pressed quick
        // key; any other button goes to vanilla untouched.
        if (!(name == "Hide" ? RadialMenu.SuppressHide : quickKey)) return true;
        __result = false;
        return false;
    }
}

// While the wheel is open, the camera under it shouldn't turn.
[HarmonyPatch(typeof(Player), "SetMouseLook")]
internal static class MouseLookPatch
{
    private static void Prefix(ref Vector2 mouseLook)
    {
        // Zeroed before vanilla stores it, so the look input is dropped for that frame.
        if (RadialMenu.IsOpen) mouseLook = Vector2.zero;
    }
}
