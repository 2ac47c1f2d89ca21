/*
 * Finds where each beam connected to a parsed beam meets one of its non-end boundary planes, and
 * describes that meeting as a MarkingInfo. For every connected beam it picks a crossed plane that
 * is neither Left nor Right. It intersects four lines of the connected beam with that plane to get
 * a closed outline. It then splits the outline into edges perpendicular and parallel to the parsed
 * beam's center curve and derives midlines from them. It also records which end of the connected
 * beam lies nearer the crossing point, and a connected beam missing any of the required pieces is
 * skipped.
 */
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.ElementExtentions;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.MarkingInfoCollectors
{
    public class MarkingInfoCollectorByBoundaryPlanes : IMarkingInfoCollector
    {
        private DocumentContainer _docH;

        public MarkingInfoCollectorByBoundaryPlanes(DocumentContainer docH)
        {
            _docH = docH;
        }


        /// <summary>
        /// A connection whose geometry makes a helper throw gets no marking; the markings of the
        /// other connections are kept.
        /// </summary>
        public List<MarkingInfo> CalculateBeamMarkings(IParsedBeam parsedBeam)
        {
            // Stays empty when there are no connected beams or none of them yields a marking; null
            // is never returned.
            List<MarkingInfo> result = new List<MarkingInfo>();

            if (!CollectionUtils.IsNullOrEmptyIList(parsedBeam.ConnectedBeams))
            {
                foreach (var connected in parsedBeam.ConnectedBeams)
                {
                    try
                    {
                        // Keeps the parsed beam's boundary planes that the connected beam's
                        // solid-based center curve crosses, judged by CurvePlaneIntersection
                        // returning a point.
                        List<Plane> allPlanes = parsedBeam.BP.AllPlanes.FindAll(x => IntersectionUtils.CurvePlaneIntersection(connected.Beam.LC_by_Solids, x, false) != null);

                        if (!CollectionUtils.IsNullOrEmptyIList(allPlanes))
                        {

                            // Takes the first crossed plane whose normal does not classify as Left
                            // or Right, the planes that CalculateLC in ParsedBeam trims the center
                            // curve between, so a connected beam that crosses only those planes
                            // gets no marking.
                            Plane plane = allPlanes.Find(x => parsedBeam.BP.FindPositionByNormal(x.Normal) != CutPosition.Left && parsedBeam.BP.FindPositionByNormal(x.Normal) != CutPosition.Right);
                            if (plane != null)
                            {
                                XYZ point = IntersectionUtils.CurvePlaneIntersection(connected.Beam.LC_by_Solids, plane, false);
                                CutPosition position = parsedBeam.BP.FindPositionByNormal(plane.Normal);

                                // The plane is classified again, and here Undefined is also
                                // rejected, which the search above let through; a null crossing
                                // point also stops this connected beam.
                                if (point != null && position != CutPosition.Undefined && position != CutPosition.Left && position != CutPosition.Right)
                                {
                                    // TableFenceL, TableFenceOpositeL, BoardTopFenceL and
                                    // BoardTopOpositeFenceL of the connected beam are each
                                    // intersected with the chosen plane, and all four points are
                                    // needed to close the outline.
                                    XYZ tableFenceL = IntersectionUtils.CurvePlaneIntersection(connected.Beam.BP.TableFenceL, plane, true);
                                    XYZ tableFenceOpositeL = IntersectionUtils.CurvePlaneIntersection(connected.Beam.BP.TableFenceOpositeL, plane, true);
                                    XYZ boardTopFenceL = IntersectionUtils.CurvePlaneIntersection(connected.Beam.BP.BoardTopFenceL, plane, true);
                                    XYZ boardTopOpositeFenceL = IntersectionUtils.CurvePlaneIntersection(connected.Beam.BP.BoardTopOpositeFenceL, plane, true);

                                    if (tableFenceL != null && tableFenceOpositeL != null && boardTopFenceL != null && boardTopOpositeFenceL != null)
                                    {
                                        // The points are joined in the cyclic order table-fence,
                                        // top-fence, top-opposite, table-opposite and back to the
                                        // start, giving a closed four-edge loop on the plane.
                                        List<Curve> loop = new List<Curve>()
                                        {
                                            LineUtils.NewLineBound(tableFenceL, boardTopFenceL),
                                            LineUtils.NewLineBound(boardTopFenceL, boardTopOpositeFenceL),
                                            LineUtils.NewLineBound(boardTopOpositeFenceL, tableFenceOpositeL),
                                            LineUtils.NewLineBound(tableFenceOpositeL, tableFenceL)
                                        };

                                        // These are the loop edges perpendicular to the parsed
                                        // beam's center curve; if there are none, the connected
                                        // beam gets no marking.
                                        List<Curve> perpedicularsToLc = loop.FindAll(x => LineUtils.IsLinesPerpendicular(x, parsedBeam.LC_by_Solids));

                                        if (!CollectionUtils.IsNullOrEmptyIList(perpedicularsToLc))
                                        {
                                            // Reordered with OrderCurvesByDirection along the
                                            // parsed beam's Right plane normal, so the order
                                            // follows position rather than loop order.
                                            perpedicularsToLc = CurveArrayUtils.OrderCurvesByDirection(perpedicularsToLc, parsedBeam.BP.Right.Normal, false);

                                            List<Curve> perpedicularsToLcFullWidth = new List<Curve>();

                                            Plane leftSide = null;
                                            Plane rightSide = null;

                                            // The side planes bounding the chosen plane come back
                                            // through the ref arguments; if either is still null,
                                            // no full-width edges are built, but the marking is
                                            // still added.
                                            parsedBeam.BP.FindLeftRightSidePlanesForCutPossition(plane, ref leftSide, ref rightSide);

                                            if (leftSide != null && rightSide != null)
                                            {
                                                foreach (var newLine in perpedicularsToLc)
                                                {
                                                    try
                                                    {
                                                        // Each perpendicular edge is stretched or clipped to
                                                        // run from the left side plane to the right one,
                                                        // then turned to keep the original edge's direction;
                                                        // an edge whose construction throws is dropped, so
                                                        // this list can be shorter than perpedicularsToLc.
                                                        XYZ intersectOfCurveAndLeftSide = IntersectionUtils.CurvePlaneIntersection(newLine, leftSide, true);
                                                        XYZ intersectOfCurveAndRightSide = IntersectionUtils.CurvePlaneIntersection(newLine, rightSide, true);
                                                        Curve curveOfIntersections = LineUtils.NewLineBound(intersectOfCurveAndLeftSide, intersectOfCurveAndRightSide);
                                                        curveOfIntersections = CurveUtils.MakeCurveGoDirection(curveOfIntersections, VectorUtils.GetVectorOfCurve(newLine));
                                                        perpedicularsToLcFullWidth.Add(curveOfIntersections);
                                                    }
                                                    catch
                                                    {

                                                    }
                                                }
                                            }

                                            Curve parallelMidCurve = null;

                                            // A center curve is made only when exactly two
                                            // full-width edges remain, by joining their midpoints;
                                            // with zero, one, three or four it stays null.
                                            if (perpedicularsToLcFullWidth.Count == 2)
                                            {
                                                 var firstMidPoint = CurveUtils.GetMiddlePointOfCurve(perpedicularsToLcFullWidth[0]);
                                                 var secondMidPoint = CurveUtils.GetMiddlePointOfCurve(perpedicularsToLcFullWidth[1]);

                                                parallelMidCurve = LineUtils.NewLineBound(firstMidPoint, secondMidPoint);
                                            }

                                            // Loop edges parallel to the center curve within a
                                            // tolerance of 0.01, ordered along the FenceSide
                                            // normal.
                                            List<Curve> parallelsToLc = loop.FindAll(x => CurveUtils.AreParallel(x, parsedBeam.LC_by_Solids, 0.01));

                                            parallelsToLc = CurveArrayUtils.OrderCurvesByDirection(parallelsToLc, parsedBeam.BP.FenceSide.Normal, false);

                                            Curve midLineBetweenTwoParallelCurvesToLc = null;

                                            // Exactly two parallel edges are needed; their
                                            // midpoints are joined only if they are at least the
                                            // document's short-curve tolerance apart, so
                                            // coinciding midpoints give null instead of a
                                            // degenerate line.
                                            if (!CollectionUtils.IsNullOrEmptyIList(parallelsToLc) && parallelsToLc.Count == 2)
                                            {
                                                var midPointOfCurve1 = CurveUtils.GetMiddlePointOfCurve(parallelsToLc[0]);
                                                var midPointOfCurve2 = CurveUtils.GetMiddlePointOfCurve(parallelsToLc[1]);

                                                if (DoubleUtilities.IsMoreOrEqual(midPointOfCurve1.DistanceTo(midPointOfCurve2), parsedBeam.E.Document.Application.ShortCurveTolerance))
                                                {
                                                    midLineBetweenTwoParallelCurvesToLc = LineUtils.NewLineBound(midPointOfCurve1, midPointOfCurve2);
                                                }
                                            }

                                            // Distances from the crossing point to the connected
                                            // beam's Left and Right planes pick the nearer end;
                                            // for example, 0.3 to Left and 4.0 to Right gives
                                            // Left, and a tie gives Right.
                                            double distanceFromPointToLeft = point.DistanceTo(ProjectionUtils.PointProjectionOnPlane(connected.Beam.BP.Left, point));
                                            double distanceFromPointToRight = point.DistanceTo(ProjectionUtils.PointProjectionOnPlane(connected.Beam.BP.Right, point));

                                            CutPosition cutPosition = distanceFromPointToLeft < distanceFromPointToRight ? CutPosition.Left : CutPosition.Right;

                                            // Position is the parsed beam's crossed plane and
                                            // BeamEndPosition is the connected beam's nearer end;
                                            // CenterParallelCurve and CenterCurvePerpedicularToLc
                                            // may be null, and the full-width list may be empty.
                                            MarkingInfo markingInfo = new MarkingInfo()
                                            {
                                                MarkedUID = connected.Beam.E.UniqueId,
                                                Beam = connected.Beam,
                                                BeamEndPosition = cutPosition,
                                                Point = point,
                                                Position = position,
                                                Loop = loop,
                                                PerpedicularCurvesToLc = perpedicularsToLc,
                                                PerpedicularCurvesToLcFullWidth = perpedicularsToLcFullWidth,
                                                CenterParallelCurve = parallelMidCurve,
                                                ParallelCurvesToLc = parallelsToLc,
                                                CenterCurvePerpedicularToLc = midLineBetweenTwoParallelCurvesToLc
                                            };

                                            result.Add(markingInfo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return result;
        }
    }
}
