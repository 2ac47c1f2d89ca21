/*
 * Turns rebar geometry into (midpoint, reference) pairs for dimensioning. Lines are pulled from
 * the rebar geometry and deduplicated, then filtered by direction and stripped of overlapping or
 * coincident lines. They are sorted across the measure axis and thinned by the stride and start
 * index held in RebarPredimensionInfo. The override serves the base strategy in section or normal
 * mode, while the static overloads build references from lines sorted by the view's right or up
 * direction. Exceptions inside the try blocks are swallowed, so the override returns null and the
 * statics return an empty or partial list.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar.Helpper;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar
{
    public class RebarMeasurementStrategy : ModelLineMeasurementStrategy
    {
        public RebarMeasurementStrategy(XYZ measureDirection,
            XYZ measureOrderDirection, View view = null, bool isMeasuringTotal = false, bool isSectionMeasurement = false)
            : base(measureDirection, measureOrderDirection, view, isMeasuringTotal, isSectionMeasurement)
        {
           
        }


        /// <summary>
        /// Any exception in the steps below yields null rather than propagating to the caller.
        /// </summary>
        protected override List<Tuple<XYZ, Reference>> GetModelLineReference(ElementMeasure measurable, XYZ measureDirection)
        {
            try
            {
                RebarPredimensionInfo rInfo = new RebarPredimensionInfo(measurable.Element.Instance, _view, true);

                // In section mode every line parallel to the driving curve is kept, because stride
                // 1 from index 0 disables thinning.
                if (_isSectionMeasurement)
                {

                    rInfo.TakeEveryOtherLine = 1;
                    rInfo.StartTakingLinesFromIndex = 0;

                    var sectionLines = GetLinesFromGeometry(rInfo);
                    sectionLines.RemoveAll(x => !x.Direction.IsVectorsEqualAnySide(rInfo.RebarDrivingCurveVec));
                    var linesWithoutOverlaps = RemoveOverlaped(sectionLines);

                    return GetReferenceArrayNotSingleLR(rInfo, linesWithoutOverlaps);
                }


                // True when the driving curve is not parallel to the measure direction, that is,
                // when the bars cross the measured axis; only then may the list shrink to its
                // outermost lines.
                bool positionToCut = !rInfo.RebarDrivingCurveVec.IsVectorsEqualAnySide(measureDirection); //else it must be or direction or it will be cut anyway

                var lines = GetLinesFromGeometry(rInfo);
                bool correctDir = true;
                var withMeasuiredDir = lines.Where(x => x.Direction.IsVectorsEqualAnySide(measureDirection)).ToList();
                // If no line runs along the measure direction, lines along the view direction
                // (seen end-on) are used instead, and correctDir records that fallback.
                if (!withMeasuiredDir.Any())
                {
                    withMeasuiredDir = lines.Where(x => x.Direction.IsVectorsEqualAnySide(_view.ViewDirection)).ToList();
                    correctDir = false;
                }

                withMeasuiredDir = RemoveOverlaped(withMeasuiredDir);
                // The normal passed here is the in-view axis perpendicular to the measure
                // direction. Lines whose origins have zero distance as computed against it
                // collapse to one, and the longest is kept.
                withMeasuiredDir = RemoveOverlapedOnViewPlane(withMeasuiredDir, measureDirection.CrossProduct(_view.ViewDirection).Normalize());


                bool onlyOutermostLines = false;
           
                if (positionToCut)
                {
                    if (rInfo.Shape.RebarStyle == RebarStyle.Standard && rInfo.Shape.SimpleLine)
                    {
                        onlyOutermostLines = true;
                    }
                    if (!correctDir)
                    {
                        onlyOutermostLines = true;
                    }
                }

                // After sorting along the perpendicular in-view axis, the first and last entries
                // are the extreme bars.
                withMeasuiredDir.Sort(new LineByDirectionComparer(measureDirection.CrossProduct(_view.ViewDirection).Normalize()));//sort to take only first and last
                if (onlyOutermostLines)
                {
                    rInfo.TakeEveryOtherLine = 1;
                    rInfo.StartTakingLinesFromIndex = 0;
                    if (withMeasuiredDir.Count > 2)
                    {
                        // Keeps only the first and last lines; for example, with 5 sorted lines,
                        // RemoveRange(1, 3) drops indices 1 to 3.
                        withMeasuiredDir.RemoveRange(1, withMeasuiredDir.Count - 2);
                    }
                }

                if (rInfo.TakeEveryOtherLine == 4)
                {
                    rInfo.TakeEveryOtherLine = 3;
                }

                return GetReferenceArrayNotSingleLR(rInfo, withMeasuiredDir);
            }
            catch {
                
            }
            return null;
        }

        public static bool IncludeToTotal()
        {
            return false;
        }


        /// <summary>
        /// Builds references from lines that lie on the main driving-curve plane, sorted by a view
        /// axis. Any failure yields an empty list.
        /// </summary>
        public static List<Tuple<XYZ, Reference>> GetReferenceArrayNotSingleLR(RebarPredimensionInfo rInfo, bool measureWidth)
        {
            try
            {
                var hiden = GetHidenLinesAndSort(rInfo, measureWidth);
                return GetReferenceArrayNotSingleLR(rInfo, hiden);
            }
            catch
            {
            }

            return new List<Tuple<XYZ, Reference>>();
        }


        public static List<Tuple<XYZ, Reference>> GetReferenceArrayNotSingleLR(RebarPredimensionInfo rInfo, List<Autodesk.Revit.DB.Line> rHiddenLines)
        {
            List<Tuple<XYZ, Reference>> points = new List<Tuple<XYZ, Reference>>();
            try
            {

                for (int i = 0; i < rHiddenLines.Count; i++)
                {
                    // With stride 3 and start 1, indices 1, 4 and 7 are taken; stride 1 takes
                    // every index, and the start index is always taken. With stride 0, the first
                    // index other than the start throws, and the catch returns the points gathered
                    // so far.
                    if ((i == rInfo.StartTakingLinesFromIndex || (i % rInfo.TakeEveryOtherLine == rInfo.StartTakingLinesFromIndex || rInfo.TakeEveryOtherLine == 1)))
                    if(rHiddenLines[i].Reference != null)
                                {
                        points.Add(new Tuple<XYZ, Reference>(rHiddenLines[i].GetMiddlePointOfCurve(), rHiddenLines[i].Reference));
                    }
                }
                return points;
            }
            catch
            {

            }

            return points;
        }

        /// <summary>
        /// Keeps lines parallel to the driving curve that lie within 0.001 of the main
        /// driving-curve plane, removes overlaps, and then sorts them across the view.
        /// </summary>
        private static List<Autodesk.Revit.DB.Line> GetHidenLinesAndSort(RebarPredimensionInfo rInfo, bool measureWidth, bool mode = false)
        {

            var rHiddenLines = GetLinesFromGeometry(rInfo);
            rHiddenLines.RemoveAll(x => !x.Direction.IsVectorsEqualAnySide(rInfo.RebarDrivingCurveVec));
            rHiddenLines.RemoveAll(x => PlaneUtils.LineLiesOnThePlane(rInfo.RebarPlaneWhereMainDrivingCurvesLies, x, 0.001) == false);
            var hiddenLinesNotOverlaping = RemoveOverlaped(rHiddenLines);
            SortLines(hiddenLinesNotOverlaping, rInfo, measureWidth, mode);
            return hiddenLinesNotOverlaping;
        }
        public static List<Autodesk.Revit.DB.Line> RemoveOverlaped(List<Autodesk.Revit.DB.Line> rHiddenLines)
        {
            List<Autodesk.Revit.DB.Line> hiddenLinesNotOverlaping = new List<Autodesk.Revit.DB.Line>();
            // Visiting the longest lines first means a shorter line that IsOnCurve places on an
            // already kept line (tolerance 0.001) is dropped, while the longer one survives.
            foreach (var l in  rHiddenLines.OrderByDescending(x => x.ApproximateLength))
            {
                if (!hiddenLinesNotOverlaping.Any(x => l.IsOnCurve(x, 0.001)))
                {
                    hiddenLinesNotOverlaping.Add(l);
                }
            }



            return hiddenLinesNotOverlaping;
        }

        public static List<Autodesk.Revit.DB.Line> RemoveOverlapedOnViewPlane(List<Autodesk.Revit.DB.Line> rHiddenLines, XYZ planeNormal)
        {
            List<Autodesk.Revit.DB.Line> hiddenLinesNotOverlaping = new List<Autodesk.Revit.DB.Line>();
            foreach (var l in rHiddenLines.OrderByDescending(x => x.ApproximateLength))
            {
                if (!hiddenLinesNotOverlaping.Any(x => PointUtils.GetDistance(x.Origin, l.Origin, planeNormal).IsZero()))
                {
                    hiddenLinesNotOverlaping.Add(l);
                }
            }
            return hiddenLinesNotOverlaping;
        }

        public static List<Autodesk.Revit.DB.Line> GetLinesFromGeometry(RebarPredimensionInfo rInfo)
        {
            var rHiddenLinesGeom = RebarDimensionManager.GetAlllinesInGeometry(rInfo, true, true);
            // Distinct with LineComparer removes repeated lines from the geometry scan before any
            // direction filtering.
            rHiddenLinesGeom = rHiddenLinesGeom.Distinct(new LineComparer()).ToList();
            return rHiddenLinesGeom;
        }

        public static void SortLines(List<Autodesk.Revit.DB.Line> rHiddenLinesNotOverlaping, RebarPredimensionInfo rInfo, bool measureWidth, bool mode)
        {
            LineByDirectionComparer comparer = null;

            // With mode false, width is sorted along the view's right direction and height along
            // its up direction; mode true swaps the two axes.
            if (!mode)
            {
                if (measureWidth)
                {
                    comparer = new LineByDirectionComparer(rInfo.V.RightDirection, rInfo.V.Document);
                }
                else
                {
                    comparer = new LineByDirectionComparer(rInfo.V.UpDirection, rInfo.V.Document);
                }
            }else
            {
                
                if (measureWidth)
                {
                    comparer = new LineByDirectionComparer(rInfo.V.UpDirection, rInfo.V.Document);
                }
                else
                {
                    comparer = new LineByDirectionComparer(rInfo.V.RightDirection, rInfo.V.Document);
                }

            }


            rHiddenLinesNotOverlaping.Sort(comparer);
        }
    }
}
