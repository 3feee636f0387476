/*
 * Each store is loaded after the vanilla player load and saved just before the vanilla player
 * save.
 */
using HarmonyLib;

namespace Quiver
{
    [HarmonyPatch(typeof(Player), nameof(Player.Load))]
    internal static class PlayerLoadPatch
    {
        private static void Postfix(Player __instance)
        {
            QuiverStore.Load(__instance);
            // Rebuilds the gear grid from the configured utility slot count and may hand misplaced
            // pieces back to the backpack.
            GearStore.Load(__instance);
            PouchStore.Load(__instance);
        }
    }

    // Save the stores whenever the player is saved, so nothing is lost.
    [HarmonyPatch(typeof(Player), nameof(Player.Save))]
    internal static class PlayerSavePatch
    {
        private static void Prefix(Player __instance)
        {
            QuiverStore.Save(__instance);
            GearStore.Save(__instance);
            PouchStore.Save(__instance);
        }
    }
}
