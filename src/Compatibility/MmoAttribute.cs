/*
 * Six attribute kinds, numbered implicitly from Strength zero to Special five.
 */
namespace ElteVik.Compatibility;

public enum MmoAttribute
{
    Strength,
    Agility,
    Intellect,
    Body,
    Vigour,
    Special
}
