/*
 * Saved per-character class state, serialized as a data contract with fixed member order;
 * DataVersion starts at 2 and MasteryExperience stays null until assigned.
 */
using System.Runtime.Serialization;
namespace ElteVik.Models;

[DataContract]
public sealed class PlayerClassData
{
    [DataMember(Order = 1)] public int DataVersion { get; set; } = 2;
    [DataMember(Order = 2)] public long PlayerId { get; set; }
    [DataMember(Order = 3)] public string CharacterName { get; set; } = string.Empty;
    [DataMember(Order = 4)] public BaseClass BaseClass { get; set; }
    [DataMember(Order = 5)] public ClassId CurrentClass { get; set; }
    [DataMember(Order = 6)] public string SelectedPathId { get; set; } = string.Empty;
    [DataMember(Order = 7)] public ClassStage CurrentStage { get; set; }
    [DataMember(Order = 8)] public int LastKnownLevel { get; set; }
    [DataMember(Order = 9)] public int TrialKills { get; set; }
    [DataMember(Order = 10)] public int[] MasteryExperience { get; set; }
}
