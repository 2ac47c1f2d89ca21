namespace BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening
{
    /// <summary>
    /// Span of an opening trimmer stud: from which member to which.
    /// </summary>
    public enum TrimmerType
    {
        BottomFrameToHeader,
        BottomFrameToSill,
        BottomFrameToTopFrame,
        SillToHeader,
        SillToSplittedHeader,
        SillToTopFrame,
        SplittedSillToHeader,
        SplittedSillToSplittedHeader,
        HeaderToTopFrame
    }
}
