/*
 * Public entry points that expose class progression by plain strings. Each wraps one service call
 * and turns a bad name, a missing local player or missing data into false or an empty list instead
 * of an exception.
 */
using ElteVik.Models;
using System;
using System.Collections.Generic;
namespace ElteVik.Core
{
    public static class ObviniaEpicClassApi
    {
        public static PlayerClassData GetCurrentData()
        {
            return ClassManager.Current;
        }

        public static bool SelectBaseClass(string className)
        {
            // Parsing ignores case, and Enum.TryParse also accepts numeric strings. None is
            // rejected.
            if (!Enum.TryParse(className, true, out BaseClass selected) || selected == BaseClass.None)
            {
                return false;
            }
            return ClassProgressionService.SelectBaseClassAtAltar(selected);
        }

        public static IReadOnlyList<ClassProgressionPath> GetFirstPromotionOptions()
        {
            PlayerClassData data = ClassManager.Current;
            // Lists every branch of the current base class. Without data, or with BaseClass None,
            // the list is empty.
            return data == null ? Array.Empty<ClassProgressionPath>() : ClassRegistry.GetPaths(data.BaseClass);
        }

        public static bool ResetClassProgression()
        {
            return Player.m_localPlayer != null && ClassRespecService.ResetToUnassigned(Player.m_localPlayer);
        }

        public static bool TryAwaken(string stageName, string firstPromotionPathId = null)
        {
            // The stage name parses without case sensitivity. firstPromotionPathId may stay null
            // and is passed through unchanged.
            if (Player.m_localPlayer == null || !Enum.TryParse(stageName, true, out ClassStage stage))
            {
                return false;
            }
            return ClassAwakeningService.TryAwaken(Player.m_localPlayer, stage, firstPromotionPathId);
        }
    }
}
