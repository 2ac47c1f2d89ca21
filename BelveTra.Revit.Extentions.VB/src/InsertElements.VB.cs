/*
 * Places family instances relative to a related element and turns them to match it, as part of a
 * rule class built on the shared insert-rules base. InsetElementPointFace casts a line through a
 * point into the related element's geometry, picks a face and point with GetSelectedFaceData, and
 * creates the instance according to the symbol's hosting behaviour. GetInsertionData returns the
 * first intersection along a line. The Rotate overloads and ProceedFaceFamilyInstance then align
 * the instance's facing or hand direction with the related element. CorrectEndPoints_121206 adds
 * or removes the calculated start and end points of a point list according to the
 * "SEExtensionOption" rule parameter in _ruleParameterSet, so that set must be assigned first.
 * Most steps swallow exceptions and regenerate the document so later geometry reads see the
 * changes.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Utilities;
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.ElementExtentions;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.Extentions.Common.Serializations;
using BelveTra.ElementExtentions.StorageClasses;
using System.Linq;
using Microsoft.VisualBasic.CompilerServices;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.Extentions.MEP.Common;
using BelveTra.MepUtils;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Mechanical;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.Extentions.InsertElements.InsertElements;
using BelveTra.ElementUtils.CreateElementUtils;
using TransformUtils = BelveTra.Geometry.TransformUtils;
using SEExtensionOption = BelveTra.Revit.Extentions.InsertElements.InsertElements.SEExtensionOption;

namespace BelveTra.Revit.Extentions.VB
{
    public partial class ElementInserRules : BelveTra.Revit.Extentions.InsertElements.InsertElements.ElementInserRules
    {

        public static Func<Element, FamilySymbol, FamilyInstance> CreateFunctionForDebug;

        private InsertElementsControler _controler;

        public ElementInserRules(InsertElementsControler controler)
        {
            _controler = controler;
        }

        /// <summary>
        /// Read by CorrectEndPoints_121206 for "SEExtensionOption"; while it is null that call
        /// throws inside its try, and the point list is left unchanged.
        /// </summary>
        public RuleParameterSet _ruleParameterSet;

        public List<Rule> Rules;

        public static bool canTakeControl = false;

        /// <summary>
        /// Edits the list in place. A point closer than 0.01 to a calculated point counts as equal
        /// to it. ExtendToStart and ExtendToStartAndEnd add a missing start point, ExtendToEnd and
        /// ExtendToStartAndEnd add a missing end point, and the other options strip every copy. For
        /// example, with None and two points near the start, the first loop removes one per pass
        /// and stops on the third pass. An option string that can't be converted to an integer
        /// throws, and the catch leaves the list as it was.
        /// </summary>
        private void CorrectEndPoints_121206(ref List<XYZ> points, XYZ startCalculatedPoint, XYZ endCalculatedPoint)
        {
            try
            {
                var extensionOptionParameter = _ruleParameterSet.GetRuleParameter("SEExtensionOption");

                if (extensionOptionParameter != null)
                {
                    var extensionOption = (SEExtensionOption)Conversions.ToInteger(extensionOptionParameter.ValueString);
                    // Each pass removes at most one matching point, so the loop runs until the
                    // count reaches zero; the add branch always ends at the else-break on the
                    // first pass.
                    while (true)
                    {
                        var equalsToStartPointCount = (from item in points where (item - startCalculatedPoint).GetLength() < 0.01 select item).Count();
                        if (extensionOption == SEExtensionOption.ExtendToStart | extensionOption == SEExtensionOption.ExtendToStartAndEnd)
                        {
                            if ((from item in points where (item - startCalculatedPoint).GetLength() < 0.01 select item).Count() == 0)
                                points.Add(startCalculatedPoint);
                        }
                        if (extensionOption == SEExtensionOption.None | extensionOption == SEExtensionOption.ExtendToEnd)
                        {
                            if ((from item in points where (item - startCalculatedPoint).GetLength() < 0.01 select item).Count() > 0)
                            {
                                foreach (var ixyz in from item in points where (item - startCalculatedPoint).GetLength() < 0.01 select item)
                                {
                                    // The break after Remove stops the foreach before the lazily
                                    // evaluated query is enumerated again, which would fail
                                    // because the list has changed underneath it.
                                    points.Remove(ixyz);
                                    break;
                                }
                            }
                            else
                                break;
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Same logic as the start loop, mirrored for the end point. Here the match
                    // count is taken once per pass and shared by the add and remove branches.
                    while (true)
                    {
                        var equalsToEndPointCount = (from item in points where (item - endCalculatedPoint).GetLength() < 0.01 select item).Count();
                        if (extensionOption == SEExtensionOption.ExtendToEnd | extensionOption == SEExtensionOption.ExtendToStartAndEnd)
                        {
                            if (equalsToEndPointCount == 0)
                                points.Add(endCalculatedPoint);
                        }
                        if (extensionOption == SEExtensionOption.None | extensionOption == SEExtensionOption.ExtendToStart)
                        {
                            if (equalsToEndPointCount > 0)
                            {
                                foreach (var ixyz in from item in points where (item - endCalculatedPoint).GetLength() < 0.01 select item)
                                {
                                    points.Remove(ixyz);
                                    break;
                                }
                            }
                            else
                                break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Turns the instance about a vertical axis through its location point. With a
        /// FamilyInstance as the related element, it matches the instance's facing orientation to
        /// the related one. With a straight location curve, it matches the instance's hand
        /// orientation to the line's start-to-end direction. With any other element it does not
        /// rotate. A non-zero angle above 0.001 replaces the computed angle.
        /// </summary>
        private void Rotate(UIApplication uiApp, Element relatedElement, FamilyInstance familyInstance, double angle = 0, bool calibrateVertical = false)
        {
            try
            {
                bool needRotation = false;
                if (familyInstance is null)
                    return;
                LocationPoint pathLocation = null;
                if (familyInstance.Location is LocationPoint)
                    pathLocation = (LocationPoint)familyInstance.Location;
                else
                {
                    // Only point-located instances have a point to rotate about; this early return
                    // and the null check above also skip the Regenerate call at the end.
                    return;
                }

                var pp = pathLocation.Point;

                // p keeps the position from before any rotation; the calibrateVertical step below
                // moves the instance back to it.
                var p = new XYZ(pp.X, pp.Y, pp.Z);
                XYZ ZDirection = new XYZ(0, 0, 1);
                XYZ xyzCalculated = null;
                XYZ xyzSource = familyInstance.FacingOrientation.Normalize();
                if (relatedElement is FamilyInstance)
                {
                    var relatedFamilyInstance = (FamilyInstance)relatedElement;
                    xyzCalculated = relatedFamilyInstance.FacingOrientation.Normalize();
                    needRotation = true;
                }
                else
                {
                    if (!ReferenceEquals(relatedElement.Location, null))
                    {
                        if (relatedElement.Location is LocationCurve)
                        {
                            LocationCurve locationCurve = (LocationCurve)relatedElement.Location;
                            if (locationCurve.Curve is Line)
                            {
                                Line axis = (Line)locationCurve.Curve;
                                xyzSource = familyInstance.HandOrientation.Normalize();
                                xyzCalculated = (CurveUtils.GetEndPoint(axis, 1) - CurveUtils.GetEndPoint(axis, 0)).Normalize();
                                needRotation = true;
                            }
                        }
                    }
                }

                if (needRotation)
                {
                    if (angle > 0.001)
                    {
                        // A bound line from p straight down 10 units serves as the vertical
                        // rotation axis.
                        Line rotationAxis = LineUtils.NewLineBound(p, new XYZ(p.X, p.Y, p.Z - 10));
                        TransformationUtils.RotateElement(familyInstance, rotationAxis, angle, true);
                    }
                    else
                    {
                        // AngleOnPlaneTo measures about +Z, giving a value in [0, 2π). Angles of
                        // 0.001 or less are treated as already aligned.
                        double Ang = xyzCalculated.AngleOnPlaneTo(xyzSource, ZDirection);
                        if (Ang > 0.001)
                        {
                            Line rotationAxis = LineUtils.NewLineBound(p, new XYZ(p.X, p.Y, p.Z - 10));
                            TransformationUtils.RotateElement(familyInstance, rotationAxis, Ang, true);
                            // After the horizontal turn, any remaining tilt of the hand direction
                            // is removed by rotating about the axis perpendicular to both
                            // directions (their cross product). An angle of about 0 or 2π means
                            // the two already match.
                            if (calibrateVertical)
                            {
                                xyzSource = familyInstance.HandOrientation.Normalize();
                                var angleBetweenHandOrientations = xyzCalculated.AngleTo(xyzSource);
                                if (angleBetweenHandOrientations < 0.001 | Math.Abs(angleBetweenHandOrientations - 2 * Math.PI) < 0.001)
                                {
                                }
                                else
                                {
                                    var newRotationAxisVector = xyzCalculated.CrossProduct(xyzSource).Normalize();
                                    rotationAxis = LineUtils.NewLineBound(p, p - 10 * newRotationAxisVector);
                                    Ang = xyzCalculated.AngleOnPlaneTo(xyzSource, newRotationAxisVector);
                                    TransformationUtils.RotateElement(familyInstance, rotationAxis, Ang, true);
                                }
                                var newp = ((LocationPoint)familyInstance.Location).Point;
                                // The tilt rotation can shift the location point, so the instance
                                // is moved back by p − newp when the drift exceeds 0.001.
                                if (p.DistanceTo(newp) > 0.001)
                                {
                                    try
                                    {
                                        var vm = p - newp;
                                        TransformationUtils.MoveElement(familyInstance, vm, true);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Runs even when the rotation above threw, so the document's geometry reflects
            // whatever changes were applied.
            try
            {
                uiApp.ActiveUIDocument.Document.Regenerate();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns null when no face or point is found, when the hosting behaviour is neither Face
        /// nor None, or when any step throws. oSelectedFace is reset to null first, so callers can
        /// test it after any early exit.
        /// </summary>
        private FamilyInstance InsetElementPointFace(UIApplication uiApp, Element relatedElement, FamilySymbol oFamilySymbol, XYZ point, bool top, [Optional, DefaultParameterValue(null)] ref Face oSelectedFace, XYZ lineVector = null)
        {
            Transform trToDocument = null;
            try
            {
                // Without a direction, the probe line is vertical through the point.
                if (ReferenceEquals(lineVector, null))
                    lineVector = new XYZ(0, 0, 1);

                Line baseLine = LineUtils.NewLineUnbound(point, lineVector);
                List<Face> faces = null;
                List<XYZ> points = IntersectionUtils.FindIntersectionsMethodEPP(baseLine, relatedElement, ref faces, ref trToDocument, null);

                ElementGeometryType elementGeometryType = GeometryObjectUtils.GetElementGeometryType(relatedElement);

                Line genericLine = null;
                List<XYZ> pointsGeometryInstanceLocal = null;
                List<Face> actualFacesOfRulefulElement = null;
                // For instance geometry, a vertical line through the point is also mapped into the
                // instance's local coordinates with the inverse transform. This fills
                // actualFacesOfRulefulElement, which GetSelectedFaceData uses alongside the
                // document-space faces.
                if (elementGeometryType == ElementGeometryType.Instance)
                {
                    XYZ instanceTorigin = TransformUtils.GetInstanceTransformOrigin(relatedElement);
                    Transform instanceT = TransformUtils.GetInstanceTransform(relatedElement);
                    genericLine = LineUtils.NewLineUnbound(instanceT.Inverse.OfPoint(point), new XYZ(0, 0, 1));
                    pointsGeometryInstanceLocal = IntersectionUtils.GetIntersectionsGeometryInstanceLocal(genericLine, relatedElement, ref actualFacesOfRulefulElement);
                }

                oSelectedFace = null;
                XYZ oSelectedPoint = null;
                // The top flag is passed through so GetSelectedFaceData can choose between
                // candidate intersections.
                GetSelectedFaceData(points, top, elementGeometryType, ref actualFacesOfRulefulElement, ref faces, ref oSelectedFace, ref oSelectedPoint);
                if ((oSelectedFace is null) | (oSelectedPoint is null))
                    return null;
                var oSelectedPoint_DocumentCoordinate = new XYZ();
                FamilyInstance newFamilyInstance = null;
                // Face-hosted symbols go through InsetElementFace on the chosen face. Unhosted
                // symbols become non-structural instances at the selected point.
                switch (HostUtils.GetFamilyHostingBehavior(oFamilySymbol))
                {
                    case FamilyHostingBehavior.Face:
                        {
                            newFamilyInstance = InsetElementFace(uiApp, oSelectedPoint, oSelectedPoint_DocumentCoordinate, oSelectedFace, oFamilySymbol);
                        break;
                    }

                    case FamilyHostingBehavior.None:
                        {
                            newFamilyInstance = CreateFamilyInstanceUtils.NewFamilyInstance(uiApp.ActiveUIDocument.Document, oSelectedPoint, oFamilySymbol, StructuralType.NonStructural);
                        break;
                    }
                }

                try
                {
                    // Regenerates before returning so the new instance's orientation and location
                    // can be read right away, for example by Rotate.
                    uiApp.ActiveUIDocument.Document.Regenerate();
                }
                catch (Exception ex)
                {
                }

                return newFamilyInstance;
            }

            catch (Exception ex)
            {
            }

            return null;
        }

        /// <summary>
        /// Casts a bound line from point to point − 999·lineVector, opposite to lineVector. For
        /// example, with point z = 10 and lineVector (0,0,1), it ends at z = −989. It takes the
        /// first intersection and the face at the same index. Unlike InsetElementPointFace it has
        /// no try, so geometry errors reach the caller. Both outputs stay null when nothing is hit.
        /// </summary>
        private void GetInsertionData(UIApplication uiApp, Element relatedElement, XYZ point, XYZ lineVector, ref XYZ oSelectedPoint, ref Face oSelectedFace)
        {
            XYZ throughPoint = point + ((lineVector * 999) * -1);
            Line baseLine = LineUtils.NewLineBound(point, throughPoint);
            List<Face> faces = null;
            Transform trToDocument = null;
            List<XYZ> points = IntersectionUtils.FindIntersectionsMethodEPP(baseLine, relatedElement, ref faces, ref trToDocument, null);
            ElementGeometryType elementGeometryType = GeometryObjectUtils.GetElementGeometryType(relatedElement);
            Line genericLine = null;
            List<XYZ> pointsGeometryInstanceLocal = null;
            List<Face> actualFacesOfRulefulElement = null;
            if (elementGeometryType == ElementGeometryType.Instance)
            {
                XYZ instanceTorigin = TransformUtils.GetInstanceTransformOrigin(relatedElement);
                Transform instanceT = TransformUtils.GetInstanceTransform(relatedElement);
                genericLine = LineUtils.NewLineUnbound(instanceT.Inverse.OfPoint(point), new XYZ(0, 0, 1));
                pointsGeometryInstanceLocal = IntersectionUtils.GetIntersectionsGeometryInstanceLocal(genericLine, relatedElement, ref actualFacesOfRulefulElement);
            }
            oSelectedFace = null;
            oSelectedPoint = null;
            if (points.Count > 0)
            {
                oSelectedFace = faces[0];
                oSelectedPoint = points[0];
            }
        }

        /// <summary>
        /// Runs the rotation in a SubTransaction, so the document must already have an open
        /// Transaction. On failure, a sub-transaction that is still started is committed rather
        /// than left open.
        /// </summary>
        private void Rotate(UIApplication uiApp, FamilyInstance oFamilyInstance, XYZ p, double angle, Line axis)
        {
            SubTransaction subTransaction = new SubTransaction(uiApp.ActiveUIDocument.Document);
            try
            {
                subTransaction.Start();
                TransformationUtils.RotateElement(oFamilyInstance, axis, angle, true);
                subTransaction.Commit();
                try
                {
                    uiApp.ActiveUIDocument.Document.Regenerate();
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
                if (subTransaction.GetStatus() == TransactionStatus.Started)
                    subTransaction.Commit();
            }
        }

        /// <summary>
        /// Does nothing for a null instance. It records the pair in oElementSet, then turns the
        /// instance so its hand orientation lines up with the related element's line direction. The
        /// cast to Line throws for non-line location curves, and nothing here catches that.
        /// </summary>
        private void ProceedFaceFamilyInstance(UIApplication uiApp, Element relatedElement, FamilyInstance oFamilyInstance, InsertedElementData oElementSet, ParameterChanger oParameterChanger, bool rewriteParameters)
        {
            if (!ReferenceEquals(oFamilyInstance, null))
            {
                oElementSet.AddItem(relatedElement, oFamilyInstance);
                Line line = (Line)LocationUtils.GetLocationCurveCurve(relatedElement);
                XYZ lineV = VectorUtils.GetVectorOfCurveByToPositiveDirection(line);
                XYZ Cross = VectorUtils.GetFamilyInstanceCrossProduct(oFamilyInstance);
                // Angle from the positive line direction to the hand orientation, measured about
                // the instance's cross-product normal.
                double Angle = lineV.AngleOnPlaneTo(oFamilyInstance.HandOrientation, Cross);
                double FamilyRotatedParam = default;
                try
                {
                    var AllParamsLinear = default(bool);
                    Parameter oRotatedParameter = ParameterUtilsAc.GetParameter_InstanceOrType(oFamilyInstance, HangersManager.FamilyRotated_ParameterName, ref AllParamsLinear);
                    if (!ReferenceEquals(oRotatedParameter, null))
                    {
                        // Only an angle-typed double parameter is subtracted, so the rotation the
                        // family already applies through that parameter is kept instead of undone.
                        // Failures while reading it leave Angle unchanged.
                        if (oRotatedParameter.StorageType == StorageType.Double & (oRotatedParameter.Definition.GetDataType() == SpecTypeId.Angle))
                            Angle = Angle - oRotatedParameter.AsDouble();
                    }
                }
                catch (Exception ex)
                {
                }

                FamilyRotatedParam = Angle.DUT_DEGREES_AND_MINUTES_FromApi();

                // Turning by Angle about the negated normal is the same as turning by −Angle about
                // the normal. That carries the hand orientation back onto the line direction, less
                // any offset kept from the rotated parameter.
                if (Math.Abs(Angle) > 0.001)
                {
                    XYZ rotationVector = Cross * -1;
                    XYZ p = LocationUtils.GetLocationPointPoint(oFamilyInstance);
                    Line axis = LineUtils.NewLineUnbound(p, rotationVector);
                    TransformationUtils.RotateElement(oFamilyInstance, axis, Angle, true);
                }

                // Copies parameters from the related element to the instance and sets
                // _relatedElementsParametersChanged to record that related elements were changed.
                if (rewriteParameters)
                {
                    oParameterChanger.Change(relatedElement, oFamilyInstance, true);
                    _relatedElementsParametersChanged = true;
                }
            }
        }
    }
}
