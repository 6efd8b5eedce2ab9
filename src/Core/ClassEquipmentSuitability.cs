/*
 * Decides whether the local player's gear suits their class and turns that into damage and armor
 * multipliers. Profiles are built on first request per class and then cached. Bonus fractions come
 * from a per-class balance override, falling back to a config base plus a per-stage increment.
 * ApplyWeaponBonus scales a hit's damage in place and GetArmorMultiplier returns a factor. Both
 * pass a signed percent to ClassEquipmentPenalties.Multiplier and stay neutral when bonuses are
 * disabled, no profile exists, or the player is not the local one.
 */
namespace ElteVik.Core;

using ElteVik.Config;
using ElteVik.Models;
using System;
using System.Collections.Generic;

public static partial class ClassEquipmentSuitability
{
    private static readonly Dictionary<ClassId, ClassEquipmentProfile> Profiles = new();
    /// <summary>
    /// A null result from BuildProfile is stored too, so it is not rebuilt and callers must check
    /// for null.
    /// </summary>
    public static ClassEquipmentProfile GetProfile(ClassId id)
    {
        if (!Profiles.TryGetValue(id, out var profile))
            Profiles[id] = profile = BuildProfile(id);
        return profile;
    }
    /// <summary>
    /// The computed default is passed to the balance lookup as a percent, and the result is divided
    /// back into a fraction. With base 10, increment 5 and stage value 2, Bonus gives 0.2 and the
    /// default is 20, so without an override this returns 0.2.
    /// </summary>
    public static float WeaponBonus(ClassId id) =>
        (ClassBalanceConfig.Number(id, "WeaponDamagePercent",
            Bonus(id, ClassConfig.EquipmentDamagePercent.Value, ClassConfig.EquipmentDamagePerStage.Value) * 100f)) / 100f;
    public static float ArmorBonus(ClassId id) =>
        (ClassBalanceConfig.Number(id, "ArmorPercent",
            Bonus(id, ClassConfig.EquipmentArmorPercent.Value, ClassConfig.EquipmentArmorPerStage.Value) * 100f)) / 100f;

    private static float Bonus(ClassId id, float basis, float increment)
    {
        // An unregistered class counts as Base, and the stage's enum value multiplies the
        // per-stage increment.
        var stage = ClassRegistry.GetClass(id)?.Stage ?? ClassStage.Base;
        return (basis + increment * (int)stage) / 100f;
    }
    public static string Describe(ClassId id)
    {
        var p = GetProfile(id);
        if (p == null) return string.Empty;
        var armor = p.HeavyArmor ? "Heavy chest + legs" : "Light chest + legs (robes allowed)";
        var role = ClassConfig.EquipmentBonusesEnabled.Value
            ? ClassEquipmentRoleBonuses.DescribeWeapon(id) + "\n" +
              ClassEquipmentRoleBonuses.DescribeArmor(id)
            : "Equipment bonuses disabled";
        return "Suggested: " + p.Weapons + "\nArmor: " + armor + "\n" + role +
               (ClassConfig.EquipmentBonusesEnabled.Value
                 ? "\n\n" + ClassEquipmentPenalties.Describe(id)
                 : string.Empty);
    }
    /// <summary>
    /// A shield is demanded only when the profile requires one.
    /// </summary>
    public static bool MatchesWeapon(ClassEquipmentProfile profile, Skills.SkillType skill, bool shield)
        => Array.IndexOf(profile.Skills, skill) >= 0 && (!profile.RequiresShield || shield);
    public static bool HasShield(Player player)
    {
        foreach (var item in player.GetInventory().GetAllItems())
            if (item.m_equipped && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield) return true;
        return false;
    }
    public static bool IsHeavyArmor(ItemDrop.ItemData item)
    {
        var prefab = item.m_dropPrefab != null ? item.m_dropPrefab.name : string.Empty;
        // Keep the mage set practical: it always counts as light armor.
        if (prefab.StartsWith("ArmorMage", StringComparison.OrdinalIgnoreCase)) return false;
        // Otherwise weight is judged by movement penalty: a modifier of -0.049 or lower counts as
        // heavy.
        return item.m_shared.m_movementModifier <= -0.049f;
    }
    public static bool MatchesArmor(Player player, ClassEquipmentProfile profile)
    {
        var chest = false;
        var legs = false;
        foreach (var item in player.GetInventory().GetAllItems())
        {
            // Only equipped pieces of the profile's weight class count, and both a chest and a
            // legs piece are needed.
            if (!item.m_equipped || IsHeavyArmor(item) != profile.HeavyArmor) continue;
            if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Chest) chest = true;
            if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Legs) legs = true;
        }
        return chest && legs;
    }
    public static void ApplyWeaponBonus(Player player, HitData hit)
    {
        if (!ClassConfig.EquipmentBonusesEnabled.Value || player != Player.m_localPlayer) return;
        var profile = GetProfile(ClassManager.CurrentClass); if (profile == null) return;
        // A matching weapon earns the class bonus plus mastery damage, in percent. Any other
        // weapon gets the negative wrong-weapon penalty when penalties are on, and 0 otherwise.
        float percent = MatchesWeapon(profile, hit.m_skill, HasShield(player))
            ? WeaponBonus(ClassManager.CurrentClass) * 100f + ClassProgressionTasks.DamageBonus(ClassManager.Current)
            : ClassEquipmentPenalties.Enabled
                ? -ClassEquipmentPenalties.Get(ClassManager.CurrentClass).WrongWeaponDamage
                : 0f;
        hit.m_damage.Modify(ClassEquipmentPenalties.Multiplier(percent));
    }
    public static float GetArmorMultiplier(Player player)
    {
        if (!ClassConfig.EquipmentBonusesEnabled.Value || player != Player.m_localPlayer) return 1f;
        var profile = GetProfile(ClassManager.CurrentClass); if (profile == null) return 1f;
        float percent = MatchesArmor(player, profile)
            ? ArmorBonus(ClassManager.CurrentClass) * 100f
            : 0f;
        // The armor penalty is subtracted after the bonus, scaled by WrongArmorFraction for this
        // player and profile.
        if (ClassEquipmentPenalties.Enabled)
            percent -= ClassEquipmentPenalties.Get(ClassManager.CurrentClass).WrongArmorDefense *
                ClassEquipmentPenalties.WrongArmorFraction(player, profile);
        return ClassEquipmentPenalties.Multiplier(percent);
    }
}
