namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical
{
    /// <summary>
    /// Run-time preassembly data of additional vertical members (not saved).
    /// </summary>
    public class PreasembledInfo
    {
    }
}
