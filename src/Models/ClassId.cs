/*
 * Each class and promotion is one integer. The thousands digit matches the BaseClass value, the
 * hundreds digit picks a branch from one to three, and the last digit is the tier within that
 * branch. For example, Archmage 2101 is Mage, branch one, tier one.
 */
namespace ElteVik.Models;

public enum ClassId
{
    None = 0,

    /// <summary>
    /// Base entries end in 000, and each branch head ends in 00, such as Berserker 1100.
    /// </summary>
    Warrior = 1000,
    Berserker = 1100,
    Warlord = 1101,
    Immortal = 1102,
    Gladiator = 1200,
    Champion = 1201,
    Conqueror = 1202,
    Protector = 1300,
    Guardian = 1301,
    Aegis = 1302,

    Mage = 2000,
    Elementalist = 2100,
    Archmage = 2101,
    Arcanist = 2102,
    Warlock = 2200,
    Occultist = 2201,
    AbyssLord = 2202,
    Sorcerer = 2300,
    HighSorcerer = 2301,
    AstralSage = 2302,

    Hunter = 3000,
    Ranger = 3100,
    Pathfinder = 3101,
    Windrunner = 3102,
    Beastmaster = 3200,
    BeastLord = 3201,
    PrimalKing = 3202,
    Marksman = 3300,
    Sharpshooter = 3301,
    Deadeye = 3302,

    Rogue = 4000,
    Assassin = 4100,
    Shadowblade = 4101,
    NightReaper = 4102,
    Duelist = 4200,
    Blademaster = 4201,
    SwordSaint = 4202,
    Trickster = 4300,
    Phantom = 4301,
    VoidWalker = 4302,

    Paladin = 5000,
    Templar = 5100,
    Crusader = 5101,
    DivineKnight = 5102,
    Inquisitor = 5200,
    Justicar = 5201,
    Arbiter = 5202,
    ClericKnight = 5300,
    Saint = 5301,
    Seraph = 5302
}
