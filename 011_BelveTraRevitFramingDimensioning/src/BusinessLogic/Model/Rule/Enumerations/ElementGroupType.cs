namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations
{
    public enum ElementGroupType
    {
        FaceBasedDetails = 1,
        PointBased = 2,
        PointAndHosted = 3,
        LinesAndCurvesBased = 6,
        PointBasedDetails = 11
    }
}
