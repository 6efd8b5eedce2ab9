/*
 * Loads and saves the class data of each player.
 */
using ElteVik.Models;

namespace ElteVik.Persistence;

public interface IClassPersistence
{
    PlayerClassData Load(Player player);
    void Save(Player player, PlayerClassData data);
}
