/*
 * Wraps a strategy from the Factories.Strategy direction factory so that its measurements carry
 * the tag "DiagonalAcross". DiagonalElementAcrossMeasurementStrategy builds the inner strategy
 * from its stored view, element directions and section flag. DiagonalAcrossMeasurementStrategy
 * runs that strategy unchanged and then tags what it returns.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using StrategyFactories = BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Strategy;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.CollectionExtensions;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class DiagonalElementAcrossMeasurementStrategy :
        IFactory<IMeasurementStrategy, MeasurementDetailsBase, ElementViewType, MeasureSide>
    {
        private readonly View _view;
        private readonly XYZ _rightDirectionElement;
        private readonly XYZ _upDirectionElement;
        private readonly bool _isSectionMeasurement;

        public DiagonalElementAcrossMeasurementStrategy(View view, XYZ rightDirectionElement, 
            XYZ upDirectionElement, bool isSectionMeasurement)
        {
            _view = view;
            _rightDirectionElement = rightDirectionElement;
            _upDirectionElement = upDirectionElement;
            _isSectionMeasurement = isSectionMeasurement;
        }

        public IMeasurementStrategy Create(ElementViewType elementPositionInView,
            MeasurementDetailsBase measurementDetails, MeasureSide side)
        {
            // The right and up directions are passed twice in the same order, and the reference
            // line runs from the origin along the up direction.
            // DiagonalElementAlongMeasurementStrategy swaps the second pair and uses the right
            // direction instead, which is what separates measuring across an element from
            // measuring along it.
            IMeasurementStrategy total = new StrategyFactories.ByDirectionMeasurementStrategyFactory(_view, _rightDirectionElement,
                _upDirectionElement, _rightDirectionElement, _upDirectionElement,
                Line.CreateBound(XYZ.Zero, _upDirectionElement), _isSectionMeasurement)
                .Create(elementPositionInView, measurementDetails, side);
            
            return new DiagonalAcrossMeasurementStrategy(total);
        }
    }

    public class DiagonalAcrossMeasurementStrategy : IMeasurementStrategy
    {
        private readonly IMeasurementStrategy _innerStrategy;

        public DiagonalAcrossMeasurementStrategy(IMeasurementStrategy innerStrategy)
        {
            _innerStrategy = innerStrategy;
        }

        public IList<Measurement> Measure(IEnumerable<ElementMeasureBase> measurables)
        {
            IList<Measurement> measurements = _innerStrategy.Measure(measurables);
            // A null list from the inner strategy is returned as null, and null entries stay in
            // the list untagged; only the non-null measurements are passed to ForEachExt to set
            // their Tag.
            measurements?.Where(x => x != null).ForEachExt(x => x.Tag = "DiagonalAcross");

            return measurements;
        }
    }
}
