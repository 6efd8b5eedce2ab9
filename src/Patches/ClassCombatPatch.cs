using HarmonyLib;
using ElteVik.Core;

namespace ElteVik.Patches
{
    /// <summary>
    /// Applies the class combat modifiers where the game deals a hit; ClassCombatModifier itself
    /// leaves every hit but the local player's unchanged.
    /// </summary>
    [HarmonyPatch(typeof(Character), "Damage")]
    internal static class ClassCombatPatch
    {
        [HarmonyPrefix]
        private static void Prefix(HitData hit)
        {
            if (hit != null) ClassCombatModifier.Apply(hit.GetAttacker() as Player, hit);
        }
    }
}
