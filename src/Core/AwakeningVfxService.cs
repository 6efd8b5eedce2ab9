/*
 * Plays the local player's class-change ceremony: an optional kneel emote, then the start effects
 * of a guardian power status effect attached to the player. Each part has its own config toggle
 * and its own try block, so a failure in one part only logs a warning.
 */
using ElteVik.Config;
using System;
using UnityEngine;

namespace ElteVik.Core
{
    public static class AwakeningVfxService
    {
        public static void Play(Player player)
        {
            // Remote players are skipped, so only the local player's ceremony plays here.
            if (player == null || player != Player.m_localPlayer)
                return;

            if (ClassConfig.CeremonyEmoteEnabled.Value)
            {
                try { player.StartEmote("kneel", false); }
                catch (Exception exception) { ElteVikPlugin.Log.LogWarning($"Class ceremony emote failed: {exception}"); }
            }

            if (!ClassConfig.CeremonyEffectsEnabled.Value)
                return;
            try
            {
                string power = player.GetGuardianPowerName();
                // Looks up the player's currently set guardian power by name; an empty name skips
                // the lookup.
                StatusEffect effect = string.IsNullOrEmpty(power) ? null : ObjectDB.instance?.m_StatusEffects.Find(se => se != null && se.name == power);
                if (effect == null)
                    effect = ObjectDB.instance?.m_StatusEffects.Find(se => se != null && se.name == "GP_Eikthyr");
                if (effect == null)
                {
                    ElteVikPlugin.Log.LogWarning("Class ceremony: native Forsaken effect is unavailable.");
                    return;
                }

                // Instances are parented to the player so they follow it, and each one is
                // destroyed after 8 seconds.
                foreach (GameObject instance in effect.m_startEffects.Create(
                    player.transform.position,
                    player.transform.rotation,
                    player.transform))
                    if (instance != null) UnityEngine.Object.Destroy(instance, 8f);
            }
            catch (Exception exception)
            {
                ElteVikPlugin.Log.LogWarning($"Class ceremony Forsaken effect failed: {exception}");
            }
        }
    }
}
