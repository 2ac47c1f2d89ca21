/*
 * Splits a part with a given curve plus a temporary line through its centre, applies a division
 * profile, then merges pieces back so the profile ends up on one side. Split divides the part and
 * sets the profile on its part maker. It then merges the two longest pieces to undo the centre
 * line and merges a leftover short piece into a neighbouring part of _mostTopPart that the split
 * curve fully crosses. Before dividing and before each merge the code calls
 * GlobalTransaction.CommitTransactionWallPlus, and after each change it regenerates the document
 * so GetAllParts sees the new pieces.
 */
using System.Collections.Generic;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.PartIntersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Views;
using BelveTra.Revit.UnitUtilities;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils.GeometryUtils;
using System.Linq;
using BelveTra.Revit.Extentions.InsertElements;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.BeamWithDivisionProfile
{
    public class PartSplitterToAchieveProfileOnSide
    {
        private Document _doc;
        private FrameVectorBase _fv;
        private XYZ _origin;
        /// <summary>
        /// Supplies the neighbouring parts that a short end piece can be merged into.
        /// </summary>
        private Part _mostTopPart = null;

        public PartSplitterToAchieveProfileOnSide(Document doc, FrameVectorBase fv, XYZ origin, Part mostTopPart)
        {
            _mostTopPart = mostTopPart;
            _doc = doc;
            _fv = fv;
            _origin = origin;
        }

        /// <summary>
        /// Returns the part maker from the division, or null when the settings hold no split curve
        /// or an exception is thrown before dividing. Exceptions in later stages are swallowed and
        /// the maker is still returned.
        /// </summary>
        public PartMaker Split(Part part, PartAndSplitCurveWithDivisionProfileData splitSettings)
        {
            PartMaker splitedParts = null;
            try
            {
                GlobalTransaction.CommitTransactionWallPlus();
                if (splitSettings?.Data?.SplitCurve?.SplitCurve != null)
                {
                    List<Curve> splitCurves = new List<Curve>()
                    {
                        splitSettings?.Data?.SplitCurve?.SplitCurve
                    };

                    var tempCenterLine = GetTempCenterLine(part);
                    if (tempCenterLine != null)
                    {
                        splitCurves.Add(tempCenterLine);
                    }

                    splitedParts = Split(part, splitCurves);
                    GlobalTransaction.CommitTransactionWallPlus();

                    // The profile and both merges run only when a centre line was added; without
                    // one the part is divided by the split curve alone.
                    if (tempCenterLine != null)
                    {
                        SetDivisionProfile(part, splitSettings);
                        bool mergeResult = this.RemoveTempCenterLineFromDivision(part, tempCenterLine);
                        this.MergeSmallPartOnEndToOtherPart(part, splitSettings?.Data?.SplitCurve, mergeResult);
                    }
                }
            }
            catch
            {
            }

            return splitedParts;
        }

        private void MergeSmallPartOnEndToOtherPart(Part part, SplittingCurve commonLine, bool mergeOnCenterSucceeded)
        {
            try
            {
                GlobalTransaction.CommitTransactionWallPlus();

                var allParts = part.GetAllParts();
                if (allParts.Count > 1)
                {
                    List<ElementId> partIdsForMerge = null;
                    var otherParts = _mostTopPart
                        .GetAllParts()
                        .Where(x => allParts.All(currentRoundPart => currentRoundPart.Id != x.Id))
                        .Select(x => new PartProfileIntersectorOnlyOnSides(x, _fv))
                        .ToList();
                    

                    // The neighbour is the first other part whose side the common split line
                    // crosses totally; without one nothing is merged.
                    var otherPart = otherParts.Find(x => x.IsCurveIntersectingPartSideTotally(commonLine, true) != null);
                    if (otherPart != null)
                    {
                        // After a successful centre merge, every piece except the longest joins
                        // the neighbour, so lengths 0.3 and 4.1 merge the 0.3 piece. Otherwise
                        // only the shortest piece joins it.
                        if (mergeOnCenterSucceeded)
                        {
                            var largestPart = allParts.OrderBy(PartUtilities.GetPartLength).LastOrDefault();
                            partIdsForMerge = allParts.Where(x => x.Id != largestPart.Id).Select(x => x.Id).ToList();
                            partIdsForMerge.Add(otherPart.Part.Id);
                        }
                        else
                        {
                            var smallestPart = allParts.OrderBy(PartUtilities.GetPartLength).FirstOrDefault();
                            if (smallestPart != null && otherPart != null)
                            {
                                partIdsForMerge = new List<ElementId>() {otherPart.Part.Id, smallestPart.Id};
                            }
                        }

                        if (partIdsForMerge != null && partIdsForMerge.Any())
                        {
                            PartUtils.CreateMergedPart(part.Document, partIdsForMerge);
                            DocumentRefreshUtils.RegenerateDocument(part.Document);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private bool RemoveTempCenterLineFromDivision(Part part, Line tempCenterLine)
        {
            bool mergeResult = false;
            try
            {
                GlobalTransaction.CommitTransactionWallPlus();
                
                var allParts = part.GetAllParts();
                if (allParts.Count > 1)
                {
                    // Sorting by ascending length makes the last two the longest pieces, taken as
                    // the halves made by the centre line. For example, lengths 0.3, 2.0 and 2.1
                    // merge the 2.0 and 2.1 pieces. Returns true only when the merge creates a
                    // part.
                    allParts = allParts.OrderBy(PartUtilities.GetPartLength).ToList();
                    mergeResult = PartUtils.CreateMergedPart(part.Document,
                                      new List<ElementId>() { allParts[allParts.Count - 2].Id, allParts[allParts.Count - 1].Id }) != null;
                    DocumentRefreshUtils.RegenerateDocument(part.Document);
                }
            }
            catch
            {
            }

            return mergeResult;
        }

        private void SetDivisionProfile(Part part, PartAndSplitCurveWithDivisionProfileData splitSettings)
        {
            var partMaker = PartUtils.GetAssociatedPartMaker(part.Document, part.Id);
            if (partMaker != null)
            {
                // The profile goes on the part maker associated with the original part; with no
                // maker nothing is set.
                PartSplittingUtils.SetDivisionProfile(partMaker, splitSettings.Data.DivisionProfileData);
            }
        }

        private PartMaker Split(Part part, List<Curve> divisionCurves)
        {
            PartMaker splitedParts;
            // The sketch plane lies in the frame plane, with normal _fv.Normal through _origin. No
            // intersecting elements are passed, so only the given curves cut the part.
            var sp = SketchPlane.Create(_doc, PlaneUtils.NewPlane(_fv.Normal, _origin));
            splitedParts = PartUtils.DivideParts(_doc,
                new List<ElementId>() { part.Id },
                new List<ElementId>(),
                divisionCurves,
                sp.Id);

            DocumentRefreshUtils.RegenerateDocument(_doc);
            return splitedParts;
        }

        private Line GetTempCenterLine(Part part)
        {
            var relativeProfile = new PartProfileIntersectorOnlyOnSides(part, _fv);
            Line line = relativeProfile.GetSplitLineOnCenterOfPart(_fv.BottomToTop);

            return line;
        }
    }
}
