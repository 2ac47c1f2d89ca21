namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model
{
    /// <summary>
    /// Where a sheathing part is split vertically next to an opening (see
    /// SplitVerticallyNearOpeningTypeExtensions).
    /// </summary>
    public enum SplitVerticalyNearOpeningType
    {
        Invalid = -1,
        None,
        OnOpeningSide,
        OnNearestStud,
        OnNearestKing,
    }
}
