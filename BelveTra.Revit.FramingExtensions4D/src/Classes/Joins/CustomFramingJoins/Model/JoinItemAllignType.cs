namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model
{
    /// <summary>
    /// How an item of a custom join is placed against its neighbours (members as the framing code
    /// uses them).
    /// </summary>
    public enum JoinItemAllignType
    {
        None,
        JoinWithPrevious,
        AttachToPrevious,
        AttachToNext,
        FromMiddle,
        JoinCoreInside,
        JoinWithCoreOutside
    }
}
