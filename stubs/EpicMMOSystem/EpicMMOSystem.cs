// Stand-in for the levelling mod WackyEpicMMOSystem: its plug-in entry and the public API that
// ElteVik finds by name. The host sets the level and attributes (level 1 and zero attributes at start).
using System.Collections.Generic;
using BepInEx;

namespace EpicMMOSystem
{
    [BepInPlugin("WackyMole.EpicMMOSystem", "EpicMMOSystem", "1.0.0")]
    public sealed class EpicMMOSystemPlugin : BaseUnityPlugin { }
}

namespace API
{
    public enum Attributes { Strength, Agility, Intellect, Body, Vigour, Special }

    public static class EpicMMOSystem_API
    {
        private static int _level = 1;
        private static readonly Dictionary<Attributes, int> Values = new Dictionary<Attributes, int>();

        public static int GetLevel() => _level;
        public static int GetAttribute(Attributes attribute) => Values.TryGetValue(attribute, out int value) ? value : 0;

        public static void SetLevel(int level) => _level = level;
        public static void SetAttribute(Attributes attribute, int value) => Values[attribute] = value;
    }
}
