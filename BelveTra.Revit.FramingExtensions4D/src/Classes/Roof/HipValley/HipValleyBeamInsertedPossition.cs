namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    /// <summary>
    /// Where a hip, valley or ridge beam is placed on its roof edge: one beam in the middle, or one of a pair on either side.
    /// </summary>
    public enum HipValleyBeamInsertedPossition
    {
        SingleCenter,
        MultipleLeft,
        MultipleRight,
        ReplaceMeOrIfMultipleAlongHidden
    }
}
