/*
 * Credits kills to the player who dealt the final blow and forwards that credit across clients.
 * Two hooks feed CreditKill: the damage patch compares health before and after ApplyDamage, and
 * the death patch uses the victim's last hit. On the client that owns the victim, a kill by the
 * local player is credited directly. A kill by another player is sent as an RPC through that
 * player's network view. There the handler registered by RegisterWhenReady validates it and
 * credits each victim once.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using HarmonyLib;
using ElteVik.Core;
using UnityEngine;

namespace ElteVik.Patches
{
    internal static class ClassProgressionKillPatch
    {
        private const string Rpc = "HECS_ProgressionKill";
        /// <summary>
        /// Victims already handled by either hook, so the damage and death paths together give at
        /// most one credit or RPC per character instance.
        /// </summary>
        private static readonly ConditionalWeakTable<Character, object> Credited = new ConditionalWeakTable<Character, object>();
        /// <summary>
        /// Victim ids already credited from RPCs; cleared when the receiving player changes or when
        /// the set grows past 4096 entries.
        /// </summary>
        private static readonly HashSet<ZDOID> Received = new HashSet<ZDOID>();
        private static Player _recipient;

        [HarmonyPatch(typeof(Character), "ApplyDamage")]
        private static class DamagePatch
        {
            [HarmonyPrefix]
            private static void Prefix(Character __instance, HitData hit, out HitState __state)
            { __state = new HitState(__instance.GetHealth(), hit?.GetAttacker() as Player); }

            [HarmonyPostfix]
            private static void Postfix(Character __instance, HitState __state)
            { if (KillCreditPolicy.IsLethal(__state.Health, __instance.GetHealth())) CreditKill(__instance, __state.Attacker); }

            private readonly struct HitState
            {
                internal readonly float Health;
                internal readonly Player Attacker;
                internal HitState(float health, Player attacker) { Health = health; Attacker = attacker; }
            }
        }

        [HarmonyPatch(typeof(Player), "Awake")]
        private static class RegisterPatch
        {
            [HarmonyPostfix]
            private static void Postfix(Player __instance) { if (__instance != null) __instance.StartCoroutine(RegisterWhenReady(__instance)); }
        }

        private static IEnumerator RegisterWhenReady(Player player)
        {
            // Waits two seconds, then polls every half second until networking, ObjectDB and the
            // view's ZDO exist, registers the handler once and stops; the loop ends if the player
            // is destroyed.
            yield return new WaitForSeconds(2f);
            while (player != null)
            {
                ZNetView view = player.GetComponent<ZNetView>();
                if (ZNet.instance != null && ZRoutedRpc.instance != null && ZDOMan.instance != null && ObjectDB.instance != null && view != null && view.IsValid() && view.GetZDO() != null)
                {
                    view.Register<ZDOID, string, bool>(Rpc, (sender, victim, prefab, boss) =>
                    {
                        // Drops any call not meant for the current local player's own owned view,
                        // and any malformed payload such as an empty or over-128-character prefab
                        // name.
                        if (player == null || player != Player.m_localPlayer || view == null || !view.IsValid() || !view.IsOwner() || ZNet.instance == null || ZRoutedRpc.instance == null || ZDOMan.instance == null || ObjectDB.instance == null || ClassManager.Current == null || ClassManager.Current.PlayerId != player.GetPlayerID() || view.GetZDO() == null || sender == 0L || victim == ZDOID.None || string.IsNullOrWhiteSpace(prefab) || prefab.Length > 128) return;
                        ZDO zdo = ZDOMan.instance.GetZDO(victim);
                        // Only the current owner of the victim may send credit; when the victim's
                        // ZDO is not known locally this check passes.
                        if (zdo != null && zdo.GetOwner() != sender) return;
                        if (_recipient != player) { _recipient = player; Received.Clear(); }
                        if (!Received.Add(victim)) return;
                        if (Received.Count > 4096) { Received.Clear(); Received.Add(victim); }
                        ClassProgressionTasks.Credit(prefab, boss);
                    });
                    break;
                }
                yield return new WaitForSeconds(.5f);
            }
        }

        [HarmonyPatch(typeof(Character), "OnDeath")]
        private static class DeathPatch { [HarmonyPrefix] private static void Prefix(Character __instance, HitData ___m_lastHit) { CreditKill(__instance, ___m_lastHit?.GetAttacker() as Player); } }

        private static void CreditKill(Character victim, Player attacker)
        {
            try
            {
                if (victim == null || victim is Player || victim.IsTamed() || !victim.IsOwner() || attacker == null || Credited.TryGetValue(victim, out _)) return;
                if (ObjectDB.instance == null) return;
                // An instance named Troll(Clone) becomes Troll; this trimmed name is what
                // ClassProgressionTasks.Credit receives, locally or through the RPC.
                string prefab = victim.gameObject.name.Replace("(Clone)", "").Trim();
                if (string.IsNullOrWhiteSpace(prefab) || prefab.Length > 128) return;
                if (attacker == Player.m_localPlayer)
                {
                    if (ClassManager.Current == null || ClassManager.Current.PlayerId != attacker.GetPlayerID()) return;
                    Credited.Add(victim, new object());
                    ClassProgressionTasks.Credit(prefab, victim.IsBoss());
                    return;
                }
                if (ZNet.instance == null || ZRoutedRpc.instance == null || ZDOMan.instance == null) return;
                ZNetView view = attacker.GetComponent<ZNetView>();
                ZDOID id = victim.GetZDOID();
                if (view == null || !view.IsValid() || view.GetZDO() == null || id == ZDOID.None) return;
                // Sent through the attacker's network view; the victim is marked only after the
                // call succeeds, so a throw leaves it open for the other hook.
                view.InvokeRPC(Rpc, id, prefab, victim.IsBoss());
                Credited.Add(victim, new object());
            }
            catch (Exception e) { ElteVikPlugin.Log?.LogWarning("Class kill credit failed: " + e.Message); }
        }
    }
}
