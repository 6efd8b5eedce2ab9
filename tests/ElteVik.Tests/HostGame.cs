using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using API;
using BepInEx.Configuration;
using ElteVik;
using Host;
using Xunit;

namespace ElteVik.Tests
{
    /// <summary>
    /// One game, started by the host with the plug-in loaded, shared by every test: the plug-in's
    /// state is static and Harmony's patches are process-wide.
    /// </summary>
    [CollectionDefinition("Game", DisableParallelization = true)]
    public sealed class GameCollection { }

    public sealed class HostGame
    {
        private static readonly Lazy<HostGame> Shared = new Lazy<HostGame>(() => new HostGame());
        public static HostGame Instance => Shared.Value;

        private long _nextId = 100;
        public GameSession Session { get; }
        public string Folder { get; }
        public string StartOutput { get; }

        private HostGame()
        {
            Folder = Path.Combine(Path.GetTempPath(), "ElteVikTests-" + Guid.NewGuid().ToString("N"));
            Session = new GameSession(Folder);
            StartOutput = Session.Start();
        }

        public string Run(params string[] lines) => string.Concat(lines.Select(Session.Run));

        /// <summary>A new character: no class, an empty inventory, level 1 and zero attributes.</summary>
        public Player Fresh()
        {
            EpicMMOSystem_API.SetLevel(1);
            foreach (Attributes attribute in Enum.GetValues(typeof(Attributes))) EpicMMOSystem_API.SetAttribute(attribute, 0);
            Session.SpawnPlayer("Tester" + _nextId, _nextId++);
            return Player.m_localPlayer;
        }

        /// <summary>A new character that built an altar and chose the class there.</summary>
        public Player WithClass(string family)
        {
            Player player = Fresh();
            Run("give Wood 1", "give Stone 1", "build", "use");
            while (!Run("screen").Contains("[ Choose " + family + " ]")) Run("click Next >");
            Run("click Choose " + family, "click Confirm " + family);
            return player;
        }

        /// <summary>Meets the level, trial and materials, then awakens through the altar window.</summary>
        public string Awaken(int level, int kills, string creature, string target, params string[] gifts)
        {
            Run("level " + level);
            for (int i = 0; i < kills; i++) Run("kill " + creature);
            Run(gifts.Select(g => "give " + g).ToArray());
            return Run("use", "click Awaken", "click Awaken to " + target);
        }

        /// <summary>Sets a config entry in game; disposing puts the old value back.</summary>
        public IDisposable Setting(string section, string key, string value)
        {
            var file = (ConfigFile)typeof(ElteVikPlugin).GetField("_classConfigFile", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ElteVikPlugin.Instance);
            string old = file[section, key].GetSerializedValue();
            Run($"set [{section}] {key} = {value}");
            return new Restore(() => Run($"set [{section}] {key} = {old}"));
        }

        public static string Costs(System.Collections.Generic.IEnumerable<Requirements.ResourceRequirement> requirements) =>
            string.Join(",", requirements.Select(r => r.PrefabName + ":" + r.Amount));

        public static float Damage(string output) =>
            float.Parse(Regex.Match(output, @"for ([\d.]+) damage").Groups[1].Value, CultureInfo.InvariantCulture);

        public static float Stat(string output, string name) =>
            float.Parse(Regex.Match(output, name + @": x?([-\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);

        private sealed class Restore : IDisposable
        {
            private readonly Action _action;
            public Restore(Action action) { _action = action; }
            public void Dispose() => _action();
        }
    }
}
