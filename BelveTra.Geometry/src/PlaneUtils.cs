/*
 * Builds and tests Revit DB.Plane objects. It creates planes from normals, origins, bases, faces,
 * curve loops, views and location curves, places sketch and reference planes, checks whether
 * points, lines, curves and faces lie on, beside or in front of a plane, and measures distances
 * between planes. Most tests project a point onto the plane with
 * ProjectionUtils.PointProjectionOnPlane and compare the gap against a tolerance. Many methods
 * catch exceptions and return null, false or -1 instead of throwing. The NewPlane overloads are
 * chained: the two-argument form retries through the projection form when creation fails with the
 * matched error. Methods that add sketch or reference planes change the document, and
 * CreateAndAssignNewWorkplaneTransaction supplies the transaction for the workplane path.
 */
using System;
using System.Linq;
using BelveTra.Utilities;
using BelveTra.Geometry.Extensions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using DB = Autodesk.Revit.DB;

namespace BelveTra.Geometry
{
    public static class PlaneUtils
    {
        /// <summary>
        /// Default distance tolerance, in model length units, for the two-argument IsPointOnPlane.
        /// It is public and mutable, so changing it changes that test for every caller.
        /// </summary>
        public static double TRESHOLD = 0.017;

        /// <summary>
        /// Returns a new SketchPlane only when the document is non-null and modifiable; in every
        /// other case, including an exception from SketchPlane.Create, it returns null, so callers
        /// must check the result.
        /// </summary>
        public static SketchPlane NewSketchPlane(DB.Document doc, DB.Plane plane)
        {
            SketchPlane approvedPlane = null;
            try
            {
                // A read-only document is skipped here, so the method returns null rather than
                // attempting a change outside a transaction.
                if (doc != null && doc.IsModifiable)
                {
                    approvedPlane = SketchPlane.Create(doc, plane);
                }
            }
            catch (Exception e)
            {
                approvedPlane = null;
            }
            return approvedPlane;
        }

