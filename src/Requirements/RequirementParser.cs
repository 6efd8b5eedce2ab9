using System;
using System.Collections.Generic;
using System.Globalization;

namespace ElteVik.Requirements
{
    /// <summary>
    /// Reads the config's "PrefabName:Amount,PrefabName:Amount" cost text.
    /// </summary>
    public static class RequirementParser
    {
        /// <summary>
        /// Null or blank text is no cost. A bad entry (no name, no colon, or an amount that is not
        /// a positive whole number) is skipped with a warning and the rest still parse.
        /// </summary>
        public static IReadOnlyList<ResourceRequirement> Parse(string raw)
        {
            var result = new List<ResourceRequirement>();
            if (string.IsNullOrWhiteSpace(raw)) return result;
            foreach (string entry in raw.Split(','))
            {
                if (string.IsNullOrWhiteSpace(entry)) continue;
                string[] pair = entry.Split(':');
                if (pair.Length != 2 || pair[0].Trim().Length == 0 ||
                    !int.TryParse(pair[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int amount) || amount <= 0)
                {
                    ElteVikPlugin.Log?.LogWarning("Invalid requirement '" + entry.Trim() + "'. Use PrefabName:Amount with a positive amount.");
                    continue;
                }
                result.Add(new ResourceRequirement(pair[0].Trim(), amount));
            }
            return result;
        }
    }
}
