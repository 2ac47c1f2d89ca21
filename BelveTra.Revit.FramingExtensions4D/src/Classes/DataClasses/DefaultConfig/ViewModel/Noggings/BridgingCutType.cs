namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    /// <summary>
    /// Which member cuts which where bridging meets other members.
    /// </summary>
    public enum BridgingCutType
    {
        None,
        BridgingElementCutsOtherElements,
        OtherElementsCutsBridgingElement
    }
}
