using System;
using System.Collections.Generic;
using ElteVik.Config;
using ElteVik.Models;

namespace ElteVik.Core
{
    /// <summary>
    /// A class's inherent drawbacks and what wrong weapons, a missing shield and mismatched armor
    /// cost it. Only the local player with a class is changed.
    /// </summary>
    public static class ClassEquipmentPenalties
    {
        /// <summary>
        /// The scaled defaults are reused while their scales hold, so the balance override cache
        /// keeps its result.
        /// </summary>
        private static readonly Dictionary<ClassId, (float drawback, float wrong, EquipmentPenaltyProfile value)> Scaled = new();

        public static bool Enabled => ClassConfig.EquipmentBonusesEnabled.Value && ClassConfig.EquipmentPenaltiesEnabled.Value;

        /// <summary>
        /// Family defaults at scale 1: the inherent drawbacks, then what two mismatched armor pieces
        /// cost, both as negative stats in EquipmentRoleBonuses order.
        /// </summary>
        private static (EquipmentRoleBonuses drawbacks, EquipmentRoleBonuses armor) Defaults(BaseClass family) => family switch
        {
            BaseClass.Warrior => (new EquipmentRoleBonuses(0f, 0f, -10f, 0f, 0f, -15f, 0f, 0f, 0f, 0f), new EquipmentRoleBonuses(0f, 0f, 0f, -5f, -10f, 0f, 0f, 0f, 0f, 0f)),
            BaseClass.Mage => (new EquipmentRoleBonuses(-15f, -10f, 0f, 0f, 0f, 0f, 0f, -25f, 0f, 0f), new EquipmentRoleBonuses(0f, 0f, -20f, -5f, 0f, -25f, 0f, 0f, 0f, 0f)),
            BaseClass.Hunter => (new EquipmentRoleBonuses(-10f, 0f, 0f, 0f, 0f, 0f, 0f, -25f, 0f, 0f), new EquipmentRoleBonuses(0f, -10f, 0f, -10f, 0f, 0f, 0f, 0f, 0f, 0f)),
            BaseClass.Rogue => (new EquipmentRoleBonuses(-15f, 0f, 0f, 0f, 0f, 0f, 0f, -50f, 0f, 0f), new EquipmentRoleBonuses(0f, -10f, 0f, -15f, -10f, 0f, -5f, 0f, 0f, 0f)),
            BaseClass.Paladin => (new EquipmentRoleBonuses(0f, 0f, 0f, -3f, 0f, 0f, -5f, 0f, 0f, 0f), new EquipmentRoleBonuses(0f, 0f, -10f, -5f, 0f, -15f, 0f, 0f, 0f, 0f)),
            _ => (ClassEquipmentRoleBonuses.None, ClassEquipmentRoleBonuses.None)
        };

        /// <summary>
        /// Drawbacks scale by ClassDrawbackScale and the wrong-equipment parts (25% damage, 10%
        /// attack speed, 20% armor, 5 crit chance) by WrongEquipmentPenaltyScale, both by the
        /// preset; then the class's balance entries replace what they set.
        /// </summary>
        public static EquipmentPenaltyProfile Get(ClassId id)
        {
            var family = ClassRegistry.GetClass(id)?.RootClass ?? BaseClass.None;
            float drawback = ClassConfig.ClassDrawbackScale.Value * ProgressionOptions.CostScale;
            float wrong = family == BaseClass.None ? 0f : ClassConfig.WrongEquipmentPenaltyScale.Value * ProgressionOptions.CostScale;
            if (!Scaled.TryGetValue(id, out var cached) || cached.drawback != drawback || cached.wrong != wrong)
            {
                var (drawbacks, armor) = Defaults(family);
                Scaled[id] = cached = (drawback, wrong, new EquipmentPenaltyProfile(
                    ClassEquipmentRoleBonuses.Scale(drawbacks, drawback), ClassEquipmentRoleBonuses.Scale(armor, wrong),
                    25f * wrong, 10f * wrong, 20f * wrong, 5f * wrong));
            }
            return ClassBalanceConfig.ApplyPenalties(id, cached.value);
        }

        /// <summary>
        /// The drawbacks plus the mismatched-armor penalty by the fraction of armor that is wrong.
        /// </summary>
        public static EquipmentRoleBonuses Active(Player player)
        {
            var profile = ClassEquipmentRoleBonuses.ActiveProfile(player);
            if (profile == null || !Enabled) return ClassEquipmentRoleBonuses.None;
            var penalties = Get(ClassManager.CurrentClass);
            return ClassEquipmentRoleBonuses.Add(penalties.ClassDrawbacks,
                ClassEquipmentRoleBonuses.Scale(penalties.WrongArmor, WrongArmorFraction(player, profile)));
        }

        /// <summary>
        /// A percent change as a factor, e.g. 20 gives 1.2 and -25 gives 0.75; never below 0.
        /// </summary>
        public static float Multiplier(float percent) => Math.Max(0f, 1f + percent / 100f);

        /// <summary>
        /// One equipped chest or legs piece of the wrong weight gives half, two give the whole.
        /// </summary>
        public static float WrongArmorFraction(Player player, ClassEquipmentProfile profile)
        {
            int wrong = 0;
            foreach (var item in player.GetInventory().GetAllItems())
                if (item.m_equipped && (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Chest || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Legs) &&
                    ClassEquipmentSuitability.IsHeavyArmor(item) != profile.HeavyArmor)
                    wrong++;
            return Math.Min(2, wrong) / 2f;
        }

        public static string Describe(ClassId id)
        {
            if (!Enabled) return "Class drawbacks and equipment penalties disabled";
            var penalties = Get(id);
            return "Class drawbacks: " + ClassEquipmentRoleBonuses.List(penalties.ClassDrawbacks) +
                "\nWrong weapon or missing shield: -" + penalties.WrongWeaponDamage.ToString("0.#") + "% damage, -" +
                penalties.WrongWeaponSpeed.ToString("0.#") + "% attack speed, -" + penalties.WrongWeaponCrit.ToString("0.#") + " crit chance" +
                "\nMismatched chest + legs: -" + penalties.WrongArmorDefense.ToString("0.#") + "% armor, " +
                ClassEquipmentRoleBonuses.List(penalties.WrongArmor) + " (one piece applies half)";
        }
    }
}
