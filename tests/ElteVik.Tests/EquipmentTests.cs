/*
 * Checks how a class's equipment suitability changes combat and stats: hit damage by weapon and
 * Strength, critical chance, attack speed, armor buffs, per-piece penalties, per-class profiles
 * and role bonuses. It also covers the compendium text, server presets and per-class balance
 * settings. HostGame.Damage and HostGame.Stat read values back from the command output, and each
 * is compared to the product of the factors involved. Where damage is compared exactly, the base
 * critical chance is set to 0 so that a random critical hit cannot change the number.
 */
using System.Linq;
using ElteVik.Core;
using ElteVik.Models;
using Xunit;

namespace ElteVik.Tests
{
    /// <summary>
    /// Runs serially like the other test classes because the shared game and its class state are
    /// static.
    /// </summary>
    [Collection("Game")]
    public sealed class EquipmentTests
    {
        private readonly HostGame _game = HostGame.Instance;

        [Fact]
        public void Combat_ModifiesTheLocalPlayersHitsByWeaponAndAttribute()
        {
            using var crit = _game.Setting("Equipment Suitability", "BaseCritChancePercent", "0");
            _game.Fresh();
            // Without a class the iron sword hits for its plain 55, even with Strength 100, so
            // neither of the factors below applies.
            Assert.Equal(55.0, HostGame.Damage(_game.Run("give SwordIron 1", "equip SwordIron", "attr Strength 100", "hit Troll")), 2);
            _game.WithClass("Warrior");
            // As a Warrior with the same sword and Strength 100 the hit is 55 × 1.08 × 1.25 ≈
            // 74.25, where 1.25 matches Strength's +0.25% per point over 100 points.
            Assert.Equal(55.0 * 1.08 * 1.25, HostGame.Damage(_game.Run("give SwordIron 1", "equip SwordIron", "attr Strength 100", "hit Troll")), 1);
            // The bow is not a Warrior weapon, so it takes a 0.75 factor while the Strength factor
            // stays: 22 × 0.75 × 1.25 = 20.625.
            Assert.Equal(22.0 * 0.75 * 1.25, HostGame.Damage(_game.Run("give Bow 1", "equip Bow", "hit Troll")), 1);
            using (_game.Setting("Equipment Suitability", "PenaltiesEnabled", "false"))
                Assert.Equal(22.0 * 1.25, HostGame.Damage(_game.Run("hit Troll")), 1);
        }

        [Fact]
        public void CriticalHitsAndAttackSpeed_NeedTheSuitableWeapon()
        {
            Player player = _game.WithClass("Rogue");
            string knife = _game.Run("give KnifeFlint 1", "equip KnifeFlint", "stats");
            Assert.Equal(1.08, HostGame.Stat(knife, "Attack speed"), 3);
            // A Rogue has a 13% critical chance with knives and none with swords.
            Assert.Equal(0.13, ClassCriticalHitService.Chance(player, Skills.SkillType.Knives), 3);
            Assert.Equal(0.0, ClassCriticalHitService.Chance(player, Skills.SkillType.Swords), 3);
            var hit = new HitData { m_damage = new DamageTypes { m_slash = 10f }, m_skill = Skills.SkillType.Knives };
            // The last argument acts as the roll. 0.2 is above the 0.13 chance and misses; 0.1 is
            // below it and hits, raising the 10 slash damage to 15, a factor of 1.5.
            Assert.False(ClassCriticalHitService.Apply(player, hit, 0.2f));
            Assert.True(ClassCriticalHitService.Apply(player, hit, 0.1f));
            Assert.Equal(15.0, hit.GetTotalDamage(), 3);
            // Switching to the unsuitable sword drops attack speed from 1.08 to 0.9.
            Assert.Equal(0.9, HostGame.Stat(_game.Run("give SwordIron 1", "equip SwordIron", "stats"), "Attack speed"), 3);
        }

        [Fact]
        public void Stats_GiveBuffsForMatchingArmorAndPenaltiesPerMismatchedPiece()
        {
            _game.WithClass("Warrior");
            string matching = _game.Run("give ArmorIronChest 1", "give ArmorIronLegs 1", "equip ArmorIronChest", "equip ArmorIronLegs", "stats");
            // Matching iron chest and legs raise body armor by 10%, from the 46 seen with
            // suitability off to 50.6. They raise max health by 20, from 25 to 45, the same as the
            // Warrior health role bonus checked in the profile test.
            Assert.Equal(50.6, HostGame.Stat(matching, "Body armor"), 2);
            Assert.Equal(45.0, HostGame.Stat(matching, "Max health"), 2);
            Assert.Equal(65.0, HostGame.Stat(matching, "Max stamina"), 2);
            Assert.Equal(350.0, HostGame.Stat(matching, "Carry weight"), 2);
            Assert.Equal(1.1, HostGame.Stat(matching, "Health regen"), 3);
            Assert.Equal(0.85, HostGame.Stat(matching, "Eitr regen"), 3);

            // Replacing the iron legs with leather leaves one mismatched piece: armor × 0.9 and
            // movement 0.975. The health buff is gone because chest and legs no longer match.
            string onePiece = _game.Run("give ArmorLeatherLegs 1", "equip ArmorLeatherLegs", "stats");
            Assert.Equal(27.0 * 0.9, HostGame.Stat(onePiece, "Body armor"), 2);
            Assert.Equal(25.0, HostGame.Stat(onePiece, "Max health"), 2);
            Assert.Equal(0.975, HostGame.Stat(onePiece, "Movement speed"), 3);
            // With both pieces in leather, each mismatched piece costs 10% armor and 2.5%
            // movement: 8 × 0.8 = 6.4 and 1 − 2 × 0.025 = 0.95.
            string twoPieces = _game.Run("give ArmorLeatherChest 1", "equip ArmorLeatherChest", "stats");
            Assert.Equal(8.0 * 0.8, HostGame.Stat(twoPieces, "Body armor"), 2);
            Assert.Equal(0.95, HostGame.Stat(twoPieces, "Movement speed"), 3);

            using (_game.Setting("Equipment Suitability", "Enabled", "false"))
            {
                // Re-equipping the iron pieces with the feature off gives their plain 46 armor, 25
                // health and 1.0 eitr regen, the baselines for the matching-set values above.
                string off = _game.Run("equip ArmorIronChest", "equip ArmorIronLegs", "stats");
                Assert.Equal(46.0, HostGame.Stat(off, "Body armor"), 2);
                Assert.Equal(25.0, HostGame.Stat(off, "Max health"), 2);
                Assert.Equal(1.0, HostGame.Stat(off, "Eitr regen"), 3);
            }
        }

