/*
 * Watches the player's level, polled at most once per second from Update, and announces the next
 * awakening stage without changing class state. While no base class is chosen, the recorded level
 * stays at 1. A stage is logged and raised as an event only when it differs from the last one
 * announced. Initialize, base-class selection and ForceReevaluate clear that memory so a stage can
 * be announced again. SelectBaseClassAtAltar is the one place here that changes class state.
 */
namespace ElteVik.Core;

using System;
using ElteVik.Compatibility;
using ElteVik.Config;
using ElteVik.Models;

/// <summary>Detects stage eligibility without changing class state until the player accepts.</summary>
public static class ClassProgressionService
{
    private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(1);
    private static DateTime _nextCheckUtc;
    private static ClassStage? _lastNotifiedStage;

    public static void Initialize()
    {
        _nextCheckUtc = DateTime.MinValue;
        _lastNotifiedStage = null;
    }

    public static void Update()
    {
        var now = DateTime.UtcNow;
        if (now < _nextCheckUtc) return;
        // The next check is scheduled before the guards, so a check that bails out also waits a
        // full second.
        _nextCheckUtc = now + CheckInterval;
        if (!ClassConfig.Validate() || !ClassManager.HasCharacter || Player.m_localPlayer == null)
            return;
        int level = WackyEpicMmoApi.GetLevel();
        var data = ClassManager.Current;
        if (level <= 0 || data == null) return;
        if (data.BaseClass == BaseClass.None)
        {
            data.LastKnownLevel = 1;
            _lastNotifiedStage = null;
            return;
        }
        data.LastKnownLevel = level;
        var stage = GetAvailableAwakening(data, level);
        // Clearing the memory when nothing is available lets the same stage be announced again
        // later.
        if (stage == null) { _lastNotifiedStage = null; return; }
        if (_lastNotifiedStage != stage)
        {
            _lastNotifiedStage = stage;
            ElteVikPlugin.Log.LogInfo(
                $"{stage} is available for {data.CurrentClass}. Visit the Obvinia Class Altar to awaken.");
            ClassEvents.RaiseAwakeningAvailable(data, stage.Value);
        }
    }

    public static bool SelectBaseClassAtAltar(BaseClass baseClass)
    {
        var data = ClassManager.Current;
        // A base class can be chosen only once, while none is set.
        if (data == null || data.BaseClass != BaseClass.None || Player.m_localPlayer == null) return false;
        var id = ClassRegistry.GetBaseClassId(baseClass);
        if (id == ClassId.None) return false;
        data.TrialKills = 0;
        data.BaseClass = baseClass;
        data.CurrentClass = id;
        data.CurrentStage = ClassStage.Base;
        data.SelectedPathId = string.Empty;
        ClassPersistenceService.Save();
        _lastNotifiedStage = null;
        ElteVikPlugin.Log.LogInfo($"Base class selected: {id}. Completing UI and ceremony.");
        ClassChangeCompletion.Complete(Player.m_localPlayer, data);
        return true;
    }

    public static ClassStage? GetAvailableAwakening(PlayerClassData data, int level)
    {
        if (data.BaseClass == BaseClass.None) return null;
        // Only the stage directly after the current one is offered, even if the level already
        // passes later thresholds.
        if (data.CurrentStage == ClassStage.Base && level >= ClassConfig.FirstPromotionLevelValue)
            return ClassStage.FirstPromotion;
        if (data.CurrentStage == ClassStage.FirstPromotion && level >= ClassConfig.SecondPromotionLevelValue)
            return ClassStage.SecondPromotion;
        if (data.CurrentStage == ClassStage.SecondPromotion && level >= ClassConfig.MythicPromotionLevelValue)
            return ClassStage.MythicPromotion;
        return null;
    }

    public static void ForceReevaluate()
    {
        _lastNotifiedStage = null;
        // Update is still throttled, so within a second of the last check this call only clears
        // the memory.
        Update();
    }
}
