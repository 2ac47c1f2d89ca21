/*
 * Holds the settings for dimensioning an element against nearby elements, adding to the shared
 * measurement options a side, a search direction, categories, view types and a search distance.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using System.Windows.Documents;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    public class NearestElementMeasurementDetails : MeasurementDetailsBase
    {
        public MeasureSide NearestMeasureSide { get; set; }

        public SearchForNearestSide MeasureNearestSide;
        public SearchForNearestDirection SearchForForNearestSide;
        /// <summary>
        /// Starts as an empty list rather than null, so categories can be added without creating
        /// the list first.
        /// </summary>
        public List<BuiltInCategory> SearchForNearCategories { get; set; } = new List<BuiltInCategory>();
        /// <summary>
        /// This and SearchForNearestViewType are public fields, not properties, and both start as
        /// Horizontal.
        /// </summary>
        public ElementViewType MeasureElementViewType = ElementViewType.Horizontal;
        public ElementViewType SearchForNearestViewType = ElementViewType.Horizontal;
        public double SearchingDistance { get; set; } = 1.0;

        /// <summary>
        /// Overrides the base defaults (Left and Bottom). Nearest-element dimensions sit left of
        /// and above the measured element.
        /// </summary>
        public NearestElementMeasurementDetails()
        {
            VerticalDimensionSide = HorizontalDirection.LeftByMeasure;
            HorizontalDimensionSide = VerticalDirection.TopByMeasure;
            // Matches the Left default that the base constructor gives MeasurementsSide.
            NearestMeasureSide = MeasureSide.Left;
        }
    }
}
