/*
 * Base class families: None is zero, and the rest run from one to five.
 */
namespace ElteVik.Models;

public enum BaseClass
{
    None = 0,
    Warrior = 1,
    Mage = 2,
    Hunter = 3,
    Rogue = 4,
    Paladin = 5
}
