namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.CustomViews
{
    /// <summary>
    /// Kind of workshop view being made: a view of a Revit assembly, or a free section view of
    /// elements that are not in one.
    /// </summary>
    public enum WorkshopViewType
    {
        AssemblyView,
        FreeSectionView
    }
}
