/*
 * Harmony patches that scale player stats by class and equipment rules. Postfixes multiply body
 * armor, and the regen and speed values passed to SEMan, by multipliers from the equipment
 * helpers. Carry weight and max food resources go through ClassEquipmentRoleBonuses. A transpiler
 * changes attack animation speed by wrapping each Animator.speed assignment in
 * CharacterAnimEvent.CustomFixedUpdate. The armor, regen and speed patches leave non-player
 * characters unchanged.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using ElteVik.Core;
using ElteVik.Models;
using UnityEngine;

namespace ElteVik.Patches
{
    [HarmonyPatch]
    internal static class EquipmentArmorPatch
    {
        private static MethodBase TargetMethod() => AccessTools.Method(typeof(Player), "GetBodyArmor");

        /// <summary>
        /// Harmony skips this whole patch when Player.GetBodyArmor cannot be found, instead of
        /// failing to apply.
        /// </summary>
        private static bool Prepare() => TargetMethod() != null;

        [HarmonyPostfix]
        private static void Postfix(Character __instance, ref float __result)
        { if (__instance is Player p) __result *= ClassEquipmentSuitability.GetArmorMultiplier(p); }
    }

    [HarmonyPatch(typeof(Player), "GetMaxCarryWeight")]
    internal static class EquipmentCarryWeightPatch
    {
        private static void Postfix(Player __instance, ref float __result) => __result = ClassEquipmentRoleBonuses.ApplyCarryWeight(__instance, __result);
    }

    [HarmonyPatch(typeof(SEMan), "ModifyHealthRegen")]
    internal static class EquipmentHealthRegenPatch
    {
        /// <summary>
        /// __0 is the first argument of ModifyHealthRegen, passed by ref; multiplying it scales the
        /// regen value for this player's status effect manager only.
        /// </summary>
        private static void Postfix(Character ___m_character, ref float __0)
        { if (___m_character is Player p) __0 *= ClassEquipmentPenalties.Multiplier(ClassEquipmentRoleBonuses.EffectiveArmor(p).HealthRegen); }
    }

    [HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
    internal static class EquipmentMaxResourcesPatch
    {
        /// <summary>
        /// Harmony binds these by parameter name, so they must match the target's out parameters to
        /// receive and change the totals.
        /// </summary>
        private static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr) => ClassEquipmentRoleBonuses.ApplyMaxResources(__instance, ref hp, ref stamina, ref eitr);
    }

    [HarmonyPatch(typeof(SEMan), "ModifyStaminaRegen")]
    internal static class EquipmentStaminaRegenPatch
    {
        private static void Postfix(Character ___m_character, ref float __0)
        { if (___m_character is Player p) __0 *= ClassEquipmentPenalties.Multiplier(ClassEquipmentRoleBonuses.EffectiveArmor(p).StaminaRegen); }
    }

    [HarmonyPatch(typeof(SEMan), "ModifyEitrRegen")]
    internal static class EquipmentEitrRegenPatch
    {
        private static void Postfix(Character ___m_character, ref float __0)
        { if (___m_character is Player p) __0 *= ClassEquipmentPenalties.Multiplier(ClassEquipmentRoleBonuses.EffectiveArmor(p).EitrRegen); }
    }

    [HarmonyPatch(typeof(SEMan), "ApplyStatusEffectSpeedMods")]
    internal static class EquipmentMovementSpeedPatch
    {
        private static void Postfix(Character ___m_character, ref float __0)
        { if (___m_character is Player p) __0 *= ClassEquipmentPenalties.Multiplier(ClassEquipmentRoleBonuses.EffectiveArmor(p).MoveSpeed); }
    }

    [HarmonyPatch(typeof(CharacterAnimEvent), "CustomFixedUpdate")]
    internal static class EquipmentAttackSpeedPatch
    {
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            bool found = false;
            foreach (CodeInstruction instruction in instructions)
            {
                // Matches each call to Animator.set_speed; the float speed is already on the
                // stack, so pushing this and calling ScaleSpeed replaces it with the scaled value
                // before set_speed runs.
                if (instruction.operand is MethodInfo method && method.Name == "set_speed" && method.DeclaringType?.FullName == "UnityEngine.Animator")
                {
                    // Labels and exception blocks move onto the first inserted instruction, so
                    // branches that targeted the set_speed call now run the scaling too.
                    CodeInstruction owner = new CodeInstruction(OpCodes.Ldarg_0)
                    {
                        labels = new List<Label>(instruction.labels),
                        blocks = new List<ExceptionBlock>(instruction.blocks)
                    };
                    instruction.labels.Clear();
                    instruction.blocks.Clear();
                    yield return owner;
                    yield return new CodeInstruction(OpCodes.Call,
                        typeof(EquipmentAttackSpeedPatch).GetMethod(nameof(ScaleSpeed), BindingFlags.Static | BindingFlags.NonPublic));
                    found = true;
                }
                yield return instruction;
            }
            // No match leaves the method unmodified, so only attack speed scaling is lost.
            if (!found) ElteVikPlugin.Log.LogWarning("Attack animation speed hook unavailable; other equipment bonuses remain active.");
        }

        private static float ScaleSpeed(float speed, CharacterAnimEvent source)
        {
            Player player = source.GetComponentInParent<Player>();
            // Only the local player's attacks with a positive speed are scaled; for example speed
            // 1.0 with a multiplier of 1.2 becomes 1.2, and any other animator keeps its value.
            if (speed <= 0f || player == null || player != Player.m_localPlayer || !player.InAttack()) return speed;
            return speed * ClassEquipmentRoleBonuses.AttackMultiplier(player);
        }
    }
}
