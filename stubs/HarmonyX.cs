// Stand-in for HarmonyX, the Harmony fork that BepInEx ships: its UnpatchSelf, handed on to Lib.Harmony.
namespace HarmonyLib;

public static class HarmonyXExtensions
{
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
