/*
 * Builds one configurable extra-material recipe string for each promoted class and serves it by
 * target class id. Initialize walks every BaseClass value, asks ClassRegistry for that root's
 * paths, and binds one config entry for each path's first, second and mythic promotion target. Get
 * reads the entry's current text. ClassRegistry must be initialized first; otherwise GetPaths
 * returns nothing and no entry is bound.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using ElteVik.Core;
using ElteVik.Models;

namespace ElteVik.Config
{
    public static class ClassAwakeningMaterials
    {
        /// <summary>
        /// Keyed by target class id; binding the same class again replaces its entry.
        /// </summary>
        private static readonly Dictionary<ClassId, ConfigEntry<string>> Recipes = new();

        public static void Initialize(ConfigFile config)
        {
            // Clearing lets Initialize run again without keeping entries from an earlier run.
            Recipes.Clear();
            foreach (BaseClass root in Enum.GetValues(typeof(BaseClass)))
            {
                foreach (ClassProgressionPath path in ClassRegistry.GetPaths(root))
                {
                    // The family item follows the path's first promotion class, so all three
                    // stages of one branch share it; any class not listed falls through to Honey.
                    string family = path.FirstPromotionClass switch
                    {
                        ClassId.Berserker => "TrollHide",
                        ClassId.Gladiator => "DeerHide",
                        ClassId.Protector => "BoneFragments",
                        ClassId.Elementalist => "Ruby",
                        ClassId.Warlock => "SurtlingCore",
                        ClassId.Sorcerer => "AmberPearl",
                        ClassId.Ranger => "Feathers",
                        ClassId.Beastmaster => "LeatherScraps",
                        ClassId.Marksman => "Flint",
                        ClassId.Assassin => "Resin",
                        ClassId.Duelist => "BronzeNails",
                        ClassId.Trickster => "GreydwarfEye",
                        ClassId.Templar => "Amber",
                        ClassId.Inquisitor => "Thistle",
                        _ => "Honey" // ClericKnight
                    };
                    foreach (ClassStage stage in new[]
                    {
                        ClassStage.FirstPromotion,
                        ClassStage.SecondPromotion,
                        ClassStage.MythicPromotion
                    })
                    {
                        ClassId target = path.GetClassForStage(stage);
                        string tier = stage == ClassStage.FirstPromotion
                            ? "Bronze"
                            : stage == ClassStage.SecondPromotion ? "Iron" : "BlackMetal";
                        // Main and family costs grow with the stage. The Berserker branch's second
                        // target, Warlord, defaults to "Iron:10,TrollHide:6".
                        int mainCost = stage == ClassStage.FirstPromotion
                            ? 5
                            : stage == ClassStage.SecondPromotion ? 10 : 20;
                        int familyCost = stage == ClassStage.FirstPromotion
                            ? 3
                            : stage == ClassStage.SecondPromotion ? 6 : 12;
                        // One section per target class, such as "Awakening Class Warlord". BepInEx
                        // keeps a value already saved in the file, so the built default only
                        // applies to new keys.
                        Recipes[target] = config.Bind(
                            "Awakening Class " + target,
                            "Materials",
                            $"{tier}:{mainCost},{family}:{familyCost}",
                            "Extra materials required for this target class, in addition to its family Awakening Stones. Prefab:Amount comma-separated; leave empty for stones only. Existing global extra-material lists are independently controlled by IncludeExtraMaterials.");
                    }
                }
            }
        }

        public static string Get(ClassId target)
        {
            // Base classes, None, and every class before Initialize have no entry and get an empty
            // string.
            return Recipes.TryGetValue(target, out ConfigEntry<string> entry) ? entry.Value : string.Empty;
        }
    }
}
