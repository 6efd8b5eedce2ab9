/*
 * Builds the rich-text summary of class effects shown to the local player. Build collects the
 * class name, rank, mastery and trial text, equipment suitability, current equipment modifiers and
 * the attribute passive into one string. HighlightNumbers then wraps each bare number in a gold
 * color tag. All values are computed at call time, so the text is a snapshot.
 */
using ElteVik.Config;
using ElteVik.Models;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace ElteVik.Core
{
    public static class ClassEffectFormatting
    {
        /// <summary>
        /// Matches a signed integer or decimal (dot or comma), optionally followed by % or x, that
        /// is not preceded by a letter, digit or underscore; e.g. "+12.5%" and "1.5x" match, but
        /// the "2" in "HP2" does not.
        /// </summary>
        private static readonly Regex Numbers =
            new Regex(@"(?<![\p{L}\p{N}_])[+-]?\d+(?:[.,]\d+)?(?:%|x)?");

        public static string HighlightNumbers(string text)
        {
            var sb = new StringBuilder();
            int colorDepth = 0;
            // The capturing group keeps each tag as its own block, so tags are copied through
            // unchanged and only the text between them is scanned.
            foreach (var block in Regex.Split(text, "(<[^>]+>)"))
            {
                if (block.StartsWith("<"))
                {
                    // Tracks the depth of open color tags; text already inside a color tag is left
                    // alone, so orange headings are not recolored.
                    if (block.StartsWith("<color=")) colorDepth++;
                    else if (block == "</color>") colorDepth--;
                    sb.Append(block);
                }
                else
                {
                    // Example: "Armor: +10%" becomes "Armor: <color=#FFD35A>+10%</color>".
                    sb.Append(colorDepth > 0 ? block : Numbers.Replace(block,
                        match => "<color=#FFD35A>" +
                            match.Value + "</color>"));
                }
            }
            return sb.ToString();
        }
    }

    public static class ClassEffectsDescription
    {
        public static string Build(Player player)
        {
            var data = ClassManager.Current;
            if (player == null || player != Player.m_localPlayer || data == null ||
                data.CurrentClass == ClassId.None)
                return "No class effects. Choose a class at the Obvinia Class Altar.";
            var classDefinition = ClassRegistry.GetClass(data.CurrentClass);
            var text = new StringBuilder();
            text.AppendLine("<color=orange><b>" + (classDefinition?.DisplayName ??
                data.CurrentClass.ToString()) + "</b></color>");
            text.AppendLine("Awakening rank: " + data.CurrentStage);
            text.AppendLine(ClassProgressionTasks.MasteryText(data));
            // Trial text is shown only while a higher stage remains.
            if (data.CurrentStage < ClassStage.MythicPromotion)
                text.AppendLine(ClassProgressionTasks.TrialText(
                    data, data.CurrentStage + 1));
            var profile = ClassEquipmentSuitability.GetProfile(data.CurrentClass);
            // With no profile, or with equipment bonuses disabled, the whole equipment section is
            // replaced by a single line.
            if (profile != null && ClassConfig.EquipmentBonusesEnabled.Value)
            {
                var weapon = player.GetCurrentWeapon();
                bool weaponMatches = weapon != null &&
                    ClassEquipmentSuitability.MatchesWeapon(profile, weapon.m_shared.m_skillType,
                        ClassEquipmentSuitability.HasShield(player));
                bool armorMatches = ClassEquipmentSuitability.MatchesArmor(player, profile);
                text.AppendLine("\nWeapon: " + (weapon == null ? "None equipped" :
                    (weaponMatches ? "Suitable" : "Unsuitable / required shield missing")));
                text.AppendLine("Armor: " + (armorMatches ? "Suitable set" : "Incomplete or mismatched set"));
                text.AppendLine("\n<color=orange><b>Current class effects</b></color>");
                text.AppendLine("Includes active buffs and penalties from your current equipment.");
                // A matching weapon shows the class weapon bonus as a percent plus the mastery
                // damage bonus. A wrong weapon shows the negated penalty if penalties are enabled.
                // No weapon shows 0. The result then goes through Rate.
                float weaponDamage = weapon == null ? 0f : weaponMatches
                    ? ClassEquipmentSuitability.WeaponBonus(data.CurrentClass) * 100f + ClassProgressionTasks.DamageBonus(data)
                    : ClassEquipmentPenalties.Enabled ? -ClassEquipmentPenalties.Get(data.CurrentClass).WrongWeaponDamage : 0f;
                Add(text, "Equipment damage", Rate(weaponDamage), "%");
                Add(text, "Armor", (ClassEquipmentSuitability.GetArmorMultiplier(player) - 1f) * 100f, "%");
                var armor = ClassEquipmentRoleBonuses.EffectiveArmor(player);
                Add(text, "Maximum health", armor.Health);
                Add(text, "Maximum stamina", armor.Stamina);
                Add(text, "Maximum eitr", armor.Eitr);
                Add(text, "Movement speed", Rate(armor.MoveSpeed), "%");
                Add(text, "Health regeneration", Rate(armor.HealthRegen), "%");
                Add(text, "Stamina regeneration", Rate(armor.StaminaRegen), "%");
                Add(text, "Eitr regeneration", Rate(armor.EitrRegen), "%");
                Add(text, "Carry weight", armor.CarryWeight);
                Add(text, "Attack speed", (ClassEquipmentRoleBonuses.AttackMultiplier(player) - 1f) * 100f, "%");
                // Uses the same Chance calculation that combat uses, for the skill type of the
                // current weapon.
                float critChance = weapon == null ? 0f : ClassCriticalHitService.Chance(player, weapon.m_shared.m_skillType) * 100f;
                text.AppendLine($"Critical chance: {critChance:0.#}% (HECS skill-based hits with the current weapon)");
                text.AppendLine($"Critical damage: {ClassConfig.CritDamageMultiplier.Value:0.##}x");
            }
            else
                text.AppendLine("\nEquipment buffs and penalties are disabled.");
            text.AppendLine("\n<color=orange><b>Attribute passive</b></color>");
            text.AppendLine(AttributePassive(data.BaseClass, data.CurrentClass));
            text.AppendLine("\nClass modifiers only; food, vanilla status effects and other mods are listed separately. Resource minimums still apply.");
            text.Append("Reopen the Compendium after changing equipment or class to refresh this snapshot.");
            // Highlighting runs once over the whole text, so numbers in every section get colored
            // except those already inside color tags.
            return ClassEffectFormatting.HighlightNumbers(text.ToString());
        }

        /// <summary>
        /// Passes a percent through ClassEquipmentPenalties.Multiplier and returns the resulting
        /// change from ×1 as a percent.
        /// </summary>
        private static float Rate(float value) { return (ClassEquipmentPenalties.Multiplier(value) - 1f) * 100f; }
        private static void Add(StringBuilder text, string name, float amount, string unit = "")
        {
            // Magnitudes below 0.005 print as a plain "0". Others get at most one decimal place
            // and an explicit sign, e.g. 12.34 → "+12.3" and -5 → "-5".
            text.AppendLine(name + ": " + (Math.Abs(amount) < 0.005f ? "0" : amount.ToString("+0.#;-0.#;0")) + unit);
        }

        /// <summary>
        /// Describes the passive that ClassCombatModifier applies. Its percent defaults equal those
        /// multipliers × 100 (e.g. Warrior 0.25% per point, 40% cap), and it reads the same
        /// ClassBalanceConfig keys for the given class id.
        /// </summary>
        public static string AttributePassive(BaseClass family,
            ClassId id = ClassId.None)
        {
            string stat, damage;
            float percent, cap;
            switch (family)
            {
                case BaseClass.Warrior:
                    (stat, damage, percent, cap) = ("Strength", "physical", 0.25f, 40f); break;
                case BaseClass.Mage:
                    (stat, damage, percent, cap) = ("Intellect", "fire/frost/lightning/spirit", 0.5f, 50f); break;
                case BaseClass.Hunter:
                    (stat, damage, percent, cap) = ("Agility", "bow/crossbow pierce/elemental", 0.3f, 50f); break;
                case BaseClass.Rogue:
                    (stat, damage, percent, cap) = ("Agility", "knife slash/pierce", 0.35f, 50f); break;
                case BaseClass.Paladin:
                    (stat, damage, percent, cap) = ("Average Strength/Intellect", "blunt/spirit", 0.25f, 40f); break;
                default:
                    return "No class attribute passive.";
            }
            percent = ClassBalanceConfig.Number(id,
                "AttributeDamagePerPointPercent", percent);
            cap = ClassBalanceConfig.Number(id,
                "AttributeDamageCapPercent", cap);
            // Example: "Strength: +0.25% physical damage per point (40% cap)."
            return $"{stat}: +{percent:0.##}% {damage} damage per point ({cap:0.##}% cap).";
        }
    }
}
