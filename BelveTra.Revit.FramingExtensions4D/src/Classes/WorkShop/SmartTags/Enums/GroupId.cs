namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums
{
    /// <summary>
    /// Element group of a rule whose Category is -1 (the group numbers of the measure rules).
    /// </summary>
    public enum GroupId
    {
        PointBasedFaceBased = 1,
        PointBased = 2,
        PointBasedHosted = 3,
        ColumnBased = 4,
        FamilyBased = 5,
        LineBased = 6
    }
}
