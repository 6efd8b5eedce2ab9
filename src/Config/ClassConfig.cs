/*
 * Declares the BepInEx settings for classes, awakening costs, class reset costs, equipment
 * suitability, promotion levels and the class altar, and exposes them as static entries that other
 * code reads through .Value. Initialize binds every entry and must run before any property or
 * derived value is read, since each property stays null until then. Validate checks the ordering
 * rule that per-entry ranges cannot express, and GetRequiredLevel maps a ClassStage to its
 * configured level. Repeated settings share small Bind helpers, so their section, key pattern,
 * default and range stay consistent.
 */
using BepInEx.Configuration;
using ElteVik.Models;

namespace ElteVik.Config
{
    public static class ClassConfig
    {
        /// <summary>
        /// Setters are private, and Initialize is the only place these are assigned. Reading .Value
        /// before then throws a NullReferenceException.
        /// </summary>
        public static ConfigEntry<bool> CeremonyEmoteEnabled { get; private set; }
        public static ConfigEntry<bool> CeremonyEffectsEnabled { get; private set; }
        /// <summary>
        /// There is one drop chance per class family. All five are bound through BindStoneChance
        /// and share its 0.5 percent default.
        /// </summary>
        public static ConfigEntry<float> WarriorStoneDropChance { get; private set; }
        public static ConfigEntry<float> MageStoneDropChance { get; private set; }
        public static ConfigEntry<float> HunterStoneDropChance { get; private set; }
        public static ConfigEntry<float> RogueStoneDropChance { get; private set; }
        public static ConfigEntry<float> PaladinStoneDropChance { get; private set; }
        /// <summary>
        /// Stones consumed per awakening rank, bound through BindStoneCount.
        /// </summary>
        public static ConfigEntry<int> FirstAwakeningStones { get; private set; }
        public static ConfigEntry<int> SecondAwakeningStones { get; private set; }
        public static ConfigEntry<int> MythicAwakeningStones { get; private set; }
        public static ConfigEntry<bool> IncludeExtraAwakeningMaterials { get; private set; }
        /// <summary>
        /// Builds the key from the family name: Warrior becomes WarriorDropChancePercent in the
        /// Awakening Stones section. The range limits values to 0 through 100.
        /// </summary>
        private static ConfigEntry<float> BindStoneChance(ConfigFile config, string family) => config.Bind("Awakening Stones", family + "DropChancePercent", .5f, new ConfigDescription("Independent drop chance per non-player creature death, in percent. 0.5 means one in 200 on average; 0 disables this stone's drops. The network owner rolls once.", new AcceptableValueRange<float>(0, 100)));
        /// <summary>
        /// The key is the rank plus Amount, for example FirstAmount. The upper bound of one million
        /// is the same for every rank.
        /// </summary>
        private static ConfigEntry<int> BindStoneCount(ConfigFile config, string rank, int count) => config.Bind("Awakening Stones", rank + "Amount", count, new ConfigDescription("Matching family awakening stones consumed at this rank. 0 removes this stone cost.", new AcceptableValueRange<int>(0, 1000000)));
        /// <summary>
        /// This is not bound through BindStoneChance. It sits in the Class Reset section with its
        /// own 0.1 percent default.
        /// </summary>
        public static ConfigEntry<float> DivineLightDropChancePercent { get; private set; }
        /// <summary>
        /// Reset costs come in two ladders, light and coins, with one entry per awakening rank from
        /// Base to Mythic.
        /// </summary>
        public static ConfigEntry<int> ResetLightBase { get; private set; }
        public static ConfigEntry<int> ResetLightFirst { get; private set; }
        public static ConfigEntry<int> ResetLightSecond { get; private set; }
        public static ConfigEntry<int> ResetLightMythic { get; private set; }
        public static ConfigEntry<int> ResetCoinsBase { get; private set; }
        public static ConfigEntry<int> ResetCoinsFirst { get; private set; }
        public static ConfigEntry<int> ResetCoinsSecond { get; private set; }
        public static ConfigEntry<int> ResetCoinsMythic { get; private set; }
        /// <summary>
        /// Degrees, limited to -360 through 360 by its acceptable range.
        /// </summary>
        public static ConfigEntry<float> AltarIconYawOffset { get; private set; }
        /// <summary>
        /// All reset costs share the Class Reset section, so their keys must differ; Initialize
        /// uses names such as BaseLight and MythicCoins.
        /// </summary>
        private static ConfigEntry<int> BindResetCost(ConfigFile config, string key, int amount) => config.Bind("Class Reset", key, amount, new ConfigDescription("Amount consumed to reset at this awakening rank. 0 removes this material cost.", new AcceptableValueRange<int>(0, 1000000)));
        public static ConfigEntry<bool> EquipmentBonusesEnabled { get; private set; }
        /// <summary>
        /// Damage and armor each have a base percent plus a per-promotion-rank increment.
        /// Initialize binds them with defaults of 8 plus 4 and 10 plus 5.
        /// </summary>
        public static ConfigEntry<float> EquipmentDamagePercent { get; private set; }
        public static ConfigEntry<float> EquipmentDamagePerStage { get; private set; }
        public static ConfigEntry<float> EquipmentArmorPercent { get; private set; }
        public static ConfigEntry<float> EquipmentArmorPerStage { get; private set; }
        /// <summary>
        /// The role scale multiplies the extra health, stamina, eitr, movement, regen and attack
        /// speed bonuses, and the growth entry is a percent of that base added per rank.
        /// </summary>
        public static ConfigEntry<float> EquipmentRoleBonusScale { get; private set; }
        public static ConfigEntry<float> EquipmentRoleGrowthPercent { get; private set; }
        public static ConfigEntry<bool> EquipmentPenaltiesEnabled { get; private set; }
        public static ConfigEntry<float> ClassDrawbackScale { get; private set; }
        public static ConfigEntry<float> WrongEquipmentPenaltyScale { get; private set; }
        /// <summary>
        /// Its bound range is 0 to 50, while its description names a 75 percent cap on the final
        /// chance, so this binding alone does not enforce that cap.
        /// </summary>
        public static ConfigEntry<float> BaseCritChancePercent { get; private set; }
        public static ConfigEntry<float> CritDamageMultiplier { get; private set; }
        /// <summary>
        /// Each level is range-checked on its own (1 to 999); their ordering is checked only by
        /// Validate.
        /// </summary>
        public static ConfigEntry<int> FirstPromotionLevel { get; private set; }
        public static ConfigEntry<int> SecondPromotionLevel { get; private set; }
        public static ConfigEntry<int> MythicPromotionLevel { get; private set; }
        /// <summary>
        /// The altar build requirement uses the comma-separated PrefabName:Amount format stated in
        /// its description, and the promotion requirement defaults follow the same shape.
        /// </summary>
        public static ConfigEntry<string> AltarBuildRequirements { get; private set; }
        /// <summary>
        /// Hover name and interaction text come in English and Vietnamese pairs, one entry per game
        /// language.
        /// </summary>
        public static ConfigEntry<string> AltarHoverNameEnglish { get; private set; }
        public static ConfigEntry<string> AltarHoverNameVietnamese { get; private set; }
        public static ConfigEntry<string> AltarInteractionTextEnglish { get; private set; }
        public static ConfigEntry<string> AltarInteractionTextVietnamese { get; private set; }
        public static ConfigEntry<string> FirstPromotionRequirements { get; private set; }
        public static ConfigEntry<string> SecondPromotionRequirements { get; private set; }
        public static ConfigEntry<string> MythicPromotionRequirements { get; private set; }

