/*
 * Derives the outline (profile) of a Revit host object or face as a CurveArray, with helpers that
 * split face edge loops, find the highest profile points and sort profile curves into top, bottom,
 * left and right groups. The host-object path works inside a SubTransaction. It deletes inserts
 * other than specialty equipment and strips sweeps and reveals. It then reads the edge loop chosen
 * by GetLongestEdgeLoop and rolls the edits back. Every profile path passes the raw edge curves
 * through IsCurveArrayRectangleAndJoinSegments, where ProceedLinesData groups the lines and
 * JoinProfileLines merges touching segments that share a direction. GetProfileCurveModel takes
 * such a profile and classifies its curves by side and top directions. Most methods swallow
 * exceptions and return what they built so far, often an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.WallUtils;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;

namespace BelveTra.GeometryAnalyzer.Analyzers
{
    /// <summary>
    /// Holds no instance data; every member is static, and the only shared state is the public flag
    /// below.
    /// </summary>
    public class BaseProfileManager
    {
        /// <summary>
        /// When true, CalculateProfile skips its second RegenerateDocument after the SubTransaction
        /// was rolled back. When false, the default, the document is regenerated again after any
        /// run that removed inserts, sweeps or reveals. Being a public static field, it affects
        /// every call in the process.
        /// </summary>
        public static bool OPTIMIZATION_REPLACE_REGENERATE_WITH_ROLLBACK = false;

        /// <summary>
        /// Returns the host's outline with inserts, sweeps and reveals ignored. currentLayerPlane,
        /// when given and when the cut yields a face, replaces the host's own analysis face. Any
        /// failure is swallowed, and the profile built so far, possibly empty, is returned.
        /// </summary>
        public static CurveArray CalculateProfile(HostObject hostObject,
            Predicate<HostObject> isAdditionalDataCachablePredicate,
            Action<GeometryObject> cacheAdditionalData,
            Plane currentLayerPlane = null, bool checkForWallSeepsAndReveals = false)
        {
            // Created before the try so that the outer catch still has an array to return.
            CurveArray profile = new CurveArray();
            try
            {
                // The ids are read before the SubTransaction starts, so they refer to inserts
                // present in the unmodified document.
                IList<ElementId> innerShadowsElementsIds = GetHostObjectInserts(hostObject);
                // A null predicate disables caching, so cacheAdditionalData is then never called.
                bool isCachable = isAdditionalDataCachablePredicate != null ?
                    isAdditionalDataCachablePredicate.Invoke(hostObject) : false;
                CurveArray posssibleCurveArray = new CurveArray();
                // All deletions below happen inside this SubTransaction so they can be undone.
                // Revit requires an open Transaction on the same document for a SubTransaction to
                // start.
                SubTransaction st = new SubTransaction(hostObject.Document);
                st.Start();
                try
                {
                    bool shouldRegenerateDocument = false;
                    foreach (ElementId elementId in innerShadowsElementsIds)
                    {
                        Element innerShadow = CollectorUtils.GetElement(hostObject.Document, elementId);
                        // Specialty equipment inserts stay in place; every other insert is deleted
                        // so it no longer shapes the host geometry after regeneration.
                        if (!innerShadow.IsElementOfCategory(BuiltInCategory.OST_SpecialityEquipment))
                        {
                            innerShadow.DeleteElement();
                            shouldRegenerateDocument = true;
                        }
                    }
                    // RemoveSweepsAndReveals reports whether it changed anything. Either kind of
                    // change means the geometry must be regenerated before the face is read.
                    bool wasSweepEdit = hostObject.RemoveSweepsAndReveals(checkForWallSeepsAndReveals);
                    shouldRegenerateDocument = shouldRegenerateDocument || wasSweepEdit;
                    if (shouldRegenerateDocument)
                    {
                        // Without this regeneration the face read next would still reflect the
                        // deleted inserts and removed sweeps.
                        hostObject.Document.RegenerateDocument();
                    }
                    GeometryObject faceForAnalysis = hostObject.GetFaceForOpeningAnalysis();
                    // A layer plane switches the analysis to the top face of the host cut by that
                    // plane. If the cut returns null, the host's own analysis face is kept.
                    if (currentLayerPlane != null)
                    {
                        Face layerFace = new ReintersectOnLayerByPlane().CutWithPlaneGetTopFace(
                            hostObject, currentLayerPlane);
                        if (layerFace != null)
                        {
                            faceForAnalysis = layerFace;
                        }
                    }

                    // Fills both arrays with the same edge curves. profile is the fallback result,
                    // and posssibleCurveArray is the input to segment joining in GetProfile.
                    GetProfiles(faceForAnalysis, profile, posssibleCurveArray);

                    if (isCachable)
                    {
                        // The face is handed over while the temporary edits are still in effect,
                        // so the cached data matches the geometry the profile came from.
                        cacheAdditionalData(faceForAnalysis);
                    }

                    bool isTransactionRollbacked = false;
                    // Rolls back only while the SubTransaction is still open, which undoes the
                    // deletions and the sweep removal.
                    if (st.GetStatus() == TransactionStatus.Started)
                    {
                        st.RollBack();
                        isTransactionRollbacked = true;
                    }
                    // isCactusLayer is true only when a rollback happened and the optimisation
                    // flag is set; in that case the second regeneration is skipped.
                    bool isCactusLayer = isTransactionRollbacked && OPTIMIZATION_REPLACE_REGENERATE_WITH_ROLLBACK;
                    if (shouldRegenerateDocument && !isCactusLayer)
                    {
                        // Regenerates so the document geometry again reflects the restored
                        // inserts, sweeps and reveals.
                        hostObject.Document.RegenerateDocument();
                    }
                }
                catch (Exception)
                {
                    // On any failure inside the block, the edits are undone and the document is
                    // regenerated. Curves gathered before the failure still go through GetProfile
                    // below.
                    st.RollBack();
                    hostObject.Document.RegenerateDocument();
                }

                // Replaces the raw edges with the joined segments whenever joining produced
                // anything.
                profile = GetProfile(posssibleCurveArray, profile);
            }
            catch { }
            // Reached both on success and after any swallowed exception.
            return profile;
        }

        /// <summary>
        /// Get host inserts ids from analised host object
        /// </summary>
        public static IList<ElementId> GetHostObjectInserts(HostObject hostObject, bool includeShadows = true)
        {
            // Passes true for rectangular openings, embedded walls and shared embedded inserts;
            // includeShadows decides whether shadow inserts are returned too.
            return hostObject.FindInserts(true, includeShadows, true, true);
        }

        /// <summary>
        /// Face-only variant of CalculateProfile: it uses no transaction and removes no inserts,
        /// only collecting and joining edges. A failure while collecting keeps the curves appended
        /// so far, and they still go through joining.
        /// </summary>
        public static CurveArray CalculateProfile(GeometryObject faceForAnalysis)
        {
            CurveArray profile = new CurveArray();
            try
            {
                CurveArray posssibleCurveArray = new CurveArray();
                try
                {
                    GetProfiles(faceForAnalysis, profile, posssibleCurveArray);
                }
                catch { }

                profile = GetProfile(posssibleCurveArray, profile);
            }
            catch { }
            return profile;
        }

        /// <summary>
        /// Returns the joined segments whenever joining yields any curve, so a four-sided result
        /// and any other non-empty result are treated alike. The raw profile comes back only when
        /// joining yields nothing, which happens with two or fewer curves or when any curve is not
        /// a Line, such as an arc edge.
        /// </summary>
        private static CurveArray GetProfile(CurveArray posssibleCurveArray, CurveArray profile)
        {
            CurveArray profileFinal = new CurveArray();
            if (IsCurveArrayRectangleAndJoinSegments(ref posssibleCurveArray, out profileFinal))
            {
                profile = profileFinal;
            }
            if (profileFinal.Size > 0)
            {
                profile = profileFinal;
            }
            return profile;
        }

        /// <summary>
        /// Only PlanarFace and CylindricalFace are read; any other geometry object leaves both
        /// arrays empty. Each edge of the loop returned by GetLongestEdgeLoop is appended once to
        /// each array, in the loop's order.
        /// </summary>
        private static void GetProfiles(GeometryObject geometryObject, CurveArray profile, CurveArray posssibleCurveArray)
        {
            if (geometryObject is PlanarFace)
            {
                PlanarFace layerFace = geometryObject as PlanarFace;
                if (layerFace.EdgeLoops != null)
                {
                    if (!layerFace.EdgeLoops.IsEmpty)
                    {
                        EdgeArray edgeToAdd = layerFace.EdgeLoops.GetLongestEdgeLoop();
                        foreach (Edge edge in edgeToAdd)
                        {
                            profile.Append(edge.AsCurve());
                            posssibleCurveArray.Append(edge.AsCurve());
                        }
                    }
                }
            }
            else if (geometryObject is CylindricalFace)
            {
                CylindricalFace layerFace = geometryObject as CylindricalFace;
                if (layerFace.EdgeLoops != null)
                {
                    if (!layerFace.EdgeLoops.IsEmpty)
                    {
                        EdgeArray edgeToAdd = layerFace.EdgeLoops.GetLongestEdgeLoop();
                        foreach (Edge edge in edgeToAdd)
                        {
                            profile.Append(edge.AsCurve());
                            posssibleCurveArray.Append(edge.AsCurve());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pipeline as CalculateProfile(GeometryObject), but it takes a Face and collects
        /// edges through FillProfile. On an exception it returns the raw edges gathered so far, or
        /// an empty array.
        /// </summary>
        public static CurveArray CalculateProfileFromFace(Face face)
        {
            CurveArray profile = new CurveArray();
            try
            {
                CurveArray posssibleCurveArray = new CurveArray();
                FillProfile(profile, posssibleCurveArray, face);

                CurveArray profileFinal = new CurveArray();
                if (IsCurveArrayRectangleAndJoinSegments(ref posssibleCurveArray, out profileFinal))
                {
                    profile = profileFinal;
                }
                if (profileFinal.Size > 0)
                {
                    profile = profileFinal;
                }
            }
            catch { }
            return profile;
        }

        /// <summary>
        /// Returns every edge loop except the longest by total length, each rewritten as joined
        /// segments when it consists only of lines. For a face whose outer loop is 40 long and
        /// whose holes are 8 and 12 long, the result holds the 8 and 12 loops in that order.
        /// </summary>
        public static List<List<Curve>> CalculateInnerLoopsFromFace(Face face)
        {
            List<List<Curve>> innerLoops = GetClosedLoopsOrderedByLength(face);
            try
            {
                // The longest loop is dropped. On an empty list, RemoveAt(-1) throws and the outer
                // catch returns the empty list.
                innerLoops.RemoveAt(innerLoops.Count - 1);
                for (int i = 0; i < innerLoops.Count; i++)
                {
                    var loop = innerLoops[i];
                    CurveArray profileFinal = new CurveArray();
                    try
                    {
                        var profileLines = new List<Line>();
                        // A loop containing an Arc or HermiteSpline leaves profileLines empty, so
                        // joining yields nothing and the loop is kept as is. A loop with any other
                        // non-line curve type makes Cast throw, which the inner catch swallows,
                        // also leaving that loop unchanged.
                        if (!loop.Any(x => x is Arc) && !loop.Any(x => x is HermiteSpline))
                        {
                            profileLines = loop.Cast<Line>().ToList();
                        }
                        // Either branch stores the joined loop, so it replaces the original
                        // whenever joining produced at least one curve, not only for four-sided
                        // results.
                        if (IsCurveArrayRectangleAndJoinSegments(profileLines, out profileFinal))
                        {
                            innerLoops[i] = profileFinal.ToList();
                        }
                        if (profileFinal.Size > 0)
                        {
                            innerLoops[i] = profileFinal.ToList();
                        }
                    }
                    catch { }
                }
            }
            catch { }
            return innerLoops;
        }

        /// <summary>
        /// Same loops as CalculateInnerLoopsFromFace but without joining; the Any check keeps a
        /// face without loops from throwing.
        /// </summary>
        public static List<List<Curve>> GetInnerLoopsFromFace(Face face)
        {
            List<List<Curve>> innerLoops = GetClosedLoopsOrderedByLength(face);
            if (innerLoops.Any())
            {
                innerLoops.RemoveAt(innerLoops.Count - 1);
            }
            return innerLoops;
        }

        /// <summary>
        /// Returns the loop with the largest total curve length, or an empty list when the face has
        /// no readable loops.
        /// </summary>
        public static List<Curve> GetOuterLoopsFromFace(Face face)
        {
            List<List<Curve>> innerLoops = GetClosedLoopsOrderedByLength(face);
            if (innerLoops.Count == 0)
            {
                return new List<Curve>();
            }
            return innerLoops.LastOrDefault();
        }

        /// <summary>
        /// Collects every edge loop of a planar or cylindrical face as a curve list, sorted
        /// ascending by summed ApproximateLength, so the last entry is the longest loop. A null
        /// face or another face type gives an empty list. OrderBy is stable, so loops of equal
        /// length keep their EdgeLoops order. If reading edges throws, the loops collected so far
        /// come back unsorted.
        /// </summary>
        public static List<List<Curve>> GetClosedLoopsOrderedByLength(Face face)
        {
            List<List<Curve>> innerLoops = new List<List<Curve>>();
            try
            {
                if (face == null)
                {
                    return innerLoops;
                }
                if (face is PlanarFace || face is CylindricalFace)
                {
                    if (face.EdgeLoops != null)
                    {
                        if (!face.EdgeLoops.IsEmpty)
                        {
                            foreach (EdgeArray edges in face.EdgeLoops)
                            {
                                List<Curve> loop = new List<Curve>();
                                foreach (Edge edge in edges)
                                {
                                    loop.Add(edge.AsCurve());
                                }
                                innerLoops.Add(loop);
                            }
                        }
                    }
                }
                innerLoops = innerLoops.OrderBy(x => x.Sum(curve => curve.ApproximateLength)).ToList();
            }
            catch { }
            return innerLoops;
        }

        /// <summary>
        /// Same behaviour as GetProfiles: appends the curves of the loop returned by
        /// GetLongestEdgeLoop to both arrays for planar or cylindrical faces, and ignores other
        /// types.
        /// </summary>
        private static void FillProfile(CurveArray profile, CurveArray posssibleCurveArray, GeometryObject go)
        {
            if (go is PlanarFace)
            {
                PlanarFace layerFace = go as PlanarFace;
                if (layerFace.EdgeLoops != null)
                {
                    if (!layerFace.EdgeLoops.IsEmpty)
                    {
                        EdgeArray edgeToAdd = layerFace.EdgeLoops.GetLongestEdgeLoop();
                        foreach (Edge edge in edgeToAdd)
                        {
                            profile.Append(edge.AsCurve());
                            posssibleCurveArray.Append(edge.AsCurve());
                        }
                    }
                }
            }
            else if (go is CylindricalFace)
            {
                CylindricalFace layerFace = go as CylindricalFace;
                if (layerFace.EdgeLoops != null)
                {
                    if (!layerFace.EdgeLoops.IsEmpty)
                    {
                        EdgeArray edgeToAdd = layerFace.EdgeLoops.GetLongestEdgeLoop();
                        foreach (Edge edge in edgeToAdd)
                        {
                            profile.Append(edge.AsCurve());
                            posssibleCurveArray.Append(edge.AsCurve());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins a list of lines and returns true only when the result has exactly four curves;
        /// that count is the only test made here. Null input or two or fewer lines give an empty
        /// array and false.
        /// </summary>
        public static bool IsCurveArrayRectangleAndJoinSegments(List<Line> profileLines, out CurveArray rectangularCurveArr)
        {
            rectangularCurveArr = new CurveArray();
            if (profileLines != null && profileLines.Count > 2)
            {
                IsCurveArrayRectangleAndJoinSegments(ref rectangularCurveArr, profileLines);
            }
            if (rectangularCurveArr.Size == 4)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts every curve to Line before joining. A null or non-Line curve anywhere aborts
        /// with an empty array and false, even if all the others are lines. posssibleCurveArray is
        /// passed by ref but never reassigned here.
        /// </summary>
        public static bool IsCurveArrayRectangleAndJoinSegments(ref CurveArray posssibleCurveArray, out CurveArray rectangularCurveArr)
        {
            rectangularCurveArr = new CurveArray();
            if (posssibleCurveArray != null && posssibleCurveArray.Size > 2)
            {
                List<Line> profileLines = new List<Line>();
                foreach (Curve curve in posssibleCurveArray)
                {
                    if (curve != null && curve is Line)
                    {
                        profileLines.Add(curve as Line);
                    }
                    else
                    {
                        rectangularCurveArr = new CurveArray();
                        return false;
                    }
                }
                IsCurveArrayRectangleAndJoinSegments(ref rectangularCurveArr, profileLines);
            }
            if (rectangularCurveArr.Size == 4)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Worker shared by both public overloads: ProceedLinesData turns the lines into the lists
        /// returned by GetLinesContinuos, which JoinProfileLines merges and appends to
        /// rectangularCurveArr.
        /// </summary>
        private static void IsCurveArrayRectangleAndJoinSegments(ref CurveArray rectangularCurveArr, List<Line> profileLines)
        {
            ProceedLinesData sortedCurves = new ProceedLinesData(profileLines);
            var sortedCurvesCont = sortedCurves.GetLinesContinuos();
            JoinProfileLines(rectangularCurveArr, sortedCurvesCont);
        }

        /// <summary>
        /// Each group is joined into the same target array in turn, so the output is the groups'
        /// joined segments concatenated.
        /// </summary>
        public static void JoinProfileLines(CurveArray rectangularCurveArr, List<List<Curve>> sortedCurves)
        {
            foreach (var listCurve in sortedCurves)
            {
                JoinProfileLines(rectangularCurveArr, listCurve);
            }
        }

        /// <summary>
        /// Walks the curves in order, keeping a running segment. When the next curve starts where
        /// the running segment ends and their vectors match, the two become one line from the
        /// running start to the next curve's end. Otherwise the running segment is appended and the
        /// next curve starts a new one.
        /// </summary>
        public static void JoinProfileLines(CurveArray rectangularCurveArr, List<Curve> listCurve)
        {
            Curve previousCurve = null;
            foreach (var c in listCurve)
            {
                if (previousCurve == null)
                {
                    previousCurve = c;
                }
                else if (CurveUtils.GetEndPoint(previousCurve, 1).IsAlmostEqualTo(CurveUtils.GetEndPoint(c, 0)))
                {
                    // Touching curves with different vectors, such as two sides meeting at a
                    // corner, close the running segment.
                    if (CanJoinLines(c, previousCurve))
                    {
                        Line newLine = LineUtils.NewLine(CurveUtils.GetEndPoint(previousCurve, 0), CurveUtils.GetEndPoint(c, 1));
                        previousCurve = newLine;
                    }
                    else
                    {
                        rectangularCurveArr.Append(previousCurve);
                        previousCurve = c;
                    }
                }
                else
                {
                    // A curve that does not start at the running segment's end also closes it, so
                    // unordered input keeps its segments apart.
                    rectangularCurveArr.Append(previousCurve);
                    previousCurve = c;
                }
            }

            // Closing step: the final running segment may continue into the array's first entry,
            // because a loop can start mid-side. Example: (1,0)-(2,0), (2,0)-(2,2), (2,2)-(0,2),
            // (0,2)-(0,0), (0,0)-(1,0) leaves a final segment (0,0)-(1,0). That segment meets the
            // first entry with the same direction, so index 0 becomes (0,0)-(2,0) and four curves
            // remain.
            if (previousCurve != null)
            {
                bool appendCurve = false;
                try
                {
                    // Index 0 of the whole array is used, which for a second or later group is a
                    // curve from an earlier group. On an empty array the indexer throws, the catch
                    // ignores it, and the segment is simply appended.
                    Curve firstCurve = rectangularCurveArr[0];
                    if (CurveUtils.GetEndPoint(previousCurve, 1).IsAlmostEqualTo(CurveUtils.GetEndPoint(firstCurve, 0)))
                    {
                        if (CanJoinLines(firstCurve, previousCurve))
                        {
                            Line newLine = LineUtils.NewLine(CurveUtils.GetEndPoint(previousCurve, 0), CurveUtils.GetEndPoint(firstCurve, 1));
                            rectangularCurveArr[0] = newLine;
                            appendCurve = true;
                        }
                    }
                }
                catch { }
                if (!appendCurve)
                {
                    rectangularCurveArr.Append(previousCurve);
                }
            }
        }

        /// <summary>
        /// Two curves join only when both vectors exist and are almost equal, so collinear lines
        /// pointing opposite ways stay separate.
        /// </summary>
        private static bool CanJoinLines(Curve c, Curve previousCurve)
        {
            XYZ vCurve = c.GetVectorOfCurve();
            XYZ vPrevCurve = previousCurve.GetVectorOfCurve();
            return vCurve != null && vPrevCurve != null && vCurve.IsAlmostEqualTo(vPrevCurve);
        }

        /// <summary>
        /// Compares start with start and end with end, so a curve and its reverse are not equal.
        /// Only the endpoints are checked, not the path between them.
        /// </summary>
        public static bool IsCurvesEqual(Curve curve, Curve curve_2)
        {
            if (CurveUtils.GetEndPoint(curve, 0).IsAlmostEqualTo(CurveUtils.GetEndPoint(curve_2, 0)))
            {
                if (CurveUtils.GetEndPoint(curve, 1).IsAlmostEqualTo(CurveUtils.GetEndPoint(curve_2, 1)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mean of the two endpoint Z values; for example, ends at Z 2 and 6 give 4. A null curve
        /// or an exception yields 0, which cannot be told apart from a real average of 0.
        /// </summary>
        public static double AverageZOfCurve(Curve c)
        {
            try
            {
                if (c != null)
                {
                    return (CurveUtils.GetEndPoint(c, 0).Z + CurveUtils.GetEndPoint(c, 1).Z) / 2;
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Tessellates every curve and collects the points whose Z, rounded to five decimals, is
        /// highest. Each new maximum opens a dictionary entry keyed by its rounded Z, so every key
        /// is a former maximum. The list under the entry that Last() yields is returned, with
        /// points in their original coordinates. Null or empty input returns an empty list.
        /// </summary>
        public static List<XYZ> GetMaxZProfilePoints(Autodesk.Revit.DB.CurveArray profile)
        {
            List<XYZ> maxZProfilePoints = new List<XYZ>();
            try
            {
                double maxZ = double.MinValue;
                Dictionary<double, List<XYZ>> pointsDict = new Dictionary<double, List<XYZ>>();
                if (profile != null)
                {
                    foreach (Curve c in profile)
                    {
                        if (c != null)
                        {
                            try
                            {
                                foreach (var xyz in c.Tessellate())
                                {
                                    if (xyz != null)
                                    {
                                        try
                                        {
                                            double zCoordinate = xyz.Z;
                                            // Rounding lets points that differ only beyond the
                                            // fifth decimal share one key.
                                            zCoordinate = DoubleUtilities.RoundOff(zCoordinate, 5);
                                            if (zCoordinate > maxZ)
                                            {
                                                maxZ = zCoordinate;
                                                pointsDict.Add(zCoordinate, new List<XYZ>() { xyz });
                                            }
                                            else if (DoubleUtilities.IsDoublesEqual(zCoordinate, maxZ))
                                            {
                                                // If IsDoublesEqual treats a Z as equal to maxZ
                                                // while its rounded value is a different key, the
                                                // indexer throws KeyNotFoundException and the inner
                                                // catch drops that point.
                                                pointsDict[zCoordinate].Add(xyz);
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    if (pointsDict.Count > 0)
                    {
                        var lastValue = pointsDict.Last();
                        return lastValue.Value;
                    }
                }
            }
            catch { }

            return maxZProfilePoints;
        }

        /// <summary>
        /// Variant for floors: each tessellated point is first mapped by the inverse of t into t's
        /// local frame, and the highest local Z is found by exact comparison without rounding. The
        /// returned points stay in that local frame, not in model coordinates. An exception on one
        /// curve skips the rest of that curve's points.
        /// </summary>
        public static List<XYZ> GetMaxZProfilePointsFloor(Autodesk.Revit.DB.CurveArray profile, Autodesk.Revit.DB.Transform t)
        {
            List<XYZ> maxZProfilePoints = new List<XYZ>();
            try
            {
                double maxZ = double.MinValue;
                Dictionary<double, List<XYZ>> pointsDict = new Dictionary<double, List<XYZ>>();
                if (profile != null)
                {
                    foreach (Curve c in profile)
                    {
                        if (c != null)
                        {
                            try
                            {
                                foreach (var xyz in c.Tessellate())
                                {
                                    if (xyz != null)
                                    {
                                        // Z is read in t's coordinate system, so highest here
                                        // means furthest along t's BasisZ.
                                        XYZ tripponedPoint = t.Inverse.OfPoint(xyz);
                                        if (tripponedPoint.Z > maxZ)
                                        {
                                            maxZ = tripponedPoint.Z;
                                            pointsDict.Add(tripponedPoint.Z, new List<XYZ>() { tripponedPoint });
                                        }
                                        else if (tripponedPoint.Z == maxZ)
                                        {
                                            pointsDict[tripponedPoint.Z].Add(tripponedPoint);
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    if (pointsDict.Count > 0)
                    {
                        var lastValue = pointsDict.Last();
                        return lastValue.Value;
                    }
                }
            }
            catch { }

            return maxZProfilePoints;
        }

        /// <summary>
        /// Averages the non-null points by summing them and dividing by their count; (0,0,0) and
        /// (2,4,0) give (1,2,0). A null list, an empty list or a list of only nulls returns null.
        /// </summary>
        public static XYZ GetMiddlePoint(List<XYZ> points)
        {
            XYZ middlePoint = null;
            try
            {
                XYZ sumOfPoints = null;
                int pointsCount = 0;
                foreach (var point in points)
                {
                    if (point != null)
                    {
                        pointsCount++;
                        if (sumOfPoints == null)
                        {
                            sumOfPoints = point;
                        }
                        else
                        {
                            sumOfPoints = sumOfPoints + point;
                        }
                    }
                }
                if (sumOfPoints != null)
                {
                    return sumOfPoints / pointsCount;
                }
            }
            catch { }
            return middlePoint;
        }

        /// <summary>
        /// True when any curve in the list matches c with the same orientation. A null list makes
        /// the loop throw, and the catch returns false.
        /// </summary>
        public static bool IsCurvesEqual(Curve c, List<Curve> curves)
        {
            try
            {
                foreach (var curve in curves)
                {
                    if (IsCurvesEqual(c, curve))
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// set all curves according to current wall direcions
        /// </summary>
        public static ProfileCurveModel GetProfileCurveModel(CurveArray profile, XYZ leftDir, XYZ topDir,
            bool fixTopBottomDirections = true
        )
        {
            // Curves that no branch below assigns stay out of every list. On any exception, the
            // model filled so far is returned.
            ProfileCurveModel curveModel = new ProfileCurveModel();
            List<Curve> outerCurves = new List<Curve>();
            try
            {
                // The copy is sorted with CurveByDirectionComparer along leftDir, and its first
                // and last entries are taken as the two side curves. outerCurves keeps the
                // profile's loop order for the positional logic below. An empty profile makes
                // First() throw, which returns an empty model.
                CurveByDirectionComparer comparer = new CurveByDirectionComparer(leftDir);
                outerCurves = profile.ToList();
                var sortedCurves = profile.ToList();
                sortedCurves.Sort(comparer);
                Curve leftSide = sortedCurves.First();
                Curve rightSide = sortedCurves.Last();

                int leftSidePosition = -1;
                int rightSidePosition = -1;

                if (leftSide != null)
                {
                    try
                    {
                        // Positions come from tolerant curve equality in the unsorted list. A -1
                        // means no match, and using -1 as an index below throws into the outer
                        // catch.
                        leftSidePosition = outerCurves.FindIndex(x => x.IsCurvesEqual(leftSide, 1e-4));
                    }
                    catch { }
                }
                if (rightSide != null)
                {
                    try
                    {
                        rightSidePosition = outerCurves.FindIndex(x => x.IsCurvesEqual(rightSide, 1e-4));
                    }
                    catch { }
                }

                // Three-curve profiles: one side curve is chosen, and the other two are split by
                // index, the lower index to TopCurves and the higher to BottomCurves.
                // SwapTopWithBottomIfNeeded corrects that order later.
                if (profile.Size == 3)
                {
                    bool isOnTheLeft = leftSidePosition != -1;
                    try
                    {
                        Line rightSideLine = profile[rightSidePosition] as Line;
                        if (rightSideLine != null)
                        {
                            // A vertical right-side line, along +Z or -Z, makes the right side the
                            // chosen side even when a left side was found.
                            if (rightSideLine.Direction.IsAlmostEqualTo(XYZ.BasisZ) || rightSideLine.Direction.IsAlmostEqualTo(XYZ.BasisZ.Negate()))
                            {
                                isOnTheLeft = false;
                            }
                        }
                    }
                    catch { }
                    int currentWall = leftSidePosition;
                    if (!isOnTheLeft)
                    {
                        currentWall = rightSidePosition;
                    }

                    // Example: with currentWall 1, curve 0 goes to TopCurves and curve 2 to
                    // BottomCurves.
                    if (currentWall == 0)
                    {
                        curveModel.TopCurves.Add(outerCurves[1]);
                        curveModel.BottomCurves.Add(outerCurves[2]);
                    }
                    else if (currentWall == 1)
                    {
                        curveModel.TopCurves.Add(outerCurves[0]);
                        curveModel.BottomCurves.Add(outerCurves[2]);
                    }
                    else if (currentWall == 2)
                    {
                        curveModel.TopCurves.Add(outerCurves[0]);
                        curveModel.BottomCurves.Add(outerCurves[1]);
                    }

                    if (isOnTheLeft)
                    {
                        curveModel.LeftSideCurves.Add(outerCurves[leftSidePosition]);
                    }
                    else
                    {
                        curveModel.RightSideCurves.Add(outerCurves[rightSidePosition]);
                    }
                }
                else
                {
                    // When both positions are 0, both searches matched the same curve, and no top
                    // or bottom curves are assigned.
                    if (leftSidePosition != 0 || rightSidePosition != 0)
                    {
                        for (int i = 0; i < outerCurves.Count; i++)
                        {
                            if (i != leftSidePosition && i != rightSidePosition)
                            {
                                // The two side indices cut the loop into two arcs. With right
                                // above left, indices outside the span go to top and those between
                                // go to bottom; for four curves with left 1 and right 3, curve 0
                                // is top and curve 2 is bottom. With right below left the roles
                                // flip: left 3 and right 1 put curve 0 in bottom and curve 2 in
                                // top.
                                if (rightSidePosition > leftSidePosition)
                                {
                                    if (i > rightSidePosition || i < leftSidePosition)
                                    {
                                        curveModel.TopCurves.Add(outerCurves[i]);
                                    }
                                    else if (i > leftSidePosition || i < rightSidePosition)
                                    {
                                        curveModel.BottomCurves.Add(outerCurves[i]);
                                    }
                                }
                                else
                                {
                                    if (i > leftSidePosition || i < rightSidePosition)
                                    {
                                        curveModel.BottomCurves.Add(outerCurves[i]);
                                    }
                                    else if (i > rightSidePosition || i < leftSidePosition)
                                    {
                                        curveModel.TopCurves.Add(outerCurves[i]);
                                    }
                                }
                            }
                        }
                    }

                    // Side labels are checked geometrically. If the vector from the middle of the
                    // leftSidePosition curve to the middle of the rightSidePosition curve passes
                    // IsVectorPointingToSide(leftDir), the labels are kept; otherwise they are
                    // swapped.
                    if (VectorUtils.GetVector(outerCurves[leftSidePosition].GetMiddlePointOfCurve(),
                        outerCurves[rightSidePosition].GetMiddlePointOfCurve()).IsVectorPointingToSide(leftDir))
                    {
                        curveModel.LeftSideCurves.Add(outerCurves[leftSidePosition]);
                        curveModel.RightSideCurves.Add(outerCurves[rightSidePosition]);
                    }
                    else
                    {
                        curveModel.LeftSideCurves.Add(outerCurves[rightSidePosition]);
                        curveModel.RightSideCurves.Add(outerCurves[leftSidePosition]);
                    }
                }

                // Top and bottom were picked by index only, so they are checked against topDir
                // before sorting.
                SwapTopWithBottomIfNeeded(curveModel, topDir);

                // Both lists are reordered along leftDir by SortCurvesByVectorEnsureConectability.
                curveModel.TopCurves = SortCurvesByVectorEnsureConectability.Sort(curveModel.TopCurves, leftDir);
                curveModel.BottomCurves = SortCurvesByVectorEnsureConectability.Sort(curveModel.BottomCurves, leftDir);

                // Orients each top and bottom curve along leftDir. A curve whose vector has a
                // negative dot product with leftDir is replaced by a bound line between its
                // swapped endpoints; with leftDir (1,0,0) and a vector (-3,0,0) the product is -3,
                // so the curve is reversed. A curve perpendicular to leftDir is reversed only if
                // an earlier curve in the same list was reversed. A replacement is always a
                // straight line, whatever the original curve type.
                if (fixTopBottomDirections)
                {
                    bool reverseAnyEntry = false;
                    for (int i = 0; i < curveModel.TopCurves.Count; i++)
                    {
                        double dotProduct = curveModel.TopCurves[i].GetVectorOfCurve().DotProduct(leftDir);
                        if (DoubleUtilities.IsDoublesEqual(dotProduct, 0))
                        {
                            if (reverseAnyEntry)
                            {
                                curveModel.TopCurves[i] = LineUtils.NewLineBound(CurveUtils.GetEndPoint(curveModel.TopCurves[i], 1),
                                    CurveUtils.GetEndPoint(curveModel.TopCurves[i], 0));
                            }
                        }
                        else if (dotProduct < 0)
                        {
                            curveModel.TopCurves[i] = LineUtils.NewLineBound(CurveUtils.GetEndPoint(curveModel.TopCurves[i], 1),
                                CurveUtils.GetEndPoint(curveModel.TopCurves[i], 0));
                            reverseAnyEntry = true;
                        }
                    }
                    // The reversal memory is kept per list, so the bottom curves start fresh.
                    reverseAnyEntry = false;
                    for (int i = 0; i < curveModel.BottomCurves.Count; i++)
                    {
                        double dotProduct = curveModel.BottomCurves[i].GetVectorOfCurve().DotProduct(leftDir);
                        if (DoubleUtilities.IsDoublesEqual(dotProduct, 0))
                        {
                            if (reverseAnyEntry)
                            {
                                curveModel.BottomCurves[i] = LineUtils.NewLineBound(CurveUtils.GetEndPoint(curveModel.BottomCurves[i], 1),
                                    CurveUtils.GetEndPoint(curveModel.BottomCurves[i], 0));
                            }
                        }
                        else if (dotProduct < 0)
                        {
                            curveModel.BottomCurves[i] = LineUtils.NewLineBound(CurveUtils.GetEndPoint(curveModel.BottomCurves[i], 1),
                                CurveUtils.GetEndPoint(curveModel.BottomCurves[i], 0));
                            reverseAnyEntry = true;
                        }
                    }
                }
            }
            catch { }
            return curveModel;
        }

        /// <summary>
        /// Swaps the two lists when the bottom curves reach further along topDirection than the top
        /// ones. Each list's points are sorted with XYZ_ByDirectionComparer, and the last point of
        /// each is compared; only a Compare result of exactly 1 triggers the swap. Nothing happens
        /// when either list is null or empty.
        /// </summary>
        public static void SwapTopWithBottomIfNeeded(ProfileCurveModel curveModel, XYZ topDirection)
        {
            if (!curveModel.TopCurves.IsNullOrEmptyIList() && !curveModel.BottomCurves.IsNullOrEmptyIList())
            {
                var topPoints = curveModel.TopCurves.GetAllPoints();
                var bottomPoints = curveModel.BottomCurves.GetAllPoints();

                XYZ_ByDirectionComparer zCompare = new XYZ_ByDirectionComparer(topDirection);

                topPoints.Sort(zCompare);
                bottomPoints.Sort(zCompare);

                if (zCompare.Compare(bottomPoints.Last(), topPoints.Last()) == 1)
                {
                    var helper = curveModel.TopCurves;
                    curveModel.TopCurves = curveModel.BottomCurves;
                    curveModel.BottomCurves = helper;
                }
            }
        }
    }
}
