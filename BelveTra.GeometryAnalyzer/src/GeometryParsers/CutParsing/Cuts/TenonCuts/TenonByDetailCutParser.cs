/*
 * Builds tenon cut records from tenon detail family instances and collects the drill cuts carried
 * by the same detail. Calculate checks that the cutting element is a tenon detail and builds one
 * Tenon through CreateTenonFromElement, with the side taken from the cut position. It then passes
 * each drill CutInfo extracted from that instance to the injected drill parser and appends the
 * results. CreateTenonFromElement derives the tenon's reference point, side planes, angles and
 * distances from the instance's connector point, its length and width directions and its CNC
 * parameters. The other static helpers detect tenon details, remove duplicates by location,
 * compute the point across the tenon's depth, and create the first CutInfo for a detail on a beam.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RoundHoleCuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.TenonCuts
{
    public class TenonByDetailCutParser : ICutParser
    {
        /// <summary>
        /// Optional parser for drill cuts; when it is null, Calculate returns only the tenon
        /// itself.
        /// </summary>
        private ICutParser _drillByDetailParser;

        public TenonByDetailCutParser(ICutParser drillByDetailParser)
        {
            _drillByDetailParser = drillByDetailParser;
        }

        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try
            {
                List<ICut> results = new List<ICut>();

                // Only the detail's command name is checked here, not cut.Type;
                // IsPossibleRoundedTenonCuts adds the type test.
                if (cut.CuttingElement != null && IsRoundedTenon(cut.CuttingElement as FamilyInstance))
                {
                    // Any position other than Left, including None, is treated as the right side.
                    Tenon tenon = CreateTenonFromElement(
                           beam,
                          cut.CuttingElement as FamilyInstance,
                          cut.Position == Enums.CutPosition.Left ? VectorDirection.Left : VectorDirection.Right);

                    if (tenon != null)
                    {
                        results.Add(tenon);
                    }

                    if (_drillByDetailParser != null)
                    {
                        // Drill cuts are taken from the same tenon instance and parsed against the
                        // same beam, so the list holds the tenon first, followed by its drill
                        // cuts.
                        List<CutInfo> drillCuts = DrillCutByDetailParser.ExtractDrillDetailsCuts(cut.CuttingElement as FamilyInstance);
                        if (!drillCuts.IsNullOrEmptyIList())
                        {
                            foreach (CutInfo drillCut in drillCuts)
                            {
                                results.AddRange(_drillByDetailParser.Calculate(beam, drillCut));
                            }
                        }
                    }
                }

                // This can be empty when the element is not a tenon detail, or when no tenon could
                // be built and no drill cuts were found.
                return results;
            }
            catch
            {
            }

            return new List<ICut>();
        }

        public static Tenon CreateTenonFromElement(IParsedElement beamM,
            FamilyInstance tenon,
            VectorDirection orientation
            )
        {
            try
            {
                if (beamM != null && tenon != null)
                {
                    // The origin comes from the detail's connector; a missing origin or a zero CNC
                    // Length rejects the tenon before any plane lookup.
                    XYZ oP = CutsByDetailsHelperUtils.GetLocationPointByConnector(tenon);
                    double length = tenon.GetParameter_InstanceOrType("CNC Length").GetParameterValueAsDoubleNotNullable();

                    if (oP != null && !DoubleUtilities.IsDoublesEqual(0, length))
                    {
                        XYZ lengthDirection = CutsByDetailsHelperUtils.GetDetailLenghtDirection(tenon);
                        XYZ widthDirecton = CutsByDetailsHelperUtils.GetDetailWidthDirection(tenon);

                        // P is the origin moved back by half the length along the length
                        // direction; with length 4 and direction (0,0,1), P = oP + (0,0,-2).
                        XYZ P = oP + lengthDirection.Negate() * (length / 2);

                        // The cut plane is the beam side whose normal is closest in angle to the
                        // reversed length direction. BP's Left or Right normal is passed along,
                        // according to the orientation.
                        Plane cutPlane = beamM.BP.FindSidePlaneBySmallestAngleToDir(
                        lengthDirection.Negate(),
                        orientation == VectorDirection.Left ? beamM.BP.Left.Normal : beamM.BP.Right.Normal);

                        if (cutPlane != null)
                        {
                            CutPosition cutPosition = beamM.BP.FindPositionByNormal(cutPlane.Normal);
                            if (cutPosition != CutPosition.None)
                            {
                                Plane lP = null;
                                Plane rP = null;
                                beamM.BP.FindLeftRightSidePlanesForCutPossition(cutPlane, ref lP, ref rP);

                                if (lP != null && rP != null)
                                {
                                    Tenon result = new Tenon() { Orientation = orientation };

                                    result.Point = P;
                                    result.PointOposite = OpositeSideLocationPoint(tenon);
                                    result.Width = tenon.GetParameter_InstanceOrType("CNC Width").GetParameterValueAsDoubleNotNullable();
                                    result.Shape = CutsByDetailsHelperUtils.GetShapeFromCNCShapeParameter(tenon);
                                    result.Radius = tenon.GetParameter_InstanceOrType("CNC Corner radius").GetParameterValueAsDoubleNotNullable();
                                    result.Depth = tenon.GetParameter_InstanceOrType("CNC Depth").GetParameterValueAsDoubleNotNullable();
                                    // CrossMeas is the distance from P to its projection on the
                                    // right side plane.
                                    result.CrossMeas = P.DistanceTo(ProjectionUtils.PointProjectionOnPlane(rP, P));

                                    // This plane, at 90 degrees to the cut plane and chosen
                                    // relative to the right plane, supplies the reference normal
                                    // for the bevel.
                                    Plane bevelPlane = beamM.BP.FindPlaneWith90DegAngleToPlaneInRegardsOfRightPlane(cutPlane);

                                    result.Angle = Math.PI / 2;

                                    // Both branches overwrite the π/2 default. A left tenon's
                                    // angle runs from the length direction to BP.Right's normal,
                                    // and a right tenon's from BP.Left's normal to the length
                                    // direction, both about rP's normal. The bevel's reference
                                    // normal is negated only on the left side.
                                    if (orientation == VectorDirection.Left)
                                    {
                                        result.Angle = AngleUtils.GetAngleOnPlane(
                                        lengthDirection,
                                        beamM.BP.Right.Normal,
                                        rP.Normal, false, false, false);

                                        result.Bevel = AngleUtils.GetAngleOnPlane(
                                            widthDirecton,
                                            bevelPlane.Normal.Negate(),
                                            lengthDirection, false, true, false
                                            );
                                    }
                                    else
                                    {
                                        result.Angle = AngleUtils.GetAngleOnPlane(
                                        beamM.BP.Left.Normal,
                                        lengthDirection,
                                        rP.Normal, false, false, false);

                                        result.Bevel = AngleUtils.GetAngleOnPlane(
                                            bevelPlane.Normal,
                                            widthDirecton,
                                            lengthDirection, false, true, false
                                            );

                                    }

                                    // A bevel above π/2 is wrapped by subtracting 2π, so 3π/4
                                    // becomes −5π/4, while π/2 itself is kept.
                                    if (result.Bevel > Math.PI / 2)
                                    {
                                        result.Bevel -= Math.PI * 2;
                                    }

                                    result.Position = cutPosition;

                                    XYZ I = IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineBound(oP, P), cutPlane, true);

                                    result.Offset = P.DistanceTo(I);
                                    result.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(I, beamM.BP.StartPlaneForDistance);

                                    result.Length = length;
                                    result.Rotation = tenon.GetParameter_InstanceOrType("CNC Rotation").GetParameterValueAsDoubleNotNullable();

                                    // CutPositionPlane is the beam's bounding plane for the found
                                    // position, not cutPlane itself.
                                    result.CutPositionPlane = beamM.BP.GetBoundingPlaneByPosition(cutPosition);
                                    result.LeftSidePlane = lP;
                                    result.RightSidePlane = rP;

                                    return result;
                                }
                            }
                        }
                    }
                }

            }
            catch
            {
            }
            // Null means the beam or instance was missing, a lookup failed, or an exception was
            // caught.
            return null;
        }



        /// <summary>
        /// True only when the cutting element is a tenon detail and the cut's type is RoundedTenon;
        /// any exception gives false.
        /// </summary>
        public static bool IsPossibleRoundedTenonCuts(IParsedElement beam, CutInfo cut)
        {
            try
            {
                return cut != null
                    && cut.CuttingElement != null
                    && IsRoundedTenon(cut.CuttingElement as FamilyInstance)
                    && cut.Type == Enums.CutType.RoundedTenon;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Keeps the first tenon detail found at each location; a later one whose location point
        /// matches an earlier one within 0.0001 is skipped. Elements that are not family instances
        /// fail IsRoundedTenon and are ignored, and a null or empty input gives an empty list.
        /// </summary>
        public static List<FamilyInstance> FindRoundedTenons(List<Element> elements)
        {
            List<FamilyInstance> roundedTenons = new List<FamilyInstance>();
            if (!CollectionUtils.IsNullOrEmptyIList(elements))
            {
                foreach (Element e in elements)
                {
                    if (IsRoundedTenon(e as FamilyInstance)
                        && !roundedTenons.Any(c => c.GetLocationPointPoint().IsTwoPointsEqualByDoubleComparison(e.GetLocationPointPoint(), 0.0001)))
                    {
                        roundedTenons.Add(e as FamilyInstance);
                    }
                }
            }

            return roundedTenons;
        }

        /// <summary>
        /// A detail counts as a tenon when its command name, read with the "bririnex" key, is "tenon" in
        /// any letter case.
        /// </summary>
        public static bool IsRoundedTenon(FamilyInstance e)
        {
            try
            {
                if (e != null)
                {
                    // If the command name comes back null, ToLower throws and the catch turns that
                    // into false.
                    return CutsByDetailsHelperUtils.GetDetailCommandName(e, false, "bririnex").ToLower().Equals("tenon");
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Moves the connector point through the tenon's depth along the normalized cross product
        /// of width and length. For example, width (1,0,0), length (0,1,0) and depth 0.5 give p +
        /// (0,0,0.5). A missing connector point, a zero depth or a null cross product returns null.
        /// </summary>
        public static XYZ OpositeSideLocationPoint(FamilyInstance element)
        {
            try
            {
                XYZ p = CutsByDetailsHelperUtils.GetLocationPointByConnector(element);
                if (p != null)
                {
                    double depth = element.GetParameter_InstanceOrType("CNC Depth").GetParameterValueAsDoubleNotNullable();
                    if (!DoubleUtilities.IsDoublesEqual(depth, 0))
                    {
                        XYZ lDirection = CutsByDetailsHelperUtils.GetDetailLenghtDirection(element);
                        XYZ wDirecton = CutsByDetailsHelperUtils.GetDetailWidthDirection(element);
                        XYZ fDirection = wDirecton.GetCrossProduct(lDirection)?.Normalize();

                        if (fDirection != null)
                        {
                            return p + fDirection * depth;
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// The side is picked by which end of the beam's solid-based location curve is nearer. A
        /// point strictly nearer the start gives Left, otherwise Right, so an equidistant detail
        /// counts as Right. For example, distances 1.2 to the start and 3.0 to the end give Left.
        /// </summary>
        public static CutInfo CreateInitialCutInfo(IParsedBeam parsedBeam, FamilyInstance tenonDetail)
        {
            try
            {
                XYZ lp = tenonDetail.GetLocationPointPoint();

                if (lp != null)
                {
                    XYZ lpBS = CurveUtils.GetEndPoint(parsedBeam.LC_by_Solids, 0);
                    XYZ lpBE = CurveUtils.GetEndPoint(parsedBeam.LC_by_Solids, 1);
                    if (lpBS != null && lpBE != null)
                    {
                        Enums.CutPosition position = lp.DistanceTo(lpBS) < lp.DistanceTo(lpBE) ? Enums.CutPosition.Left : Enums.CutPosition.Right;

                        return new CutInfo()
                        {
                            CuttingElement = tenonDetail,
                            Position = position,
                            Type = Enums.CutType.RoundedTenon,
                        };
                    }
                }
            }
            catch
            {
            }
            // A null detail, a missing location point or curve end, or any exception gives null.
            return null;
        }
    }
}
