/*
 * Holds one class's equipment penalties without allowing changes: a role-bonus set for class
 * drawbacks, a role-bonus set for wrong armor, and scalar penalties for wrong weapons and armor.
 * Defense and crit default to 0 when omitted.
 */
namespace ElteVik.Core
{
    public sealed class EquipmentPenaltyProfile
    {
        public EquipmentRoleBonuses ClassDrawbacks { get; }
        public EquipmentRoleBonuses WrongArmor { get; }
        /// <summary>
        /// Stored as a positive amount that callers subtract: ClassEffectsDescription shows
        /// WrongWeaponDamage negated as a percent, and ClassCriticalHitService subtracts
        /// WrongWeaponCrit in percentage points.
        /// </summary>
        public float WrongWeaponDamage { get; }
        public float WrongWeaponSpeed { get; }
        public float WrongArmorDefense { get; }
        public float WrongWeaponCrit { get; }

        public EquipmentPenaltyProfile(EquipmentRoleBonuses drawbacks, EquipmentRoleBonuses armor,
            float damage, float speed, float defense = 0f, float crit = 0f)
        {
            ClassDrawbacks = drawbacks;
            WrongArmor = armor;
            WrongWeaponDamage = damage;
            WrongWeaponSpeed = speed;
            WrongArmorDefense = defense;
            WrongWeaponCrit = crit;
        }
    }
}
