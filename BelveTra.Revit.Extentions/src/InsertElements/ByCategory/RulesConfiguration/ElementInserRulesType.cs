/*
 * Lists the rule kinds a rules configuration item can choose from. No member has an explicit
 * value, so each member's number is its position in the list.
 */
namespace BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration
{
    /// <summary>
    /// The placement rule a rules configuration item runs for its family type.
    /// </summary>
    public enum ElementInserRulesType
    {
        /// <summary>
        /// Numbers run from 0 here to 18 for the last member. Any stored number depends on this
        /// order, so adding or reordering members changes what stored values mean.
        /// </summary>
        ElementsInWall,
        ElementsUnderWindow,
        UnderWindowsPower,
        RoomBoundary,
        RoomBoundaryCustom,
        LightSwitch,
        Plintus,
        FaceLocationPoint,
        FaceLocationPointIBySelection,
        LineFaceIntersection,
        Hosted,
        ColumnConnection,
        FaceLocationPointFace,
        FaceLocationPointTopFace,
        FaceLocationPointPlus50mm,
        FaceLocationPointMinus50mm,
        FaceLocationPointHorizontalMinus50mm,
        FaceLocationCurve,
        FaceLocationCurveSplit,
    }
}
