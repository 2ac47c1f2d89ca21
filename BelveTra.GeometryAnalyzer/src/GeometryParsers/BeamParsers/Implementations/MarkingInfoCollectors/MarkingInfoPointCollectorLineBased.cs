using Autodesk.Revit.DB;

using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.Utilities;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.MarkingInfoCollectors
{
    /// <summary>
    /// Marks the point where a connected beam's axis starts or ends on this beam's axis, with no
    /// outline geometry.
    /// </summary>
    public class MarkingInfoPointCollectorLineBased : IMarkingInfoCollector
    {
        public List<MarkingInfo> CalculateBeamMarkings(IParsedBeam parsedBeam)
        {
            List<MarkingInfo> infos = new List<MarkingInfo>();

            if(!parsedBeam.ConnectedBeams.IsNullOrEmptyIList())
            {
                Curve lc = parsedBeam.LC_by_Solids;
                foreach (ConnectedParsedBeamInfo connectedB in parsedBeam.ConnectedBeams)
                {
                    Curve connectedlc = connectedB.Beam.LC_by_Solids;
                    XYZ lcp0 = CurveUtils.GetEndPoint(connectedlc, 0);
                    XYZ lcp1 = CurveUtils.GetEndPoint(connectedlc, 1);

                    XYZ pointToMark = null;
                    Plane planeToMark = null;

                    // The start point is checked first; if both ends lie on the axis, only the
                    // start is used.
                    if (lc.IsOnCurve(lcp0, 0.001)) // началро connected бруса находится на линии этого бруса
                    {
                        pointToMark = lcp0;

                        // The direction points from the joint into the connected beam, so the side
                        // plane found faces the way the connected beam leaves.
                        XYZ v = VectorUtils.GetVector(lcp0, lcp1);
                        // найдем одну из боковых плоскостей бруса, которая находилась под наименьшим углом к направлению этого 
                        //  вектара (под наименьшим, но не более 45 градусов)
                        planeToMark = parsedBeam.BP.FindSidePlaneBySmallestAngleToDir(v);
                    }
                    else if (lc.IsOnCurve(lcp1, 0.001)) // конец connected бруса находится на линии этого бруса
                    {
                        pointToMark = lcp1;

                        XYZ v = VectorUtils.GetVector(lcp1, lcp0);
                        // найдем одну из боковых плоскостей бруса, которая находилась под наименьшим углом к направлению этого 
                        //  вектара (под наименьшим, но не более 45 градусов)
                        planeToMark = parsedBeam.BP.FindSidePlaneBySmallestAngleToDir(v);
                    }

                    if (pointToMark != null && planeToMark != null)
                    {
                        // найдем стороуу бруса, с которой дробить connected brus
                        CutPosition position = parsedBeam.BP.FindPositionByNormal(planeToMark.Normal);
                        // As with hosted marks, Left, Right and None sides give no mark.
                        if (position != CutPosition.None && position != CutPosition.Left && position != CutPosition.Right)
                        {
                            infos.Add(new MarkingInfo()
                            {
                                MarkedUID = connectedB.Beam.E.UniqueId,
                                Point = pointToMark,
                                Position = position
                            });
                        }
                    }
                }
            }


            return infos;
        }
    }
}
