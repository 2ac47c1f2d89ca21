/*
 * Reads and writes the placement of Revit elements: the curve or point in their Location, a Grid's
 * curve, a TextNote's anchor, a Rebar's first centerline, and a point's project position. Most
 * helpers fetch the curve through GetLocationCurveCurve or the point through
 * GetLocationPointPoint, then hand it to CurveUtils or VectorUtils for geometry, so element-type
 * checks live in one place. Nearly every method catches exceptions and reports failure as null,
 * false or 0 instead of throwing. The setters assign LocationCurve.Curve, so they can only succeed
 * while the document is open for modification.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Linq;

namespace BelveTra.Geometry
{
    public static class LocationUtils
    {
        /// <summary>
        /// Any exception, such as a document without an active project location, becomes null, so
        /// callers must check the result before reading its coordinates.
        /// </summary>
        public static ProjectPosition GetProjectPositionForPoint(Document doc, XYZ point)
        {
            try
            {
                return doc.ActiveProjectLocation.GetProjectPosition(point);
            }
            catch
            {
                return null;
            }
        }

        public static Location GetLocation(Element element)
        {
            return element.Location;
        }

        /// <summary>
        /// Returns the Location cast to LocationCurve, or null when the element has no location or
        /// a point-type one; a null element throws here because nothing guards it.
        /// </summary>
        public static LocationCurve GetLocationCurve(this Element element)
        {
            if (element.Location != null)
            {
                if (element.Location is LocationCurve)
                {
                    return element.Location as LocationCurve;
                }
                if (element.Location != null)
                {
                    return element.Location as LocationCurve;
                }
            }
            return null;
        }

        /// <summary>
        /// Central curve accessor used by most methods below: null for a null element, a non-curve
        /// location or a LocationCurve with no curve.
        /// </summary>
        public static Curve GetLocationCurveCurve(this Element element)
        {
            if (element != null)
            {
                if (element.Location is LocationCurve location)
                {
                    Curve curve = location.Curve;
                    if (curve != null)
                    {
                        return curve;
                    }
                }
            }
            return null;
        }

        public static bool IsElementCurveBased(this Element element)
        {
            return element?.Location is LocationCurve;
        }

        public static bool IsElementPointBased(this Element element)
        {
            return element?.Location is LocationPoint;
        }

        /// <summary>
        /// True only for a straight Line; arcs and other curve types on a LocationCurve give false.
        /// </summary>
        public static bool IsElementLineBased(Element element)
        {
            if (element?.Location is LocationCurve loc)
            {
                return loc.Curve is Line;
            }
            return false;
        }

        /// <summary>
        /// Index 0 is the curve's start; null propagates when the element has no location curve.
        /// </summary>
        public static XYZ GetLocationCurvesStartPoint(this Element element)
        {
            Curve c = GetLocationCurveCurve(element);
            return c?.GetEndPoint(0);
        }

        /// <summary>
        /// Point-based elements only; a LocationCurve, a missing location or an exception while
        /// reading it all yield null.
        /// </summary>
        public static LocationPoint GetLocationPoint(this Element element)
        {
            try
            {
                Location location = element.Location;
                if (location == null)
                {
                    return null;
                }
                if (location is LocationPoint)
                {
                    return location as LocationPoint;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// LocationPoint is tested first, so a TextNote is only reached when its Location is
        /// present but not a LocationPoint; its anchor comes from Coord.
        /// </summary>
        public static XYZ GetLocationPointPoint(this Element element)
        {
            try
            {
                if (element != null)
                {
                    if (element.Location == null)
                    {
                        return null;
                    }
                    if (element.Location is LocationPoint)
                    {
                        LocationPoint locationPoint = element.Location as LocationPoint;
                        return locationPoint.Point;
                    }
                    if (element is TextNote)
                    {
                        return (element as TextNote).Coord;
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Maps the point with the instance's transform, so an element read from a linked document
        /// is returned in the host's coordinates; without an instance the raw point is returned.
        /// </summary>
        public static XYZ GetLocationPointPoint(Element element, Instance linkedDocInstance)
        {
            XYZ locationPointPoint = LocationUtils.GetLocationPointPoint(element);
            try
            {
                if (!(locationPointPoint == null) && linkedDocInstance != null)
                {
                    Transform transform = linkedDocInstance.GetTransform();
                    locationPointPoint = transform.OfPoint(locationPointPoint);
                }
            }
            catch (Exception)
            {
            }
            // If the transform throws, the untransformed point is still returned.
            return locationPointPoint;
        }

        /// <summary>
        /// Returns false when either curve cannot be read or CurveUtils throws; the shared point
        /// comes back through commonPoint.
        /// </summary>
        public static bool IsCollinearLocationCurveCurves(Element element1, Element element2, ref XYZ commonPoint)
        {
            try
            {
                // Reset first so a stale value from the caller never survives; CurveUtils decides
                // what gets written back.
                commonPoint = null;
                Curve curve1 = GetLocationCurveCurve(element1);
                Curve curve2 = GetLocationCurveCurve(element2);
                return CurveUtils.IsCollinearCurves(curve1, curve2, ref commonPoint);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Convenience overload for callers that do not need the shared point.
        /// </summary>
        public static bool IsCollinearLocationCurveCurves(Element element1, Element element2)
        {
            XYZ commonPoint = null;
            return LocationUtils.IsCollinearLocationCurveCurves(element1, element2, ref commonPoint);
        }

        /// <summary>
        /// Returns the index (0 or 1) of the location-line end judged to be on the left relative to
        /// the wall's Orientation, and writes that end to leftPoint. Any exception returns 0 and
        /// leaves leftPoint unchanged.
        /// </summary>
        public static int GetLeftPointOfLocationLineOfCurtainWallByItsOrientation(Autodesk.Revit.DB.Wall wall, ref XYZ leftPoint)
        {
            try
            {
                Curve curve = null;
                if (wall.Location is LocationCurve location)
                {
                    curve = location.Curve;
                }
                // For an arc this is the midpoint of the chord, so direction is the chord
                // direction rather than a tangent.
                XYZ middlePoint = (CurveUtils.GetEndPoint(curve, 0) + CurveUtils.GetEndPoint(curve, 1)) / 2;
                // Example: Orientation (0,1,0) gives normal = Z × Y = (-1,0,0); a wall drawn from
                // start toward +X has direction (1,0,0) = -normal, so end 0 is chosen.
                XYZ normal = XYZ.BasisZ.CrossProduct(wall.Orientation);
                XYZ direction = (middlePoint - CurveUtils.GetEndPoint(curve, 0)).Normalize();
                // Orientation already turns over when the wall is flipped, so the two branches
                // below choose the same end for the same direction test.
                if (!wall.Flipped)
                {
                    if (direction.IsAlmostEqualTo(-normal))
                    {
                        leftPoint = CurveUtils.GetEndPoint(curve, 0);
                        return 0;
                    }
                    else
                    {
                        leftPoint = CurveUtils.GetEndPoint(curve, 1);
                        return 1;
                    }
                }
                else
                {
                    if (!direction.IsAlmostEqualTo(-normal))
                    {
                        leftPoint = CurveUtils.GetEndPoint(curve, 1);
                        return 1;
                    }
                    else
                    {
                        leftPoint = CurveUtils.GetEndPoint(curve, 0);
                        return 0;
                    }
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Type test on the shared accessor: arcs and other non-line curves give null.
        /// </summary>
        public static Line GetLocationCurveLine(this Element element)
        {
            try
            {
                Curve curve = LocationUtils.GetLocationCurveCurve(element);
                if (curve != null && curve is Line)
                {
                    return curve as Line;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Returns a Clone of the line, so later edits to the result cannot touch the element's
        /// geometry.
        /// </summary>
        public static Line GetLocationCurveLineAsCopy(this Element element)
        {
            try
            {
                Curve curve = LocationUtils.GetLocationCurveCurve(element);
                if (curve != null && curve is Line)
                {
                    return curve.Clone() as Line;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// When there is no location curve, Clone on null throws a NullReferenceException that the
        /// catch turns into null.
        /// </summary>
        public static Curve GetLocationCurveCurveAsCopy(this Element element)
        {
            try
            {
                Curve curve = LocationUtils.GetLocationCurveCurve(element);
                return curve.Clone();
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// True only when the assignment completed; a non-curve element, a null argument or Revit
        /// rejecting the curve (for example outside a transaction) gives false.
        /// </summary>
        public static bool SetLocationCurveCurve(this Element element, Curve curve)
        {
            try
            {
                if (element != null && curve != null)
                {
                    LocationCurve location = element.Location as LocationCurve;
                    if (location != null)
                    {
                        location.Curve = curve;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Skips the write when the curves already match within 0.0001 passed to
        /// CurveUtils.IsCurvesEqual, so false also means "already equal", not only failure.
        /// </summary>
        public static bool SetLocationCurveCurveIfCurvesDiffers(this Element element, Curve curve)
        {
            try
            {
                if (element != null && curve != null)
                {
                    LocationCurve location = element.Location as LocationCurve;
                    if (location != null)
                    {
                        if (!CurveUtils.IsCurvesEqual(location.Curve, curve, 0.0001))
                        {
                            location.Curve = curve;
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// False covers both "different" and "could not compare" (null input or a non-curve
        /// location).
        /// </summary>
        public static bool IsLocationCurveEqualToCurve(Element element, Curve curve)
        {
            try
            {
                if (element != null && curve != null)
                {
                    LocationCurve location = element.Location as LocationCurve;
                    if (location != null)
                    {
                        return CurveUtils.IsCurvesEqual(location.Curve, curve, 0.0001);
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Tessellate approximates the curve with points; a straight line gives just its two
        /// endpoints.
        /// </summary>
        public static System.Collections.Generic.List<XYZ> GetPointsTessellatedOfLocationLine(Element element)
        {
            try
            {
                Curve curve = LocationUtils.GetLocationCurveCurve(element);
                if (curve == null)
                {
                    return null;
                }
                return curve.Tessellate().ToList<XYZ>();
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// No location curve gives XYZ.Zero, while an exception gives null, so callers see two
        /// different "no vector" values.
        /// </summary>
        public static XYZ GetVectorOfElementLocationLine(this Element element)
        {
            try
            {
                Curve curve = LocationUtils.GetLocationCurveCurve(element);
                if (curve == null)
                {
                    return XYZ.Zero;
                }
                return VectorUtils.GetVectorOfCurve(curve);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Arcs use the tangent at the start (end 0) because a single direction is otherwise
        /// undefined for them; other curves go through VectorUtils.
        /// </summary>
        public static XYZ GetVectorOfElementLocationCurve(this Element element)
        {
            try
            {
                Curve curve = LocationUtils.GetLocationCurveCurve(element);
                Arc arc = curve as Arc;
                if (arc != null)
                {
                    return CurveUtils.GetArcTangetVectorAtEnd(arc, 0);
                }
                return VectorUtils.GetVectorOfCurve(curve);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Midpoint computation is delegated to CurveUtils; any exception becomes null.
        /// </summary>
        public static XYZ GetMiddlePointOfElementLocationCurve(Element el)
        {
            try
            {
                Curve curve = LocationUtils.GetLocationCurveCurve(el);
                return CurveUtils.GetMiddlePointOfCurve(curve);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Checks run in order: point location, then curve location, then Rebar, the last reached
        /// only when the Location is non-null but neither type.
        /// </summary>
        public static XYZ GelLocationMiddlePoint(this Element element)
        {
            try
            {
                if (element != null)
                {
                    if (element.Location != null)
                    {
                        if (element.Location is LocationPoint)
                        {
                            return GetLocationPointPoint(element);
                        }
                        if (element.Location is LocationCurve)
                        {
                            return GetMiddlePointOfElementLocationCurve(element);
                        }
                        if (element is Rebar)
                        {
                            // Takes the first centerline curve with hooks and bend radii excluded,
                            // planar curves only, bar position 0; FirstOrDefault yields null when
                            // none are returned.
                            Curve curve = (element as Rebar).GetCenterlineCurves(false, false, false, MultiplanarOption.IncludeOnlyPlanarCurves, 0).FirstOrDefault();
                            return CurveUtils.GetMiddlePointOfCurve(curve);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Only straight lines qualify; the clone is made unbound so the element's own curve keeps
        /// its ends while the result extends infinitely.
        /// </summary>
        public static Line GetLocationCurveCurveAsLineUnbound(Element element)
        {
            try
            {
                Line line = LocationUtils.GetLocationCurveCurve(element) as Line;
                if (line != null)
                {
                    Line line2 = line.Clone() as Line;
                    line2.MakeUnbound();
                    return line2;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Null for a non-Grid element, a grid without a curve or an exception while reading it.
        /// </summary>
        public static Curve GetGridCurve(Element element)
        {
            try
            {
                if (element is Grid)
                {
                    Grid grid = element as Grid;
                    if (grid.Curve != null)
                    {
                        return grid.Curve;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Unlike most helpers here there is no try block, so exceptions from
        /// CurveUtils.IsLengthOfCurvesEqual reach the caller; null curves are passed on as they
        /// are.
        /// </summary>
        public static bool IsLocationCurvesOfEqualLength(Element first, Element second)
        {
            Curve firstCurve = LocationUtils.GetLocationCurveCurve(first);
            Curve secondCurve = LocationUtils.GetLocationCurveCurve(second);
            return CurveUtils.IsLengthOfCurvesEqual(firstCurve, secondCurve);
        }
    }
}
