/*
 * Builds mortise cuts from family instances whose detail command name is "mortise" or "shoulder
 * mortise". Calculate accepts only RoundedTenonMortise cut infos and makes one MortiseCut through
 * CreateMortiseCutFromElement. It then sends each drill detail extracted from the same instance to
 * the injected drill parser and appends those cuts. CreateMortiseCutFromElement places the cut on
 * the element side plane nearest the connector location, in the element's transformed frame. The
 * static helpers filter mortise instances out of a list and compute the point a mortise reaches at
 * its depth.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RoundHoleCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts
{
    /// <summary>
    /// Connection by mortise (mortiseByMortise)
    /// </summary>
    public class MortiseByMortiseDetailCutParser : ICutParser
    {
        /// <summary>
        /// Parser for the drill details; when it is null, only the mortise cut is returned.
        /// </summary>
        ICutParser _drillByDetailParser;
        public MortiseByMortiseDetailCutParser(ICutParser drillByDetailParser)
        {
            _drillByDetailParser = drillByDetailParser;
        }
        /// <summary>
        /// An exception anywhere discards the cuts already collected and returns an empty list, not
        /// a partial result.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try
            {
                if (cut != null && cut.Type == CutType.RoundedTenonMortise && cut.CuttingElement != null && IsMortiseElement(cut.CuttingElement as FamilyInstance))
                {
                    List<ICut> cuts = new List<ICut>();
                    MortiseCut mortiseCut = CreateMortiseCutFromElement(beam, cut.CuttingElement as FamilyInstance);
                    // A null mortise cut does not stop the drill details from being processed.
                    if (mortiseCut != null)
                        cuts.Add(mortiseCut);
                    if (_drillByDetailParser != null)
                    {
                        List<CutInfo> drillCuts = DrillCutByDetailParser.ExtractDrillDetailsCuts(cut.CuttingElement as FamilyInstance);
                        if (!CollectionUtils.IsNullOrEmptyIList(drillCuts))
                        {
                             foreach (var c in drillCuts)
                                 cuts.AddRange(_drillByDetailParser.Calculate(beam, c));
                        }
                    }
                    return cuts;
                }
            }
            catch { }
            return new List<ICut>();
        }

        /// <summary>
        /// Returns null on any failed check or exception; otherwise the cut's position, side planes
        /// and angle all come from the side plane nearest the location.
        /// </summary>
        public static MortiseCut CreateMortiseCutFromElement(IParsedElement beamM, FamilyInstance tenon)
        {
            try
            {
                if (beamM != null && tenon != null)
                {
                    Transform tr = Transform.Identity;
                    if (!beamM.PV.AppliedTransform.IsEqual(Transform.Identity))
                        tr = beamM.PV.AppliedTransform;
                    // The location comes from the instance's connector and is mapped into the
                    // element's frame when the element has a transform.
                    XYZ locationPoint = tr.OfPoint(CutsByDetailsHelperUtils.GetLocationPointByConnector(tenon));
                    double length = tenon.GetParameter_InstanceOrType("CNC Length")
                        .GetParameterValueAsDoubleNotNullable();

                    // A zero "CNC Length" aborts the cut.
                    if (locationPoint != null && !DoubleUtilities.IsDoublesEqual(0, length))
                    {
                        Plane cutPlane = beamM.BP.FindNearestSidePlaneToPoint(locationPoint);

                        if (cutPlane != null)
                        {
                            CutPosition cutPossition = beamM.BP.FindPositionByNormal(cutPlane.Normal);
                            if (cutPossition != CutPosition.NotInitialized)
                            {
                                Plane leftPlane = null, rightPlane = null;
                                beamM.BP.FindLeftRightSidePlanesForCutPossition(cutPlane, ref leftPlane, ref rightPlane);
                                if (leftPlane != null && rightPlane != null)
                                {
                                    // The shape is read twice, once for Shape and once for Type; a
                                    // round shape gives RoundedTenonMortise and any other shape
                                    // gives TenonMortiseSquare.
                                    MortiseCut cut = new MortiseCut(null)
                                    {
                                        Position = cutPossition,
                                        Shape = CutsByDetailsHelperUtils.GetShapeFromCNCShapeParameter(tenon),
                                        Type = CutsByDetailsHelperUtils.GetShapeFromCNCShapeParameter(tenon) == 
                                        TenonShape.Round ? CutType.RoundedTenonMortise : CutType.TenonMortiseSquare,
                                        InsertionPoint = locationPoint,
                                        CutLenght = length,
                                        CutWidth = tenon.GetParameter_InstanceOrType("CNC Width")
                                        .GetParameterValueAsDoubleNotNullable(),
                                        CornerRadius = tenon.GetParameter_InstanceOrType("CNC Corner radius")
                                        .GetParameterValueAsDoubleNotNullable(),
                                        CutDepth =
                                        locationPoint.DistanceTo(cutPlane)
                                        + tenon.GetParameter_InstanceOrType("CNC Depth")
                                        .GetParameterValueAsDoubleNotNullable()
                                                ,
                                        DistanceFromStart1 = locationPoint.DistanceFromStart(beamM.BP.StartPlaneForDistance),
                                        DistanceFromReferenceSide = locationPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(rightPlane, locationPoint)),

                                        AngleDir = tr.OfVector(CutsByDetailsHelperUtils.GetDetailLenghtDirection(tenon))
                                    };

                                    // The angle uses AngleDir, which is set in the initializer, so
                                    // it must be computed afterwards.
                                    cut.Angle = cut.AngleDir.GetAngleOnPlane(leftPlane.Normal, cutPlane.Normal);

                                    cut.CutPositionPlane = cutPlane;
                                    cut.LeftSidePlane = leftPlane;
                                    cut.RightSidePlane = rightPlane;
                                    return cut;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Keeps mortise instances in input order and skips any whose location point equals that of
        /// one already kept, so the first of each set of coincident instances wins.
        /// </summary>
        public static List<FamilyInstance> FindTenonMortises(List<Element> elements)
        {
            List<FamilyInstance> mortises = new List<FamilyInstance>();
            if (!CollectionUtils.IsNullOrEmptyIList(elements))
            {
                foreach (Element e in elements)
                {
                    if (IsMortiseElement(e as FamilyInstance)
                        && !mortises.Any(c => LocationUtils.GetLocationPointPoint(c).IsTwoPointsEqualByDoubleComparison(LocationUtils.GetLocationPointPoint(e))))
                        mortises.Add(e as FamilyInstance);
                }
            }
            return mortises;
        }

        /// <summary>
        /// Matching is exact against the lower-cased command name; a null instance or an exception
        /// while reading the name returns false.
        /// </summary>
        public static bool IsMortiseElement(FamilyInstance e)
        {
            try
            {
                if (e != null)
                {
                    List<string> detailCuts = new List<string>()
                    {
                        "mortise",
                        "shoulder mortise"
                    };
                    return (detailCuts.Any(
                        c => c == CutsByDetailsHelperUtils.GetDetailCommandName(e).ToLower()));
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Works in the instance's own coordinates, with no element transform. It moves the
        /// connector location by "CNC Depth" along the normalised cross product of the length and
        /// width directions; a depth of 0.3 moves it 0.3 along that normal. A zero depth, a missing
        /// direction or an exception returns null.
        /// </summary>
        public static XYZ OpositeSideLocationPoint(FamilyInstance element)
        {
            try
            {
                XYZ locationPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(element);

                if (locationPoint != null)
                {
                    double depth = element.GetParameter_InstanceOrType("CNC Depth")
                        .GetParameterValueAsDoubleNotNullable();
                    if (!DoubleUtilities.IsDoublesEqual(depth, 0))
                    {
                        XYZ lengthDir = CutsByDetailsHelperUtils.GetDetailLenghtDirection(element);
                        XYZ widthDir = CutsByDetailsHelperUtils.GetDetailWidthDirection(element);
                        XYZ normalForDepth = lengthDir.GetCrossProduct(widthDir)?.Normalize();
                        if (normalForDepth != null)
                        {
                            return locationPoint + normalForDepth * depth;
                        }
                    }
                }
            }
            catch { }
            return null;
        }
    }
}
