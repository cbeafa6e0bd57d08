// Stand-in for HarmonyX's Harmony.UnpatchSelf, which BepInEx ships and Lib.Harmony lacks.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        // Removes this instance's patches only, never those of other owners.
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
