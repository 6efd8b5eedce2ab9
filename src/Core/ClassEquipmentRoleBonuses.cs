using System;
using System.Collections.Generic;
using ElteVik.Config;
using ElteVik.Models;

namespace ElteVik.Core
{
    /// <summary>
    /// Role buffs a class gets from suitable equipment: attack speed and crit chance with a suitable
    /// weapon, the rest with matching chest and legs. Only the local player with a class is changed.
    /// </summary>
    public static class ClassEquipmentRoleBonuses
    {
        internal static readonly EquipmentRoleBonuses None = new EquipmentRoleBonuses(0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
        /// <summary>
        /// The scaled defaults are reused while their scale holds, so the balance override cache,
        /// keyed on the fallback instance, keeps its result.
        /// </summary>
        private static readonly Dictionary<ClassId, (float scale, EquipmentRoleBonuses value)> Scaled = new();

        /// <summary>
        /// Family defaults at rank 0 and scale 1, in constructor order: health, stamina, eitr,
        /// movement, stamina regen, eitr regen, attack speed, carry weight, health regen, crit.
        /// </summary>
        private static EquipmentRoleBonuses Defaults(BaseClass family) => family switch
        {
            BaseClass.Warrior => new EquipmentRoleBonuses(20f, 15f, 0f, 0f, 5f, 0f, 0f, 50f, 10f, 0f),
            BaseClass.Mage => new EquipmentRoleBonuses(0f, 0f, 30f, 0f, 0f, 20f, 0f, 0f, 0f, 3f),
            BaseClass.Hunter => new EquipmentRoleBonuses(0f, 20f, 0f, 5f, 10f, 0f, 5f, 0f, 0f, 5f),
            BaseClass.Rogue => new EquipmentRoleBonuses(0f, 15f, 0f, 8f, 10f, 0f, 8f, 0f, 0f, 8f),
            BaseClass.Paladin => new EquipmentRoleBonuses(15f, 10f, 10f, 0f, 0f, 10f, 0f, 25f, 15f, 0f),
            _ => None
        };

        /// <summary>
        /// Family defaults × RoleBonusScale × (1 + rank × RoleGrowthPerPromotionPercent / 100), then
        /// the class's MatchingBuffs overrides. Unregistered ids get zero.
        /// </summary>
        public static EquipmentRoleBonuses Get(ClassId id)
        {
            var definition = ClassRegistry.GetClass(id);
            if (definition == null) return None;
            float scale = ClassConfig.EquipmentRoleBonusScale.Value *
                (1f + (int)definition.Stage * ClassConfig.EquipmentRoleGrowthPercent.Value / 100f);
            if (!Scaled.TryGetValue(id, out var cached) || cached.scale != scale)
                Scaled[id] = cached = (scale, Scale(Defaults(definition.RootClass), scale));
            return ClassBalanceConfig.ApplyStats(id, "MatchingBuffs", cached.value);
        }

        public static string DescribeWeapon(ClassId id)
        {
            var bonuses = Get(id);
            return "Suitable weapon: +" + (ClassEquipmentSuitability.WeaponBonus(id) * 100f).ToString("0.#") + "% damage" +
                Join(List(new EquipmentRoleBonuses(0f, 0f, 0f, 0f, 0f, 0f, bonuses.AttackSpeed, 0f, 0f, bonuses.CritChance)));
        }

        public static string DescribeArmor(ClassId id)
        {
            var b = Get(id);
            return "Matching chest + legs: +" + (ClassEquipmentSuitability.ArmorBonus(id) * 100f).ToString("0.#") + "% armor" +
                Join(List(new EquipmentRoleBonuses(b.Health, b.Stamina, b.Eitr, b.MoveSpeed, b.StaminaRegen, b.EitrRegen, 0f, b.CarryWeight, b.HealthRegen, 0f)));
        }

        /// <summary>
        /// What is active now: the buffs while chest and legs match, plus the active penalties.
        /// </summary>
        public static EquipmentRoleBonuses EffectiveArmor(Player player)
        {
            var profile = ActiveProfile(player);
            if (profile == null) return None;
            var buffs = ClassEquipmentSuitability.MatchesArmor(player, profile) ? Get(ClassManager.CurrentClass) : None;
            return Add(buffs, ClassEquipmentPenalties.Active(player));
        }

        /// <summary>
        /// A suitable weapon adds its attack speed buff, an unsuitable one takes the wrong-weapon
        /// penalty, and no weapon does neither; drawbacks apply on top.
        /// </summary>
        public static float AttackMultiplier(Player player)
        {
            var profile = ActiveProfile(player);
            if (profile == null) return 1f;
            float percent = ClassEquipmentPenalties.Active(player).AttackSpeed;
            var weapon = player.GetCurrentWeapon();
            if (weapon != null)
                percent += ClassEquipmentSuitability.MatchesWeapon(profile, weapon.m_shared.m_skillType, ClassEquipmentSuitability.HasShield(player))
                    ? Get(ClassManager.CurrentClass).AttackSpeed
                    : ClassEquipmentPenalties.Enabled ? -ClassEquipmentPenalties.Get(ClassManager.CurrentClass).WrongWeaponSpeed : 0f;
            return ClassEquipmentPenalties.Multiplier(percent);
        }

        public static float ApplyCarryWeight(Player player, float carryWeight)
        {
            return ActiveProfile(player) == null ? carryWeight : Math.Max(0f, carryWeight + EffectiveArmor(player).CarryWeight);
        }

        /// <summary>
        /// Health keeps a minimum of 1, stamina and eitr of 0.
        /// </summary>
        public static void ApplyMaxResources(Player player, ref float hp, ref float stamina, ref float eitr)
        {
            if (ActiveProfile(player) == null) return;
            var armor = EffectiveArmor(player);
            hp = Math.Max(1f, hp + armor.Health);
            stamina = Math.Max(0f, stamina + armor.Stamina);
            eitr = Math.Max(0f, eitr + armor.Eitr);
        }

        /// <summary>
        /// The class's profile, or null for anyone but the local player, without a class, or with
        /// equipment bonuses off.
        /// </summary>
        internal static ClassEquipmentProfile ActiveProfile(Player player)
        {
            if (player == null || player != Player.m_localPlayer || !ClassConfig.EquipmentBonusesEnabled.Value) return null;
            return ClassEquipmentSuitability.GetProfile(ClassManager.CurrentClass);
        }

        internal static EquipmentRoleBonuses Scale(EquipmentRoleBonuses b, float s) => new EquipmentRoleBonuses(
            b.Health * s, b.Stamina * s, b.Eitr * s, b.MoveSpeed * s, b.StaminaRegen * s, b.EitrRegen * s,
            b.AttackSpeed * s, b.CarryWeight * s, b.HealthRegen * s, b.CritChance * s);

        internal static EquipmentRoleBonuses Add(EquipmentRoleBonuses a, EquipmentRoleBonuses b) => new EquipmentRoleBonuses(
            a.Health + b.Health, a.Stamina + b.Stamina, a.Eitr + b.Eitr, a.MoveSpeed + b.MoveSpeed, a.StaminaRegen + b.StaminaRegen,
            a.EitrRegen + b.EitrRegen, a.AttackSpeed + b.AttackSpeed, a.CarryWeight + b.CarryWeight, a.HealthRegen + b.HealthRegen,
            a.CritChance + b.CritChance);

        /// <summary>
        /// The nonzero stats as "Health +20, Movement speed -5%"; "none" when all are zero.
        /// </summary>
        internal static string List(EquipmentRoleBonuses b)
        {
            var parts = new List<string>();
            void Part(string name, float value, string unit)
            {
                if (Math.Abs(value) >= 0.005f) parts.Add(name + " " + value.ToString("+0.#;-0.#") + unit);
            }
            Part("Health", b.Health, "");
            Part("Stamina", b.Stamina, "");
            Part("Eitr", b.Eitr, "");
            Part("Movement speed", b.MoveSpeed, "%");
            Part("Stamina regen", b.StaminaRegen, "%");
            Part("Eitr regen", b.EitrRegen, "%");
            Part("Attack speed", b.AttackSpeed, "%");
            Part("Carry weight", b.CarryWeight, "");
            Part("Health regen", b.HealthRegen, "%");
            Part("Crit chance", b.CritChance, "");
            return parts.Count == 0 ? "none" : string.Join(", ", parts);
        }

        private static string Join(string list) => list == "none" ? string.Empty : ", " + list;
    }
}
