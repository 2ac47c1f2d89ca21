/*
 * Builds the flat profile of a roof-hosted part from its clean cut faces, not from projected
 * edges. Planes are taken through the part's top face and table-side face. Each clean cut face
 * between them is turned into one line on the top plane, and each line is trimmed at its nearest
 * crossings with non-parallel cut lines to form contour edges. These edges become the outer
 * profile. Inner loops are taken from the top face's own edges, after dropping loops whose centre
 * lies over a face pointing against the datum normal. Exceptions and empty intermediate results
 * give null.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.PartParsers.PartProfileProvider
{
    public class PartProfileByVectorsProviderByCleanCutPlanesIntersections : IPartProfileByVectorsProvider
    {
        DocumentContainer _docH = null;

        public PartProfileByVectorsProviderByCleanCutPlanesIntersections(DocumentContainer docH)
        {
            this._docH = docH;
        }

        public ValueObjects.ProfileByVectors Provide(PartParserArgs item)
        {
            try
            {
                Transform partFacesTransform;
                List<Face> faces = BelveTra.Geometry.FaceUtils.GetFacesAll(item.P, out partFacesTransform);
                if (!CollectionUtils.IsNullOrEmptyIList(faces))
                {
                    // `TopSide` and `TableSide` of the position vectors select the two opposite
                    // front faces whose planes bound the clean-cut search.
                    var topFace = PartUtilities.GetPartFrontFace(faces, partFacesTransform, item.PV.TopSide);
                    var interiorFace = PartUtilities.GetPartFrontFace(faces, partFacesTransform, item.PV.TableSide);
                    Plane d1 = PlaneUtils.NewPlane(FaceUtils.GetNormal(topFace), FaceUtils.GetNotTransformedOrigin(topFace));
                    Plane d2 = PlaneUtils.NewPlane(FaceUtils.GetNormal(interiorFace), FaceUtils.GetNotTransformedOrigin(interiorFace));

                    List<FaceInfo> faceInfoList = faces.Select(x => new FaceInfo(x, item.P, partFacesTransform)).ToList();

                    // Clean cut faces are searched between these two planes. `Front` is the top
                    // plane and `Back` the table-side plane.
                    List<FaceInfo> cleanCutFacesByTopAndInteriorPlanes = CutInfo.FindCleanCutFaces(
                        facesToSearchIn: faceInfoList,
                        allGeometryFaces: faceInfoList,
                        bp: new ValueObjects.BoundingPlanes() { Front = d1, Back = d2 });

                    if (!CollectionUtils.IsNullOrEmptyIList(cleanCutFacesByTopAndInteriorPlanes))
                    {
                        XYZ tFaceCenter = FaceUtils.GetFaceCenter(topFace);
                        List<Curve> additionalCurves = new List<Curve>();


                        List<Tuple<XYZ, XYZ, Curve>> cleanCutByStratupFacesLines = new List<Tuple<XYZ, XYZ, Curve>>();
                        foreach (var pi in cleanCutFacesByTopAndInteriorPlanes)
                        {
                            // A face whose centre plane misses either bounding plane adds no line.
                            Curve cutIntersected2Tbl = pi.PlaneByCenter.Intersect(d2);
                            Curve cutIntersected2Top = pi.PlaneByCenter.Intersect(d1);
                            if (cutIntersected2Tbl != null && cutIntersected2Top != null)
                            {
                                // The table-side intersection is moved onto the top plane, so both
                                // candidate lines lie in one plane.
                                var cutIntersected2TblProjectedP = d1.Project((cutIntersected2Tbl as Line).Origin);
                                cutIntersected2Tbl = cutIntersected2TblProjectedP?.NewLine(cutIntersected2Tbl.Direction(), false);

                                var oDir = tFaceCenter.DirectionToLine(cutIntersected2Tbl);

                                // The two lines are ordered by their direction from the top face
                                // centre, and the last one is kept. For a sloped cut, this picks
                                // one of its two edges consistently for every face.
                                List<Curve> directionPerpendicularLines = CurveArrayUtils.OrderCurvesByDirection(new List<Curve>() { cutIntersected2Top, cutIntersected2Tbl }, oDir, true);
                                var distantCurve = directionPerpendicularLines.LastOrDefault();

                                // The kept line is re-anchored at the perpendicular projection of
                                // the face's `C` point. Its point, direction and line are stored
                                // for trimming.
                                var projectedOnCut = ProjectionUtils.GetPointProjectedPerpendicular(distantCurve, pi.C);
                                distantCurve = projectedOnCut.NewLine(distantCurve.Direction(), false);
                                cleanCutByStratupFacesLines.Add(new Tuple<XYZ, XYZ, Curve>(projectedOnCut, distantCurve.Direction(), distantCurve));
                                additionalCurves.Add(distantCurve);
                            }
                        }

                        if (!CollectionUtils.IsNullOrEmptyIList(cleanCutByStratupFacesLines))
                        {
                            List<Curve> contourCurves = new List<Curve>();
                            foreach (var ifi in cleanCutByStratupFacesLines)
                            {
                                // Only lines not parallel to the current one can bound it; a
                                // parallel line would never intersect it.
                                var fCurves = additionalCurves.FindAll(
                                    l => !l.Direction().AreEqualInAnyDirection(ifi.Item2));

                                // Rays 1000000 units long run forward and backward from the anchor
                                // point along the line.
                                var fCurvesFront = fCurves.GetIntersectionsWithCurves(
                                    ifi.Item1.NewLine(ifi.Item1.OffsetPoint(ifi.Item2, 1000000), true));
                                var fCurvesBack = fCurves.GetIntersectionsWithCurves(
                                    ifi.Item1.NewLine(ifi.Item1.OffsetPoint(ifi.Item2.Negate(), 1000000), true));

                                if (!CollectionUtils.IsNullOrEmptyIList(fCurvesFront) && !CollectionUtils.IsNullOrEmptyIList(fCurvesBack))
                                {
                                    // The nearest crossing on each side bounds the edge. For a
                                    // rectangular panel with four clean cuts, each cut line is
                                    // trimmed by its two perpendicular neighbours, giving the four
                                    // sides.
                                    XYZ p1 = ifi.Item1.FindNearestPoint(fCurvesFront);
                                    XYZ p2 = ifi.Item1.FindNearestPoint(fCurvesBack);
                                    // A line is dropped when no crossing is found on either side.
                                    if (p1 != null && p2 != null)
                                    {
                                        contourCurves.Add(p1.NewLine(p2, true));
                                    }
                                }
                            }

                            if (!CollectionUtils.IsNullOrEmptyIList(contourCurves))
                            {
                                // Needs to correct some bends and not closed loops
                                contourCurves = CurveArrayUtils.RemoveDuplicates(contourCurves);
                                contourCurves = CurveArrayUtils.ConnectecConnectedParallelCurves(contourCurves);
                                // Only contiguous curves are passed on, so the profile is built
                                // from connected edges.
                                List<Curve> contiguosCurves = CurveUtils.GetContiguosCurves(contourCurves);

                                if (!CollectionUtils.IsNullOrEmptyIList(contiguosCurves))
                                {
                                    ValueObjects.ProfileByVectors pr = ProfileByVectorsAnalyzer.GetProfileByVectors(contiguosCurves, item.DatumPlane, item.PV, false, this._docH.Doc, false);
                                    if (pr != null)
                                    {
                                        // A second profile from the top face edges supplies the
                                        // holes, because the trimmed cut lines describe only the
                                        // outer contour.
                                        ValueObjects.ProfileByVectors prByFace = ProfileByVectorsAnalyzer.GetProfileByVectors(FaceUtils.GetEdgesAsCurves(topFace), item.DatumPlane, item.PV, false, this._docH.Doc, false);

                                        if (prByFace != null && !CollectionUtils.IsNullOrEmptyIList(prByFace.InnerClosedLoops))
                                        {
                                            List<List<Curve>> innerClosedLoopsForRemove = new List<List<Curve>>();
                                            XYZ planeDir = item.DatumPlane.Normal;
                                            // Faces opposite the datum normal are the targets of
                                            // the centre ray test.
                                            List<Face> returnFaces = faces.FindAll(x => x.GetNormal().AreEqual(planeDir.Negate()));
                                            if (!CollectionUtils.IsNullOrEmptyIList(returnFaces))
                                            {
                                                foreach (var ccLoop in prByFace.InnerClosedLoops)
                                                {
                                                    XYZ cpCenter = ccLoop.GetCenter();
                                                    // Only the loop centre is tested here; edge
                                                    // midpoints are not probed.
                                                    Line loopLine = LineUtils.NewLineBound(cpCenter + planeDir * 100000, cpCenter + planeDir.Negate() * 100000);
                                                    if (!CollectionUtils.IsNullOrEmptyIList(loopLine.GetIntersectingFaces(returnFaces)))
                                                    {
                                                        innerClosedLoopsForRemove.Add(ccLoop);
                                                        continue;
                                                    }
                                                }
                                            }
                                            prByFace.InnerLoops.RemoveAll(inner => innerClosedLoopsForRemove.Any(x => inner.AreEqual(x)));
                                            // `pr` takes the filtered inner loops only when the
                                            // face profile has inner closed loops; otherwise it
                                            // keeps its own.
                                            pr.InnerLoops = prByFace.InnerLoops;
                                        }

                                        return pr;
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

            return null;
        }
    }
}
