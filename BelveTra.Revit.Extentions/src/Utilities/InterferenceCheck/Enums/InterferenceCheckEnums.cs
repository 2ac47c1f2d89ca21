namespace BelveTra.Revit.Extentions.Utilities.InterferenceCheck.Enums
{
    /// <summary>The 3D shape a rule checks around an element (the Id of the rule grid's shape list).</summary>
    public enum SolidProfileShape
    {
        ElementSolid = 0,
        Prism = 1,
        Cilinder = 2,
        Sphere = 3,
        Halfsphere = 4,
    }

    /// <summary>How the checked family is placed (the Id of the rule grid's insert type list).</summary>
    public enum InsertFamilyType
    {
        Point = 0,
        Line = 1,
    }
}
