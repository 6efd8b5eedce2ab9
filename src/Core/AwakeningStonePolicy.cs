/*
 * Maps a base class family to the prefab and display names of its awakening stone and back, and
 * picks how many stones a promotion stage needs. ItemName turns a prefab name into a readable one
 * by comparing it against the stone prefab of each of the five families.
 */
using ElteVik.Models;
using System;

namespace ElteVik.Core
{
    public static class AwakeningStonePolicy
    {
        public static string PrefabName(BaseClass family)
        {
            // Relies on enum order: a family outside Warrior..Paladin, such as None, gets an empty
            // prefab name.
            return family < BaseClass.Warrior || family > BaseClass.Paladin ? string.Empty : "HECS_" + family + "AwakeningStone";
        }

        public static string DisplayName(BaseClass family)
        {
            return family == BaseClass.None ? string.Empty : family + " Awakening Stone";
        }

        public static string ItemName(string prefab)
        {
            foreach (BaseClass family in new[] { BaseClass.Warrior, BaseClass.Mage, BaseClass.Hunter, BaseClass.Rogue, BaseClass.Paladin })
                if (prefab == PrefabName(family)) return DisplayName(family);
            // A prefab that is not a stone comes back unchanged, e.g. "Wood" stays "Wood".
            return prefab;
        }

        /// <summary>
        /// Negative configured amounts are clamped to 0, and any stage other than the three
        /// promotions needs no stones.
        /// </summary>
        public static int Amount(ClassStage stage, int first, int second, int mythic)
        {
            switch (stage)
            {
                case ClassStage.FirstPromotion: return Math.Max(0, first);
                case ClassStage.SecondPromotion: return Math.Max(0, second);
                case ClassStage.MythicPromotion: return Math.Max(0, mythic);
                default: return 0;
            }
        }
    }
}