        [Fact]
        public void Profiles_FollowFamilyAndBranchAndBuffsGrowPerRank()
        {
            ClassEquipmentProfile protector = ClassEquipmentSuitability.GetProfile(ClassId.Protector);
            Assert.True(protector.HeavyArmor);
            // The boolean flips the answer for the same Protector and Swords, while bows do not
            // match even when it is true.
            Assert.False(ClassEquipmentSuitability.MatchesWeapon(protector, Skills.SkillType.Swords, false));
            Assert.True(ClassEquipmentSuitability.MatchesWeapon(protector, Skills.SkillType.Swords, true));
            Assert.False(ClassEquipmentSuitability.MatchesWeapon(protector, Skills.SkillType.Bows, true));
            Assert.False(ClassEquipmentSuitability.GetProfile(ClassId.Elementalist).HeavyArmor);
            Assert.Null(ClassEquipmentSuitability.GetProfile(ClassId.None));
            // The Warrior family's health bonus grows with rank: 20 at Warrior, 25 at Berserker
            // and 35 at Immortal.
            Assert.Equal(new[] { 20f, 25f, 35f }, new[] { ClassId.Warrior, ClassId.Berserker, ClassId.Immortal }
                .Select(id => ClassEquipmentRoleBonuses.Get(id).Health));
            // A scale of 0 removes the bonus entirely.
            using (_game.Setting("Equipment Suitability", "RoleBonusScale", "0"))
                Assert.Equal(0f, ClassEquipmentRoleBonuses.Get(ClassId.Immortal).Health);
        }

        [Fact]
        public void ClassEffects_AreListedInTheCompendium()
        {
            _game.Fresh();
            // With no class chosen, the compendium only points to the altar.
            Assert.Contains("No class effects. Choose a class at the Obvinia Class Altar.", _game.Run("compendium"));
            _game.WithClass("Warrior");
            string text = _game.Run("compendium");
            foreach (string line in new[] { "== Class Effects ==", "Warrior", "Awakening rank: Base", "Mastery 0/5", "Trial: 0/5 kills",
                "Weapon: None equipped", "Strength: +0.25% physical damage per point (40% cap)." })
                Assert.Contains(line, text);
        }

        [Fact]
        public void PresetsAndClassBalanceEntries_ChangeCostsTrialsXpAndModifiers()
        {
            // The Casual preset cuts the first-promotion cost to 1 stone, 3 Bronze and 2
            // TrollHide, against 2, 5 and 3 in the window tests. It also cuts the reset to 1 Light
            // and 100 Coins, the trial to 3 kills and the wrong-weapon penalty to 12.5%. One Troll
            // kill then gives 15 experience.
            using (_game.Setting("Server Balance", "Preset", "Casual"))
            {
                _game.WithClass("Warrior");
                Assert.Equal("HECS_WarriorAwakeningStone:1,Bronze:3,TrollHide:2", HostGame.Costs(Requirements.AwakeningRequirementService.GetRequirements(ClassStage.FirstPromotion, "warrior_berserker")));
                Assert.Equal("HECS_LightOfTheGod:1,Coins:100", HostGame.Costs(ClassRespecService.GetRequirements(ClassStage.FirstPromotion)));
                Assert.Equal(3, ClassProgressionTasks.TrialRequired(ClassStage.FirstPromotion));
                Assert.Equal(12.5f, ClassEquipmentPenalties.Get(ClassId.Warrior).WrongWeaponDamage);
                _game.Run("kill Troll");
                Assert.Equal(15, ClassProgressionTasks.Experience(ClassManager.Current));
            }
            using (_game.Setting("Equipment Suitability", "BaseCritChancePercent", "0"))
            using (_game.Setting("Class Warrior", "MatchingBuffs", "Health:50"))
            using (_game.Setting("Class Warrior", "WeaponDamagePercent", "20"))
            {
                _game.WithClass("Warrior");
                string stats = _game.Run("give ArmorIronChest 1", "give ArmorIronLegs 1", "give SwordIron 1", "equip ArmorIronChest", "equip ArmorIronLegs", "equip SwordIron", "stats");
                // The Health:50 entry replaces the default matching buff, so max health is 25 + 50
                // = 75.
                Assert.Equal(75.0, HostGame.Stat(stats, "Max health"), 2);
                // With WeaponDamagePercent 20 and no Strength set, the sword hit is 55 × 1.2 = 66.
                Assert.Equal(66.0, HostGame.Damage(_game.Run("hit Troll")), 1);
                string effects = _game.Run("use", "click Class Effects");
                Assert.Contains("Suitable weapon: +20% damage", effects);
                // The Class Effects page shows the overridden weapon and health values rather than
                // the defaults.
                Assert.Contains("Matching chest + legs: +10% armor, Health +50, Stamina +15", effects);
            }
        }

    }
}
