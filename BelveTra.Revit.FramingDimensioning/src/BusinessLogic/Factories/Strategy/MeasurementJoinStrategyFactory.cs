/*
 * Builds the composite rule that joins measurements: one join rule is chosen from the measurement
 * details, and a uniqueness filter is always added after it.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Strategy
{
    /// Factory to create the strategy to join measurements

    public class MeasurementJoinStrategyFactory
    {
        public IMeasurementJoinStrategy StandardJoinByDetails(MeasurementDetails details, Plane levelPlane, bool isVertical)
        {
            IEqualityComparer<Line> ep = new LineOnPlanePathEqualityComparer(levelPlane);

            List<IMeasurementJoinStrategy> creations = new List<IMeasurementJoinStrategy>();
            // With joining on, a ByElement side on the measured axis (the vertical side for
            // vertical measures, the horizontal side for horizontal ones) joins by side, and any
            // other setting joins all measurements. With joining off, the standard rule compares
            // lines by their path on the level plane.
            if (details.JoinMeasurements)
            {
                if ((
                   isVertical &&
                   details.VerticalDimensionSide == Model.Enumerations.HorizontalDirection.ByElement
                 ) || (
                   !isVertical &&
                   details.HorizontalDimensionSide == Model.Enumerations.VerticalDirection.ByElement
                 ))
                {
                    creations.Add(new MeasurementJoinBySide());
                }
                else
                {
                    creations.Add(new JoinAllMeasurementsRule());
                }
            }
            else
            {
                creations.Add(new StandardMeasurmentJoinRule(ep));
            }

            creations.Add(new UniqueFilterRule());
            return new CompositeJoinRule(creations);
        }
    }
}
