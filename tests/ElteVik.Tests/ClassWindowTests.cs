/*
 * Walks the class altar window through the shared HostGame. It covers choosing a starting class,
 * the current-class page, three awakening stages along the Berserker path, the paid class reset
 * and the AwakeningAvailable event. Each test begins from _game.Fresh() or _game.WithClass(...),
 * then sends give, build, use and click commands. It checks both the rendered screen text and the
 * static ClassManager state. The Awaken helper takes a level, a count matching the trial kills
 * shown, a creature name, the target class and items to give, and returns the resulting screen
 * text.
 */
using ElteVik.Core;
using ElteVik.Models;
using Xunit;

namespace ElteVik.Tests
{
    /// <summary>
    /// Runs serially with the other test classes because the window state and ClassManager are
    /// static and shared.
    /// </summary>
    [Collection("Game")]
    public sealed class ClassWindowTests
    {
        private readonly HostGame _game = HostGame.Instance;

        [Fact]
        public void ChoosingAStartingClass_BrowsesShowsEffectsCancelsAndConfirms()
        {
            _game.Fresh();
            string screen = _game.Run("give Wood 1", "give Stone 1", "build", "use");
            foreach (string text in new[] { "OBVINIA CLASS ALTAR", "CHOOSE YOUR STARTING CLASS", "A durable frontline fighter", "• Berserker → Warlord → Immortal",
                "[ < Previous ]", "[ Choose Warrior ]", "[ Next > ]", "[ Class Effects ]" })
                Assert.Contains(text, screen);
            // Next moves from Warrior to Mage in the browse order.
            Assert.Contains("[ Choose Mage ]", _game.Run("click Next >"));
            string effects = _game.Run("click Class Effects");
            Assert.Contains("CLASS EFFECTS: Mage", effects);
            Assert.Contains("Suggested: Elemental or blood magic staff", effects);
            Assert.Contains("Intellect: +0.5%", effects);
            _game.Run("click Back");
            // Choosing only asks for confirmation; Cancel returns to the Mage page, and the check
            // after it shows that no class was set yet.
            Assert.Contains("Choose Mage?", _game.Run("click Choose Mage"));
            Assert.Contains("[ Choose Mage ]", _game.Run("click Cancel"));
            Assert.Equal(BaseClass.None, ClassManager.CurrentBaseClass);
            // Confirm closes the window, and only then is the current class set.
            Assert.Contains("(no window open)", _game.Run("click Choose Mage", "click Confirm Mage"));
            Assert.Equal(ClassId.Mage, ClassManager.CurrentClass);
        }

        [Fact]
        public void CurrentClassPage_ShowsClassStageMasteryDescriptionAndNextLevel()
        {
            _game.WithClass("Mage");
            string screen = _game.Run("use");
            // A fresh Mage starts at level 1, base stage, mastery 0 of 5 with 300 XP to the next
            // rank, and its first awakening is due at level 20.
            foreach (string text in new[] { "CURRENT CLASS  |  Level 1", "Mage", "Stage: Base", "Mastery 0/5 | 0/300 XP to next",
                "A spell-focused class", "Next awakening: level 20.", "[ Change Class ]", "[ Awaken ]" })
                Assert.Contains(text, screen);
        }

        [Fact]
        public void FirstPromotion_ChecksLevelTrialAndMaterialsThenPaysAndSaves()
        {
            Player player = _game.WithClass("Warrior");
            // Level 20/20 and kills 5/5 already meet the requirement, but one Warrior Awakening
            // Stone of the two needed keeps the Berserker button disabled. The attempt only
            // reports that the button is disabled.
            string browser = _game.Awaken(20, 5, "Troll", "Berserker", "HECS_WarriorAwakeningStone 1", "Bronze 5", "TrollHide 3");
            foreach (string text in new[] { "Berserker → Warlord → Immortal", "Required Level: 20 / 20", "Trial: 5/5 kills", "Warrior Awakening Stone   1 / 2",
                "[ Awaken to Berserker ] (disabled)", "'Awaken to Berserker' is disabled." })
                Assert.Contains(text, browser);
            // Next shows the other first-promotion path, Gladiator, and Previous returns. Neither
            // this browsing nor the failed attempt took the five Bronze.
            Assert.Contains("[ Awaken to Gladiator ]", _game.Run("click Next >"));
            _game.Run("click < Previous");
            Assert.Equal(5, player.GetInventory().CountItems("Bronze"));

            // One more stone brings the count to the required two. The empty inventory afterwards
            // shows that the stones, Bronze and TrollHide were all paid, and the trial kill
            // counter is reset to 0 for the next stage.
            string awakened = _game.Awaken(20, 0, "Troll", "Berserker", "HECS_WarriorAwakeningStone 1");
            Assert.Contains("Awakening completed: Berserker (FirstPromotion).", awakened);
            Assert.Contains("Inventory is empty.", _game.Run("inv"));
            Assert.Equal("warrior_berserker", ClassManager.Current.SelectedPathId);
            Assert.Equal(0, ClassManager.Current.TrialKills);
        }

