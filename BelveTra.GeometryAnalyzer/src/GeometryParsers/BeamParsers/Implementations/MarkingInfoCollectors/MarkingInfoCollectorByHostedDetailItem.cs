/*
 * Builds marking records for a beam from the detail family instances hosted on it whose type's
 * "CNC Command" parameter reads "position mark". CalculateBeamMarkings collects the hosted
 * elements, drops every one that fails IsMarkingDetailElement, and passes each remaining one to
 * CalculateInfo, skipping null results. CalculateInfo finds the side plane that holds the item's
 * location point and maps that plane's normal to a cut position. It then builds a closed four-edge
 * strip of width b that crosses the beam between the left and right side planes for that position.
 * An exception while handling one item returns null for that item only, so the other items are
 * still processed.
 */
using Autodesk.Revit.DB;

using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using BelveTra.GeometryAnalyzer.Enums;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.MarkingInfoCollectors
{
    public class MarkingInfoCollectorByHostedDetailItem : IMarkingInfoCollector
    {
        public List<MarkingInfo> CalculateBeamMarkings(IParsedBeam beamM)
        {
            List<MarkingInfo> infos = new List<MarkingInfo>();

            // The returned list is changed in place by RemoveAll below, so only marking items are
            // left to iterate.
            List<Element> markersHosted = HostUtils.GetHostedElements(beamM.E, ElementInfoCS.GetHostElement, true, true);
            if (!markersHosted.IsNullOrEmptyIList())
            {
                markersHosted.RemoveAll(x => !IsMarkingDetailElement(x));

                // The list is checked again because the filter can leave it empty.
                if (!markersHosted.IsNullOrEmptyIList())
                {
                    foreach (Element e in markersHosted)
                    {
                        MarkingInfo info = CalculateInfo(beamM, e);
                        if (info != null)
                            infos.Add(info);
                    }
                }
            }
            return infos;
        }

        private MarkingInfo CalculateInfo(IParsedBeam parsedBeam, Element e)
        {
            try
            {
                // An element without a location point gets no marking.
                XYZ dummyCenter = e.GetLocationPointPoint();
                if (dummyCenter != null)
                {
                    // список плоскостей гарантированно один. потому что центр точка
                    Plane plane = parsedBeam.BP.SidePlanes.Find(x => PlaneUtils.IsPointOnPlane(dummyCenter, x));
                    if (plane != null)
                    {
                        // найдем строну бруса, с которой необходимо обрезать маркируемый брус
                        CutPosition position = parsedBeam.BP.FindPositionByNormal(plane.Normal);
                        // Only positions other than None, Left and Right give a marking, so a mark
                        // placed on a left or right face is ignored.
                        if (position != CutPosition.None && position != CutPosition.Left && position != CutPosition.Right)
                        {
                            // b is the strip width. A value equal to zero within DoubleUtilities
                            // tolerance would give zero-length width edges, so such items are
                            // skipped.
                            double b = BeamUtils.GetBeam_b_true(e);
                            if (!DoubleUtilities.IsDoublesEqual(b, 0))
                            {
                                Plane leftPlane = null, rightPlane = null;
                                // The two planes start as null and are filled by reference; they
                                // bound the strip along the facing direction.
                                parsedBeam.BP.FindLeftRightSidePlanesForCutPossition(position, ref leftPlane, ref rightPlane);

                                // направление маркировочного элемента
                                XYZ facingDummy = (e as FamilyInstance).FacingOrientation;
                                // повернем направление маркировочного элемента перпендикулярно наружной стороне бруса
                                Transform rotationT90 = Transform.CreateRotation(plane.Normal, Math.PI / 2);
                                // Rotating the facing direction 90° about the side-plane normal
                                // gives a vector in that plane, across the facing direction.
                                // Offsets of ±b/2 along it place the strip's two long edges; for
                                // example, b = 0.2 puts each edge 0.1 from the center.
                                XYZ facingDummyRotate = rotationT90.OfVector(facingDummy);

                                // линия вдокл дробном маркировки с направлением маркировочного элемента
                                Line cLine = dummyCenter.NewLineUnbound(facingDummy);

                                // от пересечения линии cLine с левой плоскостью
                                XYZ end1_c = IntersectionUtils.CurvePlaneIntersection(cLine, leftPlane, true);
                                // от пересечения линии cLine с правой плоскостью
                                XYZ end2_c = IntersectionUtils.CurvePlaneIntersection(cLine, rightPlane, true);

                                // If the facing line misses either plane, for example by running
                                // parallel to it, no marking is produced.
                                if (end1_c != null && end2_c != null)
                                {
                                    // линия вдокл дробном маркировки (SingleLineLoop_c)
                                    cLine = LineUtils.NewLineBound(end1_c, end2_c);

                                    // A width-long segment through the mark point, across the
                                    // facing direction, stored as CenterParallelCurve.
                                    Line centerCurveForDummy = LineUtils.NewLineBound(
                                        dummyCenter + facingDummyRotate.Negate() * b / 2,
                                        dummyCenter + facingDummyRotate * b / 2
                                        );
                                    // The offset copies of the center line start and end at offset
                                    // points that need not lie on the side planes. They are
                                    // intersected with the planes again below, so the corners sit
                                    // exactly on the planes even when the planes are oblique.
                                    Line centerParallelCurveForDummy_1 = LineUtils.NewLineBound(
                                        end1_c + facingDummyRotate.Negate() * b / 2,
                                        end2_c + facingDummyRotate.Negate() * b / 2
                                        );
                                    Curve centerParallelCurveForDummy_2 = LineUtils.NewLineBound(
                                        end1_c + facingDummyRotate * b / 2,
                                        end2_c + facingDummyRotate * b / 2
                                        );

                                    // Curve ending with _1: curve at -depth
                                    XYZ end1_c_1 = IntersectionUtils.CurvePlaneIntersection(centerParallelCurveForDummy_1, leftPlane, true);
                                    XYZ end2_c_1 = IntersectionUtils.CurvePlaneIntersection(centerParallelCurveForDummy_1, rightPlane, true);
                                    centerParallelCurveForDummy_1 = LineUtils.NewLineBound(end1_c_1, end2_c_1);

                                    // Curve ending with _2: curve at +depth
                                    XYZ end1_c_1_2 = IntersectionUtils.CurvePlaneIntersection(
                                        centerParallelCurveForDummy_2, leftPlane, true);
                                    XYZ end2_c_1_2 = IntersectionUtils.CurvePlaneIntersection(
                                        centerParallelCurveForDummy_2, rightPlane, true);
                                    // The endpoints are reversed (end2 to end1) so the four edges
                                    // run head to tail: _1 from end1 to end2, L_2_2_1 down to end2
                                    // of _2, _2 back to end1, and L_2_1_2 closing at the start of
                                    // _1.
                                    centerParallelCurveForDummy_2 = LineUtils.NewLineBound(end2_c_1_2, end1_c_1_2);

                                    // curves L_2_2_1 and L_2_1_2 - lines perpendicular to "depth" curves
                                    Curve L_2_2_1 = LineUtils.NewLineBound(end2_c_1, end2_c_1_2);
                                    Curve L_2_1_2 = LineUtils.NewLineBound(end1_c_1_2, end1_c_1);

                                    List<Curve> orderedLoop = new List<Curve>()
                                    {
                                        centerParallelCurveForDummy_1,
                                        L_2_2_1,
                                        centerParallelCurveForDummy_2,
                                        L_2_1_2
                                    };
                                    // Edges are split by their angle to the beam axis.
                                    // Perpendicular edges are ordered along the Right plane
                                    // normal, and parallel edges (tolerance 0.01) are ordered
                                    // along the FenceSide normal.
                                    List<Curve> perpendicularCurves = orderedLoop.FindAll(x => LineUtils.IsLinesPerpendicular(x, parsedBeam.LC_by_Solids));
                                    perpendicularCurves = perpendicularCurves.OrderCurvesByDirection(parsedBeam.BP.Right.Normal, false);
                                    List<Curve> parallelCurves = orderedLoop.FindAll(x => CurveUtils.AreParallel(x, parsedBeam.LC_by_Solids, 0.01));
                                    parallelCurves = parallelCurves.OrderCurvesByDirection(parsedBeam.BP.FenceSide.Normal, false);

                                    // PerpedicularCurvesToLc and PerpedicularCurvesToLcFullWidth
                                    // get the same list instance. CenterCurvePerpedicularToLc is
                                    // the facing line trimmed between the two side planes.
                                    return new MarkingInfo()
                                    {
                                        MarkType = MarkingInfoType.Dummy,
                                        MarkingDetailElement = e,
                                        Point = dummyCenter,
                                        Position = position,
                                        Loop = orderedLoop,
                                        PerpedicularCurvesToLc = perpendicularCurves,
                                        PerpedicularCurvesToLcFullWidth = perpendicularCurves,
                                        CenterParallelCurve = centerCurveForDummy,
                                        ParallelCurvesToLc = parallelCurves,
                                        CenterCurvePerpedicularToLc = cLine
                                    };
                                }
                            }
                        }
                    }
                }
            }
            catch
            { }
            // Reached when any check above fails or an exception was swallowed.
            return null;
        }

        /// <summary>
        /// True only for a FamilyInstance whose type's "CNC Command" value, lower-cased, equals
        /// "position mark". Any exception while reading the value returns false.
        /// </summary>
        public static bool IsMarkingDetailElement(Element e)
        {
            try
            {
                return
                    e is FamilyInstance
                    &&
                    (e as FamilyInstance).Symbol.GetParameterValueString("CNC Command").ToLower() == "position mark";
            }
            catch { }
            return false;
        }

    }
}
