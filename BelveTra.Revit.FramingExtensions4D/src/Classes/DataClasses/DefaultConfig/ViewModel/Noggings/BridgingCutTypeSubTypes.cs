namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    /// <summary>
    /// Kind of Bridging cut subs (members as the framing code uses them).
    /// </summary>
    public enum BridgingCutTypeSubTypes
    {
        BracingVertical,
        BracingNogging,
        OpeningElements,
        VerticalFreeNogging,
        VerticalSupportStud,
        PlateWithStuds,
        VerticalNogging
    }
}
