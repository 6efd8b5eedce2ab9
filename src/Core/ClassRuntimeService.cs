/*
 * Per-frame watcher that loads class data when a local player appears or changes and clears it
 * when the player goes away. _loadedPlayerId records whose data is loaded, with 0 meaning none.
 */
namespace ElteVik.Core
{
    public static class ClassRuntimeService
    {
        private static long _loadedPlayerId;

        public static void Initialize()
        {
            _loadedPlayerId = 0;
        }

        public static void Update()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                if (_loadedPlayerId != 0)
                {
                    ClassManager.Clear();
                    _loadedPlayerId = 0;
                }
                return;
            }

            long id = player.GetPlayerID();
            // Reloads when the player id changes, or for the same id when ClassManager no longer
            // has a character.
            if (_loadedPlayerId == id && ClassManager.HasCharacter)
            {
                return;
            }

            ClassPersistenceService.Load(player);
            _loadedPlayerId = id;
            ElteVikPlugin.Log.LogInfo($"Loaded class data for '{player.GetPlayerName()}' ({id}).");
        }

        public static void Shutdown()
        {
            // Saves before clearing so current progress is written first.
            ClassPersistenceService.Save();
            ClassManager.Clear();
            _loadedPlayerId = 0;
        }
    }
}
