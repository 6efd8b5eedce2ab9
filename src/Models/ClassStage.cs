namespace ElteVik.Models;

/// <summary>
/// Tier order; its numeric value matches the last digit of a promoted ClassId.
/// </summary>
public enum ClassStage
{
    Base = 0,
    FirstPromotion = 1,
    SecondPromotion = 2,
    MythicPromotion = 3
}
