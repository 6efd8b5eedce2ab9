/*
 * Registers five tinted awakening stones, one per class family, each cloned from the Thunderstone
 * item, and makes non-player creatures drop them on death. Initialize hooks Register to Jotunn's
 * vanilla-prefabs event, which may fire more than once, so the Registered set skips families
 * already added. The drop patch runs before Character.OnDeath on the owning client and rolls each
 * family against its configured chance. It then spawns that family's registered prefab. Tint and
 * Chance map a family to a color and a config value, and any value outside the first four uses the
 * Paladin entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using ElteVik.Config;
using ElteVik.Core;
using ElteVik.Models;
using UnityEngine;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
namespace ElteVik.Items;

public static class AwakeningStoneItems
{
    /// <summary>
    /// Families whose item was added successfully; a family that failed stays out and is retried
    /// the next time Register runs.
    /// </summary>
    private static readonly HashSet<BaseClass> Registered = new();
    /// <summary>
    /// Marks characters whose death was already rolled, so a second OnDeath call on the same
    /// instance drops nothing more; weak keys let dead characters be collected.
    /// </summary>
    private static readonly ConditionalWeakTable<Character, object> RolledDeaths = new();
    private static readonly BaseClass[] Families = { BaseClass.Warrior, BaseClass.Mage, BaseClass.Hunter, BaseClass.Rogue, BaseClass.Paladin };

    [HarmonyPatch(typeof(Character), "OnDeath")]
    private static class CreatureDropPatch
    {
        [HarmonyPrefix]
        private static void Prefix(Character __instance)
        {
            // Players, characters owned by another client and already-rolled deaths are skipped,
            // so only the owning client rolls drops for a creature.
            if (__instance is Player || !__instance.IsOwner() || RolledDeaths.TryGetValue(__instance, out _)) return;
            RolledDeaths.Add(__instance, new object());
            foreach (BaseClass family in Families)
            {
                try
                {
                    // Each family gets its own roll, so one death can drop several different
                    // stones; a failure for one family is logged and the rest still roll.
                    if (!ResetCostPolicy.ShouldDrop(Chance(family), UnityEngine.Random.value)) continue;
                    GameObject prefab = ObjectDB.instance?.GetItemPrefab(AwakeningStonePolicy.PrefabName(family));
                    if (prefab != null)
                        ItemDrop.DropItem(prefab.GetComponent<ItemDrop>().m_itemData.Clone(), 1, __instance.transform.position + Vector3.up * .5f, Quaternion.identity);
                }
                catch (Exception e) { ElteVikPlugin.Log.LogWarning("Awakening stone drop failed: " + e.Message); }
            }
        }
    }

    public static void Initialize() => PrefabManager.OnVanillaPrefabsAvailable += Register;
    public static void Shutdown() => PrefabManager.OnVanillaPrefabsAvailable -= Register;

    private static Color Tint(BaseClass family) => family switch
    {
        BaseClass.Warrior => new Color(1.0f, .05f, .03f), BaseClass.Mage => new Color(1f, .2f, .65f),
        BaseClass.Hunter => new Color(.15f, 1f, .25f), BaseClass.Rogue => new Color(.35f, .03f, .6f),
        _ => new Color(1f, .9f, .1f)
    };
    private static float Chance(BaseClass family) => family switch
    {
        BaseClass.Warrior => ClassConfig.WarriorStoneDropChance.Value, BaseClass.Mage => ClassConfig.MageStoneDropChance.Value,
        BaseClass.Hunter => ClassConfig.HunterStoneDropChance.Value, BaseClass.Rogue => ClassConfig.RogueStoneDropChance.Value,
        _ => ClassConfig.PaladinStoneDropChance.Value
    };

    private static void Register()
    {
        foreach (BaseClass family in Families) if (!Registered.Contains(family))
        {
            try
            {
                var item = new CustomItem(AwakeningStonePolicy.PrefabName(family), "Thunderstone", new ItemConfig
                {
                    Name = AwakeningStonePolicy.DisplayName(family), StackSize = 100,
                    Description = $"A rare awakening stone for the {family} class family. Bring it to the Obvinia Class Altar."
                });
                GameObject clone = item.ItemPrefab;
                Color tint = Tint(family);
                ItemVisualTint.Apply(clone, tint);
                ItemDrop drop = clone.GetComponent<ItemDrop>();
                drop.m_itemData.m_stack = 1;
                // Points the drop prefab at the clone so a dropped stone spawns as this tinted
                // item rather than the base Thunderstone.
                drop.m_itemData.m_dropPrefab = clone;
                try
                {
                    Sprite source = PrefabManager.Instance.GetPrefab("Thunderstone").GetComponent<ItemDrop>().m_itemData.GetIcon();
                    drop.m_itemData.m_shared.m_icons = new[] { source };
                    drop.m_itemData.m_shared.m_icons = new[] { ItemVisualTint.Icon(source, tint) };
                }
                catch (Exception e) { ElteVikPlugin.Log.LogWarning($"Could not tint {family} stone icon: {e.Message}"); }
                if (ItemManager.Instance.AddItem(item)) Registered.Add(family);
                else ElteVikPlugin.Log.LogError($"Could not register {family} Awakening Stone.");
            }
            catch (Exception e) { ElteVikPlugin.Log.LogError($"Awakening stone registration failed for {family}: {e}"); }
        }
    }
}
