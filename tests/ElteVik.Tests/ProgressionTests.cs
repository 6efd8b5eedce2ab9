/*
 * Checks class progression in the shared host game: kill credit toward trials and mastery
 * experience, drops of awakening stones, class data saved across host restarts, the snapshot on
 * the player's ZDO and the public API other mods call. Most tests build a character through
 * HostGame's Fresh or WithClass and drive it with console lines. The restart test instead launches
 * separate host processes on a temporary folder of its own. The tests read and change static
 * plug-in state, so they belong to the non-parallel Game collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ElteVik.Core;
using ElteVik.Models;
using Host;
using UnityEngine;
using Xunit;

namespace ElteVik.Tests
{
    [Collection("Game")]
    public sealed class ProgressionTests
    {
        private readonly HostGame _game = HostGame.Instance;

        [Fact]
        public void Kills_CreditTrialAndMasteryAndARemoteAttackersCreditArrivesByRpc()
        {
            Player player = _game.WithClass("Warrior");
            // Three kills give 70 XP, but only two count toward the trial. RecordKill shows Troll
            // counts for a Warrior, and the RPC kills below show Greydwarf counts, so the Boar
            // adds experience only.
            _game.Run("kill Greydwarf", "kill Troll boss", "kill Boar");
            Assert.Equal(2, ClassManager.Current.TrialKills);
            Assert.Equal(70, ClassProgressionTasks.Experience(ClassManager.Current));

            var view = player.GetComponent<ZNetView>();
            // A made-up victim id, sent twice, shows that a repeated kill report is credited once:
            // the two RPCs add one trial kill and 50 XP, not two of each.
            var victim = new ZDOID(5L, 77u);
            // The RPC carries a kill made by another client, as a remote attacker's credit would
            // arrive: the victim id, the creature name and a flag.
            view.InvokeRPC("HECS_ProgressionKill", victim, "Greydwarf", true);
            view.InvokeRPC("HECS_ProgressionKill", victim, "Greydwarf", true);
            Assert.Equal(3, ClassManager.Current.TrialKills);
            Assert.Equal(120, ClassProgressionTasks.Experience(ClassManager.Current));
        }

        [Fact]
        public void RecordKill_SkipsTamedAndPlayersCapsTrialsAndStopsTrialsAtMythic()
        {
            var data = new PlayerClassData { BaseClass = BaseClass.Warrior, CurrentClass = ClassId.Warrior };
            // Tamed creatures and players never count, and RecordKill returns false for them.
            Assert.False(ClassProgressionTasks.RecordKill(data, "Troll", false, tamed: true));
            Assert.False(ClassProgressionTasks.RecordKill(data, "Troll", false, player: true));
            // A Deer still returns true and gives 10 XP, but it is no Warrior trial creature, so
            // TrialKills stays 0.
            Assert.True(ClassProgressionTasks.RecordKill(data, "Deer", false));
            Assert.Equal((0, 10), (data.TrialKills, ClassProgressionTasks.Experience(data)));
            // Seven lower-case "troll" kills still match the trial creature, and TrialKills stops
            // at its cap of 5.
            for (int i = 0; i < 7; i++) ClassProgressionTasks.RecordKill(data, "troll", false);
            Assert.Equal(5, data.TrialKills);
            // At the mythic stage no trial runs, so a troll kill leaves TrialKills at 0.
            data.CurrentStage = ClassStage.MythicPromotion;
            data.TrialKills = 0;
            ClassProgressionTasks.RecordKill(data, "Troll", false);
            Assert.Equal(0, data.TrialKills);
            // Data without a class earns nothing and RecordKill returns false.
            Assert.False(ClassProgressionTasks.RecordKill(new PlayerClassData(), "Troll", false));
        }

        [Fact]
        public void Drops_FollowTheirChancesAndTheSixItemsAreRegisteredWithTheirNames()
        {
            string[] families = { "Warrior", "Mage", "Hunter", "Rogue", "Paladin" };
            foreach (string family in families)
                Assert.Equal(family + " Awakening Stone", Item("HECS_" + family + "AwakeningStone").m_shared.m_name);
            Assert.Equal("Light of the God", Item("HECS_LightOfTheGod").m_shared.m_name);
            Assert.Equal("Thunderstone", Item("Thunderstone").m_shared.m_name);

            _game.Fresh();
            foreach (string chance in new[] { "100", "0" })
            {
                // Each stone chance and the Light chance is set to 100, then to 0. Every Setting
                // is disposed right after the kill, so later tests get the old values back.
                var settings = families.Select(f => _game.Setting("Awakening Stones", f + "DropChancePercent", chance))
                    .Append(_game.Setting("Class Reset", "LightDropChancePercent", chance)).ToList();
                string output = _game.Run("kill Boar");
                settings.ForEach(s => s.Dispose());
                // At 100, a single Boar kill must drop all six items on the ground; at 0, none may
                // drop.
                foreach (string name in families.Select(f => f + " Awakening Stone").Append("Light of the God"))
                    Assert.Equal(chance == "100", output.Contains("Dropped on the ground: " + name + " x1"));
            }
        }

        private static ItemDrop.ItemData Item(string prefab) => ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData;

        [Fact]
        public void ClassData_IsSavedPerCharacterAndRestoredOnTheNextStart()
        {
            // A folder of its own lets the two host processes share saved data with each other but
            // not with the shared game.
            string folder = Path.Combine(Path.GetTempPath(), "ElteVikRestart-" + Guid.NewGuid().ToString("N"));
            // The first host picks Mage, which is one Next > from the start of the list, records
            // two Skeleton kills and quits.
            RunHost(folder, "give Wood 1", "give Stone 1", "build", "use", "click Next >", "click Choose Mage", "click Confirm Mage",
                "kill Skeleton", "kill Skeleton", "quit");
            // The second host only builds the altar and opens the compendium. The asserted lines
            // show the loaded Mage with the two kills as 2/5 trial and 20 XP.
            string second = RunHost(folder, "give Wood 1", "give Stone 1", "build", "use", "compendium", "quit");
            Assert.Contains("Loaded class data for 'Viking' (1).", second);
            Assert.Contains("CURRENT CLASS  |  Level 1", second);
            Assert.Contains("Mage\nStage: Base", second);
            Assert.Contains("Mastery 0/5 | 20/300 XP to next", second);
            Assert.Contains("Trial: 2/5 kills", second);
        }

        private static string RunHost(string folder, params string[] lines)
        {
            // The host assembly runs as its own dotnet process, with the folder as its argument,
            // so its static state stays apart from the shared game.
            var start = new ProcessStartInfo("dotnet", $"\"{typeof(GameSession).Assembly.Location}\" \"{folder}\"")
            { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            using Process process = Process.Start(start);
            foreach (string line in lines) process.StandardInput.WriteLine(line);
            // Closing stdin ends the host's input after the last line.
            process.StandardInput.Close();
            // Output is read to the end before WaitForExit, so a full output pipe cannot block the
            // child while the test waits for it.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        [Fact]
        public void ClassSnapshot_IsPublishedOnThePlayersZdo()
        {
            Player player = _game.WithClass("Mage");
            // The snapshot is a pipe-separated string under a versioned ZDO key. It is compared
            // whole against the value expected for a newly chosen Mage.
            Assert.Equal("1|2|2000|0", player.GetComponent<ZNetView>().GetZDO().GetString("HECS_ClassSnapshot_v1"));
        }

        [Fact]
        public void Api_SelectsPromotesAndResetsForOtherMods()
        {
            Player player = _game.Fresh();
            // "None" and an unknown name are refused, and the lower-case family name is accepted.
            // A second selection fails once a class is held.
            Assert.False(ObviniaEpicClassApi.SelectBaseClass("None"));
            Assert.False(ObviniaEpicClassApi.SelectBaseClass("Druid"));
            Assert.True(ObviniaEpicClassApi.SelectBaseClass("hunter"));
            Assert.False(ObviniaEpicClassApi.SelectBaseClass("Mage"));
            Assert.Same(ClassManager.Current, ObviniaEpicClassApi.GetCurrentData());
            Assert.Equal(new[] { "hunter_beastmaster", "hunter_marksman", "hunter_ranger" },
                ObviniaEpicClassApi.GetFirstPromotionOptions().Select(p => p.Id).OrderBy(id => id));
            // Awakening fails before the level, trial and materials are met.
            Assert.False(ObviniaEpicClassApi.TryAwaken("FirstPromotion", "hunter_ranger"));

            // Level 20, five kills and the Hunter stones, Bronze and Feathers meet the first
            // promotion to hunter_ranger.
            _game.Run("level 20", "kill Boar", "kill Boar", "kill Deer", "kill Wolf", "kill Neck",
                "give HECS_HunterAwakeningStone 2", "give Bronze 5", "give Feathers 3");
            // A path from another family is refused, and so is the wrong stage. The stage name
            // itself matches case-insensitively.
            Assert.False(ObviniaEpicClassApi.TryAwaken("FirstPromotion", "warrior_berserker"));
            Assert.False(ObviniaEpicClassApi.TryAwaken("SecondPromotion", "hunter_ranger"));
            Assert.True(ObviniaEpicClassApi.TryAwaken("firstpromotion", "hunter_ranger"));
            Assert.Equal(ClassId.Ranger, ClassManager.CurrentClass);

            // Reset fails until two Light of the God and 200 Coins are held. The empty inventory
            // afterwards shows that both the awakening and the reset took their items.
            Assert.False(ObviniaEpicClassApi.ResetClassProgression());
            _game.Run("give HECS_LightOfTheGod 2", "give Coins 200");
            Assert.True(ObviniaEpicClassApi.ResetClassProgression());
            Assert.Equal(BaseClass.None, ClassManager.CurrentBaseClass);
            Assert.Empty(player.GetInventory().GetAllItems());
        }
    }
}
