namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model
{
    /// <summary>
    /// How vertical split lines run at openings: through the whole part, or through it except at
    /// the openings (no lines from cripples and trimmers).
    /// </summary>
    public enum VerticalPartSplitThroughOpeningType
    {
        Throughout,
        ThroughtoutExecptOpening,
    }
}
