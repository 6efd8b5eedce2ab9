/*
 * Scales outgoing hit damage for the local player by class. The weapon suitability bonus is
 * applied first, then an attribute multiplier chosen by base class, then a critical-hit roll.
 * Attribute values come from WackyEpicMmoApi. The per-point rate and the cap are read from
 * ClassBalanceConfig for the current class, with the hardcoded numbers as defaults. Each step
 * multiplies the same HitData in turn, so the bonuses compound and a crit scales damage that is
 * already boosted.
 */
using ElteVik.Compatibility;
using ElteVik.Models;

namespace ElteVik.Core
{
    public static class ClassCombatModifier
    {
        public static void Apply(Player attacker, HitData hit)
        {
            var data = ClassManager.Current;
            if (data == null || attacker != Player.m_localPlayer)
                return;
            ClassEquipmentSuitability.ApplyWeaponBonus(attacker, hit);
            // A None or unlisted base class gets no attribute bonus, but still gets the weapon
            // bonus and the crit roll.
            switch (data.BaseClass)
            {
                case BaseClass.Warrior: ApplyWarrior(hit); break;
                case BaseClass.Mage: ApplyMage(hit); break;
                case BaseClass.Hunter: ApplyHunter(attacker, hit); break;
                case BaseClass.Rogue: ApplyRogue(attacker, hit); break;
                case BaseClass.Paladin: ApplyPaladin(hit); break;
            }
            // The roll is in [0,1], and ClassCriticalHitService compares it against the crit
            // chance.
            ClassCriticalHitService.Apply(attacker, hit, UnityEngine.Random.value);
        }

        private static void ApplyWarrior(HitData hit)
        {
            // With the defaults, Strength 100 gives 100 × 0.0025 = 0.25, so physical damage is
            // multiplied by 1.25; Strength 160 or more reaches the 0.4 cap (×1.4).
            var multiplier = 1f + AttributeBonus(WackyEpicMmoApi.Strength,
                0.0025f, 0.4f);
            hit.m_damage.m_blunt *= multiplier;
            hit.m_damage.m_slash *= multiplier;
            hit.m_damage.m_pierce *= multiplier;
        }

        private static void ApplyMage(HitData hit)
        {
            var multiplier = 1f + AttributeBonus(WackyEpicMmoApi.Intellect,
                0.005f, 0.5f);
            hit.m_damage.m_fire *= multiplier;
            hit.m_damage.m_frost *= multiplier;
            hit.m_damage.m_lightning *= multiplier;
            hit.m_damage.m_spirit *= multiplier;
        }

        private static void ApplyHunter(Player attacker, HitData hit)
        {
            var weapon = attacker.GetCurrentWeapon();
            if (weapon == null) return;
            // Only bows and crossbows benefit; any other weapon leaves a hunter's hit unchanged.
            switch (weapon.m_shared.m_skillType)
            {
                case Skills.SkillType.Bows:
                case Skills.SkillType.Crossbows:
                    var multiplier = 1f + AttributeBonus(WackyEpicMmoApi.Agility,
                        0.003f, 0.5f);
                    hit.m_damage.m_pierce *= multiplier;
                    hit.m_damage.m_fire *= multiplier;
                    hit.m_damage.m_frost *= multiplier;
                    hit.m_damage.m_lightning *= multiplier;
                    hit.m_damage.m_poison *= multiplier;
                    hit.m_damage.m_spirit *= multiplier;
                    break;
            }
        }

        private static void ApplyRogue(Player attacker, HitData hit)
        {
            var weapon = attacker.GetCurrentWeapon();
            // A rogue's bonus applies only while wielding knives.
            if (weapon == null || weapon.m_shared.m_skillType != Skills.SkillType.Knives)
                return;
            var multiplier = 1f + AttributeBonus(WackyEpicMmoApi.Agility,
                0.0035f, 0.5f);
            hit.m_damage.m_slash *= multiplier;
            hit.m_damage.m_pierce *= multiplier;
        }

        private static void ApplyPaladin(HitData hit)
        {
            var average = (WackyEpicMmoApi.Strength +
                WackyEpicMmoApi.Intellect) * 0.5f;
            // The cast truncates the average, e.g. Strength 101 and Intellect 100 average 100.5,
            // which becomes 100.
            var multiplier = 1f + AttributeBonus((int)average, 0.0025f, 0.4f);
            hit.m_damage.m_blunt *= multiplier;
            hit.m_damage.m_spirit *= multiplier;
        }

        private static float AttributeBonus(int attribute, float perPoint,
            float cap)
        {
            // Config values are in percent, so each default is converted to percent and back, e.g.
            // 0.0025 → 0.25 → 0.0025.
            perPoint = Config.ClassBalanceConfig.Number(
                ClassManager.CurrentClass, "AttributeDamagePerPointPercent",
                perPoint * 100f) / 100f;
            cap = Config.ClassBalanceConfig.Number(
                ClassManager.CurrentClass, "AttributeDamageCapPercent",
                cap * 100f) / 100f;
            float bonus = attribute * perPoint;
            // A negative attribute or rate gives no bonus rather than reducing damage.
            if (bonus < 0f) return 0f;
            return bonus > cap ? cap : bonus;
        }
    }
}
