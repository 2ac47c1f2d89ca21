/*
 * Cuts a planar profile, given as ProfileByVectors, into pieces with planes. SplitProfileByPlane
 * divides the profile's projected edge network along one plane's intersection line and rebuilds a
 * profile on each side. SplitProfileByPlaneManyContours extrudes the profile into a thin solid,
 * intersects it with a slab between each pair of consecutive planes, and reads profiles back from
 * the resulting faces. Both methods catch every exception and return the list as built so far, so
 * a failure shows up as an empty or short result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.SplitExtentions.SplitBusinessLogic
{
	public class ProfileByVectorsSplitUtils
    {
        /// <summary>
        /// Returns either an empty list or two entries: the part below the plane first, then the
        /// part above it.
        /// </summary>
        public static List<ProfileByVectors> SplitProfileByPlane(ProfileByVectors pbv, Plane p, DocumentContainer docH)
        {
            List<ProfileByVectors> splitted = new List<ProfileByVectors>();

            try
            {
                PlanarFace profileFace = pbv.GetFaceForContour(true);

                if (profileFace != null)
                {
                    // The plane becomes a 10000 by 10000 face so its intersection with the profile
                    // face gives one line across the whole profile. Without such a line the result
                    // is empty.
                    PlanarFace splitFace = p.ConvertToPlanarFace(10000, 10000);
                    Curve intersectCurve = null;
                    profileFace.Intersect(splitFace, out intersectCurve);

                    if (intersectCurve != null)
                    {
                        // Profile edges are projected onto pbv.P so they are coplanar with the
                        // intersection line.
                        List<Curve> projectedProfileLines = pbv.AllProfileCurves.Select(c => c.CurveProjectionOnPlane(pbv.P)).ToList();

                        // The intersection line is cut where it crosses the edges, and pieces off
                        // the profile face are removed, leaving chords across the profile's
                        // interior.
                        List<Curve> intersectionLineParts = CurveArrayUtils.DivideCurveByIntersections(intersectCurve, projectedProfileLines, docH.ShortCurveTolerance, docH.Doc);

                        if (!intersectionLineParts.IsNullOrEmptyIList())
                        {
                            intersectionLineParts.RemoveAll(l => !profileFace.IsOnFace(l));

                            projectedProfileLines.AddRange(intersectionLineParts);
                            // Every edge is divided where it crosses a chord. The chords
                            // themselves are then removed so they are not sorted to one side.
                            List<Curve> dividedLines = CurveArrayUtils.DivideCurvesByIntersections(projectedProfileLines, docH.ShortCurveTolerance);
                            dividedLines.RemoveAll(c => intersectionLineParts.Any(x => c.AreEqual(x, true)));

                            // Edges in front of the plane, within a tolerance of 0.0001, count as
                            // above; every other edge counts as below.
                            List<Curve> curvesAbovePlane = dividedLines.FindAll(l => p.IsInFront(l, 0.0001, false));
                            List<Curve> curvesBelowPlane = dividedLines.FindAll(l => !curvesAbovePlane.Any(x => x.AreEqual(l)));

                            // The chords close both halves, so each side gets a copy of them.
                            curvesAbovePlane.AddRange(intersectionLineParts);
                            curvesBelowPlane.AddRange(intersectionLineParts);

                            // Dangling edges are dropped before each side is turned back into a
                            // profile.
                            curvesAbovePlane = curvesAbovePlane.RemoveAllNotConnectedCurves();
                            curvesBelowPlane = curvesBelowPlane.RemoveAllNotConnectedCurves();

                            ProfileByVectors pbv1 = ProfileByVectorsAnalyzer.GetProfileByVectors(curvesBelowPlane, pbv.P, pbv.PV);
                            ProfileByVectors pbv2 = ProfileByVectorsAnalyzer.GetProfileByVectors(curvesAbovePlane, pbv.P, pbv.PV);

                            splitted.Add(pbv1);
                            splitted.Add(pbv2);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return splitted;
        }

        /// <summary>
        /// Adds planes so that the part of the profile before the first plane and beyond the last
        /// is also covered, then collects every candidate profile from each slab. splitPlanes is
        /// the caller's list and keeps any planes added here.
        /// </summary>
        public static List<ProfileByVectors> SplitProfileByPlaneManyContours(ProfileByVectors pbv, List<Plane> splitPlanes, DocumentContainer docH)
        {
            List<ProfileByVectors> wallProfileElements = new List<ProfileByVectors>();

            try
            {
                // The profile is extruded 0.3 against PV.N to give the solid that each slab is
                // intersected with.
                Solid firstCutSolid = pbv.GetSolidForContour(pbv.PV.N.Negate(), 0.3);

                if (firstCutSolid != null)
                {
                    List<XYZ> allPoints = pbv.AllProfileCurves.GetAllPoints();

                    // Profile points not on or in front of the first plane, within a tolerance of
                    // 0.017, lie outside the first slab.
                    var pnotInFistPlane = allPoints.FindAll(p => !p.IsPointOnPlaneOrInFront(splitPlanes[0], 0.017));

                    if (!pnotInFistPlane.IsNullOrEmptyIList())
                    {
                        pnotInFistPlane = pnotInFistPlane.OrderPoints(splitPlanes[0].Normal);

                        // The new plane passes through the first of those points after ordering,
                        // parallel to the first plane. It is added only when it is farther away
                        // than the short curve tolerance, so no sliver slab is made.
                        if (pnotInFistPlane[0].DistanceTo(splitPlanes[0]) > docH.UiApp.Application.ShortCurveTolerance)
                        {
                            splitPlanes.Insert(0, pnotInFistPlane[0].NewPlane(splitPlanes[0].Normal));
                        }
                    }

                    var pnotInLastPlane = allPoints.FindAll(p => p.IsPointInFrontOfPlane(splitPlanes.LastOrDefault(), false));

                    if (!pnotInLastPlane.IsNullOrEmptyIList())
                    {
                        // The same check is made beyond the last plane; the new plane keeps the
                        // first plane's normal.
                        pnotInLastPlane = pnotInLastPlane.OrderPoints(splitPlanes[0].Normal.Negate());

                        if (pnotInLastPlane[0].DistanceTo(splitPlanes.LastOrDefault()) > docH.UiApp.Application.ShortCurveTolerance)
                        {
                            splitPlanes.Add(pnotInLastPlane[0].NewPlane(splitPlanes[0].Normal));
                        }
                    }

                    for (int ip = 0; ip < splitPlanes.Count - 1; ip++)
                    {
                        PlanarFace profileFace = splitPlanes[ip].ConvertToPlanarFace(10000, 10000);

                        // Each slab is a 10000 by 10000 face at plane ip, extruded along its
                        // normal by the distance to the next plane.
                        Solid secondCutSolid = profileFace.GetSolid(splitPlanes[ip].Normal, splitPlanes[ip].DistanceTo(splitPlanes[ip + 1]));

                        if (secondCutSolid != null)
                        {
                            Solid splitSolid = BooleanOperationsUtils.ExecuteBooleanOperation(firstCutSolid, secondCutSolid, BooleanOperationsType.Intersect);

                            if (splitSolid != null)
                            {
                                // Only faces of the cut piece whose normal equals PV.N are read.
                                // One face may yield several candidate profiles, and all of them
                                // are added.
                                List<Face> allFaces = splitSolid.GetFaces().FindAll(x => x.GetNormal().AreEqual(pbv.PV.N));

                                if (!allFaces.IsNullOrEmptyIList())
                                {
                                    foreach (Face f in allFaces)
                                    {
                                        var permutations = ProfileByVectorsAnalyzer.ExtractPossibleProfiles(f.GetEdgesAsCurves().ToList(), pbv.P, pbv.PV);

                                        if (!permutations.IsNullOrEmptyIList())
                                        {
                                            wallProfileElements.AddRange(permutations);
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

            return wallProfileElements;
        }
    }    
}
