namespace BelveTra.Revit.Extentions.InsertElements.InsertElements
{
    /// <summary>
    /// Where the placed points sit on a run or span; rule parameter "Justification" holds the
    /// integer value.
    /// </summary>
    public enum Justification
    {
        Start = 0,
        Center = 1,
        End = 2,
        Left = Start,
        Right = End,
        Even = 5,
        CenterInside = 6,
    }
}
