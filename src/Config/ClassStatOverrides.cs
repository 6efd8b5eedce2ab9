/*
 * Parses comma-separated Stat:Value lists into a case-insensitive dictionary and overlays the
 * valid values onto an EquipmentRoleBonuses fallback; Number guards a single configured float.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ElteVik.Core;

namespace ElteVik.Config
{
    public static class ClassStatOverrides
    {
        public static readonly string[] Keys =
            { "Health", "Stamina", "Eitr", "MoveSpeed", "StaminaRegen", "EitrRegen", "AttackSpeed", "CarryWeight", "HealthRegen", "CritChance" };

        public static IReadOnlyDictionary<string, float> Parse(string raw, bool penalties, Action<string> warning = null)
        {
            var result = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            // Blank input or the word Default yields an empty dictionary, so Apply then returns
            // the fallback values unchanged.
            if (string.IsNullOrWhiteSpace(raw) || raw.Trim().Equals("Default", StringComparison.OrdinalIgnoreCase)) return result;
            foreach (var entry in raw.Split(','))
            {
                var pair = entry.Trim().Split(':');
                // Rejects unknown keys, extra colons, numbers in non-invariant form such as 1,5
                // (which splits at the comma), NaN, infinities, magnitudes above 100000 and the
                // wrong sign. Penalties accept zero or negatives, buffs zero or positives. Bad
                // entries are skipped with a warning, and a repeated key keeps its last value.
                if (pair.Length != 2 || Array.FindIndex(Keys, key => key.Equals(pair[0].Trim(), StringComparison.OrdinalIgnoreCase)) < 0 ||
                    !float.TryParse(pair[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ||
                    float.IsNaN(value) || float.IsInfinity(value) || Math.Abs(value) > 100000f || (penalties ? value > 0f : value < 0f))
                    warning?.Invoke("Invalid class stat '" + entry + "'. Use known Stat:Value keys, decimal points, positive buffs or negative penalties.");
                else result[pair[0].Trim()] = value;
            }
            return result;
        }

        public static EquipmentRoleBonuses Apply(EquipmentRoleBonuses fallback, IReadOnlyDictionary<string, float> values)
        {
            float Value(string key, float original) => values.TryGetValue(key, out var overridden) ? overridden : original;
            return new EquipmentRoleBonuses(Value("Health", fallback.Health), Value("Stamina", fallback.Stamina), Value("Eitr", fallback.Eitr), Value("MoveSpeed", fallback.MoveSpeed), Value("StaminaRegen", fallback.StaminaRegen), Value("EitrRegen", fallback.EitrRegen), Value("AttackSpeed", fallback.AttackSpeed), Value("CarryWeight", fallback.CarryWeight), Value("HealthRegen", fallback.HealthRegen), Value("CritChance", fallback.CritChance));
        }

        /// <summary>
        /// Negative, NaN or infinite values fall back, but 0 is kept: -1 gives the fallback while 0
        /// gives 0.
        /// </summary>
        public static float Number(float configured, float fallback) => configured >= 0f && !float.IsNaN(configured) && !float.IsInfinity(configured) ? configured : fallback;
    }
}
