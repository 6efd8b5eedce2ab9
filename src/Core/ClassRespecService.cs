/*
 * Prices and performs a class reset. GetRequirements takes the per-stage Divine Light and coin
 * amounts from config, scales them by the global cost scale, and keeps only positive results.
 * ResetToUnassigned charges those items to the local player and, only if payment succeeds, clears
 * the class fields, saves, and raises the class-changed event.
 */
using System.Collections.Generic;
using ElteVik.Config;
using ElteVik.Items;
using ElteVik.Models;
using ElteVik.Requirements;

namespace ElteVik.Core
{
    /// <summary>
    /// Resets only the class progression layer. The host MMO level is not modified.
    /// </summary>
    public static class ClassRespecService
    {
        public static IReadOnlyList<ResourceRequirement> GetRequirements(ClassStage stage)
        {
            // ForStage clamps negative config values to zero and throws for a stage outside the
            // four known ones.
            int light = ResetCostPolicy.ForStage(
                stage,
                ClassConfig.ResetLightBase.Value,
                ClassConfig.ResetLightFirst.Value,
                ClassConfig.ResetLightSecond.Value,
                ClassConfig.ResetLightMythic.Value);
            int coins = ResetCostPolicy.ForStage(
                stage,
                ClassConfig.ResetCoinsBase.Value,
                ClassConfig.ResetCoinsFirst.Value,
                ClassConfig.ResetCoinsSecond.Value,
                ClassConfig.ResetCoinsMythic.Value);
            light = ClassProgressionTasks.ScaleAmount(light, ProgressionOptions.CostScale);
            coins = ClassProgressionTasks.ScaleAmount(coins, ProgressionOptions.CostScale);

            var result = new List<ResourceRequirement>();
            // A zero amount adds no entry, so when both amounts are zero the list is empty.
            if (light > 0)
            {
                result.Add(new ResourceRequirement(DivineLightItem.PrefabName, light));
            }
            if (coins > 0)
            {
                result.Add(new ResourceRequirement("Coins", coins));
            }
            return result;
        }

        public static bool ResetToUnassigned(Player player)
        {
            PlayerClassData data = ClassManager.Current;
            // Only the local player with a chosen base class can reset.
            if (data == null || player != Player.m_localPlayer || data.BaseClass == BaseClass.None)
            {
                return false;
            }

            // The price uses the current stage, so it must be computed before the stage is set
            // back to Base below.
            if (!AwakeningRequirementService.ConsumeRequirements(player, GetRequirements(data.CurrentStage)))
            {
                return false;
            }

            // Returns the player to an unassigned state with no path, the Base stage and level 1,
            // then saves before notifying listeners.
            data.TrialKills = 0;
            data.BaseClass = BaseClass.None;
            data.CurrentClass = ClassId.None;
            data.SelectedPathId = string.Empty;
            data.CurrentStage = ClassStage.Base;
            data.LastKnownLevel = 1;
            ClassPersistenceService.Save();
            ClassEvents.RaiseClassChanged(data);
            ElteVikPlugin.Log.LogInfo(
                $"Class progression reset for '{player.GetPlayerName()}'. The WackyEpicMMOSystem level was not modified.");
            return true;
        }
    }
}
