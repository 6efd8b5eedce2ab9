/*
 * Binds the server balance preset, awakening trial kill counts, per-family trial target lists and
 * class mastery XP settings. Initialize fills both the public entries and the private Targets map,
 * and TargetList reads that map. CostScale and ExperienceScale turn the preset into multipliers.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using ElteVik.Core;
using ElteVik.Models;

namespace ElteVik.Config
{
    public static class ProgressionOptions
    {
        /// <summary>
        /// These are public mutable fields, unlike ClassConfig's properties, and they are null
        /// until Initialize runs.
        /// </summary>
        public static ConfigEntry<ServerBalancePreset> Preset;
        public static ConfigEntry<bool> TrialsEnabled, MasteryEnabled;
        public static ConfigEntry<int> FirstTrialKills, SecondTrialKills, MythicTrialKills;
        public static ConfigEntry<int> KillExperience, BossExperience, ExperiencePerLevel, ExperienceIncreasePerLevel, MaxMasteryLevel;
        public static ConfigEntry<float> MasteryDamagePerLevel;

        public static void Initialize(ConfigFile config)
        {
            Preset = config.Bind("Server Balance", "Preset", ServerBalancePreset.Standard, "Casual: half awakening/reset costs and trials, half default penalties, 1.5x mastery XP. Standard: unchanged. Hardcore: 1.5x costs/trials/default penalties, 0.75x mastery XP. Explicit per-class balance values remain final. Every peer must use the same config.");
            TrialsEnabled = config.Bind("Awakening Trials", "Enabled", true, "Require themed creature kills since choosing a class or the last awakening. Disabling retains progress.");
            // Kill counts default to 5, 10 and 20 and go through Count, so zero is allowed.
            FirstTrialKills = Count(config, "Awakening Trials", "FirstKills", 5);
            SecondTrialKills = Count(config, "Awakening Trials", "SecondKills", 10);
            MythicTrialKills = Count(config, "Awakening Trials", "MythicKills", 20);
            foreach (var family in new[] { BaseClass.Warrior, BaseClass.Mage, BaseClass.Hunter, BaseClass.Rogue, BaseClass.Paladin })
            {
                // The default arm covers Paladin and any other family value, giving it the undead
                // list.
                string defaults = family switch
                {
                    BaseClass.Warrior => "Greydwarf,Greydwarf_Elite,Troll",
                    BaseClass.Mage => "Greydwarf_Shaman,Skeleton,Skeleton_Poison",
                    BaseClass.Hunter => "Boar,Deer,Neck,Wolf",
                    BaseClass.Rogue => "Skeleton,Skeleton_Poison,Goblin",
                    _ => "Skeleton,Skeleton_Poison,Draugr,Draugr_Elite,Wraith"
                };
                // The key is the family name plus Targets, for example WarriorTargets. A later
                // Initialize call overwrites the dictionary slot rather than adding one.
                Targets[family] = config.Bind("Awakening Trials", family + "Targets", defaults, "Comma-separated vanilla/modded creature prefab names. * accepts any creature. Players and tamed creatures never count.");
            }
            MasteryEnabled = config.Bind("Class Mastery", "Enabled", true, "Earn persistent family mastery from creature kills. Disable to stop earning and remove the bonus while retaining saved XP.");
            KillExperience = Count(config, "Class Mastery", "KillExperience", 10);
            BossExperience = Count(config, "Class Mastery", "BossExperience", 50);
            ExperiencePerLevel = config.Bind("Class Mastery", "ExperiencePerLevel", 300, new ConfigDescription("XP needed from mastery level 0 to 1. Later level costs add ExperienceIncreasePerLevel for each level. Presets scale XP rewards.", new AcceptableValueRange<int>(1, 1000000)));
            // Example: a base of 300 and an increase of 300 give per-level costs of 300, 600 and
            // 900; a zero increase keeps each level at 300.
            ExperienceIncreasePerLevel = config.Bind("Class Mastery", "ExperienceIncreasePerLevel", 300, new ConfigDescription("Extra XP added to the cost of each successive mastery level. With base 300 and increase 300, costs are 300/600/900/1200/1500. Zero keeps a flat cost.", new AcceptableValueRange<int>(0, 100000)));
            MaxMasteryLevel = config.Bind("Class Mastery", "MaxLevel", 5, new ConfigDescription("Maximum mastery level.", new AcceptableValueRange<int>(0, 100)));
            MasteryDamagePerLevel = config.Bind("Class Mastery", "DamagePercentPerLevel", 1f, new ConfigDescription("Additional suitable-weapon damage percentage points per family mastery level.", new AcceptableValueRange<float>(0, 20)));
        }

        /// <summary>
        /// Shared helper for nonnegative amounts: every entry bound through it gets the range 0 to
        /// 1,000,000 and the same description.
        /// </summary>
        static ConfigEntry<int> Count(ConfigFile config, string section, string key, int amount) => config.Bind(section, key, amount, new ConfigDescription("Nonnegative amount before preset scaling. Zero disables this requirement/reward.", new AcceptableValueRange<int>(0, 1000000)));
        private static readonly Dictionary<BaseClass, ConfigEntry<string>> Targets = new Dictionary<BaseClass, ConfigEntry<string>>();
        /// <summary>
        /// Falls back to "*" when the family has no entry, including before Initialize has run.
        /// </summary>
        public static string TargetList(BaseClass family) => Targets.TryGetValue(family, out var entry) ? entry.Value : "*";
        /// <summary>
        /// Before Initialize, Preset is null, both comparisons are false and the scale is 1. Casual
        /// gives 0.5 and Hardcore 1.5, so a cost of 10 scales to 5 or 15.
        /// </summary>
        public static float CostScale => Preset?.Value == ServerBalancePreset.Casual ? .5f : Preset?.Value == ServerBalancePreset.Hardcore ? 1.5f : 1;
        /// <summary>
        /// The experience multiplier runs opposite to the cost one: Casual gives 1.5, Hardcore
        /// 0.75, and Standard or any other value 1.
        /// </summary>
        public static float ExperienceScale => Preset?.Value == ServerBalancePreset.Casual ? 1.5f : Preset?.Value == ServerBalancePreset.Hardcore ? .75f : 1;
    }
}
