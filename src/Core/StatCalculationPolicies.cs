/*
 * Small pure rules. A hit counts as a kill only when it moves health from positive to zero or
 * below. A reset cost picks one of four stage amounts, floored at zero. A drop check compares a
 * roll against a percent chance.
 */
using System;
using ElteVik.Models;

namespace ElteVik.Core
{
    internal static class KillCreditPolicy
    {
        internal static bool IsLethal(float before, float after)
        {
            // A target already at 0 before the hit is not counted again.
            return before > 0f && after <= 0f;
        }
    }

    public static class ResetCostPolicy
    {
        public static int ForStage(ClassStage stage, int baseCost, int first, int second, int mythic)
        {
            int value = stage switch
            {
                ClassStage.Base => baseCost,
                ClassStage.FirstPromotion => first,
                ClassStage.SecondPromotion => second,
                ClassStage.MythicPromotion => mythic,
                _ => throw new ArgumentOutOfRangeException(nameof(stage))
            };
            // A negative config value becomes 0, which GetRequirements then omits.
            return Math.Max(0, value);
        }

        public static bool ShouldDrop(float percent, float roll)
        {
            // With percent 25, a roll of 0.2 drops because 0.2 < 0.25. A percent of 100 or more
            // always drops without using the roll, and 0 or less never drops.
            return percent > 0f && (percent >= 100f || roll < percent / 100f);
        }
    }
}
