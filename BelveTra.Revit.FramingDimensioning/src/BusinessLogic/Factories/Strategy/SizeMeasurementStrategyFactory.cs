/*
 * Chooses the strategy that measures an element's own size along the given right and up
 * directions. Rebar and reference plane sides are matched first; the rule then decides between
 * point-face strategies and a length strategy for every other side.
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
    public class SizeMeasurementStrategyFactory : IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide>
    {

        /// <summary>
        /// Only its IsPointFaceBasedRule answer is used, and only after the rebar and reference
        /// plane checks.
        /// </summary>
        readonly MeasureRule _rule;
        readonly XYZ _rightDirection, _upDirection;

        public SizeMeasurementStrategyFactory(MeasureRule rule, XYZ rightDirection, XYZ upDirection)
        {
            _rule = rule;
            _rightDirection = rightDirection;
            _upDirection = upDirection;
        }

        /// <summary>
        /// The position in view is not consulted here.
        /// </summary>
        public IMeasurementStrategy Create(ElementViewType elementPositionInView, MeasurementDetailsBase measurementDetails, MeasureSide measureFromSide)
        {
            // Every test compares the side by equality, so a value with combined flags skips these
            // branches and reaches the rule-based part. Each strategy created here receives null
            // as its view and false for both trailing flags.
            if (measureFromSide == MeasureSide.RebarCenter)
            {
                return new RebarMeasurementStrategy(_rightDirection, _upDirection, null, false, false);
            }
            else if (measureFromSide == MeasureSide.MostOutsideReferencePlanes)
            {
                return new MostDistantReferencePlanesMeasurementStrategy(_rightDirection, _upDirection, null, false, false);
            }
            else if (measureFromSide == MeasureSide.CenterReferencePlanes)
            {
                return new CenterReferencePlaneMeasurementStrategy(_rightDirection, _upDirection, null, false, false);
            }
            else if (measureFromSide == MeasureSide.SdimReferencePlane)
            {
                // Allowed reference plane names come from the details; when the details are null,
                // null is passed on.
                return new SdimReferencePlaneMeasurementStrategy(measurementDetails?.GetReferencePlaneAllowedNames(), _rightDirection, _upDirection, null, false, false);
            }
            else if (measureFromSide == MeasureSide.LeftReferencePlane)
            {
                return new LeftReferencePlaneMeasurementStrategy(_rightDirection, _upDirection, null, false, false);
            }
            else if (measureFromSide == MeasureSide.RightReferencePlane)
            {
                return new RightReferencePlaneMeasurementStrategy(_rightDirection, _upDirection, null, false, false);
            }
            else if (measureFromSide == MeasureSide.TopReferencePlane)
            {
                return new TopReferencePlaneMeasurementStrategy(_rightDirection, _upDirection, null, false, false);
            }
            else if (measureFromSide == MeasureSide.BottomReferencePlane)
            {
                return new BottomReferencePlaneMeasurementStrategy(_rightDirection, _upDirection, null, false, false);
            }
            // For point-face rules, ReferenceLines gives the all-lines strategy, LocationLine the
            // model-line strategy, and any other side a width strategy for that side.
            bool isPointFaceRule = _rule.IsPointFaceBasedRule();
            if (isPointFaceRule)
            {
                if (measureFromSide == MeasureSide.ReferenceLines)
                {
                    return new AllLinesPerpendicularToMeasureDirectionExceptPerpendicularToViewAndReferencePlanes(_rightDirection, _upDirection, null, false, false);
                }
                else
                {
                    IMeasurementStrategy measurementStrategy;
                    if (measureFromSide != MeasureSide.LocationLine)
                    {
                        measurementStrategy = new WidthMeasurementStrategy(measureFromSide);
                    }
                    else
                    {
                        measurementStrategy = new ModelLineMeasurementStrategy(_rightDirection, _upDirection, null, false, false);
                    }
                    return measurementStrategy;
                }
            }
            // Reached for every rule that is not point-face based, whatever the side. For example,
            // LocationLine with such a rule gives a LengthMeasurementStrategy for LocationLine.
            return new LengthMeasurementStrategy(measureFromSide);
        }

    }
}
