/*
 * Wraps Revit wall operations: creating walls, finding them by id, reading and editing their
 * location curves, controlling end joins, and deriving geometry for the two sides of a wall. Side
 * geometry comes from offsetting the location curve by half the wall type width along the host
 * object normal. Straight walls yield a line or plane, while curved walls yield an arc trimmed to
 * the wall ends, a cylindrical face, or a face that nearly closes the full circle. Many readers
 * return null when input is missing or a Revit call throws, so callers must check results. Methods
 * that assign a location curve or change joins edit the model and need an open transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using UIDocument = Autodesk.Revit.UI.UIDocument;

namespace BelveTra.ElementUtils
{
    public static class WallUtilities
    {
        /// <summary>
        /// Returns the wall's Orientation vector; a null wall or an exception while reading it
        /// gives null.
        /// </summary>
        public static XYZ GetRealWallOrientation(Wall wall)
        {
            try
            {
                if (wall != null)
                {
                    if (wall.Flipped)
                    {
                        return wall.Orientation;
                    }
                    else
                    {
                        return wall.Orientation;
                    }
                }
            }
            catch
            { }

            return null;
        }

        /// <summary>
        /// Converts the CurveArray to a list and calls the list form of Wall.Create; any exception,
        /// including a null wallType or level, is swallowed and shows only as a null result.
        /// </summary>
        public static Wall NewWall(Document document, CurveArray curveArray, WallType wallType, Level level, bool structural, XYZ normal)
        {
            Wall wall = null;
            try
            {
                wall = Wall.Create(document, GeneralUtils.ConvertToList(curveArray), wallType.Id, level.Id, structural, normal);
            }
            catch (Exception)
            {
                return null;
            }

            return wall;
        }

        /// <summary>
        /// Same failure contract as the CurveArray overload: a null return is the only sign that
        /// creation failed.
        /// </summary>
        public static Wall NewWall(Document document, List<Curve> curves, WallType wallType, Level level, bool structural,
            XYZ normal)
        {
            Wall wall = null;
            try
            {
                wall = Wall.Create(document, curves, wallType.Id, level.Id, structural, normal);
            }
            catch (Exception)
            {
                return null;
            }

            return wall;
        }

        public static Wall NewWall(Document document,
            Curve curve,
            WallType wallType,
            Level level,
            Double height,
            Double offset,
            Boolean flip,
            Boolean structural)
        {
            Wall wall = null;
            try
            {
                // Height and offset go straight to Wall.Create, and flip and structural follow its
                // parameter order, so swapping the two Boolean arguments at a call site still
                // compiles but builds a different wall.
                wall = Wall.Create(document, curve, wallType.Id, level.Id, height, offset, flip, structural);
            }
            catch (Exception)
            {
                return null;
            }

            return wall;
        }

        public static Curve GetLocationCurveByBaseOffset(Wall wall)
        {
            // The location curve is moved along Z by the WALL_BASE_OFFSET value; example: a curve
            // at z = 0 with base offset 2 ends up at z = 2, and since the result is not assigned
            // back, the wall does not move.
            Curve curve = wall.GetLocationCurveCurveAsCopy();

            if (curve != null)
            {
                double baseOffset = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(wall, BuiltInParameter.WALL_BASE_OFFSET);
                curve = curve.CreateTransformed(Transform.CreateTranslation(XYZ.BasisZ * baseOffset));
                return curve;
            }

            return null;
        }

        public static Wall GetWall(ElementId wallId, Document doc)
        {
            // Returns null both when no element has this id and when the element found is not a
            // Wall.
            Element element = CollectorUtils.GetElement(doc, wallId);
            if (element != null && element is Wall)
            {
                return element as Wall;
            }

            return null;
        }

        public static Wall GetWall(string wallUID, Document doc)
        {
            Element element = CollectorUtils.GetElement(doc, wallUID);
            if (element != null && element is Wall)
            {
                return element as Wall;
            }

            return null;
        }

        public static Wall GetWall(ElementId wallId, UIApplication uiApp)
        {
            // Looks the id up in the active document; a null uiApp gives null.
            if (uiApp != null)
            {
                return GetWall(wallId, uiApp.ActiveUIDocument.Document);
            }

            return null;
        }

        public static WallUtils.WallEndType GetWallEndFromClickedPoint(Wall wall, XYZ point)
        {
            Curve wallLocationLine = wall.GetLocationCurveCurve();
            // Example: a location line from (0,0,0) to (10,0,0) and point (7,1,0) give distLeft ≈
            // 7.07 and distRight ≈ 3.16, so End is returned; an exact tie returns Start.
            double distLeft = CurveUtils.GetEndPoint(wallLocationLine, 0).DistanceTo(point);
            double distRight = CurveUtils.GetEndPoint(wallLocationLine, 1).DistanceTo(point);

            if (distRight < distLeft)
            {
                return WallUtils.WallEndType.End;
            }
            else
            {
                return WallUtils.WallEndType.Start;
            }
        }

        public static XYZ MakeWallShorter(this Wall wall, int wallEnd, double distanceToShorthenInFeet)
        {
            // A zero distance returns null without touching the wall.
            if (!DoubleUtilities.IsDoublesEqual(distanceToShorthenInFeet, 0))
            {
                LocationCurve lc = wall.GetLocationCurve();
                if (lc != null)
                {
                    // The clone is edited and then assigned back to lc.Curve, which moves the wall
                    // end; only the end named by wallEnd receives the negated distance, and the
                    // other end receives 0.
                    Curve wallCurve = lc.Curve.Clone();
                    double newWallLengthLeft = wallEnd == 0 ? -distanceToShorthenInFeet : 0;
                    double newWallLengthRight = wallEnd == 1 ? -distanceToShorthenInFeet : 0;
                    wallCurve = wallCurve.LenthenCurve(newWallLengthLeft, newWallLengthRight);
                    lc.Curve = wallCurve;
                    // Returns the new position of the edited end.
                    return CurveUtils.GetEndPoint(wallCurve, wallEnd);
                }
            }

            return null;
        }

        public static XYZ MakeWallLonger(this Wall wall, int wallEnd, double distanceToLenthenInFeet)
        {
            // Unlike MakeWallShorter there is no zero check, so a zero distance still reassigns
            // the curve and returns the end point.
            LocationCurve lc = wall.GetLocationCurve();
            if (lc != null)
            {
                Curve wallCurve = lc.Curve.Clone();
                double newWallLengthLeft = wallEnd == 0 ? distanceToLenthenInFeet : 0;
                double newWallLengthRight = wallEnd == 1 ? distanceToLenthenInFeet : 0;
                wallCurve = wallCurve.LenthenCurve(newWallLengthLeft, newWallLengthRight);
                lc.Curve = wallCurve;
                return CurveUtils.GetEndPoint(wallCurve, wallEnd);
            }
            return null;
        }

        public static XYZ GetWallEndPoint(this Wall w, int endPoint)
        {
            // Returns null for a wall without a location curve.
            LocationCurve lc = w.GetLocationCurve();
            if (lc != null)
            {
                return CurveUtils.GetEndPoint(lc.Curve, endPoint);
            }

            return null;
        }

        public static void GetWallSideFacesPlanes(this Wall wall, out Plane sidePlane0, out Plane sidePlane1)
        {
            sidePlane0 = null;
            sidePlane1 = null;
            List<Face> faces = GetWallFaces(wall);
            // Exterior faces come before interior ones in the list, so the first planar face sets
            // sidePlane0 and every later planar face overwrites sidePlane1; with more than two
            // planar faces, sidePlane1 ends up as the last one found, and either plane stays null
            // when too few planar faces exist.
            foreach (Face face in faces)
            {
                if (face is PlanarFace)
                {
                    PlanarFace pface = face as PlanarFace;
                    // Each plane passes through the face origin and uses the face normal.
                    Plane plane = PlaneUtils.NewPlane(pface.FaceNormal, pface.Origin);

                    if (sidePlane0 == null)
                    {
                        sidePlane0 = plane;
                    }
                    else
                    {
                        sidePlane1 = plane;
                    }
                }
            }

        }

        public static List<Face> GetWallFaces(Wall wall)
        {
            var faces = new List<Face>();

            // Exterior side faces are added before interior ones, and GetWallSideFacesPlanes
            // depends on that order.
            var sideFaceList = HostObjectUtils.GetSideFaces(wall, ShellLayerType.Exterior);
            GetFaces(wall, ref faces, sideFaceList);

            sideFaceList = HostObjectUtils.GetSideFaces(wall, ShellLayerType.Interior);
            GetFaces(wall, ref faces, sideFaceList);

            return faces;
        }

        /// <summary>
        /// Appends to the given list each reference that resolves to a Face on the wall; null
        /// references and non-face geometry are skipped, and a null reference list adds nothing.
        /// </summary>
        public static void GetFaces(Wall wall, ref List<Face> faces, IList<Reference> facesRefs)
        {
            if (facesRefs != null)
            {
                foreach (Reference faceRef in facesRefs)
                {
                    if (faceRef != null)
                    {
                        GeometryObject geomObject = wall.GetGeometryObjectFromReference(faceRef);
                        if (geomObject is Face)
                        {
                            faces.Add(geomObject as Face);
                        }
                    }
                }
            }
        }

        public static Curve MakeCurveUnbound(Curve curve, Document doc)
        {
            // Only Line curves go through LineUtils.MakeLineUnbound; any other curve comes back as
            // the same object.
            if (curve is Line)
            {
                #region TRANSFORM TO LINE

	            Line line = curve as Line;

                return LineUtils.MakeLineUnbound(line);
            }
            else
            {
	            return curve;
            }

            #endregion
        }

        /// <summary>
        /// Pushes both ends outward along the line direction by 1000 ft each. The new start lies
        /// 1000 ft before the original end 0 in -Direction, and the new end 1000 ft past end 1 in
        /// +Direction, so the new line runs the same way as the input. Any curve other
        /// than a line is returned unchanged.
        /// </summary>
        public static Curve LengthenCurve(Curve curve, Document doc)
        {
            double xRight = 1000;
            double xLeft = 1000;

            if (curve is Line)
            {
                #region IF IT IS LINE

                Line line = curve as Line;
                XYZ start = CurveUtils.GetEndPoint(line, 0) + line.Direction.Negate() * xLeft;
                XYZ end = CurveUtils.GetEndPoint(line, 1) + line.Direction * xRight;

                Line transformedCurve = LineUtils.NewLineBound(start, end);
                #endregion
                return transformedCurve;
            }
            else
            {
                return curve;
            }
        }

        /// <summary>
        /// Only Start and End pass this check, so any other WallEndType value makes the join
        /// methods below do nothing.
        /// </summary>
        public static bool IsWallEndValid(WallUtils.WallEndType wallEndType)
        {
            if (wallEndType == WallUtils.WallEndType.Start || wallEndType == WallUtils.WallEndType.End)
            {
                return true;
            }

            return false;
        }

        public static void AllowWallJoinAtEnd(Wall wall, WallUtils.WallEndType endType, bool allow)
        {
            if (WallUtilities.IsWallEndValid(endType))
            {
                if (allow)
                {
                    // The enum value is cast to the int end index that the Revit WallUtils methods
                    // take.
                    Autodesk.Revit.DB.WallUtils.AllowWallJoinAtEnd(wall, (int)endType);
                }
                else
                {
                    Autodesk.Revit.DB.WallUtils.DisallowWallJoinAtEnd(wall, (int)endType);
                }
            }
        }

        public static void DisallowWallJoinAtEnd(this Wall wall, WallUtils.WallEndType endType)
        {
            if (WallUtilities.IsWallEndValid(endType))
            {
                Autodesk.Revit.DB.WallUtils.DisallowWallJoinAtEnd(wall, (int)endType);
            }
        }

        public static void AllowWallJoinAtEnd(this Wall wall, WallUtils.WallEndType endType)
        {
            if (WallUtilities.IsWallEndValid(endType))
            {
                Autodesk.Revit.DB.WallUtils.AllowWallJoinAtEnd(wall, (int)endType);
            }
        }

        public static void AllowWallJoins(Wall wall)
        {
            try
            {
                // End 0 is handled before end 1; if the first call throws, the second is skipped
                // and the exception is swallowed.
                Autodesk.Revit.DB.WallUtils.AllowWallJoinAtEnd(wall, 0);
                Autodesk.Revit.DB.WallUtils.AllowWallJoinAtEnd(wall, 1);
            }
            catch
            { }
        }

        public static void DisAllowWallJoins(Wall wall)
        {
            try
            {
                // Same order and exception swallowing as AllowWallJoins.
                Autodesk.Revit.DB.WallUtils.DisallowWallJoinAtEnd(wall, 0);
                Autodesk.Revit.DB.WallUtils.DisallowWallJoinAtEnd(wall, 1);
            }
            catch
            { }
        }

        public static void DisallowWallJoinsToWalls(List<Wall> selectedWalls)
        {
            // There is no try here: an exception stops the loop, so walls already processed keep
            // their joins disallowed and the rest stay unchanged.
            foreach (var wall in selectedWalls)
            {
                Autodesk.Revit.DB.WallUtils.DisallowWallJoinAtEnd(wall,0);
                Autodesk.Revit.DB.WallUtils.DisallowWallJoinAtEnd(wall,1);
            }
        }

        public static List<PlanarFace> GetWallSidePlanarFaces(HostObject ho, ShellLayerType shellLayerType)
        {
            // Returns null when the side reference list is null or any call throws, and an empty
            // list when the side has no planar faces.
            List<PlanarFace> faces = null;
            try
            {
                IList<Reference> sideFaceList = HostObjectUtils.GetSideFaces(ho, shellLayerType);
                if (sideFaceList != null)
                {
                    faces = new List<PlanarFace>();

                    foreach (Reference faceRef in sideFaceList)
                    {
                        GeometryObject geomObject = ho.GetGeometryObjectFromReference(faceRef);
                        if (geomObject is PlanarFace)
                        {
                            faces.Add(geomObject as PlanarFace);
                        }
                    }
                }
            }
            catch
            {
                faces = null;
            }
            return faces;
        }

        public static Curve GetWallExteriorLocationCurve(Wall ho)
        {
            Curve locationCurve;
            try
            {
                locationCurve = ho.GetLocationCurveCurveAsCopy();
                if (locationCurve is Line)
                {
                    // For a straight wall the line is translated along the host normal by half the
                    // type width; example: a width of 0.5 shifts it by 0.25.
                    locationCurve = locationCurve.CreateTransformed(Transform.CreateTranslation(HostObjectUtilities.GetHostObjectNormal(ho) * (ho.WallType.Width / 2)));
                }
                else
                {
                    // For a curved wall the offset direction is the normalized cross product of
                    // the host normal and the curve vector; the arc is offset by half the width
                    // and then rebuilt between the wall's end planes by GetArcInWallSideBounds.
                    XYZ vector = locationCurve.GetVectorOfCurve();
                    XYZ crossProduct = HostObjectUtilities.GetHostObjectNormal(ho).GetCrossProduct(vector).Normalize();
                    locationCurve = locationCurve.CreateOffset((ho.WallType.Width / 2), crossProduct);

                    return GetArcInWallSideBounds(ho, locationCurve);
                }

                return locationCurve;
            }
            catch
            { }
            return null;
        }

        public static Curve GetWallInteriorLocationCurve(Wall ho)
        {
            Curve locationCurve;
            try
            {
                locationCurve = ho.GetLocationCurveCurveAsCopy();
                if (locationCurve is Line)
                {
                    // Mirrors GetWallExteriorLocationCurve with the host normal negated, so the
                    // shift goes to the opposite side.
                    locationCurve = locationCurve.CreateTransformed(Transform.CreateTranslation(HostObjectUtilities.GetHostObjectNormal(ho).Negate() * (ho.WallType.Width / 2)));
                }
                else
                {
                    XYZ vector = locationCurve.GetVectorOfCurve();
                    XYZ crossProduct = HostObjectUtilities.GetHostObjectNormal(ho).Negate().GetCrossProduct(vector).Normalize();
                    locationCurve = locationCurve.CreateOffset((ho.WallType.Width / 2), crossProduct);

                    return GetArcInWallSideBounds(ho, locationCurve);
                }

                return locationCurve;
            }
            catch
            { }
            return null;
        }

        public static Curve GetArcInWallSideBounds(Wall ho, Curve curve)
        {
            if (ho != null && curve != null)
            {
                // The wall's own location curve is cast to Arc, so this expects a curved wall; the
                // two planes are perpendicular to that arc at its two ends.
                Curve locationCurve = ho.GetLocationCurveCurveAsCopy();
                Plane plane0 = (locationCurve as Arc).GetPerpendicularPlaneOnArcInPoint(CurveUtils.GetEndPoint(locationCurve, 0));
                Plane plane1 = (locationCurve as Arc).GetPerpendicularPlaneOnArcInPoint(CurveUtils.GetEndPoint(locationCurve, 1));

                // The offset curve is cloned and made unbound so it can reach both end planes; the
                // intersection points become the new arc ends, and the bounded curve's midpoint is
                // passed as the third point.
                Curve curve2 = curve.Clone();
                curve2.MakeUnbound();
                XYZ p0 = curve2.CurvePlaneIntersection(plane0);
                XYZ p1 = curve2.CurvePlaneIntersection(plane1);

                return CurveUtils.NewArc(p0, p1,
                        curve.GetMiddlePointOfCurve());
            }

            return null;
        }

        public static CylindricalFace GetWallExteriorCylindricalFacePlane(Wall ho)
        {
            CylindricalFace cylindricalFace;
            try
            {
                // Meant for curved walls: a straight wall's offset curve is a Line, so the as Arc
                // cast passes null; any exception returns null.
                cylindricalFace = HostObjectUtilities.GetCylindricalFaceOnArc(GetWallExteriorLocationCurve(ho) as Arc);
                return cylindricalFace;
            }
            catch
            { }
            return null;
        }

        public static CylindricalFace GetWallInteriorCylindricalFacePlane(Wall ho)
        {
            CylindricalFace cylindricalFace;
            try
            {
                cylindricalFace = HostObjectUtilities.GetCylindricalFaceOnArc(GetWallInteriorLocationCurve(ho) as Arc);
                return cylindricalFace;
            }
            catch
            { }
            return null;
        }

        public static Plane GetStraightWallExteriorPlane(Wall ho)
        {
            Curve locationCurve;
            Plane plane;
            try
            {
                locationCurve = GetWallExteriorLocationCurve(ho);
                // The plane goes through the midpoint of the exterior offset curve and uses the
                // host normal; a null offset curve throws inside the try and yields null.
                plane = PlaneUtils.NewPlane(HostObjectUtilities.GetHostObjectNormal(ho), locationCurve.GetMiddlePointOfCurve());
                return plane;
            }
            catch
            { }
            return null;
        }

        public static Plane GetStraightWallInteriorPlane(Wall ho)
        {
            Curve locationCurve;
            Plane plane;
            try
            {
                locationCurve = GetWallInteriorLocationCurve(ho);
                // The interior plane uses the negated normal, so its normal points opposite to the
                // exterior plane's.
                plane = PlaneUtils.NewPlane(HostObjectUtilities.GetHostObjectNormal(ho).Negate(), locationCurve.GetMiddlePointOfCurve());
                return plane;
            }
            catch
            { }
            return null;
        }

        public static CylindricalFace GetWallExteriorCylindricalFaceAlmostUnboundPlane(Wall ho)
        {
            Curve locationCurve, unboundLocationCurve;
            double newRadius;
            CylindricalFace cylindricalFace;
            try
            {
                locationCurve = GetWallExteriorLocationCurve(ho);
                unboundLocationCurve = locationCurve.Clone();
                unboundLocationCurve.MakeUnbound();

                // MakeUnbound turns the arc into its full circle, so the length difference is the
                // missing part of the circle; 0.002 is held back and the rest is split between
                // both ends. Example: circle 40 and arc 10 give 30 − 0.002 = 29.998, each end
                // grows by 14.999, and the result is an arc of 39.998 leaving a 0.002 gap.
                newRadius = unboundLocationCurve.ApproximateLength - locationCurve.ApproximateLength;
                newRadius -= 0.002;

                unboundLocationCurve = CurveUtils.LenthenCurveArc(locationCurve.Clone(), newRadius / 2, newRadius / 2)
                    as Arc;
                cylindricalFace = HostObjectUtilities.GetCylindricalFaceOnArc(unboundLocationCurve as Arc);
                return cylindricalFace;
            }
            catch
            { }
            return null;
        }

        public static CylindricalFace GetWallInteriorCylindricalFaceAlmostUnboundPlane(Wall ho)
        {
            Curve locationCurve, unboundLocationCurve;
            double newRadius;
            CylindricalFace cylindricalFace;
            try
            {
                // Same construction, applied to the interior offset arc.
                locationCurve = GetWallInteriorLocationCurve(ho);
                unboundLocationCurve = locationCurve.Clone();
                unboundLocationCurve.MakeUnbound();

                newRadius = unboundLocationCurve.ApproximateLength - locationCurve.ApproximateLength;
                newRadius -= 0.002;

                unboundLocationCurve = CurveUtils.LenthenCurveArc(locationCurve.Clone(), newRadius / 2, newRadius / 2)
                    as Arc;
                cylindricalFace = HostObjectUtilities.GetCylindricalFaceOnArc(unboundLocationCurve as Arc);
                return cylindricalFace;
            }
            catch
            { }
            return null;
        }

        public static IEnumerable<HostObject> GetJoinedWallsToEnds(HostObject wall)
        {
            var joinedWallsAtStart = GetJoinedWallsAtEnd(wall, 0);
            var joinedWallsAtEnd = GetJoinedWallsAtEnd(wall, 1);

            // Start joins come before end joins, and a wall joined at both ends appears twice.
            return joinedWallsAtStart.Concat(joinedWallsAtEnd);
        }
        public static List<HostObject> GetJoinedWallsAtEnd(HostObject wall, int end)
        {
            var joinedWalls = new List<HostObject>();

            // A null wall or one without a location curve gives an empty list.
            if (wall != null)
            {
                LocationCurve lc = wall.GetLocationCurve();
                if (lc != null)
                {
                    // get_ElementsAtJoin lists the elements joined at the given end, and the wall
                    // itself is left out by comparing ids.
                    ElementArray ea = lc.get_ElementsAtJoin(end);
                    foreach (Element element in ea)
                    {
                        HostObject eHo = element as HostObject;
                        if (element != null && element.Id != wall.Id)
                        {
                            joinedWalls.Add(eHo);
                        }
                    }
                }
            }

            return joinedWalls;
        }

        public static bool IsWallTopAttached(Element wall)
        {
            return ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(wall, BuiltInParameter.WALL_TOP_IS_ATTACHED);
        }

        public static bool IsWallBottomAttached(Element wall)
        {
            return ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(wall, BuiltInParameter.WALL_BOTTOM_IS_ATTACHED);
        }

        public static WallFunction GetFunction(Wall wall)
        {
            // The function is read from the wall's type rather than the instance, and the integer
            // parameter value is cast directly to WallFunction.
            return (WallFunction)ParameterUtilsAc.GetParameterValueAsInteger(wall.WallType, BuiltInParameter.FUNCTION_PARAM,(int)WallFunction.Exterior);
        }
    }
}
