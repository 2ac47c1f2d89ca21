namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins
{
    /// <summary>
    /// How opening trimmer lines are calculated; RealInFrame keeps them to the real frame.
    /// </summary>
    public enum LinesCalculationMode
    {
        RealInFrame
    }
}
