/*
 * Plain data types for class definitions and progression paths; a path holds one class id per
 * stage and returns the id for a requested stage.
 */
namespace ElteVik.Models
{
    /// <summary>Static data describing a class.</summary>
    public sealed class ClassDefinition
    {
        public ClassId Id { get; set; }
        public BaseClass RootClass { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// Derived from RootClass only; a family outside the five listed gives an empty string.
        /// </summary>
        public string ColorHex => RootClass switch
        {
            BaseClass.Warrior => "#C82020",
            BaseClass.Mage => "#2060C8",
            BaseClass.Hunter => "#20C840",
            BaseClass.Rogue => "#8020C8",
            BaseClass.Paladin => "#E5B823",
            _ => string.Empty
        };
        public ClassStage Stage { get; set; }
        public ClassId? PreviousClass { get; set; }
    }

    public sealed class ClassProgressionPath
    {
        public string Id { get; set; } = string.Empty;
        public BaseClass RootClass { get; set; }
        public ClassId BaseClassId { get; set; }
        public ClassId FirstPromotionClass { get; set; }
        public ClassId SecondPromotionClass { get; set; }
        public ClassId MythicPromotionClass { get; set; }
        /// <summary>
        /// Prints the path as its Id string, which is empty until set.
        /// </summary>
        public override string ToString() => Id;

        /// <summary>
        /// Stages outside the four listed map to ClassId.None, so callers get None rather than an
        /// exception for an unknown stage.
        /// </summary>
        public ClassId GetClassForStage(ClassStage stage) => stage switch
        {
            ClassStage.Base => BaseClassId,
            ClassStage.FirstPromotion => FirstPromotionClass,
            ClassStage.SecondPromotion => SecondPromotionClass,
            ClassStage.MythicPromotion => MythicPromotionClass,
            _ => ClassId.None
        };
    }
}
