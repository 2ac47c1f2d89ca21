/*
 * Collects dimension references from rebar lines in a view, for measuring along a given direction.
 * It reads the rebar geometry for the view and keeps lines running along the measure direction in
 * either sense. It then drops overlapping lines and lines that coincide once seen in the view
 * plane, sorts what is left across the measure direction, and hands the lines to the shared
 * reference builder. Any exception gives null instead of a list.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar.Helpper;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar
{
    public class RebarParallelSectionCenterLineMeasurementStrategy : ModelLineMeasurementStrategy
    {
        public RebarParallelSectionCenterLineMeasurementStrategy(XYZ measureDirection, XYZ measureOrderDirection, View view = null,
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
                lines = lines.Where(x => x.Direction.IsVectorsEqualAnySide(measureDirection)).ToList();
                lines = RebarMeasurementStrategy.RemoveOverlaped(lines);
                // The axis used here and for sorting is measure direction × view direction: the
                // in-view direction perpendicular to the measured one.
                lines = RebarMeasurementStrategy.RemoveOverlapedOnViewPlane(lines, measureDirection.CrossProduct(_view.ViewDirection).Normalize());

                // A TakeEveryOtherLine setting of 4 is lowered to 3 before references are built;
                // other values pass through.
                if (rInfo.TakeEveryOtherLine == 4)
                {
                    rInfo.TakeEveryOtherLine = 3;
                }

                lines.Sort(new LineByDirectionComparer(measureDirection.CrossProduct(_view.ViewDirection).Normalize(), null));

                return RebarMeasurementStrategy.GetReferenceArrayNotSingleLR(rInfo, lines);
            }
            catch
            {
                return null;
            }
        }



    }
}
