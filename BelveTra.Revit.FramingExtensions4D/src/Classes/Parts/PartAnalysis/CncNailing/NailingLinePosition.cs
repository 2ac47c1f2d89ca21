namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing
{
    /// <summary>
    /// How the position of a nailing line is known.
    /// </summary>
    public enum NailingLinePosition
    {
        None,
        Calculated,
        Unknown
    }
}
