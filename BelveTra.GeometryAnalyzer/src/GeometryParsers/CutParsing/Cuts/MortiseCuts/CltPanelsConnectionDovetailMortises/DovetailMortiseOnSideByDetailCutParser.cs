/*
 * Turns a family instance recognised as a "clt-x" detail into one free-contour cut on a parsed
 * element. Calculate reads the CNC width, depth and length, maps the instance's location and
 * orientations through the element's applied transform, and picks whichever of the two element
 * faces normal to the detail lies nearer the location. On that face it builds a rectangular
 * four-line loop. If ProfileByVectorsAnalyzer returns a closed profile, the loop becomes a
 * FreeContourCut with that face's position and side planes. IsDovetailMortiseOnSideCutElement is
 * the static gate that checks the command name and the required parameters.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.ExtensionMethods;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities.Extensions;
using BelveTra.Utilities.GenericUtils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts.CltPanelsConnectionDovetailMortises
{
    public class DovetailMortiseOnSideByDetailCutParser : ICutParser
    {
        DocumentContainer _docH;
        public DovetailMortiseOnSideByDetailCutParser(DocumentContainer docH)
        {
            _docH = docH;
        }

        /// <summary>
        /// Returns a one-item list or an empty list, never null; every failed check and every
        /// exception thrown inside falls through to the empty list at the end.
        /// </summary>
        public List<ICut> Calculate(IParsedElement element, CutInfo cutInfo)
        {
            // Cast with "as", so a cutting element that is not a FamilyInstance becomes null and
            // fails the check below.
            FamilyInstance dovtailMortise = cutInfo?.CuttingElement as FamilyInstance;
            try
            {
                if (cutInfo != null && cutInfo.Type == CutType.DovetailMortiseOnSideByDetail && dovtailMortise != null
                    && IsDovetailMortiseOnSideCutElement(dovtailMortise))
                {
                    double champerLenght = dovtailMortise.GetParameter_InstanceOrType("t").GetParameterValueAsDoubleNotNullable();
                    double bottomLenght = dovtailMortise.GetParameter_InstanceOrType("CNC Width").GetParameterValueAsDoubleNotNullable();
                    double depth = dovtailMortise.GetParameter_InstanceOrType("CNC Depth").GetParameterValueAsDoubleNotNullable();
                    // Half of "CNC Length" is how far the rectangle reaches along the hand
                    // direction; for example, a CNC Length of 0.8 places the far edge 0.4 from the
                    // location point.
                    double approxApplicationLenght = dovtailMortise.GetParameter_InstanceOrType("CNC Length").GetParameterValueAsDoubleNotNullable() / 2;
                    // A zero width, depth or half-length stops here, because the rectangle would
                    // collapse or the cut would have no depth.
                    if (!bottomLenght.IsDoubleEqual(0) && !depth.IsDoubleEqual(0) && !approxApplicationLenght.IsDoubleEqual(0))
                    {
                        // Identity is kept unless the element carries its own transform; every
                        // instance point and vector is passed through tr so it can be compared
                        // with the element's planes in BP.
                        Transform tr = Transform.Identity;
                        if (!element.PV.AppliedTransform.IsEqual(Transform.Identity))
                            tr = element.PV.AppliedTransform;
                        XYZ dovtailMortiseLocationPoint = tr.OfPoint(dovtailMortise.GetLocationPointPoint());
                        // The location must lie inside the element; otherwise the detail does not
                        // cut this element.
                        if (dovtailMortiseLocationPoint != null && element.BP.IsPointInside(dovtailMortiseLocationPoint))
                        {
                            // Facing crossed with hand gives the normal of the rectangle's plane;
                            // a zero result means the two orientations are parallel, and no face
                            // can be chosen.
                            XYZ normal = (tr.OfVector(dovtailMortise.FacingOrientation)).GetCrossProduct(tr.OfVector(dovtailMortise.HandOrientation));
                            if (normal != null && !normal.IsTwoPointsEqualByDoubleComparison(XYZ.Zero))
                            {
                                // Both faces whose normals are opposite along this axis are looked
                                // up; the swap below leaves the face nearer the location point in
                                // plane. For example, with distances of 0.1 and 0.5, the face at
                                // 0.1 becomes the cut face.
                                XYZ normal1 = normal.Negate();
                                Plane plane = element.BP.FindPlaneByNormal(normal1);
                                Plane plane1 = element.BP.FindPlaneByNormal(normal);
                                if (plane != null && plane1 != null)
                                {
                                    if (plane1.DistanceTo(dovtailMortiseLocationPoint) < plane.DistanceTo(dovtailMortiseLocationPoint))
                                        SwapUtills.Swap<Plane>(ref plane, ref plane1);
                                    // Position and left/right side planes are all derived from the
                                    // chosen face, so they must come after the swap.
                                    CutPosition cutPossition = element.BP.FindPositionByNormal(plane.Normal);
                                    Plane leftPlane = null, rightPlane = null;
                                    element.BP.FindLeftRightSidePlanesForCutPossition(plane, ref leftPlane, ref rightPlane);
                                    if (cutPossition != CutPosition.NotInitialized && leftPlane != null && rightPlane != null)
                                    {
                                        // The second pair of corners sits half a length along the
                                        // hand direction; if that point falls outside the element,
                                        // the opposite direction is used so the rectangle stays
                                        // within the element.
                                        XYZ locationPointCrossCut = dovtailMortiseLocationPoint + tr.OfVector(dovtailMortise.HandOrientation) * approxApplicationLenght;
                                        if (!element.BP.IsPointInside(locationPointCrossCut))
                                            locationPointCrossCut = dovtailMortiseLocationPoint + tr.OfVector(dovtailMortise.HandOrientation.Negate()) * approxApplicationLenght;
                                        // Corners 0 and 1 lie at the location point and corners 2
                                        // and 3 at the cross point, each offset by half the width
                                        // along facing; a width of 0.2 puts them 0.1 either side.
                                        var ptsUpBottom = new List<XYZ>()
                                                {
                                                    dovtailMortiseLocationPoint + tr.OfVector(dovtailMortise.FacingOrientation) * bottomLenght/2,
                                                    dovtailMortiseLocationPoint + tr.OfVector(dovtailMortise.FacingOrientation.Negate()) * bottomLenght/2,
                                                    locationPointCrossCut + tr.OfVector(dovtailMortise.FacingOrientation) * bottomLenght/2,
                                                    locationPointCrossCut + tr.OfVector(dovtailMortise.FacingOrientation.Negate()) * bottomLenght/2
                                                };

                                        // The order 0→1→3→2→0 walks around the rectangle's edges;
                                        // joining 1 to 2 would instead cross a diagonal and break
                                        // the closed-loop check.
                                        var crvs = new List<Curve>()
                                            {
                                                PointExtensions.NewLine(ptsUpBottom[0], ptsUpBottom[1]),
                                                PointExtensions.NewLine(ptsUpBottom[1], ptsUpBottom[3]),
                                                PointExtensions.NewLine(ptsUpBottom[3], ptsUpBottom[2]),
                                                PointExtensions.NewLine(ptsUpBottom[2], ptsUpBottom[0])
                                            };

                                        // Only a closed loop is accepted; the curves are made
                                        // contiguous before the profile is stored in the cut.
                                        var profileByVectors = ProfileByVectorsAnalyzer.GetProfileByVectors(crvs, plane, element.PV, true);
                                        if (profileByVectors != null && profileByVectors.Profile.AllCurvesStartingFromLeftSide.IsClosedLoop())
                                        {
                                            ProfileByVectorsAnalyzer.MakeCurvesContiguous(profileByVectors);
                                            List<ICut> cuts = new List<ICut>() {
                                                    new FreeContourCut(cutInfo)
                                                    {
                                                        // The result is typed as a general free contour
                                                        // rather than a dovetail type, and its depth is the
                                                        // raw "CNC Depth".
                                                        Type = CutType.FreeContourCut,
                                                        Position = cutPossition,
                                                        CutPositionPlane = plane,
                                                        LeftSidePlane = leftPlane,
                                                        RightSidePlane = rightPlane,
                                                        ProfileContour = profileByVectors,
                                                        CutDepth = depth
                                                    }
                                                };
                                            return cuts;
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception) { }
            return new List<ICut>();
        }

        /// <summary>
        /// Returns true only when the lower-cased detail command name equals "clt-x", the type
        /// element has all six named parameters and the instance has all three CNC parameters. A
        /// null element or any exception from these lookups returns false.
        /// </summary>
        public static bool IsDovetailMortiseOnSideCutElement(Element e)
        {
            try
            {
                if (e != null)
                {
                    List<string> detailCuts = new List<string>()
                {
                    "clt-x"
                };
                    return (detailCuts.Any(
                        c => c == CutsByDetailsHelperUtils.GetDetailCommandName(e).ToLower())
                        && e.GetTypeElement().GetParameter("Champer Angle") != null
                        && e.GetTypeElement().GetParameter("Champer Length") != null
                        && e.GetTypeElement().GetParameter("Champer Depth") != null
                        && e.GetTypeElement().GetParameter("b") != null
                        && e.GetTypeElement().GetParameter("d") != null
                        && e.GetTypeElement().GetParameter("t") != null
                        && e.GetParameter("CNC Length") != null
                        && e.GetParameter("CNC Width") != null
                        && e.GetParameter("CNC Depth") != null
                    );
                }
            }
            catch { }
            return false;
        }
    }
}
