namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid
{
    /// <summary>Kind of a virtual grid, as read from the grid family by VirtualGridTypeUtilities.</summary>
    public enum VirtualGridType
    {
        Supply,
        Return,
        Sprinkler
    }
}
