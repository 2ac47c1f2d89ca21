namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar.Helpper
{
    /// <summary>
    /// What laid a bar set: a single rebar, area or path reinforcement, or a rebar container.
    /// </summary>
    public enum RebarSystemType
    {
        Rebar,
        RebarInSystemArea,
        RebarInSystemPath,
        RebarContainer
    }
}
