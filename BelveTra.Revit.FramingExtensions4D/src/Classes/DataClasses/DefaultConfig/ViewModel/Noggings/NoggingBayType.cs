namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    /// <summary>
    /// Kind of Nogging bay (members as the framing code uses them).
    /// </summary>
    public enum NoggingBayType
    {
        SplitAtDouble,
        Long,
        Short
    }
}
