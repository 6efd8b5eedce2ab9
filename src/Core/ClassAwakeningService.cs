/*
 * Performs a promotion. TryAwaken validates the class, stage order and progression path, then
 * checks and consumes requirements. After that it writes the new class into ClassManager.Current
 * and saves it. ClassChangeCompletion then runs the steps that follow the commit (closing the
 * altar UI, raising events, playing the ceremony). Each step is isolated, so a failure is logged
 * without undoing or hiding the change.
 */
using ElteVik.Models;
using ElteVik.Requirements;
using System;

namespace ElteVik.Core
{
    public static class ClassAwakeningService
    {
        public static bool TryAwaken(Player player, ClassStage stage, string selectedPathId = null)
        {
            var data = ClassManager.Current;
            // A base class must already be chosen, and only the local player can awaken.
            if (data == null || data.BaseClass == BaseClass.None || player != Player.m_localPlayer)
                return false;
            // Stages are taken one at a time: at FirstPromotion, only SecondPromotion is accepted,
            // and nothing beyond MythicPromotion is ever accepted.
            var expected = data.CurrentStage + 1;
            if (stage != expected || stage > ClassStage.MythicPromotion)
                return false;
            ClassProgressionPath path;
            // The first promotion takes its path from the caller's selectedPathId; later stages
            // ignore that argument and reuse the stored path. Both branches reject a path whose
            // root class differs from the player's base class.
            if (stage == ClassStage.FirstPromotion)
            {
                if (string.IsNullOrWhiteSpace(selectedPathId))
                    return false;
                path = ClassRegistry.GetPath(selectedPathId);
                if (path == null || path.RootClass != data.BaseClass)
                    return false;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(data.SelectedPathId))
                    return false;
                path = ClassRegistry.GetPath(data.SelectedPathId);
                if (path == null || path.RootClass != data.BaseClass)
                    return false;
            }
            // A path that defines no class for this stage cannot be awakened.
            var target = path.GetClassForStage(stage);
            if (target == ClassId.None)
                return false;

            var result = AwakeningRequirementService.Check(player, stage, path.Id);
            // Consumption runs only after the check passes, and if it returns false nothing on
            // data has been changed yet.
            if (!result.CanAwaken || !AwakeningRequirementService.ConsumeRequirements(player, result.Requirements))
                return false;

            // The path is stored only on the first promotion, and trial kills reset so the next
            // stage's trial starts from zero.
            if (stage == ClassStage.FirstPromotion)
                data.SelectedPathId = path.Id;
            data.TrialKills = 0;
            data.CurrentClass = target;
            data.CurrentStage = stage;
            data.LastKnownLevel = result.CurrentLevel;
            // Saving comes before Complete, so the UI closing and notifications always follow a
            // persisted change.
            ClassPersistenceService.Save();
            ClassChangeCompletion.Complete(player, data, stage);
            ElteVikPlugin.Log.LogInfo($"Awakening completed: {target} ({stage}).");
            return true;
        }
    }

    internal static class ClassChangeCompletion
    {
        // Close only after persistence succeeds; notifications and ceremonies
        // must never make a committed class change or its inventory consumption
        // look like it failed.
        internal static void Complete(Player player, PlayerClassData data, ClassStage? awakenedStage = null)
        {
            // Order: close the altar, raise the class-change event, raise the awakening event only
            // when a stage was passed, then play the ceremony.
            Run("altar close", UI.ClassAltarUI.CloseAfterSuccess);
            Run("class-change notification", () => ClassEvents.RaiseClassChanged(data));
            if (awakenedStage != null)
                Run("awakening notification", () => ClassEvents.RaiseAwakeningCompleted(data, awakenedStage.Value));
            Run("ceremony", () => AwakeningVfxService.Play(player));
        }

        /// <summary>
        /// Catches and logs any exception so that the remaining steps still run.
        /// </summary>
        private static void Run(string step, Action action)
        {
            try { action(); }
            catch (Exception exception) { ElteVikPlugin.Log.LogError($"Committed class change: {step} failed: {exception}"); }
        }
    }
}
