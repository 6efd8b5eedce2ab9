/*
 * Drives the loaded mod through the shared HostGame by sending console-style commands and checking
 * the printed text. It covers startup logging and config sections, promotion-level validation, the
 * altar's build cost and refund, hover text, who may open the window, Escape handling and the
 * button click sound. Most tests start from _game.Fresh() so that earlier inventory and placed
 * altars do not leak in. Settings overrides are held in using blocks so they end with the block.
 */
using System.IO;
using ElteVik.Altar;
using ElteVik.Config;
using ElteVik.Core;
using ElteVik.Models;
using UnityEngine;
using Xunit;

namespace ElteVik.Tests
{
    /// <summary>
    /// The "Game" collection makes xUnit run these tests one after another rather than in parallel,
    /// because they all share the single HostGame.Instance and its static class state.
    /// </summary>
    [Collection("Game")]
    public sealed class AltarTests
    {
        private readonly HostGame _game = HostGame.Instance;

        [Fact]
        public void Start_LoadsThroughTheHostWritesEverySectionAndLogsTheLevels()
        {
            string output = _game.StartOutput;
            string config = Path.Combine(_game.Folder, "BepInEx", "config", "ElteVik.cfg");
            Assert.Contains("ElteVik 0.0.26 loading...", output);
            Assert.Contains("Config ready: " + config, output);
            Assert.Contains("Obvinia Class Altar 0.0.26 registered", output);
            Assert.Contains("ElteVik loaded. Awakening levels: First=20, Second=60, Mythic=90", output);
            Assert.DoesNotContain("[Error", output);
            string text = File.ReadAllText(config);
            foreach (string section in new[] { "[Class Progression]", "[Obvinia Class Altar]", "[Class Berserker]", "[Awakening Class Warlord]", "[Server Balance]", "[Awakening Trials]", "[Class Mastery]" })
                Assert.Contains(section, text);
        }

        [Fact]
        public void PromotionLevelsThatDoNotRiseAreInvalid()
        {
            // The defaults pass, but a second promotion level of 20, equal to the first, must
            // fail, so the levels have to rise strictly.
            Assert.True(ClassConfig.Validate());
            using (_game.Setting("Class Progression", "SecondPromotionLevel", "20"))
                Assert.False(ClassConfig.Validate());
        }

        [Fact]
        public void Altar_CostsItsConfiguredMaterialsFollowsChangesAndDropsThemWhenRemoved()
        {
            _game.Fresh();
            Assert.Contains("Missing materials for Obvinia Class Altar: Wood x1, Stone x1", _game.Run("build"));
            // Giving exactly the listed materials lets the build succeed, and the empty inventory
            // afterwards shows that the build consumed them.
            Assert.Contains("Built Obvinia Class Altar for Wood x1, Stone x1.", _game.Run("give Wood 1", "give Stone 1", "build"));
            Assert.Contains("Inventory is empty.", _game.Run("inv"));
            // The override changes the cost of builds made inside this block.
            using (_game.Setting("Obvinia Class Altar", "BuildRequirements", "Stone:3"))
                Assert.Contains("Built Obvinia Class Altar for Stone x3.", _game.Run("give Stone 3", "build"));
            // The removal refunds Stone x3 and no Wood, matching the Stone:3 cost paid for that
            // altar even though the override has ended by now.
            string removed = _game.Run("remove");
            Assert.Contains("Dropped on the ground: Stone x3", removed);
            Assert.DoesNotContain("Wood", removed);
        }

        [Fact]
        public void Hover_FollowsTheLanguageAndOnlyTheLocalPlayerOpensTheWindow()
        {
            Player local = _game.Fresh();
            _game.Run("give Wood 1", "give Stone 1", "build");
            Assert.Contains("Obvinia Class Altar\n[E] Interact with Class Altar", _game.Run("hover"));
            _game.Run("lang Vietnamese");
            Assert.Contains("Tương tác với Class Altar", _game.Run("hover"));
            // Restored so that later tests in the shared game see English text.
            _game.Run("lang English");

            var altar = _game.Session.Placed.GetComponent<ObviniaClassAltar>();
            Player remote = new GameObject("Remote").AddComponent<Player>();
            // A player that is not the local one cannot open the window, and neither can the local
            // player when the first flag is set.
            Assert.False(altar.Interact(remote, false, false));
            Assert.False(altar.Interact(local, true, false));
            // Destroyed so that the extra player does not stay in the shared scene for later
            // tests.
            Object.DestroyImmediate(remote.gameObject);
            Assert.Contains("CHOOSE YOUR STARTING CLASS", _game.Run("use"));
        }

        [Fact]
        public void Escape_ClosesTheWindowWithoutOpeningTheGameMenu()
        {
            _game.WithClass("Warrior");
            Assert.Contains("CURRENT CLASS", _game.Run("use"));
            // The first Escape only closes the class window; the game menu opens on the second
            // press and closes on the third.
            string closed = _game.Run("esc");
            Assert.Contains("(no window open)", closed);
            Assert.DoesNotContain("The game menu opened.", closed);
            Assert.Contains("The game menu opened.", _game.Run("esc"));
            Assert.Contains("The game menu closed.", _game.Run("esc"));
        }

        [Fact]
        public void AltarButtons_PlayTheirClickSoundOnce()
        {
            _game.Fresh();
            _game.Run("give Wood 1", "give Stone 1", "build", "use");
            // The counter is static and grows across tests, so the check compares against a
            // snapshot rather than a fixed number.
            int before = ButtonSfx.s_played;
            _game.Run("click Next >");
            Assert.Equal(before + 1, ButtonSfx.s_played);
            // Next only browses, so no base class gets chosen.
            Assert.Equal(BaseClass.None, ClassManager.CurrentBaseClass);
        }
    }
}
