namespace BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration
{
    /// <summary>
    /// The direction a rule lays its elements out in; rule parameter "LayoutDirection" holds the
    /// integer value.
    /// </summary>
    public enum LayoutDirection
    {
        forward = 0,
        backward = 1,
        Left = forward,
        Right = backward,
        Clockwise = forward,
        CounterClockwise = backward,
        Reverse = backward,
    }
}
