namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations
{
    /// <summary>
    /// The element group of a rule whose Category is -1, by the group numbers of the rules
    /// (DefaultMeasureConfigurationFactory): 3 hosted point-based details, 4 columns.
    /// </summary>
    public enum ElementGroupType
    {
        FaceBasedDetails = 1,
        PointBased = 2,
        PointBasedDetails = 3,
        PointAndHosted = 4,
        LinesAndCurvesBased = 6
    }
}
