/*
 * Harmony calls TargetMethods for the five vanilla methods to patch, then runs the same Transpiler
 * over each one. The Transpiler passes the IL through and swaps three inventory calls for static
 * QuiverStore methods of the same name.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace Quiver
{
    // Arrows and bolts live in the quiver rather than the backpack, so the vanilla methods that
    // equip items and find, equip, check and use ammo have their inventory lookups
    // (ContainsItem, GetAmmoItem, RemoveItem) redirected to QuiverStore.
    [HarmonyPatch]
    internal static class AmmoPatches
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(Humanoid), nameof(Humanoid.EquipItem));
            yield return AccessTools.Method(typeof(Attack), nameof(Attack.FindAmmo));
            yield return AccessTools.Method(typeof(Attack), nameof(Attack.EquipAmmoItem));
            yield return AccessTools.Method(typeof(Attack), nameof(Attack.HaveAmmo));
            yield return AccessTools.Method(typeof(Attack), nameof(Attack.UseAmmo));
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> code)
        {
            var contains = AccessTools.Method(typeof(Inventory), nameof(Inventory.ContainsItem));
            var getAmmo = AccessTools.Method(typeof(Inventory), nameof(Inventory.GetAmmoItem));
            // The argument types pick the RemoveItem overload taking an item and a count, so calls
            // to any other overload pass through unchanged.
            var remove = AccessTools.Method(typeof(Inventory), nameof(Inventory.RemoveItem), new[] { typeof(ItemDrop.ItemData), typeof(int) });
            foreach (var ins in code)
            {
                if (ins.Calls(contains)) Redirect(ins, nameof(QuiverStore.Contains));
                else if (ins.Calls(getAmmo)) Redirect(ins, nameof(QuiverStore.GetAmmoItem));
                else if (ins.Calls(remove)) Redirect(ins, nameof(QuiverStore.RemoveItem));
                // Every instruction is yielded, changed or not, so labels and the rest of the
                // method body stay intact.
                yield return ins;
            }
        }

        private static void Redirect(CodeInstruction ins, string method)
        {
            // The receiver inventory and the arguments are already on the stack, so a static call
            // consumes them all. Each QuiverStore method must therefore accept that inventory as
            // its first parameter.
            ins.opcode = OpCodes.Call;
            ins.operand = AccessTools.Method(typeof(QuiverStore), method);
        }
    }
}
