namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// Kind of a workshop view: the assembly views Revit creates (elevations, detail sections,
    /// 3D), the sheet, the schedules and legend, and the smart-tag view kinds of the framing views.
    /// </summary>
    public enum RevitAssemblyViewType
    {
        Invalid,
        ElevationTop,
        ElevationBottom,
        ElevationLeft,
        ElevationRight,
        ElevationFront,
        ElevationBack,
        DetailSectionA,
        DetailSectionABack,
        DetailSectionB,
        DetailSectionBRight,
        PlanDetail,
        PlanDetailUp,
        TreeDOrtho,
        Sheet,
        SingleCategorySchedule,
        ScheduleMaterialakeoff,
        SchedulePartList,
        Legend,
        PLAN,
        ELEVATION,
        SECTION,
        _3D,
        BALLON_VIEW,
        TOP_PLATE_SECTION,
        FLOOR_STRUCTURE_GENERAL,
        FLOOR_STRUCTURE_ELEVATION_2D,
        FLOOR_STRUCTURE_ELEVATION_3D,
        SECTIONS_ELEVATIONS_2D,
        SECTIONS_SECTION_2D,
        SECTIONS_PLAN_2D,
        EXTERNAL_STRUCTURE_PLAN_2D,
        INTERNAL_STRUCTURE_PLAN_2D,
        INTERNAL_STRUCTURE_ELEVATION_2D,
        INTERNAL_STRUCTURE_ELEVATION_3D,
        ROOF_PLAN_STRUCT_2D,
        ROOF_SECTION_VIEW_2D,
        PANELIZATION_3D_VIEW
    }
}
