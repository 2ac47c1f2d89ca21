namespace BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration
{
    /// <summary>
    /// How many elements a rule places along a run; rule parameter "LayoutRule" holds the integer
    /// value and "LayoutRuleValue" the number or distance.
    /// </summary>
    public enum LayoutRule
    {
        FixedDistance = 0,
        FixedNumber = 1,
        MinPartLength = 2,
        NumberOfParts = 3,
        FixedSpacing = FixedDistance,
        /// <summary>The in-wall rule's layout by count (its one-element fallback takes it).</summary>
        fixedSpacing = FixedNumber,
    }
}
