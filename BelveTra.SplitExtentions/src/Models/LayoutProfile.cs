/*
 * Keeps an outline as four side lists of LayoutCurve objects (left, top, right, bottom) plus any
 * number of separate inner loops, and offers lookups and edits keyed by each curve's UID. The side
 * and inner-loop lists are the stored state, while ContourCurves, AllCurves and AllInnerLoopCurves
 * build fresh flattened lists from them on every read. Edit methods either stop at the first side
 * list holding a UID or touch every list, and that choice decides whether a UID present in several
 * lists is changed once or everywhere. Guid cleanup and replacement methods hand each list to
 * static helpers that change the LayoutCurve objects themselves, so every holder of those objects
 * sees the result.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.SplitExtentions.Enums;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace BelveTra.SplitExtentions.Models
{
    /// <summary>
    /// The public parameterless constructor and read-write list properties let XmlSerializer
    /// round-trip the side and inner-loop lists, while the derived list properties are marked
    /// XmlIgnore so they are never written out.
    /// </summary>
    public class LayoutProfile
    {
        /// <summary>
        /// Setters store the given list itself, not a copy, so later changes made through either
        /// reference are shared with the caller.
        /// </summary>
        public List<LayoutCurve> BottomCurves
        {
            get { return _bottomCurves; }
            set { _bottomCurves = value; }
        }

        public List<LayoutCurve> LeftSideCurves
        {
            get { return _leftSideCurves; }
            set { _leftSideCurves = value; }
        }

        public List<LayoutCurve> RightSideCurves
        {
            get { return _rightSideCurves; }
            set { _rightSideCurves = value; }
        }

        public List<LayoutCurve> TopCurves
        {
            get { return _topCurves; }
            set { _topCurves = value; }
        }

        /// <summary>
        /// Each element is one loop kept apart from the others, so the removal methods can drop a
        /// loop once it becomes empty and ContainsInnerLoop can test the loops one at a time.
        /// </summary>
        public List<List<LayoutCurve>> InnerLoops
        {
            get { return _innerLoops; }
            set { _innerLoops = value; }
        }

        /// <summary>
        /// Кривые внешнего контура: левая, верхняя, правая, нижняя стороны
        /// </summary>
        [XmlIgnore]
        public List<LayoutCurve> ContourCurves
        {
            get
            {
                // The order is left, top, right, bottom, unlike the bottom-first order used by
                // GetPointForPlane; a new list is built on each read, so adding to or removing
                // from it leaves the profile unchanged, though the LayoutCurve objects are shared.
                var contour = new List<LayoutCurve>();
                if (!CollectionUtils.IsNullOrEmptyIList(_leftSideCurves))
                    contour.AddRange(_leftSideCurves);

                if (!CollectionUtils.IsNullOrEmptyIList(_topCurves))
                    contour.AddRange(_topCurves);

                if (!CollectionUtils.IsNullOrEmptyIList(_rightSideCurves))
                    contour.AddRange(_rightSideCurves);

                if (!CollectionUtils.IsNullOrEmptyIList(_bottomCurves))
                    contour.AddRange(_bottomCurves);

                return contour;
            }
        }

        [XmlIgnore]
        public List<LayoutCurve> AllCurves
        {
            get
            {
                // Contour curves come first, then the curves of each inner loop in turn, all
                // flattened into one list with no loop boundaries kept.
                var allCurves = new List<LayoutCurve>();
                if (!CollectionUtils.IsNullOrEmptyIList(ContourCurves))
                    allCurves.AddRange(ContourCurves);

                if (!CollectionUtils.IsNullOrEmptyIList(InnerLoops))
                    _innerLoops.ForEach(x => allCurves.AddRange(x));

                return allCurves;
            }
        }

        [XmlIgnore]
        public List<LayoutCurve> AllInnerLoopCurves
        {
            get
            {
                // Same flattening as AllCurves without the contour; callers that need per-loop
                // grouping must read InnerLoops instead.
                var allCurves = new List<LayoutCurve>();
                if (!CollectionUtils.IsNullOrEmptyIList(InnerLoops))
                    _innerLoops.ForEach(x => allCurves.AddRange(x));

                return allCurves;
            }
        }

        /// <summary>
        /// Each list starts empty rather than null, so AddLocationCurve and the AddRange calls work
        /// on a freshly built profile; the setters can still replace these lists.
        /// </summary>
        private List<LayoutCurve> _bottomCurves = new List<LayoutCurve>();
        private List<LayoutCurve> _leftSideCurves = new List<LayoutCurve>();
        private List<LayoutCurve> _rightSideCurves = new List<LayoutCurve>();
        private List<LayoutCurve> _topCurves = new List<LayoutCurve>();
        private List<List<LayoutCurve>> _innerLoops = new List<List<LayoutCurve>>();

        /// <summary>
        /// All lists come from the field initializers, so a new profile has four empty sides and no
        /// inner loops.
        /// </summary>
        public LayoutProfile()
        {
        }

        /// <summary>
        /// Returns null when fewer than three distinct points can be gathered or when anything
        /// inside throws, since every exception is swallowed; callers must test for null rather
        /// than catch.
        /// </summary>
        public Plane GetPlane()
        {
            try
            {
                // Starts from an empty list that the helper fills in place, recursing if one pass
                // is not enough.
                var points = GetPointForPlane(new List<XYZ>());
                if (points.Count >= 3)
                    return Plane.CreateByThreePoints(points[0], points[1], points[2]);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Each pass takes at most one new point from each side, in the order bottom, left, top,
        /// right, skipping curves whose ModelCurveCurve is null and points already collected.
        /// Example: if only bottom and left hold curves, pass one yields two points, so a second
        /// pass adds one more unused point from bottom and one from left, giving four, of which
        /// GetPlane uses the first three. Inner loops are never sampled.
        /// </summary>
        private List<XYZ> GetPointForPlane(List<XYZ> points)
        {
            // Remembers the count on entry so a pass that adds nothing can end the recursion;
            // without it a profile with too few distinct points would recurse forever.
            int startCount = points.Count;

            foreach (var curves in new[] { _bottomCurves, _leftSideCurves, _topCurves, _rightSideCurves })
            {
                if (CollectionUtils.IsNullOrEmptyIList(curves))
                    continue;

                var curvePoints = CurveUtils.GetPointsOfCurves(
                    curves.Where(x => x.ModelCurveCurve != null).Select(x => x.ModelCurveCurve).ToList(),
                    true, true, false, false);
                // Drops candidates that AreEqual matches to an already chosen point, so a corner
                // shared by two adjacent sides is not picked twice and the plane points stay
                // distinct.
                curvePoints.RemoveAll(x => points.Any(p => VectorExtentions.AreEqual(p, x)));

                if (!CollectionUtils.IsNullOrEmptyIList(curvePoints))
                    points.Add(curvePoints[0]);
            }

            if (points.Count == startCount)
                return points;

            // A recursive call happens only after a pass added at least one point, and the pool of
            // unused points shrinks each time, so the recursion ends with three or more points or
            // with whatever could be found.
            return points.Count < 3 ? GetPointForPlane(points) : points;
        }

        /// <summary>
        /// Merges another profile side by side: each incoming side list is appended, then
        /// de-duplicated by UID keeping the first occurrence, so a curve already present wins over
        /// an incoming one with the same UID. The merged side field is replaced by a new list, so a
        /// list reference obtained earlier from the property still points to the old list with the
        /// duplicates. Inner loops are appended as the same list objects with no UID check, so both
        /// profiles then share them.
        /// </summary>
        public void AddLayoutCurvesFromProfile(LayoutProfile profileToAdd)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(profileToAdd.LeftSideCurves))
            {
                _leftSideCurves.AddRange(profileToAdd.LeftSideCurves);
                // Example: existing [A, B] plus incoming [B2, C], where B2 has B's UID, gives [A,
                // B, C] and B2 is dropped.
                _leftSideCurves = _leftSideCurves.GroupBy(x => x.UID).Select(g => g.First()).ToList();
            }

            if (!CollectionUtils.IsNullOrEmptyIList(profileToAdd.RightSideCurves))
            {
                _rightSideCurves.AddRange(profileToAdd.RightSideCurves);
                _rightSideCurves = _rightSideCurves.GroupBy(x => x.UID).Select(g => g.First()).ToList();
            }

            if (!CollectionUtils.IsNullOrEmptyIList(profileToAdd.BottomCurves))
            {
                _bottomCurves.AddRange(profileToAdd.BottomCurves);
                _bottomCurves = _bottomCurves.GroupBy(x => x.UID).Select(g => g.First()).ToList();
            }

            if (!CollectionUtils.IsNullOrEmptyIList(profileToAdd.TopCurves))
            {
                _topCurves.AddRange(profileToAdd.TopCurves);
                _topCurves = _topCurves.GroupBy(x => x.UID).Select(g => g.First()).ToList();
            }

            if (!CollectionUtils.IsNullOrEmptyIList(profileToAdd.InnerLoops))
                _innerLoops.AddRange(profileToAdd.InnerLoops);
        }

        /// <summary>
        /// True when some inner loop, reduced to its non-null ModelCurveCurve geometry, has every
        /// curve of the given loop lying on it within 0.001 per CurveUtils.IsOnCurves. An empty
        /// given loop matches the first inner loop that has any geometry; any exception from the
        /// geometry calls yields false.
        /// </summary>
        public bool ContainsInnerLoop(List<Curve> loop)
        {
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(InnerLoops))
                {
                    foreach (var innerLoop in InnerLoops)
                    {
                        var ilCurves = innerLoop.Where(x => x.ModelCurveCurve != null).Select(x => x.ModelCurveCurve).ToList();
                        if (!CollectionUtils.IsNullOrEmptyIList(ilCurves) &&
                            loop.All(x => CurveUtils.IsOnCurves(x, ilCurves, 0.001)))
                            return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Searches left, top, right, bottom in that order and clears ModelCurve on the first curve
        /// with the UID in the first side that holds it; inner loops are not searched, and an
        /// unknown UID changes nothing. The LayoutCurve stays in its list, so a later
        /// RemoveAllInvalidLayoutCurves call drops it.
        /// </summary>
        internal void SetToNullModelCurve(string uniqueId)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(_leftSideCurves) && _leftSideCurves.Any(x => x.UID == uniqueId))
                _leftSideCurves.Find(x => x.UID == uniqueId).ModelCurve = null;
            else if (!CollectionUtils.IsNullOrEmptyIList(_topCurves) && _topCurves.Any(x => x.UID == uniqueId))
                _topCurves.Find(x => x.UID == uniqueId).ModelCurve = null;
            else if (!CollectionUtils.IsNullOrEmptyIList(_rightSideCurves) && _rightSideCurves.Any(x => x.UID == uniqueId))
                _rightSideCurves.Find(x => x.UID == uniqueId).ModelCurve = null;
            else if (!CollectionUtils.IsNullOrEmptyIList(_bottomCurves) && _bottomCurves.Any(x => x.UID == uniqueId))
                _bottomCurves.Find(x => x.UID == uniqueId).ModelCurve = null;
        }

        /// <summary>
        /// Same side order and first-match rule as SetToNullModelCurve, here attaching the given
        /// element; curves in inner loops are never reached.
        /// </summary>
        internal void SetToNewModelCurve(string uniqueId, ModelCurve modelCurve)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(_leftSideCurves) && _leftSideCurves.Any(x => x.UID == uniqueId))
                _leftSideCurves.Find(x => x.UID == uniqueId).ModelCurve = modelCurve;
            else if (!CollectionUtils.IsNullOrEmptyIList(_topCurves) && _topCurves.Any(x => x.UID == uniqueId))
                _topCurves.Find(x => x.UID == uniqueId).ModelCurve = modelCurve;
            else if (!CollectionUtils.IsNullOrEmptyIList(_rightSideCurves) && _rightSideCurves.Any(x => x.UID == uniqueId))
                _rightSideCurves.Find(x => x.UID == uniqueId).ModelCurve = modelCurve;
            else if (!CollectionUtils.IsNullOrEmptyIList(_bottomCurves) && _bottomCurves.Any(x => x.UID == uniqueId))
                _bottomCurves.Find(x => x.UID == uniqueId).ModelCurve = modelCurve;
        }

        /// <summary>
        /// Swaps the whole LayoutCurve in place at the same index of the same list, even when
        /// lC.Side names a different side. Sides are tried left, top, right, bottom and only the
        /// first holding the UID is changed; inner loops are tried only when no side matched, and
        /// then the first match in every loop is replaced.
        /// </summary>
        internal void ReplaceLocationCurve(string uniqueId, LayoutCurve lC)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(_leftSideCurves) && _leftSideCurves.Any(x => x.UID == uniqueId))
                _leftSideCurves[_leftSideCurves.FindIndex(x => x.UID == uniqueId)] = lC;
            else if (!CollectionUtils.IsNullOrEmptyIList(_topCurves) && _topCurves.Any(x => x.UID == uniqueId))
                _topCurves[_topCurves.FindIndex(x => x.UID == uniqueId)] = lC;
            else if (!CollectionUtils.IsNullOrEmptyIList(_rightSideCurves) && _rightSideCurves.Any(x => x.UID == uniqueId))
                _rightSideCurves[_rightSideCurves.FindIndex(x => x.UID == uniqueId)] = lC;
            else if (!CollectionUtils.IsNullOrEmptyIList(_bottomCurves) && _bottomCurves.Any(x => x.UID == uniqueId))
                _bottomCurves[_bottomCurves.FindIndex(x => x.UID == uniqueId)] = lC;
            else if (!CollectionUtils.IsNullOrEmptyIList(_innerLoops) &&
                     _innerLoops.Any(x => x.Any(lc => uniqueId == lc.UID)))
            {
                foreach (var innerLoop in _innerLoops)
                {
                    // FindIndex gives -1 for a loop without the UID, and such a loop is left as it
                    // is.
                    int index = innerLoop.FindIndex(x => x.UID == uniqueId);
                    if (index > -1) innerLoop[index] = lC;
                }
            }
        }

        /// <summary>
        /// Удалить все LayoutCurve в которых нет ModelCurve
        /// </summary>
        public void RemoveAllInvalidLayoutCurves()
        {
            // A curve is removed when it has no ModelCurve or IsValid reports false; the null test
            // comes first, so IsValid is called only on curves whose ModelCurve is set.
            if(!CollectionUtils.IsNullOrEmptyIList(LeftSideCurves))
                LeftSideCurves.RemoveAll(x => x.ModelCurve == null || !x.IsValid());

            if (!CollectionUtils.IsNullOrEmptyIList(RightSideCurves))
                RightSideCurves.RemoveAll(x => x.ModelCurve == null || !x.IsValid());

            if (!CollectionUtils.IsNullOrEmptyIList(BottomCurves))
                BottomCurves.RemoveAll(x => x.ModelCurve == null || !x.IsValid());

            if (!CollectionUtils.IsNullOrEmptyIList(TopCurves))
                TopCurves.RemoveAll(x => x.ModelCurve == null || !x.IsValid());

            if (!CollectionUtils.IsNullOrEmptyIList(_innerLoops))
            {
                foreach (var loop in _innerLoops)
                {
                    var k = loop.RemoveAll(x => x.ModelCurve == null || !x.IsValid());
                }

                // Loops emptied by the pass above are dropped, so no empty loop remains in
                // InnerLoops after this call.
                _innerLoops.RemoveAll(x => CollectionUtils.IsNullOrEmptyIList(x));
            }
        }

        /// <summary>
        /// Удаление по Совпадению UID
        /// </summary>
        /// <param name="uID"></param>
        public void RemoveLayoutCurveByUid(string uID)
        {
            // The boolean result is discarded; call RemoveLayoutCurvesInAllByUIDs directly to
            // learn whether anything was removed.
            RemoveLayoutCurvesInAllByUIDs(new List<string> { uID });
        }

        /// <summary>
        /// Unlike the first-match lookups, this removes every curve whose UID is in uids from every
        /// side and every inner loop, and returns true when at least one curve was removed. An
        /// empty uids list removes nothing and returns false. Example: uids [X] with X in both the
        /// left and bottom lists removes it from both.
        /// </summary>
        public bool RemoveLayoutCurvesInAllByUIDs(List<string> uids)
        {
            bool result = false;
            
            if (!CollectionUtils.IsNullOrEmptyIList(_leftSideCurves) &&
                _leftSideCurves.Any(x => uids.Any(u => u == x.UID)))
            {
                var leftCount = _leftSideCurves.RemoveAll(x => uids.Any(u => u == x.UID));
                if (leftCount > 0) result = true;
            }

            if (!CollectionUtils.IsNullOrEmptyIList(_topCurves) &&
                _topCurves.Any(x => uids.Any(u => u == x.UID)))
            {
                var leftCount = _topCurves.RemoveAll(x => uids.Any(u => u == x.UID));
                if (leftCount > 0) result = true;
            }

            if (!CollectionUtils.IsNullOrEmptyIList(_rightSideCurves) &&
                _rightSideCurves.Any(x => uids.Any(u => u == x.UID)))
            {
                var leftCount = _rightSideCurves.RemoveAll(x => uids.Any(u => u == x.UID));
                if (leftCount > 0) result = true;
            }

            if (!CollectionUtils.IsNullOrEmptyIList(_bottomCurves) &&
                _bottomCurves.Any(x => uids.Any(u => u == x.UID)))
            {
                var leftCount = _bottomCurves.RemoveAll(x => uids.Any(u => u == x.UID));
                if (leftCount > 0) result = true;
            }

            if (!CollectionUtils.IsNullOrEmptyIList(_innerLoops) &&
                _innerLoops.Any(x => x.Any(lc => uids.Any(u => u == lc.UID))))
            {
                foreach (var innerLoop in _innerLoops)
                {
                    var leftCount = innerLoop.RemoveAll(x => uids.Any(u => u == x.UID));
                    if (leftCount > 0) result = true;
                }

                // This block is entered only after an inner loop held a matching UID, so result is
                // already true here and any loop emptied by the removal is pruned.
                if(result)
                    _innerLoops.RemoveAll(x => CollectionUtils.IsNullOrEmptyIList(x));
            }

            return result;
        }

        /// <summary>
        /// Заменить Sidepanelguid на все
        /// </summary>
        /// <param name="sidePanelGuid"></param>
        public void ReplaceAllLayoutCurvesSidePanelGuid(string sidePanelGuid, string sidePanelGuidNew)
        {
            // Applies the guid swap to every side and inner loop; the helper changes
            // SidePanelGuids on the LayoutCurve objects without reassigning the list, so each list
            // keeps its identity.
            if (!CollectionUtils.IsNullOrEmptyIList(LeftSideCurves))
                ReplaceCurvesSidePanelGuid(ref _leftSideCurves, sidePanelGuid, sidePanelGuidNew);

            if (!CollectionUtils.IsNullOrEmptyIList(RightSideCurves))
                ReplaceCurvesSidePanelGuid(ref _rightSideCurves, sidePanelGuid, sidePanelGuidNew);

            if (!CollectionUtils.IsNullOrEmptyIList(BottomCurves))
                ReplaceCurvesSidePanelGuid(ref _bottomCurves, sidePanelGuid, sidePanelGuidNew);

            if (!CollectionUtils.IsNullOrEmptyIList(TopCurves))
                ReplaceCurvesSidePanelGuid(ref _topCurves, sidePanelGuid, sidePanelGuidNew);

            if(!CollectionUtils.IsNullOrEmptyIList(InnerLoops))
            {
                for (int i = 0; i < InnerLoops.Count; i++)
                {
                    var lc = InnerLoops[i];
                    ReplaceCurvesSidePanelGuid(ref lc, sidePanelGuid, sidePanelGuidNew);
                    InnerLoops[i] = lc;
                }
            }
        }

        /// <summary>
        /// Заменить Mainpanelguid на все
        /// </summary>
        /// <param name="mainPanelGuid"></param>
        public void ReplaceAllLayoutCurvesMainPanelGuid(string mainPanelGuid, string mainPanelGuidNew)
        {
            // Mirror of ReplaceAllLayoutCurvesSidePanelGuid, acting on MainPanelGuids.
            if (!CollectionUtils.IsNullOrEmptyIList(LeftSideCurves))
                ReplaceCurvesMainPanelGuid(ref _leftSideCurves, mainPanelGuid, mainPanelGuidNew);

            if (!CollectionUtils.IsNullOrEmptyIList(RightSideCurves))
                ReplaceCurvesMainPanelGuid(ref _rightSideCurves, mainPanelGuid, mainPanelGuidNew);

            if (!CollectionUtils.IsNullOrEmptyIList(BottomCurves))
                ReplaceCurvesMainPanelGuid(ref _bottomCurves, mainPanelGuid, mainPanelGuidNew);

            if (!CollectionUtils.IsNullOrEmptyIList(TopCurves))
                ReplaceCurvesMainPanelGuid(ref _topCurves, mainPanelGuid, mainPanelGuidNew);

            if (!CollectionUtils.IsNullOrEmptyIList(InnerLoops))
            {
                for (int i = 0; i < InnerLoops.Count; i++)
                {
                    var lc = InnerLoops[i];
                    ReplaceCurvesMainPanelGuid(ref lc, mainPanelGuid, mainPanelGuidNew);
                    InnerLoops[i] = lc;
                }
            }
        }

        /// <summary>
        /// For each curve, removes every copy of the old guid and, only if at least one was
        /// removed, adds the new guid once unless it is already present. Example: [a, a, b]
        /// replacing a with b gives [b], while [b] replacing a with c stays [b].
        /// </summary>
        public static void ReplaceCurvesSidePanelGuid(ref List<LayoutCurve> layoutCurves, string sidePanelGuid, string sidePanelGuidNew)
        {
            foreach (var curve in layoutCurves)
            {
                var k = curve.SidePanelGuids.RemoveAll(x => x == sidePanelGuid);
                if (k > 0 && !curve.SidePanelGuids.Any(x => x == sidePanelGuidNew)) curve.SidePanelGuids.Add(sidePanelGuidNew);
            }
        }

        /// <summary>
        /// Same rule on MainPanelGuids: [m] replacing m with n gives [n], and a curve without m is
        /// left alone.
        /// </summary>
        public static void ReplaceCurvesMainPanelGuid(ref List<LayoutCurve> layoutCurves, string mainPanelGuid, string mainPanelGuidNew)
        {
            foreach (var curve in layoutCurves)
            {
                var k = curve.MainPanelGuids.RemoveAll(x => x == mainPanelGuid);
                if (k > 0 && !curve.MainPanelGuids.Any(x => x == mainPanelGuidNew)) curve.MainPanelGuids.Add(mainPanelGuidNew);
            }
        }

        /// <summary>
        /// Чистить все LayoutCurve от имени SidePanel
        /// </summary>
        /// <param name="sidePanelGuid"></param>
        public void CleanAllLayoutCurvesFromSidePanelGuid(string sidePanelGuid)
        {
            // Removes the side panel guid from every curve in every list without removing any
            // curve, even one left with no guids at all.
            if (!CollectionUtils.IsNullOrEmptyIList(LeftSideCurves))
                CleanCurvesFromSidePanelGuid(ref _leftSideCurves, sidePanelGuid);

            if (!CollectionUtils.IsNullOrEmptyIList(RightSideCurves))
                CleanCurvesFromSidePanelGuid(ref _rightSideCurves, sidePanelGuid);

            if (!CollectionUtils.IsNullOrEmptyIList(BottomCurves))
                CleanCurvesFromSidePanelGuid(ref _bottomCurves, sidePanelGuid);

            if (!CollectionUtils.IsNullOrEmptyIList(TopCurves))
                CleanCurvesFromSidePanelGuid(ref _topCurves, sidePanelGuid);

            if (!CollectionUtils.IsNullOrEmptyIList(InnerLoops))
            {
                for (int i = 0; i < InnerLoops.Count; i++)
                {
                    var lc = InnerLoops[i];
                    CleanCurvesFromSidePanelGuid(ref lc, sidePanelGuid);
                    InnerLoops[i] = lc;
                }
            }
        }

        /// <summary>
        /// Чистить все LayoutCurve от имени MainPanel
        /// </summary>
        /// <param name="mainPanelGuid"></param>
        public void CleanAllLayoutCurvesFromMainPanelGuid(string mainPanelGuid)
        {
            // Same cleanup as for side panels, acting on MainPanelGuids of every curve.
            if (!CollectionUtils.IsNullOrEmptyIList(LeftSideCurves))
                CleanCurvesFromMainPanelGuid(ref _leftSideCurves, mainPanelGuid);

            if (!CollectionUtils.IsNullOrEmptyIList(RightSideCurves))
                CleanCurvesFromMainPanelGuid(ref _rightSideCurves, mainPanelGuid);

            if (!CollectionUtils.IsNullOrEmptyIList(BottomCurves))
                CleanCurvesFromMainPanelGuid(ref _bottomCurves, mainPanelGuid);

            if (!CollectionUtils.IsNullOrEmptyIList(TopCurves))
                CleanCurvesFromMainPanelGuid(ref _topCurves, mainPanelGuid);

            if (!CollectionUtils.IsNullOrEmptyIList(InnerLoops))
            {
                for (int i = 0; i < InnerLoops.Count; i++)
                {
                    var lc = InnerLoops[i];
                    CleanCurvesFromMainPanelGuid(ref lc, mainPanelGuid);
                    InnerLoops[i] = lc;
                }
            }
        }

        /// <summary>
        /// Чистить все LayoutCurve от имени HostSide
        /// </summary>
        /// <param name="hostSideGuid"></param>
        public void CleanAllLayoutCurvesFromHostSideGuid(string hostSideGuid)
        {
            // Same cleanup, acting on HostSideGuids.
            if (!CollectionUtils.IsNullOrEmptyIList(LeftSideCurves))
                CleanCurvesFromHostSideGuid(ref _leftSideCurves, hostSideGuid);

            if (!CollectionUtils.IsNullOrEmptyIList(RightSideCurves))
                CleanCurvesFromHostSideGuid(ref _rightSideCurves, hostSideGuid);

            if (!CollectionUtils.IsNullOrEmptyIList(BottomCurves))
                CleanCurvesFromHostSideGuid(ref _bottomCurves, hostSideGuid);

            if (!CollectionUtils.IsNullOrEmptyIList(TopCurves))
                CleanCurvesFromHostSideGuid(ref _topCurves, hostSideGuid);

            if (!CollectionUtils.IsNullOrEmptyIList(InnerLoops))
            {
                for (int i = 0; i < InnerLoops.Count; i++)
                {
                    var lc = InnerLoops[i];
                    CleanCurvesFromHostSideGuid(ref lc, hostSideGuid);
                    InnerLoops[i] = lc;
                }
            }
        }

        /// <summary>
        /// Narrower than CleanAllLayoutCurvesFromMainPanelGuid: only curves whose UID appears in
        /// curvesGUIDS lose the main panel guid, in whichever side or loop they sit.
        /// </summary>
        public void CleanALayoutCurveFromMainPanelGuid(List<string> curvesGUIDS, string mainPanelGUID)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(LeftSideCurves))
                CleanALayoutCurveFromMainPanelGuid(ref _leftSideCurves, curvesGUIDS, mainPanelGUID);

            if (!CollectionUtils.IsNullOrEmptyIList(RightSideCurves))
                CleanALayoutCurveFromMainPanelGuid(ref _rightSideCurves, curvesGUIDS, mainPanelGUID);

            if (!CollectionUtils.IsNullOrEmptyIList(BottomCurves))
                CleanALayoutCurveFromMainPanelGuid(ref _bottomCurves, curvesGUIDS, mainPanelGUID);

            if (!CollectionUtils.IsNullOrEmptyIList(TopCurves))
                CleanALayoutCurveFromMainPanelGuid(ref _topCurves, curvesGUIDS, mainPanelGUID);

            if (!CollectionUtils.IsNullOrEmptyIList(InnerLoops))
            {
                for (int i = 0; i < InnerLoops.Count; i++)
                {
                    var lc = InnerLoops[i];
                    CleanALayoutCurveFromMainPanelGuid(ref lc, curvesGUIDS, mainPanelGUID);
                    InnerLoops[i] = lc;
                }
            }
        }

        public static void CleanCurvesFromSidePanelGuid(ref List<LayoutCurve> layoutCurves, string sidePanelGuid)
        {
            foreach (var curve in layoutCurves)
            {
                curve.SidePanelGuids.RemoveAll(x => x == sidePanelGuid);
            }
        }
        
        public static void CleanCurvesFromMainPanelGuid(ref List<LayoutCurve> layoutCurves, string mainPanelGuid)
        {
            foreach (var curve in layoutCurves)
            {
                curve.MainPanelGuids.RemoveAll(x => x == mainPanelGuid);
            }
        }

        public static void CleanCurvesFromHostSideGuid(ref List<LayoutCurve> layoutCurves, string hostSideGuid)
        {
            foreach (var curve in layoutCurves)
            {
                curve.HostSideGuids.RemoveAll(x => x == hostSideGuid);
            }
        }

        public static void CleanALayoutCurveFromMainPanelGuid(ref List<LayoutCurve> layoutCurves, List<string> curvesGUIDS, string mainPanelGUID)
        {
            foreach (var lc in layoutCurves)
            {
                if (curvesGUIDS.Any(x => x == lc.UID))
                {
                    lc.MainPanelGuids.RemoveAll(x => x == mainPanelGUID);
                }
            }
        }

        /// <summary>
        /// Looks in left, top, right, bottom order and returns the first side holding the UID;
        /// curves found only in inner loops, and unknown UIDs, give FrameSide.Undefined.
        /// </summary>
        public FrameSide GetFrameSideForLayoutCurveGuid(string layoutCurveUid)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(_leftSideCurves) &&
                _leftSideCurves.Any(x => layoutCurveUid == x.UID))
                return FrameSide.Left;

            if (!CollectionUtils.IsNullOrEmptyIList(_topCurves) &&
                _topCurves.Any(x => layoutCurveUid == x.UID))
                return FrameSide.Top;

            if (!CollectionUtils.IsNullOrEmptyIList(_rightSideCurves) &&
                _rightSideCurves.Any(x => layoutCurveUid == x.UID))
                return FrameSide.Right;

            if (!CollectionUtils.IsNullOrEmptyIList(_bottomCurves) &&
                _bottomCurves.Any(x => layoutCurveUid == x.UID))
                return FrameSide.Bottom;

            return FrameSide.Undefined;
        }

        /// <summary>
        /// The new curve is added only when at least one listed UID was removed, so an empty or
        /// unmatched uids list leaves the profile unchanged; its placement follows
        /// newLayoutCurve.Side, not where the removed curves were.
        /// </summary>
        public void ReplaceLayoutCurves(List<string> uidsForRemove, LayoutCurve newLayoutCurve)
        {
            if (RemoveLayoutCurvesInAllByUIDs(uidsForRemove)) AddLocationCurve(newLayoutCurve);
        }

        public void AddLocationCurve(LayoutCurve newLayoutCurve)
        {
            // Files the curve by its Side alone with no UID check, so adding the same UID twice
            // keeps both; any other Side value, such as Undefined, adds it nowhere, and inner
            // loops never receive curves from here.
            switch (newLayoutCurve.Side)
            {
                case FrameSide.Left:
                    _leftSideCurves.Add(newLayoutCurve);
                    break;
                case FrameSide.Right:
                    _rightSideCurves.Add(newLayoutCurve);
                    break;
                case FrameSide.Bottom:
                    _bottomCurves.Add(newLayoutCurve);
                    break;
                case FrameSide.Top:
                    _topCurves.Add(newLayoutCurve);
                    break;
            }
        }
    }
}