        /// <summary>
        /// These shorthands read .Value on every call rather than caching it.
        /// </summary>
        public static int FirstPromotionLevelValue => FirstPromotionLevel.Value;
        public static int SecondPromotionLevelValue => SecondPromotionLevel.Value;
        public static int MythicPromotionLevelValue => MythicPromotionLevel.Value;

        /// <summary>
        /// BepInEx keys each entry by section and key, and a value already present in the config
        /// file replaces the default passed here.
        /// </summary>
        public static void Initialize(ConfigFile config)
        {
            // Both ceremony switches use the string-description overload, so they have no
            // acceptable range.
            CeremonyEmoteEnabled = config.Bind("Class Ceremony", "EmoteEnabled", true, "Play the native Kneel emote after successful selection/awakening. Disable to isolate conflicts with animation or race mods; progression still completes.");
            CeremonyEffectsEnabled = config.Bind("Class Ceremony", "EffectsEnabled", true, "Spawn native Forsaken startup visuals/audio after successful selection/awakening. Disable to isolate conflicts with effect mods; progression still completes.");
            WarriorStoneDropChance = BindStoneChance(config, "Warrior");
            MageStoneDropChance = BindStoneChance(config, "Mage");
            HunterStoneDropChance = BindStoneChance(config, "Hunter");
            RogueStoneDropChance = BindStoneChance(config, "Rogue");
            PaladinStoneDropChance = BindStoneChance(config, "Paladin");
            // Defaults grow with rank: 2, 5, then 20 stones for the first, second and mythic
            // awakenings.
            FirstAwakeningStones = BindStoneCount(config, "First", 2);
            SecondAwakeningStones = BindStoneCount(config, "Second", 5);
            MythicAwakeningStones = BindStoneCount(config, "Mythic", 20);
            // Defaults to false. By its own description, the Awakening Requirements lists bound
            // later in this method are then consumed only when this is turned on.
            IncludeExtraAwakeningMaterials = config.Bind("Awakening Stones", "IncludeExtraMaterials", false, "Also consume the materials in Awakening Requirements. False uses family stones only; preserves older configured material lists without charging them.");
            DivineLightDropChancePercent = config.Bind("Class Reset", "LightDropChancePercent", 0.1f, new ConfigDescription("Chance per non-player creature death, in percent (0.1 means one in 1000). Only the creature's network owner rolls. 0 disables drops.", new AcceptableValueRange<float>(0f, 100f)));
            // Light costs double per rank (1, 2, 4, 8), and so do coin costs (100, 200, 400, 800).
            ResetLightBase = BindResetCost(config, "BaseLight", 1);
            ResetLightFirst = BindResetCost(config, "FirstLight", 2);
            ResetLightSecond = BindResetCost(config, "SecondLight", 4);
            ResetLightMythic = BindResetCost(config, "MythicLight", 8);
            ResetCoinsBase = BindResetCost(config, "BaseCoins", 100);
            ResetCoinsFirst = BindResetCost(config, "FirstCoins", 200);
            ResetCoinsSecond = BindResetCost(config, "SecondCoins", 400);
            ResetCoinsMythic = BindResetCost(config, "MythicCoins", 800);
            AltarIconYawOffset = config.Bind("Obvinia Class Altar", "HammerIconYawOffset", 180f, new ConfigDescription("Additional yaw in degrees for the rendered Hammer icon; does not rotate the placed altar. Restart after changing.", new AcceptableValueRange<float>(-360f, 360f)));
            EquipmentBonusesEnabled = config.Bind("Equipment Suitability", "Enabled", true, "Enable equipment buffs, class drawbacks and equipment penalties.");
            EquipmentPenaltiesEnabled = config.Bind("Equipment Suitability", "PenaltiesEnabled", true, "Enable inherent class drawbacks and wrong-equipment penalties.");
            // Unlike the other equipment percents, this range stops at 50.
            BaseCritChancePercent = config.Bind("Equipment Suitability", "BaseCritChancePercent", 5f, new ConfigDescription("Base HECS critical-hit chance for assigned classes; equipment and class modifiers add percentage points. Final chance is capped at 75 percent.", new AcceptableValueRange<float>(0f, 50f)));
            // With a range of 1 to 3, a critical hit never lowers damage; 1.5 adds half again.
            CritDamageMultiplier = config.Bind("Equipment Suitability", "CritDamageMultiplier", 1.5f, new ConfigDescription("Damage multiplier for an HECS critical hit. Rolls apply to skill-based damage hits, not passive damage without a skill.", new AcceptableValueRange<float>(1f, 3f)));
            ClassDrawbackScale = config.Bind("Equipment Suitability", "ClassDrawbackScale", 1f, new ConfigDescription("Scale inherent class drawbacks. 0 disables these drawbacks.", new AcceptableValueRange<float>(0f, 3f)));
            WrongEquipmentPenaltyScale = config.Bind("Equipment Suitability", "WrongEquipmentPenaltyScale", 1f, new ConfigDescription("Scale wrong weapon, missing required shield, and mismatched armor penalties.", new AcceptableValueRange<float>(0f, 3f)));
            EquipmentRoleBonusScale = config.Bind("Equipment Suitability", "RoleBonusScale", 1f, new ConfigDescription("Scale extra health, stamina, eitr, movement, regen and attack speed bonuses. 0 disables these extra bonuses.", new AcceptableValueRange<float>(0f, 3f)));
            // Example: with 25, a base role bonus is scaled by 1 for the base class and by 1.75
            // after three promotion ranks. A value of 0 keeps it flat at 1.
            EquipmentRoleGrowthPercent = config.Bind("Equipment Suitability", "RoleGrowthPerPromotionPercent", 25f, new ConfigDescription("Percent of the base role bonus added per promotion rank; 25 gives scales 1/1.25/1.5/1.75.", new AcceptableValueRange<float>(0f, 50f)));
            EquipmentDamagePercent = config.Bind("Equipment Suitability", "BaseDamagePercent", 8f, new ConfigDescription("Extra damage percent for suitable weapon hits.", new AcceptableValueRange<float>(0f, 100f)));
            EquipmentDamagePerStage = config.Bind("Equipment Suitability", "DamagePerPromotionPercent", 4f, new ConfigDescription("Added damage percent per promotion rank.", new AcceptableValueRange<float>(0f, 100f)));
            EquipmentArmorPercent = config.Bind("Equipment Suitability", "BaseArmorPercent", 10f, new ConfigDescription("Extra body armor percent when both chest and legs match the recommended armor category.", new AcceptableValueRange<float>(0f, 100f)));
            EquipmentArmorPerStage = config.Bind("Equipment Suitability", "ArmorPerPromotionPercent", 5f, new ConfigDescription("Added armor percent per promotion rank.", new AcceptableValueRange<float>(0f, 100f)));
            // The defaults of 20, 60 and 90 satisfy Validate's strict ordering.
            FirstPromotionLevel = config.Bind("Class Progression", "FirstPromotionLevel", 20, new ConfigDescription("Required WackyEpicMMOSystem level for the first promotion. The branch is chosen at the Obvinia Class Altar.", new AcceptableValueRange<int>(1, 999)));
            SecondPromotionLevel = config.Bind("Class Progression", "SecondPromotionLevel", 60, new ConfigDescription("Required WackyEpicMMOSystem level for the second awakening at the Obvinia Class Altar.", new AcceptableValueRange<int>(1, 999)));
            MythicPromotionLevel = config.Bind("Class Progression", "MythicPromotionLevel", 90, new ConfigDescription("Required WackyEpicMMOSystem level for the mythic awakening at the Obvinia Class Altar.", new AcceptableValueRange<int>(1, 999)));
            // The default requires one Wood and one Stone.
            AltarBuildRequirements = config.Bind("Obvinia Class Altar", "BuildRequirements", "Wood:1,Stone:1", "Materials required to build the Obvinia Class Altar. Format: PrefabName:Amount,PrefabName:Amount");
            AltarHoverNameEnglish = config.Bind("Obvinia Class Altar", "HoverNameEnglish", "Obvinia Class Altar", "Hover name shown when Valheim is using English.");
            AltarHoverNameVietnamese = config.Bind("Obvinia Class Altar", "HoverNameVietnamese", "Obvinia Class Altar", "Hover name shown when Valheim is using Vietnamese.");
            AltarInteractionTextEnglish = config.Bind("Obvinia Class Altar", "InteractionTextEnglish", "Interact with Class Altar", "Interaction prompt shown next to the Use key when Valheim is using English.");
            AltarInteractionTextVietnamese = config.Bind("Obvinia Class Altar", "InteractionTextVietnamese", "Tương tác với Class Altar", "Interaction prompt shown next to the Use key when Valheim is using Vietnamese.");
            // Awakening requirement defaults use the same Name:Amount comma format as the build
            // requirements.
            FirstPromotionRequirements = config.Bind("Awakening Requirements", "FirstPromotion", "SurtlingCore:5,Ruby:2", "Materials consumed by the first awakening.");
            SecondPromotionRequirements = config.Bind("Awakening Requirements", "SecondPromotion", "SurtlingCore:10,Ruby:5", "Materials consumed by the second awakening.");
            MythicPromotionRequirements = config.Bind("Awakening Requirements", "MythicPromotion", "BlackCore:5,Thunderstone:3", "Materials consumed by the mythic awakening.");
        }

        /// <summary>
        /// Logs the three levels and returns false when they are not strictly increasing: 20/60/90
        /// passes, while 20/20/90 fails because equal levels are rejected. It only reports, so the
        /// caller decides what to do with an invalid config.
        /// </summary>
        public static bool Validate()
        {
            var first = FirstPromotionLevelValue;
            var second = SecondPromotionLevelValue;
            var mythic = MythicPromotionLevelValue;
            var valid = first > 0 && first < second && second < mythic;
            if (!valid) ElteVikPlugin.Log.LogError($"Invalid promotion levels: {first}/{second}/{mythic}. Required order: First < Second < Mythic.");
            return valid;
        }

        /// <summary>
        /// Base needs level 1. Any stage not listed maps to int.MaxValue, so no player level can
        /// reach it.
        /// </summary>
        public static int GetRequiredLevel(ClassStage stage)
        {
            return stage switch
            {
                ClassStage.Base => 1,
                ClassStage.FirstPromotion => FirstPromotionLevelValue,
                ClassStage.SecondPromotion => SecondPromotionLevelValue,
                ClassStage.MythicPromotion => MythicPromotionLevelValue,
                _ => int.MaxValue
            };
        }
    }
}
