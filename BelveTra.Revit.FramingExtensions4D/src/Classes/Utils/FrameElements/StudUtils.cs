using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.FrameElements
{
    public static class StudUtils
    {
        /// <summary>
        /// Get a list of stud segments that intersect the given line 
        /// </summary>
        /// <param name="line"></param>
        /// <param name="frame"></param>
        /// <param name="frameHost"></param>
        /// <param name="framePlane"></param>
        /// <returns>list of data structure about the intersected stud segments (ElementToSplitInfo)</returns>
        public static List<ElementToSplitInfo> GetIntersectingStudSegments(
            Line line,
            TotalFrame frame,
            FramingHost frameHost,
            Plane framePlane)
        {
            var studToSplitInfosList = new List<ElementToSplitInfo>();
            // Both frame and frameHost are needed: the frame supplies the stud segments and the
            // stud block, and the host supplies the document.
            if (frame != null && frameHost != null)
            {
                var studSegments = frame.GetStudSegments();
                var studSegmentsAndLines = StudUtils.GetStudSegmentsAndLines(frame, studSegments, frameHost.Document);
                // The test is done on framePlane, so a stud and the line count as crossing if
                // their projections onto that plane meet in any way, even if they do not meet in
                // 3D.
                studToSplitInfosList =
                    studSegmentsAndLines
                        .Where(x =>
                                x.SegmentLine.IsCurvesIntersectingInAnyWayOnPlane(line, framePlane)).ToList();
            }
            return studToSplitInfosList;
        }

        /// <summary>
        /// Get a list that bind framing beams with StudSegment objace (custom object that represents stud as part or all of the same stud)
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="studSegments"></param>
        /// <param name="doc"></param>
        /// <returns>a list of data structure info about stud segments</returns>
        private static List<ElementToSplitInfo> GetStudSegmentsAndLines(TotalFrame frame, IEnumerable<VerticalFrameSegment> studSegments, Document doc)
        {
            var elementToSplitInfos = new List<ElementToSplitInfo>();
            foreach (var segment in studSegments)
            {
                // If a segment or its ProfileCurve is null, the ?. chain passes null to
                // BindBeamsToCustomJoinItems, and what happens then depends on that method.
                var customObjectFramingBeamsData =
                    (segment?.ProfileCurve?.GetAllFramingBeams())
                        .BindBeamsToCustomJoinItems(frame.GetStudBlock(), doc);

                foreach (var item in customObjectFramingBeamsData)
                {
                    var fi = item.Item1;
                    // Items with no FamilyInstance are skipped, so a stud piece without a placed
                    // beam adds nothing.
                    if (fi != null)
                        elementToSplitInfos.Add(
                            new ElementToSplitInfo(fi.GetLocationCurveLineAsCopy(), segment.UID, fi, 0d,
                                StudType.VerticalStud, item.Item2.Item2));
                }
            }
            return elementToSplitInfos;
        }
    }
}
