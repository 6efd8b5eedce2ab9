using HarmonyLib;
using ElteVik.Core;

namespace ElteVik.Patches
{
    /// <summary>
    /// Adds the local player's class effects to the Compendium each time its list is rebuilt.
    /// </summary>
    [HarmonyPatch(typeof(TextsDialog), "UpdateTextsList")]
    internal static class ClassEffectsCompendiumPatch
    {
        [HarmonyPostfix]
        private static void Postfix(TextsDialog __instance)
        {
            __instance.m_texts.Add(new TextsDialog.TextInfo("Class Effects", ClassEffectsDescription.Build(Player.m_localPlayer)));
        }
    }
}
