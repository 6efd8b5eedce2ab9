using System.Collections.Generic;

namespace ElteVik.Requirements;

/// <summary>
/// What an awakening needs and which of its conditions the player meets.
/// </summary>
public sealed class AwakeningCheckResult
{
    public bool CanAwaken { get; set; }
    public IReadOnlyList<ResourceRequirement> Requirements { get; set; }
    public int CurrentLevel { get; set; }
    public int RequiredLevel { get; set; }
    public bool LevelMet { get; set; }
    public bool TrialMet { get; set; }
}