        /// <summary>
        /// Wraps CurveLoop.GetPlane and turns any exception into a null result, so callers test for
        /// null instead of catching.
        /// </summary>
        public static DB.Plane GetPlane(DB.CurveLoop curveLoop)
        {
            DB.Plane result;
            try
            {
                result = curveLoop.GetPlane();
            }
            catch (Exception ex)
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Returns true when p0 is no farther from the plane than p1, measuring each distance as
        /// the gap between the point and its projection; distances equal under IsDoublesEqual also
        /// count. Any null argument or exception gives false. Example: on the XY plane, p0 at z=2
        /// and p1 at z=-3 give distances 2 and 3, so the result is true.
        /// </summary>
        public static bool IsPointCloserToPlaneThen(DB.Plane plane, DB.XYZ p0, DB.XYZ p1)
        {
            try
            {
                if (plane != null && p0 != null && p1 != null)
                {
                    DB.XYZ p0_pplane = ProjectionUtils.PointProjectionOnPlane(plane, p0);
                    DB.XYZ p1_pplane = ProjectionUtils.PointProjectionOnPlane(plane, p1);

                    double dist_p0_p0_plane = p0.DistanceTo(p0_pplane);
                    double dist_p1_p1_plane = p1.DistanceTo(p1_pplane);

                    if (dist_p0_p0_plane < dist_p1_p1_plane || dist_p0_p0_plane.IsDoublesEqual(dist_p1_p1_plane))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Check if line lies on the plane with the normal n and point p on the plane
        /// http://geomalgorithms.com/a04-_planes.html
        /// </summary>
        public static bool LineLiesOnThePlane(DB.XYZ n, DB.XYZ p, DB.XYZ la, DB.XYZ lb)
        {
            // location / distance
            double d1 = -(p.DotProduct(n));
            // d0 works out to n·(p − la), the offset of la from the plane scaled by the length of
            // n; it is zero when la lies on the plane.
            double d0 = -d1 - la.DotProduct(n);

            // intersection factor (t)
            double t = (lb - la).DotProduct(n);
            // The line lies on the plane when its direction has no component along n (t near 0)
            // and its start la lies on the plane (d0 near 0), both within a fixed 0.001. Example:
            // n=(0,0,1), p=(0,0,5), la=(1,0,5), lb=(4,2,5) gives d0=0 and t=0, so true.
            if (Math.Abs(t) < 0.001 && Math.Abs(d0) < 0.001)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Same test as the vector overload, taking the normal and origin from the plane and the
        /// points from the curve's two ends. Only those two end points are checked, not the points
        /// between them. Null inputs return false.
        /// </summary>
        public static bool LineLiesOnThePlane(DB.Plane plane, DB.Curve curve, double tolerance = 0.001)
        {
            if (plane == null || curve == null)
            {
                return false;
            }

            var lineP0 = CurveUtils.GetEndPoint(curve, 0);
            var lineP1 = CurveUtils.GetEndPoint(curve, 1);

            var d1 = -(plane.Origin.DotProduct(plane.Normal));
            var d0 = -d1 - lineP0.DotProduct(plane.Normal);
            var t = (lineP1 - lineP0).DotProduct(plane.Normal);
            // The non-short-circuit & evaluates both comparisons, but the result is the same as
            // with &&.
            if (Math.Abs(t) < tolerance & Math.Abs(d0) < tolerance)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Projects the line onto the plane and compares the projected direction with the line's
        /// own direction, ignoring sign: a line parallel to the plane keeps its direction under
        /// projection, while a tilted one does not. Null input or a null projection returns false.
        /// </summary>
        public static bool IsLineParallelToPlane(DB.Plane plane, DB.Line line)
        {
            if (plane == null || line == null)
            {
                return false;
            }

            DB.XYZ pVec = ProjectionUtils.LineProjectationOnPlane(plane, line)?.Direction;
            if (pVec != null)
            {
                return VectorUtils.IsVectorsEqualAnySide(pVec, line.Direction);
            }

            return false;
        }

        /// <summary>
        /// A vector equals its own projection onto the plane, in either orientation, only when it
        /// has no component along the normal. Example: with normal (0,0,1), the vector (1,2,0)
        /// projects to itself, so true; (1,0,1) projects to (1,0,0), so false.
        /// </summary>
        public static bool IsVectorParallelToPlane(DB.Plane plane, DB.XYZ vector)
        {
            if (plane == null || vector == null)
            {
                return false;
            }

            var pVec = ProjectionUtils.VectorProjectionOnPlane(vector, plane.Normal);
            if (pVec != null)
            {
                return VectorUtils.IsVectorsEqualAnySide(pVec, vector);
            }

            return false;
        }

        /// <summary>
        /// Check if plane p1 is the same as plane p2
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static bool IsTheSamePlane(this DB.Plane p1, DB.Plane p2)
        {
            // Planes match when the normals compare equal as points within 0.0001 and p1's origin
            // lies on p2 with zero projection gap. Opposite normals n and −n describe the same
            // surface but give false here.
            if (p1 != null && p2 != null)
            {
                if (PointUtils.IsTwoPointsEqualByDoubleComparison(p1.Normal, p2.Normal, 0.0001))
                {
                    var projection = ProjectionUtils.PointProjectionOnPlane(p2, p1.Origin);
                    if (projection != null)
                    {
                        if (projection.DistanceTo(p1.Origin).IsDoublesEqual(0))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Normals must be within 0.001 of each other as points; then only p2 is tested against the
        /// first plane, which is enough once the normals agree.
        /// </summary>
        public static bool IsTheSamePlane(DB.XYZ n1, DB.XYZ p1, DB.XYZ n2, DB.XYZ p2)
        {
            if (n1.DistanceTo(n2) < 0.001)
            {
                if (PointLiesOnThePlane(n1, p1, p2))
                {
                    return true;
                }
            }
            return false;
        }

        // http://geomalgorithms.com/a04-_planes.html
        public static bool PointLiesOnThePlane(DB.XYZ n, DB.XYZ p, DB.XYZ tp)
        {
            // location / distance
            double d1 = -(p.DotProduct(n));
            // d0 equals n·(tp − p), the signed distance of tp scaled by the length of n. Example:
            // n=(0,0,1), p=(0,0,2), tp=(3,4,2.0005) gives d0=0.0005, which is below 0.001, so
            // true.
            double d0 = tp.DotProduct(n) + d1;
            if (Math.Abs(d0) < 0.001)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Transforms plane "plane" into new view that is defined by "createPlaneBy"
        /// </summary>
        /// <param name="createPlaneBy"></param>
        /// <param name="plane"></param>
        /// <returns></returns>
        public static DB.Plane CreatePlaneLike(DB.Plane createPlaneBy, DB.Plane plane)
        {
            // Builds a plane at plane.Origin whose axes are plane's X and Y axes flattened into
            // createPlaneBy. Points along XVec and YVec from createPlaneBy's origin are projected
            // onto createPlaneBy, and the vectors from that origin to them become the new basis.
            // On null input or any exception it returns createPlaneBy itself, not null.
            try
            {
                if (createPlaneBy != null && plane != null)
                {
                    DB.XYZ origin = createPlaneBy.Origin;
                    // The factor 10 only spaces the sample points away from the origin. Because
                    // the origin lies on createPlaneBy, the directions of the projected vectors do
                    // not depend on it.
                    DB.XYZ p0 = origin + plane.XVec * 10;
                    DB.XYZ p1 = origin + plane.YVec * 10;
                    DB.XYZ p0Projection = ProjectionUtils.PointProjectionOnPlane(createPlaneBy, p0);
                    DB.XYZ p1Projection = ProjectionUtils.PointProjectionOnPlane(createPlaneBy, p1);
                    return NewPlane(VectorUtils.GetVector(origin, p0Projection), VectorUtils.GetVector(origin, p1Projection), plane.Origin);
                }
            }
            catch (Exception ex)
            {
            }
            return createPlaneBy;
        }

        /// <summary>
        /// Only a PlanarFace yields a plane, built from its FaceNormal and Origin through NewPlane;
        /// any other face type, null, or a failure gives null.
        /// </summary>
        public static DB.Plane GetPlane(DB.Face face)
        {
            try
            {
                if (face != null && face is DB.PlanarFace)
                {
                    var asPlanarFace = face as DB.PlanarFace;
                    return NewPlane(asPlanarFace.FaceNormal, asPlanarFace.Origin);
                }
            }
            catch (Exception e)
            {
            }
            return null;
        }

        /// <summary>
        /// Creates plane perpendicular to ground (XY)
        /// Uses Location Curve Line
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static DB.Plane GetPlaneFromLocationCurvePerpendicularToGround(DB.Element element)
        {
            // Builds a vertical plane through the start of the element's location line. The normal
            // BasisZ × line direction is horizontal and perpendicular to the line, so the plane
            // contains the line and the Z direction. Example: a line along X gives Z×X = Y, the
            // XZ-parallel plane through the start point. Any exception gives null.
            try
            {
                var line = LocationUtils.GetLocationCurveLine(element);
                if (line != null)
                {
                    var vectorOfCurve = VectorUtils.GetVectorOfCurve(line);
                    var cross = DB.XYZ.BasisZ.CrossProduct(vectorOfCurve);
                    return NewPlane(cross, line.GetEndPoint(0));
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Midpoint of the reference plane's bubble and free ends, or null for a null plane or a
        /// failure.
        /// </summary>
        public static DB.XYZ GetMiddlePointOfPlane(ReferencePlane rp)
        {
            try
            {
                if (rp != null)
                {
                    return PointUtils.GetMiddlePoint(rp.BubbleEnd, rp.FreeEnd);
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Forwards to the two-argument NewPlane, so it shares that overload's null handling and
        /// retry.
        /// </summary>
        public static DB.Plane NewPlane(Autodesk.Revit.Creation.Application appCreate, DB.XYZ normal, DB.XYZ origin)
        {
            return NewPlane(normal, origin);
        }

        /// <summary>
        /// Creates new plane by normal and origin
        /// Creates plane aligned with working XYZ axes if the origin is not aligned with axes
        /// </summary>
        public static DB.Plane NewPlane(DB.XYZ normal, DB.XYZ origin)
        {
            try
            {
                // A null normal or origin skips creation and returns null.
                if (normal != null && origin != null)
                {
                    return DB.Plane.CreateByNormalAndOrigin(normal, origin);
                }
            }
            catch (Exception ex)
            {
                // Message: Normal must be a unit vector.
                // Parameter name: normal
                // 
                // Message: point lies outside of Revit WorkingZRange
                //
                if (ex.HResult == -2146233088 || (!string.IsNullOrWhiteSpace(ex.Message)
                    && ex.Message.Contains("point lies outside of Revit")))
                {
                    // An error matched by the HResult code or by the working-range message
                    // triggers one retry through the projection overload. That overload keeps the
                    // normal but moves the origin onto the normal line through XYZ.Zero. Any other
                    // exception gives null.
                    return NewPlane(normal, origin, true);
                }
            }
            return null;
        }

        /// <summary>
        /// With the flag set, the origin is replaced by the point that GetOnCurvePerpendicular
        /// finds on the line from XYZ.Zero along the normal; without it, this is a plain
        /// CreateByNormalAndOrigin. Any exception returns null.
        /// </summary>
        public static DB.Plane NewPlane(DB.XYZ normal, DB.XYZ origin, bool createAtZeroPointWithProjection)
        {
            try
            {
                if (createAtZeroPointWithProjection)
                {
                    var lineTest = PointExtensions.NewLine(DB.XYZ.Zero, normal);
                    var originProjectedOnNormal = origin.GetOnCurvePerpendicular(lineTest);
                    return DB.Plane.CreateByNormalAndOrigin(normal, originProjectedOnNormal);
                }
                else
                {
                    return DB.Plane.CreateByNormalAndOrigin(normal, origin);
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Same creation as the previous overload, but it checks for null inputs and hands the
        /// caught exception back through ex so the caller can inspect the failure. ex is left
        /// untouched on success and on null input.
        /// </summary>
        public static DB.Plane NewPlane(DB.XYZ normal, DB.XYZ origin, bool createAtZeroPointWithProjection, ref Exception ex)
        {
            try
            {
                if (normal != null && origin != null)
                {
                    if (createAtZeroPointWithProjection)
                    {
                        var lineTest = PointExtensions.NewLine(DB.XYZ.Zero, normal);
                        var originProjectedOnNormal = origin.GetOnCurvePerpendicular(lineTest);
                        return DB.Plane.CreateByNormalAndOrigin(normal, originProjectedOnNormal);
                    }
                    else
                    {
                        return DB.Plane.CreateByNormalAndOrigin(normal, origin);
                    }
                }
            }
            catch (Exception ex2)
            {
                ex = ex2;
            }
            return null;
        }

        /// <summary>
        /// Has no null check or catch, so any exception from CreateByOriginAndBasis reaches the
        /// caller; CreatePlaneLike relies on its own catch for that.
        /// </summary>
        public static DB.Plane NewPlane(DB.XYZ xDir, DB.XYZ yDir, DB.XYZ origin)
        {
            return DB.Plane.CreateByOriginAndBasis(origin, xDir, yDir);
        }

        /// <summary>
        /// Calc distance between plane origins
        /// </summary>
        /// <param name="plane1"></param>
        /// <param name="plane2"></param>
        /// <returns></returns>
        public static double GetDistanceBetweenPlanes(this DB.Plane plane1, DB.Plane plane2)
        {
            // Unsigned distance from plane2's origin to its projection on plane1, which is the gap
            // between parallel planes. For planes that are not parallel it depends on where
            // plane2's origin sits. An exception, such as from a null plane2, returns -1.
            try
            {
                return ProjectionUtils.PointProjectionOnPlane(plane1, plane2.Origin).DistanceTo(plane2.Origin);
            }
            catch { }
            return -1;
        }

        public static double GetDistanceBetweenPlanesWithSign(DB.Plane plane1, DB.Plane plane2)
        {
            try
            {
                // Projects plane1's origin onto plane2 and passes both points, with plane1.Normal,
                // to GetDistanceWithSign, which decides the sign. Failure returns -1.
                var projectionOnPlane2 = ProjectionUtils.PointProjectionOnPlane(plane2, plane1.Origin);
                return PointUtils.GetDistanceWithSign(plane1.Origin, projectionOnPlane2, plane1.Normal);
            }
            catch { }
            return -1;
        }

        public static XYZ GetVectorBetweenPlanes(Plane plane1, Plane plane2)
        {
            try
            {
                // Vector from plane1's origin to its projection on plane2; for parallel planes it
                // points from plane1 toward plane2. Null on failure.
                return VectorUtils.GetVector(plane1.Origin, ProjectionUtils.PointProjectionOnPlane(plane2, plane1.Origin));
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Creates new reference plane offset from host and names it with the given name
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="host"></param>
        /// <returns></returns>
        public static DB.ReferencePlane CreateReferencePlane(DB.Document doc, DB.ReferencePlane host, View view, DB.XYZ offSet, DB.XYZ cutVec, string name)
        {
            DB.XYZ be = new DB.XYZ();
            DB.XYZ end = new DB.XYZ();

            try
            {
                // The new plane uses the host's bubble and free ends shifted by offSet and cutVec
                // as its cut vector, and is created through FamilyCreate, so doc must be a family
                // document. A null host leaves j null, and null is returned without creating
                // anything; any exception also returns null.
                DB.ReferencePlane j = host;
                if (j != null)
                {
                    be = j.BubbleEnd.Add(offSet);
                    end = j.FreeEnd.Add(offSet);
                    j = doc.FamilyCreate.NewReferencePlane(be, end, cutVec, view);
                    j.Name = name;
                }
                return j;
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Copies reference plane into the view, keeping its direction
        /// </summary>
        /// <param name="view"></param>
        /// <param name="rp"></param>
        /// <returns></returns>
        public static ReferencePlane CopyPlane(View view, DB.ReferencePlane rp)
        {
            // Creates a reference plane in the view's document through rp's two ends, with BasisZ
            // as the cut vector, then copies rp's Direction onto it. Any failure, including a null
            // view or rp, returns null.
            ReferencePlane copy = null;
            try
            {
                DB.XYZ bubbleEnd = new DB.XYZ(rp.BubbleEnd.X, rp.BubbleEnd.Y, rp.BubbleEnd.Z);
                DB.XYZ freeEnd = new DB.XYZ(rp.FreeEnd.X, rp.FreeEnd.Y, rp.FreeEnd.Z);
                // Family documents must create through FamilyCreate, and project documents through
                // Create.
                if (view.Document.IsFamilyDocument)
                {
                    copy = view.Document.FamilyCreate.NewReferencePlane(bubbleEnd, freeEnd, DB.XYZ.BasisZ, view);
                }
                else
                {
                    copy = view.Document.Create.NewReferencePlane(bubbleEnd, freeEnd, DB.XYZ.BasisZ, view);
                }
                copy.Direction = rp.Direction;
            }
            catch (Exception e)
            {
                return null;
            }
            return copy;
        }

        /// <summary>
        /// The transaction is disposed, which rolls it back if workplane creation throws.
        /// </summary>
        public static void CreateAndAssignNewWorkplaneTransaction(Document doc, string trName, string sketchPlaneName)
        {
            // Runs CreateAndAssignNewWorkplane in a transaction named trName. If the call throws,
            // Commit is skipped and the exception reaches the caller.
            using (Transaction tr = new Transaction(doc, trName))
            {
                tr.Start();
                PlaneUtils.CreateAndAssignNewWorkplane(doc, sketchPlaneName);
                tr.Commit();
            }
        }

        /// <summary>
        /// Takes the active view's direction and origin as the normal and origin, turns the
        /// resulting plane into a named sketch plane and assigns it as the view's work plane. It
        /// needs an open transaction: otherwise NewSketchPlane returns null and setting Name on
        /// that null throws.
        /// </summary>
        public static void CreateAndAssignNewWorkplane(Document doc, string sketchPlaneName)
        {
            var activeView = doc.ActiveView;
            var currentViewOrigin = activeView.Origin;
            var currentViewNormal = activeView.ViewDirection;
            var newActualPlane = NewPlane(doc.Application.Create, currentViewNormal, currentViewOrigin);
            var newSketchPlaneToSetInView = NewSketchPlane(doc, newActualPlane);
            newSketchPlaneToSetInView.Name = sketchPlaneName;
            activeView.SketchPlane = newSketchPlaneToSetInView;
        }

        /// <summary>
        /// Checks if point lies on the plane or in front of plane
        /// Uses plane normal for of check
        /// Default check: calculate projection and use distance as check
        /// Alternative: check if point lies below by checking point lies on plane + checkdistance
        /// </summary>
        /// <param name="point"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static bool IsPointInFrontOfPlaneByNormal(this DB.XYZ point, DB.Plane p, bool checkIfPointIsOnPlane = false, double treshold = 0.017)
        {
            // result starts as true, so a null point or null plane returns true.
            bool result = true;
            if (point != null && p != null)
            {
                //http://stackoverflow.com/questions/900055/is-there-a-simple-formula-i-can-use-to-determine-if-a-point-lies-on-the-same-de
                if (checkIfPointIsOnPlane)
                {
                    // When checkIfPointIsOnPlane is set, a point within treshold of the plane
                    // counts as not in front and returns false.
                    if (p.IsOnPlane(point, treshold)) //mm to feets
                    {
                        result = false;
                    }
                }
                if (result)
                {
                    // Drops the point onto the plane; the vector from that foot to the point must
                    // match the normal under AreEqual, or the result becomes false.
                    var originOnPlane = point.GetOnPlane(p);
                    var vec = originOnPlane.GetVector(point);
                    if (vec.AreEqual(p.Normal) == false)
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The point is on the plane when its projection gap is below the shared TRESHOLD; null
        /// input or an exception gives false.
        /// </summary>
        public static bool IsPointOnPlane(this DB.XYZ point, DB.Plane p)
        {
            try
            {
                if (p != null && point != null)
                {
                    double projection_distance = ProjectionUtils.PointProjectionOnPlane(p, point).DistanceTo(point);
                    return projection_distance < TRESHOLD;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Same test with a caller-given threshold; the comparison is strict, so a gap exactly
        /// equal to treshold fails.
        /// </summary>
        public static bool IsPointOnPlane(this DB.XYZ point, DB.Plane p, double treshold)
        {
            try
            {
                if (p != null && point != null)
                {
                    double projection_distance = ProjectionUtils.PointProjectionOnPlane(p, point).DistanceTo(point);
                    return projection_distance < treshold;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Plane through the view origin with the view direction as its normal. With no catch here,
        /// a null view throws on dereference.
        /// </summary>
        public static DB.Plane GetViewPlane(View view)
        {
            return NewPlane(view.ViewDirection, view.Origin);
        }

        /// <summary>
        /// Without onlyParallel, every point from GetPointsOfFaceEadges must lie within tollerance
        /// of the plane, and a null or empty point list falls through to false. With onlyParallel,
        /// only the face center is tested.
        /// </summary>
        public static bool IsFaceOnPlane(this DB.Face face, DB.Plane p, bool onlyParallel = false, double tollerance = 0.001)
        {
            try
            {
                if (face != null && p != null)
                {
                    if (onlyParallel == false)
                    {
                        var facePoints = FaceUtils.GetPointsOfFaceEadges(face);
                        if (facePoints.IsNullOrEmptyIList() == false)
                        {
                            return facePoints.All(x => ProjectionUtils.PointProjectionOnPlane(p, x).DistanceTo(x) < tollerance);
                        }
                    }
                    else
                    {
                        DB.XYZ facePoint = FaceUtils.GetFaceCenter(face);
                        return ProjectionUtils.PointProjectionOnPlane(p, facePoint).DistanceTo(facePoint) < tollerance;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// True when any point from CurveUtils.GetCurvePoints lies within tolerance of the plane;
        /// no points, null input or an exception gives false.
        /// </summary>
        public static bool IsCurveOnPlaneByAtleasOneEndPoint(Plane p, Curve c, double tolerance = 0.017)
        {
            try
            {
                if (p != null && c != null)
                {
                    var curvePoints = CurveUtils.GetCurvePoints(c);
                    if (curvePoints.IsNullOrEmptyIList() == false)
                    {
                        return curvePoints.Any(x => ProjectionUtils.PointProjectionOnPlane(p, x).DistanceTo(x) < tolerance);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Same as the method above, except that every point must lie within tolerance.
        /// </summary>
        public static bool IsCurveOnPlane(Plane p, Curve c, double tolerance = 0.017)
        {
            try
            {
                if (p != null && c != null)
                {
                    var curvePoints = CurveUtils.GetCurvePoints(c);
                    if (curvePoints.IsNullOrEmptyIList() == false)
                    {
                        return curvePoints.All(x => ProjectionUtils.PointProjectionOnPlane(p, x).DistanceTo(x) < tolerance);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Stricter form: each point must equal its own projection under the 0.0001 point
        /// comparison rather than pass a distance tolerance.
        /// </summary>
        public static bool IsCurveOnPlaneEntirely(this Plane p, Curve c)
        {
            try
            {
                if (p != null && c != null)
                {
                    var curvePoints = CurveUtils.GetCurvePoints(c);
                    if (curvePoints.IsNullOrEmptyIList() == false)
                    {
                        return curvePoints.All(x => PointUtils.IsTwoPointsEqualByDoubleComparison(ProjectionUtils.PointProjectionOnPlane(p, x), x, 0.0001));
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// True when any curve point passes IsPointInFrontOfPlaneByNormal with its default
        /// treshold. An empty list gives false from Any, and a null list throws inside Any and also
        /// ends as false.
        /// </summary>
        public static bool IsCurveInFrontOfPlaneByAnyEndPoint(this Plane p, Curve c, bool checkIfPointIsOnPlane = false)
        {
            try
            {
                if (p != null && c != null)
                {
                    var curvePoints = CurveUtils.GetCurvePoints(c);
                    return curvePoints.Any(pt => IsPointInFrontOfPlaneByNormal(pt, p, checkIfPointIsOnPlane));
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Check plane side of the line
        /// Returns 1 if any line end point lies on the side of the plane normal
        /// Returns 0 if line both end points lie on plane
        /// Return -1 otherwise
        /// </summary>
        /// <param name="plane"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public static int LineSideOfPlane(Plane plane, Line line)
        {
            // Combines the two end-point sides: 0 only when both ends are on the plane, 1 when
            // either end is on the normal side, otherwise -1. Example: plane z=0 with normal +Z
            // and ends at z=-1 and z=2 give sides -1 and 1, so 1; ends at z=0 and z=-1 give -1.
            int side1 = PointSideOfPlane(plane, line.GetEndPoint(0));
            int side2 = PointSideOfPlane(plane, line.GetEndPoint(1));

            if (side1 == 0 && side2 == 0)
            {
                return 0;  // On the plane
            }
            else if (side1 == 1 || side2 == 1)
            {
                return 1; // On the side of the normal
            }
            else
            {
                return -1; // on the opposite side
            }
        }

        /// <summary>
        /// Chec plane side of the point
        /// The function calculates the projection of the point onto the plane, 
        /// then checks the distance between this projection and the point. 
        /// If the distance is 0, the point is on the plane; 
        /// otherwise, the function checks the direction of the vector from the projection to the point 
        /// to determine which side of the plane the point is on.
        ///
        /// The function returns 0 if the point is on the plane, 
        /// 1 if the point is on the side of the plane defined by the plane's normal (the positive side), 
        /// and -1 if the point is on the opposite side of the plane (the negative side).
        /// </summary>
        /// <param name="plane"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static int PointSideOfPlane(Plane plane, XYZ point)
        {
            // A point whose projection gap is zero under IsDoublesEqual is on the plane. Otherwise
            // the unit vector from the projection to the point is compared with the normal by
            // IsAlmostEqualTo. Example: plane z=0 with normal (0,0,1) and point (2,3,4) give
            // projection (2,3,0) and vector (0,0,1), so the result is 1.
            XYZ projection = ProjectionUtils.PointProjectionOnPlane(plane, point);
            // Normalize runs before the on-plane check, possibly on a zero vector, but its result
            // is only used when the distance is non-zero.
            XYZ vector = (point - projection).Normalize();

            double distance = point.DistanceTo(projection);

            if (distance.IsDoublesEqual(0))
            {
                return 0;  // Point is on the plane
            }
            else if (vector.IsAlmostEqualTo(plane.Normal))
            {
                return 1; // Point is on the side of the normal 
            }
            else
            {
                return -1; // Point is on the opposite side
            }
        }

        public static double DistanceToLine(Plane plane, Line line)
        {
            // Measures the distance between the line and its projection with LineUtils.Distance3D;
            // when that returns -1, it falls back to the gap between the two start points.
            // Example: a line parallel to the plane at height 3 gives 3 either way.
            var projection = ProjectionUtils.LineProjectationOnPlane(plane, line);
            var distance = LineUtils.Distance3D(projection, line);
            return distance != -1 ? distance : line.GetEndPoint(0).DistanceTo(projection.GetEndPoint(0));
        }

        public static double DistanceToPlane(Plane plane, XYZ point)
        {
            // Unsigned: being a point-to-point length, the result is never negative.
            return ProjectionUtils.PointProjectionOnPlane(plane, point).DistanceTo(point);
        }

        /// <summary>
        /// Calculates distance between plane and point
        /// The distance of a point in front of the plane (by its normal) gets signIfInFront,
        /// the distance of a point in the back gets signInBack
        /// </summary>
        public static double GetDistanceToPlaneWithRegardOfPlaneNormal(XYZ p, Plane plane, int signInBack = 1, int signIfInFront = -1)
        {
            // The sign starts as signInBack and becomes signIfInFront when
            // IsPointInFrontOfPlaneByNormal holds, so with the defaults a point 2 units in front
            // returns -2 and one 2 units behind returns 2.
            int sign = signInBack;
            if (IsPointInFrontOfPlaneByNormal(p, plane))
            {
                sign = signIfInFront;
            }
            XYZ projection = ProjectionUtils.PointProjectionOnPlane(plane, p);
            // A point equal to its projection returns 0 whatever the sign.
            if (projection.ArePointsEqual(p) == false)
            {
                return projection.DistanceTo(p) * sign;
            }
            return 0;
        }

        public static Plane GetPerpendicularPlaneOnArcInPoint(this Arc arc, XYZ p, bool negate = false)
        {
            try
            {
                var arcPlane = PlaneUtils.NewPlane(arc.Normal, arc.Center);
                var line = LineUtils.NewLineBound(arc.Center, p);
                // Turning the radius line from the center to p a quarter turn about the arc
                // normal, around p, gives the tangent direction at p. That tangent becomes the
                // plane normal, so the plane passes through p and contains the radius and the arc
                // axis. Example: an arc in XY centered at the origin with p=(1,0,0) turns X into
                // Y, giving normal (0,1,0) through p.
                Transform t = Transform.CreateRotationAtPoint(arc.Normal, Math.PI / 2, p);
                var rotated = line.CreateTransformed(t);
                var vectorOfCurve = VectorUtils.GetVectorOfCurve(rotated);
                // negate reverses the normal so the plane faces the opposite way along the arc.
                if (negate)
                {
                    vectorOfCurve = vectorOfCurve.Negate();
                }
                return PlaneUtils.NewPlane(vectorOfCurve, p);
            }
            catch
            {
            }
            return null;
        }

        public static Plane GetCurvePlane(this Curve curve, XYZ normal)
        {
            try
            {
                // The plane passes through the curve's middle point with the caller's normal. The
                // normal is not checked against the curve, so the curve need not lie in the plane.
                // A null middle point or normal, or an exception, gives null.
                XYZ centerOfCurve = CurveUtils.GetMiddlePointOfCurve(curve);
                if (centerOfCurve != null && normal != null)
                {
                    return Plane.CreateByNormalAndOrigin(normal, centerOfCurve);
                }
            }
            catch { }
            return null;
        }
    }
}
