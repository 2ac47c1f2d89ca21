/*
 * Turns a rounded-tenon detail that cuts a beam into a mortise cut on the beam's nearest side
 * face, together with any drill cuts attached to that same detail. Calculate filters the request,
 * builds the mortise through CreateMortiseCutFromElement, then passes each drill request taken
 * from the detail to the injected drill parser and appends what it returns. The mortise takes its
 * insertion point from the detail's connector, its sizes from the "CNC" parameters, and its face,
 * position and left and right side planes from the beam's plane data. Exceptions are caught:
 * Calculate then returns an empty list and the builder returns null.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RoundHoleCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.TenonCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts
{
    /// <summary>
    /// Connection by mortise (mortiseByTenon)
    /// </summary>
    public class MortiseByTenonDetailCutParser : ICutParser
    {
        /// <summary>
        /// Injected parser for the detail's drill cuts; when it is null, drill details are skipped
        /// and only the mortise is returned.
        /// </summary>
        ICutParser _drillByDetailParser;
        public MortiseByTenonDetailCutParser(ICutParser drillByDetailParser)
        {
            _drillByDetailParser = drillByDetailParser;
        }
        /// <summary>
        /// Same flow as the mortise-by-mortise parser, but accepts the request only when the
        /// cutting element is a rounded tenon.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            // An exception anywhere, including inside the drill parser, discards the cuts gathered
            // so far and falls through to the empty result.
            try
            {
                // A cutting element that is not a FamilyInstance becomes null in the cast and is
                // left to IsRoundedTenon to reject.
                if (cut != null && cut.Type == CutType.RoundedTenonMortise && cut.CuttingElement != null && TenonByDetailCutParser.IsRoundedTenon(cut.CuttingElement as FamilyInstance))
                {
                    List<ICut> cuts = new List<ICut>();
                    // A null mortise does not stop the drill step, so drill cuts can still be
                    // returned alone.
                    MortiseCut mortiseCut = CreateMortiseCutFromElement(beam, cut.CuttingElement as FamilyInstance);
                    if (mortiseCut != null)
                        cuts.Add(mortiseCut);
                    if (_drillByDetailParser != null)
                    {
                        // Drill requests come from the same tenon instance that defined the
                        // mortise.
                        List<CutInfo> drillCuts = DrillCutByDetailParser.ExtractDrillDetailsCuts(cut.CuttingElement as FamilyInstance);
                        if (!CollectionUtils.IsNullOrEmptyIList(drillCuts))
                        {
                            // Each drill result is appended after the mortise, so the mortise
                            // stays first in the list when it exists.
                            foreach (var c in drillCuts)
                                cuts.AddRange(_drillByDetailParser.Calculate(beam, c));
                        }
                    }
                    // The list may be empty when neither the mortise nor any drill cut could be
                    // built.
                    return cuts;
                }
            }
            catch { }
            // Callers always get a list, never null.
            return new List<ICut>();
        }

        /// <summary>
        /// Unlike the mortise-by-mortise version, no applied transform is used here: the connector
        /// point and length direction are compared with the beam planes as read.
        /// </summary>
        public static MortiseCut CreateMortiseCutFromElement(IParsedElement beamM, FamilyInstance tenon)
        {
            try
            {
                if (beamM != null && tenon != null)
                {
                    // The connector point is used as read; it is not moved by the beam's applied
                    // transform.
                    XYZ locationPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(tenon);
                    double length = tenon.GetParameter_InstanceOrType("CNC Length")
                                    .GetParameterValueAsDoubleNotNullable();
                    // A zero "CNC Length" stops the cut, as the detail has no usable size.
                    if (locationPoint != null && !DoubleUtilities.IsDoublesEqual(0, length))
                    {
                        // Of the beam's side faces, the one nearest the connector point becomes
                        // the cut face.
                        Plane cutPlane = beamM.BP.FindNearestSidePlaneToPoint(locationPoint);
                        if (cutPlane != null)
                        {
                            // NotInitialized means the face normal matched no known position, and
                            // the method returns null.
                            CutPosition cutPossition = beamM.BP.FindPositionByNormal(cutPlane.Normal);
                            if (cutPossition != CutPosition.NotInitialized)
                            {
                                Plane leftPlane = null, rightPlane = null;
                                // Both side planes are filled by reference and both are needed:
                                // the right one for the reference distance, the left one for the
                                // angle.
                                beamM.BP.FindLeftRightSidePlanesForCutPossition(cutPlane, ref leftPlane, ref rightPlane);
                                // Type is RoundedTenonMortise for a round "CNC" shape and
                                // TenonMortiseSquare otherwise; DistanceFromReferenceSide is the
                                // point's distance to its projection on the right side plane.
                                if (leftPlane != null && rightPlane != null)
                                {
                                    // Cut depth is the distance from the connector point to the
                                    // nearest side face plus "CNC Depth".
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
                                        CutPositionPlane = cutPlane,
                                        LeftSidePlane = leftPlane,
                                        RightSidePlane = rightPlane,
                                    };
                                    // The length direction is read straight from the detail,
                                    // matching the untransformed point.
                                    XYZ detailLenghtDirection = CutsByDetailsHelperUtils.GetDetailLenghtDirection(tenon);
                                    // The angle is measured in the cut face plane against the left
                                    // side plane normal, using the untransformed length direction.
                                    cut.Angle = detailLenghtDirection.GetAngleOnPlane(leftPlane.Normal, cutPlane.Normal);
                                    // The side planes are already set in the initializer, so only
                                    // the angle is added here.
                                    return cut;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            // Reached when any lookup fails or throws.
            return null;
        }
    }
}
