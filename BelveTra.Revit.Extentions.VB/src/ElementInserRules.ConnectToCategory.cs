/*
 * Places an inserted family instance against the nearest element of chosen categories, and
 * computes insertion points along a curve. ProceedConnect2Category reads the connection rules and
 * casts a search line from the instance, either vertically or horizontally across its curve. It
 * repeats the search in every document of a DocumentContainer, mapping points into and back out of
 * each one, then keeps the hit closest to the instance. For that hit it records the attachment,
 * copies parameters, stores the distance and deck slope, and returns the offset vector.
 * GetPointsOnLineByRuleParameters either spaces points evenly or, through GetPoints, places them
 * where intersection curves cross the curve in plan. Errors are swallowed, so callers get a zero
 * vector or null.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.Extentions.MEP.Common;

namespace BelveTra.Revit.Extentions.VB
{
    public partial class ElementInserRules : BelveTra.Revit.Extentions.InsertElements.InsertElements.ElementInserRules
    {
        /// <summary>
        /// Returns the vector from the instance's location point to the chosen hit. Returns
        /// XYZ.Zero when a required rule parameter or the distance parameter is missing, when
        /// nothing is hit, or when any step throws.
        /// </summary>
        private XYZ ProceedConnect2Category(ref FamilyInstance oFamilyInstance,RuleParameterSet oRuleParameterSet, Curve oCurve)
        {
            XYZ retVal = XYZ.Zero;

            try
            {
                // The slope is copied from the host and the document regenerated first, so the
                // location and geometry read below reflect the copied slope.
                CopySlopeFromHost(oFamilyInstance, HostUtils.GetHost(oFamilyInstance), oCurve);
                var oDoc = _uiApp.ActiveUIDocument.Document;
                DocumentRefreshUtils.RegenerateDocument(_uiApp.ActiveUIDocument.Document);
                var oDocContainer = new DocumentContainer(_uiApp, true);

                // ConnectionType "H" selects a horizontal search and also drives the extra
                // horizontal processing; any other non-empty value searches along Z.
                var cType = oRuleParameterSet.GetRuleParameter("ConnectionType");

                if (cType == null)
                    return retVal;

                if (string.IsNullOrEmpty(cType.ValueString))
                    return retVal;

                // Only the presence of ConnectionDirection is checked here; its value is read
                // again further down to set the search sense.
                var cDir = oRuleParameterSet.GetRuleParameter("ConnectionDirection");

                if(cDir == null)
                    return retVal;

                var cC2C = oRuleParameterSet.GetRuleParameter("Connect2Category");

                if (cC2C == null)
                    return retVal;

                // The curve's XY direction is used only to build the horizontal search vector.
                XYZ rulledVector = BelveTra.Geometry.VectorUtils.GetVectorOfCurveByXY(oCurve);

                string cC2C_str = oRuleParameterSet.GetValueString("Connect2Category");
                // A non-numeric Connect2Category throws here and ends in the outer catch, which
                // returns the zero vector. The value -1 means every category listed for the
                // connection type.
                int cC2C_int = Conversions.ToInteger(cC2C_str);

                // The distance-to-curve parameter is required because the result distance is
                // written to it; without it nothing is placed.
                Parameter iParam_dist2curve = this.GetDistanceToParameter(oFamilyInstance);

                if (iParam_dist2curve == null)
                    return retVal;

                Parameter iParam_connrotation = ParameterUtilsAc.GetParameter(oFamilyInstance, "Connection Rotation");
                // The deck slope parameter may be null, in which case the slope step at the end is
                // skipped.
                Parameter iParam_deckslope = ParameterUtilsAc.GetParameter(oFamilyInstance, BelveTra.Revit.Extentions.MEP.Common.HangersManager.DeckSlope_ParameterName);

                List<BuiltInCategory> cCs = new List<BuiltInCategory>();

                if (cC2C_int == -1)
                {
                    // Rows whose Id is "-1" are skipped; every other Id is cast straight to a
                    // BuiltInCategory.
                    var dt = BelveTra.Revit.Extentions.InsertElements.InsertElements.InsertElementsControler.GetConnect2CategoryData(_uiApp.ActiveUIDocument.Document, cType.ValueString);

                    foreach (System.Data.DataRow dr in dt.Rows)
                    {
                        if (Operators.CompareString(dr["Id"].ToString(), "-1", false) != 0)
                        {
                            BuiltInCategory c = (BuiltInCategory)Conversions.ToInteger(dr["Id"]);
                            cCs.Add(c);
                        }
                    }
                }
                else
                {
                    cCs.Add((BuiltInCategory)cC2C_int);
                }

                string elementsUniqId = oFamilyInstance.UniqueId;
                XYZ elementsLocation = LocationUtils.GetLocationPointPoint(oFamilyInstance);

                XYZ searchVector = XYZ.BasisZ;

                // For "H" the cross product with Z gives a horizontal direction perpendicular to
                // the curve in plan.
                if (Operators.CompareString(cType.ValueString, "H", false) == 0)
                    searchVector = VectorUtils.GetCrossProduct(rulledVector, XYZ.BasisZ);

                // Fallback reach used when no usable IntersectionMaxDistance is set.
                double maxLength = 999000;// just a very big number that will cover all task's distance

                try
                {
                    // The rule value is in document units and is converted to internal length.
                    // Values within 0.001 of zero keep the fallback, and read errors are ignored.
                    double maxDist_param = oRuleParameterSet.GetValueDouble("IntersectionMaxDistance", 0d);


                    if (Math.Abs(maxDist_param) > 0.001)
                        maxLength = maxDist_param.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);
                }
                catch (Exception ex)
                {
                }

                var direction = oRuleParameterSet.GetValueString("ConnectionDirection");

                // "B" and "L" make maxLength negative, so the search segment and outline run
                // opposite to searchVector; "A" is handled later as both ways.
                if (Operators.CompareString(direction, "B", false) == 0 || Operators.CompareString(direction, "L", false) == 0)
                    maxLength *= -1;


                // Collects hits from every category and document, already converted to
                // main-document coordinates.
                List<PointAndElement> intersectionPoints = new List<PointAndElement>();

                foreach (BuiltInCategory cat in cCs)
                {

                    foreach (DocumentInfo docInfo in oDocContainer.AllDocumentsInfo)
                    {
                        // Start and direction are mapped into this document's coordinates so the
                        // collector and intersections work in its space; hits are mapped back
                        // before being stored.
                        XYZ localStart = docInfo.OfPointInInstance(elementsLocation);
                        XYZ localVector = docInfo.OfVectorInInstance(searchVector);
                        Line localLineUnbound = LineUtils.NewLineUnbound(localStart, localVector);

                        // Candidates are limited to an outline spanning the start point and the
                        // far end of the search segment.
                        FilteredElementCollector collector =

                            FilteredElementCollectorUtils.GetFilteredElementCollectorByOutlinePointsVertical(docInfo.Doc, localStart, localStart + (localVector * maxLength));

                        Line localLineBound = LineUtils.NewLineBound(localStart, localStart + (localVector * maxLength));

                        // "A" searches both sides: with maxLength 10, the outline and segment run
                        // from start minus 10 to start plus 10 along the vector, 20 units in all.
                        if (Operators.CompareString(direction, "A", false) == 0)
                        {
                            collector =

                                FilteredElementCollectorUtils.GetFilteredElementCollectorByOutlinePointsVertical(docInfo.Doc, localStart + (localVector * maxLength * -1), localStart + (localVector * maxLength));

                            localLineBound = LineUtils.NewLineBound(localStart + (localVector * maxLength * -1), localStart + (localVector * maxLength));
                        }

                        collector.OfCategory(cat);

                        // Reference planes are collected by class from the current document, with
                        // no outline or category filter. Their hit comes from the plane
                        // intersection below.
                        if (cat == BuiltInCategory.OST_CLines)// Reference Planes
                            collector =
                                FilteredElementCollectorUtils.GetFilteredElementCollectorByClass(docInfo.Doc, typeof(ReferencePlane));

                        // Each candidate is tested against the unbounded line, then filtered by
                        // the bounded segment.
                        foreach (Element el in collector)
                        {

                            bool isConnectedToCurrentElement = false;

                            List<Element> subOf = null;
                            // Elements whose super-component chain contains the instance are
                            // skipped, so it does not attach to itself; the chain is checked only
                            // when it has more than one entry.
                            SubComponentsUtils.GetAllSuperComponents(el, ref subOf);

                            if (subOf != null)
                                if (subOf.Count > 1)
                                {
                                    foreach (Element sub in subOf)
                                    {
                                        if (Operators.CompareString(sub.UniqueId, elementsUniqId, false) == 0)
                                        {
                                            isConnectedToCurrentElement = true;
                                            break;
                                        }
                                    }

                                }

                            if (isConnectedToCurrentElement)
                                continue;

                            List<PointAndElement> locIntersections = null;

                            // The second call with the flag cleared runs only when the first finds
                            // no intersections.
                            PointAndElement.FindIntersectionsMethod(localLineUnbound, el, ref locIntersections, true);

                            if (locIntersections.Count == 0)
                                PointAndElement.FindIntersectionsMethod(localLineUnbound, el, ref locIntersections, false);

                            // Reference planes are cut with the bounded line, and the plane is
                            // kept as additional data so the deck slope can be taken from its
                            // normal.
                            if (el is ReferencePlane)
                            {
                                ReferencePlane refPlane = (ReferencePlane)el;
                                XYZ localInts = IntersectionUtils.LinePlaneIntersection(refPlane.GetPlane(), localLineBound);

                                if (localInts is object)
                                {
                                    if (locIntersections is null)
                                        locIntersections = new List<PointAndElement>();
                                    locIntersections.Add(new PointAndElement(localInts, refPlane, refPlane.GetPlane()));
                                }
                            }

                            if (locIntersections is object)
                            {
                                foreach (PointAndElement pe in locIntersections)
                                {
                                    // A hit is kept only if a perpendicular projection onto the
                                    // bounded search segment exists, which drops hits the
                                    // unbounded line found outside the allowed range.
                                    XYZ lint0 = ProjectionUtils.GetPointProjectedPerpendicular(localLineBound, pe.Point);

                                    if (lint0 is object)
                                    {
                                        // The stored point is in main-document coordinates, so
                                        // hits from different documents can be compared.
                                        XYZ lint = docInfo.OfPointInMainDocument(pe.Point, false);
                                        intersectionPoints.Add(new PointAndElement(lint, pe.Element, pe.AdditionalData));
                                    }

                                }
                            }
                        }
                    }
                }

                if (intersectionPoints.Count > 0)
                {

                    // The winner is the hit nearest the instance location across all categories
                    // and documents.
                    PointAndElement closestPoint = PointAndElement.GetNearestPoint(elementsLocation, intersectionPoints);

                    // The attachment is recorded, Structural and Construction parameters are
                    // copied from the hit element, and the hit element is cut.
                    HangersManager.AddNewAttachment(oFamilyInstance, closestPoint, cType.ValueString);

                    ParameterCopier.CopyParametersFromConnectsToInsertedElement(closestPoint.Element, oFamilyInstance, GroupTypeId.Structural,true, true);
                    ParameterCopier.CopyParametersFromConnectsToInsertedElement(closestPoint.Element, oFamilyInstance, GroupTypeId.Construction,true, true);
                    CutConnected(closestPoint.Element, oFamilyInstance);

                    // The hit is projected onto the placement curve, and the gap is stored; a hit
                    // 3 units straight above the curve stores 3.
                    XYZ projInt = ProjectionUtils.GetPointProjected(oCurve, closestPoint.Point);

                    double dist = projInt.DistanceTo(closestPoint.Point);
                    iParam_dist2curve.Set(dist);

                    // This vector is the method's result.
                    retVal = VectorUtils.GetVector(elementsLocation, closestPoint.Point);

                    try
                    {
                        // Horizontal connections get extra processing against the hit element; its
                        // failures are ignored so the attachment already made stays.
                        if (Operators.CompareString(cType.ValueString, "H", false) == 0)
                        {
                            HangersManager tl = new HangersManager(_uiApp, "InsertElements");
                            tl.ProceedHorizontal(oFamilyInstance, closestPoint.Element);
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    try
                    {
                        // Deck slope is set only for non-horizontal types and only when the
                        // parameter exists.
                        if (iParam_deckslope is object && Operators.CompareString(cType.ValueString, "H", false) != 0)
                        {
                            if (closestPoint.AdditionalData is PlanarFace)
                            {
                                PlanarFace pf = (PlanarFace)closestPoint.AdditionalData;
                                XYZ normal = closestPoint.AdditionalDataNormal;

                                if (!BelveTra.Geometry.VectorUtils.IsCollinearVectors(XYZ.BasisZ, normal, 0.001))
                                {
                                    // The angle from Z to the face normal is measured about the
                                    // reversed hand orientation in the 0 to 2π range.
                                    double angl = XYZ.BasisZ.AngleOnPlaneTo(normal, oFamilyInstance.HandOrientation * -1);

                                    // Angles within π/2 of 2π become negative: 6.109 rad (about
                                    // 350°) becomes 6.109 − 6.283 = −0.175 rad, about −10°.
                                    if (Math.Abs((2 * Math.PI) - angl) < (Math.PI / 2))
                                        angl -= (2 * Math.PI);

                                    iParam_deckslope.Set(angl);
                                }
                                else
                                {
                                    iParam_deckslope.Set(0);
                                }
                            }
                            else if (closestPoint.AdditionalData is Plane)
                            {
                                Plane pf = (Plane)closestPoint.AdditionalData;
                                XYZ normal = closestPoint.AdditionalDataNormal;

                                // A plane normal whose Z is below 0.001 is reversed before
                                // measuring; face normals are used as given.
                                if (normal.Z < 0.001)
                                    normal *= -1;

                                if (!BelveTra.Geometry.VectorUtils.IsCollinearVectors(XYZ.BasisZ, normal, 0.001))
                                {
                                    double angl = XYZ.BasisZ.AngleOnPlaneTo(normal, oFamilyInstance.HandOrientation * -1);

                                    if (Math.Abs((2 * Math.PI) - angl) < (Math.PI / 2))
                                        angl -= (2 * Math.PI);

                                    iParam_deckslope.Set(angl);
                                }
                                else
                                {
                                    iParam_deckslope.Set(0);
                                }
                            }
                            else
                            {
                                // Hits with other kinds of additional data set the slope to zero.
                                iParam_deckslope.Set(0);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }


                // Regenerating after the parameter changes makes them visible to later steps.
                DocumentRefreshUtils.RegenerateDocument(_uiApp.ActiveUIDocument.Document);


            }
            catch (Exception ex)
            {

            }

            return retVal;
        }

        /// <summary>
        /// Scans CurveElements in the active document and keeps the ModelLines whose line style
        /// matches the given graphics style. Returns null instead of an empty list when none match
        /// or on error.
        /// </summary>
        private List<ModelLine> GetModelLines(GraphicsStyle lineGraphicsStyle)
        {

            try
            {
                // Styles are compared by integer id; ModelLines with no line style are skipped.
                int LINE_STYLE_ELEM_ID = lineGraphicsStyle.Id.IntegerValue;

                List<ModelLine> modelLines = new List<ModelLine>();

                var collector = FilteredElementCollectorUtils.GetFilteredElementCollectorByClass(_uiApp.ActiveUIDocument.Document, typeof(CurveElement));

                foreach (Element e in collector)
                {
                    if (e is ModelLine)
                    {
                        ModelLine ml = (ModelLine)e;
                        if (ml.LineStyle is object)
                            if (ml.LineStyle.Id.IntegerValue == LINE_STYLE_ELEM_ID)
                                modelLines.Add(ml);
                    }
                }

                if (modelLines.Count > 0)
                    return modelLines;
            }
            catch (Exception ex)
            {
            }

            return null;

        }

        /// <summary>
        /// Finds where the given lines cross oCurve in plan and returns the matching points on
        /// oCurve in 3D. Only a Line oCurve is handled, and only Line entries are tested. Returns
        /// null when oCurve is not a Line, when nothing crosses, or on error.
        /// </summary>
        private List<XYZ> GetPoints(Curve oCurve, List<Curve> lines)
        {

            try
            {
                if (oCurve is Line)
                {
                    List<XYZ> foundIntPoints = new List<XYZ>();

                    XYZ oCurve_S = CurveUtils.GetEndPoint(oCurve, 0);
                    XYZ oCurve_E = CurveUtils.GetEndPoint(oCurve, 1);
                    XYZ oCurveVector = VectorUtils.GetVectorOfCurve(oCurve);

                    // Both curves are flattened onto the lower end's Z so the crossing is found in
                    // plan, whatever their heights.
                    double lowestZ = oCurve_S.Z;

                    if (oCurve_E.Z < lowestZ)
                        lowestZ = oCurve_E.Z;

                    XYZ flatCurv_S = new XYZ(oCurve_S.X, oCurve_S.Y, lowestZ);
                    XYZ flatCurv_E = new XYZ(oCurve_E.X, oCurve_E.Y, lowestZ);

                    Line flatCurve = LineUtils.NewLineBound(flatCurv_S, flatCurv_E);

                    foreach (Curve rml in lines)
                    {

                        if (rml is Line)
                        {
                            XYZ ll_S = CurveUtils.GetEndPoint(rml, 0);
                            XYZ ll_E = CurveUtils.GetEndPoint(rml, 1);

                            XYZ flatLine_S = new XYZ(ll_S.X, ll_S.Y, lowestZ);
                            XYZ flatLine_E = new XYZ(ll_E.X, ll_E.Y, lowestZ);

                            Line flatLine = LineUtils.NewLineBound(flatLine_S, flatLine_E);

                            XYZ flatIntersection = IntersectionUtils.GetCurvesIntersectionPoint(flatCurve, flatLine);

                            if (flatIntersection is object)
                            {
                                // A vertical line through the plan crossing is intersected with
                                // the sloped curve to recover the height. With oCurve from (0,0,0)
                                // to (10,0,5) and a plan crossing at x = 4, the point is (4,0,2).
                                Line normalLine = LineUtils.NewLineUnbound(flatIntersection, XYZ.BasisZ);

                                XYZ intersectionPoint = IntersectionUtils.GetCurvesIntersectionPoint(oCurve, normalLine);

                                if (intersectionPoint is object)
                                {
                                    // Points within 0.001 of one already found are dropped, so
                                    // lines meeting at the same spot add one point.
                                    var nearbyPoints = foundIntPoints.Select(c => new { item = c, dist = c.DistanceTo(intersectionPoint) }).Where(c => c.dist < 0.001).Select(c => c.item);

                                    if (nearbyPoints.Count() == 0)
                                        foundIntPoints.Add(intersectionPoint);


                                }
                            }
                        }

                    }

                    if (foundIntPoints.Count > 0)
                        return foundIntPoints;

                }

            }
            catch (Exception ex)
            {
            }

            return null;
        }

        /// <summary>
        /// Chooses between evenly spaced points from GetPointsOnLine_new and crossing points from
        /// GetPoints, based on the IntersectionCategory rule. The ref parameters rest and
        /// segmentLength are not written; the spacing call writes to local copies. Returns null on
        /// error.
        /// </summary>
        private List<XYZ> GetPointsOnLineByRuleParameters(Element relatedElement, Curve oCurve, double startExtention, double endExtention, bool fixNumber, int number, double distance, BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification _justification, [Optional(), DefaultParameterValue(0d)] ref double rest, [Optional(), DefaultParameterValue(0d)] ref double segmentLength)
        {
            try
            {
                List<XYZ> oPoints = null;

                RuleParameter intersectionCategory = _ruleParameterSet.GetRuleParameter("IntersectionCategory");

                // A missing IntersectionCategory, or "-1", means plain spacing along the curve.
                if (intersectionCategory is null || Operators.CompareString(intersectionCategory.ValueString, "-1", false) == 0)
                {
                    double rest0 = 0;
                    double segmentLength0 = 0;
                    BelveTra.Revit.Extentions.InsertElements.InsertElements.SEExtensionOption extensionOption0 = BelveTra.Revit.Extentions.InsertElements.InsertElements.SEExtensionOption.NotSet;
                    oPoints = GetPointsOnLine_new(oCurve, startExtention, endExtention, fixNumber, number, distance, _justification, ref rest0, ref segmentLength0, ref extensionOption0);
                    return oPoints;
                }

                else
                {
                    // Crossing curves are taken from the related element; when there are none the
                    // method falls back.
                    var interCurves = GetIntersectionCurves(relatedElement);

                    if (interCurves is null)
                    {
                        try
                        {
                            // If IntersectionFamilyType names an existing element, no points are
                            // returned. A missing or unparsable value falls through to plain
                            // spacing.
                            var intersectionFamilyType = _ruleParameterSet.GetRuleParameter("IntersectionFamilyType");

                            if (intersectionFamilyType is object)
                            {
                                var familyTypeIdText = intersectionFamilyType.ValueString;
                                int familyTypeId = Conversions.ToInteger(familyTypeIdText);

                                var familyTypeElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, familyTypeId);

                                if (familyTypeElement is object)
                                    return null;
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        double rest1 = 0;
                        double segmentLength1 = 0;
                        BelveTra.Revit.Extentions.InsertElements.InsertElements.SEExtensionOption extensionOption1 = BelveTra.Revit.Extentions.InsertElements.InsertElements.SEExtensionOption.NotSet;
                        // Fallback spacing when no intersection curves were found and no existing
                        // family type blocked it.
                        oPoints = GetPointsOnLine_new(oCurve, startExtention, endExtention, fixNumber, number, distance, _justification, ref rest1, ref segmentLength1, ref extensionOption1);
                    }

                    else
                        oPoints = GetPoints(oCurve, interCurves);

                }

                return oPoints;
            }
            catch (Exception ex)
            {
            }

            // Reached only when an exception was caught above.
            return null;
        }
    }
}
