namespace BelveTra.Revit.WPFStyles.Base
{
    /// <summary>
    /// An item moved between an available and a selected list; each list keeps its own highlight.
    /// </summary>
    public interface ISelectableItemBetweenAvailableAndSelected
    {
        bool IsSelected { get; set; }

        bool IsSelectedSelected { get; set; }
    }
}
