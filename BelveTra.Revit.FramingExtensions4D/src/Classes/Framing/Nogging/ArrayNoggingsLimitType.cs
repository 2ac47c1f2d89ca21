namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging
{
    /// <summary>
    /// How two nogging arrays share a bay: each array keeps its own nogging, or one nogging is
    /// placed at the middle of the frame.
    /// </summary>
    public enum ArrayNoggingsLimitType
    {
        OneFromArray1OneFromArray2,
        MiddleOfFrame
    }
}
