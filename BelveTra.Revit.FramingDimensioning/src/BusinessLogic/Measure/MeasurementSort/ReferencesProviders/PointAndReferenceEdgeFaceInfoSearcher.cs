/*
 * Picks which geometric references to dimension along a given direction, from a fixed set of edge,
 * face and point references. References are projected onto an unbounded line through the origin
 * along the distance direction and grouped by projected position. The two end groups, or every
 * group, are each reduced to one reference by a priority rule tied to the perpendicular direction.
 * Results are cached per direction pair, and every public search returns an empty list instead of
 * throwing when an exception occurs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.CollectionExtensions;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.ReferencesProviders {
    public class PointAndReferenceEdgeFaceInfoSearcher {
        DocumentContainer _docH;

        IEnumerable<PointAndReferenceEdgeFaceInfo> _allReferences { get; set; }

        /// <summary>
        /// Outer key is the distance direction (a direction and its negation share one entry),
        /// inner key is the perpendicular direction; value is the pair of end references.
        /// </summary>
        Dictionary<XYZ, Dictionary<XYZ, List<PointAndReference>>> _cachedMostDistantReferencesByDirections;
        /// <summary>
        /// Keyed by the exact distance direction; value is the projection grouping built by
        /// ProjectReferencesOnDistanceUnboundLine.
        /// </summary>
        Dictionary<XYZ, Dictionary<XYZ, List<PointAndReferenceEdgeFaceInfo>>> _cachedProjectedByDir;

        public PointAndReferenceEdgeFaceInfoSearcher(DocumentContainer docH, IEnumerable<PointAndReferenceEdgeFaceInfo> references) {
            _docH = docH;
            _allReferences = references;
            _cachedMostDistantReferencesByDirections = new Dictionary<XYZ, Dictionary<XYZ, List<PointAndReference>>>(new XYZEqualityComparer());
            _cachedProjectedByDir = new Dictionary<XYZ, Dictionary<XYZ, List<PointAndReferenceEdgeFaceInfo>>>(new XYZEqualityComparer());
        }

        /// <summary>
        /// Returns up to two references, one at each end of the set measured along distanceDir. If
        /// the negated direction is already cached, that key is reused, so asking for (1,0,0) after
        /// (-1,0,0) hits the same entry. A missing or empty cached list is recomputed, so an empty
        /// result is never kept.
        /// </summary>
        public List<PointAndReference> FindFarestReferences(XYZ distanceDir, XYZ perpendicularDir) {
            List<PointAndReference> result = new List<PointAndReference>();
            try {
                var dDir = _cachedMostDistantReferencesByDirections.ContainsKey(distanceDir.Negate()) ? distanceDir.Negate() : distanceDir;

                if(!_cachedMostDistantReferencesByDirections.ContainsKey(dDir)) {
                    _cachedMostDistantReferencesByDirections[dDir] = new Dictionary<XYZ, List<PointAndReference>>(new XYZEqualityComparer());
                }

                if(!_cachedMostDistantReferencesByDirections[dDir].ContainsKey(perpendicularDir) ||
                    CollectionUtils.IsNullOrEmptyIList(_cachedMostDistantReferencesByDirections[dDir][perpendicularDir])) {

                    _cachedMostDistantReferencesByDirections[dDir][perpendicularDir] = FindFarestReferencesByPriority(distanceDir, perpendicularDir);
                }

                result = _cachedMostDistantReferencesByDirections[dDir][perpendicularDir];
            } catch(Exception) {
            }
            return result;
        }

        /// <summary>
        /// Fewer than two projection groups means there are no two distinct ends, and the result
        /// stays empty.
        /// </summary>
        List<PointAndReference> FindFarestReferencesByPriority(XYZ distanceDir, XYZ perpendicularDir) {
            List<PointAndReference> result = new List<PointAndReference>();
            try {
                if(!_cachedProjectedByDir.ContainsKey(distanceDir) || CollectionUtils.IsEmpty(_cachedProjectedByDir[distanceDir])) {
                    _cachedProjectedByDir[distanceDir] = ProjectReferencesOnDistanceUnboundLine(distanceDir, _allReferences);
                }

                if(!CollectionUtils.IsEmpty(_cachedProjectedByDir[distanceDir]) && _cachedProjectedByDir[distanceDir].Count > 1) {
                    var firstReference = FindReferenceByDirAndPrioriry(perpendicularDir, _cachedProjectedByDir[distanceDir].FirstOrDefault().Value);
                    if(firstReference != null) result.Add(firstReference);

                    var lastReference = FindReferenceByDirAndPrioriry(perpendicularDir, _cachedProjectedByDir[distanceDir].LastOrDefault().Value);
                    if(lastReference != null) result.Add(lastReference);
                }
            } catch(Exception) {
            }
            return result;
        }

        /// <summary>
        /// Priority order: a point-type reference whose direction is parallel to perpendicularDir
        /// (either sense, tolerance 0.0001). Next, of the straight edges parallel to
        /// perpendicularDir, the one whose midpoint sorts last along perpendicularDir. Otherwise,
        /// the PointReference of the reference whose point sorts last along perpendicularDir.
        /// Returns null for an empty list.
        /// </summary>
        PointAndReference FindReferenceByDirAndPrioriry(XYZ perpendicularDir, List<PointAndReferenceEdgeFaceInfo> references) {
            XYZ point = null;
            Reference reference = null;

            var chosen = references.Find(x => x.ReferenceType == ReferenceLocation.Point && x.Dir.AreEqualInAnyDirection(perpendicularDir, 0.0001));
            if(chosen == null) {
                var edgesByDir = references.FindAll(x => x.E != null && x.E.AsCurve() is Line && x.Dir.AreEqualInAnyDirection(perpendicularDir, 0.0001));
                if(!CollectionUtils.IsNullOrEmptyIList(edgesByDir)) {
                    chosen = edgesByDir.OrderBy(x => x.E.AsCurve().GetMiddlePointOfCurve(), new XYZ_ByDirectionComparer(perpendicularDir)).LastOrDefault();
                    if(chosen != null) {
                        point = chosen.PointReference.Point;
                        reference = chosen.R;
                    }
                }
                if(chosen == null) {
                    // This fallback returns the stored PointReference as it is, without the point
                    // and reference null check applied below.
                    return references.OrderBy(x => x.PointReference.Point, new XYZ_ByDirectionComparer(perpendicularDir)).LastOrDefault()?.PointReference;
                }
            } else {
                point = chosen.PointReference.Point;
                reference = chosen.R;
            }

            if(reference != null && point != null) {
                return new PointAndReference(point, reference);
            }
            return null;
        }

        /// <summary>
        /// Example with distanceDir (1,0,0): points (3,5,0), (3,-2,0) and (7,1,0) project to
        /// (3,0,0) and (7,0,0), giving a two-member group and a one-member group. The keys use
        /// XYZEqualityComparer, so points that compare equal share a group.
        /// </summary>
        Dictionary<XYZ, List<PointAndReferenceEdgeFaceInfo>> ProjectReferencesOnDistanceUnboundLine(XYZ distanceDir, IEnumerable<PointAndReferenceEdgeFaceInfo> references) {
            Dictionary<XYZ, List<PointAndReferenceEdgeFaceInfo>> result = new Dictionary<XYZ, List<PointAndReferenceEdgeFaceInfo>>(new XYZEqualityComparer());
            try {
                var line = LineUtils.NewLineUnbound(XYZ.Zero, distanceDir);
                foreach(var reference in references) {
                    var projectedPoint = line.GetPointProjected(reference.PointReference.Point);
                    if(!result.ContainsKey(projectedPoint)) {
                        result[projectedPoint] = new List<PointAndReferenceEdgeFaceInfo>();
                    }
                    result[projectedPoint].Add(reference);
                }
                // Rebuilt in XYZ_ByDirectionComparer order, so callers treat the first and last
                // entries as the two ends along distanceDir.
                result = result.OrderBy(x => x.Key, new XYZ_ByDirectionComparer(distanceDir)).ToDictionary(x => x.Key, y => y.Value);
            } catch(Exception) {
            }
            return result;
        }

        /// <summary>
        /// Keeps only references that carry an edge lying on the plane within 0.0001. The result is
        /// null if FindAllExt returns null.
        /// </summary>
        public List<PointAndReferenceEdgeFaceInfo> FindEdgesOnPlane(Plane p) {
            return _allReferences.FindAllExt(x => x.E != null && PlaneUtils.IsCurveOnPlane(p, x.E.AsCurve(), 0.0001))?.ToList();
        }

        /// <summary>
        /// Keeps the searchInReferences whose line of sight along perpendicularDir crosses no
        /// interferenceCheck edge, groups them along distanceDir, then reduces either the two end
        /// groups (onlyFarest) or every group to one reference each.
        /// </summary>
        public List<PointAndReference> FindNonIterferingReferences(XYZ distanceDir, XYZ perpendicularDir, List<PointAndReferenceEdgeFaceInfo> searchInReferences, List<PointAndReferenceEdgeFaceInfo> interferenceCheck, bool onlyFarest = false) {
            List<PointAndReference> result = new List<PointAndReference>();
            try {
                var iterfereanceCurves = interferenceCheck.Where(x => x.E != null).Select(x => x.E.AsCurve()).ToList();
                // Curve end points, so hits at chain joints or corners can be discarded below
                // rather than counted as crossings.
                var planChainPicks = iterfereanceCurves.GetEndPoints(true);

                var pas = new List<PointAndReferenceEdgeFaceInfo>();
                foreach(var reference in searchInReferences) {
                    // A bounded segment 1,000,000 units long stands in for a ray from the
                    // reference point along perpendicularDir.
                    var hitTestLine = LineUtils.NewLineBound(reference.PointReference.Point, reference.PointReference.Point + perpendicularDir * 1000000);
                    var pointsAndCurves = iterfereanceCurves.GetIntersectionPointsAndCurvesWithCurve(hitTestLine, null);
                    // A hit at the reference's own point is where its own geometry starts, not an
                    // obstruction.
                    pointsAndCurves.RemoveAll(x => x.Item1.IsTwoPointsEqualByDoubleComparison(reference.PointReference.Point, 0.0001));
                    pointsAndCurves.RemoveAll(x => planChainPicks.Any(ep => x.Item1.IsTwoPointsEqualByDoubleComparison(ep, 0.0001)));

                    if(pointsAndCurves.IsNullOrEmptyIList()) {
                        pas.Add(reference);
                    } else if(pointsAndCurves.Count == 1 && pointsAndCurves[0].Item2 is Arc) {
                        if(CurveUtils.OnlyTouchesArc(pointsAndCurves[0].Item2 as Arc, hitTestLine, new List<XYZ>() { reference.PointReference.Point })) {
                            pas.Add(reference);
                        }

                    }
                }

                if(!pas.IsNullOrEmptyIList()) {
                    var projectedPas = ProjectReferencesOnDistanceUnboundLine(distanceDir, pas);
                    if(!projectedPas.IsEmpty()) {
                        // With onlyFarest set but just one group, this falls through to the else
                        // branch and returns that group's single choice.
                        if(onlyFarest && projectedPas.Count > 1) {
                            var firstReference = FindReferenceByDirAndPrioriry(perpendicularDir, projectedPas.FirstOrDefault().Value);
                            if(firstReference != null) result.Add(firstReference);

                            var lastReference = FindReferenceByDirAndPrioriry(perpendicularDir, projectedPas.LastOrDefault().Value);
                            if(lastReference != null) result.Add(lastReference);
                        } else {
                            foreach(var kvp in projectedPas) {
                                var groupReference = FindReferenceByDirAndPrioriry(perpendicularDir, kvp.Value);
                                if(groupReference != null) result.Add(groupReference);
                            }
                        }
                    }
                }
            } catch {
            }
            return result;
        }
    }
}
