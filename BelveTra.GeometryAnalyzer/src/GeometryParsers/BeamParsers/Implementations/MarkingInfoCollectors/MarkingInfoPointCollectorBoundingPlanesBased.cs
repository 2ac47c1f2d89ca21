/*
 * Builds point markings on a beam for the beams connected to it and for the beams that cross it.
 * For a connected beam, the connected beam's axis is intersected with this beam's side planes, and
 * the hit nearest that axis's midpoint gives the point and cut position. A crossing beam that is
 * also in ConnectedBeams (matched by UniqueId) is skipped, so it is not marked twice. Otherwise
 * its point is the middle of its center curve or, if that is null, the midpoint between its axis's
 * hits on the left and right planes for its position. Exceptions are swallowed and the markings
 * built so far are returned.
 */
using Autodesk.Revit.DB;

using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.MarkingInfoCollectors
{
    public class MarkingInfoPointCollectorBoundingPlanesBased : IMarkingInfoCollector
    {
        public List<MarkingInfo> CalculateBeamMarkings(IParsedBeam parsedBeam)
        {
            List<MarkingInfo> markingInfos = new List<MarkingInfo>();

            #region MarkingInfoPoints & MarkingInfoPointsReversed

            // Connected-beam markings come first in the result, then crossing-beam markings.
            markingInfos.AddRange(CalculateMarkingsForConnectedBeams(parsedBeam));
            markingInfos.AddRange(CalculateMarkingsForIntersectingBeams(parsedBeam));

            #endregion

            return markingInfos;
        }

        #region private implementation: CalculateMarkingsForConnectedBeams, CalculateMarkingsForIntersectingBeams

        private IEnumerable<MarkingInfo> CalculateMarkingsForConnectedBeams(IParsedBeam parsedBeam)
        {
            List<MarkingInfo> infos = new List<MarkingInfo>();
            // One try covers the whole loop: an exception on one connected beam drops it and every
            // later one, but earlier markings are kept.
            try
            {
                if (!parsedBeam.ConnectedBeams.IsNullOrEmptyIList())
                {
                    foreach (ConnectedParsedBeamInfo connected in parsedBeam.ConnectedBeams)
                    {
                        // Keeps only the side planes that the connected beam's axis actually
                        // meets.
                        List<Plane> planesIntersectingWithConnected = parsedBeam.BP.SidePlanes.FindAll(x => 
                        IntersectionUtils.CurvePlaneIntersection(connected.Beam.LC_by_Solids, x, false) != null);
                        if (planesIntersectingWithConnected.IsNullOrEmptyIList())
                            continue;

                        List<System.Tuple<XYZ, Plane>> planesAndPoints = new List<System.Tuple<XYZ, Plane>>();
                        planesIntersectingWithConnected.ForEach(plane =>
                        planesAndPoints.Add(new System.Tuple<XYZ, Plane>(IntersectionUtils.CurvePlaneIntersection(connected.Beam.LC_by_Solids, plane, false), plane)));

                        XYZ lcMid = connected.Beam.LC_by_Solids.GetMiddlePointOfCurve();
                        // The hit closest to the middle of the connected axis decides the plane.
                        // For example, hits 0.3 and 2.1 from the midpoint keep the 0.3 one.
                        planesAndPoints = planesAndPoints.OrderBy(x => x.Item1.DistanceTo(lcMid)).ToList();

                        System.Tuple<XYZ, Plane> firstPointAndPlane = planesAndPoints.FirstOrDefault();
                        if (firstPointAndPlane != null)
                        {
                            // The position is kept as found, including None, Left or Right.
                            CutPosition cutPos = parsedBeam.BP.FindPositionByNormal(firstPointAndPlane.Item2.Normal);

                            infos.Add(new MarkingInfo()
                            {
                                MarkedUID = connected.Beam.E.UniqueId,
                                Point = firstPointAndPlane.Item1,
                                Position = cutPos
                            });
                        }
                    }
                }


            }
            catch
            { }

            return infos;
        }

        private IEnumerable<MarkingInfo> CalculateMarkingsForIntersectingBeams(IParsedBeam parsedBeam)
        {
            List<MarkingInfo> forIntersectingBeam = new List<MarkingInfo>();
            try
            {
                if (!parsedBeam.IntersectingBeams.IsNullOrEmptyIList())
                {
                    foreach (ConnectedParsedBeamInfo crossing in parsedBeam.IntersectingBeams)
                    {
                        // The inner try lets a failure on one crossing beam skip only that beam.
                        try
                        {
                            // A null ConnectedBeams makes the test false, so the crossing beam is
                            // treated as not connected.
                            if (parsedBeam.ConnectedBeams?.Any(x => x.Beam.E.UniqueId == crossing.Beam.E.UniqueId) == true)
                                continue;

                            XYZ point = crossing.CenterCurve.GetMiddlePointOfCurve();
                            // Falls back to the side planes when the center curve gives no
                            // midpoint.
                            if (point == null)
                            {
                                Plane leftPlane = null, rightPlane = null;
                                parsedBeam.BP.FindLeftRightSidePlanesForCutPossition(crossing.Position, ref leftPlane, ref rightPlane);
                                XYZ l = IntersectionUtils.CurvePlaneIntersection(crossing.Beam.LC_by_Solids, leftPlane, true);
                                XYZ r = IntersectionUtils.CurvePlaneIntersection(crossing.Beam.LC_by_Solids, rightPlane, true);
                                if (l != null)
                                    point = l.GetMiddlePoint(r);
                            }

                            // A crossing beam is marked only when some point was found.
                            if (point != null)
                                forIntersectingBeam.Add(new MarkingInfo()
                                {
                                    MarkedUID = crossing.Beam.E.UniqueId,
                                    Point = point,
                                    Position = crossing.Position,
                                });
                        }
                        catch
                        { }
                    }
                }
            }
            catch
            { }
            return forIntersectingBeam;
        }

        #endregion

    }
}
