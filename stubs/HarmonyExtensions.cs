// Stand-in for the one member the mod calls that the loader's own Harmony build has and Lib.Harmony lacks:
// UnpatchSelf, handed on to Lib.Harmony's UnpatchAll for this instance's id.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
