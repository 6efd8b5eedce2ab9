/*
 * Tracks class mastery experience and promotion trial kills and turns them into levels, a damage
 * bonus and status text. Kills reach RecordKill through Credit, which marks the data dirty. Update
 * then saves at most once every ten seconds while a local player exists. Mastery experience is
 * kept per base class in a five-slot array, indexed by the base class enum value minus one.
 */
namespace ElteVik.Core;

using System;
using ElteVik.Config;
using ElteVik.Models;

public static class ClassProgressionTasks
{
    private const int MasteryCount = 5;
    private const int MaxMasteryLevel = 100;
    private static bool _dirty;
    private static DateTime _nextSave;
    /// <summary>
    /// Positive amounts are scaled and rounded up, never below 1 or above int.MaxValue. For
    /// example, 3 × 1.5 gives 5 and 1 × 0.1 gives 1, while 0 or less gives 0.
    /// </summary>
    public static int ScaleAmount(int amount, float factor) => amount <= 0 ? 0 : Math.Max(1, (int)Math.Min(int.MaxValue, Math.Ceiling(amount * (double)factor)));
    /// <summary>
    /// Returns 0 when trials are disabled or the stage has no trial.
    /// </summary>
    public static int TrialRequired(ClassStage stage) => ProgressionOptions.TrialsEnabled?.Value != true
        ? 0
        : ScaleAmount(stage switch
        {
            ClassStage.FirstPromotion => ProgressionOptions.FirstTrialKills.Value,
            ClassStage.SecondPromotion => ProgressionOptions.SecondTrialKills.Value,
            ClassStage.MythicPromotion => ProgressionOptions.MythicTrialKills.Value,
            _ => 0
        }, ProgressionOptions.CostScale);
    public static bool TrialMet(PlayerClassData data, ClassStage stage) => data != null && data.TrialKills >= TrialRequired(stage);
    /// <summary>
    /// A slot that is missing, out of range or negative reads as 0.
    /// </summary>
    public static int Experience(PlayerClassData data) { int index = (int)data.BaseClass - 1; return index >= 0 && index < MasteryCount && data.MasteryExperience != null && data.MasteryExperience.Length > index ? Math.Max(0, data.MasteryExperience[index]) : 0; }
    /// <summary>
    /// Gives the total experience needed to reach a level, clamped to 0..100, as n·b + n(n−1)/2·i.
    /// With b = 300 and i = 300, level 1 needs 300, level 2 needs 900 and level 3 needs 1800. Long
    /// math avoids overflow before the int cap.
    /// </summary>
    public static int RequiredExperienceForLevel(int level) { long n = Math.Max(0, Math.Min(MaxMasteryLevel, level)), b = ProgressionOptions.ExperiencePerLevel?.Value ?? 300, i = ProgressionOptions.ExperienceIncreasePerLevel?.Value ?? 300; return (int)Math.Min(int.MaxValue, n * b + n * (n - 1) / 2 * i); }
    /// <summary>
    /// Counts levels upward while the stored experience covers the next total, stopping at the
    /// configured maximum.
    /// </summary>
    public static int MasteryLevel(PlayerClassData data) { if (ProgressionOptions.MasteryEnabled?.Value != true) return 0; int xp = Experience(data), level = 0; int maxLevel = ProgressionOptions.MaxMasteryLevel.Value; while (level < maxLevel && xp >= RequiredExperienceForLevel(level + 1)) level++; return level; }
    public static float DamageBonus(PlayerClassData data) => data == null ? 0f : MasteryLevel(data) * (ProgressionOptions.MasteryDamagePerLevel?.Value ?? 0f);
    public static string MasteryText(PlayerClassData data) { if (ProgressionOptions.MasteryEnabled?.Value != true) return "Class mastery disabled"; int level = MasteryLevel(data), max = ProgressionOptions.MaxMasteryLevel.Value; string progress = level >= max ? "MAX" : $"{Experience(data) - RequiredExperienceForLevel(level)}/{RequiredExperienceForLevel(level + 1) - RequiredExperienceForLevel(level)} XP to next"; return $"Mastery {level}/{max} | {progress} | +{DamageBonus(data):0.#}% suitable-weapon damage"; }
    public static string TrialText(PlayerClassData data, ClassStage stage) => TrialRequired(stage) == 0 ? "Trial: disabled / no kills required" : $"Trial: {Math.Min(data.TrialKills, TrialRequired(stage))}/{TrialRequired(stage)} kills — {ProgressionOptions.TargetList(data.BaseClass)}";
    public static bool RecordKill(PlayerClassData data, string prefab, bool boss, bool tamed = false, bool player = false)
    {
        if (data.BaseClass == BaseClass.None || tamed || player) return false;
        bool changed = false;
        if (ProgressionOptions.MasteryEnabled?.Value ?? false)
        {
            int amount = ScaleAmount(boss ? ProgressionOptions.BossExperience.Value : ProgressionOptions.KillExperience.Value, ProgressionOptions.ExperienceScale);
            if (amount > 0)
            {
                // A missing or wrongly sized array is replaced by a five-slot one that keeps the
                // existing values.
                if (data.MasteryExperience == null || data.MasteryExperience.Length != MasteryCount)
                { var fixedMastery = new int[MasteryCount]; if (data.MasteryExperience != null) Array.Copy(data.MasteryExperience, fixedMastery, Math.Min(MasteryCount, data.MasteryExperience.Length)); data.MasteryExperience = fixedMastery; }
                int index = (int)data.BaseClass - 1;
                if (index < 0 || index >= MasteryCount) return false;
                long maxExperience = RequiredExperienceForLevel(ProgressionOptions.MaxMasteryLevel.Value);
                // The new total is capped at the experience for the configured maximum level and
                // never drops below the current value.
                data.MasteryExperience[index] = Math.Max(Experience(data), (int)Math.Min(Math.Min(int.MaxValue, maxExperience), Experience(data) + (long)amount));
                changed = true;
            }
        }
        // A target entry of * matches any prefab. Kills are capped at the next stage's
        // requirement, so extra kills are not stored.
        if (ProgressionOptions.TrialsEnabled?.Value == true && data.CurrentStage < ClassStage.MythicPromotion)
            foreach (var entry in ProgressionOptions.TargetList(data.BaseClass).Split(','))
                if (entry.Trim() == "*" || entry.Trim().Equals(prefab, StringComparison.OrdinalIgnoreCase))
                { data.TrialKills = Math.Min(TrialRequired(data.CurrentStage + 1), data.TrialKills + 1); changed = true; break; }
        return changed;
    }
    public static void Credit(string prefab, bool boss) { if (ClassManager.Current != null && RecordKill(ClassManager.Current, prefab, boss)) _dirty = true; }
    public static void Update() { if (_dirty && DateTime.UtcNow >= _nextSave && Player.m_localPlayer != null && ClassManager.Current != null) { _dirty = false; _nextSave = DateTime.UtcNow.AddSeconds(10); ClassPersistenceService.Save(); } }
}
