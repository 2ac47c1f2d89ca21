/*
 * Gathers references at both ends of every rebar line read for the view, to be used for total
 * dimensions. Each line gives its start point (index 0) and end point (index 1) paired with the
 * matching end-point reference, and pairs with a null reference are dropped. Any failure while
 * reading geometry returns null.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar.Helpper;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar
{
    public class RebarTotalsMeasurementStrategy : ModelLineMeasurementStrategy
    {
        public RebarTotalsMeasurementStrategy(XYZ measureDirection, XYZ measureOrderDirection, View view = null,
                                              bool isMeasuringTotal = false, bool isSectionMeasurement = false)
                                              : base(measureDirection, measureOrderDirection, view, isMeasuringTotal, isSectionMeasurement)
        {
        }

        protected override List<Tuple<XYZ, Reference>> GetModelLineReference(ElementMeasure measurable, XYZ measureDirection)
        {
            try
            {
                RebarPredimensionInfo rInfo = new RebarPredimensionInfo(measurable.Element.Instance, _view, true);
                List<Line> lines = RebarMeasurementStrategy.GetLinesFromGeometry(rInfo);

                // All start points come before all end points; for lines A and B the order is A0,
                // B0, A1, B1.
                var refs = lines
                    .Select(x => new Tuple<XYZ, Reference>(CurveUtils.GetEndPoint(x, 0), x.GetEndPointReference(0)))
                    .Concat(
                        lines.Select(y => new Tuple<XYZ, Reference>(CurveUtils.GetEndPoint(y, 1), y.GetEndPointReference(1))))
                    .Where(x => x.Item2 != null);
                return refs.ToList();
            }
            catch
            {
                return null;
            }
        }

        

    }
}
