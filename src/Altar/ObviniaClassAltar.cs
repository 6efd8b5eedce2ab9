/*
 * Lets a placed object show a hover name and prompt and open the class altar window when used.
 * Names and prompt come from English or Vietnamese config entries. The language is read by
 * reflection on the game's Localization type, and any failure falls back to English.
 */
using System;
using ElteVik.Config;
using ElteVik.UI;
using UnityEngine;

namespace ElteVik.Altar;

public sealed class ObviniaClassAltar : MonoBehaviour, Hoverable, Interactable
{
    public string GetHoverName()
    {
        if (!IsVietnamese())
        {
            return ClassConfig.AltarHoverNameEnglish.Value;
        }

        return ClassConfig.AltarHoverNameVietnamese.Value;
    }

    public float GetHoverOffset()
    {
        return 0f;
    }

    public string GetHoverText()
    {
        var actionText = IsVietnamese()
            ? ClassConfig.AltarInteractionTextVietnamese.Value
            : ClassConfig.AltarInteractionTextEnglish.Value;
        return $"{GetHoverName()}\n[<color=yellow><b>E</b></color>] {actionText}";
    }

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        // Held presses, users that are not players and remote players are all refused, so only a
        // single press by the local player opens the window.
        if (hold || user is not Player player || player != Player.m_localPlayer)
        {
            return false;
        }

        ClassAltarUI.Open(player);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        return false;
    }

    private static bool IsVietnamese()
    {
        try
        {
            var localizationType = typeof(Player).Assembly.GetType("Localization", throwOnError: false);
            if (localizationType == null)
            {
                return false;
            }

            var instanceField = localizationType.GetField("instance", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
            var instanceProperty = localizationType.GetProperty("instance", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
            // The singleton may be exposed as a field or as a property; the field is tried first,
            // and the property only if the field is missing or null.
            var instance = instanceField?.GetValue(null) ?? instanceProperty?.GetValue(null, null);
            if (instance == null)
            {
                return false;
            }

            var method = localizationType.GetMethod("GetSelectedLanguage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            var language = method?.Invoke(instance, null) as string;
            // The comparison ignores case, so "vietnamese" also matches; a missing method or a
            // null result gives false.
            return string.Equals(language, "Vietnamese", StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            // Any reflection failure counts as not Vietnamese, so English text is shown.
            return false;
        }
    }
}
