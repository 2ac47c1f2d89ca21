using Autodesk.Revit.DB;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// Groups of workshop view kinds: schedules, and the detail sections Revit creates for an
    /// assembly (section A, section B, horizontal plan detail), each with its reversed variant.
    /// </summary>
    public static partial class AssemblyViewTypeUtiltes
    {
        public static bool IsSchedule(RevitAssemblyViewType viewType)
        {
            return viewType == RevitAssemblyViewType.SingleCategorySchedule
                || viewType == RevitAssemblyViewType.ScheduleMaterialakeoff
                || viewType == RevitAssemblyViewType.SchedulePartList;
        }

        public static bool IsDetailSectionA(this RevitAssemblyViewType viewType)
        {
            return viewType == RevitAssemblyViewType.DetailSectionA || viewType == RevitAssemblyViewType.DetailSectionABack;
        }

        public static bool IsDetailSectionB(this RevitAssemblyViewType viewType)
        {
            return viewType == RevitAssemblyViewType.DetailSectionB || viewType == RevitAssemblyViewType.DetailSectionBRight;
        }

        public static bool IsPlanDetail(this RevitAssemblyViewType viewType)
        {
            return viewType == RevitAssemblyViewType.PlanDetail || viewType == RevitAssemblyViewType.PlanDetailUp;
        }

        /// <summary>A detail section of the assembly (A, B or plan detail), as opposed to its elevations, 3D and sheet.</summary>
        public static bool IsSectionView(this RevitAssemblyViewType viewType)
        {
            return IsDetailSectionA(viewType) || IsDetailSectionB(viewType) || IsPlanDetail(viewType);
        }

        /// <summary>The reversed variant of a detail section (made by flipping it): section A from the back, B from the right, the plan detail from below.</summary>
        public static bool IsFlipableSection(RevitAssemblyViewType viewType)
        {
            return viewType == RevitAssemblyViewType.DetailSectionABack || viewType == RevitAssemblyViewType.DetailSectionBRight || viewType == RevitAssemblyViewType.PlanDetailUp;
        }

        /// <summary>Looks at the top or bottom of the element.</summary>
        public static bool IsTopBasedView(this RevitAssemblyViewType viewType)
        {
            return viewType == RevitAssemblyViewType.ElevationTop || viewType == RevitAssemblyViewType.PlanDetail
                || viewType == RevitAssemblyViewType.ElevationBottom || viewType == RevitAssemblyViewType.PlanDetailUp;
        }

        /// <summary>
        /// The crop box axes (right, up, view direction) of a view of the given kind made for an
        /// assembly whose axes are the given transform (the same turns as the free views' sides).
        /// </summary>
        public static Transform FromAssemblyTransformToView(RevitAssemblyViewType viewType, Transform assemblyTransform)
        {
            switch (viewType)
            {
                case RevitAssemblyViewType.ElevationBack:
                case RevitAssemblyViewType.DetailSectionABack:
                    return TransformUtils.FromGizmoToBackView(assemblyTransform);
                case RevitAssemblyViewType.PlanDetail:
                case RevitAssemblyViewType.ElevationTop:
                    return TransformUtils.FromGizmoToTopView(assemblyTransform);
                case RevitAssemblyViewType.ElevationBottom:
                case RevitAssemblyViewType.PlanDetailUp:
                    return TransformUtils.FromGizmoToBottomView(assemblyTransform);
                case RevitAssemblyViewType.ElevationLeft:
                case RevitAssemblyViewType.DetailSectionBRight:
                    return TransformUtils.FromGizmoToLeftView(assemblyTransform);
                case RevitAssemblyViewType.DetailSectionB:
                case RevitAssemblyViewType.ElevationRight:
                    return TransformUtils.FromGizmoToRightView(assemblyTransform);
                default:
                    return TransformUtils.FromGizmoToFrontView(assemblyTransform);
            }
        }

    }
}
