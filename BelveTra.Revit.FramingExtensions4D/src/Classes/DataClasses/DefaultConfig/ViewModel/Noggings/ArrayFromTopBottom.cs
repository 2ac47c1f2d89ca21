namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    /// <summary>
    /// Kind of Array from top bottom (members as the framing code uses them).
    /// </summary>
    public enum ArrayFromTopBottom
    {
        None,
        FromBottom,
        FromTop,
        FromHigherElementInPairFromTop,
        FromHigherElementInPairFromBottom,
        FromMiddle,
        FromTopCenter,
        FromBottomCenter,
        FromAbove
    }
}
