using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// Where a top plate meets a bottom plate without an end stud between them (a triangular end of
    /// the frame), both plates are cut back or lengthened to the point where their lines cross, as
    /// HeaderFrameTopBottomTriangleManager does for header frames.
    /// </summary>
    public class TopBottomTriangleManager
    {
        private readonly WallFramingManager _frameManager;
        private readonly TotalFrame _totalWallFrame;

        public TopBottomTriangleManager(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
            _totalWallFrame = frameManager.Frame;
        }

        /// <summary>
        /// Returns true when no triangular end was found, so every extreme point of the frame is
        /// closed by a vertical member.
        /// </summary>
        public bool FixTopBottomPlatesPositionsForTriangle()
        {
            bool isAllExtremePointsFramed = true;
            try
            {
                Document doc = _frameManager.FrameHost.Document;
                List<FamilyInstance> bottomBeams = _totalWallFrame.GetAllBottomPlateBeams(doc, false);
                List<FamilyInstance> topBeams = _totalWallFrame.GetAllTopPlateBeams(doc, false);

                foreach (FamilyInstance bottomBeam in bottomBeams)
                {
                    foreach (FamilyInstance topBeam in topBeams)
                    {
                        Line bottomLine = bottomBeam.GetLocationCurveLineAsCopy();
                        Line topLine = topBeam.GetLocationCurveLineAsCopy();
                        if (bottomLine == null || topLine == null)
                            continue;

                        // Both lines are lengthened by 1 ft so plates that stop short of each other
                        // still meet; parallel plates never do.
                        XYZ intersection = IntersectionUtils.GetCurvesIntersectionPoint(bottomLine.LengthenLine(1, 1), topLine.LengthenLine(1, 1));
                        if (intersection == null)
                            continue;

                        isAllExtremePointsFramed = false;
                        MoveCloserEnd(bottomBeam, bottomLine, intersection);
                        MoveCloserEnd(topBeam, topLine, intersection);
                    }
                }
            }
            catch { }
            return isAllExtremePointsFramed;
        }

        private static void MoveCloserEnd(FamilyInstance beam, Line line, XYZ point)
        {
            if (point.IsAlmostEqualTo(CurveUtils.GetEndPoint(line, 0)) || point.IsAlmostEqualTo(CurveUtils.GetEndPoint(line, 1)))
                return;

            // The end closer to the crossing moves there, the other end stays fixed.
            if (PointUtils.GetCurveEndIndexCloserToPoint(line, point) == 0)
            {
                beam.SetLocationCurveCurve(LineUtils.NewLineBound(point, CurveUtils.GetEndPoint(line, 1)));
            }
            else
            {
                beam.SetLocationCurveCurve(LineUtils.NewLineBound(CurveUtils.GetEndPoint(line, 0), point));
            }
        }
    }
}
