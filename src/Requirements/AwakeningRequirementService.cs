using System;
using System.Collections.Generic;
using System.Linq;
using ElteVik.Compatibility;
using ElteVik.Config;
using ElteVik.Core;
using ElteVik.Models;
using UnityEngine;

namespace ElteVik.Requirements
{
    /// <summary>
    /// Composes awakening costs and checks and takes them from the player's inventory.
    /// </summary>
    public static class AwakeningRequirementService
    {
        /// <summary>
        /// The current character's family stones, the target class's own materials for the path
        /// (none without a path) and, only with IncludeExtraMaterials, the stage's Awakening
        /// Requirements list. Every amount is scaled by the preset's cost scale, and the same
        /// prefab listed twice is charged once with the amounts added.
        /// </summary>
        public static IReadOnlyList<ResourceRequirement> GetRequirements(ClassStage stage, string pathId)
        {
            var amounts = new Dictionary<string, int>();
            void Add(string prefab, int amount)
            {
                amount = ClassProgressionTasks.ScaleAmount(amount, ProgressionOptions.CostScale);
                if (string.IsNullOrEmpty(prefab) || amount <= 0) return;
                amounts[prefab] = amounts.TryGetValue(prefab, out int held) ? held + amount : amount;
            }

            BaseClass family = ClassManager.CurrentBaseClass;
            Add(AwakeningStonePolicy.PrefabName(family), AwakeningStonePolicy.Amount(stage,
                ClassConfig.FirstAwakeningStones.Value, ClassConfig.SecondAwakeningStones.Value, ClassConfig.MythicAwakeningStones.Value));
            ClassProgressionPath path = string.IsNullOrWhiteSpace(pathId) ? null : ClassRegistry.GetPath(pathId);
            if (path != null)
                foreach (ResourceRequirement requirement in RequirementParser.Parse(ClassAwakeningMaterials.Get(path.GetClassForStage(stage))))
                    Add(requirement.PrefabName, requirement.Amount);
            if (ClassConfig.IncludeExtraAwakeningMaterials.Value)
            {
                string extra = stage switch
                {
                    ClassStage.FirstPromotion => ClassConfig.FirstPromotionRequirements.Value,
                    ClassStage.SecondPromotion => ClassConfig.SecondPromotionRequirements.Value,
                    ClassStage.MythicPromotion => ClassConfig.MythicPromotionRequirements.Value,
                    _ => string.Empty
                };
                foreach (ResourceRequirement requirement in RequirementParser.Parse(extra))
                    Add(requirement.PrefabName, requirement.Amount);
            }
            return amounts.Select(pair => new ResourceRequirement(pair.Key, pair.Value)).ToList();
        }

        /// <summary>
        /// Level, trial and materials are checked separately; the awakening is possible only when
        /// all three hold.
        /// </summary>
        public static AwakeningCheckResult Check(Player player, ClassStage stage, string pathId)
        {
            int level = WackyEpicMmoApi.GetLevel();
            int required = ClassConfig.GetRequiredLevel(stage);
            IReadOnlyList<ResourceRequirement> requirements = GetRequirements(stage, pathId);
            var result = new AwakeningCheckResult
            {
                Requirements = requirements,
                CurrentLevel = level,
                RequiredLevel = required,
                LevelMet = level >= required,
                TrialMet = ClassProgressionTasks.TrialMet(ClassManager.Current, stage)
            };
            result.CanAwaken = result.LevelMet && result.TrialMet && HasAllRequirements(player, requirements);
            return result;
        }

        /// <summary>
        /// Counts by the item's in-game name, as the inventory stores it; an unknown prefab counts 0.
        /// </summary>
        public static int GetPlayerItemCount(Player player, string prefab)
        {
            string itemName = ItemName(prefab);
            return player == null || itemName == null ? 0 : player.GetInventory().CountItems(itemName);
        }

        public static bool HasAllRequirements(Player player, IReadOnlyList<ResourceRequirement> requirements)
        {
            return player != null && requirements.All(requirement => GetPlayerItemCount(player, requirement.PrefabName) >= requirement.Amount);
        }

        /// <summary>
        /// Takes nothing unless every requirement is held in full, then removes them all.
        /// </summary>
        public static bool ConsumeRequirements(Player player, IReadOnlyList<ResourceRequirement> requirements)
        {
            if (!HasAllRequirements(player, requirements)) return false;
            foreach (ResourceRequirement requirement in requirements)
                player.GetInventory().RemoveItem(ItemName(requirement.PrefabName), requirement.Amount);
            return true;
        }

        public static Sprite GetItemIcon(string prefab)
        {
            try { return ItemData(prefab)?.GetIcon(); }
            catch (Exception) { return null; }
        }

        private static ItemDrop.ItemData ItemData(string prefab)
        {
            GameObject item = ObjectDB.instance?.GetItemPrefab(prefab);
            return item != null ? item.GetComponent<ItemDrop>()?.m_itemData : null;
        }

        private static string ItemName(string prefab) => ItemData(prefab)?.m_shared.m_name;
    }
}
