/*
 * Holds the fixed class table: five base classes and fifteen promotion branches, three per root,
 * each with first, second and mythic stages. Initialize clears and refills two dictionaries.
 * RegisterBranch stores the path and registers its three promoted classes, each pointing to the
 * class before it, so PreviousClass chains lead back to the base. Lookups return null, empty
 * strings or empty lists for unknown ids rather than throwing. Initialize must run before anything
 * relies on GetClass or GetPaths.
 */
using System.Collections.Generic;
using System.Linq;
using ElteVik.Models;

namespace ElteVik.Core
{
    /// <summary>
    /// Static definitions for the five root classes and their promotion paths.
    /// </summary>
    public static class ClassRegistry
    {
        /// <summary>
        /// Holds both base and promoted definitions, keyed by class id.
        /// </summary>
        private static readonly Dictionary<ClassId, ClassDefinition> Classes = new Dictionary<ClassId, ClassDefinition>();
        /// <summary>
        /// Keyed by path id strings such as "warrior_berserker".
        /// </summary>
        private static readonly Dictionary<string, ClassProgressionPath> Paths = new Dictionary<string, ClassProgressionPath>();

        public static void Initialize()
        {
            // Clearing makes Initialize repeatable without leftover entries.
            Classes.Clear();
            Paths.Clear();

            // Only base classes receive a description; promoted definitions leave it unset.
            RegisterBase(
                BaseClass.Warrior,
                ClassId.Warrior,
                "Warrior",
                // English description
"A durable frontline fighter built around strength, pressure, and battlefield control.");

            RegisterBase(
                BaseClass.Mage,
                ClassId.Mage,
                "Mage",
                // English description
"A spell-focused class that trades durability for magical power, control, and elemental versatility.");

            RegisterBase(
                BaseClass.Hunter,
                ClassId.Hunter,
                "Hunter",
                // English description
"A mobile ranged specialist focused on precision, survival, tracking, and sustained pressure from distance.");

            RegisterBase(
                BaseClass.Rogue,
                ClassId.Rogue,
                "Rogue",
                // English description
"A fast close-range class built around agility, burst damage, positioning, and evasive play.");

            RegisterBase(
                BaseClass.Paladin,
                ClassId.Paladin,
                "Paladin",
                // English description
"A resilient holy warrior combining melee combat, protection, support, and disciplined endurance.");

            // Arguments: path id, root, base class, then the first, second and mythic promotion
            // classes.
            RegisterBranch(
                "warrior_berserker",
                BaseClass.Warrior,
                ClassId.Warrior,
                ClassId.Berserker,
                ClassId.Warlord,
                ClassId.Immortal);

            RegisterBranch(
                "warrior_gladiator",
                BaseClass.Warrior,
                ClassId.Warrior,
                ClassId.Gladiator,
                ClassId.Champion,
                ClassId.Conqueror);

            RegisterBranch(
                "warrior_protector",
                BaseClass.Warrior,
                ClassId.Warrior,
                ClassId.Protector,
                ClassId.Guardian,
                ClassId.Aegis);

            RegisterBranch(
                "mage_elementalist",
                BaseClass.Mage,
                ClassId.Mage,
                ClassId.Elementalist,
                ClassId.Archmage,
                ClassId.Arcanist);

            RegisterBranch(
                "mage_warlock",
                BaseClass.Mage,
                ClassId.Mage,
                ClassId.Warlock,
                ClassId.Occultist,
                ClassId.AbyssLord);

            RegisterBranch(
                "mage_sorcerer",
                BaseClass.Mage,
                ClassId.Mage,
                ClassId.Sorcerer,
                ClassId.HighSorcerer,
                ClassId.AstralSage);

            RegisterBranch(
                "hunter_ranger",
                BaseClass.Hunter,
                ClassId.Hunter,
                ClassId.Ranger,
                ClassId.Pathfinder,
                ClassId.Windrunner);

            RegisterBranch(
                "hunter_beastmaster",
                BaseClass.Hunter,
                ClassId.Hunter,
                ClassId.Beastmaster,
                ClassId.BeastLord,
                ClassId.PrimalKing);

            RegisterBranch(
                "hunter_marksman",
                BaseClass.Hunter,
                ClassId.Hunter,
                ClassId.Marksman,
                ClassId.Sharpshooter,
                ClassId.Deadeye);

            RegisterBranch(
                "rogue_assassin",
                BaseClass.Rogue,
                ClassId.Rogue,
                ClassId.Assassin,
                ClassId.Shadowblade,
                ClassId.NightReaper);

            RegisterBranch(
                "rogue_duelist",
                BaseClass.Rogue,
                ClassId.Rogue,
                ClassId.Duelist,
                ClassId.Blademaster,
                ClassId.SwordSaint);

            RegisterBranch(
                "rogue_trickster",
                BaseClass.Rogue,
                ClassId.Rogue,
                ClassId.Trickster,
                ClassId.Phantom,
                ClassId.VoidWalker);

            RegisterBranch(
                "paladin_templar",
                BaseClass.Paladin,
                ClassId.Paladin,
                ClassId.Templar,
                ClassId.Crusader,
                ClassId.DivineKnight);

            RegisterBranch(
                "paladin_inquisitor",
                BaseClass.Paladin,
                ClassId.Paladin,
                ClassId.Inquisitor,
                ClassId.Justicar,
                ClassId.Arbiter);

            RegisterBranch(
                "paladin_clericknight",
                BaseClass.Paladin,
                ClassId.Paladin,
                ClassId.ClericKnight,
                ClassId.Saint,
                ClassId.Seraph);
        }

