/*
 * Chooses the measurement strategy for an element from the side it is measured from and its
 * position in the view. The directions, view, optional line and section flag are fixed at
 * construction and handed to the strategies it creates. Create tests the sides in a fixed order
 * and returns the first match. It falls back to a model-line strategy or, when a view line exists,
 * to a view strategy built around that line.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Strategy
{
    public class ByDirectionMeasurementStrategyFactory : IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide>
    {
        /// <summary>
        /// These element-oriented directions are used only by the view strategy at the end of
        /// Create; every other strategy gets the view-based directions.
        /// </summary>
        private readonly XYZ _elementsRightDirection;
        private readonly XYZ _elementsUpDirection;
        private readonly XYZ _xDirectionByView;
        private readonly XYZ _yDirectionByView;
        private readonly Line _lineByView;
        private readonly View _view;
        /// <summary>
        /// Passed to most strategies; the rebar section cases use fixed values instead.
        /// </summary>
        private readonly bool _isSectionMeasurement;

        public ByDirectionMeasurementStrategyFactory(View view, XYZ elementsRightDirection, XYZ elementsUpDirection, XYZ xDirectionByView, XYZ yDirectionByView, Line lineByView, bool isSectionMeasurement)
        {
            _isSectionMeasurement = isSectionMeasurement;
            _view = view;
            _elementsRightDirection = elementsRightDirection;
            _elementsUpDirection = elementsUpDirection;
            _xDirectionByView = xDirectionByView;
            _yDirectionByView = yDirectionByView;
            _lineByView = lineByView;
        }

        /// <summary>
        /// A model-line strategy is built up front, and the location-line case and both fallbacks
        /// reuse it.
        /// </summary>
        public IMeasurementStrategy Create(ElementViewType elementPositionInView, MeasurementDetailsBase measurementDetails, MeasureSide measureFromSide)
        {
            IMeasurementStrategy measurementStrategy = new ModelLineMeasurementStrategy(_xDirectionByView, _yDirectionByView,
              _view, false, _isSectionMeasurement);
            // Sides are tested in order and the first match wins. This rebar check and the next
            // five use HasFlag, so a combined value such as RebarCenter plus LocationLine gets a
            // rebar strategy. Parallel-section and section positions get centre-line strategies
            // with their own fixed section flags, false and true; other positions use the
            // factory's flag.
            if (measureFromSide.HasFlag(MeasureSide.RebarCenter))
            {
                if (elementPositionInView == ElementViewType.ParallelSection)
                {
                    return new RebarParallelSectionCenterLineMeasurementStrategy(_xDirectionByView, _yDirectionByView, _view, false, false);
                }
                else if (elementPositionInView == ElementViewType.Section)
                {
                    return new RebarSectionCenterLineMeasurementStrategy(_xDirectionByView, _yDirectionByView, _view, false, true);
                }
                return new RebarMeasurementStrategy(_xDirectionByView, _yDirectionByView, _view, false, _isSectionMeasurement);

            }
            else if (measureFromSide.HasFlag(MeasureSide.LocationLine))
            {
                // The location line reuses the model-line strategy built above.
                return measurementStrategy;
            }
            else if (measureFromSide.HasFlag(MeasureSide.ReferenceLines))
            {
                return new AllLinesPerpendicularToMeasureDirectionExceptPerpendicularToViewAndReferencePlanes(_xDirectionByView, _yDirectionByView,
                  _view, false, _isSectionMeasurement);
            }
            else if (measureFromSide.HasFlag(MeasureSide.MostOutsideReferencePlanes))
            {
                return new MostDistantReferencePlanesMeasurementStrategy(_xDirectionByView, _yDirectionByView, _view, false, _isSectionMeasurement);
            }
            else if (measureFromSide.HasFlag(MeasureSide.CenterReferencePlanes))
            {
                return new CenterReferencePlaneMeasurementStrategy(_xDirectionByView, _yDirectionByView, _view, false, _isSectionMeasurement);
            }
            else if (measureFromSide.HasFlag(MeasureSide.SdimReferencePlane))
            {
                return new SdimReferencePlaneMeasurementStrategy(measurementDetails?.GetReferencePlaneAllowedNames(), _xDirectionByView, _yDirectionByView, _view, false, _isSectionMeasurement);
            }
            else if (measureFromSide == MeasureSide.LeftReferencePlane)
            {
                // From here on, the four single reference plane sides are compared by equality, so
                // they match only when no other flag is set.
                return new LeftReferencePlaneMeasurementStrategy(_xDirectionByView, _yDirectionByView, _view, false, _isSectionMeasurement);
            }
            else if (measureFromSide == MeasureSide.RightReferencePlane)
            {
                return new RightReferencePlaneMeasurementStrategy(_xDirectionByView, _yDirectionByView, _view, false, _isSectionMeasurement);
            }
            else if (measureFromSide == MeasureSide.TopReferencePlane)
            {
                return new TopReferencePlaneMeasurementStrategy(_xDirectionByView, _yDirectionByView, _view, false, _isSectionMeasurement);
            }
            else if (measureFromSide == MeasureSide.BottomReferencePlane)
            {
                return new BottomReferencePlaneMeasurementStrategy(_xDirectionByView, _yDirectionByView, _view, false, _isSectionMeasurement);
            }
            // Without a view line, the model-line strategy is returned. With one,
            // ViewMeasurmentStrategy receives the side, the element's right and up directions, the
            // view X direction, the line and the model-line strategy.
            if (_lineByView is null)
            {
                return measurementStrategy;
            }
            return new ViewMeasurmentStrategy(measureFromSide, _view, _elementsRightDirection, _elementsUpDirection, _xDirectionByView, _lineByView, measurementStrategy);
        }
    }
}
