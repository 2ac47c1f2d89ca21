namespace BelveTra.Revit.SortAndCope.Classes
{
    /// <summary>
    /// Group of the angle at which a member meets a truss hub; NONE until one is given.
    /// </summary>
    public enum AngleGroup
    {
        NONE = 0
    }
}
