/*
 * Joins neighbouring sheeting pieces into larger ones in repeated rounds, then rebuilds the
 * division curves against the merged pieces. Merge stores its inputs in fields, derives the curves
 * that merging must not cross, and runs vertical and/or horizontal round loops in the order the
 * merge type asks for. Each round sorts the shared _solidInfos list and records the first pair of
 * pieces that pass the adjacency checks and fit the sheet size. MergeSolids then unions that
 * pair's inflated solids and swaps the two pieces for one new profile. After merging, the division
 * curves are joined, given back their tags, run through SplittingCurvesIntersectManager with the
 * merged profiles, and stripped of duplicates.
 */
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SheetingDimensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile.Merge
{
    public class ProfileMerger
    {
        /// <summary>
        /// Thickness along the frame normal given to each profile when it is inflated into a solid
        /// for the union.
        /// </summary>
        readonly private double _depth = 0.25;
        private Part _sheetingPart;
        private FrameVectors _frameVectors;
        /// <summary>
        /// This is the working set of pieces. Each round replaces it with a freshly sorted list,
        /// and MergeSolids replaces it again, so the list passed to Merge is never added to or
        /// removed from.
        /// </summary>
        private List<ProfileInfo> _solidInfos = new List<ProfileInfo>();
        /// <summary>
        /// When set, the pieces are sorted downward and the bottom-side merge checks are used
        /// instead of the top-side ones.
        /// </summary>
        private bool _mergePartsTopToBottom;
        /// <summary>
        /// When set, the pieces are sorted from right to left and the left-side merge checks are
        /// used instead of the right-side ones.
        /// </summary>
        private bool _mergePartsRightToLeft;

        public List<SplittingCurve> Merge(Part sheetingPart, List<ProfileInfo> solidInfos, SheetDimensions sheetDimensions, FrameVectors frameVectors,
                                            PartMergeType mergeType, List<SplittingCurve> divisionCurves, bool includingPartsWithDifferentEdges,
                                            bool mergePartsTopToBottom = false, bool mergePartsRightToLeft = false)
        {
            _solidInfos = solidInfos;
            _sheetingPart = sheetingPart;
            _frameVectors = frameVectors;
            _mergePartsTopToBottom = mergePartsTopToBottom;
            _mergePartsRightToLeft = mergePartsRightToLeft;

            Plane plane = null;

            // The plane comes from the first division curve and the frame normal. With no division
            // curves it stays null, but it is then never used, because the projection below needs
            // tagged curves and the method returns before the intersect step.
            if (divisionCurves.Any())
            {
                plane = divisionCurves.FirstOrDefault().SplitCurve.GetCurvePlane(_frameVectors.Normal);
            }

            // Curves with these tags mark seams that merging must not cross. They are joined where
            // connected, or where parallel and intersecting, then projected onto the plane and set
            // on each piece examined as the current piece in a round.
            var nonMergibleSplitCurves = divisionCurves.Where(x => x.Tag == "SplitOnOpeningSide" ||
                                                                   x.Tag == "HorizontalSplittingThroughout" ||
                                                                   x.Tag == "SteepedTopRidge" ||
                                                                   x.Tag == "SteepedBottomRidge")
                                                       .Select(c => c.SplitCurve)
                                                       .ToList();
            if (nonMergibleSplitCurves.Any())
            {
                nonMergibleSplitCurves = ProjectionUtils.CurvesProjectionOnPlane(plane, nonMergibleSplitCurves.ConnectAllConnectedOrIntersectedParallelCurves(null, _frameVectors.Normal));
            }

            // (The original loaded the document into the debug drawing helper here; this
            // DrawUtils takes the document in each call, and nothing is drawn in this class.)

            if (mergeType == PartMergeType.HorizontalFirstVerticalSecond)
            {
                // The order of the two loops matters, because the second loop starts from the
                // pieces the first loop has already united. A mergeType that matches none of these
                // branches does no merging at all.
                MergePartsLeftToRightNRounds(solidInfos, sheetDimensions, frameVectors, nonMergibleSplitCurves, includingPartsWithDifferentEdges);
                MergePartsBottomToTopNRounds(solidInfos, sheetDimensions, frameVectors, nonMergibleSplitCurves, includingPartsWithDifferentEdges);
            }
            else if (mergeType == PartMergeType.VerticalFirstHorizontalSecond)
            {
                MergePartsBottomToTopNRounds(solidInfos, sheetDimensions, frameVectors, nonMergibleSplitCurves, includingPartsWithDifferentEdges);
                MergePartsLeftToRightNRounds(solidInfos, sheetDimensions, frameVectors, nonMergibleSplitCurves, includingPartsWithDifferentEdges);
            }
            else if (mergeType == PartMergeType.VerticallyOnly)
            {
                MergePartsBottomToTopNRounds(solidInfos, sheetDimensions, frameVectors, nonMergibleSplitCurves, includingPartsWithDifferentEdges);
            }
            else if (mergeType == PartMergeType.HorizontallyOnly)
            {
                MergePartsLeftToRightNRounds(solidInfos, sheetDimensions, frameVectors, nonMergibleSplitCurves, includingPartsWithDifferentEdges);
            }

            List<SplittingCurve> ResultCurves;
            // This check comes only after merging, so with no division curves the pieces are still
            // merged, but the method returns no curves.
            if (!divisionCurves.Any())
            {
                return ResultCurves = new List<SplittingCurve>();
            }

            // These are the profiles left after all rounds, merged pieces included; they go to the
            // intersect manager below.
            var NetProfiles = new List<ProfileCurveModel>();
            foreach (var x in _solidInfos)
            {
                NetProfiles.Add(x.Profile);
            }


            var splittingCurves = new List<Curve>();
            divisionCurves.ForEach(x => splittingCurves.Add(x.SplitCurve));

            // Connected curves, and parallel curves that intersect, are joined so that each run
            // becomes one curve. The loop below then gives the joined curves back the tags of the
            // originals they started from.
            splittingCurves = splittingCurves.ConnectAllConnectedOrIntersectedParallelCurves(null, _frameVectors.Normal);

            List<SplittingCurve> divisionCurvesL = new List<SplittingCurve>();
           
            foreach (var splittingCurve in splittingCurves)
            {       
                bool found = false;
                foreach (var divisionCurve in divisionCurves)
                {
                    // A joined curve keeps the tag of every division curve whose start point
                    // matches one of its ends; the cast assumes division curves are lines. Each
                    // match gets its own copy, so a division curve whose start two joined curves
                    // share (a corner) keeps both.
                    if (PointUtils.IsTwoPointsEqual((divisionCurve.SplitCurve as Line).GetEndPoint(0), splittingCurve.GetEndPoint(0)) ||
                        PointUtils.IsTwoPointsEqual((divisionCurve.SplitCurve as Line).GetEndPoint(0), splittingCurve.GetEndPoint(1)))
                    {
                        var joinedCurve = divisionCurve.CloneSplittingCurve();
                        joinedCurve.SplitCurve = splittingCurve;
                        divisionCurvesL.Add(joinedCurve);
                        found = true;
                    }
                }

                // A joined curve whose ends match no division curve's start gets an empty tag and
                // false.
                if (!found)
                {
                    divisionCurvesL.Add(new SplittingCurve(splittingCurve, "", false) );
                }
            }          



            // Each tagged joined curve is passed to IntersectDivisionCurves with the merged
            // profiles and the plane, and all the pieces it returns are collected into one list.
            SplittingCurvesIntersectManager splittingCurvesIntersectManager = new SplittingCurvesIntersectManager(NetProfiles, plane);
            var result = new List<SplittingCurve>();
            foreach (var divisionCurve in divisionCurvesL)
            {                    
                result.AddRange(splittingCurvesIntersectManager.IntersectDivisionCurves(divisionCurve));
            }

            // Equal curves, in either direction, are reduced to their first occurrence.
            result = RemoveEqualSplittingCurves(result);
            return ResultCurves = result;
        }

        /// <summary>
        /// Builds the list in one pass, comparing each curve with those already kept. For input A,
        /// then A reversed, then B, the result is A and B.
        /// </summary>
        private List<SplittingCurve> RemoveEqualSplittingCurves(List<SplittingCurve> splittingCurves)
        {
            var result = new List<SplittingCurve>();

            foreach (var splittingCurve in splittingCurves)
            {
                var resultCurves = new List<Curve>();
                result.ForEach(x => resultCurves.Add(x.SplitCurve));

                if (!splittingCurve.SplitCurve.IsCurvesEqualAnyDirection(resultCurves))
                {
                    result.Add(splittingCurve);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs single-merge rounds until one reports no merge. An exception also ends the loop and
        /// keeps the merges done so far. The list argument is not read, because the rounds work on
        /// _solidInfos.
        /// </summary>
        public void MergePartsBottomToTopNRounds(List<ProfileInfo> sheetingPart, SheetDimensions sheetDimensions, FrameVectors frameVectors,
                                                 List<Curve> nonMergibleSplitCurves, bool includingPartsWithDifferentEdges)
        {
            try
            {
                while (MergePartsBottomToTop(sheetDimensions, frameVectors, nonMergibleSplitCurves, includingPartsWithDifferentEdges)) ;
            }
            catch { }
        }

        /// <summary>
        /// One vertical round. It sorts the pieces by the start point of their first bottom curve
        /// along BottomToTop (negated when merging top to bottom). It then records the first pair
        /// that passes the merge checks and the sheet-size test and merges it. It returns true only
        /// if the union replaced the pair.
        /// </summary>
        public bool MergePartsBottomToTop(SheetDimensions sheetDimensions, FrameVectors frameVectors,
                                          List<Curve> nonMergibleSplitCurves, bool includingPartsWithDifferentEdges)
        {
            var merge = new ProfilesToMerge();
            bool merged = false;
            bool nextSolidExists = false;

            try
            {
                _frameVectors = frameVectors;

                var heightComparer = _mergePartsTopToBottom ? new XYZ_ByDirectionComparer(frameVectors.BottomToTop.Negate()) :
                                                              new XYZ_ByDirectionComparer(frameVectors.BottomToTop);
                _solidInfos = _solidInfos.OrderBy(x => x.Profile.BottomCurves.First().GetEndPoint(0), heightComparer).ToList();

                // Each piece is paired only with pieces later in the sort, so the search runs
                // outward from the first piece in sort order.
                for (int i = 0; i < _solidInfos.Count - 1; i++)
                {
                    var current = _solidInfos[i];
                    current.NonMergibleSplitCurves = nonMergibleSplitCurves;
                    current.IncludingPartsWithDifferentEdges = includingPartsWithDifferentEdges;

                    if (merge.IsAlreadyInMerge(current.Id))
                    {
                        continue;
                    }

                    for (int j = i + 1; j < _solidInfos.Count; j++)
                    {
                        var next = _solidInfos[j];

                        if (merge.IsAlreadyInMerge(next.Id))
                        {
                            continue;
                        }

                        // The pair is accepted if either the first-round or the second-round check
                        // for the merge direction allows it.
                        bool canMergeParts = _mergePartsTopToBottom ? current.CanMergePartOnBottom(next) || current.CanMergePartOnBottomSecondRound(next) :
                                             current.CanMergePartOnTop(next) || current.CanMergePartOnTopSecondRound(next);

                        if (canMergeParts)
                        {
                            
                            // The size test uses every point of both profiles, measured along
                            // BottomToTop for height and along LeftToRight for width, so it checks
                            // the extent the united piece would have.
                            var allCurves = new List<XYZ>();
                            allCurves.AddRange(current.Profile.AllCurves.GetAllPointsOfCurves(true));
                            allCurves.AddRange(next.Profile.AllCurves.GetAllPointsOfCurves(true));
                            double height = allCurves.GetDimensionInVector(_frameVectors.BottomToTop);
                            double width = allCurves.GetDimensionInVector(_frameVectors.LeftToRight);
                            if (!sheetDimensions.AllowsDimensions(height, width))
                            {
                                // A pair too big for the sheet is skipped, and the search goes on
                                // to the next candidate for the same current piece.
                                continue;
                            }


                            merge.MergeSolids(current.Id, next.Id);
                            nextSolidExists = true;
                            // Breaking here and in the outer loop limits each round to one pair,
                            // so ProfilesToMerge always holds a single group of two ids.
                            break;
                        }
                    }

                    if (nextSolidExists)
                    {
                        break;
                    }
                }
            }
            catch { }

            // This runs even after an exception in the search, so a pair recorded before the
            // exception is still merged.
            merged = MergeSolids(merge);
            return merged;
        }


        /// <summary>
        /// The same round loop as the vertical one, for side-by-side merging. MergePartsLeftToRight
        /// has no handler of its own, so an exception thrown in a round is caught here and ends the
        /// loop.
        /// </summary>
        public void MergePartsLeftToRightNRounds(List<ProfileInfo> solidInfos, SheetDimensions sheetDimensions, FrameVectors frameVectors,
                                                 List<Curve> nonMergibleSplitCurves, bool includingPartsWithDifferentEdges)
        {
            try
            {
                while (MergePartsLeftToRight(solidInfos, sheetDimensions, frameVectors, nonMergibleSplitCurves, includingPartsWithDifferentEdges)) ;
            }
            catch { }
        }

        /// <summary>
        /// Mirrors MergePartsBottomToTop along LeftToRight, using the side checks. The solidInfos
        /// argument is not read; the round sorts and merges _solidInfos.
        /// </summary>
        public bool MergePartsLeftToRight(List<ProfileInfo> solidInfos, SheetDimensions sheetDimensions, FrameVectors frameVectors,
                                          List<Curve> nonMergibleSplitCurves, bool includingPartsWithDifferentEdges)
        {
            _frameVectors = frameVectors;

            bool merged = false;
            bool nextSolidExists = false;

            var widthComparer = _mergePartsRightToLeft ? new XYZ_ByDirectionComparer(frameVectors.LeftToRight.Negate()) :
                                                         new XYZ_ByDirectionComparer(frameVectors.LeftToRight);
            _solidInfos = _solidInfos.OrderBy(x => x.Profile.BottomCurves.First().GetEndPoint(0), widthComparer).ToList();
            var merge = new ProfilesToMerge();

            for (int i = 0; i < _solidInfos.Count - 1; i++)
            {
                var current = _solidInfos[i];
                current.NonMergibleSplitCurves = nonMergibleSplitCurves;
                current.IncludingPartsWithDifferentEdges = includingPartsWithDifferentEdges;

                if (merge.IsAlreadyInMerge(current.Id))
                {
                    continue;
                }

                for (int j = i + 1; j < _solidInfos.Count; j++)
                {
                    var next = _solidInfos[j];

                    if (merge.IsAlreadyInMerge(next.Id))
                    {
                        continue;
                    }

                    bool canMergeParts = _mergePartsRightToLeft ? current.CanMergePartOnLeftSide(next) || current.CanMergePartOnLeftSideSecondRound(next) :
                                         current.CanMergePartOnSide(next) || current.CanMergePartOnSideSecondRound(next);

                    if (canMergeParts)
                    {
                        var allCurves = new List<XYZ>();
                        allCurves.AddRange(current.Profile.AllCurves.GetAllPointsOfCurves(true));
                        allCurves.AddRange(next.Profile.AllCurves.GetAllPointsOfCurves(true));
                        double height = allCurves.GetDimensionInVector(_frameVectors.BottomToTop);
                        double width = allCurves.GetDimensionInVector(_frameVectors.LeftToRight);
                        if (!sheetDimensions.AllowsDimensions(height, width))
                        {
                            continue;
                        }

                        merge.MergeSolids(current.Id, next.Id);
                        nextSolidExists = true;
                        break;
                    }
                }

                if (nextSolidExists)
                {
                    break;
                }
            }

            merged = MergeSolids(merge);
            return merged;
        }

        // For each merge group the first two profiles are inflated along the normal,
        // united, and the front face of the result becomes a new profile info that
        // replaces the merged pieces in _solidInfos.
        private bool MergeSolids(ProfilesToMerge merge)
        {
            bool merged = false;
            var solidsToRemove = new List<int>();

            if (merge.Merge.Any())
            {
                // Groups reaching here hold two ids, because each round records a single pair.
                foreach (var mergePair in merge.Merge)
                {
                    try
                    {
                        // ---- inflate ----
                        Solid solid1 = SolidUtilities.GetInflatedSolid(_solidInfos?.FirstOrDefault(x => x.Id == mergePair[0])?.Profile?.AllCurves, _frameVectors.Normal, _depth);
                        Solid solid2 = SolidUtilities.GetInflatedSolid(_solidInfos?.FirstOrDefault(x => x.Id == mergePair[1])?.Profile?.AllCurves, _frameVectors.Normal, _depth);

                        // A null solid skips the group without marking it for removal, so both
                        // pieces stay as they were.
                        if (solid1 is null || solid2 is null)
                            continue;

                        // ---- combine ----
                        var combinedSolid = BooleanOperationsUtils.ExecuteBooleanOperation(solid1, solid2, BooleanOperationsType.Union);

                        if (combinedSolid is null)
                            continue;

                        // ---- measure from the combined solid face ----
                        SolidAreaUtils.GetSolidFrontFaceAndLengthAndWidth(combinedSolid, _frameVectors, out var frontFace, out var xLengthCombined, out var yLengthCombined, true);

                        var combinedProfile = ProfileCurveUtils.GetFaceProfileModel(frontFace, _frameVectors.LeftToRight, _frameVectors.BottomToTop, true);

                        // The new id is one above the current highest id, read after any earlier
                        // additions in this loop so ids stay distinct. For example, merging ids 3
                        // and 7 while the highest id is 9 adds id 10.
                        var mergedInfo = new ProfileInfo(combinedProfile, xLengthCombined, yLengthCombined,
                                                         _solidInfos.Max(x => x.Id) + 1, _frameVectors);
                        _solidInfos.Add(mergedInfo);

                        // mark all merged pieces for removal
                        mergePair.ForEach(i => solidsToRemove.Add(i));
                        // Set only when the union replaced the pieces, so a pair that fails ends
                        // the N-round loop instead of being found again.
                        merged = true;
                    }
                    catch { }
                }
            }

            // Removal waits until every group is handled, so the id lookups above still find their
            // pieces. The filtered list then replaces _solidInfos.
            var cleaned = new List<ProfileInfo>();
            cleaned.AddRange(_solidInfos.Where(x => !solidsToRemove.Contains(x.Id)));

            _solidInfos = cleaned;

            return merged;
        }
    }
}
