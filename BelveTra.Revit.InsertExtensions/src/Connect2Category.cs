/*
 * Finds the element that a newly inserted family instance should attach to and links the instance
 * to it, returning the vector from the instance point to the chosen hit. A vertical ray through
 * the instance point is intersected with elements of the rule's category in every document that
 * DocumentContainer lists, and the hits are mapped back to main-document coordinates. The element
 * in pEC is added as an extra candidate if the ray missed it. When more than one element is hit,
 * elements parallel to the main element are dropped. The nearest remaining hit then receives the
 * attachment, copied parameters, the cut, the distance value and the deck slope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.ElementUtils;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using BelveTra.Revit.Extentions.InsertElements.InsertElements;
using BelveTra.Revit.Extentions.MEP.Common;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.InsertExtensions
{



    /// <summary>
    /// Holds one static entry point; the instance and document are changed in place, and any
    /// exception is swallowed.
    /// </summary>
    public class Connect2Category
    {

        static public int times = 0;
        public static XYZ ProceedConnect2Category
        (
            UIApplication uiApp,
            FamilyInstance oFamilyInstance,
            PointElementAndCurve pEC,
            SDRule rule,
            Curve detailsHostElementCurve,
            Element mainElement,
            bool isEndFace
        )
        {
            // Stays XYZ.Zero when nothing is hit or when a failure comes before a hit is chosen;
            // the outer catch then returns it unchanged.
            XYZ vectorResult = XYZ.Zero;

            try
            {
                // The slope copy runs before the regeneration below, so the geometry read
                // afterwards reflects it.
                ElementInserRules.CopySlopeFromHost(oFamilyInstance, oFamilyInstance.GetHost(), detailsHostElementCurve);

                DocumentContainer docC = new DocumentContainer(uiApp, true);

                docC.RegenerateDocument();

                //Add Parameters
                var connectionRotation = oFamilyInstance.GetParameter("Connection Rotation");
                var deckSlopeParameter = oFamilyInstance.GetParameter(HangersManager.DeckSlope_ParameterName);

                List<BuiltInCategory> builtInCategoriess = new List<BuiltInCategory>();

                // At most one category is searched; with no valid category ID the search loop does
                // nothing, mostLongLine stays null, and only the pEC element can be found.
                if (rule.ConnTypeSettings.CategoryID != ElementId.InvalidElementId.IntegerValue)
                {
                    BuiltInCategory tBuiltInCategory = (BuiltInCategory)rule.ConnTypeSettings.CategoryID;

                    builtInCategoriess.Add(tBuiltInCategory);
                }

                string id = oFamilyInstance.UniqueId;

                XYZ point = oFamilyInstance.GetLocationPointPoint();

                Line mostLongLine = null;

                XYZ direction = XYZ.BasisZ;

                // The default reach of 999000 is kept unless the rule gives a distance whose
                // absolute value exceeds 0.001, so a zero setting means an effectively unlimited
                // search.
                double maximumDistance = 999000;

                try
                {
                    var searchingDistance = rule.ConnTypeSettings.MaximalSearchingDistance;

                    if (Math.Abs(searchingDistance) > 0.001)
                    {
                        maximumDistance = searchingDistance;
                    }
                }
                catch (Exception)
                {

                }

                if (rule.ConnTypeSettings.ConnectionDirection == ConnectionDirection.Down)
                {//if connect down - change direction of line search
                    // A negative reach sends the bounded segment below the point: a reach of 10
                    // with Down gives an end point of point + BasisZ * -10. A negative setting
                    // combined with Down flips the segment back upward.
                    maximumDistance *= -1;
                }

                List<PointAndElement> pointsAndIntersectionIElements = new List<PointAndElement>();

                foreach (BuiltInCategory bic in builtInCategoriess)
                {
                    foreach (DocumentInfo docInfo in docC.AllDocumentsInfo)
                    {
                        // Point and direction are moved into this document's coordinates so that
                        // the ray and outline filter line up with its elements.
                        XYZ projectedPoint = docInfo.OfPointInInstance(point);

                        XYZ projectedDirection = docInfo.OfVectorInInstance(direction);

                        Line line = LineUtils.NewLineUnbound(projectedPoint, projectedDirection);

                        FilteredElementCollector collector2 = FilteredElementCollectorUtils.GetFilteredElementCollectorByOutlinePointsVertical(docInfo.Doc, projectedPoint, projectedPoint + projectedDirection * maximumDistance);

                        // The bounded segment is rebuilt for each document and category, so after
                        // the loops it holds the segment of the last document visited.
                        mostLongLine = LineUtils.NewLineBound(projectedPoint, projectedPoint + projectedDirection * maximumDistance);

                        collector2.OfCategory(bic);

                        // For this category the outline and category filters are dropped and
                        // replaced by every ReferencePlane in docC.Doc.
                        if ((int)bic == (int)BuiltInCategory.OST_CLines)
                        {
                            collector2 = FilteredElementCollectorUtils.GetFilteredElementCollectorByClass(docC.Doc, typeof(ReferencePlane));
                        }

                        foreach (Element element in collector2)
                        {
                            // The main element never counts as a hit.
                            if (element.Id != mainElement.Id)
                            {
                                //fastExit
                                bool isNestedInInstance = false;
                                List<Element> superComponents = null;
                             
                                // An element whose super-component chain contains the inserted
                                // instance itself is skipped, so the instance never attaches to
                                // its own nested parts. A chain with only one entry is not
                                // checked.
                                SubComponentsUtils.GetAllSuperComponents(element, ref superComponents);
                                
                                if (superComponents != null)
                                {
                                    if (superComponents.Count > 1)
                                    {
                                        
                                        foreach (var item in superComponents)
                                        {
                                            if (item.UniqueId == id)
                                            {
                                                isNestedInInstance = true;

                                                break;
                                            }
                                        }
                                    }
                                }
                                
                                if (isNestedInInstance) continue;
                                List<PointAndElement> intersecePoints = null;

                                // Tries again with the flag set to false only when the first call
                                // yields no hits.
                                PointAndElement.FindIntersectionsMethod(line, element, ref intersecePoints, true);//true as default


                                if (intersecePoints.Count == 0)//if nothing intersection type SmartDetails
                                {
                                    PointAndElement.FindIntersectionsMethod(line, element, ref intersecePoints, false);
                                }

                                // A reference plane also gets the point where its plane crosses
                                // the bounded segment. The plane is stored as extra data, and the
                                // slope step reads it later.
                                if (element is ReferencePlane)
                                {
                                    ReferencePlane refPlane = element as ReferencePlane;

                                    var planeIntersection_Ex = IntersectionUtils.LinePlaneIntersection(refPlane.GetPlane(), mostLongLine);

                                    if (planeIntersection_Ex != null)
                                    {
                                        if(intersecePoints == null)
                                        {
                                            intersecePoints = new List<PointAndElement>();
                                        }
                                        intersecePoints.Add(new PointAndElement(planeIntersection_Ex, refPlane, refPlane.GetPlane()));
                                    }
                                }

                                if (intersecePoints != null)
                                {
                                    foreach (PointAndElement pointAndElement in intersecePoints)
                                    {
                                        // A hit is kept only when its perpendicular projection
                                        // onto the bounded segment returns a point.
                                        XYZ projectedPoint2 = ProjectionUtils.GetPointProjectedPerpendicular(mostLongLine, pointAndElement.Point);

                                        if (projectedPoint2 != null)
                                        {
                                            // Hits are converted back to main-document
                                            // coordinates, so that the distance comparison against
                                            // point works across documents.
                                            XYZ localPoint = docInfo.OfPointInMainDocument(pointAndElement.Point, false);

                                            pointsAndIntersectionIElements.Add(new PointAndElement(localPoint, pointAndElement.Element, pointAndElement.AdditionalData));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                try
                {
                    // This extra candidate uses an unbound vertical line through pEC.Point in
                    // main-document coordinates with no reach limit. A failure here only loses
                    // this candidate, because its own catch absorbs it.
                    if (pEC.Element != null)
                    {
                        var alreadyHit = pointsAndIntersectionIElements.Any(x => x.Element.UniqueId == pEC.Element.UniqueId);

                        if (alreadyHit == false)
                        {
                            var line = LineUtils.NewLineUnbound(pEC.Point, direction);

                            List<PointAndElement> intersecePoints = null;

                            PointAndElement.FindIntersectionsMethod(line, pEC.Element, ref intersecePoints, true);

                            if (intersecePoints.Count == 0)
                            {
                                PointAndElement.FindIntersectionsMethod(line, pEC.Element, ref intersecePoints, false);
                            }

                            if (!CollectionUtils.IsNullOrEmptyIList(intersecePoints))
                            {
                                foreach (PointAndElement pointAndElement in intersecePoints)
                                {
                                    XYZ projectedPoint2 = ProjectionUtils.GetPointProjectedPerpendicular(line, pointAndElement.Point);

                                    if (projectedPoint2 != null)
                                    {
                                        pointsAndIntersectionIElements.Add(new PointAndElement(pointAndElement.Point, pointAndElement.Element, pointAndElement.AdditionalData));
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {

                }

                // projIE holds each hit element once, compared by Id, and serves only to count
                // distinct elements.
                List<Element> projIE = new List<Element>();

                foreach (PointAndElement pande in pointsAndIntersectionIElements)
                {
                    Element foundElemet = projIE.Find(x => x.Id == pande.Element.Id);

                    if (foundElemet == null)
                    {
                        projIE.Add(pande.Element);
                    }
                }

                // With a single distinct element every hit is kept even if it is parallel. With
                // more, all hits of elements parallel to the main element are removed, and if all
                // of them are parallel the list ends up empty and nothing is attached.
                if (projIE.Count > 1)
                {
                    var nonParallelHits = pointsAndIntersectionIElements;

                    var lineMain = mainElement.GetLocationCurveLine();

                    foreach (PointAndElement iElement in pointsAndIntersectionIElements)
                    {
                        var line1 = iElement.Element.GetLocationCurveLine();

                        if (LineUtils.IsLinesParallel(lineMain, line1))
                        {
                            // Hits on each element parallel to the main element are removed; all
                            // other hits are kept.
                            nonParallelHits = nonParallelHits.FindAll(x => x.Element.Id != iElement.Element.Id);
                        }
                    }

                    pointsAndIntersectionIElements = nonParallelHits;
                }

                if (pointsAndIntersectionIElements.Count > 0)
                {
                    // The nearest hit to the instance point decides every following step.
                    PointAndElement nearestPoint = PointAndElement.GetNearestPoint(point, pointsAndIntersectionIElements);

                    HangersManager.AddNewAttachment(oFamilyInstance, nearestPoint, rule.ConnTypeSettings.ConnectionType.ToString());

                    // Structural-group parameters are copied first, then construction-group ones,
                    // from the hit element onto the instance.
                    ParameterCopier.CopyParametersFromConnectsToInsertedElement(nearestPoint.Element, oFamilyInstance, GroupTypeId.Structural, true, true);

                    ParameterCopier.CopyParametersFromConnectsToInsertedElement(nearestPoint.Element, oFamilyInstance, GroupTypeId.Construction, true, true);


                    // The host curve is replaced by an unbound line through the instance point.
                    // For an end face it runs along the main element's line, otherwise along the
                    // original host curve's direction. The distance below is measured from this
                    // line.
                    if (mostLongLine != null)
                    {
                        if (isEndFace)
                        {
                            Line arent2 = mainElement.GetLocationCurveLine();
                            Curve cline = LineUtils.NewLineUnbound(point, arent2.Direction);

                            detailsHostElementCurve = cline;

                        }
                        else
                        {
                            Line arentLine = detailsHostElementCurve as Line;
                            Curve cline = LineUtils.NewLineUnbound(point, arentLine.Direction);

                            detailsHostElementCurve = cline;

                        }
                    }
                    


                    ElementInserRules.CutConnected(nearestPoint.Element, oFamilyInstance);

                    // projPoint is the foot of the hit point on that replacement line.
                    XYZ projPoint = ProjectionUtils.GetPointProjected(detailsHostElementCurve, nearestPoint.Point);

                    Parameter distanceTo_Parameter = GetDistanceToParameter(oFamilyInstance, rule);

                    if (distanceTo_Parameter != null)
                    {
                        // Types that are neither vertical nor horizontal, or horizontal with no
                        // pEC element, store 0.
                        var distance = 0.0;

                        if (rule.ConnTypeSettings.ConnectionType.IsVertical())
                        {
                            // For a vertical type this is the gap between the hit point and the
                            // host line. For example, a hit 2.5 above the line stores 2.5.
                            distance = projPoint.DistanceTo(nearestPoint.Point);
                        }
                        else if (rule.ConnTypeSettings.ConnectionType.IsHorizontal() && pEC.Element != null)
                        {
                            // For a horizontal type the distance runs from pEC's location line to
                            // the recalculated point, or to pEC.Point when that is null.
                            distance = ((Line)((LocationCurve)pEC.Element.Location).Curve).Distance(pEC.RecalulatedPoint != null ? pEC.RecalulatedPoint : pEC.Point);
                        }

                        distanceTo_Parameter.Set(distance);
                    }

                    // Set before the slope step, so a slope failure still returns this vector.
                    vectorResult = point.GetVector(nearestPoint.Point);

                    //set slope
                    try
                    {
                        if (deckSlopeParameter != null)
                        {
                            // For a face hit, the slope is the angle from BasisZ to the face
                            // normal, measured around the negated hand orientation. A normal along
                            // Z stores 0.
                            if (nearestPoint.AdditionalData is PlanarFace)
                            {
                                var planeFace = nearestPoint.AdditionalData as PlanarFace;

                                var slopePlaneNormal = nearestPoint.AdditionalDataNormal;

                                if(!XYZ.BasisZ.IsCollinearVectors(slopePlaneNormal, 0.001))
                                {
                                    var angle = XYZ.BasisZ.AngleOnPlaneTo(slopePlaneNormal, oFamilyInstance.HandOrientation * -1);

                                    // Angles within a quarter turn of 2π are moved to the negative
                                    // side. For example, 6.109 rad (350°) becomes -0.174 rad, so
                                    // small downward tilts are stored as small negative values
                                    // rather than as almost a full turn.
                                    if(Math.Abs(2* Math.PI - angle) < Math.PI/2)
                                    {
                                        angle = angle - 2 * Math.PI;
                                    }

                                    deckSlopeParameter.Set(angle);
                                }
                                else
                                {
                                    deckSlopeParameter.Set(0);
                                }
                            }
                            else if (nearestPoint.AdditionalData is Plane)
                            {
                                var plane = nearestPoint.AdditionalData as Plane;

                                var slopePlaneNormal = nearestPoint.AdditionalDataNormal;

                                // A plane normal can face either way, so any normal with Z below
                                // 0.001 is flipped before measuring. Upward and downward normals
                                // of the same plane then give the same slope.
                                if(slopePlaneNormal.Z < 0.001)
                                {
                                    slopePlaneNormal *= -1;
                                }

                                if (!XYZ.BasisZ.IsCollinearVectors(slopePlaneNormal, 0.001))
                                {
                                    var angle = XYZ.BasisZ.AngleOnPlaneTo(slopePlaneNormal, oFamilyInstance.HandOrientation * -1);

                                    if (Math.Abs(2 * Math.PI - angle) < Math.PI / 2)
                                    {
                                        angle = angle - 2 * Math.PI;
                                    }

                                    deckSlopeParameter.Set(angle);
                                }
                                else
                                {
                                    deckSlopeParameter.Set(0);
                                }
                            }
                            else
                            {
                                // Any other hit data, such as a curve or no data at all, resets
                                // the slope to 0.
                                deckSlopeParameter.Set(0);
                            }
                        }
                    }
                    catch
                    {

                    }
                }

                // A second regeneration makes the attachment, parameter and cut changes visible to
                // later geometry queries.
                docC.RegenerateDocument();
            }
            catch
            {

            }
            return vectorResult;
        }

        /// <summary>
        /// Returns null when the rule, its settings or its connection type is not valid, and the
        /// distance step is then skipped.
        /// </summary>
        private static Parameter GetDistanceToParameter(FamilyInstance instance, SDRule rule)
        {
            if (rule != null && rule.ConnTypeSettings != null && rule.ConnTypeSettings.ConnectionType.IsValidConnection())
            {
                return instance.GetParameter(HangersManager.DistanceTo_ParameterName);
            }

            return null;
        }
    }
}
