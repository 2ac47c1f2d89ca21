/*
 * Builds a flat profile of a Revit part on its datum plane. Parts hosted by a roof are passed to
 * the clean-cut-plane provider. For other parts, every face edge is projected onto the datum
 * plane, then deduplicated, split at intersections and pruned to curves that belong to a loop or
 * junction. `ProfileByVectorsAnalyzer` turns the result into a profile. Inner closed loops that
 * lie over faces pointing against the datum normal are then removed, and the curves are made
 * contiguous. Any exception, or an empty set of faces or curves, gives null.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.PartParsers.PartProfileProvider
{
    public class PartProfileByVectorsProvider : IPartProfileByVectorsProvider
    {
        DocumentContainer _docH = null;

        public PartProfileByVectorsProvider(DocumentContainer docH)
        {
            this._docH = docH;
        }

        public ValueObjects.ProfileByVectors Provide(PartParserArgs item)
        {
            try
            {
                if (item.PartHost is RoofBase)
                {
                    // Roof-hosted parts use a profile built from clean cut planes instead of
                    // projected edges.
                    return (new PartProfileByVectorsProviderByCleanCutPlanesIntersections(this._docH)).Provide(item);
                }

                Transform faceTransform;
                List<Face> faces = BelveTra.Geometry.FaceUtils.GetFacesAll(item.P, out faceTransform, true, false);
                if (!CollectionUtils.IsNullOrEmptyIList(faces))
                {
                    List<Curve> oCuves = new List<Curve>();
                    foreach (Face f in faces.Cast<Face>())
                    {
                        foreach (Curve c in f.GetEdgesAsCurves())
                        {
                            // Edges whose projection comes back null are skipped.
                            var cp = BelveTra.Geometry.ProjectionUtils.CurveProjectionOnPlane(c, item.DatumPlane);
                            if (cp != null)
                            {
                                oCuves.Add(cp);
                            }
                        }
                    }

                    oCuves = CurveArrayUtils.RemoveDuplicates(oCuves);
                    // Splitting at crossings uses the application's short curve tolerance, so the
                    // segments meet end to end and loops can be traced.
                    var ic = CurveArrayUtils.DivideCurvesByIntersections(oCuves, this._docH.Doc.Application.ShortCurveTolerance, null);
                    if (!CollectionUtils.IsNullOrEmptyIList(ic))
                    {
                        // Needs to correct some bends and not closed loops
                        ic = BelveTra.Geometry.CurveArrayUtils.Distinct(ic);
                        ic = BelveTra.Geometry.CurveArrayUtils.ConnectecConnectedParallelCurves(ic);
                        oCuves.Clear();
                        foreach (var c in ic)
                        {
                            // A curve is kept if more than one curve touches its ends, or if it
                            // closes a loop together with those curves. A spur touching just one
                            // other curve is dropped unless the pair is closed.
                            var cntCs = BelveTra.Geometry.CurveUtils.GetConnectedCurvesOnEndsOfCurve(ic, c);
                            var group = new List<Curve>() { c };
                            group.AddRange(cntCs ?? new List<Curve>());
                            if ((cntCs?.Count > 1) || group.IsClosedLoop())
                            {
                                oCuves.Add(c);
                            }
                        }
                        oCuves = CurveArrayUtils.RemoveDuplicates(oCuves);

                        ValueObjects.ProfileByVectors pr = ProfileByVectorsAnalyzer.GetProfileByVectors(oCuves, item.DatumPlane, item.PV, false, this._docH.Doc, false);
                        if (!CollectionUtils.IsNullOrEmptyIList(pr.InnerClosedLoops))
                        {
                            List<List<Curve>> innerClosedLoopsForRemove = new List<List<Curve>>();
                            XYZ planeDir = item.DatumPlane.Normal;
                            // These are the part's faces whose normal is exactly opposite the
                            // datum plane normal; they are the targets of the ray tests below.
                            List<Face> returnFaces = faces.FindAll(x => x.GetNormal().AreEqual(planeDir.Negate()));
                            if (!CollectionUtils.IsNullOrEmptyIList(returnFaces))
                            {
                                foreach (var ccLoop in pr.InnerClosedLoops)
                                {
                                    var cpCenter = ccLoop.GetCenter();
                                    // A bound line reaching 100000 units each way along the normal
                                    // passes through the loop centre. If it hits any
                                    // opposite-facing face, the loop is marked for removal.
                                    Line loopLine = LineUtils.NewLineBound(cpCenter + planeDir * 100000, cpCenter + planeDir.Negate() * 100000);
                                    if (!CollectionUtils.IsNullOrEmptyIList(loopLine.GetIntersectingFaces(returnFaces)))
                                    {
                                        innerClosedLoopsForRemove.Add(ccLoop);
                                        continue;
                                    }

                                    // If the centre misses, each edge is probed at its midpoint,
                                    // shifted toward the loop interior. A hit on any probe marks
                                    // the loop and stops probing it.
                                    foreach (var c in ccLoop)
                                    {
                                        try
                                        {
                                            XYZ cMiddlePoint = c.MiddlePoint();
                                            XYZ orientation = null;
                                            if (c is Arc)
                                            {
                                                // For arcs, the shift direction comes from the
                                                // vector between the arc centre and the loop centre.
                                                // For other curves it is the negated direction from
                                                // the loop centre to the curve.
                                                orientation = (c as Arc).Center.GetVector(cpCenter);
                                            }
                                            else
                                            {
                                                orientation = cpCenter.DirectionToLine(c)?.Negate();
                                            }

                                            if (orientation != null)
                                            {
                                                // Straight edges shift by 0.00985. Arcs shift by
                                                // 0.00985 + 4/304.8 ≈ 0.02297 units.
                                                const double seekDist = 0.00985;
                                                double h = seekDist;
                                                if (c is Arc)
                                                {
                                                    h += 4 / 304.8;
                                                }
                                                cMiddlePoint += orientation * h;

                                                loopLine = LineUtils.NewLineBound(cMiddlePoint + planeDir * 100000, cMiddlePoint + planeDir.Negate() * 100000);

                                                if (!CollectionUtils.IsNullOrEmptyIList(loopLine.GetIntersectingFaces(returnFaces)))
                                                {
                                                    innerClosedLoopsForRemove.Add(ccLoop);
                                                    break;
                                                }
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }

                            // Loops are matched by curve equality. Entries of `InnerLoops` equal
                            // to a marked closed loop are deleted.
                            pr.InnerLoops.RemoveAll(inner => innerClosedLoopsForRemove.Any(x => inner.AreEqual(x)));
                        }
                        ProfileByVectorsAnalyzer.MakeCurvesContiguous(pr, true);
                        return pr;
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
