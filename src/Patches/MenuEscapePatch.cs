/*
 * Skips vanilla Menu.Update on frames when the class altar UI asks to suppress it.
 */
using HarmonyLib;
using ElteVik.UI;
namespace ElteVik.Patches
{
    [HarmonyPatch(typeof(Menu), "Update")]
    internal static class MenuEscapePatch
    {
        private static bool Prefix()
        {
            return !ClassAltarUI.ShouldSuppressVanillaMenuThisFrame;
        }
    }
}
