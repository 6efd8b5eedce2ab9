/*
 * Three balance levels, numbered implicitly as Casual zero, Standard one and Hardcore two.
 */
namespace ElteVik.Config;

public enum ServerBalancePreset
{
    Casual,
    Standard,
    Hardcore
}
