/*
 * Computes the local player's critical-hit chance for an attack skill from the base config, the
 * class role bonus, active equipment penalties and the wrong-weapon penalty. It multiplies a hit's
 * damage by the configured crit multiplier when a roll falls under that chance.
 */
using ElteVik.Config;
using System;

namespace ElteVik.Core
{
    public static class ClassCriticalHitService
    {
        public static float Chance(Player player, Skills.SkillType attackSkill)
        {
            if (player != Player.m_localPlayer || !ClassConfig.EquipmentBonusesEnabled.Value || attackSkill == Skills.SkillType.None)
                return 0f;
            var profile = ClassEquipmentSuitability.GetProfile(ClassManager.CurrentClass);
            if (profile == null) return 0f;
            bool correct = ClassEquipmentSuitability.MatchesWeapon(
                profile, attackSkill, ClassEquipmentSuitability.HasShield(player));
            // The role crit bonus counts only when the weapon matches the class profile, including
            // any shield requirement.
            var percent = ClassConfig.BaseCritChancePercent.Value +
                (correct ? ClassEquipmentRoleBonuses.Get(ClassManager.CurrentClass).CritChance : 0f);
            percent += ClassEquipmentPenalties.Active(player).CritChance;
            if (!correct && ClassEquipmentPenalties.Enabled)
                percent -= ClassEquipmentPenalties.Get(ClassManager.CurrentClass).WrongWeaponCrit;
            // Clamped to 0–75 percent and then turned into a fraction, e.g. 80 → 0.75 and -5 → 0.
            return Math.Max(0f, Math.Min(75f, percent)) / 100f;
        }

        public static bool Apply(Player player, HitData hit, float roll)
        {
            var chance = Chance(player, hit.m_skill);
            // The roll must lie in [0, chance); NaN or negative rolls and hits with no damage
            // never crit.
            if (chance <= 0f || roll < 0f || roll >= chance || float.IsNaN(roll) || hit.m_damage.GetTotalDamage() <= 0f)
                return false;
            hit.m_damage.Modify(ClassConfig.CritDamageMultiplier.Value);
            return true;
        }
    }
}
