/*
 * Builds new face measures for Revit parts that keep only the edges lying on opening loops.
 * Excluded or split parts are dropped first. The remaining parts are mapped to their top-most
 * parent parts. For each parent, the inner loops of its front face are gathered along with the
 * closed loops computed from its face profile. Each loop is then matched against the edges of
 * every input measure, and the matching edges are packed into one new single-face measure per
 * loop.
 */
using Autodesk.Revit.DB;

using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Geometry.Comparers;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;

using System.Collections.Generic;
using System.Linq;

using Part = Autodesk.Revit.DB.Part;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.PartOpening
{
    public class PartOpeningHelper
    {
        public List<ElementWithFaceMeasure> LeaveOnlyOpeningLoopFaceReferences(List<ElementWithFaceMeasure> elementsWithFaces)
        {
            var filtered = new List<ElementWithFaceMeasure>();
            try
            {
                // Entries are removed from the caller's own list, so the caller sees the filtered
                // list after this method returns.
                elementsWithFaces.RemoveAll(x =>
                BelveTra.ElementUtils.PartUtilities.PartUtilities.IsPartExcluded(x.Element.Instance as Autodesk.Revit.DB.Part) ||
                BelveTra.ElementUtils.PartUtilities.PartUtilities.IsPartSplitted(x.Element.Instance as Autodesk.Revit.DB.Part));

                // Several child measures can share one top-most parent, so de-duplicating by Id
                // computes each parent's loops once; parents that come back null are skipped.
                var uniqueMostParPart = elementsWithFaces
                    .Select(x => BelveTra.ElementUtils.PartUtilities.PartUtilities.GetPartsMostParentPart(x.Element.Instance as Autodesk.Revit.DB.Part))
                    .Where(x => x != null)
                    .DistinctByExt(x => x.Id);

                var closedLoops = new List<List<Curve>>();
                foreach (var part in uniqueMostParPart)
                {
                    // The view, right and up directions for every part come from the first
                    // remaining measure. The list cannot be empty here, because the parents were
                    // taken from it.
                    var face = elementsWithFaces[0].ViewDirection;
                    var frontFace = BelveTra.ElementUtils.PartUtilities.PartUtilities.GetPartFrontFace(face, part);
                    var loopCurves = BaseProfileManager.CalculateInnerLoopsFromFace(frontFace);
                    closedLoops.AddRange(loopCurves);

                    var upDirection = elementsWithFaces.FirstOrDefault().UpDirection;
                    var profileModel = ProfileCurveUtils.GetFaceProfileModel(frontFace, elementsWithFaces.FirstOrDefault().RightDirection, upDirection, true);

                    // The loops computed from the profile model are added beside the face's own
                    // inner loops, so both kinds are matched below.
                    var virtualCurveLoops = ProfileCurveUtils.CalculateDoorVirtualClosedLoops(profileModel, upDirection, true);

                    closedLoops.AddRange(virtualCurveLoops);
                }

                // Each loop produces at most one output measure, and only when some edge matches
                // it.
                foreach (var loop in closedLoops)
                {
                    var edges = new List<EdgeWithTransform>();
                    ElementWithFaceMeasure targetElementWithFaces = null;
                    foreach (var elementWithFace in elementsWithFaces)
                    {
                        var equalEdges = GetEdgesEqualToLoopCurves(loop, elementWithFace.FacesMeasure.GetEdgesWithTransform());
                        // The first measure with any matching edge becomes the owner of the
                        // result. Matching edges from all measures are still collected.
                        if (equalEdges.Any() && targetElementWithFaces == null)
                        {
                            targetElementWithFaces = elementWithFace;
                        }

                        edges.AddRange(equalEdges);
                    }

                    if (edges.Any())
                    {
                        var rightDirection = targetElementWithFaces.RightDirection;
                        var upDirection = targetElementWithFaces.UpDirection;
                        // The result wraps only the owner's first face, with an identity
                        // transform, and carries the edges matched from every measure. If the
                        // owner has no face measures, the face is null.
                        filtered.Add(new ElementWithFaceMeasure(targetElementWithFaces.Element, rightDirection, upDirection, new FaceSystemMeasure(new List<FaceMeasure>
                        {
                            new FilteredFaceEdgesMeasure(
                                (targetElementWithFaces.FacesMeasure as FaceSystemMeasure).FaceMeasures?.FirstOrDefault()?.Face, Transform.Identity, rightDirection, upDirection, edges)
                        }, rightDirection, upDirection)));
                    }
                }
            }
            catch { }

            // Any exception above ends processing silently; measures already built for earlier
            // loops stay in the returned list.
            return filtered;
        }

        /// <summary>
        /// True when at least one loop shares an edge with the face; an empty loop list gives
        /// false.
        /// </summary>
        public static bool IsFaceBelongingToLoops(List<List<Curve>> closedLoops, Face face)
            => closedLoops.Any((loop) => IsAnyCurveEqualToFaceEdge(loop, face));

        public static bool IsAnyCurveEqualToFaceEdge(List<Curve> curves, Face face)
        {
            try
            {
                var edgeCurves = face.GetEdgesAsCurves();

                // An edge matches when it equals a loop curve in either direction within 0.0001,
                // or when the subset-or-equal test passes; any exception gives false.
                return edgeCurves.Any((edgeCurve) => curves.Any((curve) =>
                        CurveUtils.IsCurvesEqualAnyDirection(edgeCurve, curve, 0.0001) || IntersectionUtils.IsCurvesSubsetOrEqual(edgeCurve, curve)));
            }
            catch { }

            return false;
        }

        public static IEnumerable<EdgeWithTransform> GetEdgesEqualToLoopCurves(List<Curve> curves, IEnumerable<EdgeWithTransform> edgeCurves)
        {
            try
            {
                // Only direction-independent equality within 0.0001 counts here, with no subset
                // test. The query is lazy, so the comparisons run when the caller enumerates it,
                // outside this try block.
                return edgeCurves.Where((edgeCurve) => curves.Any((curve) => CurveUtils.IsCurvesEqualAnyDirection(edgeCurve?.Edge?.AsCurve(), curve, 0.0001)));
            }
            catch { }

            return Enumerable.Empty<EdgeWithTransform>();
        }
    }

}
