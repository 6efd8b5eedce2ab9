namespace ElteVik.Core
{
    /// <summary>
    /// Immutable set of role stats. Health, Stamina, Eitr and CarryWeight are flat; speed and regen
    /// values are percent; CritChance is percentage points.
    /// </summary>
    public sealed class EquipmentRoleBonuses
    {
        public float Health { get; }
        public float Stamina { get; }
        public float Eitr { get; }
        public float MoveSpeed { get; }
        public float StaminaRegen { get; }
        public float EitrRegen { get; }
        public float AttackSpeed { get; }
        public float CarryWeight { get; }
        public float HealthRegen { get; }
        public float CritChance { get; }

        public EquipmentRoleBonuses(float health, float stamina, float eitr, float moveSpeed, float staminaRegen,
            float eitrRegen, float attackSpeed, float carryWeight, float healthRegen, float critChance)
        {
            Health = health;
            Stamina = stamina;
            Eitr = eitr;
            MoveSpeed = moveSpeed;
            StaminaRegen = staminaRegen;
            EitrRegen = eitrRegen;
            AttackSpeed = attackSpeed;
            CarryWeight = carryWeight;
            HealthRegen = healthRegen;
            CritChance = critChance;
        }
    }
}
