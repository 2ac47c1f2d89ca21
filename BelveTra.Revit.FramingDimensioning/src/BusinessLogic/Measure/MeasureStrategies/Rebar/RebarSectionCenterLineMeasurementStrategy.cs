using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar.Helpper;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar
{
    public class RebarSectionCenterLineMeasurementStrategy : ModelLineMeasurementStrategy
    {

        public RebarSectionCenterLineMeasurementStrategy(XYZ measureDirection, XYZ measureOrderDirection, View view = null,
                                                         bool isMeasuringTotal = false, bool isSectionMeasurement = false)
                                                         : base(measureDirection, measureOrderDirection, view, isMeasuringTotal, isSectionMeasurement)
        {
        }

        protected override List<Tuple<XYZ, Reference>> GetModelLineReference(ElementMeasure measurable, XYZ measureDirection)
        {
            try
            {
                // Get Rebar info form current view
                RebarPredimensionInfo rInfo = new RebarPredimensionInfo(measurable.Element.Instance, _view, true);
                // Every line is taken, starting at the first, whatever stride
                // RebarPredimensionInfo computed.
                rInfo.TakeEveryOtherLine = 1;
                rInfo.StartTakingLinesFromIndex = 0;
                // Get Rebar lines
                var lines = RebarMeasurementStrategy.GetLinesFromGeometry(rInfo);
                // Leave lines parallel to shortest direction
                lines.RemoveAll(x => !(x.Direction.IsVectorsEqualAnySide(rInfo.RebarDrivingCurveVec)));
                // For Radial lines there can be situations where curves overlap each other
                // E.g. with hooks if there are radial lines, hook is processed as extended
                // Extended hook is processed as full lenght and third line dimension overlaps with second and hook instead of
                // two lines for each hook current view is shorter colapse the direction of the horizontal line
                var finalLines = RebarMeasurementStrategy.RemoveOverlaped(lines);
                // Only for radial curve - remove lines that are in different planes and overlapes each other in final view
                finalLines = RebarMeasurementStrategy.RemoveOverlapedOnViewPlane(finalLines, measureDirection.CrossProduct(_view.ViewDirection).Normalize());

                // Create reference lines
                return RebarMeasurementStrategy.GetReferenceArrayNotSingleLR(rInfo, finalLines);
            }
            catch
            {
                return null;
            }
        }
    }

}
