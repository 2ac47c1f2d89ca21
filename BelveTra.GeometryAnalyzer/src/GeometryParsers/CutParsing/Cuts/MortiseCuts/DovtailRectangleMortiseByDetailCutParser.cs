/*
 * Breaks a dovetail rectangle mortise detail into three RectangularHole cuts on a parsed beam.
 * Calculate reads the family's "CNC …" parameters and requires Offset, Depth, Width, Length and
 * Cone all to be nonzero. It places the mortise against the beam face nearest the detail's depth
 * point and the side plane that the length direction points at. It then builds one rectangle along
 * the length direction and two along the flared edges, whose width grows from CNC Width at the far
 * end to CNC Width plus CNC Offset at the side plane. The static FindDovtailRectangleMortises and
 * IsDovtailRectangleMortiseElement filter elements by detail command name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;

using BelveTra.Utilities;

using BelveTra.Revit.UnitUtilities;

using BelveTra.ElementUtils;

using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts
{
    public class DovtailRectangleMortiseByDetailCutParser : ICutParser
    {
        /// <summary>
        /// Returns the three hole cuts in a fixed order: centre, first edge, second edge. It
        /// returns an empty list when the element does not match, when a parameter is zero, when
        /// any plane lookup fails, or when anything throws.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            List<ICut> cuts = new List<ICut>();

            try
            {
                if (cut != null && cut.CuttingElement != null && IsDovtailRectangleMortiseElement(cut.CuttingElement as FamilyInstance))
                {
                    FamilyInstance mortiseEl = cut.CuttingElement as FamilyInstance;

                    if (beamM != null && mortiseEl != null)
                    {
                        double cncOffset = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                ParameterUtilsAc.GetParameter_InstanceOrType(mortiseEl, "CNC Offset"));
                        double cncDepth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                ParameterUtilsAc.GetParameter_InstanceOrType(mortiseEl, "CNC Depth"));
                        double cncWidth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                ParameterUtilsAc.GetParameter_InstanceOrType(mortiseEl, "CNC Width"));
                        double cncLength = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                            ParameterUtilsAc.GetParameter_InstanceOrType(mortiseEl, "CNC Length"));
                        double cncCone = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                ParameterUtilsAc.GetParameter_InstanceOrType(mortiseEl, "CNC Cone"));

                        // Each size is compared to zero with a tolerance; Cone is only checked
                        // here and is not used in the geometry below.
                        if (!DoubleUtilities.IsDoublesEqual(cncDepth, 0)
                            && !DoubleUtilities.IsDoublesEqual(cncWidth, 0)
                            && !DoubleUtilities.IsDoublesEqual(cncLength, 0)
                            && !DoubleUtilities.IsDoublesEqual(cncOffset, 0)
                            && !DoubleUtilities.IsDoublesEqual(cncCone, 0)
                        )
                        {
                            // Width at the side-plane end of the dovetail: e.g. CNC Width 0.1 and
                            // CNC Offset 0.04 give 0.14.
                            double width2 = cncWidth + cncOffset;
                            XYZ curveMortiseInitPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(mortiseEl);
                            if (curveMortiseInitPoint != null)
                            {
                                XYZ dirLenghtMortise = CutsByDetailsHelperUtils.GetDetailLenghtDirection(mortiseEl);
                                XYZ dirWidthMortise = CutsByDetailsHelperUtils.GetDetailWidthDirection(mortiseEl);

                                XYZ dirDepthMortise = CutsByDetailsHelperUtils.GetDetailNormal(mortiseEl);

                                // The point at the bottom of the mortise, found by going CNC Depth
                                // along the detail normal from the connector point; the face is
                                // chosen relative to this point rather than the connector point.
                                XYZ depthCurveMortisePoint = curveMortiseInitPoint + dirDepthMortise * cncDepth;

                                Plane posPlane = beamM.BP.FindNearestPlaneToPoint(depthCurveMortisePoint);

                                if (posPlane != null)
                                {
                                    CutPosition posPlanePossition = beamM.BP.FindPositionByNormal(posPlane.Normal);
                                    CutPosition sidePlaneOpposite = CutPosition.None;
                                    // Unlike the dovetail mortise parser, the length direction is
                                    // used as is, so the cut runs back against it from the plane
                                    // it points at.
                                    Plane lenghtDirPlane = beamM.BP.FindPlaneBySmallestAngleToDirInRegardsOfRightPlane(dirLenghtMortise, out sidePlaneOpposite, null, true);

                                    if (sidePlaneOpposite != CutPosition.None)
                                    {
                                        // A length plane that is the face itself is rejected, as
                                        // is a missing plane.
                                        if (sidePlaneOpposite != posPlanePossition && lenghtDirPlane != null)
                                        {
                                            Plane leftSide = null;
                                            Plane rightSide = null;
                                            beamM.BP.FindLeftRightSidePlanesForCutPossition(posPlane, ref leftSide, ref rightSide);
                                            if (leftSide != null && rightSide != null)
                                            {
                                                // The length plane must be the face's left or right
                                                // side plane, compared with a tolerance.
                                                if (PointUtils.IsTwoPointsEqualByDoubleComparison(lenghtDirPlane.Normal, leftSide.Normal) || PointUtils.IsTwoPointsEqualByDoubleComparison(lenghtDirPlane.Normal, rightSide.Normal))
                                                {
                                                    // Picks which of the beam's Left and Right planes
                                                    // the flared edges below start from; sidePlaneOp is
                                                    // the other one.
                                                    bool isLeftPlane = beamM.BP.Left.Normal.IsOnLeft(lenghtDirPlane.Normal, posPlane);
                                                    Plane sidePlane = isLeftPlane ? beamM.BP.Left : beamM.BP.Right;
                                                    Plane sidePlaneOp = isLeftPlane ? beamM.BP.Right : beamM.BP.Left;

                                                    // ínit point
                                                    XYZ intersectWithLenghtPlane = LineUtils.NewLineUnbound(curveMortiseInitPoint, dirLenghtMortise).CurvePlaneIntersection(lenghtDirPlane);
                                                    // Centre of the cut, half of CNC Length back from
                                                    // where the detail's axis meets the side plane: with
                                                    // length 0.4 it lies 0.2 against the length
                                                    // direction.
                                                    curveMortiseInitPoint = intersectWithLenghtPlane + dirLenghtMortise.Negate() * (cncLength / 2);

                                                    // Far end of the cut, a full CNC Length back from
                                                    // the side-plane intersection.
                                                    XYZ p1 = curveMortiseInitPoint + dirLenghtMortise.Negate() * (cncLength / 2);

                                                    // Corner points of the flared outline: at the far
                                                    // end they are offset by half of CNC Width, and at
                                                    // the side plane by half of width2. With 0.1 and
                                                    // 0.14, that is 0.05 and 0.07 on each side.
                                                    XYZ s1 = p1 + sidePlane.Normal * (cncWidth / 2);
                                                    XYZ s2 = intersectWithLenghtPlane + sidePlane.Normal * (width2 / 2);
                                                    XYZ s4 = p1 + sidePlaneOp.Normal * (cncWidth / 2);
                                                    XYZ s3 = intersectWithLenghtPlane + sidePlaneOp.Normal * (width2 / 2);

                                                    // Edge from s1 to s2 on the sidePlane side and edge
                                                    // from s4 to s3 on the opposite side; their
                                                    // directions set the angles of the two edge
                                                    // rectangles.
                                                    Curve axey1 = s1.NewLine(s2);
                                                    Curve axey2 = s4.NewLine(s3);
                                                    XYZ d1 = axey1.Direction();
                                                    XYZ d2 = axey2.Direction();

                                                    // Quarter turns in opposite senses about the face
                                                    // normal give each edge a perpendicular direction,
                                                    // one for each edge.
                                                    Transform rotTr = Transform.CreateRotation(posPlane.Normal, Math.PI / 2);
                                                    Transform rotTr2 = Transform.CreateRotation(posPlane.Normal, -Math.PI / 2);

                                                    XYZ P1SideDir = rotTr.OfVector(d1);
                                                    XYZ P2SideDir = rotTr2.OfVector(d2);

                                                    // Each edge rectangle is centred half of CNC Width
                                                    // away from its edge's midpoint, along that
                                                    // perpendicular.
                                                    XYZ midPoint = axey1.GetMiddlePointOfCurve() + (P1SideDir * (cncWidth / 2));
                                                    XYZ midPoint2 = axey2.GetMiddlePointOfCurve() + (P2SideDir * (cncWidth / 2));


                                                    // Centre rectangle: its angle is taken from the
                                                    // length direction on the face plane, and its
                                                    // insertion point is the bottom point under the
                                                    // centre.
                                                    RectHoleCut p11 = new RectHoleCut(cut);
                                                    p11.Type = CutType.RectangularHole;
                                                    p11.Position = posPlanePossition;
                                                    p11.Angle = dirLenghtMortise.GetAngleOnPlane(lenghtDirPlane.Normal, posPlane.Normal);
                                                    p11.CutDepth = cncDepth;
                                                    p11.CutLenght = cncLength;
                                                    p11.CutWidth = cncWidth;
                                                    p11.CutPositionPlane = posPlane;
                                                    p11.DepthPoint = curveMortiseInitPoint;
                                                    p11.InsertionPoint = curveMortiseInitPoint + dirDepthMortise * cncDepth;
                                                    p11.DistanceFromStart1 = curveMortiseInitPoint.DistanceTo(beamM.BP.StartPlaneForDistance);
                                                    // Reference-side distance is measured to the
                                                    // rightSide plane from the face lookup, not to
                                                    // sidePlane, for all three rectangles.
                                                    p11.DistanceFromReferenceSide = curveMortiseInitPoint.DistanceTo(rightSide);
                                                    cuts.Add(p11);


                                                    // First edge rectangle, turned to the edge's
                                                    // direction; its depth point is still the mortise
                                                    // centre while its insertion and distances use
                                                    // midPoint.
                                                    RectHoleCut p21 = new RectHoleCut(cut);
                                                    p21.Type = CutType.RectangularHole;
                                                    p21.Position = posPlanePossition;
                                                    p21.Angle = d1.GetAngleOnPlane(lenghtDirPlane.Normal, posPlane.Normal);
                                                    p21.CutDepth = cncDepth;
                                                    p21.CutLenght = cncLength;
                                                    p21.CutWidth = cncWidth;
                                                    p21.CutPositionPlane = posPlane;
                                                    p21.DepthPoint = curveMortiseInitPoint;
                                                    p21.InsertionPoint = midPoint;
                                                    p21.DistanceFromStart1 = midPoint.DistanceTo(beamM.BP.StartPlaneForDistance);
                                                    p21.DistanceFromReferenceSide = midPoint.DistanceTo(rightSide);
                                                    cuts.Add(p21);


                                                    // Second edge rectangle, built like the first but
                                                    // from the opposite edge and midPoint2.
                                                    RectHoleCut p31 = new RectHoleCut(cut);
                                                    p31.Type = CutType.RectangularHole;
                                                    p31.Position = posPlanePossition;
                                                    p31.Angle = d2.GetAngleOnPlane(lenghtDirPlane.Normal, posPlane.Normal);
                                                    p31.CutDepth = cncDepth;
                                                    p31.CutLenght = cncLength;
                                                    p31.CutWidth = cncWidth;
                                                    p31.CutPositionPlane = posPlane;
                                                    p31.DepthPoint = curveMortiseInitPoint;
                                                    p31.InsertionPoint = midPoint2;
                                                    p31.DistanceFromStart1 = midPoint2.DistanceTo(beamM.BP.StartPlaneForDistance);
                                                    p31.DistanceFromReferenceSide = midPoint2.DistanceTo(rightSide);
                                                    cuts.Add(p31);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch 
            {
                // Cuts already added before an exception are dropped, so callers get all three
                // rectangles or none.
                cuts = new List<ICut>();
            }

            return cuts;
        }

        /// <summary>
        /// Returns the dovetail rectangle mortise family instances from the list, or an empty list
        /// for null or empty input. Instances whose location points match within tolerance are
        /// dropped after the first.
        /// </summary>
        public static List<FamilyInstance> FindDovtailRectangleMortises(List<Element> elements)
        {
            List<FamilyInstance> dovtailRectangleMortises = new List<FamilyInstance>();

            if (!CollectionUtils.IsNullOrEmptyIList(elements))
            {
                foreach (Element e in elements)
                {
                    if (IsDovtailRectangleMortiseElement(e as FamilyInstance) && !dovtailRectangleMortises.Any(c => c.GetLocationPointPoint().IsTwoPointsEqualByDoubleComparison(e.GetLocationPointPoint())))
                    {
                        dovtailRectangleMortises.Add(e as FamilyInstance);
                    }
                }
            }

            return dovtailRectangleMortises;
        }

        /// <summary>
        /// True only for a FamilyInstance whose lower-cased detail command name equals "dovetail
        /// rectangle mortise". Null input, a non-matching name, or any exception (including a null
        /// name reaching ToLower) gives false.
        /// </summary>
        public static bool IsDovtailRectangleMortiseElement(FamilyInstance e)
        {
            try
            {
                if (e != null)
                {
                    List<string> detailsNames = new List<string>()
                    {
                        "dovetail rectangle mortise"
                    };
                    return detailsNames.Any(c => c == CutsByDetailsHelperUtils.GetDetailCommandName(e).ToLower());
                }
            } catch
            {
            }
            return false;
        }
    }
}
