/*
 * Lets each registered class override its balance numbers and stat profiles through config,
 * falling back to computed values. Initialize binds three text profiles and eight numeric entries
 * under a "Class <id>" section for every ClassId known to ClassRegistry. ApplyStats parses a
 * profile through ClassStatOverrides and caches both the parsed values and the last result. Number
 * passes numeric entries through ClassStatOverrides.Number. ApplyPenalties combines the two into
 * an EquipmentPenaltyProfile, which is reused while every input stays the same.
 * ClassRegistry.Initialize must run first, or no class passes the filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using ElteVik.Core;
using ElteVik.Models;

namespace ElteVik.Config
{
    public static class ClassBalanceConfig
    {
        /// <summary>
        /// Per-profile cache. Entry is the bound text, Cached is the text last parsed, Values is
        /// its parse, and LastFallback with Result records the last application.
        /// </summary>
        private sealed class Stats
        {
            public ConfigEntry<string> Entry;
            public string Cached;
            public EquipmentRoleBonuses LastFallback;
            public EquipmentRoleBonuses Result;
            public IReadOnlyDictionary<string, float> Values = new Dictionary<string, float>();
        }
        /// <summary>
        /// Keyed by class and profile name: MatchingBuffs, ClassDrawbacks or WrongArmor.
        /// </summary>
        private static readonly Dictionary<(ClassId, string), Stats> Profiles = new();
        /// <summary>
        /// Keyed by class and numeric key name, such as WeaponDamagePercent.
        /// </summary>
        private static readonly Dictionary<(ClassId, string), ConfigEntry<float>> Numbers = new();
        /// <summary>
        /// Last penalty profile built for each class, returned again while its inputs match.
        /// </summary>
        private static readonly Dictionary<ClassId, EquipmentPenaltyProfile> Penalties = new();
        private static (ClassId, string) Key(ClassId id, string key) { return (id, key); }

        public static void Initialize(ConfigFile config)
        {
            Profiles.Clear();
            Numbers.Clear();
            Penalties.Clear();
            foreach (ClassId id in Enum.GetValues(typeof(ClassId)))
            {
                // None and ids that ClassRegistry has not defined get no entries, so lookups for
                // them fall back.
                if (id == ClassId.None || ClassRegistry.GetClass(id) == null) continue;
                string group = "Class " + id;
                // Lists the accepted stat keys inside each profile description.
                var names = string.Join(", ", ClassStatOverrides.Keys);
                foreach (string profile in new[]
                {
                    "MatchingBuffs", "ClassDrawbacks", "WrongArmor"
                })
                {
                    // MatchingBuffs takes positive values and the other two profiles take negative
                    // ones; ParseProfile passes the same split as a flag.
                    string kind = profile == "MatchingBuffs" ? "positive" : "negative";
                    Profiles[Key(id, profile)] = new Stats { Entry = config.Bind(group, profile, "Default",
                        "Default keeps automatic global/rank calculations. Partial overrides: Stat:Value,Stat:Value. Use " + kind +
                        " values or zero. Keys: " + names + ". Health/Stamina/Eitr/CarryWeight are flat; " +
                        "speed/regen are percent; CritChance is percentage points. Explicit values replace final " +
                        "calculated amounts and are not scaled again.") };
                }
                BindNumber(config, id, "WeaponDamagePercent",
                    "Suitable-weapon damage bonus, percent.");
                BindNumber(config, id, "ArmorPercent",
                    "Matching chest-and-legs armor bonus, percent.");
                BindNumber(config, id, "WrongWeaponDamagePercent",
                    "Wrong-weapon or missing-shield damage penalty magnitude, percent.");
                BindNumber(config, id, "WrongWeaponAttackSpeedPercent",
                    "Wrong-weapon attack-speed penalty magnitude, percent.");
                BindNumber(config, id, "WrongWeaponCritChance",
                    "Wrong-weapon critical-chance penalty magnitude, percentage points.");
                BindNumber(config, id, "WrongArmorDefensePercent",
                    "Armor penalty magnitude for two mismatched pieces, percent; one piece applies half.");
                BindNumber(config, id, "AttributeDamagePerPointPercent",
                    "Class attribute damage bonus per point, percent.");
                BindNumber(config, id, "AttributeDamageCapPercent",
                    "Maximum class attribute damage bonus, percent.");
            }
        }
        private static void BindNumber(ConfigFile config, ClassId id, string key, string description)
        {
            // Defaults to -1 within a range of -1 to 1000. The description promises that -1 keeps
            // the existing value and 0 disables; how the value is read is left to
            // ClassStatOverrides.Number.
            Numbers[Key(id, key)] = config.Bind("Class " + id, key, -1f,
                new ConfigDescription(description + " -1 keeps the existing global/rank or family value. "
                    + "0 disables this modifier. Explicit values are final and are not scaled again.",
                    new AcceptableValueRange<float>(-1f, 1000f)));
        }
        public static float Number(ClassId id, string key, float fallback)
        {
            // A pair that was never bound, for example an unregistered class or any call before
            // Initialize, returns the fallback unchanged.
            return Numbers.TryGetValue(Key(id, key), out ConfigEntry<float> entry)
                ? ClassStatOverrides.Number(entry.Value, fallback)
                : fallback;
        }
        public static EquipmentRoleBonuses ApplyStats(ClassId id, string group, EquipmentRoleBonuses fallback)
        {
            // An unknown class or profile name returns the caller's fallback.
            if (!Profiles.TryGetValue(Key(id, group), out Stats stats))
            {
                return fallback;
            }
            // Re-parse only when the text changes and re-apply only for a
            // different fallback, so frequent evaluation reuses the result.
            if (stats.Cached != stats.Entry.Value)
            {
                stats.Cached = stats.Entry.Value;
                stats.Values = ParseProfile(id, group, stats.Cached);
                stats.Result = null;
            }
            // Reuse needs the same fallback instance; an equal but newly created fallback object
            // triggers a fresh Apply.
            if (stats.Result != null && ReferenceEquals(stats.LastFallback, fallback))
            {
                return stats.Result;
            }
            stats.LastFallback = fallback;
            // When the parse yields no values, the fallback itself becomes the cached Result.
            return stats.Result = stats.Values.Count == 0 ? fallback : ClassStatOverrides.Apply(fallback, stats.Values);
        }
        private static IReadOnlyDictionary<string, float> ParseProfile(ClassId id, string group, string raw)
        {
            // The flag is true for the two drawback profiles. Parse warnings are logged with a
            // class/profile prefix, for example "Mage/WrongArmor: ...".
            return ClassStatOverrides.Parse(raw, group != "MatchingBuffs", warning =>
                ElteVikPlugin.Log.LogWarning($"{id}/{group}: {warning}"));
        }
        /// <summary>
        /// Because ApplyStats returns the same instances while text and fallbacks are unchanged,
        /// the reference checks below hold. The method then returns one stable profile per class
        /// until any input changes.
        /// </summary>
        public static EquipmentPenaltyProfile ApplyPenalties(ClassId id, EquipmentPenaltyProfile defaults)
        {
            var role = ApplyStats(id, "ClassDrawbacks", defaults.ClassDrawbacks);
            var armor = ApplyStats(id, "WrongArmor", defaults.WrongArmor);
            float weapon = Number(id, "WrongWeaponDamagePercent", defaults.WrongWeaponDamage);
            float speed = Number(id, "WrongWeaponAttackSpeedPercent", defaults.WrongWeaponSpeed);
            float armorDefense = Number(id, "WrongArmorDefensePercent", defaults.WrongArmorDefense);
            float critical = Number(id, "WrongWeaponCritChance", defaults.WrongWeaponCrit);
            if (Penalties.TryGetValue(id, out var existing) && ReferenceEquals(existing.ClassDrawbacks, role) &&
                ReferenceEquals(existing.WrongArmor, armor) && existing.WrongWeaponDamage == weapon &&
                existing.WrongWeaponSpeed == speed && existing.WrongArmorDefense == armorDefense &&
                existing.WrongWeaponCrit == critical)
            {
                return existing;
            }
            // Stores the new profile so the next call with identical inputs returns it.
            return Penalties[id] = new EquipmentPenaltyProfile(
                role, armor, weapon, speed, armorDefense, critical);
        }
    }
}
