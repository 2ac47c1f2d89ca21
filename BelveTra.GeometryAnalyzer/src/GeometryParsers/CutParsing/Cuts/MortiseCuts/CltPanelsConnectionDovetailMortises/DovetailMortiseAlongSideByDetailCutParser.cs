/*
 * Turns a detail family instance for a dovetail mortise on a CLT panel into one DovetailMortise
 * cut. Calculate checks the cut type and recognises the instance with
 * IsDovetailMortiseAlongSideCutElement. It reads the width, half the depth and the length from
 * parameters, maps the instance's location and orientation through the element's applied
 * transform, and finds the bounding face nearest the location along facing×hand. That face's
 * position selects a side mortise (Left/Right) or a front mortise (FenceSide/FenceOpSide), which
 * decides how the location, planes and angle are adjusted before the cut is filled. Any failed
 * check or exception gives an empty list.
 */
using System.Collections.Generic;
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using BelveTra.Utilities;
using System;
using System.Linq;
using Application = Autodesk.Revit.ApplicationServices.Application;
using BelveTra.Geometry;
using BelveTra.Utilities.Extensions;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities.GenericUtils;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.ExtensionMethods;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts.CltPanelsConnectionDovetailMortises
{
    public class DovetailMortiseAlongSideByDetailCutParser : ICutParser
    {
        DocumentContainer _docH;

        public DovetailMortiseAlongSideByDetailCutParser(DocumentContainer docH) 
        {
            _docH = docH;
        }
        public List<ICut> Calculate(IParsedElement element, CutInfo cutInfo)
        {
            try
            {
                FamilyInstance cuttingElement = cutInfo?.CuttingElement as FamilyInstance;
                if (cutInfo != null &&
                    cutInfo.Type == CutType.DovetailMortiseAlongSideByDetail &&
                    cuttingElement != null &&
                    IsDovetailMortiseAlongSideCutElement(cuttingElement) == true)
                {
                    // Width comes from the type parameter "t", depth is half of the type parameter
                    // "CNC Depth", and length comes from the instance parameter "CNC Length". A
                    // zero in any of the three stops parsing.
                    double cutWidth = cuttingElement.GetTypeElement().GetParameter("t").GetParameterValueAsDoubleNotNullable();
                    double cutDepth = cuttingElement.GetTypeElement().GetParameter("CNC Depth").GetParameterValueAsDoubleNotNullable() / 2;
                    double cutLength = cuttingElement.GetParameter("CNC Length").GetParameterValueAsDoubleNotNullable();

                    if (!cutWidth.IsDoubleEqual(0) && !cutDepth.IsDoubleEqual(0) && !cutLength.IsDoubleEqual(0))
                    {
                        // Instance geometry is mapped through the element's applied transform, if
                        // any, so it is compared in the same frame as the element's bounding
                        // planes.
                        Transform transform = Transform.Identity;
                        if (element.PV.AppliedTransform != Transform.Identity)
                            transform = element.PV.AppliedTransform;

                        XYZ locationPoint = transform.OfPoint(cuttingElement.GetLocationPointPoint());

                        // The location must fall inside the element's bounds, using the 0.017
                        // tolerance as given. Instances outside the element produce no cut.
                        if (locationPoint != null &&
                            element.BP.IsPointInside(locationPoint, true, 0.017) == true)
                        {
                            // Facing × hand is the normal of the family's working plane. A zero
                            // result means the two orientations are parallel, and the instance is
                            // skipped.
                            XYZ normalFacingHand = transform.OfVector(cuttingElement.FacingOrientation).GetCrossProduct(transform.OfVector(cuttingElement.HandOrientation));

                            if (normalFacingHand != null &&
                                PointUtils.IsTwoPointsEqualByDoubleComparison(normalFacingHand, XYZ.Zero) == false)
                            {
                                XYZ normalFacingHandOp = normalFacingHand.Negate();

                                Plane normalPlane1 = element.BP.FindPlaneByNormal(normalFacingHandOp);
                                Plane normalPlane2 = element.BP.FindPlaneByNormal(normalFacingHand);

                                if (normalPlane1 != null && normalPlane2 != null)
                                {
                                    // After this swap, normalPlane1 is the bounding face nearer
                                    // the location point, the face the mortise is cut into. For
                                    // example, with distances 0.9 and 0.1, the 0.1 plane becomes
                                    // normalPlane1.
                                    if (normalPlane2.DistanceTo(locationPoint) < normalPlane1.DistanceTo(locationPoint))
                                        SwapUtills.Swap(ref normalPlane1, ref normalPlane2);

                                    CutPosition ketPossition = element.BP.FindPositionByNormal(normalPlane1.Normal);

                                    if (ketPossition == CutPosition.FenceSide ||
                                        ketPossition == CutPosition.FenceOpSide ||
                                        ketPossition == CutPosition.Left ||
                                        ketPossition == CutPosition.Right)
                                    {
                                        // Left or Right faces give the along-side type. FenceSide
                                        // and FenceOpSide give the front type. Any other position
                                        // ends with an empty list.
                                        CutType cutType = ketPossition == CutPosition.Left || ketPossition == CutPosition.Right ?
                                            CutType.DovetailMortiseAlongSideByDetail : CutType.DovetailMortiseFrontAlongSideByDetail;

                                        XYZ locationLineVector = transform.OfVector(cuttingElement.FacingOrientation);

                                        if (cutType == CutType.DovetailMortiseFrontAlongSideByDetail)
                                        {
                                            // For a front mortise, the point is moved half of "CNC
                                            // Depth" along the far plane's normal. The planes are
                                            // then re-chosen along the facing direction, with the
                                            // nearer one kept as normalPlane1. If either plane is
                                            // missing, normalPlane1 can be null, and the next line
                                            // throws into the catch.
                                            locationPoint += normalPlane2.Normal * cutDepth;

                                            normalPlane1 = element.BP.FindPlaneByNormal(locationLineVector);
                                            normalPlane2 = element.BP.FindPlaneByNormal(locationLineVector.Negate());

                                            if (normalPlane1 != null && normalPlane2 != null &&
                                                normalPlane2.DistanceTo(locationPoint) < normalPlane1.DistanceTo(locationPoint))
                                            {
                                                SwapUtills.Swap(ref normalPlane1, ref normalPlane2);
                                            }
                                        }

                                        // In the front case, this position comes from the
                                        // re-chosen facing-direction plane, not from the face
                                        // nearest the original location.
                                        CutPosition cutPosition = element.BP.FindPositionByNormal(normalPlane1.Normal);

                                        Plane lp = null;
                                        Plane rp = null;
                                        element.BP.FindLeftRightSidePlanesForCutPossition(normalPlane1, ref lp, ref rp);

                                        if (lp != null && rp != null)
                                        {
                                            // The angle stays at 90° when the side case cannot
                                            // find both end planes.
                                            double angle = GeometryDataCalculation.HalfPi;
                                            
                                            if (cutType == CutType.DovetailMortiseAlongSideByDetail)
                                            {
                                                // When the facing direction equals the right plane's
                                                // normal, the point is moved to the far end of the
                                                // cut and the direction reversed. For example, with
                                                // a length of 2, a point at x=0 facing +x becomes
                                                // x=2 facing −x.
                                                if (locationLineVector.AreEqual(rp.Normal))
                                                {
                                                    locationPoint += cutLength * locationLineVector;
                                                    locationLineVector = locationLineVector.Negate();
                                                }

                                                Plane face1Plank = null;
                                                Plane face2Plank = null;
                                                element.BP.FindEndSidePlanesForCutPossition(normalPlane1, lp, ref face1Plank, ref face2Plank);
                                                if (face1Plank != null && face2Plank != null)
                                                {
                                                    // The angle is measured between the cut direction
                                                    // and the second end plane's normal, on the face the
                                                    // mortise is cut into.
                                                    angle = locationLineVector.GetAngleOnPlane(face2Plank.Normal, normalPlane1);
                                                }
                                             }
                                            else
                                            {
                                                Plane es = element.BP.GetBoundingPlaneByPosition(ketPossition);
                                                // For a front mortise, the angle runs from the right
                                                // plane's normal to the cut direction, measured on
                                                // the bounding plane of the originally nearest face.
                                                angle = rp.Normal.GetAngleOnPlane(locationLineVector, es);
                                            }

                                            DovetailMortise dv = new DovetailMortise();
                                            dv.CutData = cutInfo;
                                            dv.Type = cutType;
                                            // The cross measure uses the adjusted point: the far
                                            // end in the reversed side case, or the depth-shifted
                                            // point in the front case.
                                            dv.CrossMeas = locationPoint.DistanceTo(rp);

                                            if (cutType == CutType.DovetailMortiseFrontAlongSideByDetail)
                                                locationPoint = transform.OfPoint(cuttingElement.GetLocationPointPoint());

                                            dv.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(locationPoint, element.BP.StartPlaneForDistance);
                                            dv.Angle = angle;
                                            // Bevel and rotation are always 90° for these cuts.
                                            dv.Bevel = GeometryDataCalculation.HalfPi;
                                            dv.Rotation = GeometryDataCalculation.HalfPi;
                                            dv.Position = cutPosition;
                                            dv.CutLength = cutLength;
                                            dv.CutDepth = cutDepth;
                                            dv.CutWidth = cutWidth;

                                            // Orientation is only set for side mortises. Front
                                            // mortises keep the DovetailMortise default.
                                            if (ketPossition == CutPosition.Left || ketPossition == CutPosition.Right)
                                            {
                                                dv.Orientation = ketPossition == CutPosition.Left ? VectorDirection.Left : VectorDirection.Right;
                                            }

                                            return new List<ICut>() { dv };
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return new List<ICut>();
        }

        /// <summary>
        /// An element counts as this mortise only if its lowercased detail command name is "clt-l"
        /// and all listed type and instance parameters exist. A null element, a missing command
        /// name or any exception gives false.
        /// </summary>
        public static bool IsDovetailMortiseAlongSideCutElement(Autodesk.Revit.DB.Element e)
        {
            try
            {
                if (e != null)
                {
                    List<string> names = new List<string>() { "clt-l" };
                    return names.Any(c => c == e.GetDetailCommandName(false, "bririnex").ToLower()) &&
                    e.GetTypeElement().GetParameter("Champer Angle") != null &&
                    e.GetTypeElement().GetParameter("Champer Length") != null &&
                    e.GetTypeElement().GetParameter("Champer Depth") != null &&
                    e.GetTypeElement().GetParameter("b") != null &&
                    e.GetTypeElement().GetParameter("d") != null &&
                    e.GetTypeElement().GetParameter("t") != null &&
                    e.GetParameter("CNC Length") != null &&
                    e.GetParameter("CNC Width") != null &&
                    e.GetParameter("CNC Depth") != null;
                }
            }
            catch 
            { 
            }
            return false;
        }
    }
}
