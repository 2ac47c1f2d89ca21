/*
 * Derives element location curves with category-specific adjustments and edits location lines in
 * the model. Both recalculation methods share one flow: generic models get both endpoints shifted
 * in Z by a parameter value, framing (per GlobalConstantsCategories.StructuralFraming) gets its
 * endpoints reworked by BeamUtils, and other categories keep their curve. The editing methods
 * copy, move or split an element along a straight location line and modify the document, which
 * Revit allows only inside an open transaction. Every public method swallows exceptions and
 * reports failure as null, false or no change.
 */
using System;
using BelveTra.Geometry;
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace BelveTra.ElementUtils.GeometryUtils
{
    public static class LocationExtensionUtils
    {
        /// <summary>
        ///      GetLocationCurve
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static Curve GetLocationCurveCurveRecalculated(this Element element)
        {
            try
            {
                // Only a null category short-circuits here; a null element throws and the outer
                // catch turns that into null.
                if (element.Category == null) return null;

                var locationCurve = LocationUtils.GetLocationCurveCurve(element);

                // Both endpoints are shifted in Z by the same offset and joined by
                // LineUtils.NewLineBound. Example: endpoints (0,0,10) and (5,0,10) with offset 2
                // give a line from (0,0,12) to (5,0,12).
                if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)
                    try
                    {
                        var offsetValue = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(element,
                            (BuiltInParameter)(-1001364));

                        return
                            LineUtils.NewLineBound(
                                CurveUtils.GetEndPoint(locationCurve, 0).GetXYZWithZ(
                                    CurveUtils.GetEndPoint(locationCurve, 0).Z + offsetValue),
                                CurveUtils.GetEndPoint(locationCurve, 1).GetXYZWithZ(
                                    CurveUtils.GetEndPoint(locationCurve, 1).Z + offsetValue));
                    }
                    catch { }

                {
                    // If the generic-model branch throws, control falls through to here and then
                    // to the unchanged curve rather than returning null.
                    if (element.Category.Id.IntegerValue == GlobalConstantsCategories.StructuralFraming)
                    {
                        // Each endpoint is recalculated independently by
                        // BeamUtils.RecalculateBeamPoint, and the two results are joined by a new
                        // bound line.
                        var firstPoint = BeamUtils.RecalculateBeamPoint(element,
                            CurveUtils.GetEndPoint(locationCurve, 0));
                        var secondPoint = BeamUtils.RecalculateBeamPoint(element,
                            CurveUtils.GetEndPoint(locationCurve, 1));

                        return LineUtils.NewLineBound(firstPoint, secondPoint);
                    }
                }

                // Categories other than the two handled above get the curve exactly as
                // LocationUtils returned it.
                return locationCurve;
            }
            catch (Exception e)
            {
            }

            return null;
        }

        /// <summary>
        ///      GetLocationCurve
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static Curve GetLocationCurveCurveRecalculatedToBottom(Element element)
        {
            try
            {
                // Same flow as GetLocationCurveCurveRecalculated, but null-safe on the element and
                // not an extension method; only the framing step differs, moving each endpoint
                // with RecalculateBeamPointToBottomFace.
                if (element?.Category == null) return null;

                var locationCurve = LocationUtils.GetLocationCurveCurve(element);

                if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)
                    try
                    {
                        var offsetValue = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(element,
                            (BuiltInParameter)(-1001364));

                        return
                            LineUtils.NewLineBound(
                                CurveUtils.GetEndPoint(locationCurve, 0).GetXYZWithZ(
                                    CurveUtils.GetEndPoint(locationCurve, 0).Z + offsetValue),
                                CurveUtils.GetEndPoint(locationCurve, 1).GetXYZWithZ(
                                    CurveUtils.GetEndPoint(locationCurve, 1).Z + offsetValue));
                    }
                    catch { }

                {
                    if (element.Category.Id.IntegerValue == GlobalConstantsCategories.StructuralFraming)
                    {
                        var firstPoint = BeamUtils.RecalculateBeamPointToBottomFace(element,
                            CurveUtils.GetEndPoint(locationCurve, 0));
                        var secondPoint = BeamUtils.RecalculateBeamPointToBottomFace(element,
                            CurveUtils.GetEndPoint(locationCurve, 1));

                        return LineUtils.NewLineBound(firstPoint, secondPoint);
                    }
                }

                return locationCurve;
            }
            catch (Exception e)
            {
            }

            return null;
        }

        /// <summary>
        ///     Creates new copy of pipe
        ///     then changes its location line based on point1 and point2
        /// </summary>
        /// <param name="pipe"></param>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        public static Element CopyElementOfLocationLine(Element pipe, XYZ point1, XYZ point2)
        {
            try
            {
                Element copyOfPipe = null;

                var doc = pipe.Document;
                var plLinePipe = LocationUtils.GetLocationCurveCurve(pipe) as Line;
                var firstPoint = CurveUtils.GetEndPoint(plLinePipe, 0);

                // The translation makes the copy's start land on point1. Example: a pipe starting
                // at (0,0,0) with point1 at (10,2,0) is copied by (10,2,0), and the copy's curve
                // is then replaced by the line from point1 to point2.
                var transVector = point1 - firstPoint;

                copyOfPipe = TransformationUtils.CopyElement(pipe, transVector);
                if (copyOfPipe != null)
                {
                    var loc1 = LocationUtils.GetLocationCurve(copyOfPipe);
                    var line = LineUtils.NewLineBound(point1, point2);
                    // Assigning Curve replaces the copy's location outright, so its length and
                    // direction come from point1 and point2, not from the original.
                    loc1.Curve = line;
                }

                // Regeneration runs even when the copy is null, so pending changes are applied
                // before returning.
                DocumentRefreshUtils.RegenerateWithRefreshActiveView(doc);

                return copyOfPipe;
            }
            catch (Exception e)
            {
            }

            return null;
        }

        /// <summary>
        ///     changes its location line based on point1 and point2
        /// </summary>
        /// <param name="element"></param>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        public static void ChangeLocationLine(Element element, XYZ point1, XYZ point2)
        {
            try
            {
                // If the location is not a LocationCurve, loc1 is null, the assignment throws, and
                // the catch leaves the element unchanged with no signal to the caller.
                var loc1 = element.Location as LocationCurve;
                var line = LineUtils.NewLineBound(point1, point2);

                loc1.Curve = line;
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        ///     Splits Element
        ///     Creates new copy of pipe
        ///     then changes its location line based on point1 and point2
        /// </summary>
        /// <param name="element"></param>
        /// <param name="point"></param>
        public static Element SplitElement(this Element element, XYZ point)
        {
            try
            {
                Element copyOfPipe = null;

                var doc = element.Document;
                var curve = LocationUtils.GetLocationCurveCurve(element);

                var startPoint = CurveUtils.GetEndPoint(curve, 0);
                var endPoint = CurveUtils.GetEndPoint(curve, 1);

                var projectedPoint = ProjectionUtils.GetPointProjected(curve, point);

                // The split proceeds only when the point lies on the curve (its projection is
                // within 0.001 of it) and is more than 0.001 from both ends; otherwise nothing
                // changes and null is returned.
                if (projectedPoint.DistanceTo(point) < 0.001)
                    if (projectedPoint.DistanceTo(startPoint) >
                        0.001
                        && projectedPoint.DistanceTo(endPoint) >
                        0.001)
                    {
                        var plLinePipe = LocationUtils.GetLocationCurveCurve(element) as Line;
                        var loc1 = LocationUtils.GetLocationCurve(element);

                        // Only straight location lines are split; for any other curve type nothing
                        // is modified and null is returned.
                        if (!ReferenceEquals(plLinePipe, null))
                        {
                            // The original is shortened to run from its start to the projection
                            // and regenerated before copying, so the copy starts from the
                            // shortened geometry.
                            var line1 = LineUtils.NewLineBound(startPoint, projectedPoint);
                            loc1.Curve = line1;
                            DocumentRefreshUtils.RegenerateDocument(doc);

                            try
                            {
                                // The copy is offset by the first segment's vector and then given
                                // the second segment outright. Example: a line (0,0,0) to (10,0,0)
                                // split at (4,0,0) leaves the original as 0 to 4, copies it by
                                // (4,0,0) and sets the copy to 4 to 10.
                                var transVector = LineUtils.GetEndPoint(line1, 1) - LineUtils.GetEndPoint(line1, 0);
                                copyOfPipe = TransformationUtils.CopyElement(element, transVector);
                                if (copyOfPipe != null)
                                {
                                    var loc2 = LocationUtils.GetLocationCurve(copyOfPipe);
                                    var line2 = LineUtils.NewLineBound(projectedPoint, endPoint);
                                    loc2.Curve = line2;
                                }
                                else
                                {
                                    // CopyElement reports a failed copy as null, not by throwing.
                                    loc1.Curve = plLinePipe;
                                }
                            }
                            catch
                            {
                                // On failure the partial copy is deleted and the original curve
                                // restored before rethrowing; the outer catch then turns the
                                // exception into a null result.
                                if (copyOfPipe != null) doc.Delete(copyOfPipe.Id);
                                loc1.Curve = plLinePipe;
                                throw;
                            }

                            DocumentRefreshUtils.RegenerateDocument(doc);
                        }
                    }

                // Null means the element keeps, or was restored to, its full line; otherwise the
                // result is the new element holding the second segment.
                return copyOfPipe;
            }
            catch (Exception e)
            {
            }

            return null;
        }

        public static bool CheckIfFamilyIsPointBased(Element symbol)
        {
            var isPointBased = false;
            try
            {
                var fs = symbol as FamilySymbol;
                if (fs != null)
                    if (fs.Family != null)
                    {
                        // Point-based here means a FamilySymbol whose family's hosting behavior is
                        // NotHosted; any other element, a missing family or an exception gives
                        // false.
                        var fhb = HostUtils.GetFamilyHostingBehavior(fs.Family);
                        if (fhb == FamilyHostingBehavior.NotHosted)
                        {
                            isPointBased = true;

                            // this is point-based
                        }
                    }
            }
            catch { }

            return isPointBased;
        }
    }
}
