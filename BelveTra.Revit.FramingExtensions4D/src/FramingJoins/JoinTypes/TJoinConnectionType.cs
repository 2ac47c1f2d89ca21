namespace BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes
{
    /// <summary>
    /// How the members of a T-join meet.
    /// </summary>
    public enum TJoinConnectionType
    {
        Simple,
        Cross
    }
}
