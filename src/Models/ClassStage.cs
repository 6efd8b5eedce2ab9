namespace ElteVik.Models;

/// <summary>
/// Tier order; its numeric value is one more than the last digit of a promoted ClassId
/// (Berserker 1100 is FirstPromotion).
/// </summary>
public enum ClassStage
{
    Base = 0,
    FirstPromotion = 1,
    SecondPromotion = 2,
    MythicPromotion = 3
}
