namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    /// <summary>
    /// Direction in which the external/internal offset of a nogging row is measured: along the host normal or vertically.
    /// </summary>
    public enum ExternalInternalType
    {
        ByHostNormal,
        Vertically
    }
}
