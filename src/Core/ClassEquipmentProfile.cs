namespace ElteVik.Core
{
    /// <summary>
    /// The weapons and armor a class is built for.
    /// </summary>
    public sealed class ClassEquipmentProfile
    {
        public Skills.SkillType[] Skills { get; set; }
        public bool RequiresShield { get; set; }
        public bool HeavyArmor { get; set; }
        /// <summary>
        /// Shown to the player as the suggested weapon.
        /// </summary>
        public string Weapons { get; set; } = string.Empty;
    }
}
