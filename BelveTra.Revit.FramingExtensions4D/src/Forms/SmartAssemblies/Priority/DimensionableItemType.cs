namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.Priority;

/// <summary>
/// The kinds of items the dimensioning of a smart assembly orders by priority; stored by name
/// (PriorityItem parses its item's text).
/// </summary>
public enum DimensionableItemType
{
    TotalDimenison,
    Openings,
    ClosedLoopHoles,
    HostedElements,
    HostedSteelElements,
    Rebar,
    SmartDimensions
}
