namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model
{
    /// <summary>
    /// Kind of Join item rotated position (members as the framing code uses them).
    /// </summary>
    public enum JoinItemRotatedPositionType
    {
        None,
        Internal,
        OppositeSideOfConnectedWall,
        ExternalOutside,
        Center,
        External,
        OutsideNearConnectedWall,
        AutomaticDepthByJoining,
        InternalOutside,
        Automatic,
        CenterExternal,
        CenterInternal,
        TopLeft,
        OnCenter
    }
}
