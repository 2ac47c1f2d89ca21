namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.WallJoinAnalysis.LayerJoins
{
    /// <summary>
    /// Kind of Layer connection state (members as the framing code uses them).
    /// </summary>
    public enum LayerConnectionState
    {
        Connects,
        AlreadyOccupied
    }
}
