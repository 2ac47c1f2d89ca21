namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies
{
    /// <summary>
    /// The data context of the assembly category chooser; its view binds to nothing of it.
    /// </summary>
    public class AvailableCategoriesInModel
    {
    }
}
