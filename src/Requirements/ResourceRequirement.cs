namespace ElteVik.Requirements;

/// <summary>
/// One item cost: a prefab name and how many of it are needed.
/// </summary>
public sealed class ResourceRequirement
{
    public string PrefabName { get; }
    public int Amount { get; }

    public ResourceRequirement(string prefabName, int amount)
    {
        PrefabName = prefabName;
        Amount = amount;
    }
}
