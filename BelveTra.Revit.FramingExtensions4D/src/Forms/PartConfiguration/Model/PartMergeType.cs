namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model
{
    /// <summary>
    /// How sheathing parts are merged: not at all, or in which directions and order. Invalid
    /// marks settings saved before the merge type (then derived from TryToMergeParts: 0 or 1).
    /// </summary>
    public enum PartMergeType
    {
        Invalid = -1,
        Disabled = 0,
        HorizontalFirstVerticalSecond = 1,
        VerticalFirstHorizontalSecond = 2,
        HorizontallyOnly = 3,
        VerticallyOnly = 4
    }
}
