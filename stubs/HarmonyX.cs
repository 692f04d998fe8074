/*
 * Stand-in for the part of HarmonyX, the Harmony that the mod loader ships, that Lib.Harmony lacks:
 * UnpatchSelf, handed on to UnpatchAll with the instance's own id.
 */
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
