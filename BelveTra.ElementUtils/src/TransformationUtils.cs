/*
 * Wraps Revit's ElementTransformUtils and LinearArray calls for rotating, moving, copying and
 * arraying elements. Most methods catch every exception and report failure only as a no-op or a
 * null, false or empty result, but the two ArrayWithoutAssociate overloads whose second parameter
 * is a Document let exceptions through. When asked, several methods regenerate the document after
 * the change so that geometry read afterwards reflects it. Each call modifies the document, so the
 * caller must hold an open transaction.
 */
using BelveTra.Geometry;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using UIApplication = Autodesk.Revit.UI.UIApplication;

namespace BelveTra.ElementUtils
{
    public static class TransformationUtils
    {
        /// <summary>
        /// Any exception is swallowed, so a failed rotation leaves the element unchanged and gives
        /// the caller no signal; the angle is in radians about the axis.
        /// </summary>
        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle, bool regenerate)
        {
            try
            {
                ElementTransformUtils.RotateElement(document, elementToRotate, axis, angle);
                // Regeneration follows the rotation so that later reads of geometry see the
                // rotated state, and it is skipped when the rotation throws.
                if (regenerate) DocumentRefreshUtils.RegenerateDocument(document);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Extension form of the overload above; it takes the document from the element and
        /// regenerates by default.
        /// </summary>
        public static void RotateElement(this Element elementToRotate, Line axis, double angle, bool regenerate = true)
        {
            try
            {
                Document document = elementToRotate.Document;
                ElementTransformUtils.RotateElement(document, elementToRotate.Id, axis, angle);
                if (regenerate) DocumentRefreshUtils.RegenerateDocument(document);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// All elements are assumed to be in the document of the first one. An empty list throws on
        /// elements[0], which is caught, so nothing moves. One MoveElements call shifts every
        /// element by the same vector.
        /// </summary>
        public static void MoveElements(List<Element> elements, XYZ translation, bool regenerate)
        {
            try
            {
                Document document = elements[0].Document;
                List<ElementId> ids = new List<ElementId>();
                foreach (Element e in elements)
                {
                    ids.Add(e.Id);
                }
                ElementTransformUtils.MoveElements(document, ids, translation);
                if (regenerate) DocumentRefreshUtils.RegenerateDocument(document);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Moves element1 by the difference between the points PointUtils.GetMiddlePoint derives
        /// from the two boxes' Min and Max corners. For example, points (0,0,0) and (2,4,0) give a
        /// translation of (2,4,0). A null view asks for model bounding boxes, and a missing box
        /// throws, which is caught, so nothing moves.
        /// </summary>
        public static void MoveElement2BoundigBoxMiddlePoint(Element element1, Element element2, bool regenerate, View view = null)
        {
            try
            {
                BoundingBoxXYZ bb1 = element1.get_BoundingBox(view);
                BoundingBoxXYZ bb2 = element2.get_BoundingBox(view);
                XYZ midPoint1 = PointUtils.GetMiddlePoint(bb1.Min, bb1.Max);
                XYZ midPoint2 = PointUtils.GetMiddlePoint(bb2.Min, bb2.Max);
                XYZ translation = midPoint2 - midPoint1;
                TransformationUtils.MoveElement(element1, translation, regenerate);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Returns false for any null argument or exception and true once the move call returns;
        /// unlike MoveElement, it never regenerates.
        /// </summary>
        public static bool Move(Document document, Element elementToMove, XYZ translation)
        {
            try
            {
                if (document != null && elementToMove != null && translation != null)
                {
                    ElementTransformUtils.MoveElement(document, elementToMove.Id, translation);
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// A zero translation leaves the position unchanged, so the element only passes through a
        /// move operation; a null element's exception is swallowed.
        /// </summary>
        public static void MoveElementToRefresh(this Element element)
        {
            try
            {
                Document doc = element.Document;
                ElementTransformUtils.MoveElement(doc, element.Id, XYZ.Zero);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Applies a zero-angle rotation about the element's location line; an element for which
        /// LocationUtils yields no line is left alone.
        /// </summary>
        public static void RotateElementToRefresh(Element element)
        {
            try
            {
                if (element != null)
                {
                    Line line = LocationUtils.GetLocationCurveLineAsCopy(element);
                    if (line != null)
                    {
                        Document doc = element.Document;
                        ElementTransformUtils.RotateElement(doc, element.Id, line, 0);
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Returns false if regeneration throws, even though the move call has already run.
        /// </summary>
        public static bool MoveElement(this Element element, XYZ translation, bool regenerate = true)
        {
            try
            {
                Document document = element.Document;
                ElementTransformUtils.MoveElement(document, element.Id, translation);
                if (regenerate) DocumentRefreshUtils.RegenerateDocument(document);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Aligns familyInstance's FacingOrientation with the horizontal counterpart of
        /// relatedElement's location line. If the location curve fails the cast to Line, nothing
        /// happens.
        /// </summary>
        public static void RotateFamilyInstanceAlongLocationLine(UIApplication uiApp, Element relatedElement, FamilyInstance familyInstance)
        {
            try
            {
                Line relatedElementLine = LocationUtils.GetLocationCurveCurve(relatedElement) as Line;
                if (relatedElementLine != null)
                {
                    // ================================
                    // Find angle between line vectors

                    XYZ anchorPoint = LocationUtils.GetLocationPointPoint(familyInstance);
                    Line horizontedLine = LineUtils.GetHorizontalLineFromStartPoint(relatedElementLine);
                    XYZ horizontedLineVector = VectorUtils.GetVectorOfCurve(horizontedLine);
                    XYZ famInstCrossProduct = VectorUtils.GetFamilyInstanceCrossProduct(familyInstance);
                    // AngleOnPlaneTo gives the counterclockwise angle, in [0, 2π), from the line
                    // vector to the facing direction about the normal famInstCrossProduct; for
                    // example, a facing 90° ahead of the line gives π/2.
                    double angle = horizontedLineVector.AngleOnPlaneTo(familyInstance.FacingOrientation, famInstCrossProduct);

                    // ================================
                    // Rotate element if angle != 0

                    try
                    {
                        if (System.Math.Abs(angle) > 0.001)
                        {
                            // Rotating about the negated normal turns the instance clockwise about
                            // famInstCrossProduct, so π/2 brings the facing back onto the line
                            // vector.
                            Line rotationAxis = LineUtils.NewLineUnbound(anchorPoint, famInstCrossProduct * -1);
                            // The document comes from the active UI document, so the instance must
                            // belong to it; a failed rotation is dropped silently.
                            TransformationUtils.RotateElement(uiApp.ActiveUIDocument.Document, familyInstance.Id, rotationAxis, angle, true);
                        }
                    }
                    catch { }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Turns familyInstance so its HandOrientation sits at angle, counterclockwise about the
        /// instance normal, from the horizontal counterpart of the line through the curve's two end
        /// points.
        /// </summary>
        public static void RotateFamilyInstanceAlongLocationLineAndHandOrientation(UIApplication uiApp, Curve curve, FamilyInstance familyInstance, double angle)
        {
            try
            {
                Line curveLine = LineUtils.NewLineBound(CurveUtils.GetEndPoint(curve, 0), CurveUtils.GetEndPoint(curve, 1));
                if (curveLine != null)
                {
                    // ================================
                    // Find angle between line vectors

                    XYZ anchorPoint = LocationUtils.GetLocationPointPoint(familyInstance);
                    Line horizontedLine = LineUtils.GetHorizontalLineFromStartPoint(curveLine);
                    XYZ horizontedLineVector = VectorUtils.GetVectorOfCurve(horizontedLine);
                    XYZ famInstCrossProduct = VectorUtils.GetFamilyInstanceCrossProduct(familyInstance);
                    double diffAngle = horizontedLineVector.AngleOnPlaneTo(familyInstance.HandOrientation, famInstCrossProduct);
                    // The needed turn is the target minus the current angle: a target of π/2
                    // against a current π/6 rotates π/3 counterclockwise about the positive
                    // normal.
                    double angleForRotation = angle - diffAngle;

                    // ================================
                    // Rotate element if angle != 0

                    try
                    {
                        if (System.Math.Abs(angleForRotation) > 0.001)
                        {
                            Line rotationAxis = LineUtils.NewLineUnbound(anchorPoint, famInstCrossProduct);
                            TransformationUtils.RotateElement(uiApp.ActiveUIDocument.Document, familyInstance.Id, rotationAxis, angleForRotation, true);
                        }
                    }
                    catch { }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Work happens in a sub-transaction, which Revit allows only inside an open transaction.
        /// The copy is committed and returned only when exactly one new id comes back and resolves
        /// to an element; any other count, a missing element or an exception rolls it back and
        /// returns null.
        /// </summary>
        public static Element CopyElement(Element element, XYZ translation)
        {
            Document doc = element.Document;
            SubTransaction subTransaction = new SubTransaction(doc);
            subTransaction.Start();
            try
            {
                List<ElementId> newElemIds = ElementTransformUtils.CopyElement(doc, element.Id, translation).ToList();
                if (newElemIds.Count == 1)
                {
                    // Regenerates before the lookup so the returned element reflects the copy.
                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(doc);
                    Element newElem = CollectorUtils.GetElement(doc, newElemIds[0]);
                    if (newElem != null)
                    {
                        subTransaction.Commit();
                        return newElem;
                    }
                }
            }
            catch (Exception) { }
            subTransaction.RollBack();
            return null;
        }
        /// <summary>
        /// Reorders the arguments into the list overload and turns any exception into null.
        /// </summary>
        public static List<Element> ArrayWithoutAssociate(
            Document document, List<Element> elements, int number, bool moveToLast, XYZ moveVec, View view)
        {
            try
            {
                return ArrayWithoutAssociate(elements, document, view, moveToLast, moveVec, number);
            }
            catch (Exception) { }
            return null;
        }
        public static List<Element> ArrayWithoutAssociate(View view,
            List<Element> elements, int number, bool moveToLast, XYZ moveVec)
        {
            try
            {
                return ArrayWithoutAssociate(elements, view.Document, view, moveToLast, moveVec, number);
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Revit counts the original within number, so number 4 gives three copies. With Second,
        /// moveVector is the step between neighbours; with Last, it is the offset to the final
        /// member. For example, (3,0,0) puts copies at X 3, 6, 9 or at X 1, 2, 3.
        /// </summary>
        public static List<Element> ArrayWithoutAssociate(
            Element element, Document document, View view, bool moveToLast, XYZ moveVector, int number)
        {
            List<Element> result = new List<Element>();
            List<ElementId> newIds = new List<ElementId>();
            if (moveToLast) newIds = LinearArray.ArrayElementWithoutAssociation(
                document, view, element.Id, number, moveVector, ArrayAnchorMember.Last).ToList();
            else newIds = LinearArray.ArrayElementWithoutAssociation(
                document, view, element.Id, number, moveVector, ArrayAnchorMember.Second).ToList();
            // Ids the collector cannot resolve are dropped, so the result may be shorter than
            // newIds.
            foreach (ElementId id in newIds)
            {
                Element newElement = CollectorUtils.GetElement(document, id);
                if (newElement != null) result.Add(newElement);
            }
            return result;
        }
        /// <summary>
        /// An empty set returns an empty list without calling LinearArray; a null entry throws out
        /// of this method.
        /// </summary>
        public static List<Element> ArrayWithoutAssociate(
            List<Element> elementSet, Document document, View view, bool moveToLast, XYZ moveVector, int number)
        {
            List<Element> result = new List<Element>();

            List<ElementId> ids = new List<ElementId>();
            foreach (Element elem in elementSet)
            {
                if (elem.Id != null) ids.Add(elem.Id);
            }

            List<ElementId> newIds = new List<ElementId>();
            if (ids != null && ids.Count > 0)
            {
                if (moveToLast) newIds = LinearArray.ArrayElementsWithoutAssociation(
                    document, view, ids, number, moveVector, ArrayAnchorMember.Last).ToList();
                else newIds = LinearArray.ArrayElementsWithoutAssociation(
                    document, view, ids, number, moveVector, ArrayAnchorMember.Second).ToList();
                foreach (ElementId id in newIds)
                {
                    Element newElement = CollectorUtils.GetElement(document, id);
                    if (newElement != null) result.Add(newElement);
                }
            }
            return result;
        }
        /// <summary>
        /// Always anchors on the second member, so translationToAnchorMember is the spacing. Null
        /// elements and failed lookups are skipped one by one, and a failed array call returns
        /// null.
        /// </summary>
        public static List<Element> ArrayElementsWithoutAssociation(
            View view, List<Element> selElementSet, int count, XYZ translationToAnchorMember)
        {
            try
            {
                List<Element> result = new List<Element>();

                Document document = view.Document;

                List<ElementId> ids = new List<ElementId>();
                foreach (Element element in selElementSet)
                {
                    try
                    {
                        if (element != null) ids.Add(element.Id);
                    }
                    catch { }
                }
                var listNew = LinearArray.ArrayElementsWithoutAssociation(
                    document, view, ids, count, translationToAnchorMember, ArrayAnchorMember.Second);
                foreach (ElementId id in listNew)
                {
                    try
                    {
                        Element newElement = CollectorUtils.GetElement(document, id);
                        if (newElement != null) result.Add(newElement);
                    }
                    catch { }
                }

                return result;
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Same as ArrayElementsWithoutAssociation for one id, but the caller chooses the anchor
        /// member.
        /// </summary>
        public static List<Element> ArrayElementWithoutAssociation(
            View view, ElementId id, int count, XYZ translationToAnchorMember, ArrayAnchorMember arrayAnchorMember)
        {
            try
            {
                List<Element> result = new List<Element>();

                Document document = view.Document;

                var listNew = LinearArray.ArrayElementWithoutAssociation(
                    document, view, id, count, translationToAnchorMember, arrayAnchorMember);
                foreach (ElementId Id in listNew)
                {
                    try
                    {
                        Element newElement = CollectorUtils.GetElement(document, Id);
                        if (newElement != null) result.Add(newElement);
                    }
                    catch { }
                }

                return result;
            }
            catch (Exception) { }
            return null;
        }
    }
}
