namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model
{
    /// <summary>
    /// Kind of Join item possition (members as the framing code uses them).
    /// </summary>
    public enum JoinItemPossition
    {
        Undefined,
        Standart,
        ExternalSide1,
        Center,
        InternalSide1,
        ConnectedLayerOppositeSideCenter,
        InternalSide2,
        CenterSide1,
        CenterSide2,
        ExternalSide2,
        OnCenter
    }
}
