/*
 * Checks how awakening costs are read from config text, built per stage and class, and taken from
 * the inventory. It also covers JSON persistence of class data and how ClassEvents treats a
 * throwing listener. The tests run in the shared host game and change config only through
 * HostGame.Setting, so old values come back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using ElteVik.Core;
using ElteVik.Models;
using ElteVik.Persistence;
using ElteVik.Requirements;
using Xunit;

namespace ElteVik.Tests
{
    [Collection("Game")]
    public sealed class RequirementTests
    {
        private readonly HostGame _game = HostGame.Instance;


        [Fact]
        public void Parser_ReadsGoodEntriesAndSkipsBadOnes()
        {
            // Spaces around names, colons and amounts are trimmed.
            Assert.Equal("Wood:2,Stone:3", HostGame.Costs(RequirementParser.Parse(" Wood:2 , Stone : 3")));
            // Each bad entry is dropped while the good Bronze:2 is kept: a zero or negative
            // amount, a missing amount or name, a non-numeric amount and an entry with two colons.
            Assert.Equal("Bronze:2", HostGame.Costs(RequirementParser.Parse("Wood:0,Stone,:5,Iron:x,Coins:-1,Flint:1:2,Bronze:2")));
            // Null and blank text both give an empty list rather than an error.
            Assert.Empty(RequirementParser.Parse(null));
            Assert.Empty(RequirementParser.Parse("  "));
        }

        [Fact]
        public void AwakeningCost_IsStonesAndClassMaterialsWithExtrasOnlyWhenIncluded()
        {
            _game.WithClass("Warrior");
            // Costs come out in order, class stones first and then class materials. The second
            // promotion costs only five stones.
            Assert.Equal("HECS_WarriorAwakeningStone:2,Bronze:5,TrollHide:3", HostGame.Costs(AwakeningRequirementService.GetRequirements(ClassStage.FirstPromotion, "warrior_berserker")));
            Assert.Equal("HECS_WarriorAwakeningStone:5", HostGame.Costs(AwakeningRequirementService.GetRequirements(ClassStage.SecondPromotion, null)));
            using (_game.Setting("Awakening Stones", "IncludeExtraMaterials", "true"))
            {
                // With extras on, SurtlingCore:5 and Ruby:2 are appended after the class
                // materials.
                Assert.Equal("HECS_WarriorAwakeningStone:2,Bronze:5,TrollHide:3,SurtlingCore:5,Ruby:2",
                    HostGame.Costs(AwakeningRequirementService.GetRequirements(ClassStage.FirstPromotion, "warrior_berserker")));
                // The FirstPromotion entry replaces those extras. Its Bronze is added onto the
                // class's 5, giving one Bronze:6 entry instead of a second Bronze.
                using (_game.Setting("Awakening Requirements", "FirstPromotion", "Bronze:1"))
                    Assert.Equal("HECS_WarriorAwakeningStone:2,Bronze:6,TrollHide:3",
                        HostGame.Costs(AwakeningRequirementService.GetRequirements(ClassStage.FirstPromotion, "warrior_berserker")));
            }
        }

        [Fact]
        public void Consume_TakesNothingUnlessEverythingIsHeld()
        {
            Player player = _game.WithClass("Warrior");
            _game.Run("give Bronze 5", "give TrollHide 3", "give HECS_WarriorAwakeningStone 1");
            var cost = AwakeningRequirementService.GetRequirements(ClassStage.FirstPromotion, "warrior_berserker");
            // Only one of the two stones is held, so the call fails, and the counts afterwards
            // show nothing was removed.
            Assert.False(AwakeningRequirementService.ConsumeRequirements(player, cost));
            Assert.Equal(5, AwakeningRequirementService.GetPlayerItemCount(player, "Bronze"));
            Assert.Equal(1, AwakeningRequirementService.GetPlayerItemCount(player, "HECS_WarriorAwakeningStone"));
            // An unknown prefab counts as 0.
            Assert.Equal(0, AwakeningRequirementService.GetPlayerItemCount(player, "NoSuchItem"));
            _game.Run("give HECS_WarriorAwakeningStone 1");
            Assert.True(AwakeningRequirementService.ConsumeRequirements(player, cost));
            // The items held matched the cost exactly, so the inventory ends empty.
            Assert.Empty(player.GetInventory().GetAllItems());
        }

        [Fact]
        public void Persistence_StartsANewCharacterWithoutAClassAndRoundTripsSavedData()
        {
            Player player = _game.Fresh();
            var store = new JsonClassPersistence();
            // A character with no saved data loads as a blank record with the player's id and name
            // at level 1.
            PlayerClassData fresh = store.Load(player);
            Assert.Equal((player.GetPlayerID(), player.GetPlayerName(), BaseClass.None, ClassId.None, 1),
                (fresh.PlayerId, fresh.CharacterName, fresh.BaseClass, fresh.CurrentClass, fresh.LastKnownLevel));
            fresh.BaseClass = BaseClass.Rogue;
            fresh.CurrentClass = ClassId.Duelist;
            fresh.SelectedPathId = "rogue_duelist";
            // Only the fourth mastery slot is set, so the round trip shows that array positions
            // are kept.
            fresh.MasteryExperience = new[] { 0, 0, 0, 40, 0 };
            store.Save(player, fresh);
            PlayerClassData loaded = store.Load(player);
            Assert.Equal((ClassId.Duelist, "rogue_duelist", 40), (loaded.CurrentClass, loaded.SelectedPathId, loaded.MasteryExperience[3]));
        }

        [Fact]
        public void ClassEvents_AFailingListenerIsLoggedAndTheNextStillRuns()
        {
            int called = 0;
            // The first listener throws, and the second must still run once.
            Action<PlayerClassData> failing = _ => throw new InvalidOperationException("boom");
            Action<PlayerClassData> counting = _ => called++;
            ClassEvents.ClassChanged += failing;
            ClassEvents.ClassChanged += counting;
            TextWriter original = Console.Out;
            var log = new StringWriter();
            // Console output is captured so the failure log line can be read.
            Console.SetOut(log);
            try { ClassEvents.RaiseClassChanged(new PlayerClassData()); }
            finally
            {
                // Restoring the console and unsubscribing both listeners in finally keeps the
                // static event from carrying them into later tests, even when raising throws.
                Console.SetOut(original);
                ClassEvents.ClassChanged -= failing;
                ClassEvents.ClassChanged -= counting;
            }
            Assert.Equal(1, called);
            Assert.Contains("ClassChanged listener failed", log.ToString());
        }
    }
}
