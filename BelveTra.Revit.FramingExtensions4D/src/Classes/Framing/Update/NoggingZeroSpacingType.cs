namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// The side a member of a row with zero spacing is inserted to (OpeningUpdater.SetSpacingType).
    /// </summary>
    public enum NoggingZeroSpacingType
    {
        None,
        Left,
        Right
    }
}
