namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.PartIntersections
{
    /// <summary>
    /// Which split wins where horizontal and vertical part splits cross.
    /// </summary>
    public enum SplitPartPriorityMode
    {
        Invalid,
        PrioritizeHorizontal,
        PrioritizeVertical
    }
}
