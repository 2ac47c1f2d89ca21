namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate
{
    /// <summary>
    /// Kind of Plate insert line (members as the framing code uses them).
    /// </summary>
    public enum PlateInsertLineType
    {
        LastConnectableBeamCenter,
        FirstBeamBottom
    }
}