        [Fact]
        public void SecondAndMythicAwakening_FollowTheChosenPath()
        {
            _game.WithClass("Warrior");
            _game.Awaken(20, 5, "Troll", "Berserker", "HECS_WarriorAwakeningStone 2", "Bronze 5", "TrollHide 3");
            // Each later stage needs a higher level, more kills of a different creature and larger
            // item costs: level 60 and 10 Greydwarf kills for Warlord, then level 90 and 20
            // Greydwarf_Elite kills for Immortal.
            Assert.Contains("Awakening completed: Warlord (SecondPromotion).",
                _game.Awaken(60, 10, "Greydwarf", "Warlord", "HECS_WarriorAwakeningStone 5", "Iron 10", "TrollHide 6"));
            Assert.Contains("Awakening completed: Immortal (MythicPromotion).",
                _game.Awaken(90, 20, "Greydwarf_Elite", "Immortal", "HECS_WarriorAwakeningStone 20", "BlackMetal 20", "TrollHide 12"));
            string page = _game.Run("use");
            Assert.Contains("Stage: Mythic Promotion", page);
            Assert.Contains("Mythic awakening complete.", page);
            // After the mythic stage nothing is left to awaken, so the Awaken button is shown
            // disabled.
            Assert.Contains("[ Awaken ] (disabled)", page);
        }

        [Fact]
        public void Reset_ConfirmsTakesLightAndCoinsByStageAndClearsTheClass()
        {
            Player player = _game.WithClass("Warrior");
            _game.Awaken(20, 5, "Troll", "Berserker", "HECS_WarriorAwakeningStone 2", "Bronze 5", "TrollHide 3");
            string confirm = _game.Run("use", "click Change Class");
            // At First Promotion the reset costs 2 Light of the God and 200 Coins; with none held,
            // the confirm button is disabled.
            foreach (string text in new[] { "RESET CLASS", "First Promotion reset", "Light of the God   0 / 2", "Coins   0 / 200", "[ Confirm Reset Class ] (disabled)" })
                Assert.Contains(text, confirm);
            // The trailing newline checks that no "(disabled)" marker follows the button once the
            // items are held.
            Assert.Contains("[ Confirm Reset Class ]\n", _game.Run("give HECS_LightOfTheGod 2", "give Coins 250", "screen"));
            string reset = _game.Run("click Confirm Reset Class");
            Assert.Contains("Class progression reset", reset);
            Assert.Contains("CHOOSE YOUR STARTING CLASS", reset);
            Assert.Equal(BaseClass.None, ClassManager.CurrentBaseClass);
            Assert.Equal(0, player.GetInventory().CountItems("Light of the God"));
            // The reset took the 2 Light and 200 of the 250 Coins, leaving 250 − 200 = 50.
            Assert.Equal(50, player.GetInventory().CountItems("Coins"));
        }

        [Fact]
        public void AwakeningAvailable_IsAnnouncedOnceTheLevelAllowsTheNextStage()
        {
            _game.WithClass("Warrior");
            ClassStage? announced = null;
            void Listener(PlayerClassData data, ClassStage stage) => announced = stage;
            // The event is static, so the listener is removed in finally to keep it from firing in
            // later tests even when an assertion fails.
            ClassEvents.AwakeningAvailable += Listener;
            try
            {
                // Waiting below the required level announces nothing; after level 20 the next wait
                // announces FirstPromotion both as text and through the event.
                Assert.DoesNotContain("is available", _game.Run("wait 1.1"));
                Assert.Contains("FirstPromotion is available for Warrior. Visit the Obvinia Class Altar to awaken.", _game.Run("level 20", "wait 1.1"));
                Assert.Equal(ClassStage.FirstPromotion, announced);
            }
            finally { ClassEvents.AwakeningAvailable -= Listener; }
        }
    }
}
