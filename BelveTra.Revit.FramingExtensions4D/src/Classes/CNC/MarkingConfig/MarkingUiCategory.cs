namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig
{
    /// <summary>
    /// Kind of elements a marking setting applies to.
    /// </summary>
    public enum MarkingUiCategory
    {
        HostFrame,
        StructuralFraming,
        StructuralFramingDetails,
        Parts
    }
}
