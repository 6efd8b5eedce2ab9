namespace ElteVik.Core;

using ElteVik.Models;
using static Skills.SkillType;

public static partial class ClassEquipmentSuitability
{
    /// <summary>
    /// The family picks the weapons and armor weight, as the attribute passives describe them;
    /// the branch, the hundreds digit of the id (0 for the base class), narrows or widens them.
    /// Unregistered ids, including None, have no profile.
    /// </summary>
    private static ClassEquipmentProfile BuildProfile(ClassId id)
    {
        var family = ClassRegistry.GetClass(id)?.RootClass ?? BaseClass.None;
        int branch = (int)id / 100 % 10;
        switch (family)
        {
            case BaseClass.Warrior:
                return branch == 3
                    ? Profile("One-handed sword, axe or mace with a shield", true, true, Swords, Axes, Clubs)
                    : Profile("Sword, axe, mace, polearm or spear", false, true, Swords, Axes, Clubs, Polearms, Spears);
            case BaseClass.Mage:
                return branch == 1 ? Profile("Elemental magic staff", false, false, ElementalMagic)
                    : branch == 2 ? Profile("Blood magic staff", false, false, BloodMagic)
                    : Profile("Elemental or blood magic staff", false, false, ElementalMagic, BloodMagic);
            case BaseClass.Hunter:
                return Profile("Bow or crossbow", false, false, Bows, Crossbows);
            case BaseClass.Rogue:
                return branch == 2 ? Profile("Knives or sword", false, false, Knives, Swords) : Profile("Knives", false, false, Knives);
            case BaseClass.Paladin:
                return branch == 3 ? Profile("Mace with a shield", true, true, Clubs) : Profile("Mace or club", false, true, Clubs);
            default:
                return null;
        }
    }

    private static ClassEquipmentProfile Profile(string weapons, bool shield, bool heavy, params Skills.SkillType[] skills)
        => new ClassEquipmentProfile { Weapons = weapons, RequiresShield = shield, HeavyArmor = heavy, Skills = skills };
}
