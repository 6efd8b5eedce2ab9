/*
 * Shares each player's class through a string stored on that player's ZDO, so other clients can
 * read it. Every Player gets a SafeClassSync component, and the owning client publishes
 * ClassManager.Current once at start and after the persistence service loads or saves. Other
 * clients read the string with TryRead. While it is missing, they ask the owner to republish
 * through an RPC. Publish and TryRead both check the values against the enum definitions, so only
 * well-formed snapshots are written or accepted.
 */
using System;
using System.Collections;
using System.Globalization;
using HarmonyLib;
using ElteVik.Core;
using ElteVik.Models;
using UnityEngine;
namespace ElteVik.Patches
{
    [HarmonyPatch(typeof(Player), "Awake")]
    internal static class SafeClassSyncPlayerPatch
    {
        [HarmonyPostfix] private static void Postfix(Player __instance) { if (__instance != null && __instance.GetComponent<SafeClassSync>() == null) __instance.gameObject.AddComponent<SafeClassSync>(); }
    }
    [HarmonyPatch(typeof(ClassPersistenceService))]
    internal static class SafeClassSyncPersistencePatch
    {
        [HarmonyPostfix, HarmonyPatch("Load")] private static void AfterLoad(Player player)
        { if (player != null && player == Player.m_localPlayer) player.GetComponent<SafeClassSync>()?.Publish(); }
        [HarmonyPostfix, HarmonyPatch("Save")] private static void AfterSave()
        { Player player = Player.m_localPlayer; if (player != null) player.GetComponent<SafeClassSync>()?.Publish(); }
    }
    internal sealed class SafeClassSync : MonoBehaviour
    {
        private const string RequestRpc = "HECS_ClassRequest_v1";
        private const string SnapshotKey = "HECS_ClassSnapshot_v1";
        private const string Schema = "1";
        private Player _player; private ZNetView _view;
        private void Awake() { _player = GetComponent<Player>(); _view = GetComponent<ZNetView>(); }
        private bool TryGetZdo(out ZDO zdo)
        { zdo = null; if (_player == null || _view == null || ZNet.instance == null || ZRoutedRpc.instance == null || !_view.IsValid()) return false; zdo = _view.GetZDO(); return zdo != null; }
        /// <summary>
        /// Waits two seconds, then polls every half second until ObjectDB and the ZDO exist, ending
        /// if the player or view is gone.
        /// </summary>
        private IEnumerator Start()
        {
            yield return new WaitForSeconds(2f);
            while (_player != null && _view != null)
            { if (ObjectDB.instance != null && TryGetZdo(out _)) break; yield return new WaitForSeconds(.5f); }
            if (_player == null || _view == null) yield break;
            // Answers snapshot requests only on the owning client and ignores a zero sender.
            _view.Register(RequestRpc, (long sender) => { if (sender != 0L && ObjectDB.instance != null && TryGetZdo(out _) && _view.IsOwner()) Publish(); });
            if (_view.IsOwner()) { Publish(); yield break; }
            // Non-owners retry up to 20 times at half-second intervals, about ten seconds, and
            // stop early once a valid snapshot can be read.
            for (int attempt = 0; attempt < 20 && _player != null; attempt++)
            {
                if (TryRead(_player, out _, out _, out _)) yield break;
                RequestSnapshot(); yield return new WaitForSeconds(.5f);
            }
        }
        private void RequestSnapshot()
        { if (ObjectDB.instance == null || !TryGetZdo(out _) || _view.IsOwner()) return; try { _view.InvokeRPC(RequestRpc); } catch (Exception e) { ElteVikPlugin.Log?.LogWarning("Class snapshot request failed: " + e.Message); } }
        internal void Publish()
        {
            // Only the owning local client writes, and only when the loaded data belongs to this
            // player and each enum value is defined.
            if (_player == null || _player != Player.m_localPlayer || ObjectDB.instance == null || !TryGetZdo(out ZDO zdo) || !_view.IsOwner()) return;
            PlayerClassData data = ClassManager.Current; if (data == null || data.PlayerId != _player.GetPlayerID() || !Enum.IsDefined(typeof(BaseClass), data.BaseClass) || !Enum.IsDefined(typeof(ClassId), data.CurrentClass) || !Enum.IsDefined(typeof(ClassStage), data.CurrentStage)) return;
            // Format is schema|family|class|stage as invariant integers, for example "1|1|1101|2".
            string value = string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}|{3}", Schema, (int)data.BaseClass, (int)data.CurrentClass, (int)data.CurrentStage);
            // Writes only when the stored string differs, so repeated saves with an unchanged
            // class do not rewrite the ZDO.
            try { if (!string.Equals(zdo.GetString(SnapshotKey, string.Empty), value, StringComparison.Ordinal)) zdo.Set(SnapshotKey, value); }
            catch (Exception e) { ElteVikPlugin.Log?.LogWarning("Class snapshot write failed: " + e.Message); }
        }
        internal static bool TryRead(Player player, out BaseClass family, out ClassId currentClass, out ClassStage stage)
        {
            // Outputs are reset to None, None and Base first, so callers see those defaults on
            // every false return.
            family = BaseClass.None; currentClass = ClassId.None; stage = ClassStage.Base;
            if (player == null || ObjectDB.instance == null || ZNet.instance == null || ZRoutedRpc.instance == null) return false;
            ZNetView view = player.GetComponent<ZNetView>(); if (view == null || !view.IsValid()) return false;
            ZDO zdo = view.GetZDO(); if (zdo == null) return false;
            try
            {
                string value = zdo.GetString(SnapshotKey, string.Empty); if (string.IsNullOrEmpty(value) || value.Length > 128) return false;
                string[] parts = value.Split('|');
                // Rejects anything but exactly four fields with schema 1 and defined enum
                // integers; a five-field value, or one starting with 2, returns false.
                if (parts.Length != 4 || parts[0] != Schema || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int f) || !int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int c) || !int.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out int s) || !Enum.IsDefined(typeof(BaseClass), f) || !Enum.IsDefined(typeof(ClassId), c) || !Enum.IsDefined(typeof(ClassStage), s)) return false;
                family = (BaseClass)f; currentClass = (ClassId)c; stage = (ClassStage)s; return true;
            }
            catch (Exception) { return false; }
        }
    }
}
