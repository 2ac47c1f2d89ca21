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

    }
}
