/*
 * Declares three enumerations used as option lists for sheet views: a filter by view kind or
 * discipline, and horizontal and vertical layout directions. Each member carries a LocalizationKey
 * attribute that gives a resource key and a default caption, with the third argument left empty.
 */
using BelveTra.Revit.WPFStyles.Attributes;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartViews.SheetConfig
{
    /// <summary>
    /// The class only holds the nested enums, so code refers to them through it, as in
    /// SmartViewSheetViewEnums.SheetViewFilterCategories.
    /// </summary>
    public class SmartViewSheetViewEnums
    {
        /// <summary>
        /// Values 1 to 12 name kinds of view, values 13 to 18 name disciplines, and All is 0.
        /// Because 0 is the default of any enum field, an unset filter means All. The explicit
        /// numbers keep each value fixed even if members are reordered.
        /// </summary>
        public enum SheetViewFilterCategories {
            [LocalizationKey("globalCaptionAll", "All.", "")]
            All = 0,
            [LocalizationKey("globalCaptionStructuralPlans", "StructuralPlans", "")]
            EngineeringPlan = 1,
            [LocalizationKey("globalCaptionFloorPlans", "FloorPlans", "")]
            FloorPlan = 2,
            [LocalizationKey("globalCaptionCeilingPlans", "CeilingPlans", "")]
            CeilingPlan = 3,
            [LocalizationKey("globalCaptionDetailViews", "DetailViews", "")]
            Detail = 4,
            [LocalizationKey("globalCaption3DViews", "ThreeDViews", "")]
            ThreeD = 5,
            [LocalizationKey("globalCaptionElevations", "Elevations", "")]
            Elevation = 6,
            [LocalizationKey("globalCaptionSections", "Sections", "")]
            Section = 7,
            [LocalizationKey("globalCaptionCallouts", "Callouts", "")]
            Callout = 8,
            [LocalizationKey("globalCaptionLegends", "Legends", "")]
            Legend = 9,
            [LocalizationKey("globalCaptionDraftingViews", "DraftingViews", "")]
            DraftingView = 10,
            [LocalizationKey("globalCaptionSchedules", "Schedules", "")]
            Schedule = 11,
            [LocalizationKey("globalCaptionAssemblyViews", "AssemblyViews", "")]
            AssemblyView = 12,
            [LocalizationKey("globalCaptionArchitectural", "Architectural", "")]
            Architectural = 13,
            [LocalizationKey("globalCaptionStructural", "Structural", "")]
            Structural = 14,
            [LocalizationKey("globalCaptionMechanical", "Mechanical", "")]
            Mechanical = 15,
            [LocalizationKey("globalCaptionElectrical", "Electrical", "")]
            Electrical = 16,
            [LocalizationKey("globalCaptionPlumbing", "Plumbing", "")]
            Plumbing = 17,
            [LocalizationKey("globalCaptionCoordination", "Coordination.", "")]
            Coordination = 18
        }

        /// <summary>
        /// LeftToRight is 0, so an unset horizontal rule runs left to right.
        /// </summary>
        public enum SheetViewLayoutRuleDirectionHorizontal
        {
            [LocalizationKey("globalCaptionLeftToRight", "LeftToRight.", "")]
            LeftToRight = 0,
            [LocalizationKey("globalCaptionRightToLeft", "RightToLeft.", "")]
            RightToLeft = 1
        }

        /// <summary>
        /// TopToBottom is 0, so an unset vertical rule runs top to bottom.
        /// </summary>
        public enum SheetViewLayoutRuleDirectionVertical
        {
            [LocalizationKey("globalCaptionTopToBottom", "TopToBottom.", "")]
            TopToBottom = 0,
            [LocalizationKey("globalCaptionBottomToTop", "BottomToTop.", "")]
            BottomToTop = 1
        }
    }
}
