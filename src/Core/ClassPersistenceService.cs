/*
 * Load replaces the current class data with what the JSON-backed store returns for the player.
 * Save writes only when both a local player and loaded data exist.
 */
namespace ElteVik.Core;

using ElteVik.Persistence;

/// <summary>Character lifecycle facade for loading and saving class data.</summary>
public static class ClassPersistenceService
{
    private static readonly IClassPersistence Persistence = new JsonClassPersistence();

    public static void Load(Player player) => ClassManager.SetCurrent(Persistence.Load(player));

    public static void Save()
    {
        var player = Player.m_localPlayer;
        if (player == null || ClassManager.Current == null) return;
        Persistence.Save(player, ClassManager.Current);
    }
}
