namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig
{
    /// <summary>
    /// Side of the wall the layout marking is written on.
    /// </summary>
    public enum LayoutMarkingSideEnum
    {
        Inner,
        Outer
    }
}