        public static ClassDefinition GetClass(ClassId id)
        {
            // Returns null for None and for any id not registered.
            return Classes.TryGetValue(id, out ClassDefinition def) ? def : null;
        }

        public static string GetColorHex(ClassId id)
        {
            // Yields an empty string when the class is unknown or its ColorHex is null.
            return GetClass(id)?.ColorHex ?? string.Empty;
        }

        public static ClassProgressionPath GetPath(string pathId)
        {
            return Paths.TryGetValue(pathId, out ClassProgressionPath path) ? path : null;
        }

        public static IReadOnlyList<ClassProgressionPath> GetPaths(BaseClass rootClass)
        {
            // Builds a new list on each call. BaseClass.None and any other root without branches
            // give an empty list.
            return Paths.Values
                .Where(path => path.RootClass == rootClass)
                .ToList();
        }

        public static ClassId GetBaseClassId(BaseClass rootClass)
        {
            // Mirrors the RegisterBase calls; any other value maps to None.
            switch (rootClass)
            {
                case BaseClass.Warrior:
                    return ClassId.Warrior;
                case BaseClass.Mage:
                    return ClassId.Mage;
                case BaseClass.Hunter:
                    return ClassId.Hunter;
                case BaseClass.Rogue:
                    return ClassId.Rogue;
                case BaseClass.Paladin:
                    return ClassId.Paladin;
                default:
                    return ClassId.None;
            }
        }

        private static void RegisterBase(
            BaseClass rootClass,
            ClassId id,
            string displayName,
            string description)
        {
            // Base definitions get Stage Base and leave PreviousClass unset.
            Classes[id] = new ClassDefinition
            {
                Id = id,
                DisplayName = displayName,
                RootClass = rootClass,
                Stage = ClassStage.Base,
                Description = description
            };
        }

        private static void RegisterBranch(
            string pathId,
            BaseClass rootClass,
            ClassId baseClass,
            ClassId firstPromotion,
            ClassId secondPromotion,
            ClassId mythicPromotion)
        {
            // A repeated path id overwrites the earlier path.
            Paths[pathId] = new ClassProgressionPath
            {
                Id = pathId,
                RootClass = rootClass,
                BaseClassId = baseClass,
                FirstPromotionClass = firstPromotion,
                SecondPromotionClass = secondPromotion,
                MythicPromotionClass = mythicPromotion
            };

            // Links the chain: for warrior_berserker, Berserker points to Warrior, Warlord to
            // Berserker, and Immortal to Warlord.
            RegisterPromotedClass(
                firstPromotion,
                rootClass,
                ClassStage.FirstPromotion,
                baseClass);

            RegisterPromotedClass(
                secondPromotion,
                rootClass,
                ClassStage.SecondPromotion,
                firstPromotion);

            RegisterPromotedClass(
                mythicPromotion,
                rootClass,
                ClassStage.MythicPromotion,
                secondPromotion);
        }

        private static void RegisterPromotedClass(
            ClassId id,
            BaseClass rootClass,
            ClassStage stage,
            ClassId previousClass)
        {
            // DisplayName is the enum name as written, so HighSorcerer shows with no space.
            Classes[id] = new ClassDefinition
            {
                Id = id,
                DisplayName = id.ToString(),
                RootClass = rootClass,
                Stage = stage,
                PreviousClass = previousClass
            };
        }
    }
}
