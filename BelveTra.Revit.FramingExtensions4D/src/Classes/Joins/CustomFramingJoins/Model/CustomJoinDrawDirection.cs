namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model
{
    /// <summary>
    /// The way the items of a custom joint are laid out: left to right, right to left, or as the
    /// left or right side of an opening.
    /// </summary>
    public enum CustomJoinDrawDirection
    {
        LeftToRight,
        RightToLeft,
        Left,
        Right
    }
}
