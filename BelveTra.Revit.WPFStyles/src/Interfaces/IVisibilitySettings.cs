namespace BelveTra.Revit.WPFStyles.Interfaces
{
    /// <summary>
    /// Settings that decide what an item-selection view shows; its callers only hold it.
    /// </summary>
    public interface IVisibilitySettings
    {
    }
}
