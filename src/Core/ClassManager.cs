/*
 * Holds the loaded character's class data in a single static slot. The derived properties report
 * None when nothing is loaded, and only this assembly can set or clear it.
 */
namespace ElteVik.Core;

using ElteVik.Models;

/// <summary>Runtime class state only; persistence, UI, and abilities are intentionally separate.</summary>
public static class ClassManager
{
    public static PlayerClassData Current { get; private set; }

    public static bool HasCharacter => Current != null;

    public static ClassId CurrentClass => Current?.CurrentClass ?? ClassId.None;

    public static BaseClass CurrentBaseClass => Current?.BaseClass ?? BaseClass.None;

    internal static void SetCurrent(PlayerClassData data) => Current = data;

    internal static void Clear() => Current = null;
}
