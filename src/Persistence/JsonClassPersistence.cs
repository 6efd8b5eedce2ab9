using System;
using System.IO;
using System.Runtime.Serialization.Json;
using BepInEx;
using ElteVik.Models;

namespace ElteVik.Persistence;

/// <summary>
/// One JSON file per character, named by the player id, in a folder under BepInEx's config path.
/// </summary>
public sealed class JsonClassPersistence : IClassPersistence
{
    private static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(PlayerClassData));

    private static string Folder => Path.Combine(Paths.ConfigPath, "ElteVik", "Characters");

    private static string FilePath(Player player) => Path.Combine(Folder, player.GetPlayerID() + ".json");

    /// <summary>
    /// A character without a file, or whose file cannot be read, starts with no class.
    /// </summary>
    public PlayerClassData Load(Player player)
    {
        string path = FilePath(player);
        if (File.Exists(path))
        {
            try
            {
                using FileStream stream = File.OpenRead(path);
                if (Serializer.ReadObject(stream) is PlayerClassData data) return data;
            }
            catch (Exception ex)
            {
                ElteVikPlugin.Log.LogWarning($"Could not read class data '{path}'; starting without a class. {ex.Message}");
            }
        }
        return new PlayerClassData
        {
            PlayerId = player.GetPlayerID(),
            CharacterName = player.GetPlayerName(),
            BaseClass = BaseClass.None,
            CurrentClass = ClassId.None,
            CurrentStage = ClassStage.Base,
            LastKnownLevel = 1
        };
    }

    public void Save(Player player, PlayerClassData data)
    {
        string path = FilePath(player);
        Directory.CreateDirectory(Folder);
        using FileStream stream = File.Create(path);
        Serializer.WriteObject(stream, data);
    }
}
