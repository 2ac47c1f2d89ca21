/*
 * Chooses the measurement strategy for dimensioning from a main element to a near element.
 * PickStrategy works out which side of the near element to measure and passes it, with a
 * horizontal view type, to the supplied strategy factory. The side comes from fixed lookup tables
 * keyed by the side recorded for the main element and by the near element's built-in category,
 * depending on the nearest-side setting. When no table entry applies, the recorded side is passed
 * through unchanged.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Strategy;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.NearestElement
{
    public class NearestSideStrategyPicker {

        public IMeasurementStrategy PickStrategy(MeasureAndSide nearToMainElement, NearestElementMeasurementDetails settings, NearestElementMeasurementStrategyFactory strategyFactory) {

            var actualSide = PickSimpleSide(nearToMainElement, settings);

            // The view type is always Horizontal, whatever the input.
            var actualView = ElementViewType.Horizontal;

            return strategyFactory.Create(actualView, settings, actualSide);
        }

        /// <summary>
        /// Example: in NearestSide mode, a recorded side of Left gives Right for a near wall and
        /// LocationLine for a near grid. A recorded side other than Left or Right, or a category
        /// missing from the tables, falls back to the recorded side.
        /// </summary>
        private MeasureSide PickSimpleSide(MeasureAndSide nearToMainElement, NearestElementMeasurementDetails settings) {
            // The category is taken from the near element of the pair, not from the main element.
            var nearCat = BelveTra.ElementUtils.CategoryUtils.GetBuiltInCategory( nearToMainElement.Measure.Element.Instance.Category.Id);

            if (settings.MeasureNearestSide == SearchForNearestSide.NearestSide) {
                // Both keys are checked, so a side or a category missing from the map falls
                // through to the fallback instead of throwing.
                if (nearestSideMap.ContainsKey(nearToMainElement.SimpleSide) && nearestSideMap[nearToMainElement.SimpleSide].ContainsKey(nearCat)) {
                    return nearestSideMap[nearToMainElement.SimpleSide][nearCat];
                }
            }
            else if (settings.MeasureNearestSide == SearchForNearestSide.Center) {
                if (_hellper[SearchForNearestSide.Center].ContainsKey(nearCat)) {
                    return _hellper[SearchForNearestSide.Center][nearCat];
                }
            }

            return nearToMainElement.SimpleSide;
        }

        /// <summary>
        /// Indexed by the nearest-side setting, then by category; under both settings every listed
        /// category maps to LocationLine.
        /// </summary>
        private Dictionary<SearchForNearestSide, Dictionary<BuiltInCategory, MeasureSide> > _hellper = new Dictionary<SearchForNearestSide, Dictionary<BuiltInCategory, MeasureSide>>() {
            {SearchForNearestSide.Center, new Dictionary<BuiltInCategory, MeasureSide>(){
                { BuiltInCategory.OST_Walls,          MeasureSide.LocationLine},
                { BuiltInCategory.OST_Floors,         MeasureSide.LocationLine},
                { BuiltInCategory.OST_Ceilings,       MeasureSide.LocationLine},
                { BuiltInCategory.OST_Roofs,          MeasureSide.LocationLine},
                { BuiltInCategory.OST_Parts,          MeasureSide.LocationLine},
                { BuiltInCategory.OST_StructuralFraming,   MeasureSide.LocationLine},
                { BuiltInCategory.OST_StructuralColumns,   MeasureSide.LocationLine},
                { BuiltInCategory.OST_Levels,   MeasureSide.LocationLine},
                { BuiltInCategory.OST_Grids,   MeasureSide.LocationLine}
            } },
            {SearchForNearestSide.NearestSide, new Dictionary<BuiltInCategory, MeasureSide>(){
                { BuiltInCategory.OST_Walls,          MeasureSide.LocationLine},
                { BuiltInCategory.OST_Floors,         MeasureSide.LocationLine},
                { BuiltInCategory.OST_Ceilings,       MeasureSide.LocationLine},
                { BuiltInCategory.OST_Roofs,          MeasureSide.LocationLine},
                { BuiltInCategory.OST_Parts,          MeasureSide.LocationLine},
                { BuiltInCategory.OST_StructuralFraming,   MeasureSide.LocationLine},
                { BuiltInCategory.OST_StructuralColumns,   MeasureSide.LocationLine},
                { BuiltInCategory.OST_Levels,   MeasureSide.LocationLine},
                { BuiltInCategory.OST_Grids,   MeasureSide.LocationLine}
        } } };
        /// <summary>
        /// Maps a recorded Left to Right and a recorded Right to Left for walls, floors, ceilings,
        /// roofs, parts, structural framing and columns; levels and grids map to LocationLine from
        /// either side.
        /// </summary>
        private Dictionary<MeasureSide, Dictionary<BuiltInCategory, MeasureSide>> nearestSideMap = new Dictionary<MeasureSide, Dictionary<BuiltInCategory, MeasureSide>>(){
            { MeasureSide.Left, new Dictionary< BuiltInCategory, MeasureSide>(){
                { BuiltInCategory.OST_Walls,          MeasureSide.Right},
                { BuiltInCategory.OST_Floors,         MeasureSide.Right},
                { BuiltInCategory.OST_Ceilings,       MeasureSide.Right},
                { BuiltInCategory.OST_Roofs,          MeasureSide.Right},
                { BuiltInCategory.OST_Parts,          MeasureSide.Right},
                { BuiltInCategory.OST_StructuralFraming,   MeasureSide.Right},
                { BuiltInCategory.OST_StructuralColumns,   MeasureSide.Right},
                { BuiltInCategory.OST_Levels,   MeasureSide.LocationLine},
                { BuiltInCategory.OST_Grids,   MeasureSide.LocationLine},
        } },
            { MeasureSide.Right, new Dictionary< BuiltInCategory, MeasureSide>(){
                { BuiltInCategory.OST_Walls,          MeasureSide.Left},
                { BuiltInCategory.OST_Floors,         MeasureSide.Left},
                { BuiltInCategory.OST_Ceilings,       MeasureSide.Left},
                { BuiltInCategory.OST_Roofs,          MeasureSide.Left},
                { BuiltInCategory.OST_Parts,          MeasureSide.Left},
                { BuiltInCategory.OST_StructuralFraming,   MeasureSide.Left},
                { BuiltInCategory.OST_StructuralColumns,   MeasureSide.Left},
                { BuiltInCategory.OST_Levels,   MeasureSide.LocationLine},
                { BuiltInCategory.OST_Grids,   MeasureSide.LocationLine},
        } }

        };
    }
}
